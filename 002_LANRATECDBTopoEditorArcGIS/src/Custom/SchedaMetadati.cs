using System;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
//esri
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Editor;


namespace LANRATEC.DBTopo.EditorArcGIS.Custom
{
    /// <summary>
    /// Form di gestione attributi per un layer
    /// </summary>
    public class SchedaMetadati : System.Windows.Forms.UserControl
    {
        private DataGridView dgAttributi;
        private DataGridViewTextBoxColumn Campo;
        private DataGridViewTextBoxColumn Valore;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;

        //////////////
        private IEditor editor = null;
        private IFeatureClass featureClass = null;
        private int oid = -1;

        //indica se eseguo la prima valorizzazione dei campi
        private bool caricamentoAttributi = false;
        #region dispose code

        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// The grid must be filled before GestisciEditing runs, because GestisciEditing sets
        /// read-only state only on rows that already exist.
        /// </summary>
        public SchedaMetadati(IEditor editor, IFeatureClass featureClass, int oid)
        {
            InitializeComponent();
            this.editor = editor;
            this.featureClass = featureClass;
            this.oid = oid;

            CaricaDati();

            GestisciEditing();
        }

        ~SchedaMetadati()
        {
            this.featureClass = null;
        }

        #region metodi

        /// <summary>
        /// Read-only rules: a field listed in campiReadOnly is always locked, a CustomCell of type
        /// "ReadOnly" is always locked, and any other field is editable only during an edit
        /// session.
        /// </summary>
        private void GestisciEditing()
        {
            bool enabled_editing = ( editor.EditState == esriEditState.esriStateEditing );

            foreach(DataGridViewRow row in this.dgAttributi.Rows)
            {
                // The row Tag holds the IField, whose name is lowercased here before the lookup
                // in campiReadOnly.
                string field_name = ((IField)row.Tag).Name.ToLower();

                //gestione readonly in base al campo
                if(!AddInDock_AttributeEditor.campiReadOnly.Contains(field_name))
                {
                    //esplicita la ReadOnly del campo
                    CustomCell cc = row.Cells[0].Tag as CustomCell;
                    if(cc != null)
                    {
                        //NOTE: gestire prima di Cells[1] in quanto è condizione ReadOnly di Cells[1]
                        if(cc.Tipo == "ReadOnly")
                        {
                            row.Cells[1].ReadOnly = true;
                            row.Cells[1].Style.BackColor = Color.LightGray;
                            // Skips the shared colouring line below, since the grey colour is
                            // already set.
                            continue;
                        }
                    }

                    //imposta in base all'editing corrente
                    row.Cells[1].ReadOnly = !enabled_editing;
                }
                else
                {
                    row.Cells[1].ReadOnly = true;
                }

                // The back colour always mirrors the final ReadOnly state, so a locked cell is
                // grey and an editable cell is white.
                row.Cells[1].Style.BackColor = row.Cells[1].ReadOnly ? Color.LightGray : Color.White;
            }
        }

        //carica l'elenco dei campi da mostrare e valorizza i campi
        private void CaricaDati()
        {
            // While this flag is set, CellValueChanged ignores the values written during loading,
            // so nothing is stored back to the feature. The catch below absorbs errors, so the
            // flag is always reset.
            this.caricamentoAttributi = true;

            try
            {
                if (this.featureClass != null)
                {
                    // The feature is read once, and its fields appear in the order of
                    // campiMetadati. Names the class does not have are skipped.
                    IFeature ifeature = this.featureClass.GetFeature(this.oid);

                    bool enabled_editing = ( editor.EditState == esriEditState.esriStateEditing );

                    //legge i campi dei metadati
                    foreach (string field_name in AddInDock_AttributeEditor.campiMetadati)
                    {
                        int field_index = featureClass.FindField(field_name);
                        if (field_index < 0)
                            continue;

                        IField ifield = this.featureClass.Fields.get_Field(field_index);

                        //valore originale
                        string text_value = string.Format("{0}", ifeature.get_Value(field_index)); 

                        int newrow = dgAttributi.Rows.Add();

                        try
                        {
                            // The row Tag keeps the IField, and CellValueChanged reads it back to
                            // find the field again by name.
                            this.dgAttributi.Rows[newrow].Tag = ifield; //integrazione con il layer
                            this.dgAttributi.Rows[newrow].Cells[0].Value = ifield.AliasName;

                            DataGridViewCell cell = AddInDock_AttributeEditor.GetCustomControl(ref ifield, UiUtils.GetNome(featureClass));

                            //se in modifica ed è obbligatorio metti evidenza
                            if (enabled_editing && (!ifield.IsNullable))
                            {
                                // Bold marks a non-nullable field. It is decided once at load, so
                                // it follows the edit state at that moment only.
                                Font font_corrente = this.dgAttributi.Font; //recupera font default
                                this.dgAttributi.Rows[newrow].Cells[0].Style.Font = new Font(font_corrente, FontStyle.Bold);
                            }

                            //se ha settato un combo box, recupera la classe custom cell
                            CustomCell cc = null;
                            // The custom cell replaces the default one before any Value or
                            // ValueType is set, so these settings land on the new cell.
                            this.dgAttributi.Rows[newrow].Cells[1] = cell;
                            if (cell is ComboBoxCell)
                            {
                                cc = (cell as ComboBoxCell).CC;
                                // Column 0's Tag carries the CustomCell, which is read later for
                                // the read-only type, the regex check and the conversion back to a
                                // stored value.
                                this.dgAttributi.Rows[newrow].Cells[0].Tag = cc; //integrazione con il controllo
                            }

                            //se il campo utilizza un codelist derivato da un custom control, recupera la value del domain custom
                            if (cc != null && cc.DominioCustom)
                            {
                                //mostra il label del codelist piuttosto del value
                                if (text_value == string.Empty)
                                {
                                    // An empty original value is shown as empty, with no label
                                    // lookup.
                                    this.dgAttributi.Rows[newrow].Cells[1].Value = string.Empty;
                                }
                                else
                                {
                                    this.dgAttributi.Rows[newrow].Cells[1].Value = AddInDock_AttributeEditor.GetCustomDomainText(cc.Valori, text_value);
                                }
                                this.dgAttributi.Rows[newrow].Cells[1].ValueType = typeof(string);
                            }

                            //se il campo utilizza un codelist, recupera la value del domain
                            if (ifield.Domain != null)
                            {
                                //mostra il label del codelist piuttosto del value
                                if (text_value == string.Empty)
                                {
                                    this.dgAttributi.Rows[newrow].Cells[1].Value = string.Empty;
                                }
                                else
                                {
                                    // A coded value is shown as its domain label, so the cell type
                                    // is string and not the field type.
                                    this.dgAttributi.Rows[newrow].Cells[1].Value = UiUtils.get_domain_text(ifield.Domain, text_value);
                                }
                                this.dgAttributi.Rows[newrow].Cells[1].ValueType = typeof(string);


                            }
                            else if (!(cc != null && cc.DominioCustom))
                            {
                                this.dgAttributi.Rows[newrow].Cells[1].Value = text_value; //carico la value
                                // The grid parses edits to this type. Text that fails to parse
                                // raises DataError instead of CellValueChanged.
                                this.dgAttributi.Rows[newrow].Cells[1].ValueType = UiUtils.get_value_type_by_field(ifield.Type);
                            }
                        }
                        catch(Exception errCellaDataGrid)
                        {
                            UiUtils.log_error("Errore caricamento attributo nella DataGridView", errCellaDataGrid);
                        }

                        ifield = null;
                    }

                    ifeature = null;
                }

            }
            catch (Exception errGenericoCaricaAttributi)
            {
                UiUtils.log_error("Errore imprevisto di caricamento dati", errGenericoCaricaAttributi);
            }

            //fine caricamento
            this.caricamentoAttributi = false;
        }
      
        #endregion
        
        #region eventi di editing griglia

        //eventi di editing della tabella
        private void dgAttributi_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (this.caricamentoAttributi) //se sto caricando disabilita
                return;

            //se tutto spento non tocco nulla
            if (this.editor == null)
                return;
            // Writes happen only inside an edit session.
            if (this.editor.EditState != esriEditState.esriStateEditing)
                return;

            DataGridViewRow dgvR = this.dgAttributi.Rows[e.RowIndex];

            //intercetto il cambio dei campi x validazione
            //NOTE : gestire dentro le righe avendo OID all'interno della tabella
            try
            {
                string field_name = dgvR.Cells[0].Value.ToString();
                object colValue = dgvR.Cells[1].Value;

                //se presente valida in base a specifica espressione regolare
                CustomCell cc = dgvR.Cells[0].Tag as CustomCell;
                if (cc != null)
                {
                    // The pattern applies only to non-empty text, so an empty value skips the
                    // check and goes on to be written.
                    if (cc.RegEx != null && cc.RegEx != string.Empty)
                    {
                        string colText = string.Format("{0}", colValue);
                        if (colText != string.Empty)
                        {
                            if (!Regex.IsMatch(colText, cc.RegEx))
                            {
                                //stampa messaggio
                                string msg = string.Format("Il valore del campo {0} non è valido", field_name);
                                MessageBox.Show(msg, Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // Returning before StartOperation leaves the feature untouched.
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception errValidate)
            {
                UiUtils.log_error("Errore di validazione attributo", errValidate);
                return;
            }


            //EDITING
            this.editor.StartOperation();
            try
            {
                IField ifldParent_Venezia = dgvR.Tag as IField;
                if (ifldParent_Venezia != null)
                {
                    // The field is resolved again by name, so the index refers to featureClass and
                    // not to the grid.
                    int field_index = this.featureClass.Fields.FindField(ifldParent_Venezia.Name);
                    if (field_index >= 0)
                    {
                        IField ifield = this.featureClass.Fields.get_Field(field_index);
                        // Fields that are not editable are skipped without a message.
                        if (ifield.Editable)
                        {
                            IFeature ifeature = this.featureClass.GetFeature(this.oid);
                            // GetValue turns the shown text or label back into a storable value,
                            // using the CustomCell from column 0.
                            ifeature.set_Value(field_index, AddInDock_AttributeEditor.GetValue(ifield, dgvR.Cells[1].Value, dgvR.Cells[0].Tag as CustomCell)); // aggiorna un valore
                            ifeature.Store(); // memorizza il valore

                            ifeature = null;
                        }
                    }
                }

                ifldParent_Venezia = null; //release
            }
            catch (Exception errAggiornaAttributo)
            {
                UiUtils.log_error("Errore imprevisto aggiornamento attributo", errAggiornaAttributo);
                this.editor.AbortOperation();
                return;
            }
            this.editor.StopOperation("Aggiornamento attributi");

            dgvR = null;//solo x release
        }

        //permette di inserire comboboxcell e non restituisce eccezzione, ma non fa editing
        //e non permette di cancellare il valore --> gestione errore personalizzata
        private void dgAttributi_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Replaces the grid's default data-error handling with the product message, then
            // empties the cell, with the loading flag keeping the null out of the save path.
            string field_name = this.dgAttributi.Rows[e.RowIndex].Cells[0].Value.ToString();
            string msg = string.Format("Il valore del campo {0} non è valido", field_name);
            MessageBox.Show(msg, Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);

            bool caricamentoPrecedente = this.caricamentoAttributi;
            this.caricamentoAttributi = true;
            this.dgAttributi.Rows[e.RowIndex].Cells[1].Value = null;
            this.caricamentoAttributi = caricamentoPrecedente;

            e.Cancel = false;
        }

        #endregion

        #region dispose and component code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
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
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            this.dgAttributi = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Campo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Valore = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).BeginInit();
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
            this.dgAttributi.ColumnHeadersVisible = false;
            this.dgAttributi.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Campo,
            this.Valore});
            this.dgAttributi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgAttributi.Location = new System.Drawing.Point(0, 0);
            this.dgAttributi.MultiSelect = false;
            this.dgAttributi.Name = "dgAttributi";
            this.dgAttributi.RowHeadersVisible = false;
            this.dgAttributi.RowTemplate.Height = 18;
            this.dgAttributi.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgAttributi.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgAttributi.Size = new System.Drawing.Size(150, 150);
            this.dgAttributi.TabIndex = 3;
            this.dgAttributi.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgAttributi_CellValueChanged);
            this.dgAttributi.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgAttributi_DataError);
            // 
            // dataGridViewTextBoxColumn1
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewTextBoxColumn1.HeaderText = "Campo";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 74;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Valore";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Width = 73;
            // 
            // Campo
            // 
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.Campo.DefaultCellStyle = dataGridViewCellStyle2;
            this.Campo.HeaderText = "Campo";
            this.Campo.Name = "Campo";
            this.Campo.ReadOnly = true;
            // 
            // Valore
            // 
            this.Valore.HeaderText = "Valore";
            this.Valore.Name = "Valore";
            // 
            // Metadati
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgAttributi);
            this.Name = "Metadati";
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
