using System;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using System.Text.RegularExpressions;

namespace LANRATEC.DBTopo.EditorArcGIS.Custom
{
    public partial class SchedaACI : UserControl
    {
        /// <summary>
        /// Attribute panel for the feature oid of featureClass. Each row's Tag holds its IField.
        /// For combo rows, the name cell's Tag holds the CustomCell.
        /// </summary>
        private IEditor editor = null;
        private IFeatureClass featureClass = null;
        private int oid = -1;
        /// <summary>
        /// True while CaricaDati fills the grid, so CellValueChanged ignores those writes instead
        /// of storing them as edits.
        /// </summary>
        private bool caricamentoAttributi = false;

        public SchedaACI(IEditor editor, IFeatureClass featureClass, int oid)
        {
            InitializeComponent();

            this.editor = editor;
            this.featureClass = featureClass;
            this.oid = oid;

            // Loading must come first, because GestisciEditing walks the rows CaricaDati adds.
            CaricaDati();
            GestisciEditing();
        }
        ~SchedaACI()
        {
            this.featureClass = null;
        }
        private void GestisciEditing()
        {
            // The edit state is read once here. Rows are not re-evaluated when a session later
            // starts or stops.
            bool sessioneEditAttiva = editor.EditState == esriEditState.esriStateEditing;

            foreach (DataGridViewRow r in dgAttributi.Rows)
            {
                // Compares the lower-cased name of the field kept in the row Tag.
                string nomeCampo = ((IField)r.Tag).Name.ToLower();
                if (AddInDock_AttributeEditor.campiReadOnly.Contains(nomeCampo) == false)
                {
                    if (r.Cells[0].Tag != null)
                    {
                        CustomCell cc = r.Cells[0].Tag as CustomCell;

                        // A "ReadOnly" CustomCell locks the row even during an edit session.
                        // Continue skips the colour line because grey is set here.
                        if (cc.Tipo == "ReadOnly")
                        {
                            r.Cells[1].ReadOnly = true;
                            r.Cells[1].Style.BackColor = System.Drawing.Color.LightGray;
                            continue;
                        }
                    }
                    // Other fields are editable only during an edit session.
                    r.Cells[1].ReadOnly = !sessioneEditAttiva;
                }
                else
                {
                    r.Cells[1].ReadOnly = true;
                }

                r.Cells[1].Style.BackColor = (r.Cells[1].ReadOnly == true) ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
            }
        }
        private void CaricaDati()
        {
            this.caricamentoAttributi = true;
            try
            {
                if (this.featureClass != null)
                {
                    // If no feature has this oid, the failure is caught and logged below.
                    IFeature fet = featureClass.GetFeature(oid);
                    bool sessioneEditAttiva = editor.EditState == esriEditState.esriStateEditing;
                    // Rows follow the order of campiACI. Keys that the class lacks are skipped,
                    // since FindField returns -1 for them.
                    foreach (string chiave in AddInDock_AttributeEditor.campiACI)
                    {
                        int positionIndex = featureClass.FindField(chiave);
                        if (positionIndex >= 0)
                        {
                            IField field = featureClass.Fields.get_Field(positionIndex);
                            // Formatting turns null and DBNull into "", so an empty string means
                            // no value.
                            string strValore = string.Format("{0}", fet.get_Value(positionIndex));
                            int rowIndex =dgAttributi.Rows.Add();
                            try
                            {
                                dgAttributi.Rows[rowIndex].Tag = field;

                                dgAttributi.Rows[rowIndex].Cells[0].Value = field.AliasName;
                                DataGridViewCell cell = AddInDock_AttributeEditor.GetCustomControl(ref field, UiUtils.GetNome(this.featureClass));
                                CustomCell cellBinding = (cell is LANRATEC.DBTopo.EditorArcGIS.Custom.ComboBoxCell) ? (cell as LANRATEC.DBTopo.EditorArcGIS.Custom.ComboBoxCell).CC : null;

                                // A bold name marks a non-nullable field, but only if editing was
                                // active at load time.
                                if (sessioneEditAttiva && !field.IsNullable)
                                {
                                    System.Drawing.Font dgrFont = dgAttributi.Font;
                                    dgAttributi.Rows[rowIndex].Cells[0].Style.Font = new System.Drawing.Font(dgrFont, System.Drawing.FontStyle.Bold);
                                }

                                // Swaps in the cell from GetCustomControl, so domain fields get
                                // their own cell type.
                                dgAttributi.Rows[rowIndex].Cells[1] = cell;
                                if (cell is LANRATEC.DBTopo.EditorArcGIS.Custom.ComboBoxCell)
                                {
                                    cellBinding = (cell as LANRATEC.DBTopo.EditorArcGIS.Custom.ComboBoxCell).CC;
                                    // GestisciEditing, GetValue and the pattern check later read
                                    // the CustomCell from here.
                                    dgAttributi.Rows[rowIndex].Cells[0].Tag = cellBinding;
                                }

                                // A custom domain wins over the geodatabase domain. Both show
                                // descriptive text, so the cell type is string whatever the field
                                // type is.
                                if (cellBinding != null && cellBinding.DominioCustom)
                                {
                                    if (strValore == string.Empty)
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = string.Empty;
                                    else
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = AddInDock_AttributeEditor.GetCustomDomainText(cellBinding.Valori, strValore);

                                    dgAttributi.Rows[rowIndex].Cells[1].ValueType = typeof(string);
                                }
                                else if (field.Domain != null)
                                {
                                    if (strValore == string.Empty)
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = string.Empty;
                                    else
                                        dgAttributi.Rows[rowIndex].Cells[1].Value = UiUtils.get_domain_text(field.Domain, strValore);

                                    dgAttributi.Rows[rowIndex].Cells[1].ValueType = typeof(string);
                                }
                                else
                                {
                                    // Plain fields keep the field's value type, so unparsable
                                    // input goes to dgAttributi_DataError.
                                    dgAttributi.Rows[rowIndex].Cells[1].Value = strValore;
                                    dgAttributi.Rows[rowIndex].Cells[1].ValueType = UiUtils.get_value_type_by_field(field.Type);
                                }
                            }
                            catch (Exception Exc)
                            {
                                UiUtils.log_error("Errore caricamento attributo nella DataGridView", Exc);
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                UiUtils.log_error("Errore imprevisto di caricamento dati", Exc);
            }
            // Re-enables change handling. Load errors are caught above, so this line is always
            // reached.
            this.caricamentoAttributi = false;
        }

        private void dgAttributi_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!this.caricamentoAttributi)
            {
                if (this.editor == null)
                    return;
                if (this.editor.EditState != ESRI.ArcGIS.Editor.esriEditState.esriStateEditing)
                    return;

                DataGridViewRow dgr = dgAttributi.Rows[e.RowIndex];
                try
                {
                    string nome = dgr.Cells[0].Value.ToString();
                    object valore = dgr.Cells[1].Value;
                    CustomCell cc1 = dgr.Cells[0].Tag as CustomCell;
                    if (cc1 != null)
                    {
                        // Empty values skip the pattern check. A mismatch returns before any edit
                        // operation starts, so nothing is stored and the rejected text stays in
                        // the cell.
                        if (cc1.RegEx != null && cc1.RegEx != string.Empty)
                        {
                            string strValore = string.Format("{0}", valore);
                            if (strValore != string.Empty)
                            {
                                if (!Regex.IsMatch(strValore, cc1.RegEx))
                                {
                                    string str = string.Format("Il valore del campo {0} non è valido", nome);
                                    MessageBox.Show(str, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);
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

                // Each cell change becomes one undoable operation. If the write throws, the
                // operation is aborted instead of stopped.
                editor.StartOperation();

                try
                {
                    IField ifld = dgr.Tag as IField;
                    if (ifld != null)
                    {
                        // The column index is resolved by name from the IField stored on the row.
                        int colIdx = this.featureClass.Fields.FindField(ifld.Name);
                        if (colIdx >= 0)
                        {
                            IField field = this.featureClass.Fields.get_Field(colIdx);

                            // Non-editable fields are skipped without notice, but the operation is
                            // still stopped.
                            if (field.Editable)
                            {
                                IFeature fet = featureClass.GetFeature(oid);
                                // GetValue converts the displayed value, such as domain text, back
                                // into the value stored in the field.
                                fet.set_Value(colIdx, AddInDock_AttributeEditor.GetValue(field, dgr.Cells[1].Value, (dgr.Cells[0].Tag as CustomCell)));
                                fet.Store();
                                fet = null;
                            }
                        }
                    }

                }
                catch (Exception Exc)
                {
                    UiUtils.log_error("Errore imprevisto aggiornamento attributo", Exc);
                    editor.AbortOperation();
                    return;
                }
                editor.StopOperation("Aggiornamento attributi");

                dgr = null;
            }
        }

        /// <summary>
        /// Handles input the grid cannot convert to the column's ValueType.
        /// </summary>
        private void dgAttributi_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            string nome = dgAttributi.Rows[e.RowIndex].Cells[0].Value.ToString();
            string str = string.Format("Il valore del campo {0} non è valido", nome);
            System.Windows.Forms.MessageBox.Show(str, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_PRODOTTO, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

            // Setting the cell to null raises CellValueChanged; the loading flag keeps the
            // cleared value out of the save path.
            bool caricamentoPrecedente = this.caricamentoAttributi;
            this.caricamentoAttributi = true;
            dgAttributi.Rows[e.RowIndex].Cells[1].Value = null;
            this.caricamentoAttributi = caricamentoPrecedente;
            // Cancel is set to false so the grid can leave the cell instead of holding the user in
            // it.
            e.Cancel = false;
        }
    }
}
