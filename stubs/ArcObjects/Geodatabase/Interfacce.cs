// Stand-in of ArcObjects' ESRI.ArcGIS.Geodatabase interfaces (data access), as the project calls them.
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger = 0, esriFieldTypeInteger = 1, esriFieldTypeSingle = 2, esriFieldTypeDouble = 3,
        esriFieldTypeString = 4, esriFieldTypeDate = 5, esriFieldTypeOID = 6, esriFieldTypeGeometry = 7, esriFieldTypeGUID = 10
    }

    public enum esriDomainType { esriDTRange = 1, esriDTCodedValue = 2 }
    public enum esriSpatialRelEnum { esriSpatialRelIntersects = 1, esriSpatialRelContains = 8 }
    public enum esriFeatureType { esriFTSimple = 1 }

    public partial interface IField
    {
        string Name { get; }
        string AliasName { get; }
        esriFieldType Type { get; }
        int Length { get; }
        bool IsNullable { get; }
        IDomain Domain { get; }
        IGeometryDef GeometryDef { get; }
    }

    public partial interface IFieldEdit : IField
    {
        string Name_2 { set; }
        string AliasName_2 { set; }
        esriFieldType Type_2 { set; }
        int Length_2 { set; }
        bool IsNullable_2 { set; }
        IDomain Domain_2 { set; }
        IGeometryDef GeometryDef_2 { set; }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
        Indicizzato<IField> Field { get; }
        int FindField(string name);
    }

    public partial interface IFieldsEdit : IFields
    {
        void AddField(IField field);
    }

    public interface IGeometryDef
    {
        esriGeometryType GeometryType { get; }
        ISpatialReference SpatialReference { get; }
    }

    public interface IGeometryDefEdit : IGeometryDef
    {
        esriGeometryType GeometryType_2 { set; }
        ISpatialReference SpatialReference_2 { set; }
    }

    public interface IDomain
    {
        string Name { get; set; }
        esriDomainType Type { get; }
        esriFieldType FieldType { get; set; }
    }

    public interface ICodedValueDomain
    {
        int CodeCount { get; }
        object get_Value(int index);
        string get_Name(int index);
        void AddCode(object value, string name);
    }

    public partial interface IDataset
    {
        string Name { get; }
        string BrowseName { get; }
        IWorkspace Workspace { get; }
        void Delete();
    }

    public interface IGeoDataset
    {
        ISpatialReference SpatialReference { get; }
    }

    public partial interface IWorkspace
    {
        string PathName { get; }
    }

    public interface IWorkspaceName
    {
        string PathName { get; }
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
        IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd);
    }

    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
        ITable OpenTable(string name);
        IFeatureDataset OpenFeatureDataset(string name);
        IFeatureDataset CreateFeatureDataset(string name, ISpatialReference spatialReference);
        IFeatureClass CreateFeatureClass(string name, IFields fields, UID CLSID, UID EXTCLSID, esriFeatureType featureType, string shapeFieldName, string configKeyword);
        ITable CreateTable(string name, IFields fields, UID CLSID, UID EXTCLSID, string configKeyword);
    }

    public partial interface IFeatureDataset
    {
        IFeatureClass CreateFeatureClass(string name, IFields fields, UID CLSID, UID EXTCLSID, esriFeatureType featureType, string shapeFieldName, string configKeyword);
    }

    public partial interface IWorkspaceEdit
    {
        void StartEditing(bool withUndoRedo);
        void StopEditing(bool saveEdits);
        void StartEditOperation();
        void StopEditOperation();
        bool IsBeingEdited();
    }

    public partial interface IClass
    {
        IFields Fields { get; }
        int FindField(string name);
    }

    public partial interface ITable : IClass
    {
        ICursor Search(IQueryFilter queryFilter, bool recycling);
        ICursor Update(IQueryFilter queryFilter, bool recycling);
        ICursor Insert(bool useBuffering);
        IRow CreateRow();
        IRowBuffer CreateRowBuffer();
        IRow GetRow(int OID);
        int RowCount(IQueryFilter queryFilter);
    }

    public partial interface IFeatureClass : IClass
    {
        string ShapeFieldName { get; }
        esriGeometryType ShapeType { get; }
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
        IFeatureCursor Update(IQueryFilter filter, bool recycling);
        IFeatureCursor Insert(bool useBuffering);
        IFeature CreateFeature();
        IFeatureBuffer CreateFeatureBuffer();
        IFeature GetFeature(int ID);
        int FeatureCount(IQueryFilter queryFilter);
    }

    public interface IRowBuffer
    {
        IFields Fields { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
        Indicizzato<object> Value { get; }
    }

    public interface IRow : IRowBuffer
    {
        bool HasOID { get; }
        int OID { get; }
        ITable Table { get; }
        void Store();
        void Delete();
    }

    public interface IFeatureBuffer : IRowBuffer
    {
        IGeometry Shape { get; set; }
    }

    public partial interface IFeature : IRow
    {
        IGeometry Shape { get; set; }
        IGeometry ShapeCopy { get; }
    }

    public partial interface ICursor
    {
        IRow NextRow();
        void UpdateRow(IRow row);
        void DeleteRow();
        object InsertRow(IRowBuffer buffer);
        void Flush();
    }

    public partial interface IFeatureCursor
    {
        IFeature NextFeature();
        void UpdateFeature(IFeature feature);
        void DeleteFeature();
        object InsertFeature(IFeatureBuffer buffer);
        void Flush();
    }

    public interface IQueryFilter
    {
        string WhereClause { get; set; }
        string SubFields { get; set; }
    }

    public interface ISpatialFilter : IQueryFilter
    {
        IGeometry Geometry { get; set; }
        string GeometryField { get; set; }
        esriSpatialRelEnum SpatialRel { get; set; }
    }

    [ComImport, Guid("1a037245-8709-42ce-903a-c19cf08fedc0"), CoClass(typeof(SpatialFilterClass))]
    public interface SpatialFilter : ISpatialFilter { }

    public partial interface ISelectionSet
    {
        int Count { get; }
        IEnumIDs IDs { get; }
    }

    public interface IEnumIDs
    {
        int Next();
        void Reset();
    }

    /// <summary>A data element: a dataset described by its catalog path.</summary>
    public interface IDataElement
    {
        string CatalogPath { get; }
    }

    public interface IDEFeatureClass { }

    /// <summary>ArcObjects' indexed properties (row.Value[i], fields.Field[i]).</summary>
    public sealed class Indicizzato<T>
    {
        readonly global::System.Func<int, T> leggi;
        readonly global::System.Action<int, T> scrivi;
        internal Indicizzato(global::System.Func<int, T> leggi, global::System.Action<int, T> scrivi = null) { this.leggi = leggi; this.scrivi = scrivi; }
        public T this[int index]
        {
            get { return leggi(index); }
            // An assignment to a read-only indexed property compiles here and throws
            // NotSupportedException only when run; in ArcObjects interop such an assignment does
            // not compile.
            set { if (scrivi == null) throw new global::System.NotSupportedException("read-only indexed property"); scrivi(index, value); }
        }
    }
}
