// Stand-in of ArcObjects' ESRI.ArcGIS.Geometry interfaces, as the project calls them.
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType
    {
        esriGeometryNull = 0, esriGeometryPoint = 1, esriGeometryMultipoint = 2, esriGeometryPolyline = 3,
        esriGeometryPolygon = 4, esriGeometryBag = 17, esriGeometryEnvelope = 5, esriGeometryRing = 11, esriGeometryLine = 13
    }

    public enum esriBufferConstructionEndEnum { esriBufferConstructionRounded = 0, esriBufferConstructionFlat = 1 }

    public partial interface ISpatialReference
    {
        string Name { get; }
    }

    public partial interface IGeometry
    {
        esriGeometryType GeometryType { get; }
        bool IsEmpty { get; }
        ISpatialReference SpatialReference { get; set; }
    }

    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
        void PutCoords(double x, double y);
        int Compare(IPoint otherPoint);
    }

    public interface IPolyline : IGeometry
    {
        IPoint FromPoint { get; }
        IPoint ToPoint { get; }
    }

    public interface IPolygon : IGeometry { }

    public partial interface IPolygon4 : IPolygon
    {
        IGeometryBag ConnectedComponentBag { get; }
    }

    public partial interface IPointCollection
    {
        int PointCount { get; }
        IPoint get_Point(int i);
        void AddPoint(IPoint inPoint, ref object before, ref object after);
    }

    public interface IGeometryCollection
    {
        int GeometryCount { get; }
        IGeometry get_Geometry(int index);
        void AddGeometry(IGeometry inGeometry, ref object before, ref object after);
    }

    public interface IEnumGeometry
    {
        void Reset();
        IGeometry Next();
    }

    public interface IGeometryBag : IGeometry { }

    [ComImport, Guid("d9b512a3-0fb6-4263-912c-003af31147f2"), CoClass(typeof(GeometryBagClass))]
    public partial interface GeometryBag : IGeometryBag { }

    public interface ITopologicalOperator
    {
        IGeometry Buffer(double distance);
        IGeometry Boundary { get; }
        void ConstructUnion(IEnumGeometry geometries);
        IGeometry SymmetricDifference(IGeometry other);
    }

    public interface IRelationalOperator
    {
        bool Equals(IGeometry other);
        bool Contains(IGeometry other);
        bool Disjoint(IGeometry other);
    }

    public interface IBufferConstruction
    {
        void ConstructBuffers(IEnumGeometry inputGeometries, double distance, IGeometryCollection outputBuffers);
    }

    public interface IBufferConstructionProperties
    {
        esriBufferConstructionEndEnum EndOption { get; set; }
        bool ExplodeBuffers { get; set; }
        bool UnionOverlappingBuffers { get; set; }
    }
}
