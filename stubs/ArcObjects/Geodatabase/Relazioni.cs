// Stand-in of ArcObjects' relationship classes as the add-in uses them: the relates of layers and
// tables, made in memory between two object classes by their keys.
using System;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriRelCardinality { esriRelCardinalityOneToOne = 1, esriRelCardinalityOneToMany = 2, esriRelCardinalityManyToMany = 3 }

    public interface IRelationshipClass
    {
        IObjectClass OriginClass { get; }
        IObjectClass DestinationClass { get; }
        string OriginPrimaryKey { get; }
        string OriginForeignKey { get; }
        string ForwardPathLabel { get; }
        string BackwardPathLabel { get; }
        esriRelCardinality Cardinality { get; }
    }

    public interface IEnumRelationshipClass
    {
        IRelationshipClass Next();
        void Reset();
    }

    public interface IMemoryRelationshipClassFactory
    {
        IRelationshipClass Open(string Name, IObjectClass OriginClass, string OriginPrimaryKey, IObjectClass DestinationClass,
                                string OriginForeignKey, string ForwardLabel, string BackwardLabel, esriRelCardinality Cardinality);
    }

    public class MemoryRelationshipClassFactoryClass : IMemoryRelationshipClassFactory
    {
        public IRelationshipClass Open(string Name, IObjectClass OriginClass, string OriginPrimaryKey, IObjectClass DestinationClass,
                                       string OriginForeignKey, string ForwardLabel, string BackwardLabel, esriRelCardinality Cardinality)
        {
            if (OriginClass.FindField(OriginPrimaryKey) < 0 || DestinationClass.FindField(OriginForeignKey) < 0)
                throw new ArgumentException("Chiavi della relazione " + Name + " non trovate: " + OriginPrimaryKey + ", " + OriginForeignKey);
            return new ClasseRelazione
            {
                Nome = Name, OriginClass = OriginClass, OriginPrimaryKey = OriginPrimaryKey, DestinationClass = DestinationClass,
                OriginForeignKey = OriginForeignKey, ForwardPathLabel = ForwardLabel, BackwardPathLabel = BackwardLabel, Cardinality = Cardinality
            };
        }
    }

    internal class ClasseRelazione : IRelationshipClass
    {
        internal string Nome;
        public IObjectClass OriginClass { get; internal set; }
        public IObjectClass DestinationClass { get; internal set; }
        public string OriginPrimaryKey { get; internal set; }
        public string OriginForeignKey { get; internal set; }
        public string ForwardPathLabel { get; internal set; }
        public string BackwardPathLabel { get; internal set; }
        public esriRelCardinality Cardinality { get; internal set; }
    }
}
