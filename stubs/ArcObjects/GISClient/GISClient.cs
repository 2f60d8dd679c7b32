// Stand-in of ArcObjects' GISClient, as far as the add-in names it (the type of an XML validation
// error; the stand-in reaches no GIS server).
namespace ESRI.ArcGIS.GISClient
{
    public class XmlValidationError
    {
        public string Message { get; set; }
    }
}
