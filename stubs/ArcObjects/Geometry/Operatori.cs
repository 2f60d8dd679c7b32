// Stand-in of ArcObjects' geometry for the add-in's callers: envelopes, rings, moves, nearest points,
// clones and the spatial reference factory, through NetTopologySuite.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Distance;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriSegmentExtension { esriNoExtension = 0 }

    public partial interface ISpatialReference
    {
        int FactoryCode { get; }
    }

    public partial interface IGeometry
    {
        IEnvelope Envelope { get; }
    }

    public partial interface IPolygon4
    {
        IGeometryBag ExteriorRingBag { get; }
        IGeometryBag get_InteriorRingBag(IRing exteriorRing);
    }

    public partial interface IPointCollection
    {
        void AddPointCollection(IPointCollection newPoints);
    }

    public interface IEnvelope : IGeometry
    {
        double XMin { get; }
        double YMin { get; }
        double XMax { get; }
        double YMax { get; }
        double Width { get; }
        double Height { get; }
        void PutCoords(double XMin, double YMin, double XMax, double YMax);
        void Expand(double dx, double dy, bool asRatio);
    }

    public interface IRing : IGeometry { }
    public interface ITopologicalOperator3 : ITopologicalOperator { }

    public interface ITransform2D
    {
        void Move(double dx, double dy);
    }

    public interface IProximityOperator
    {
        void QueryNearestPoint(IPoint inPoint, esriSegmentExtension extension, IPoint nearest);
    }

    public interface IGeographicCoordinateSystem : ISpatialReference { }
    public interface IProjectedCoordinateSystem : ISpatialReference { }

    public interface ISpatialReferenceFactory
    {
        IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int pcsType);
        IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType);
    }

    public interface ISpatialReferenceFactory3 : ISpatialReferenceFactory { }

    [ComImport, Guid("5b0d2d3c-0b56-4d8e-9a55-0f4f70bf4b21"), CoClass(typeof(SpatialReferenceEnvironmentClass))]
    public interface SpatialReferenceEnvironment : ISpatialReferenceFactory3 { }

    [ComImport, Guid("e9d2a4f0-7c1b-4b8a-8f3e-4a3c0f1d9b62"), CoClass(typeof(PolylineClass))]
    public interface Polyline : IPolyline { }

    /// <summary>
    /// Spatial references by their EPSG code: "EPSG:&lt;code&gt;". The stand-in has no coordinate system
    /// database: the EPSG's geographic 2D systems are the codes 4000-4999, any other code is projected.
    /// </summary>
    public class SpatialReferenceEnvironmentClass : SpatialReferenceEnvironment
    {
        static bool Geografico(int codice) => codice >= 4000 && codice < 5000;

        public IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int pcsType)
        {
            // Any positive code outside 4000-4999 is accepted here, unlike ArcObjects, which fails
            // for a code it does not know.
            if (pcsType <= 0 || Geografico(pcsType)) throw new ArgumentException("Non è un sistema proiettato: " + pcsType);
            return new RiferimentoSpaziale("EPSG:" + pcsType);
        }

        public IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType)
        {
            if (!Geografico(gcsType)) throw new ArgumentException("Non è un sistema geografico: " + gcsType);
            return new RiferimentoSpaziale("EPSG:" + gcsType);
        }
    }

    partial class RiferimentoSpaziale : IProjectedCoordinateSystem, IGeographicCoordinateSystem, IClone
    {
        public int FactoryCode
        {
            get
            {
                int codice;
                return Name != null && Name.StartsWith("EPSG:") && int.TryParse(Name.Substring(5), out codice) ? codice : 0;
            }
        }

        public IClone Clone() => new RiferimentoSpaziale(Name);
        public bool IsEqual(IClone other) => other is ISpatialReference sr && sr.Name == Name;
    }

    public abstract partial class Geometria : ITopologicalOperator3, ITransform2D, IProximityOperator, IClone
    {
        public IEnvelope Envelope
        {
            get
            {
                var busta = new EnvelopeClass { SpatialReference = SpatialReference };
                if (!G.IsEmpty) busta.PutCoords(G.EnvelopeInternal.MinX, G.EnvelopeInternal.MinY, G.EnvelopeInternal.MaxX, G.EnvelopeInternal.MaxY);
                return busta;
            }
        }

        public void Move(double dx, double dy) => G = AffineTransformation.TranslationInstance(dx, dy).Transform(G);

        public void QueryNearestPoint(IPoint inPoint, esriSegmentExtension extension, IPoint nearest)
        {
            Coordinate vicino = DistanceOp.NearestPoints(G, N(inPoint))[0];
            nearest.PutCoords(vicino.X, vicino.Y);
            nearest.SpatialReference = SpatialReference;
        }

        public IClone Clone()
        {
            var copia = (Geometria)MemberwiseClone();
            copia.G = G.Copy();
            return copia;
        }

        public bool IsEqual(IClone other) => other is Geometria g && g.GeometryType == GeometryType && g.G.EqualsExact(G);

        public void AddPointCollection(IPointCollection newPoints)
        {
            object mancante = Type.Missing;
            for (int i = 0; i < newPoints.PointCount; i++) AddPoint(newPoints.get_Point(i), ref mancante, ref mancante);
        }
    }

    public partial class PolygonClass
    {
        Polygon[] Parti => Enumerable.Range(0, G.NumGeometries).Select(i => G.GetGeometryN(i)).OfType<Polygon>().Where(p => !p.IsEmpty).ToArray();

        public IGeometryBag ExteriorRingBag
        {
            get
            {
                var bag = new GeometryBagClass { SpatialReference = SpatialReference };
                foreach (Polygon p in Parti) bag.Geometrie.Add(new RingClass(p.ExteriorRing, SpatialReference));
                return bag;
            }
        }

        public IGeometryBag get_InteriorRingBag(IRing exteriorRing)
        {
            var bag = new GeometryBagClass { SpatialReference = SpatialReference };
            Polygon parte = Parti.FirstOrDefault(p => p.ExteriorRing.EqualsExact(((Geometria)exteriorRing).G));
            if (parte != null) bag.Geometrie.AddRange(parte.InteriorRings.Select(r => new RingClass(r, SpatialReference)));
            return bag;
        }
    }

    /// <summary>A closed path of a polygon.</summary>
    public class RingClass : Geometria, IRing, IPointCollection
    {
        public RingClass() { }
        internal RingClass(LineString anello, ISpatialReference sr) { G = anello.Copy(); SpatialReference = sr; }
        internal override int Dimensione => 1;
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryRing;
    }

    public class EnvelopeClass : Geometria, IEnvelope
    {
        internal override int Dimensione => 2;
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryEnvelope;
        Envelope E => G.EnvelopeInternal;
        public double XMin => E.MinX;
        public double YMin => E.MinY;
        public double XMax => E.MaxX;
        public double YMax => E.MaxY;
        public double Width => E.Width;
        public double Height => E.Height;

        public void PutCoords(double XMin, double YMin, double XMax, double YMax)
        {
            G = Fabbrica.ToGeometry(new Envelope(XMin, XMax, YMin, YMax));
        }

        public void Expand(double dx, double dy, bool asRatio)
        {
            if (G.IsEmpty) return;
            double mx = asRatio ? E.Width * (dx - 1) / 2 : dx, my = asRatio ? E.Height * (dy - 1) / 2 : dy;
            PutCoords(E.MinX - mx, E.MinY - my, E.MaxX + mx, E.MaxY + my);
        }
    }

    public partial class GeometryBagClass
    {
        public IEnvelope Envelope
        {
            get
            {
                var busta = new EnvelopeClass { SpatialReference = SpatialReference };
                var totale = new Envelope();
                foreach (IGeometry g in Geometrie) totale.ExpandToInclude(Geometria.N(g).EnvelopeInternal);
                if (!totale.IsNull) busta.PutCoords(totale.MinX, totale.MinY, totale.MaxX, totale.MaxY);
                return busta;
            }
        }
    }

    public partial interface GeometryBag : IGeometryCollection { }

    public partial class PolylineClass : Polyline { }
}
