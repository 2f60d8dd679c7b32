// Stand-in of ArcObjects' esriSystem (arrays, UIDs, names, variant arrays) for the project's callers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: InternalsVisibleTo("ArcMap")]

namespace ESRI.ArcGIS.esriSystem
{
    public interface IArray
    {
        int Count { get; }
        object get_Element(int index);
        void Add(object unk);
        void RemoveAll();
    }

    public class ArrayClass : IArray
    {
        internal readonly List<object> Elementi = new List<object>();
        public int Count => Elementi.Count;
        public object get_Element(int index) => Elementi[index];
        public void Add(object unk) => Elementi.Add(unk);
        public void RemoveAll() => Elementi.Clear();
    }

    public interface IVariantArray
    {
        int Count { get; }
        object get_Element(int index);
        void Add(object element);
    }

    public class VarArrayClass : IVariantArray
    {
        readonly List<object> elementi = new List<object>();
        public int Count => elementi.Count;
        public object get_Element(int index) => elementi[index];
        public void Add(object element) => elementi.Add(element);
    }

    public partial interface IUID
    {
        object Value { get; set; }
    }

    [ComImport, Guid("83fb758d-d6aa-4fb0-a7e7-0c457fe47639"), CoClass(typeof(UIDClass))]
    public interface UID : IUID { }

    public partial class UIDClass : UID
    {
        object valore;
        public object Value
        {
            get { return valore; }
            set { Guid guid; valore = Guid.TryParse(value.ToString(), out guid) ? guid.ToString("B").ToUpperInvariant() : value; }   // a GUID, or a ProgID or add-in id
        }
    }

    /// <summary>A name object: opens what it names.</summary>
    public interface IName
    {
        object Open();
    }

    public interface ITrackCancel { }

    public interface IPropertySet { }
}
