// Stand-in of ArcObjects' esriSystem: clones, object copies, units, and the UID's subtype, for the
// add-in's callers.
using System;

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriUnits { esriUnknownUnits = 0, esriMeters = 9, esriDecimalDegrees = 10 }

    public partial interface IUID
    {
        int SubType { get; set; }
    }

    public partial class UIDClass
    {
        public int SubType { get; set; }
    }

    public interface IClone
    {
        IClone Clone();
        bool IsEqual(IClone other);
    }

    public interface IObjectCopy
    {
        object Copy(object pInObject);
    }

    /// <summary>Copies an object that can clone itself.</summary>
    public class ObjectCopyClass : IObjectCopy
    {
        public object Copy(object pInObject)
        {
            if (pInObject == null) return null;
            return (pInObject as IClone ?? throw new NotSupportedException("IObjectCopy.Copy of a " + pInObject.GetType().Name)).Clone();
        }
    }
}
