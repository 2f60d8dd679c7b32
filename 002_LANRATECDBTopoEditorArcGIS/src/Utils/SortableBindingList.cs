using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// BindingList ordinabile per colonna: la DataGridView ordina tramite ApplySortCore
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool ordinata;
        private ListSortDirection direzione;
        private PropertyDescriptor proprieta;

        public SortableBindingList() : base()
        {
        }

        /// <summary>
        /// Copia gli elementi: l'ordinamento non modifica la sequenza di origine
        /// </summary>
        public SortableBindingList(IEnumerable<T> elementi) : base(elementi.ToList())
        {
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return ordinata; }
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return direzione; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return proprieta; }
        }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // Items is the list handed to the base constructor, always a List<T> here, so the sort
            // rewrites it in place.
            List<T> elementi = (List<T>)Items;
            // Nulls sort first; two values where neither implements IComparable throw when
            // compared.
            Comparison<T> confronto = (a, b) => Comparer<object>.Default.Compare(prop.GetValue(a), prop.GetValue(b));
            List<T> ordinati = direction == ListSortDirection.Ascending ? elementi.OrderBy(e => e, Comparer<T>.Create(confronto)).ToList()
                                                                         : elementi.OrderByDescending(e => e, Comparer<T>.Create(confronto)).ToList();
            // ordinati must be fully built before Clear, since OrderBy is deferred and would
            // otherwise read the emptied list.
            elementi.Clear();
            elementi.AddRange(ordinati);
            proprieta = prop;
            direzione = direction;
            ordinata = true;
            // Reset comes after the sort state is set, so the grid reloads every row and reads the
            // new sort column.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            // Items keep their sorted order; only the sort state is dropped.
            ordinata = false;
            proprieta = null;
        }
    }
}

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// La lista ordinabile usata dalle griglie dei valori di default e delle fonti
    /// </summary>
    public class SGSortableBindingList<T> : Utils.SortableBindingList<T>
    {
        public SGSortableBindingList(IEnumerable<T> elementi) : base(elementi)
        {
        }
    }
}
