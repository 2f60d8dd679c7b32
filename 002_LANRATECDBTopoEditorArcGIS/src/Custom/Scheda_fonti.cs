using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using NetTopologySuite.Geometries;
using LANRATEC.DBTopo.EditorArcGIS.Properties;

namespace LANRATEC.DBTopo.EditorArcGIS.Custom
{
    /// <summary>
    /// Lists the instance rows linked to a feature through ID_E and TY_E. TIPO_FONTE for each row
    /// is looked up in the source class by ID_FONTE.
    /// </summary>
    public class SchedaFonti : UserControl
    {
        IFeature feature;
        AddInExtension_EditorDBTopo estensione = null;
        bool caricamentoAttributi = false;
               
        IFeatureClass fonti = null;
        ITable istanza = null;

        //Chiavi
        string chiaveIDE = string.Empty;
        string chiaveTYE = string.Empty;

        //Colonne specifiche in tabella
        int iGridOID = -1;
        int iGridTipoFonte = -1;
        int iGridFontePrin = -1;

        //Consente di individuare i campi di tipo readonly
        string[] campiReadOnly = new string[] { "OID", "OBJECTID", "ID_FONTE", "TIPO_FONTE" };        

        private System.Windows.Forms.DataGridView dgAttributi;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton cmdAdd;
        private System.Windows.Forms.ToolStripButton cmdDelete;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The read-only state reflects the edit session as it is when GestisciEditing runs. It is
        /// not updated by itself afterwards.
        /// </summary>
        public SchedaFonti(IFeature feature)
        {
            InitializeComponent();

            estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

            //Ricavo le istanze di classi e tabelle 
            IDataset dataset = feature.Class as IDataset; //spazio di lavoro
            IWorkspace workspace = dataset.Workspace;
            this.feature = feature;

            //Verifica se la classe selezionata è di tipo RID (in nome della classe
            string nomeClasse = dataset.Name;
            // Renamed classes use the _RID pair of source and instance tables. Both tables must
            // come from the same pair, because rows are matched by ID_FONTE.
            if (nomeClasse.EndsWith(Resources.SUFFISSO_CLASSI_RINOMINATE))
            {
                fonti = UiUtils.get_feature_class(workspace, "FONTE_RID");
                istanza = UiUtils.get_standalone_table(workspace, "ISTANZA_FONTE_AS_RID");
            }
            else
            {
                fonti = UiUtils.get_feature_class(workspace, "FONTE");
                istanza = UiUtils.get_standalone_table(workspace, "ISTANZA_FONTE_AS");
            }            
            workspace = null;

            //Caricamento dati
            CaricaDati();

            //Gestione dello stato di editing
            GestisciEditing();
        }

        ~SchedaFonti()
        {
            try
            {
                this.feature = null;
                fonti = null;
                istanza = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore dispose", ex);
            }
        }

        private void CaricaDati()
        {
            // While this flag is true, dgAttributi_CellValueChanged ignores changes, so filling
            // the grid never writes back to the table.
            caricamentoAttributi = true;

            try
            {
                // Columns are cleared too, so the column indexes below are reassigned on every
                // load.
                dgAttributi.Rows.Clear();
                dgAttributi.Columns.Clear();

                //Questo metodo serve per determinare se sono presenti i metadati.
                int posIDE = feature.Fields.FindField("ID_E");
                int posTYE = feature.Fields.FindField("TY_E");
                // Returning here leaves the grid empty. On the first load both keys are still
                // empty, so add and delete do nothing.
                if ((posIDE < 0) || (posTYE < 0)) return;

                //Ricavo il nome della feature class
                string nomeClasse = UiUtils.GetNome(feature.Class as IFeatureClass);

                //Questo metodo serve per determinare se sono presenti i metadati.
                if (LANRATEC.DBTopo.EditorArcGIS.Utils.UtilsDBTR.HaCampiMetadati(ref feature) == false) return;
                if (istanza == null || fonti == null) return;

                                               
                // A null or DBNull key formats to an empty string. An empty key then makes cmdAdd
                // and cmdDelete return without acting.
                chiaveIDE = string.Format("{0}", feature.get_Value(posIDE));
                chiaveTYE = string.Format("{0}", feature.get_Value(posTYE));

                //Inserisco la colonna degli ID
                iGridOID = this.dgAttributi.Columns.Add("OBJECTID", "OBJECTID");
                iGridTipoFonte = this.dgAttributi.Columns.Add("TIPO_FONTE", "TIPO_FONTE");
                iGridFontePrin = this.dgAttributi.Columns.Add("FONTE_PRIN", "FONTE_PRIN");

                //Nascondo la colonna OBJECTID
                dgAttributi.Columns[iGridOID].Visible = false;

                // Bold headers show that the panel was loaded during an edit session.
                bool EditorAttivo = (ArcMap.Editor.EditState == esriEditState.esriStateEditing);

                //La riga contenente le Chiavi è editabile solo in modalità editing
                if (EditorAttivo == true)
                {
                    Font BoldFont = new System.Drawing.Font(this.dgAttributi.Font, FontStyle.Bold);
                    dgAttributi.Columns[iGridOID].HeaderCell.Style.Font = BoldFont;
                    dgAttributi.Columns[iGridTipoFonte].HeaderCell.Style.Font = BoldFont;
                    dgAttributi.Columns[iGridFontePrin].HeaderCell.Style.Font = BoldFont;
                }

                #region Carica Attributi della tabella completa

                IQueryFilter queryFilter = new QueryFilterClass();
                // Single quotes are doubled so a key such as O'Neil becomes 'O''Neil' in the
                // filter.
                queryFilter.WhereClause = string.Format("ID_E = '{0}' AND TY_E = '{1}'", chiaveIDE.Replace("'", "''"), chiaveTYE.Replace("'", "''"));
                ICursor cursor = istanza.Search(queryFilter, false);
                            
                IRow row = cursor.NextRow();

                while (row != null)
                {
                    // The row is added empty, and AggiungiCampo then replaces each cell with one
                    // built for its field.
                    int riga = dgAttributi.Rows.Add();

                    //Visualizzo OID
                    int indice = istanza.Fields.FindField(istanza.OIDFieldName);
                    IField campo = istanza.Fields.Field[indice];
                    AggiungiCampo(dgAttributi, riga, iGridOID, campo, row.OID.ToString(), UiUtils.GetNome(row.Table));

                    //Visualizzo FONTE_PRIN
                    indice = istanza.Fields.FindField("FONTE_PRIN");
                    campo = istanza.Fields.get_Field(indice);
                    string valore = string.Format("{0}", row.get_Value(indice));
                    AggiungiCampo(dgAttributi, riga, iGridFontePrin, campo, valore, UiUtils.GetNome(row.Table));

                    //Visualizzo TIPO_FONTE
                    indice = row.Fields.FindField("ID_FONTE");
                    string valoreIDFONTE = string.Format("{0}", row.get_Value(indice));

                    IQueryFilter qf = new QueryFilterClass();
                    qf.WhereClause = string.Format("ID_FONTE = {0}", valoreIDFONTE);
                    IFeatureCursor cs = fonti.Search(qf, false);
                    // This local hides the feature field of the panel; setting it to null below
                    // only clears the source looked up for this row.
                    IFeature feature = cs.NextFeature();
                    // When no source matches ID_FONTE, the TIPO_FONTE cell keeps its default empty
                    // cell.
                    if (feature != null)
                    {
                        indice = feature.Fields.FindField("TIPO_FONTE");
                        campo = feature.Fields.get_Field(indice);
                        valore = string.Format("{0}", feature.get_Value(indice));
                        AggiungiCampo(dgAttributi, riga, iGridTipoFonte, campo, valore, UiUtils.GetNome(feature.Table));
                    }                    
                    feature = null;

                    // Each lookup cursor is released before the next row is read, so cursors do
                    // not pile up while the outer cursor is open.
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cs);
                    cs = null;
                    qf = null;


                    row = cursor.NextRow();
                }
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                cursor = null;
                queryFilter = null;
                #endregion
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di caricamento dati", ex);
            }

            caricamentoAttributi = false;
        }

        /// <summary>
        /// Aggiunge un campo alla grigliona
        /// </summary>
        /// <param name="dgAttributi"></param>
        /// <param name="indice"></param>
        /// <param name="field"></param>
        /// <param name="valore"></param>
        private void AggiungiCampo(DataGridView dgAttributi, int indice, int indiceColonna, IField field, string valore, string classe)
        {
            try
            {
                // The cell type depends on the field and on the class name, which is passed as
                // classe.
                DataGridViewCell dataGridViewCell = AddInDock_AttributeEditor.GetCustomControl(ref field, classe);
                CustomCell customCell = null;
                
                //Imposto la cella nella grigliera
                dgAttributi.Rows[indice].Cells[indiceColonna] = dataGridViewCell;
                if ((dataGridViewCell as ComboBoxCell) != null)
                {
                    customCell = (dataGridViewCell as ComboBoxCell).CC;
                    // The CustomCell is kept in the cell Tag so dgAttributi_CellValueChanged can
                    // hand it to GetValue when the edited value is written back.
                    dgAttributi.Rows[indice].Cells[indiceColonna].Tag = customCell;
                }

                //imposto il valore nella griglia
                if ((customCell != null) && (customCell.DominioCustom == true))
                {
                    if (valore == string.Empty)
                    {
                        dgAttributi.Rows[indice].Cells[indiceColonna].Value = string.Empty;
                    }
                    else
                    {
                        dgAttributi.Rows[indice].Cells[indiceColonna].Value = AddInDock_AttributeEditor.GetCustomDomainText(customCell.Valori, valore);
                    }
                    dgAttributi.Rows[indice].Cells[indiceColonna].ValueType = typeof(string);
                }
                else if (field.Domain != null)
                {
                    if (valore == string.Empty)
                    {
                        dgAttributi.Rows[indice].Cells[indiceColonna].Value = string.Empty;
                    }
                    else
                    {
                        dgAttributi.Rows[indice].Cells[indiceColonna].Value = UiUtils.get_domain_text(field.Domain, valore);
                    }
                    dgAttributi.Rows[indice].Cells[indiceColonna].ValueType = typeof(string);
                }
                else
                {
                    dgAttributi.Rows[indice].Cells[indiceColonna].Value = valore;
                    // A plain field takes its value type from the field type, so the grid parses
                    // edits itself, and a value that cannot be parsed raises DataError.
                    dgAttributi.Rows[indice].Cells[indiceColonna].ValueType = UiUtils.get_value_type_by_field(field.Type);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore caricamento attributo nella DataGridView", ex);
            }
        }

        /// <summary>
        /// Se non ci si trova in editing posso vedere solo i dati
        /// </summary>
        public void GestisciEditing()
        {
            try
            {
                bool EditorAttivo = (ArcMap.Editor.EditState == esriEditState.esriStateEditing);

                foreach (DataGridViewRow row in dgAttributi.Rows)
                {
                    for (int i = 0; i < dgAttributi.Columns.Count; i++)
                    {
                        string campo = dgAttributi.Columns[i].Name.ToLower();
                        // The comparison ignores case. Of the three grid columns, OBJECTID and
                        // TIPO_FONTE are always read-only, so only FONTE_PRIN can be edited, and
                        // only during an edit session.
                        if (campiReadOnly.Select(e => e.ToLower()).Contains(campo) == true)
                            row.Cells[i].ReadOnly = true;
                        else
                            row.Cells[i].ReadOnly = !EditorAttivo;

                        row.Cells[i].Style.BackColor = (row.Cells[i].ReadOnly) ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
                    }
                }

                cmdAdd.Enabled = EditorAttivo;
                cmdDelete.Enabled = EditorAttivo;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore gestioen editing", ex);
            }
        }

        /// <summary>
        /// se si verifica una modifica dei dati allora si aggiorna la tabella
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgAttributi_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (caricamentoAttributi == false)
            {
                if (ArcMap.Editor.EditState != esriEditState.esriStateEditing)
                {
                    return;
                }
                // A negative index means the grid was never built for this feature.
                if (iGridOID < 0) return;

                DataGridViewRow row = dgAttributi.Rows[e.RowIndex];
                string nomeCampo = dgAttributi.Columns[e.ColumnIndex].Name;

                try
                {
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore di validazione attributo", ex);
                    return;
                }

                // Each cell change becomes one undoable step; if the update fails, the operation
                // is aborted instead of stopped.
                ArcMap.Editor.StartOperation();
                try
                {                    
                    // The row OID is read from the hidden column. It is not shown, but it is
                    // needed for updates and deletes.
                    int OID = int.Parse(row.Cells[iGridOID].Value.ToString());
                    IRow r = istanza.GetRow(OID);
                                                         
                    // The grid column name is used as the field name in the instance table, so a
                    // column with no matching field writes nothing.
                    int indice = r.Fields.FindField(nomeCampo);
                    if (indice >= 0)
                    {
                        IField field = r.Fields.get_Field(indice);
                        if (field.Editable)
                        {
                            //Se il campo è editabile allora lo aggiorno
                            r.set_Value(indice, AddInDock_AttributeEditor.GetValue(field, row.Cells[e.ColumnIndex].Value, row.Cells[e.ColumnIndex].Tag as CustomCell));
                            r.Store();
                        }
                        field = null;
                    }

                    r = null;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore imprevisto aggiornamento attributo", ex);
                    ArcMap.Editor.AbortOperation();
                    return;
                }
                ArcMap.Editor.StopOperation("Aggiornamento attributi");
                row = null;
            }
        }

        /// <summary>
        /// Errore di inserimento del valore dell'attributo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgAttributi_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            string campo = dgAttributi.Columns[e.ColumnIndex].Name;
            string messaggio = string.Format("Il valore del campo {0} non è valido", campo);

            System.Windows.Forms.MessageBox.Show(messaggio, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            // Clearing the cell goes through dgAttributi_CellValueChanged like any other change.
            dgAttributi.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = null;
            e.Cancel = false;

        }

        /// <summary>
        /// Consente di aggiungere una nuova fonte
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdAdd_Click(object sender, EventArgs e)
        {
            if (ArcMap.Editor.EditState != esriEditState.esriStateEditing) return;
            // A new instance row needs both keys of the feature.
            if (chiaveIDE == string.Empty || chiaveTYE == string.Empty) return;
                      

            //Apertura form di selezione fonte
            frmFonti frm = new frmFonti((istanza as IDataset).Workspace);
                       
            using (frmCaricamento f = new frmCaricamento("Caricamento fonti..."))
            {
                UiUtils.SettaFinestra(f, ArcMap.Application);
                f.Show();
                // Lets the loading window paint before frm.CaricaDati blocks the UI thread. The
                // window is disposed before the picker opens.
                Application.DoEvents();
                frm.CaricaDati();
            }

            UiUtils.SettaFinestra(frm, ArcMap.Application);
            frm.ShowDialog(UiUtils.ArcMapWindow);

            //Caricamento nuove righe nella griglia se la fonte è stata selezionata
            if (frm.fonteSelezionata == null || frm.DialogResult != DialogResult.OK) return;

            ArcMap.Editor.StartOperation();
            try
            {
                int pos_ID_E = istanza.Fields.FindField("ID_E");
                int pos_TY_E = istanza.Fields.FindField("TY_E");
                int pos_ID_FONTE = istanza.Fields.FindField("ID_FONTE");
                int pos_FONTE_PRIN = istanza.Fields.FindField("FONTE_PRIN");
                               
                //Verifica che non ci sia già una riga con FONTE_PRIN attivo
                bool esisteFontePrinc = false;
                try
                {
                    IQueryFilter queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = string.Format("ID_E='{0}' AND TY_E='{1}' AND FONTE_PRIN=1", chiaveIDE.Replace("'", "''"), chiaveTYE.Replace("'", "''"));
                    ICursor cursor = istanza.Search(queryFilter, false);

                    IRow firstRow = cursor.NextRow();
                    esisteFontePrinc = (firstRow != null);

                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                    cursor = null;
                    queryFilter = null;
                }
                catch { }
              
                //Aggiunge la nuova riga
                IRow newRow = istanza.CreateRow();

                newRow.set_Value(pos_ID_E, chiaveIDE);
                newRow.set_Value(pos_TY_E, chiaveTYE);
                newRow.set_Value(pos_ID_FONTE, frm.fonteSelezionata.ID_FONTE);
                // The first source linked to a feature becomes the main one (1) and any later one
                // gets 2. If the check above fails, the failure is swallowed and the new row is
                // marked 1.
                newRow.set_Value(pos_FONTE_PRIN, (esisteFontePrinc ? 2 : 1));

                newRow.Store();
                // Reloading rebuilds every cell, so the read-only state has to be applied again
                // afterwards.
                CaricaDati();
                GestisciEditing();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto aggiunta riga", ex);
            }
            ArcMap.Editor.StopOperation("nuova riga");
        }

        /// <summary>
        /// Cancella la fonte selezionata
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdDelete_Click(object sender, EventArgs e)
        {
            if (ArcMap.Editor.EditState != esriEditState.esriStateEditing) return;
            if (chiaveIDE == string.Empty || chiaveTYE == string.Empty) return;

            if (MessageBox.Show("Cancellare la riga selezionata?", "Conferma cancellazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            ArcMap.Editor.StartOperation();
            try
            {
                //Selezione riga da cancellare
                DataGridViewCell cell = dgAttributi.SelectedCells[0];
                int OID = Convert.ToInt32(dgAttributi.Rows[cell.RowIndex].Cells[iGridOID].Value);

                // An empty OID cell converts to 0 and is skipped.
                if (OID > 0)
                {
                    IRow row = istanza.GetRow(OID);
                    row.Delete();
                    CaricaDati();
                    GestisciEditing();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto cancellazione riga", ex);
            }
            ArcMap.Editor.StopOperation("cancellazione riga");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedaFonti));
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
            // SchedaFonti
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgAttributi);
            this.Controls.Add(this.toolStrip1);
            this.Name = "Fonti";
            this.Size = new System.Drawing.Size(280, 185);
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        }
    

    /// <summary>
    /// Settings for a cell whose values come from a custom domain. Valori maps stored codes to the
    /// text shown in the grid.
    /// </summary>
    public class CustomCell
    {
        public string IDField { get; set; }
        public string TextField { get; set; }
        public string EnteField { get; set; }
        public string Campo { get; set; }
        public string Tipo { get; set; }
        public string Tabella { get; set; }
        public Dictionary<int, string> Valori { get; set; }
        public string Alias { get; set; }
        public string RegEx { get; set; }
        public string CustomQuery { get; set; }
        public string CustomField { get; set; }
        public bool DominioCustom { get; set; }
    }
}
