// Stand-in of ArcObjects' Carto layers, as far as the geoprocessing tools use them: a feature
// layer over a feature class, with a name and a selection set. Nothing is drawn.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public partial interface ILayer
    {
        string Name { get; set; }
    }

    public partial interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; set; }
    }

    public partial interface IFeatureSelection
    {
        ISelectionSet SelectionSet { get; set; }
    }

    public partial class FeatureLayerClass : IFeatureLayer, IFeatureSelection
    {
        IFeatureClass classe;
        public string Name { get; set; }

        public IFeatureClass FeatureClass
        {
            get { return classe; }
            set { classe = value; SelectionSet = new InsiemeSelezione(new int[0]); }
        }

        public ISelectionSet SelectionSet { get; set; }
    }
}
