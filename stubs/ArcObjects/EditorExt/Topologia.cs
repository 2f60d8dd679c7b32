// Stand-in of ArcMap's topology extension (ESRI.ArcGIS.EditorExt): the map topology of some feature
// classes and its topology graph, built through NetTopologySuite: the classes' lines and polygon
// boundaries noded into edges, with their end points as nodes.
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.EditorExt
{
    public interface ITopologyGraph { }

    public interface ITopologyGraph4 : ITopologyGraph
    {
        void Build(IEnvelope pEnv, bool maintainSelection);
        void SetEmpty();
    }

    public interface IMapTopology
    {
        ITopologyGraph Cache { get; }
        void AddClass(IFeatureClass pClass);
        void ClearClasses();
    }

    public interface IMapTopology2 : IMapTopology
    {
        void AddLayer(IFeatureLayer pLayer);
        void ClearLayers();
    }

    public interface ITopologyExtension : IExtension
    {
        IMapTopology MapTopology { get; }
        object CurrentTopology { get; set; }
    }

    internal class EstensioneTopologia : ITopologyExtension
    {
        internal EstensioneTopologia(Applicazione app) { }
        public string Name => Estensioni.NomeTopologia;
        public IMapTopology MapTopology { get; } = new TopologiaMappa();
        public object CurrentTopology { get; set; }
    }

    internal class TopologiaMappa : IMapTopology2
    {
        internal readonly List<IFeatureClass> Classi = new List<IFeatureClass>();
        readonly GrafoTopologico grafo;
        internal TopologiaMappa() { grafo = new GrafoTopologico(this); }
        public ITopologyGraph Cache => grafo;
        public void AddClass(IFeatureClass pClass) { if (!Classi.Contains(pClass)) Classi.Add(pClass); }
        public void ClearClasses() => Classi.Clear();
        public void AddLayer(IFeatureLayer pLayer) => AddClass(pLayer.FeatureClass);
        public void ClearLayers() => Classi.Clear();
    }

    internal class GrafoTopologico : ITopologyGraph4
    {
        readonly TopologiaMappa topologia;
        internal List<LineString> Archi = new List<LineString>();
        internal List<Coordinate> Nodi = new List<Coordinate>();
        internal GrafoTopologico(TopologiaMappa topologia) { this.topologia = topologia; }

        /// <summary>
        /// maintainSelection is ignored because this graph keeps no selection. In ArcObjects it
        /// keeps the selected topology elements selected through the rebuild.
        /// </summary>
        public void Build(IEnvelope pEnv, bool maintainSelection)
        {
            var linee = new List<NetTopologySuite.Geometries.Geometry>();
            foreach (IFeatureClass classe in topologia.Classi)
            {
                IFeatureCursor cursore = classe.Search(new SpatialFilterClass { Geometry = pEnv, SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects }, false);
                for (IFeature f = cursore.NextFeature(); f != null; f = cursore.NextFeature())
                {
                    var g = Geometria.N(f.Shape);
                    if (g.Dimension == Dimension.Surface) linee.Add(g.Boundary);
                    else if (g.Dimension == Dimension.Curve) linee.Add(g);
                }
            }
            SetEmpty();
            if (linee.Count == 0) return;
            var noded = Geometria.Fabbrica.BuildGeometry(linee).Union();
            Archi = Enumerable.Range(0, noded.NumGeometries).Select(noded.GetGeometryN).OfType<LineString>().ToList();
            Nodi = Archi.SelectMany(a => new[] { a.StartPoint.Coordinate, a.EndPoint.Coordinate }).Distinct().ToList();
        }

        public void SetEmpty()
        {
            Archi = new List<LineString>();
            Nodi = new List<Coordinate>();
        }
    }
}
