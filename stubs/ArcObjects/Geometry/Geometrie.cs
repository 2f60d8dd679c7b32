// Stand-in of ArcObjects' geometries (points, multipoints, polylines, polygons, bags) and their operators,
// doing their work through NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Buffer;
using Nts = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.Geometry
{
    partial class RiferimentoSpaziale : ISpatialReference
    {
        public RiferimentoSpaziale(string nome) { Name = nome; }
        public string Name { get; }
    }

    /// <summary>The common part of the geometries: an NTS geometry of a given dimension.</summary>
    public abstract partial class Geometria : IGeometry, ITopologicalOperator, IRelationalOperator
    {
        internal static readonly GeometryFactory Fabbrica = new GeometryFactory();
        internal const double Tolleranza = 0.001;
        Nts g;
        List<Coordinate> vertici;   // while the geometry is built point by point

        internal Nts G
        {
            get { return g ?? (g = Vuota(Dimensione)); }
            set { g = value; vertici = null; }
        }

        internal abstract int Dimensione { get; }
        public abstract esriGeometryType GeometryType { get; }
        public bool IsEmpty => G.IsEmpty;
        public ISpatialReference SpatialReference { get; set; }

        internal static Nts N(IGeometry geometria) => ((Geometria)geometria).G;

        internal static Geometria Da(Nts nts, int dimensione, ISpatialReference sr)
        {
            Geometria risultato;
            if (dimensione == 0) risultato = new PointClass();
            else if (dimensione == 1) risultato = new PolylineClass();
            else risultato = new PolygonClass();
            risultato.G = DiDimensione(nts, dimensione);
            risultato.SpatialReference = sr;
            return risultato;
        }

        static Nts Vuota(int dimensione)
        {
            if (dimensione == 0) return Fabbrica.CreatePoint();
            return dimensione == 1 ? (Nts)Fabbrica.CreateLineString() : Fabbrica.CreatePolygon();
        }

        /// <summary>Keeps the parts of the given dimension (an overlay may give lower ones too).</summary>
        internal static Nts DiDimensione(Nts nts, int dimensione)
        {
            var parti = new List<Nts>();
            Parti(nts, dimensione, parti);
            if (parti.Count == 0) return Vuota(dimensione);
            return parti.Count == 1 ? parti[0] : Fabbrica.BuildGeometry(parti);
        }

        static void Parti(Nts nts, int dimensione, List<Nts> parti)
        {
            if (nts == null) return;
            if (nts is GeometryCollection) { for (int i = 0; i < nts.NumGeometries; i++) Parti(nts.GetGeometryN(i), dimensione, parti); }
            else if (!nts.IsEmpty && (int)nts.Dimension == dimensione) parti.Add(nts);
        }

        internal static string Wkt(IGeometry geometria) => new WKTWriter().Write(N(geometria));

        internal static IGeometry DaWkt(string wkt, int dimensione, ISpatialReference sr)
        {
            return Da(new WKTReader(Fabbrica.GeometryServices).Read(wkt), dimensione, sr);
        }

        internal static int DimensioneDi(esriGeometryType tipo)
        {
            if (tipo == esriGeometryType.esriGeometryPoint) return 0;
            return tipo == esriGeometryType.esriGeometryPolyline ? 1 : 2;
        }

        // ITopologicalOperator
        public IGeometry Buffer(double distance) => Da(G.Buffer(distance), 2, SpatialReference);
        public IGeometry Boundary => Da(G.Boundary, Dimensione - 1, SpatialReference);
        public IGeometry SymmetricDifference(IGeometry other) => Da(G.SymmetricDifference(N(other)), Dimensione, SpatialReference);
        public IGeometry Union(IGeometry other) => Da(G.Union(N(other)), Dimensione, SpatialReference);

        public void ConstructUnion(IEnumGeometry geometries)
        {
            var lista = new List<Nts>();
            geometries.Reset();
            for (IGeometry geometria = geometries.Next(); geometria != null; geometria = geometries.Next()) lista.Add(N(geometria));
            G = lista.Count == 0 ? Vuota(Dimensione) : DiDimensione(Fabbrica.BuildGeometry(lista).Union(), Dimensione);
        }

        // IRelationalOperator
        public bool Equals(IGeometry other)
        {
            Nts altra = N(other);
            if (G.IsEmpty || altra.IsEmpty) return G.IsEmpty && altra.IsEmpty;
            return G.EqualsTopologically(altra);
        }

        public bool Contains(IGeometry other) => G.Contains(N(other));
        public bool Disjoint(IGeometry other) => G.Disjoint(N(other));

        // IPointCollection, for the polylines and polygons built point by point
        public int PointCount => G.NumPoints;
        public IPoint get_Point(int i) => new PointClass { X = G.Coordinates[i].X, Y = G.Coordinates[i].Y, SpatialReference = SpatialReference };

        /// <summary>
        /// The before and after arguments are ignored, so the point always goes at the end, unlike
        /// ArcObjects, which inserts it before or after the vertex they name.
        /// </summary>
        public void AddPoint(IPoint inPoint, ref object before, ref object after)
        {
            if (vertici == null)
            {
                if (G.NumGeometries > 1) throw new NotSupportedException("IPointCollection.AddPoint on a multipart geometry");
                vertici = (G is Polygon p ? p.ExteriorRing.Coordinates.Take(Math.Max(0, p.ExteriorRing.NumPoints - 1)) : G.Coordinates).ToList();
            }
            var punti = vertici;
            punti.Add(new Coordinate(inPoint.X, inPoint.Y));
            if (Dimensione == 1) g = punti.Count < 2 ? Vuota(1) : Fabbrica.CreateLineString(punti.ToArray());
            else g = punti.Count < 3 ? Vuota(2) : Fabbrica.CreatePolygon(punti.Concat(new[] { punti[0] }).ToArray());
        }
    }

    public class PointClass : Geometria, IPoint
    {
        internal override int Dimensione => 0;
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryPoint;
        public double X { get { return ((Point)G).X; } set { PutCoords(value, G.IsEmpty ? 0 : Y); } }
        public double Y { get { return ((Point)G).Y; } set { PutCoords(G.IsEmpty ? 0 : X, value); } }
        public void PutCoords(double x, double y) => G = Fabbrica.CreatePoint(new Coordinate(x, y));

        public int Compare(IPoint otherPoint)
        {
            double dx = X - otherPoint.X, dy = Y - otherPoint.Y;
            if (Math.Abs(dx) > Tolleranza) return Math.Sign(dx);
            return Math.Abs(dy) > Tolleranza ? Math.Sign(dy) : 0;
        }
    }

    public class MultipointClass : Geometria
    {
        internal override int Dimensione => 0;
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryMultipoint;
    }

    public partial class PolylineClass : Geometria, IPolyline, IPointCollection
    {
        internal override int Dimensione => 1;
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryPolyline;
        public IPoint FromPoint => Estremo(((LineString)G.GetGeometryN(0)).StartPoint);
        public IPoint ToPoint => Estremo(((LineString)G.GetGeometryN(G.NumGeometries - 1)).EndPoint);
        IPoint Estremo(Point p) => new PointClass { G = p ?? Fabbrica.CreatePoint(), SpatialReference = SpatialReference };
    }

    public partial class PolygonClass : Geometria, IPolygon4, IPointCollection
    {
        internal override int Dimensione => 2;
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryPolygon;

        public IGeometryBag ConnectedComponentBag
        {
            get
            {
                var bag = new GeometryBagClass { SpatialReference = SpatialReference };
                for (int i = 0; i < G.NumGeometries; i++)
                    if (!G.GetGeometryN(i).IsEmpty) bag.Geometrie.Add(Da(G.GetGeometryN(i), 2, SpatialReference));
                return bag;
            }
        }
    }

    public partial class GeometryBagClass : GeometryBag, IGeometryCollection, IEnumGeometry
    {
        internal readonly List<IGeometry> Geometrie = new List<IGeometry>();
        int prossima;
        public esriGeometryType GeometryType => esriGeometryType.esriGeometryBag;
        public bool IsEmpty => Geometrie.Count == 0;
        public ISpatialReference SpatialReference { get; set; }
        public int GeometryCount => Geometrie.Count;
        public IGeometry get_Geometry(int index) => Geometrie[index];
        /// <summary>
        /// The before and after arguments are ignored, so the geometry always goes last, unlike
        /// ArcObjects, which inserts it at the index they name.
        /// </summary>
        public void AddGeometry(IGeometry inGeometry, ref object before, ref object after) => Geometrie.Add(inGeometry);
        public void Reset() => prossima = 0;
        public IGeometry Next() => prossima < Geometrie.Count ? Geometrie[prossima++] : null;
    }

    public class BufferConstructionClass : IBufferConstruction, IBufferConstructionProperties
    {
        public esriBufferConstructionEndEnum EndOption { get; set; }
        public bool ExplodeBuffers { get; set; }
        public bool UnionOverlappingBuffers { get; set; }

        public void ConstructBuffers(IEnumGeometry inputGeometries, double distance, IGeometryCollection outputBuffers)
        {
            var parametri = new BufferParameters { EndCapStyle = EndOption == esriBufferConstructionEndEnum.esriBufferConstructionFlat ? EndCapStyle.Flat : EndCapStyle.Round };
            var buffer = new List<Geometria>();
            inputGeometries.Reset();
            for (IGeometry g = inputGeometries.Next(); g != null; g = inputGeometries.Next())
                buffer.Add(Geometria.Da(Geometria.N(g).Buffer(distance, parametri), 2, g.SpatialReference));
            if (UnionOverlappingBuffers && buffer.Count > 0)
                buffer = new List<Geometria> { Geometria.Da(Geometria.Fabbrica.BuildGeometry(buffer.Select(b => b.G).ToList()).Union(), 2, buffer[0].SpatialReference) };
            object mancante = Type.Missing;
            foreach (Geometria b in buffer)
            {
                if (!ExplodeBuffers) { outputBuffers.AddGeometry(b, ref mancante, ref mancante); continue; }
                for (int i = 0; i < b.G.NumGeometries; i++)
                    outputBuffers.AddGeometry(Geometria.Da(b.G.GetGeometryN(i), 2, b.SpatialReference), ref mancante, ref mancante);
            }
        }
    }

    public interface IGeometryFactory
    {
        IGeometry CreateGeometryFromWkt(string wkt);
    }

    /// <summary>Builds a geometry (point, polyline or polygon, by the text's dimension) from its WKT text.</summary>
    public class GeometryEnvironmentClass : IGeometryFactory
    {
        public IGeometry CreateGeometryFromWkt(string wkt)
        {
            Nts nts = new WKTReader().Read(wkt);
            return Geometria.Da(nts, (int)nts.Dimension, null);
        }
    }
}
