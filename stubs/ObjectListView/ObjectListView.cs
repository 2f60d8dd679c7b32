// Stand-in of the ObjectListView library (namespace BrightIdeasSoftware), which this machine's NuGet
// registry does not serve: the members that AddInDock_AzioniEditor uses, over a WinForms ListView.
// A list of model objects shown in columns by property name (AspectName), grouped by the value of
// one column, sorted by a column; the columns keep their minimum width, and fill the free space if so set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }
        public bool Groupable { get; set; } = true;
        public string HeaderImageKey { get; set; }
        public int MinimumWidth { get; set; }
        public bool Sortable { get; set; } = true;
        public bool FillsFreeSpace { get; set; }
        public bool IsEditable { get; set; } = true;
        public Rectangle? CellPadding { get; set; }

        internal string Testo(object riga)
        {
            object valore = riga?.GetType().GetProperty(AspectName ?? "")?.GetValue(riga, null);
            return valore == null ? "" : valore.ToString();
        }
    }

    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject) { RowObject = rowObject; }
        public object RowObject { get; }
    }

    public class OLVGroup
    {
        public OLVGroup(string header) { Header = header; }
        public string Header { get; }
        public object TitleImage { get; set; }
        internal List<OLVListItem> Items { get; } = new List<OLVListItem>();
    }

    public class CreateGroupsEventArgs : EventArgs
    {
        public CreateGroupsEventArgs(IList<OLVGroup> groups) { Groups = groups; }
        public IList<OLVGroup> Groups { get; }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        List<object> oggetti = new List<object>();
        OLVColumn colonnaOrdinamento;
        bool adattando;   // Larghezze is setting the columns' widths

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();
        public OLVColumn AlwaysGroupByColumn { get; set; }
        public ImageList GroupImageList { get; set; }
        public string GroupWithItemCountFormat { get; set; }
        public string GroupWithItemCountSingularFormat { get; set; }
        public bool HasCollapsibleGroups { get; set; }
        public event EventHandler<CreateGroupsEventArgs> AboutToCreateGroups;

        public int SelectedIndex => SelectedIndices.Count > 0 ? SelectedIndices[0] : -1;

        public OLVListItem GetItem(int index)
        {
            return (OLVListItem)Items[index];
        }

        public void SetObjects(IEnumerable objects)
        {
            oggetti = objects == null ? new List<object>() : objects.Cast<object>().ToList();
            Ricostruisci();
        }

        public void Sort(OLVColumn column)
        {
            colonnaOrdinamento = column;
            Ricostruisci();
        }

        // Rows in groups by the grouping column (the sorted column when none is fixed), each group
        // headed by its value and count, ordered by the sort column inside.
        void Ricostruisci()
        {
            OLVColumn perGruppo = AlwaysGroupByColumn ?? colonnaOrdinamento;
            var righe = colonnaOrdinamento == null ? oggetti : oggetti.OrderBy(o => colonnaOrdinamento.Testo(o), StringComparer.CurrentCulture).ToList();
            var gruppi = new List<OLVGroup>();
            foreach (object riga in righe)
            {
                string chiave = perGruppo == null ? "" : perGruppo.Testo(riga);
                OLVGroup gruppo = gruppi.FirstOrDefault(g => g.Header == chiave);
                if (gruppo == null) gruppi.Add(gruppo = new OLVGroup(chiave));
                var elemento = new OLVListItem(riga) { Text = Columns.Count > 0 ? ((OLVColumn)Columns[0]).Testo(riga) : riga.ToString() };
                for (int i = 1; i < Columns.Count; i++) elemento.SubItems.Add(((OLVColumn)Columns[i]).Testo(riga));
                gruppo.Items.Add(elemento);
            }
            if (perGruppo != null) gruppi.Sort((a, b) => string.Compare(a.Header, b.Header, StringComparison.CurrentCulture));
            AboutToCreateGroups?.Invoke(this, new CreateGroupsEventArgs(gruppi));

            BeginUpdate();
            Items.Clear();
            Groups.Clear();
            foreach (OLVGroup gruppo in gruppi)
            {
                ListViewGroup gruppoVista = null;
                if (perGruppo != null)
                {
                    string formato = gruppo.Items.Count == 1 ? GroupWithItemCountSingularFormat : GroupWithItemCountFormat;
                    gruppoVista = new ListViewGroup(string.IsNullOrEmpty(formato) ? gruppo.Header : gruppo.Header + " (" + string.Format(formato, gruppo.Items.Count) + ")");
                    Groups.Add(gruppoVista);
                }
                foreach (OLVListItem elemento in gruppo.Items)
                {
                    elemento.Group = gruppoVista;
                    Items.Add(elemento);
                }
            }
            EndUpdate();
        }

        // The library draws its rows, their cells and the column headers itself, whatever OwnerDraw
        // says: here the ListView's own drawing does it.
        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e) { e.DrawDefault = true; base.OnDrawColumnHeader(e); }
        protected override void OnDrawItem(DrawListViewItemEventArgs e) { e.DrawDefault = true; base.OnDrawItem(e); }
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e) { e.DrawDefault = true; base.OnDrawSubItem(e); }

        // A row is activated (double click, Enter) once it is selected: Mono's ListView also raises
        // ItemActivate for a double click off the rows, which has cleared the selection.
        protected override void OnItemActivate(EventArgs e)
        {
            if (SelectedIndices.Count > 0) base.OnItemActivate(e);
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            Larghezze();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Larghezze();
        }

        // No column narrower than its MinimumWidth; the columns that fill the free space share what the
        // others leave of the list's width.
        void Larghezze()
        {
            if (adattando) return;
            adattando = true;
            List<OLVColumn> colonne = Columns.Cast<OLVColumn>().ToList(), riempiono = colonne.Where(c => c.FillsFreeSpace).ToList();
            foreach (OLVColumn c in colonne.Where(c => c.Width < c.MinimumWidth)) c.Width = c.MinimumWidth;
            int libero = ClientSize.Width - colonne.Where(c => !c.FillsFreeSpace).Sum(c => c.Width);
            foreach (OLVColumn c in riempiono) c.Width = Math.Max(c.MinimumWidth, libero / riempiono.Count);
            adattando = false;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}

namespace BrightIdeasSoftware.Design
{
    // The library's designer support: nothing of it is used at run time.
    internal static class Progettazione { }
}
