// Stand-in of ArcMap: its own tools on the map panel that the add-in needs. Selecting features, and
// drawing the graphics that the add-in finds by the command ids its code gives (a rectangle, a
// polygon: left clicks add points, a right click closes it). Nothing is drawn on the panel.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;

namespace ArcMap
{
    internal static class StrumentiInterni
    {
        internal const string Seleziona = "ArcMap_SelezionaElementi", Rettangolo = "{3A9767C3-F253-11D0-83A4-080009B996CC}", Poligono = "{12957C21-F327-11D0-83A5-080009B996CC}";

        internal static void Registra(Applicazione app)
        {
            foreach (var s in new[] { Tuple.Create(Seleziona, "Seleziona elementi", (Tool)new Selezione(app)),
                                      Tuple.Create(Rettangolo, "Disegna rettangolo", (Tool)new Disegno(app, false)),
                                      Tuple.Create(Poligono, "Disegna poligono", (Tool)new Disegno(app, true)) })
                app.Barre.Voci.Add(new VoceComando(s.Item1, s.Item2, s.Item3) { Attiva = v => app.CurrentTool = v });
        }

        static IPoint Punto(Applicazione app, Tool.MouseEventArgs e) => ((Mappa)app.Doc.FocusMap).ScreenDisplay.DisplayTransformation.ToMapPoint(e.X, e.Y);

        static IPolygon Poligonale(IEnumerable<IPoint> punti, ISpatialReference sr)
        {
            var poligono = new PolygonClass { SpatialReference = sr };
            object m = Type.Missing;
            foreach (IPoint p in punti) poligono.AddPoint(p, ref m, ref m);
            return poligono;
        }

        static IPolygon Rettangolare(IPoint a, IPoint b, ISpatialReference sr)
        {
            return Poligonale(new[] { a, Nuovo(b.X, a.Y), b, Nuovo(a.X, b.Y) }, sr);
        }

        static IPoint Nuovo(double x, double y)
        {
            var p = new PointClass();
            p.PutCoords(x, y);
            return p;
        }

        /// <summary>A click selects what lies within the search tolerance, a drag what the box touches; with Shift it adds.</summary>
        sealed class Selezione : Tool
        {
            readonly Applicazione app;
            Tool.MouseEventArgs inizio;
            internal Selezione(Applicazione app) { this.app = app; }

            protected override void OnMouseDown(MouseEventArgs arg) => inizio = arg;

            protected override void OnMouseUp(MouseEventArgs arg)
            {
                if (inizio == null) return;
                var mappa = (Mappa)app.Doc.FocusMap;
                IGeometry forma = Math.Abs(arg.X - inizio.X) + Math.Abs(arg.Y - inizio.Y) > 4
                    ? Rettangolare(Punto(app, inizio), Punto(app, arg), mappa.SpatialReference)
                    : ((ITopologicalOperator)Punto(app, arg)).Buffer(app.Doc.SearchTolerance);
                mappa.SelezionaConForma(forma, (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0);
                inizio = null;
            }
        }

        /// <summary>Draws a polygon graphic in the focus map.</summary>
        sealed class Disegno : Tool
        {
            readonly Applicazione app;
            readonly bool poligono;
            readonly List<IPoint> punti = new List<IPoint>();
            internal Disegno(Applicazione app, bool poligono) { this.app = app; this.poligono = poligono; }

            protected override void OnActivate() => punti.Clear();

            protected override void OnMouseDown(MouseEventArgs arg)
            {
                if (arg.Button == System.Windows.Forms.MouseButtons.Right && poligono) Chiudi();
                else if (arg.Button == System.Windows.Forms.MouseButtons.Left) punti.Add(Punto(app, arg));
            }

            protected override void OnMouseUp(MouseEventArgs arg)
            {
                if (poligono || punti.Count == 0) return;
                punti.Add(Punto(app, arg));
                Chiudi();
            }

            void Chiudi()
            {
                var mappa = (Mappa)app.Doc.FocusMap;
                IPolygon forma = poligono ? Poligonale(punti, mappa.SpatialReference) : Rettangolare(punti.First(), punti.Last(), mappa.SpatialReference);
                punti.Clear();
                if (!forma.IsEmpty) mappa.AddElement(new Elemento { Geometry = forma }, 0);
            }
        }
    }
}
