using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Carto;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using log4net;
using System.Text.RegularExpressions;
namespace LANRATEC.DBTopo.EditorArcGIS.Custom
{
    /// <summary>
    /// Summary description for my user control.
    /// </summary>
    public partial class SchedaAttributiRelazione : UserControl
    {
        private Relazione relazione = null;
        private IEditor editor = null;
        private string idOrigine = string.Empty;
        private string idDestinazione = string.Empty;
        private IWorkspace workspace = null;
        private ITable tabella = null;
        private IRow riga = null;
        private bool caricamentoAttributi = false;

        public SchedaAttributiRelazione(IWorkspace workspace, Relazione relazione, IEditor editor, string idOrigine, string idDestinazione)
        {
            InitializeComponent();
            this.relazione = relazione;
            this.editor = editor;
            this.idOrigine = idOrigine;
            this.idDestinazione = idDestinazione;
            this.workspace = workspace;
            // Rows must exist before GestisciEditing runs, because it only walks rows already
            // added to the grid.
            CaricaDati();
            GestisciEditing();
        }

        /// <summary>
        /// The finalizer only drops references and releases no COM objects.
        /// </summary>
        ~SchedaAttributiRelazione()
        {
            editor = null;
            tabella = null;
            riga = null;
        }

        private void GestisciEditing()
        {
            bool isEditing = editor.EditState == esriEditState.esriStateEditing;

            //Per ogni riga sul datagridview
            foreach (DataGridViewRow r in dgAttributi.Rows)
            {
                // The row Tag holds the IField, whose name is lower-cased here before the
                // campiReadOnly lookup.
                string nomeCampo = ((IField)r.Tag).Name.ToLower();
                //Se non è un campo di metadati (Stato_Campo, data causa and op) allora gestisco il readonly
                if (!AddInDock_AttributeEditor.campiReadOnly.Contains(nomeCampo))
                {
                    //Se il campo ha tag
                    if (r.Cells[0].Tag != null)
                    {
                        // The tag is set only for ComboBoxCell rows. A "ReadOnly" type is locked
                        // whatever the edit state; other tagged fields follow the edit session.
                        CustomCell customCell = r.Cells[0].Tag as CustomCell;
                        //Se il campo è readonyl lo forzo readonly
                        if (customCell.Tipo == "ReadOnly")
                        {
                            r.Cells[1].ReadOnly = true;
                            r.Cells[1].Style.BackColor = Color.LightGray;
                        }
                        else
                        {
                            r.Cells[1].ReadOnly = !isEditing;
                        }
                    }
                    else
                    {
                        r.Cells[1].ReadOnly = !isEditing;
                    }
                }
                else
                {
                    // Metadata fields in campiReadOnly are never editable, even during an edit
                    // session.
                    r.Cells[1].ReadOnly = true;
                }

                //Formattazione
                r.Cells[1].Style.BackColor = r.Cells[1].ReadOnly ? Color.LightGray : Color.White;
            }
        }

        private void CaricaDati()
        {
            // While this flag is true, CellValueChanged ignores changes, so filling the grid never
            // writes back to the row. It is reset after the catch, so a failed load still leaves
            // editing enabled.
            caricamentoAttributi = true;

            try
            {
                tabella = UiUtils.get_standalone_table(workspace, relazione.Tabella);
                if (tabella != null)
                {
                    IQueryFilter filter = new QueryFilterClass();
                    // Both keys are compared as quoted text literals and any apostrophe is doubled
                    // so the id stays inside its literal; for example A'1 becomes 'A''1'. A null
                    // id is searched as the empty string.
                    filter.WhereClause = string.Format("{0} = '{1}' AND {2} = '{3}'", relazione.FKOrigine, (idOrigine ?? string.Empty).Replace("'", "''"), relazione.FKDestinazione, (idDestinazione ?? string.Empty).Replace("'", "''"));
                    // Recycling is off, so the row from NextRow is its own object and stays usable
                    // after the cursor is released below. Only the first matching row is read.
                    ICursor cur = tabella.Search(filter, false);
                    riga = cur.NextRow();
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cur);
                    cur = null;
                    //Se esiste una riga allora procedo a caricare gli attributi
                    if (riga != null)
                    {
                        bool isEditing = editor.EditState == esriEditState.esriStateEditing;

                        //Aggiunta dei campi
                        foreach (string nomeCampo in relazione.Campi)
                        {
                            int i = tabella.FindField(nomeCampo);
                            if (i >= 0)
                            {
                                IField f = tabella.Fields.get_Field(i);
                                object valoreDi = riga.get_Value(i);
                                string valoreC = string.Format("{0}", valoreDi);
                                //Aggiungo la riga di attributo
                                int idx = dgAttributi.Rows.Add();
                                // Each field has its own try, so one bad field does not stop the
                                // others from loading. The row added above stays in the grid even
                                // if filling it fails.
                                try
                                {
                                    dgAttributi.Rows[idx].Tag = f;
                                    dgAttributi.Rows[idx].Cells[0].Value = f.AliasName;
                                    //Trovo se ho un controllo custom
                                    DataGridViewCell cell = AddInDock_AttributeEditor.GetCustomControl(ref f, UiUtils.GetNome(tabella));
                                    // Non-nullable fields get a bold label only if an edit session
                                    // was active when the panel was built.
                                    if (isEditing && !f.IsNullable)
                                    {
                                        dgAttributi.Rows[idx].Cells[0].Style.Font = new System.Drawing.Font(dgAttributi.Font, FontStyle.Bold);
                                    }
                                    CustomCell cc = null;
                                    // Column 1 is replaced with the cell chosen for this field.
                                    // For combo cells the CustomCell is also kept in the label
                                    // cell's Tag, where validation, read-only handling and
                                    // GetValue look for it.
                                    dgAttributi.Rows[idx].Cells[1] = cell;
                                    if (cell is ComboBoxCell)
                                    {
                                        cc = (cell as ComboBoxCell).CC;
                                        dgAttributi.Rows[idx].Cells[0].Tag = cc;
                                    }

                                    // A custom domain takes precedence over a geodatabase domain.
                                    // In both cases an empty value stays empty instead of being
                                    // looked up, and the cell holds text.
                                    if (cc != null && cc.DominioCustom)
                                    {
                                        if (valoreC == string.Empty)
                                        {
                                            dgAttributi.Rows[idx].Cells[1].Value = string.Empty;
                                        }
                                        else
                                        {
                                            dgAttributi.Rows[idx].Cells[1].Value = AddInDock_AttributeEditor.GetCustomDomainText(cc.Valori, valoreC);
                                        }

                                        dgAttributi.Rows[idx].Cells[1].ValueType = typeof(String);
                                    }
                                    //Se ha dominio lo imposto come testuale
                                    else if (f.Domain != null)
                                    {
                                        if (valoreC == string.Empty)
                                        {
                                            dgAttributi.Rows[idx].Cells[1].Value = string.Empty;
                                        }
                                        else
                                        {
                                            dgAttributi.Rows[idx].Cells[1].Value = UiUtils.get_domain_text(f.Domain, valoreC);
                                        }

                                        dgAttributi.Rows[idx].Cells[1].ValueType = typeof(String);
                                    }
                                    else
                                    {
                                        dgAttributi.Rows[idx].Cells[1].Value = valoreC;
                                        // Cells without a domain use the field's value type. Input
                                        // that cannot be converted to that type goes to DataError
                                        // instead of CellValueChanged.
                                        dgAttributi.Rows[idx].Cells[1].ValueType = UiUtils.get_value_type_by_field(f.Type);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    UiUtils.log_error("Errore caricamento attributo nella DataGridView", ex);
                                }
                                f = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exDati)
            {
                UiUtils.log_error("Errore imprevisto di caricamento dati", exDati);
            }

            caricamentoAttributi = false;
        }
        
        ///// <summary>
        ///// Gestisce le modifiche dell'utente agli attributi della feature
        ///// </summary>
        private void dgAttributi_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            //Non dovrebbe mai succedere, ma non si sa mai
            if (editor == null) 
                return;
            //Se non sto caricando attributi
            if (!caricamentoAttributi)
            {
                //Se non sto editando
                if (editor.EditState != esriEditState.esriStateEditing)
                    return;
                //Ricavo la riga
                DataGridViewRow r = dgAttributi.Rows[e.RowIndex];
                try
                {
                    //Faccio la verifica solo se si tratta di un campo con regola espressione e il valore è presente
                    string nomeCampo = r.Cells[0].Value.ToString();
                    object valoreColonnaDi = r.Cells[1].Value;
                    CustomCell cc = r.Cells[0].Tag as CustomCell;
                    if (cc != null)
                    {
                        // The pattern check runs only when the CustomCell has a pattern and the
                        // value is not empty. A value that fails the check shows a message and
                        // returns before anything is written, but it stays visible in the grid.
                        if (cc.RegEx != null && cc.RegEx != string.Empty)
                        {
                            string valoreCampo = string.Format("{0}", valoreColonnaDi);
                            if (valoreCampo != string.Empty)
                            {
                                if (!Regex.IsMatch(valoreCampo, cc.RegEx))
                                {
                                    string messaggio = string.Format("Il valore del campo {0} non è valido", nomeCampo);
                                    MessageBox.Show(messaggio, Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception exReg)
                {
                    UiUtils.log_error("Errore di validazione attributo", exReg);
                    return;
                }
                
                // Every write happens inside one editor operation, so each cell change becomes a
                // single undo step. If the update throws, the operation is aborted instead of
                // stopped.
                editor.StartOperation();

                //Effettuo l'update dell'attributo
                try
                {
                    IField f = r.Tag as IField;
                    if (f != null)
                    {
                        // The field is looked up again by name in the table's own field list,
                        // because the grid row only keeps the IField and not its index.
                        int i = tabella.Fields.FindField(f.Name);
                        if (i >= 0)
                        {
                            IField fOriginale = tabella.Fields.get_Field(i);
                            // Fields that are not editable are skipped without a message, but an
                            // operation is still started and stopped.
                            if (fOriginale.Editable)
                            {
                                //Converto il valore nel tipo corretto prima di scriverlo
                                riga.set_Value(i, AddInDock_AttributeEditor.GetValue(fOriginale, r.Cells[1].Value, r.Cells[0].Tag as CustomCell));
                                riga.Store();
                            }
                        }
                    }
                    f = null;
                }
                catch (Exception exUpdate)
                {
                    UiUtils.log_error("Errore imprevisto aggiornamento attributo", exUpdate);
                    editor.AbortOperation();
                    return;
                }

                editor.StopOperation("Aggiornamento attributi");
                r = null;
            }
        }

        ///// <summary>
        ///// Gestisce i casi di errore sugli attributi della grigli
        ///// </summary>
        private void dgAttributi_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            string nomeCampo = dgAttributi.Rows[e.RowIndex].Cells[0].Value.ToString();
            string messaggio = string.Format("Il valore del campo {0} non è valido", nomeCampo);
            MessageBox.Show(messaggio, Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // The rejected value is replaced with null after the message, so the cell does not
            // keep it; the loading flag keeps the null out of the save path.
            bool caricamentoPrecedente = this.caricamentoAttributi;
            this.caricamentoAttributi = true;
            dgAttributi.Rows[e.RowIndex].Cells[1].Value = null;
            this.caricamentoAttributi = caricamentoPrecedente;
            e.Cancel = false;
        }
    }

    #region ComboBoxControlDomain
    /// <summary>
    /// Rappresenta il valore del dominio 
    /// </summary>
    class DDItem
    {
        /// <summary>
        /// ID holds the key from Valori; the blank entry uses -1.
        /// </summary>
        public int ID { get; set; }

        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }


    /// <summary>
    /// Cella con combo
    /// </summary>
    class ComboBoxCell : DataGridViewTextBoxCell
    {
        CustomCell _cc = null;

        /// <summary>
        /// Restituisce la custom cell
        /// </summary>
        public CustomCell CC
        {
            get
            {
                return _cc;
            }
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        public ComboBoxCell(CustomCell cc)
        {
            _cc = cc;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Set the value of the editing control to the current cell value.
            // Under Mono the text box cell puts its own text box in the grid in place of (and
            // disposing) this combo: there the base of DataGridViewCell only checks the control.
            // Mono also hands the grid to the control only after this method, .NET before it.
            if (Type.GetType("Mono.Runtime") == null)
                base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            ComboBoxEditingControl ctl = DataGridView.EditingControl as ComboBoxEditingControl;
            ctl.EditingControlDataGridView = DataGridView;
            string curText = "";

            #region Fix combo text
            if (this.Value == null)
            {
                // A null value shows DefaultNewRowValue, which is always the empty string.
                ctl.Text = (string)this.DefaultNewRowValue;
                curText = (string)this.DefaultNewRowValue;
            }
            else
            {
                ctl.Text = (string)this.Value;
                curText = (string)this.Value;
            }
            #endregion
            
            // Assigning customCell rebuilds the item list every time editing starts, before the
            // current text is matched below.
            ctl.customCell = _cc;

            foreach (object o in ctl.Items)
            {
                DDItem item = (DDItem)o;
                // Item text is trimmed and lower-cased, while the cell text is only lower-cased.
                // When a match is found, it becomes the selected item, so the value is written as
                // the item's own text.
                if (item.Text.ToString().Trim().ToLower() == curText.ToLower())
                {
                    ctl.SelectedItem = item;
                    ctl.Text = item.Text;
                    break;
                }
            }
        }

        public override Type EditType
        {
            // Return the type of the editing contol that ComboBoxCell uses.
            get { return typeof(ComboBoxEditingControl); }
        }

        public override Type ValueType
        {
            //Return the type of the value that ComboBoxCell contains.
            get { return typeof(string); }
        }

        public override object DefaultNewRowValue
        {
            get { return string.Empty; }
        }
    }

    /// <summary>
    /// Controllo di editing
    /// </summary>
    class ComboBoxEditingControl : System.Windows.Forms.ComboBox, System.Windows.Forms.IDataGridViewEditingControl
    {
        DataGridView dataGridView;
        private int rowIndex;
        private bool valueChanged = false;
        private CustomCell _cc = null;
        private List<DDItem> listaElementi = new List<DDItem>();

        /// <summary>
        /// Costruttore
        /// </summary>
        public ComboBoxEditingControl()
        {
            this.Dock = DockStyle.Fill;
            // Typed text is completed from the list items, which helps the text matching in
            // EditingControlFormattedValue.
            AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            AutoCompleteSource = AutoCompleteSource.ListItems;
        }

        /// <summary>
        /// Imposta la definizione di colonna personalizzata
        /// </summary>
        public CustomCell customCell
        {
            set
            {
                _cc = value;
                CaricaLista();
            }
            get
            {
                return _cc;
            }
        }

        /// <summary>
        /// Caricamento dei valori di testo
        /// </summary>
        private void CaricaLista()
        {
            try
            {
                {
                    listaElementi = new List<DDItem>();
                    if (_cc != null)
                    {
                        if (_cc.Tabella != string.Empty)
                        {

                        }
                        else
                        {
                            IEnumerable<DDItem> query = from v in _cc.Valori
                                                        select new DDItem { ID = v.Key, Text = v.Value };
                            listaElementi.AddRange(query.ToArray());
                        }


                        if (listaElementi.Count > 0)
                        {
                            // A blank entry with ID -1 is placed first so the user can clear the
                            // value. It is added only when the list has at least one item.
                            listaElementi.Insert(0, new DDItem() { ID = -1, Text = string.Empty });
                        }


                        {
                            // DataSource is set before ValueMember and DisplayMember are assigned.
                            DataSource = listaElementi;
                        }

                        //Sempre
                        ValueMember = "ID";
                        DisplayMember = "Text";
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore caricamento lista in combo box", ex);
            }
        }
        #region IDataGridViewEditingControl Members

        //Implement the IDataGridViewEditingControl interface.

        public object EditingControlFormattedValue
        {
            //The getter returns the text of the selected item in the ComboBox.
            get
            {
                string item = null;
                if (SelectedItem != null)
                {
                    item = ((DDItem)SelectedItem).Text.ToString().Trim();
                }
                else
                {
                    // If nothing is selected, typed text is matched against the items ignoring
                    // case. Text that matches no item returns "", which clears the cell.
                    if (this.Text != string.Empty)
                    {
                        DDItem v = listaElementi
                            .Where(e => e.Text.ToLower() == this.Text.ToLower())
                            .FirstOrDefault();
                        if (v != null)
                        {
                            // Typing a matching text does not change the selection by itself. This
                            // call marks the control as changed and the grid cell as dirty, so the
                            // value is committed.
                            OnSelectedIndexChanged(null);
                            item = v.Text.ToString().Trim();
                        }
                    }
                }
                // The text "-1" is returned as empty.
                if ((item ?? "") == "-1")
                    item = null;
                return item ?? "";
            }
            //The setter displays the given text.
            set
            {
                {
                    this.Text = ((string)value);
                }
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
        }

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            // The combo handles arrow, Home, End and page keys itself for moving through items and
            // text. Other keys go to the grid when it asks for them.
            switch (key & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Down:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.PageDown:
                case Keys.PageUp:
                    return true;
                default:
                    return !dataGridViewWantsInputKey;
            }
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }

        //Override OnSelectedIndexChanged to notify the grid of the value change.
        protected override void OnSelectedIndexChanged(EventArgs eventargs)
        {
            valueChanged = true;
            // The grid is told the cell is dirty, so the new selection is committed when editing
            // ends and CellValueChanged runs.
            EditingControlDataGridView.NotifyCurrentCellDirty(true);
            base.OnSelectedIndexChanged(eventargs);
        }

        #endregion
    }
    #endregion ComboBoxControlDomain
}
