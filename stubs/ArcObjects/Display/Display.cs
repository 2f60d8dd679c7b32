// Stand-in of ArcObjects' Display: the screen display of a map and its transformation between the
// map panel's pixels and map units. Nothing is drawn.
using System;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    public interface IDisplayTransformation
    {
        IEnvelope VisibleBounds { get; set; }
        IPoint ToMapPoint(int X, int Y);
    }

    public interface IScreenDisplay
    {
        IDisplayTransformation DisplayTransformation { get; }
    }

    /// <summary>
    /// The visible bounds fitted, centred and with square pixels, into a frame of pixels (the host's map
    /// panel; 800 x 600 until it tells its size). Until they are set, they are those of the map's data
    /// when first asked for (as ArcMap shows the first layer added).
    /// </summary>
    internal class Trasformazione : IDisplayTransformation, IScreenDisplay
    {
        internal int Larghezza = 800, Altezza = 600;
        IEnvelope limiti;
        internal Func<IEnvelope> Predefiniti;

        public IDisplayTransformation DisplayTransformation => this;

        public IEnvelope VisibleBounds
        {
            get { return limiti ?? (limiti = Predefiniti?.Invoke()); }   // until set, the bounds of the first data shown
            set { limiti = value == null || value.IsEmpty ? null : (IEnvelope)((Geometria)value).Clone(); }
        }

        /// <summary>Map units per pixel, and the map point at the frame's top left corner.</summary>
        void Scala(out double unita, out double x0, out double y0)
        {
            IEnvelope e = VisibleBounds;
            if (e == null || e.IsEmpty) { unita = 1; x0 = 0; y0 = Altezza; return; }
            unita = Math.Max(e.Width / Math.Max(1, Larghezza), e.Height / Math.Max(1, Altezza));
            if (unita <= 0) unita = 1;
            x0 = (e.XMin + e.XMax) / 2 - unita * Larghezza / 2;
            y0 = (e.YMin + e.YMax) / 2 + unita * Altezza / 2;
        }

        internal double UnitaPerPixel { get { double u, x, y; Scala(out u, out x, out y); return u; } }

        public IPoint ToMapPoint(int X, int Y)
        {
            double u, x0, y0;
            Scala(out u, out x0, out y0);
            var punto = new PointClass { SpatialReference = VisibleBounds?.SpatialReference };
            punto.PutCoords(x0 + X * u, y0 - Y * u);
            return punto;
        }
    }
}
