// Stand-in of ArcObjects' ESRI.ArcGIS.Geoprocessing interfaces, as the project calls them.
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public enum esriGPParameterDirection { esriGPParameterDirectionInput = 0, esriGPParameterDirectionOutput = 1 }
    public enum esriGPParameterType { esriGPParameterTypeRequired = 0, esriGPParameterTypeOptional = 1, esriGPParameterTypeDerived = 2 }

    public interface IGPEnvironmentManager { }

    public interface IGPFunction
    {
        string Name { get; }
        string DisplayName { get; }
        IArray ParameterInfo { get; }
        object GetRenderer(IGPParameter pParam);
        int HelpContext { get; }
        string HelpFile { get; }
        bool IsLicensed();
        string MetadataFile { get; }
        UID DialogCLSID { get; }
        IName FullName { get; }
        IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);
        void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message);
    }

    public interface IGPFunctionFactory
    {
        string Name { get; }
        string Alias { get; }
        UID CLSID { get; }
        IGPFunction GetFunction(string Name);
        IGPName GetFunctionName(string Name);
        IEnumGPName GetFunctionNames();
        IEnumGPEnvironment GetFunctionEnvironments();
    }

    public interface IGPFunctionName { }

    public interface IGPParameter
    {
        string Name { get; }
        string DisplayName { get; }
        IGPDataType DataType { get; }
        IGPValue Value { get; }
        esriGPParameterDirection Direction { get; }
        esriGPParameterType ParameterType { get; }
    }

    public interface IGPParameter3 : IGPParameter { }

    public interface IGPParameterEdit
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        IGPDataType DataType { get; set; }
        IGPValue Value { get; set; }
        esriGPParameterDirection Direction { get; set; }
        esriGPParameterType ParameterType { get; set; }
    }

    public interface IGPParameterEdit3 : IGPParameterEdit { }

    public interface IGPFeatureLayerType : IGPDataType { }
    [ComImport, Guid("cc418d16-7e26-487c-a0b5-abd2c1c2570e"), CoClass(typeof(GPFeatureLayerTypeClass))]
    public interface GPFeatureLayerType : IGPFeatureLayerType { }
    public interface IGPTableViewType : IGPDataType { }
    public interface IGPStringType : IGPDataType { }
    [ComImport, Guid("6b6dec68-2ee6-4918-9ada-756e837eeeb3"), CoClass(typeof(GPStringTypeClass))]
    public interface GPStringType : IGPStringType { }

    public interface IGPMultiValueType : IGPDataType
    {
        IGPDataType MemberDataType { get; set; }
    }

    public interface IGPCompositeDataType : IGPDataType
    {
        void AddDataType(IGPDataType dataType);
    }

    public interface IGPFeatureLayer : IGPValue { }
    [ComImport, Guid("2a091234-43a0-4a91-bf80-d8218d2e4444"), CoClass(typeof(GPFeatureLayerClass))]
    public interface GPFeatureLayer : IGPFeatureLayer { }
    public interface IGPTableView : IGPValue { }

    public interface IGPString : IGPValue
    {
        string Value { get; set; }
    }

    [ComImport, Guid("f2b46b9a-9c1d-459b-87f3-45b4f7b4ea54"), CoClass(typeof(GPStringClass))]
    public interface GPString : IGPString { }

    public interface IGPMultiValue : IGPValue
    {
        int Count { get; }
        IGPValue get_Value(int index);
        void AddValue(IGPValue value);
        IGPDataType MemberDataType { get; set; }
    }

    public interface IGpValueTableObject
    {
        void SetColumns(int numColumns);
        int AddRow(ref object row);
    }

    public interface IGPUtilities
    {
        IGPMessages InternalValidate(IArray paramInfo, IArray paramvalues, bool updateValues, bool useControl, IGPEnvironmentManager envMgr);
        IGPValue UnpackGPValue(object pParam);
        void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter);
        void DecodeTableView(IGPValue value, out ITable table, out IQueryFilter queryFilter);
    }

    public interface IGPUtilities3 : IGPUtilities
    {
        ILayer DecodeLayer(IGPValue value);
    }

    public interface IGeoProcessorResult
    {
        IGPValue GetOutput(int index);
    }

    public interface IDEUtilities
    {
        IDataset OpenDataset(IDataElement dataElement);
    }

    public interface IGeoProcessor
    {
        bool LogHistory { get; set; }
        bool AddOutputsToMap { get; set; }
        bool OverwriteOutput { get; set; }
        int MessageCount { get; }
        string GetMessage(int index);
        string GetMessages(ref object severity);
        IGeoProcessorResult Execute(string Name, IVariantArray ipValues, ITrackCancel pTrackCancel);
        void AddToolbox(string toolbox);
    }

    public interface IGeoProcessor2 : IGeoProcessor
    {
        bool AddToResults { get; set; }
        IGPMessages GetReturnMessages();
    }
}
