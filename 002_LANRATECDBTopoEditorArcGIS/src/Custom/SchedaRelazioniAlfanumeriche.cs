/*
 * A WinForms control that shows and edits, inside an ArcGIS edit session, the rows of a related
 * table whose link field equals a given key. The constructor builds one grid column per table
 * field except the link field, hiding the OID column. It then queries the matching rows, fills the
 * cells with custom controls and domain labels, and sets read-only state and toolbar availability.
 * Cell edits, additions and deletions each run inside an editor operation, reaching the
 * geodatabase row through the hidden OID column. Additions and deletions then rebuild the grid and
 * reapply the editing state, and the caricamentoAttributi flag stops cells filled during loading
 * from being written back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
//esri
using ESRI.ArcGIS.Geodatabase;
using System.Linq;
using ESRI.ArcGIS.Editor;
using System.Runtime.InteropServices;

namespace LANRATEC.DBTopo.EditorArcGIS.Custom
{
    /// <summary>
    /// Panel di gestione tabella
    /// </summary>
    public class SchedaRelazioniAlfanumeriche : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Related table whose rows are listed; its field order drives both the column layout and
        /// the cell filling.
        /// </summary>
        private ITable tabella;
        /// <summary>
        /// Key value of the parent record; it appears in the query filter and is written into the
        /// link field of new rows.
        /// </summary>
        private string idLink;
        /// <summary>
        /// Name of the field linking rows to the parent; it is never shown as a column.
        /// </summary>
        private string campoLink;
        /// <summary>
        /// Only the value "1" has an effect: cmdAdd_Click then refuses to add a row once the grid
        /// already holds one.
        /// </summary>
        private string cardinalita;
        /// <summary>
        /// One column per non-link field and one row per related record.
        /// </summary>
        private DataGridView dgAttributi;
        private ToolStrip toolStrip1;
        private ToolStripButton cmdAdd;
        private ToolStripButton cmdDelete;

        //indica se eseguo la prima valorizzazione dei campi
        private bool caricamentoAttributi = false;

        /// <summary>
        /// Every handler checks its EditState, so the grid only writes while an edit session is
        /// active.
        /// </summary>
        private IEditor editor = null;
        /// <summary>
        /// When false, the add and delete buttons stay disabled even while editing.
        /// </summary>
        private bool allowAddRemove = true;
        /// <summary>
        /// Parent feature, stored again after each new related row.
        /// </summary>
        private IFeature feature = null;

        //indice della colonna OID rispetto alla griglia
        private int iOID = -1;

        #region dispose code

        /// <summary>
        /// Designer container, disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// InitializeComponent must run first because CaricaDati fills the grid it creates.
        /// GestisciEditing runs last because it walks the rows that CaricaDati has loaded.
        /// </summary>
        public SchedaRelazioniAlfanumeriche(ITable tabella, string idLink, string campoLink, IEditor editor, string cardinalita, bool allowAddRemove, ref IFeature feature)
        {
            InitializeComponent();
            this.tabella = tabella;
            this.idLink = idLink;
            this.campoLink = campoLink;
            this.editor = editor;
            this.cardinalita = cardinalita;
            this.allowAddRemove = allowAddRemove;
            this.feature = feature;

            CaricaDati();

            GestisciEditing();
        }

        /// <summary>
        /// Only drops the references; no COM object is released here.
        /// </summary>
        ~SchedaRelazioniAlfanumeriche()
        {
            try
            {
                tabella = null;
                editor = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore dispose", ex);
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: columns from the table fields, then one row per record
        /// matching the link filter. The loading flag is set for the whole run, so cell values
        /// assigned here do not reach dgAttributi_CellValueChanged.
        /// </summary>
        private void CaricaDati()
        {
            this.caricamentoAttributi = true;

            try
            {
                dgAttributi.Rows.Clear();
                dgAttributi.Columns.Clear();
                // Defaults to string, so the key is quoted unless the link field turns out to be
                // integer.
                esriFieldType chiaveDatoPadre = esriFieldType.esriFieldTypeString;

                // Read once, so bold headers reflect the edit state at load time only.
                bool enabled_editing = (editor.EditState == esriEditState.esriStateEditing);

                //legge gli attributi
                for (int i = 0; i < tabella.Fields.FieldCount; i++)
                {
                    IField fld = tabella.Fields.get_Field(i);

                    //salta il campo link
                    if (fld.Name == campoLink)
                    {
                        chiaveDatoPadre = fld.Type;
                        continue;
                    }

                    // The column name is the field name and the header is the alias. Cell edits
                    // later look the field up by this name.
                    int ind = dgAttributi.Columns.Add(fld.Name, fld.AliasName);

                    //se in modifica ed è obbligatorio metti evidenza
                    if (enabled_editing && (!fld.IsNullable))
                    {
                        Font font_corrente = dgAttributi.Font; //recupera font default
                        dgAttributi.Columns[ind].HeaderCell.Style.Font = new Font(font_corrente, FontStyle.Bold);
                    }

                    // Hidden but kept, because cell writes and row deletion read the OID from this
                    // column.
                    if (fld.Name == tabella.OIDFieldName)
                    {
                        this.iOID = ind;
                        dgAttributi.Columns[ind].Visible = false;
                    }
                }

                IQueryFilter flt = new QueryFilterClass();
                // For an integer link field with idLink "42", the filter is LINK = 42. For a
                // string field, quotes are doubled, so A'B gives LINK = 'A''B'.
                if (chiaveDatoPadre == esriFieldType.esriFieldTypeInteger || chiaveDatoPadre == esriFieldType.esriFieldTypeSmallInteger)
                    flt.WhereClause = string.Format("{0} = {1}", campoLink, idLink);
                else
                    flt.WhereClause = string.Format("{0} = '{1}'", campoLink, idLink == null ? null : idLink.Replace("'", "''"));

                // Non-recycling cursor, so each NextRow returns a distinct row object.
                ICursor cursore = tabella.Search(flt, false);
                IRow riga = cursore.NextRow();

                while (riga != null)
                {
                    int newrow = dgAttributi.Rows.Add();
                    // Column index kept apart from the field index i, because the skipped link
                    // field makes them differ by one from that field onward.
                    int icell = 0;

                    //legge gli attributi
                    for (int i = 0; i < tabella.Fields.FieldCount; i++)
                    {
                        IField fld = tabella.Fields.get_Field(i);

                        if (fld.Name == campoLink)
                            continue;

                        //valore originale
                        string text_value = string.Format("{0}", riga.get_Value(i));

                        try
                        {
                            //integrazione con il layer
                            this.dgAttributi.Rows[newrow].Tag = fld;
                            // Replaces the default cell with the control chosen for this field and
                            // table.
                            DataGridViewCell cell = AddInDock_AttributeEditor.GetCustomControl(ref fld, UiUtils.GetNome(tabella));

                            //se ha settato un combo box, recupera la classe custom cell
                            CustomCell cc = null;
                            dgAttributi.Rows[newrow].Cells[icell] = cell; //inserimento del control
                            if (cell is ComboBoxCell)
                            {
                                cc = (cell as ComboBoxCell).CC;
                                // CellValueChanged reads this tag and passes it to GetValue when
                                // converting the edited value back.
                                dgAttributi.Rows[newrow].Cells[icell].Tag = cc; //integrazione con il controllo
                            }

                            //se il campo utilizza un codelist derivato da un custom control, recupera la value del domain custom
                            if (cc != null && cc.DominioCustom)
                            {
                                //mostra il label del codelist piuttosto del value
                                if (text_value == string.Empty)
                                {
                                    this.dgAttributi.Rows[newrow].Cells[icell].Value = string.Empty;
                                }
                                else
                                {
                                    this.dgAttributi.Rows[newrow].Cells[icell].Value = AddInDock_AttributeEditor.GetCustomDomainText(cc.Valori, text_value);
                                }
                                // The cell holds the displayed label, not the stored code, so it
                                // is typed as string.
                                this.dgAttributi.Rows[newrow].Cells[icell].ValueType = typeof(string);
                            }
                            else if (fld.Domain != null)//se il campo utilizza un codelist, recupera la value del domain
                            {
                                //mostra il label del codelist piuttosto del value
                                if (text_value == string.Empty)
                                {
                                    this.dgAttributi.Rows[newrow].Cells[icell].Value = string.Empty;
                                }
                                else
                                {
                                    // Shows the domain description in place of the stored code.
                                    this.dgAttributi.Rows[newrow].Cells[icell].Value = UiUtils.get_domain_text(fld.Domain, text_value);
                                }
                                this.dgAttributi.Rows[newrow].Cells[icell].ValueType = typeof(string);
                            }
                            else
                            {
                                this.dgAttributi.Rows[newrow].Cells[icell].Value = text_value; //carico la value
                                // Without a domain, the raw text is kept and the cell type follows
                                // the field type.
                                this.dgAttributi.Rows[newrow].Cells[icell].ValueType = UiUtils.get_value_type_by_field(fld.Type);
                            }

                            icell += 1;//incrementa indice
                        }
                        catch (Exception errCellaDataGrid)
                        {
                            UiUtils.log_error("Errore caricamento attributo nella DataGridView", errCellaDataGrid);
                            icell += 1;//la cella resta vuota, i campi seguenti restano nelle loro colonne
                        }
                    }

                    riga = cursore.NextRow();
                }

                // Releases the COM cursor once every row has been read.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursore);
                cursore = null;

                flt = null;

            }
            catch (Exception errGenericoCaricaAttributi)
            {
                // Any failure leaves the grid partly filled. The flag below is still reset, so
                // later edits are written back.
                UiUtils.log_error("Errore di caricamento dati", errGenericoCaricaAttributi);
            }

            //fine caricamento
            this.caricamentoAttributi = false;
        }

        /// <summary>
        /// Public so it can be called again when the edit session changes. Fields in campiReadOnly
        /// are always locked, other cells are locked only outside an edit session, and locked cells
        /// are shown gray.
        /// </summary>
        public void GestisciEditing()
        {
            try
            {
                bool enabled_editing = (editor.EditState == esriEditState.esriStateEditing);

                foreach (DataGridViewRow row in this.dgAttributi.Rows)
                {
                    for (int ind = 0; ind < dgAttributi.Columns.Count; ind++)
                    {
                        // Lowercased before lookup, so campiReadOnly is matched against lowercase
                        // names.
                        string field_name = dgAttributi.Columns[ind].Name.ToLower();

                        if (!AddInDock_AttributeEditor.campiReadOnly.Contains(field_name))
                        {
                            row.Cells[ind].ReadOnly = !enabled_editing;
                        }
                        else
                        {
                            row.Cells[ind].ReadOnly = true;
                        }
                        
                        row.Cells[ind].Style.BackColor = row.Cells[ind].ReadOnly ? Color.LightGray : Color.White;
                    }
                }

                // allowAddRemove takes precedence; when true, the buttons follow the edit state.
                if (!allowAddRemove)
                {
                    this.cmdAdd.Enabled = false;
                    this.cmdDelete.Enabled = false;
                }
                else
                {
                    this.cmdAdd.Enabled = enabled_editing;
                    this.cmdDelete.Enabled = enabled_editing;
                }

            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore gestioen editing", ex);
            }
        }

        //////////////////  eventi ///////////////
        private void dgAttributi_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Assigning values during loading raises this event too; the flag keeps those
            // assignments from being stored.
            if (this.caricamentoAttributi) //se sto caricando disabilita
                return;

            //se tutto spento non tocco nulla
            if (this.editor == null)
                return;
            if (this.editor.EditState != esriEditState.esriStateEditing)
                return;

            // Without an OID column, the grid row cannot be matched to a table row.
            if (this.iOID < 0)
                return;

            DataGridViewRow dgvR = this.dgAttributi.Rows[e.RowIndex];
            string field_name = dgAttributi.Columns[e.ColumnIndex].Name;

            //validazione
            try
            {
                object val = dgvR.Cells[e.ColumnIndex].Value;
            }
            catch (Exception errValidate)
            {
                UiUtils.log_error("Errore di validazione attributo", errValidate);
                return;
            }

            //editing
            this.editor.StartOperation();
            try
            {
                // The OID from the hidden column fetches the row. The field is then found by the
                // column name, which equals the field name.
                int riga_oid = int.Parse(dgvR.Cells[this.iOID].Value.ToString());
                IRow irow = this.tabella.GetRow(riga_oid);
                int field_index = irow.Fields.FindField(field_name);
                if (field_index >= 0)
                {
                    IField ifield = irow.Fields.get_Field(field_index);
                    // Non-editable fields are skipped, but the operation is still stopped
                    // normally.
                    if (ifield.Editable)
                    {
                        // GetValue turns the displayed value, for example a domain label, back
                        // into a value for the field, using the CustomCell tag when present.
                        irow.set_Value(field_index, AddInDock_AttributeEditor.GetValue(ifield, dgvR.Cells[e.ColumnIndex].Value, dgvR.Cells[e.ColumnIndex].Tag as CustomCell));
                        irow.Store(); // memorizza il valore
                    }

                    ifield = null;
                }

                irow = null;

            }
            catch (Exception errAggiornaAttributo)
            {
                UiUtils.log_error("Errore imprevisto aggiornamento attributo", errAggiornaAttributo);
                // Aborting rolls back the partial change and returns before StopOperation.
                this.editor.AbortOperation();
                return;
            }
            // Closes the edit as one named operation in the editor's undo history.
            this.editor.StopOperation("Aggiornamento attributi");

            dgvR = null;//cleanup
        }

        //permette di inserire comboboxcell e non restituisce eccezzione, ma non fa editing
        //e non permette di cancellare il valore --> gestione errore personalizzata
        private void dgAttributi_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Shows an error naming the column, clears the cell, and keeps the grid from raising
            // its own exception.
            string field_name = this.dgAttributi.Columns[e.ColumnIndex].Name;
            string msg = string.Format("Il valore del campo {0} non è valido", field_name);
            MessageBox.Show(msg, Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Setting the value raises CellValueChanged, so while editing the cleared value goes
            // through the normal write path.
            this.dgAttributi.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = null;

            e.Cancel = false;
        }

        ////////eventi di insert,update e delete
        private void cmdAdd_Click(object sender, EventArgs e)
        {
            if (editor.EditState != esriEditState.esriStateEditing)
                return;

            // With cardinality "1", a parent can have at most one related row.
            if (cardinalita == "1")
                if (dgAttributi.Rows.Count >= 1)
                    return;

            this.editor.StartOperation();
            try
            {
                // The new row only receives the link value; every other field keeps its default
                // until edited in the grid.
                int field_index = this.tabella.Fields.FindField(this.campoLink);
                if (field_index >= 0)
                {
                    IRow new_row = this.tabella.CreateRow();
                    new_row.set_Value(field_index, idLink);
                    new_row.Store();

                    // Stores the parent feature in the same operation as the new related row.
                    feature.Store();

                    // Reload so the new row appears with its OID, then reapply read-only state to
                    // it.
                    CaricaDati();

                    GestisciEditing();
                }

            }
            catch (Exception errAggiungiRiga)
            {
                UiUtils.log_error("Errore imprevisto aggiunta riga", errAggiungiRiga);
            }

            this.editor.StopOperation("nuova riga");
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            if (editor.EditState != esriEditState.esriStateEditing)
                return;

            //non fa una prova anche su prima colonna(ha anche lo zero)
            if (dgAttributi.SelectedCells.Count <= 0 || dgAttributi.SelectedCells.Count > 1)
                return;

            if (iOID < 0)
                return;

            // Nothing is deleted unless the user answers Yes.
            if (MessageBox.Show("Cancellare la riga selezionata?", "Conferma cancellazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            this.editor.StartOperation();
            try
            {
                DataGridViewCell gvCell = (DataGridViewCell)dgAttributi.SelectedCells[0];

                // The OID comes from the hidden column of the selected row; a value of zero or
                // less deletes nothing.
                int id_riga = Convert.ToInt32(dgAttributi.Rows[gvCell.RowIndex].Cells[iOID].Value);
                if (id_riga > 0)
                {
                    IRow irow = this.tabella.GetRow(id_riga);
                    irow.Delete();

                    // Rebuilds the grid so the deleted row disappears, then restores editing
                    // state.
                    CaricaDati();

                    GestisciEditing();
                }
            }
            catch (Exception errDeleteRiga)
            {
                UiUtils.log_error("Errore imprevisto cancellazione riga", errDeleteRiga);
            }

            this.editor.StopOperation("cancellazione riga");
        }
        #region dispose and component code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose(), not from the
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region codice generato dalla finestra di designer

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedaRelazioniAlfanumeriche));
            this.dgAttributi = new System.Windows.Forms.DataGridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.cmdAdd = new System.Windows.Forms.ToolStripButton();
            this.cmdDelete = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgAttributi
            // 
            this.dgAttributi.AllowUserToAddRows = false;
            this.dgAttributi.AllowUserToDeleteRows = false;
            this.dgAttributi.AllowUserToResizeRows = false;
            this.dgAttributi.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgAttributi.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dgAttributi.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgAttributi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgAttributi.Location = new System.Drawing.Point(0, 25);
            this.dgAttributi.MultiSelect = false;
            this.dgAttributi.Name = "dgAttributi";
            this.dgAttributi.RowHeadersVisible = false;
            this.dgAttributi.RowTemplate.Height = 18;
            this.dgAttributi.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgAttributi.Size = new System.Drawing.Size(280, 160);
            this.dgAttributi.TabIndex = 2;
            this.dgAttributi.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgAttributi_CellValueChanged);
            this.dgAttributi.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgAttributi_DataError);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdAdd,
            this.cmdDelete});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip1.Size = new System.Drawing.Size(280, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // cmdAdd
            // 
            this.cmdAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdAdd.Image = ((System.Drawing.Image)(resources.GetObject("cmdAdd.Image")));
            this.cmdAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.Size = new System.Drawing.Size(23, 22);
            this.cmdAdd.Text = "Aggiungi riga";
            this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
            // 
            // cmdDelete
            // 
            this.cmdDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdDelete.Image = ((System.Drawing.Image)(resources.GetObject("cmdDelete.Image")));
            this.cmdDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Size = new System.Drawing.Size(23, 22);
            this.cmdDelete.Text = "Cancella riga";
            this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
            // 
            // RelazioniAlfanumeriche
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgAttributi);
            this.Controls.Add(this.toolStrip1);
            this.Name = "RelazioniAlfanumeriche";
            this.Size = new System.Drawing.Size(280, 185);
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #endregion
    }
}
