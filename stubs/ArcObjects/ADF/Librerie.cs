// Stand-in of the ArcObjects libraries that the add-in imports and takes (almost) no type from: their
// namespaces, so that its using directives resolve, and COMSupport's OLE pictures.
namespace ESRI.ArcGIS.ADF.COMSupport
{
    /// <summary>OLE pictures: a command item's face is the bitmap itself (nothing is drawn through COM).</summary>
    public static class OLE
    {
        public static object GetIPictureDispFromBitmap(global::System.Drawing.Bitmap bitmap) => bitmap == null ? null : new global::System.Drawing.Bitmap(bitmap);
    }
}

namespace ESRI.ArcGIS.ADF.BaseClasses { internal static class Libreria { } }
namespace ESRI.ArcGIS.GeoDatabaseUI { internal static class Libreria { } }
namespace ESRI.ArcGIS.CartoUI { internal static class Libreria { } }
namespace ESRI.ArcGIS.System { internal static class Libreria { } }   // ArcObjects' System library: its types are in esriSystem
