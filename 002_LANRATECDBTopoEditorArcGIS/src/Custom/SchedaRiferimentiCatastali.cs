using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS.Custom
{
    /// <summary>
    /// Panel listing the cadastral reference fields of one feature as label/value rows; each
    /// accepted edit is written straight back to the feature inside its own editor operation.
    /// </summary>
    public class SchedaRiferimentiCatastali : UserControl
    {
        private System.Windows.Forms.DataGridView dgAttributi;
        private IEditor editor = null;
        private IFeatureClass featureClass = null;
        private int oid = -1;
        /// <summary>
        /// True while CaricaDati fills the grid, because every value it assigns raises
        /// CellValueChanged, and those values must not be written back to the feature.
        /// </summary>
        private bool caricamentoAttributi = false;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Campo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Valore;

        public SchedaRiferimentiCatastali(IEditor editor, IFeatureClass featureClass, int oid)
        {
            InitializeComponent();

            this.editor = editor;
            this.featureClass = featureClass;
            this.oid = oid;

            // CaricaDati must run first, because GestisciEditing walks the rows it creates and
            // reads the CustomCell it stores in the column 0 tags.
            CaricaDati();
            GestisciEditing();
        }

        ~SchedaRiferimentiCatastali()
        {
            featureClass = null;
        }

        private void GestisciEditing()
        {
            bool editingInCorso = (editor.EditState == esriEditState.esriStateEditing);

            foreach (DataGridViewRow row in dgAttributi.Rows)
            {
                // The row Tag holds the IField set in CaricaDati, so campiReadOnly is matched
                // against lower-cased field names.
                string campo = ((IField)row.Tag).Name.ToLower();

                if (AddInDock_AttributeEditor.campiReadOnly.Contains(campo))
                {
                    row.Cells[1].ReadOnly = true;
                }
                else
                {
                    if (row.Cells[0].Tag != null)
                    {
                        CustomCell cc = row.Cells[0].Tag as CustomCell;

                        if (cc.Tipo == "ReadOnly")
                        {
                            row.Cells[1].ReadOnly = true;
                            row.Cells[1].Style.BackColor = System.Drawing.Color.LightGray;

                            // Skips the final colour assignment, since the grey was already
                            // applied here.
                            continue;
                        }
                    }
                    // Any other value cell is editable only while an edit session is running.
                    row.Cells[1].ReadOnly = !editingInCorso;
                }
                // Grey marks a read-only value cell and white an editable one.
                row.Cells[1].Style.BackColor = row.Cells[1].ReadOnly ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
            }
        }

        private void CaricaDati()
        {
            // Blocks write-back from CellValueChanged while rows are added. It is reset after the
            // outer try, so it is cleared even when loading fails.
            caricamentoAttributi = true;

            try
            {
                if (featureClass != null)
                {
                    IFeature feature = featureClass.GetFeature(oid);

                    bool editingInCorso = (editor.EditState == esriEditState.esriStateEditing);

                    // Rows follow the order of campiRifCatastali. Names missing from the feature
                    // class get no row, so the grid can have fewer rows than the list.
                    foreach (string campo in AddInDock_AttributeEditor.campiRifCatastali)
                    {
                        int fieldIndex = featureClass.FindField(campo);

                        if (fieldIndex >= 0)
                        {
                            IField field = featureClass.Fields.get_Field(fieldIndex);
                            // Both null and DBNull format to an empty string, which the domain
                            // branches below test for.
                            string valore = string.Format("{0}", feature.get_Value(fieldIndex));

                            int rowIndex = dgAttributi.Rows.Add();

                            try
                            {
                                // The row keeps its IField so CellValueChanged can find the column
                                // again by name.
                                dgAttributi.Rows[rowIndex].Tag = field;
                                dgAttributi.Rows[rowIndex].Cells[0].Value = field.AliasName;

                                DataGridViewCell customControl = AddInDock_AttributeEditor.GetCustomControl(ref field, UiUtils.GetNome(featureClass));
                                CustomCell customCell = null;

                                // Bold for non-nullable fields is applied only if editing was
                                // active when the panel was built. It is not refreshed later.
                                if (editingInCorso)
                                {
                                    //grassetto nel caso di campi obbligatori
                                    if (!field.IsNullable)
                                    {
                                        System.Drawing.Font baseFont = dgAttributi.Font;
                                        dgAttributi.Rows[rowIndex].Cells[0].Style.Font = new System.Drawing.Font(baseFont, System.Drawing.FontStyle.Bold);

                                    }
                                }

                                // The value is assigned after the cell is replaced, so it lands on
                                // the control from GetCustomControl.
                                dgAttributi.Rows[rowIndex].Cells[1] = customControl;
                                if (customControl is ComboBoxCell)
                                {
                                    // Only combo cells carry a CustomCell. It goes on the column 0
                                    // tag, where GestisciEditing and CellValueChanged look for it.
                                    customCell = (customControl as ComboBoxCell).CC;
                                    dgAttributi.Rows[rowIndex].Cells[0].Tag = customCell;
                                }

                                if (customCell != null && customCell.DominioCustom)
                                {
                                    if (valore == string.Empty)
                                    {
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = string.Empty;
                                    }
                                    else
                                    {
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = AddInDock_AttributeEditor.GetCustomDomainText(customCell.Valori, valore);
                                    }

                                    dgAttributi.Rows[rowIndex].Cells[1].ValueType = typeof(string);
                                }

                                if (field.Domain != null)
                                {
                                    if (valore == string.Empty)
                                    {
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = string.Empty;
                                    }
                                    else
                                    {
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = UiUtils.get_domain_text(field.Domain, valore);
                                    }

                                    dgAttributi.Rows[rowIndex].Cells[1].ValueType = typeof(string);
                                }
                                else if (customCell == null || !customCell.DominioCustom)
                                {
                                    dgAttributi.Rows[rowIndex].Cells[1].Value = valore;
                                    // Without a domain the cell is typed from the field type, so
                                    // the grid parses what is typed and raises DataError on text
                                    // that does not convert.
                                    dgAttributi.Rows[rowIndex].Cells[1].ValueType = UiUtils.get_value_type_by_field(field.Type);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing field is logged and its row stays partly filled; the
                                // remaining fields still load.
                                UiUtils.log_error("Errore caricamento attributo nella DataGridView", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto di caricamento dati", ex);
            }

            caricamentoAttributi = false;
        }

        private void dgAttributi_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!caricamentoAttributi)
            {
                // Outside an edit session nothing is written to the feature.
                if (editor == null || editor.EditState != esriEditState.esriStateEditing)
                    return;

                DataGridViewRow row = this.dgAttributi.Rows[e.RowIndex];

                try
                {
                    string nomeCampo = row.Cells[0].Value.ToString();
                    object valore = row.Cells[1].Value;
                    CustomCell cc = row.Cells[0].Tag as CustomCell;

                    if (cc != null)
                    {
                        // The pattern is checked only when a CustomCell has a non-empty RegEx. An
                        // empty value always passes, so a field can be cleared. On a mismatch the
                        // text stays in the cell but is not stored.
                        if (cc.RegEx != null && cc.RegEx != string.Empty)
                        {
                            string valoreString = string.Format("{0}", valore);

                            if (valoreString != string.Empty)
                            {
                                if (!System.Text.RegularExpressions.Regex.IsMatch(valoreString, cc.RegEx))
                                {
                                    string message = string.Format("Il valore del campo {0} non è valido", nomeCampo);
                                    MessageBox.Show(message, Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);

                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore di validazione attributo", ex);

                    return;
                }

                // Each cell change is its own operation, so it is a single undo step. If the write
                // fails, the operation is aborted instead of stopped.
                editor.StartOperation();

                try
                {
                    IField field = row.Tag as IField;

                    if (field != null)
                    {
                        int fieldIndex = featureClass.Fields.FindField(field.Name);

                        if (fieldIndex >= 0)
                        {
                            IField fld = featureClass.Fields.get_Field(fieldIndex);

                            // Fields that are not editable are skipped without notice.
                            if (fld.Editable)
                            {
                                IFeature feature = featureClass.GetFeature(oid);

                                feature.set_Value(fieldIndex, AddInDock_AttributeEditor.GetValue(fld, row.Cells[1].Value, row.Cells[0].Tag as CustomCell));

                                feature.Store();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore imprevisto aggiornamento attributo", ex);
                    editor.AbortOperation();
                    return;
                }

                editor.StopOperation("Aggiornamento attributi");
            }
        }

        private void dgAttributi_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Raised when typed text does not convert to the cell's ValueType. Resetting the value
            // to null raises CellValueChanged; the loading flag keeps the null out of the save path.
            string campo = dgAttributi.Rows[e.RowIndex].Cells[0].Value.ToString();

            string message = string.Format("Il valore del campo {0} non è valido", campo);
            MessageBox.Show(message, Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);

            bool caricamentoPrecedente = this.caricamentoAttributi;
            this.caricamentoAttributi = true;
            dgAttributi.Rows[e.RowIndex].Cells[1].Value = null;
            this.caricamentoAttributi = caricamentoPrecedente;
            e.Cancel = false;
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
            // RifCatastali
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgAttributi);
            this.Name = "RifCatastali";
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
