using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Editor;
namespace LANRATEC.DBTopo.EditorArcGIS
{
	public partial class frmFonti : global::System.Windows.Forms.Form
	{
		public class Fonte
		{
			public string ID_FONTE { get; set; }
			public string TIPO_FONTE { get; set; }
			public string CATEGORIA { get; set; }
			public string FORMATO { get; set; }
			public string ENTE_PROD { get; set; }
			public string PRODOTTO { get; set; }
			public string CONTENUTO { get; set; }
		}

		private DialogResult result = DialogResult.Cancel;
		private List<Fonte> listaFonti = null;
		private SGSortableBindingList<Fonte> sortedList = null;
		public Fonte fonteSelezionata = null;
		private IWorkspace workspace = null;
		
		public frmFonti(IWorkspace workspace)
		{
			InitializeComponent();
			this.workspace = workspace;
		}
		
		/// <summary>
		/// The constructor does not load anything, so this must run before the dialog is shown.
		/// </summary>
		public void CaricaDati()
		{
			listaFonti = new List<Fonte>();
			
			try {
				// If the FONTE class is not found, the grid and combos stay empty and filtering
				// works on an empty list.
				IFeatureClass fc = UiUtils.get_feature_class(workspace, "FONTE");
				if (fc != null) {
					IFeatureCursor fcursor = fc.Search(null, false);
					int fidx_id_fonte = fcursor.Fields.FindField("ID_FONTE");
					int fidx_tipo_fonte = fcursor.Fields.FindField("TIPO_FONTE");
					int fidx_categoria = fcursor.Fields.FindField("CATEGORIA");
					int fidx_formato = fcursor.Fields.FindField("FORMATO");
					int fidx_ente_prod = fcursor.Fields.FindField("ENTE_PROD");
					int fidx_prodotto = fcursor.Fields.FindField("PRODOTTO");
					int fidx_contenuto = fcursor.Fields.FindField("CONTENUTO");
					IFeature feature = fcursor.NextFeature();
					while (feature != null) {
						// Formatting with "{0}" turns null or DBNull into an empty string, so the
						// later Trim and IndexOf calls never see null.
						listaFonti.Add(new Fonte() {
							ID_FONTE = string.Format("{0}", feature.Value[fidx_id_fonte]),
							TIPO_FONTE = string.Format("{0}", feature.Value[fidx_tipo_fonte]),
							CATEGORIA = UiUtils.get_domain_text(feature.Fields.Field[fidx_categoria].Domain, string.Format("{0}", feature.Value[fidx_categoria])),
							FORMATO = UiUtils.get_domain_text(feature.Fields.Field[fidx_formato].Domain, string.Format("{0}", feature.Value[fidx_formato])),
							ENTE_PROD = string.Format("{0}", feature.Value[fidx_ente_prod]),
							PRODOTTO = string.Format("{0}", feature.Value[fidx_prodotto]),
							CONTENUTO = string.Format("{0}", feature.Value[fidx_contenuto])
						});
						feature = fcursor.NextFeature();
					}
					// The cursor is released here because it holds a geodatabase resource that
					// .NET collection alone may not free in time.
					ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(fcursor);
					fcursor = null;
					
					sortedList = new SGSortableBindingList<Fonte>(listaFonti);
					grdFonti.DataSource = sortedList;
					grdFonti.AutoGenerateColumns = false;
					grdFonti.Refresh();
					
					foreach (DataGridViewColumn column in grdFonti.Columns) {
						// With Programmatic mode, a header click sorts only through
						// dataGridView1_ColumnHeaderMouseClick.
						column.SortMode = DataGridViewColumnSortMode.Programmatic;
					}

					string[] empty = { string.Empty };

					// Union puts the empty entry first and drops any blank value equal to it, so
					// the first item always means "no filter". Setting DataSource can raise
					// SelectedIndexChanged, so listaFonti must already be filled at this point.
					var categorie = listaFonti.OrderBy(f => f.CATEGORIA).Select(f => f.CATEGORIA.Trim()).Distinct();
					cbCategoria.DataSource  = empty.Union(categorie).ToList();

					var formati = listaFonti.OrderBy(f => f.FORMATO).Select(f => f.FORMATO.Trim()).Distinct();
					cbFormato.DataSource  = empty.Union(formati).ToList();

					var enti = listaFonti.OrderBy(f => f.ENTE_PROD).Select(f => f.ENTE_PROD.Trim()).Distinct();
					cbEnteProd.DataSource  = empty.Union(enti).ToList();

					var prodotti = listaFonti.OrderBy(f => f.PRODOTTO).Select(f => f.PRODOTTO.Trim()).Distinct();
					cbProdotto.DataSource  = empty.Union(prodotti).ToList();
				}
				fc = null;
			} catch(Exception ex) {
				UiUtils.log_error("Errore di caricamento fonti", ex);
			}
		}

		private void cmdAssocia_Click(object sender, EventArgs e)
		{
			// OK is returned even with no row selected, and then fonteSelezionata stays null, so
			// callers must check it.
			result = DialogResult.OK;
			if (grdFonti.SelectedRows.Count > 0) {
				var row = grdFonti.SelectedRows[0];
				fonteSelezionata = row.DataBoundItem as Fonte;
			}
			this.Close();
		}
		
		private void cmdAnnulla_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		
		private void frmFonti_FormClosing(object sender, FormClosingEventArgs e)
		{
			// result is Cancel unless Associa was pressed, so closing through the title bar or
			// Annulla reports Cancel.
			this.DialogResult = this.result;
		}
		
		
		private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			DataGridView dgv = (DataGridView)sender;
			
			DataGridViewColumn newColumn = dgv.Columns[e.ColumnIndex];

			DataGridViewColumn oldColumn = dgv.SortedColumn;
			ListSortDirection direction;

			// If oldColumn is null, then the DataGridView is not sorted.
			if (oldColumn != null) {
				// Sort the same column again, reversing the SortOrder.
				if (oldColumn == newColumn && dgv.SortOrder == SortOrder.Ascending) {
					direction = ListSortDirection.Descending;
				} else {
					// Sort a new column and remove the old SortGlyph.
					direction = ListSortDirection.Ascending;
					oldColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
				}
			} else {
				direction = ListSortDirection.Ascending;
			}

			if (newColumn == null) {
				MessageBox.Show(
				    "Select a single column and try again.",
				    "Error: Invalid Selection",
				    MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else {
				// Sort the selected column.
				dgv.Sort(newColumn, direction);
				newColumn.HeaderCell.SortGlyphDirection =
				    direction == ListSortDirection.Ascending ?
				    SortOrder.Ascending : SortOrder.Descending;
			}
		}

		void textChanged(object sender, EventArgs e)
		{
			FiltraDati();
		}
		
		void indexChanged(object sender, EventArgs e)
		{
			FiltraDati();
		}

		void FiltraDati() {
			try {
				// Filters combine with AND. The text boxes match a case-insensitive substring,
				// while the combos need an exact match.
				var select = listaFonti.AsEnumerable();
				if (txtTipoFonte.Text != string.Empty)
					select = select.Where(f => f.TIPO_FONTE.IndexOf(txtTipoFonte.Text, StringComparison.InvariantCultureIgnoreCase) >= 0);
				if (txtContenuto.Text != string.Empty)
					select = select.Where(f => f.CONTENUTO.IndexOf(txtContenuto.Text, StringComparison.InvariantCultureIgnoreCase) >= 0);
				// Formatting turns a null SelectedValue into an empty string, so a combo with
				// nothing selected adds no filter.
				string categoria = string.Format("{0}", cbCategoria.SelectedValue);
				if (categoria != string.Empty)
					select = select.Where(f => f.CATEGORIA.Trim() == categoria);
				string formato= string.Format("{0}", cbFormato.SelectedValue);
				if (formato != string.Empty)
					select = select.Where(f => f.FORMATO.Trim() == formato);
				string ente = string.Format("{0}", cbEnteProd.SelectedValue);
				if (ente != string.Empty)
					select = select.Where(f => f.ENTE_PROD.Trim() == ente);
				string prodotto = string.Format("{0}", cbProdotto.SelectedValue);
				if (prodotto != string.Empty)
					select = select.Where(f => f.PRODOTTO.Trim() == prodotto);

				// The list is rebuilt from listaFonti in load order, so an earlier header sort is
				// not carried over.
				sortedList = new SGSortableBindingList<Fonte>(select);
				grdFonti.DataSource = sortedList;
				grdFonti.Refresh();
			} catch(Exception ex) {
				UiUtils.log_error("Errore filtrando i dati", ex);
			}
		}
	}
}
