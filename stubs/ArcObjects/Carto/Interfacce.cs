// Stand-in of ArcObjects' Carto interfaces (maps, layers, standalone tables, selection, active view,
// graphics, map documents), as the add-in calls them. Nothing is drawn.
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public enum esriSelectionResultEnum { esriSelectionResultNew = 0, esriSelectionResultAdd = 1 }
    public enum esriViewDrawPhase { esriViewNone = 0, esriViewBackground = 1, esriViewGeography = 2, esriViewGeoSelection = 4, esriViewGraphics = 8 }

    public partial interface ILayer
    {
        bool Visible { get; set; }
        bool Valid { get; }
        double MinimumScale { get; set; }
        double MaximumScale { get; set; }
    }

    public partial interface IFeatureLayer
    {
        bool Selectable { get; set; }
    }

    public partial interface IFeatureSelection
    {
        void Add(IFeature Feature);
        void Clear();
        void SelectFeatures(IQueryFilter Filter, esriSelectionResultEnum Method, bool justOne);
    }

    public interface IFeatureRenderer { }
    public interface IAnnotateLayerPropertiesCollection { }

    public interface IGeoFeatureLayer : IFeatureLayer
    {
        IFeatureRenderer Renderer { get; set; }
        IAnnotateLayerPropertiesCollection AnnotationProperties { get; set; }
        bool DisplayAnnotation { get; set; }
        bool ScaleSymbols { get; set; }
    }

    public interface IFeatureLayerDefinition
    {
        string DefinitionExpression { get; set; }
    }

    public interface ITableFields
    {
        int FieldCount { get; }
        IField get_Field(int Index);
        IFieldInfo get_FieldInfo(int Index);
        IField FindFieldByAlias(string Alias);
    }

    public interface ILayerFields : ITableFields { }

    public interface IOrderedLayerFields
    {
        IFieldInfoSet FieldInfos { get; }
    }

    public interface IDisplayExpressionProperties
    {
        string Expression { get; set; }
        bool IsExpressionSimple { get; set; }
    }

    public interface IDisplayString
    {
        IDisplayExpressionProperties ExpressionProperties { get; }
        string FindDisplayString(IObject pObject);
    }

    public interface IDataLayer
    {
        IName DataSourceName { get; set; }
    }

    public interface IDisplayTable
    {
        ITable DisplayTable { get; }
    }

    public interface ITableSelection
    {
        ISelectionSet SelectionSet { get; set; }
    }

    public interface IRelationshipClassCollection
    {
        IEnumRelationshipClass RelationshipClasses { get; }
    }

    public interface IRelationshipClassCollectionEdit
    {
        void AddRelationshipClass(IRelationshipClass RelationshipClass);
        void RemoveRelationshipClass(IRelationshipClass RelationshipClass);
    }

    public interface IStandaloneTable
    {
        string Name { get; set; }
        ITable Table { get; set; }
        bool Valid { get; }
    }

    [ComImport, Guid("a3b6f1d2-4c8e-4e17-b9d0-6e2a5c7f1b38"), CoClass(typeof(StandaloneTableClass))]
    public interface StandaloneTable : IStandaloneTable { }

    public interface IStandaloneTableCollection
    {
        int StandaloneTableCount { get; }
        IStandaloneTable get_StandaloneTable(int Index);
        void AddStandaloneTable(IStandaloneTable Table);
        void RemoveStandaloneTable(IStandaloneTable Table);
    }

    public interface ICompositeLayer
    {
        int Count { get; }
        ILayer get_Layer(int Index);
    }

    public interface IGroupLayer : ILayer
    {
        bool Expanded { get; set; }
        void Add(ILayer Layer);
        void Delete(ILayer Layer);
    }

    [ComImport, Guid("4e8a1c7d-9b2f-4d3a-8c61-f05b2e9d7a46"), CoClass(typeof(GroupLayerClass))]
    public interface GroupLayer : IGroupLayer { }

    public interface IEnumLayer
    {
        ILayer Next();
        void Reset();
    }

    /// <summary>The features selected in a map, as IMap.FeatureSelection hands them out.</summary>
    public interface ISelection { }

    public interface IMap
    {
        string Name { get; set; }
        int LayerCount { get; }
        ILayer get_Layer(int Index);
        IEnumLayer get_Layers(UID uid, bool recursive);
        void AddLayer(ILayer Layer);
        void DeleteLayer(ILayer Layer);
        ISelection FeatureSelection { get; }
        int SelectionCount { get; }
        void ClearSelection();
        ISpatialReference SpatialReference { get; set; }
        esriUnits MapUnits { get; set; }
        esriUnits DistanceUnits { get; set; }
    }

    public interface IActiveView
    {
        IMap FocusMap { get; }
        IEnvelope Extent { get; set; }
        IScreenDisplay ScreenDisplay { get; }
        void Refresh();
        void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope);
    }

    public delegate void IActiveViewEvents_SelectionChangedEventHandler();
    public delegate void IActiveViewEvents_ItemDeletedEventHandler(object Item);

    public interface IActiveViewEvents_Event
    {
        event IActiveViewEvents_SelectionChangedEventHandler SelectionChanged;
        event IActiveViewEvents_ItemDeletedEventHandler ItemDeleted;
    }

    public interface IElement
    {
        IGeometry Geometry { get; set; }
    }

    public interface IGraphicsContainer
    {
        void AddElement(IElement Element, int zorder);
        void DeleteAllElements();
    }

    public interface IGraphicsContainerSelect
    {
        int ElementSelectionCount { get; }
        void SelectAllElements();
        IElement SelectedElement(int Index);
    }

    public interface IMapDocument
    {
        int MapCount { get; }
        IMap get_Map(int mapIndex);
        void Open(string sDocument, string bsPassword);
        void Close();
    }

    public interface IIdentifyObj
    {
        void Flash(IScreenDisplay pDisplay);
    }

    public interface IMapLayerInfo { }

    /// <summary>An edit template: the layer the editor creates features in.</summary>
    public interface IEditTemplate
    {
        string Name { get; }
        ILayer Layer { get; }
    }
}
