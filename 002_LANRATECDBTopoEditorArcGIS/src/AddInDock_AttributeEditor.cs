using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GeoDatabaseUI;
using ESRI.ArcGIS.DataSourcesGDB;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using ESRI.ArcGIS.GISClient;
using System.Threading;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using LANRATEC.DBTopo.EditorArcGIS.Custom;
using System.Xml.Linq;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class AddInDock_AttributeEditor : UserControl
    {

        #region Private

        private IHookHelper _hookHelper = null;
        private IHookActions _actions = null;

        private IEditor _editor = null;
        /// <summary>
        /// Static so the static domain helpers can reach the configured domains. Each constructor
        /// sets it again.
        /// </summary>
        private static AddInExtension_EditorDBTopo estensione = null;

        /// <summary>
        /// True while AfterSelect fills the grid. CellValueChanged ignores every change while it is
        /// set.
        /// </summary>
        private bool caricamentoAttributi = false;

        List<TagNodo> listaNodiAperti = new List<TagNodo>();

        /// <summary>
        /// These are static, lower-cased field-name lists from settings, so static members such as
        /// GetCustomControl can read them without an instance. Every new panel overwrites them.
        /// </summary>
        public static string[] campiReadOnly = new string[0];
        public static string[] campiMetadati = new string[0];
        public static string[] campiRifCatastali = new string[0];
        public static string[] campiACI = new string[0];

        private object Hook
        {
            get;
            set;
        }

        public AddInDock_AttributeEditor(object hook)
        {
            InitializeComponent();
            Hook = hook;

            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            _hookHelper = new HookHelperClass();
            _hookHelper.Hook = hook;
            _actions = (IHookActions)_hookHelper;

            // The object editor extension is looked up by its registered name. Edit-state checks
            // and edit operations in this class go through it.
            _editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");

            // Lower-cased before splitting on ';', so entries compare directly with lower-cased
            // field names.
            campiReadOnly = AddInExtension_EditorDBTopo.Settings.CampiReadOnly.ToLower().Split(';');
            campiMetadati = AddInExtension_EditorDBTopo.Settings.CampiMetadati.ToLower().Split(';');
            campiRifCatastali = AddInExtension_EditorDBTopo.Settings.CampiRifCatastali.ToLower().Split(';');
            campiACI = AddInExtension_EditorDBTopo.Settings.CampiACI.ToLower().Split(';');
        }

        #region Class Parametri
        /// <summary>
        /// Argument wrapper passed to ThreadedLocalizza.
        /// </summary>
        private class Parametri
        {
            public IIdentifyObj identify { get; set; }
        }
        #endregion

        /// <summary>
        /// Flashes the identify result in the active view. The argument must be a Parametri;
        /// anything else ends in the logged error.
        /// </summary>
        private void ThreadedLocalizza(object parametri)
        {
            try
            {
                Parametri Obj = parametri as Parametri;
                Obj.identify.Flash(ArcMap.Document.ActiveView.ScreenDisplay);
                Obj = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore inaspettato di localizzazione", ex);
            }
        }

        #endregion

        private void twSelezione_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (twSelezione.SelectedNode != null)
            {
                if (twSelezione.SelectedNode.Parent != null)
                {
                    if (twSelezione.SelectedNode.Parent.Tag is TagNodo)
                    {
                        // This flag stays set for the whole reload, so filling grid cells, which
                        // raises CellValueChanged, is not written back to the feature. It is
                        // cleared after the catch, so a loading error cannot leave user edits
                        // blocked.
                        caricamentoAttributi = true;
                        // Tab 0 is the designer's "Attributi" tab holding dgAttributi. Every other
                        // tab is rebuilt for each feature, so all but the first are removed before
                        // the new ones are added.
                        if (tcAttributi.TabPages.Count > 1)
                        {
                            while (tcAttributi.TabPages.Count > 1)
                                tcAttributi.TabPages.RemoveAt(tcAttributi.TabPages.Count - 1);
                        }
                        try
                        {
                            TagNodo tagFClass = twSelezione.SelectedNode.Parent.Tag as TagNodo;
                            IFeatureClass pFC = tagFClass.FeatureClass;
                            string nomeClasse = UiUtils.GetNome(pFC);
                            // Leggo la feature selezionata (estraendo gli attributi)
                            TagFeature feature = twSelezione.SelectedNode.Tag as TagFeature;
                            // The feature is fetched again by OID on every selection, so the grid
                            // shows the stored values, not those from when the tree was built.
                            IFeature pFeature = pFC.GetFeature(feature.OID);
                            IFeatureLayer layer = tagFClass.FeatureLayer;
                            // Nodes without a layer fall back to the class field order and the
                            // class-only read-only rules.
                            if (layer == null)
                            {
                                CaricaAttributi(ref pFeature);
                                GestisciEditing(ref pFeature);
                            }
                            else
                            {
                                CaricaAttributiDaLayer(ref pFeature,ref layer);
                                GestisciEditingDaLayer(ref pFeature,ref layer);
                            }

                            // The extra tabs appear in this call order after the attributes tab.
                            // The relation-attributes tab, when present, is always the first of
                            // them.
                            GestisciAttributiRelazione(ref pFeature);
                            GestisciRelazioniAlfanumeriche(ref pFeature);
                            GestisciRifCatastali(ref pFeature);
                            GestisciMetadati(ref pFeature);
                            GestisciFonti(ref pFeature);
                            GestisciACI(ref pFeature);
                            // DoEvents lets the grid and the new tabs paint, and the short sleep
                            // gives them time to show before the feature is flashed.
                            System.Windows.Forms.Application.DoEvents();
                            Thread.Sleep(100);
                            UiUtils.FlashFeature(ref pFeature);

                            pFeature = null;
                            layer = null;
                        }
                        catch (Exception ex)
                        {
                            UiUtils.log_error("Errore durante la selezione", ex);
                        }
                        caricamentoAttributi = false;
                    }
                }
            }
        }

        /// <summary>
        /// This uses the same test as the metadata tab, so the sources and metadata tabs appear
        /// together or not at all.
        /// </summary>
        private void GestisciFonti(ref IFeature pFeature)
        {
            try
            {
                if(UtilsDBTR.HaCampiMetadati(ref pFeature))
                {
                    TabPage scheda = new TabPage("Fonti");
                    scheda.Padding = new Padding { All = 3 };
                    Custom.SchedaFonti fonti = new Custom.SchedaFonti(pFeature);
                    fonti.Dock = DockStyle.Fill;
                    scheda.Controls.Add(fonti);

                    tcAttributi.TabPages.Add(scheda);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore gestione metadati", ex);
            }
        }

        /// <summary>
        /// Shown only for classes that have the metadata field set. Those fields are then hidden
        /// from the attributes grid.
        /// </summary>
        private void GestisciMetadati(ref IFeature pFeature)
        {
            try
            {
                if (UtilsDBTR.HaCampiMetadati(ref pFeature))
                {
                    TabPage scheda = new TabPage("Metadati");
                    scheda.Padding = new Padding { All = 3 };
                    Custom.SchedaMetadati metadati = new Custom.SchedaMetadati(_editor, pFeature.Class as IFeatureClass, pFeature.OID);
                    metadati.Dock = DockStyle.Fill;
                    scheda.Controls.Add(metadati);

                    tcAttributi.TabPages.Add(scheda);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore gestione metadati", ex);
            }
        }

        /// <summary>
        /// The catastral tab appears when any field name matches the configured list. The
        /// comparison is done in lower case.
        /// </summary>
        private void GestisciRifCatastali(ref IFeature pFeature)
        {
            try
            {
                bool haRef = false;
                for (int i = 0; i < pFeature.Fields.FieldCount; i++)
                {
                    if (campiRifCatastali.Contains(pFeature.Fields.get_Field(i).Name.ToLower()))
                    {
                        haRef = true;
                        break;
                    }
                }

                if (haRef)
                {
                    TabPage scheda = new TabPage("Rif. catastali");
                    scheda.Padding = new Padding { All = 3 };
                    Custom.SchedaRiferimentiCatastali cat = new Custom.SchedaRiferimentiCatastali(_editor, pFeature.Class as IFeatureClass, pFeature.OID);
                    cat.Dock = DockStyle.Fill;
                    scheda.Controls.Add(cat);

                    tcAttributi.TabPages.Add(scheda);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore gestione riferimenti catastali", ex);
            }
        }
        private void GestisciACI(ref IFeature pFeature)
        {
            try
            {
                bool haRef = false;
                for (int i = 0; i < pFeature.Fields.FieldCount; i++)
                {
                    if (campiACI.Contains(pFeature.Fields.get_Field(i).Name.ToLower()))
                    {
                        haRef = true;
                        break;
                    }
                }

                if (haRef)
                {
                    TabPage scheda = new TabPage("Coll. ACI");
                    scheda.Padding = new Padding { All = 3 };
                    Custom.SchedaACI cat = new Custom.SchedaACI(_editor, pFeature.Class as IFeatureClass, pFeature.OID);
                    cat.Dock = DockStyle.Fill;
                    scheda.Controls.Add(cat);

                    tcAttributi.TabPages.Add(scheda);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore gestione metadati", ex);
            }
        }

        /// <summary>
        /// Adds the relation-attributes tab only for a feature reached through an N:N folder
        /// (cardinality "3") whose relation lists its own fields. The chain read here is: selected
        /// feature, its folder, the feature above, and that feature's class node. A feature
        /// directly under a layer node has no such chain and gets no tab.
        /// </summary>
        private void GestisciAttributiRelazione(ref IFeature pFeature)
        {
            try
            {
                if (twSelezione.SelectedNode.Parent != null)
                {
                    TreeNode ParentParentNode = twSelezione.SelectedNode.Parent;
                    if (ParentParentNode.Parent != null && ParentParentNode.Parent.Parent != null)
                    {
                        TreeNode addressNode = ParentParentNode.Parent.Parent;

                        TagNodo tagParPar = ParentParentNode.Tag as TagNodo;
                        TagNodo tagAddress = addressNode.Tag as TagNodo;
                        if (tagParPar != null)
                        {
                            if (tagParPar.Relazione.Cardinalita == "3")
                            {
                                if (tagParPar.Relazione.Campi != null)
                                {
                                    if (tagParPar.Relazione.Campi.Count > 0)
                                    {
                                        if (tagParPar.FeatureClass != null && tagAddress.FeatureClass != null)
                                        {
                                            string nomeClasseOrigine = UiUtils.GetNome(tagParPar.FeatureClass);
                                            string nomeClasseDestinazione = UiUtils.GetNome(tagAddress.FeatureClass);

                                            TagFeature featureAddress = ParentParentNode.Parent.Tag as TagFeature;
                                            IFeature addressFeature = tagAddress.FeatureClass.GetFeature(featureAddress.OID);

                                            string pkFeature = string.Empty;
                                            string pkAddress = string.Empty;
                                            // Which of the two features supplies each key depends
                                            // on whether the folder's class is the relation
                                            // origin.
                                            if (nomeClasseOrigine == tagParPar.Relazione.Origine)
                                            {
                                                pkFeature = string.Format("{0}", pFeature.get_Value(pFeature.Fields.FindField(tagParPar.Relazione.PKOrigine)));
                                                pkAddress = string.Format("{0}", addressFeature.get_Value(addressFeature.Fields.FindField(tagParPar.Relazione.PKDestinazione)));
                                            }
                                            else
                                            {
                                                pkAddress = string.Format("{0}", pFeature.get_Value(pFeature.Fields.FindField(tagParPar.Relazione.PKDestinazione)));
                                                pkFeature = string.Format("{0}", addressFeature.get_Value(addressFeature.Fields.FindField(tagParPar.Relazione.PKOrigine)));
                                            }
                                            

                                            TabPage scheda = new TabPage("Attributi Relazione");
                                            scheda.Padding = new Padding { All = 3 };
                                            Custom.SchedaAttributiRelazione rel = new Custom.SchedaAttributiRelazione(((IDataset)pFeature.Class).Workspace, tagParPar.Relazione, _editor, pkFeature, pkAddress);
                                            rel.Dock = DockStyle.Fill;
                                            scheda.Controls.Add(rel);

                                            tcAttributi.TabPages.Add(scheda);
                                        }
                                    }
                                }
                            }
                        }

                        
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto di gestione attributi relazione", ex);
            }
        }

        /// <summary>
        /// Gestione della creazione della schede delle relazioni alfanumeriche
        /// </summary>
        /// <param name="feature"></param>
        private void GestisciRelazioniAlfanumeriche(ref IFeature feature)
        {
            try
            {
                IFeatureClass pFC = (IFeatureClass)feature.Class;
                string nomeClasse = UiUtils.GetNome(pFC);
                // Cerco se ci sono delle relazioni con la feature selezionata
                var relaz = estensione.Relazioni.Where(r => r.Origine == nomeClasse);
                // Adds one tab per relation starting from this class whose destination is not a
                // layer in the focus map but a standalone table in the same workspace. A relation
                // whose origin key field is missing from the class adds no tab.
                foreach (var rel in relaz)
                {
                    // Il lato sinistro della relazione deve essere una tabella o relazione standalone, non un layer!!!
                    IFeatureLayer layer = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, rel.Destinazione);
                    if (layer == null)
                    {
                        ITable tabDestinazione = UiUtils.get_standalone_table(((IDataset)pFC).Workspace, rel.Destinazione);
                        if (tabDestinazione != null)
                        {
                            int pkOrigineIndex = pFC.Fields.FindField(rel.PKOrigine);
                            if (pkOrigineIndex >= 0)
                            {
                                string pkFeature = string.Format("{0}", feature.get_Value(pkOrigineIndex));

                                TabPage scheda = new TabPage(rel.Nome);
                                scheda.Padding = new Padding { All = 3 };
                                Custom.SchedaRelazioniAlfanumeriche altre = new Custom.SchedaRelazioniAlfanumeriche(tabDestinazione, pkFeature, rel.FKOrigine, _editor, rel.Cardinalita, rel.AllowAddRemove, ref feature);
                                altre.Dock = DockStyle.Fill;
                                scheda.Controls.Add(altre);

                                tcAttributi.TabPages.Add(scheda);
                            }
                        }
                        tabDestinazione = null;
                    }
                    layer = null;
                }
                pFC = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore inaspettato caricando le relazioni NaN", ex);
            }
        }

        private void GestisciEditing(ref IFeature pFeature)
        {
            // Controllo se SONO in editing
            
            bool inEditing = _editor.EditState == esriEditState.esriStateEditing;

            foreach (DataGridViewRow row in dgAttributi.Rows)
            {
                // The row Tag holds the IField, whose name is lower-cased here, so the read-only
                // list and the field lookup are matched against the field name.
                string campo = ((IField)row.Tag).Name.ToLower();

                if (!campiReadOnly.Contains(campo))
                {
                    // Outside an edit session every value cell is read-only. Inside one, only
                    // fields missing from the read-only list can be typed in.
                    row.Cells[1].ReadOnly = !inEditing;
                }
                else
                {
                    row.Cells[1].ReadOnly = true;
                }
                // Non-nullable fields get a bold label only while editing, marking values that
                // must be filled.
                if (inEditing)
                {
                    IField fld = GetField(pFeature, campo);
                    if (fld != null)
                    {
                        if (!fld.IsNullable)
                        {
                            Font fnt = dgAttributi.Font;
                            row.Cells[0].Style.Font = new Font(fnt, FontStyle.Bold);
                        }
                    }
                }
                // The colour follows the final read-only state, so it reflects every rule applied
                // above.
                row.Cells[1].Style.BackColor = row.Cells[1].ReadOnly ? Color.LightGray : Color.White;
            }
        }

        private void GestisciEditingDaLayer(ref IFeature pFeature,ref IFeatureLayer layer)
        {
            // Controllo se SONO in editing

            bool inEditing = _editor.EditState == esriEditState.esriStateEditing;

            IFeatureClass pFC = pFeature.Class as IFeatureClass;
            IOrderedLayerFields pOrdLay = layer as IOrderedLayerFields;

            IFieldInfoSet fieldInfos = pOrdLay.FieldInfos;

            foreach (DataGridViewRow row in dgAttributi.Rows)
            {
                string campo = ((IField)row.Tag).Name.ToLower();
                // A qualified name such as "tab.campo" keeps only the part after the first dot, so
                // it can match the read-only list and the layer field info.
                if (campo.IndexOf(".") > 0)
                    campo = campo.Substring(campo.IndexOf(".") + 1);
                if (!campiReadOnly.Contains(campo))
                {
                    row.Cells[1].ReadOnly = !inEditing;

                    // The layer's own field settings can only narrow editing. A field marked
                    // read-only there stays read-only. A field absent there keeps the grid's
                    // setting.
                    IFieldInfo3 fieldInfo = GetFieldInfo3(ref fieldInfos, campo);
                    if (fieldInfo != null)
                    {
                        if (fieldInfo.Readonly)
                        {
                            row.Cells[1].ReadOnly = true;
                        }
                    }
                    fieldInfo = null;
                }
                else
                {
                    row.Cells[1].ReadOnly = true;
                }
                if (inEditing)
                {
                    IField fld = GetField(pFeature, campo);
                    if (fld != null)
                    {
                        if (!fld.IsNullable)
                        {
                            Font fnt = dgAttributi.Font;
                            row.Cells[0].Style.Font = new Font(fnt, FontStyle.Bold);
                        }
                    }
                }
                row.Cells[1].Style.BackColor = row.Cells[1].ReadOnly ? Color.LightGray : Color.White;
                
            }
            fieldInfos = null;
            pOrdLay = null;
            pFC = null;
        }

        /// <summary>
        /// Find may throw for a name it does not know, so the upper-case retry and the final null
        /// both sit in catch blocks. A null result means there is no layer-level rule for the
        /// field.
        /// </summary>
        private IFieldInfo3 GetFieldInfo3(ref IFieldInfoSet fieldInfos, string campo)
        {
            IFieldInfo3 info;
            try
            {
                info = fieldInfos.Find(campo) as IFieldInfo3;
            }
            catch
            {
                try
                {
                    info = fieldInfos.Find(campo.ToUpper()) as IFieldInfo3;
                }
                catch { info = null; }
            }

            return info;
        }

        /// <summary>
        /// FindField returns -1 when the field is missing. The lower-cased name from the grid is
        /// retried in upper case, and null is returned when neither form matches.
        /// </summary>
        private IField GetField(IFeature feature,string campo)
        {
            int indice = feature.Fields.FindField(campo);
            IField field = null;
            if (indice == -1)
            {
                indice = feature.Fields.FindField(campo.ToUpper());
                if (indice != -1)
                {
                    field = feature.Fields.get_Field(indice);
                }
            }
            else
            {
                field = feature.Fields.get_Field(indice);
            }
            return field;
        }

        /// <summary>
        /// Fills the grid from the class fields in class order. This is used when the node has no
        /// layer. Shape, catastral and ACI fields are never listed. Metadata fields are hidden only
        /// when the class has the metadata set, because they get their own tabs.
        /// </summary>
        private void CaricaAttributi(ref IFeature pFeature)
        {
             dgAttributi.Rows.Clear();
             string nomeClasse = UiUtils.GetNome((IFeatureClass)pFeature.Class);
            bool haCampiMetadati = UtilsDBTR.HaCampiMetadati(ref pFeature);
             for (int i = 0; i < pFeature.Fields.FieldCount; i++)
             {
                 IField pField = pFeature.Fields.get_Field(i);
                 IFeatureClass pFC = pFeature.Class as IFeatureClass;
                 if (pField.Name != pFC.ShapeFieldName && (!haCampiMetadati || !campiMetadati.Contains(pField.Name,StringComparer.InvariantCultureIgnoreCase)) && !campiRifCatastali.Contains(pField.Name, StringComparer.InvariantCultureIgnoreCase) && !campiACI.Contains(pField.Name, StringComparer.InvariantCultureIgnoreCase))
                 {
                     string valore = string.Format("{0}", pFeature.get_Value(i));

                     int indiceX = dgAttributi.Rows.Add();
                     try
                     {
                         // The row Tag keeps the IField for the write-back. Column 0's Tag keeps
                         // the CustomCell of combo rows, which validation and GetValue read.
                         dgAttributi.Rows[indiceX].Tag = pField;
                         dgAttributi.Rows[indiceX].Cells[0].Value = pField.AliasName;
                         DataGridViewCell cell = GetCustomControl(ref pField,nomeClasse);
                         if (cell is ComboBoxCell)
                         {
                             dgAttributi.Rows[indiceX].Cells[0].Tag = (cell as ComboBoxCell).CC;
                         }
                         // Replacing the row's value cell lets each row carry its own editor,
                         // combo or text box, within the same column.
                         dgAttributi.Rows[indiceX].Cells[1] = cell;
                         if (pField.Domain != null)
                         {
                             // An empty or null value stays empty and is not looked up in the
                             // domain.
                             if (valore == string.Empty)
                             {
                                 dgAttributi.Rows[indiceX].Cells[1].Value = string.Empty;
                             }
                             else
                             {
                                 dgAttributi.Rows[indiceX].Cells[1].Value = UiUtils.get_domain_text(pField.Domain, valore);
                             }
                             // ValueType drives how the grid parses typed input. Text that cannot
                             // be parsed raises DataError.
                             dgAttributi.Rows[indiceX].Cells[1].ValueType = typeof(string);
                         }
                         else
                         {
                             dgAttributi.Rows[indiceX].Cells[1].Value = valore;
                             dgAttributi.Rows[indiceX].Cells[1].ValueType = UiUtils.get_value_type_by_field(pField.Type);
                         }
                     }
                     catch (Exception ex)
                     {
                         UiUtils.log_error("Errore caricamento attributo nella DataGridView", ex);
                     }
                 }
                 pFC = null;
                 pField = null;
             }
        }

        /// <summary>
        /// Works like CaricaAttributi but follows the layer's field order and visibility, and shows
        /// custom domain names. This is used when the node carries a layer.
        /// </summary>
        private void CaricaAttributiDaLayer(ref IFeature pFeature,ref IFeatureLayer layer)
        {
            dgAttributi.Rows.Clear();
            string nomeClasse = UiUtils.GetNome((IFeatureClass)pFeature.Class);
            bool haCampiMetadati = UtilsDBTR.HaCampiMetadati(ref pFeature);
            IFeatureClass pFC = pFeature.Class as IFeatureClass;
            IOrderedLayerFields pOrdLay = layer as IOrderedLayerFields;

            IFieldInfoSet fieldInfos = pOrdLay.FieldInfos;

            for (int i = 0; i < fieldInfos.Count; i++)
            {
                string campoLayer = fieldInfos.get_FieldName(i);
                // Names containing a dot come from joined tables. Only those containing this
                // class's name are kept, cut to the part after the first dot, so "Strade.NOME" for
                // class "Strade" becomes "NOME". Fields of other joined tables are skipped.
                if (campoLayer.IndexOf(".") > 0)
                {
                    if (campoLayer.Contains(nomeClasse))
                    {
                        campoLayer = campoLayer.Substring(campoLayer.IndexOf(".") + 1);
                    }
                    else
                        continue;
                }
                int indice = pFC.FindField(campoLayer);
                if (indice < 0)
                {
                    // Non è necessario gestire altri casi. Il campo qui non esiste di certo
                    continue;
                }
                IField pField = pFC.Fields.get_Field(indice);
                IFieldInfo field = fieldInfos.get_FieldInfo(i);
                // Fields hidden in the layer are not listed, so they cannot be edited here.
                if (!field.Visible)
                    continue;

                if (pField.Name != pFC.ShapeFieldName && (!haCampiMetadati || !campiMetadati.Contains(pField.Name, StringComparer.InvariantCultureIgnoreCase)) && !campiRifCatastali.Contains(pField.Name, StringComparer.InvariantCultureIgnoreCase) && !campiACI.Contains(pField.Name, StringComparer.InvariantCultureIgnoreCase))
                {
                    string valore = string.Format("{0}", pFeature.get_Value(indice));

                    int indiceX = dgAttributi.Rows.Add();
                    try
                    {
                        dgAttributi.Rows[indiceX].Tag = pField;
                        dgAttributi.Rows[indiceX].Cells[0].Value = pField.AliasName;
                        DataGridViewCell cell = GetCustomControl(ref pField, nomeClasse);
                        CustomCell cc = null;
                        if (cell is ComboBoxCell)
                        {
                            cc = (cell as ComboBoxCell).CC;
                            dgAttributi.Rows[indiceX].Cells[0].Tag = cc;
                        }
                        dgAttributi.Rows[indiceX].Cells[1] = cell;
                        // A custom domain is checked before the geodatabase domain, in the same
                        // order GetCustomControl uses to build the cell.
                        if (cc != null && cc.DominioCustom)
                        {
                            if (valore == string.Empty)
                            {
                                dgAttributi.Rows[indiceX].Cells[1].Value = string.Empty;
                            }
                            else
                            {
                                dgAttributi.Rows[indiceX].Cells[1].Value = GetCustomDomainText(cc.Valori, valore);
                            }
                            dgAttributi.Rows[indiceX].Cells[1].ValueType = typeof(string);
                        }
                        else if (pField.Domain != null)
                        {
                            if (valore == string.Empty)
                            {
                                dgAttributi.Rows[indiceX].Cells[1].Value = string.Empty;
                            }
                            else
                            {
                                dgAttributi.Rows[indiceX].Cells[1].Value = UiUtils.get_domain_text(pField.Domain, valore);
                            }
                            dgAttributi.Rows[indiceX].Cells[1].ValueType = typeof(string);
                        }
                        else
                        {
                            dgAttributi.Rows[indiceX].Cells[1].Value = valore;
                            dgAttributi.Rows[indiceX].Cells[1].ValueType = UiUtils.get_value_type_by_field(pField.Type);
                        }
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore caricamento attributo nella DataGridView", ex);
                    }
                }
                field = null;
                pField = null;
            }
            fieldInfos = null;
            pOrdLay = null;
            pFC = null;
        }


        #region Gestione Domini
        /// <summary>
        /// Builds the value cell for one field. A custom domain configured for this class and field
        /// takes precedence over the geodatabase domain. Only coded-value geodatabase domains
        /// become combos, so range domains and plain fields get a text box. Any error falls back to
        /// a plain text box with no length limit.
        /// </summary>
        public static DataGridViewCell GetCustomControl(ref IField field,string classe)
        {
            try
            {
                // Lo inizializzo a Textbox
                DataGridViewCell cell = new DataGridViewTextBoxCell();
                // String fields cap typed input at the field length, so a field of length 50
                // accepts at most 50 characters.
                if (field.Type == esriFieldType.esriFieldTypeString)
                {
                    ((DataGridViewTextBoxCell)cell).MaxInputLength = field.Length;
                }
                // Controllo se il dominio è custom
                string nomeCampo = field.Name;
                // The match is exact on both the class name and the field name, case included.
                Domain domCustom = estensione.Domini.FirstOrDefault(d => d.Classe == classe && d.Campo == nomeCampo);

                if (domCustom != null)
                {
                    CustomCell domain = new CustomCell { Campo = field.Name, Alias = field.AliasName, Valori = new Dictionary<int, string>(),Tabella = string.Empty, DominioCustom = true};
                    foreach (int codice in domCustom.Valori.Keys)
                    {
                        domain.Valori.Add(codice, domCustom.Valori[codice]);
                    }
                    cell = new ComboBoxCell(domain);
                }
                else
                {
                    IDomain currDom = field.Domain;
                    if (currDom != null)
                    {
                        if (currDom.Type == esriDomainType.esriDTCodedValue)
                        {
                            ICodedValueDomain cdom = (ICodedValueDomain)currDom;
                            CustomCell domain = new CustomCell { Campo = field.Name, Alias = field.AliasName, Valori = new Dictionary<int, string>(), Tabella = string.Empty, DominioCustom = false };
                            for (int i = 0; i < cdom.CodeCount; i++)
                            {
                                string valore = cdom.get_Value(i).ToString();
                                string testo = cdom.get_Name(i).ToString();
                                string spazi = string.Empty;
                                // Codes of length 3, 5 and 7 get one space fewer than their length
                                // before the name. For example, "101" gets two spaces and "10203"
                                // gets four. Every other length, including 1, gets none.
                                switch (valore.Length)
                                {
                                    case 3:
                                        spazi = "  ";
                                        break;
                                    case 5:
                                        spazi = "    ";
                                        break;
                                    case 7:
                                        spazi = "      ";
                                        break;
                                    default:
                                        spazi = "";
                                        break;
                                }
                                // Codes must parse as int. A non-numeric code or a repeated code
                                // throws, and the catch then turns the whole field into a plain
                                // text box.
                                domain.Valori.Add(int.Parse(valore), spazi + testo);
                            }
                            cdom = null;
                            cell = new ComboBoxCell(domain);
                        }
                    }
                    currDom = null;
                }

                return cell;
        }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione custom control", ex);
            }
            return new DataGridViewTextBoxCell();
        }

        /// <summary>
        /// Converts a grid value into what the field stores. Empty text gives DBNull. With a custom
        /// or geodatabase domain, the shown text is mapped back to its code, and text with no
        /// matching entry gives DBNull. Otherwise the value is converted by field type. Any other
        /// type shows a warning and gives DBNull, and so does a failed conversion, such as "abc"
        /// into a double field.
        /// </summary>
        public static object GetValue(IField FieldDestinazione, object Value, CustomCell cella)
        {
            try
            {
                if (string.Format("{0}", Value) == string.Empty)
                {
                    return DBNull.Value;
                }
                if (cella != null && cella.DominioCustom)
                {
                    string domVal = GetCustomDomainValue(cella.Valori, Value.ToString());
                    // The code comes back in string form, so key 12 is returned as "12".
                    if (domVal != null)
                        return domVal;
                    return DBNull.Value;
                }
                else if (FieldDestinazione.Domain != null)
                {
                    string domVal = UiUtils.get_domain_value(FieldDestinazione.Domain, Value.ToString());
                    if (domVal != null)
                        return domVal;
                    return DBNull.Value;
                }

                switch (FieldDestinazione.Type)
                {
                    case esriFieldType.esriFieldTypeString:
                        return Convert.ToString(Value);
                    case esriFieldType.esriFieldTypeDouble:
                        return Convert.ToDouble(Value);
                    case esriFieldType.esriFieldTypeSingle:
                        return Convert.ToSingle(Value);
                    case esriFieldType.esriFieldTypeInteger:
                        return Convert.ToInt32(Value);
                    case esriFieldType.esriFieldTypeSmallInteger:
                        return Convert.ToInt16(Value);
                    case esriFieldType.esriFieldTypeDate:
                        return Convert.ToDateTime(Value);
                    default:
                        MessageBox.Show("Tipo campo non previsto:" + FieldDestinazione.Type.ToString(), Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di conversione campo", ex);
            }
            return DBNull.Value;
        }

        public static string GetCustomDomainText(Dictionary<int, string> elenco, string valore)
        {
            try
            {
                // When nothing matches, FirstOrDefault yields a default pair whose Value is null,
                // so the result is an empty string, not an exception.
                var dom = elenco.FirstOrDefault(v => v.Key.ToString() == valore);
                return string.Format("{0}", dom.Value);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore leggendo il valore di un dominio", ex);
            }
            return string.Empty;
        }

        private static string GetCustomDomainValue(Dictionary<int, string> elenco, string valore)
        {
            try
            {
                // Names are compared after removing line feeds only, and the first matching entry
                // wins. First throws when nothing matches, and the catch turns that into a null
                // result, which GetValue stores as DBNull.
                var dom = elenco.First(v => v.Value.Replace("\n", "") == valore.Replace("\n",""));
                int val = dom.Key;
                return val.ToString();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore leggendo il valore di un dominio", ex);
            }
            return null;
        }
        #endregion

        private void dgAttributi_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Changes made while the grid is being filled are skipped, so only user edits reach
            // the feature.
            if (!caricamentoAttributi)
            {
                if (_editor == null)
                    return;
                // Outside an edit session nothing is written. The new text stays only in the grid.
                if (_editor.EditState != esriEditState.esriStateEditing)
                {
                    return;
                }
                if (twSelezione.SelectedNode != null)
                {
                    if (twSelezione.SelectedNode.Parent != null)
                    {
                        if (twSelezione.SelectedNode.Parent.Tag is TagNodo)
                        {
                            DataGridViewRow row = dgAttributi.Rows[e.RowIndex];
                            TagNodo tagFClass = twSelezione.SelectedNode.Parent.Tag as TagNodo;

                            // Controllo la validità del campo
                            try
                            {
                                string campo = row.Cells[0].Value.ToString();
                                object val = row.Cells[1].Value;
                                // Column 0's Tag holds a CustomCell only for combo rows, so the
                                // pattern check applies just to those. Plain text rows skip
                                // validation.
                                CustomCell cell = row.Cells[0].Tag as CustomCell;
                                if (cell != null)
                                {
                                    if (cell.RegEx != null && cell.RegEx != string.Empty)
                                    {
                                        string val2 = string.Format("{0}", val);
                                        if (val2 != string.Empty)
                                        {
                                            // A value failing the pattern is rejected before any
                                            // edit operation opens, so nothing is stored. An empty
                                            // value is never tested against the pattern.
                                            if (!Regex.IsMatch(val2, cell.RegEx))
                                            {
                                                var msg = string.Format("Il valore del campo {0} non è valido", campo);
                                                MessageBox.Show(msg, Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);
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
                            // FINE VALIDAZIONE DEL CAMPO

                            _editor.StartOperation();
                            // Each write is one edit operation, so it can be undone as a single
                            // step. If the write fails, the operation opened here is aborted
                            // instead of stopped.
                            try
                            {
                                IFeatureClass pFC = tagFClass.FeatureClass;
                                TagFeature feature = twSelezione.SelectedNode.Tag as TagFeature;
                                // The feature is re-read by OID from the selected node. The grid
                                // row carries only the IField in its Tag.
                                IFeature pFeature = pFC.GetFeature(feature.OID);
                                IField pField = row.Tag as IField;
                                if (pField != null)
                                {
                                    int indice = pFeature.Fields.FindField(pField.Name);
                                    if (indice >= 0)
                                    {
                                        IField fldEdit = pFeature.Fields.get_Field(indice);
                                        // Fields the geodatabase marks as not editable are skipped
                                        // without notice, whatever the grid's read-only state
                                        // says.
                                        if (fldEdit.Editable)
                                        {
                                            // GetValue turns an empty cell into DBNull and domain
                                            // text back into its code, so a combo text stored
                                            // under key 12 is written as "12".
                                            pFeature.set_Value(indice, GetValue(fldEdit, row.Cells[1].Value, row.Cells[0].Tag as CustomCell));
                                            pFeature.Store();
                                        }
                                    }
                                }
                                pField = null;
                                pFeature = null;
                                pFC = null;
                            }
                            catch (Exception ex)
                            {
                                UiUtils.log_error("Errore imprevisto aggiornamento attributo", ex);
                                _editor.AbortOperation();
                                return;
                            }
                            _editor.StopOperation("Aggiornamento attributi");
                            row = null;
                        }
                    }
                }
            }
        }

        // Genera un errore se in inserimento il valore non è del tipo corretto
        private void dgAttributi_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            string campo = dgAttributi.Rows[e.RowIndex].Cells[0].Value.ToString();
            var msg = string.Format("Il valore del campo {0} non è valido", campo);
            MessageBox.Show(msg, Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Clearing the cell raises CellValueChanged; the loading flag keeps the null out of
            // the save path.
            bool caricamentoPrecedente = this.caricamentoAttributi;
            this.caricamentoAttributi = true;
            dgAttributi.Rows[e.RowIndex].Cells[1].Value = null;
            this.caricamentoAttributi = caricamentoPrecedente;
            e.Cancel = false;
        }

        private void twSelezione_AfterExpand(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (e.Node.Nodes.Count > 0)
                {
                    // Tree levels alternate. Odd levels hold feature nodes (TagFeature), whose
                    // children are relation folders. Even levels hold layer or relation-folder
                    // nodes (TagNodo), whose children are features. A lone "Loading..." child
                    // marks a branch that has not been filled yet. Level-0 layer nodes never carry
                    // one, because their features are added up front by CaricaSelezione.
                    if (e.Node.Level % 2 != 0 && e.Node.Nodes[0].Text == "Loading...")
                    {
                        // The thread only marshals back through Invoke, so the expansion itself
                        // runs on the UI thread, where the tree and the ArcObjects instances it
                        // touches live. It can run only once this handler has returned and the UI
                        // thread is free to process the call, so the placeholder is still in place
                        // when the event completes.
                        Thread win = new Thread(param => ThreadedEspandiEspandiRelazioni(param));
                        win.Start(e.Node.Nodes[0]);
                    }
                    if (e.Node.Level % 2 == 0 && e.Node.Nodes[0].Text == "Loading...")
                    {
                        Thread win = new Thread(param => ThreadedEspandiEspandiOggetti(param));
                        win.Start(e.Node.Nodes[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto di espansione nodo", ex);
            }
        }

        /// <summary>
        /// Signature used to marshal expansion calls back onto the UI thread.
        /// </summary>
        public delegate void Espandi(object parametro);

        private void ThreadedEspandiEspandiOggetti(object parametro)
        {
            try
            {
                TreeNode nodo = parametro as TreeNode;
                twSelezione.Invoke(new Espandi(EspandiOggetti), nodo);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto di espansione oggetti", ex);
            }
        }

        private void ThreadedEspandiEspandiRelazioni(object parametro)
        {
            try
            {
                TreeNode nodo = parametro as TreeNode;
                twSelezione.Invoke(new Espandi(EspandiRelazioni), nodo);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto di espansione relazioni", ex);
            }
        }

        /// <summary>
        /// Replaces the placeholder under a feature node with one folder per map layer of each
        /// related class. Relations where the feature's class is the origin come first, then those
        /// where it is the destination. A class shown by several layers gives several folders, each
        /// with its own placeholder.
        /// </summary>
        public void EspandiRelazioni(object parametro)
        {
            try
            {
                // Il parametro contiene il nodo che è stato espanso
                TreeNode nodo = parametro as TreeNode;

                if (nodo != null)
                {
                    TreeNode main = nodo.Parent;//Main node
                    // nodo è il nodo placeholder Loading...
                    TagNodo tagFeature = nodo.Parent.Parent.Tag as TagNodo;//Selected Feature
                    // The grandparent is the layer or relation folder that holds the feature, so
                    // its class is the feature's class.
                    IFeatureClass pFC = tagFeature.FeatureClass;//Selected feature class
                    if (pFC != null)
                    {
                        // Clearing removes the placeholder. A feature whose class has no
                        // configured relations is left with no children.
                        main.Nodes.Clear();
                        string tagClasse = UiUtils.GetNome(pFC);
                        var relPadre = estensione.Relazioni.Where(r => r.Origine == tagClasse);

                        foreach (var currRel in relPadre)
                        {
                            // Controllo se destinazione esiste in TOC
                            // Controllo sia sui layer in editing che su tutti perchè questi ultimi
                            // potrebbero avere una ricerca definita e quindi essere non visibili per i figli
                            List<IFeatureLayer> layList = UiUtils.get_all_feature_layer(ArcMap.Document.FocusMap, currRel.Destinazione);
                            foreach (IFeatureLayer pFl in layList)
                            {
                                if (pFl != null)
                                {
                                    IFeatureClass destFC = pFl.FeatureClass;
                                    
                                    if (pFl != null)
                                    {
                                        int indiceIcona = AddinImpl.GetIndiceImmagine(pFl);

                                        TreeNode folder = new TreeNode(GetNomeNodoRelazione(pFl));
                                        folder.ImageIndex = indiceIcona;
                                        folder.SelectedImageIndex = indiceIcona;
                                        folder.Tag = new TagNodo { FeatureLayer = pFl, FeatureClass = destFC, Relazione = currRel };
                                        TreeNode childNode = new TreeNode("Loading...");
                                        folder.Nodes.Add(childNode);

                                        main.Nodes.Add(folder);
                                    }
                                    destFC = null;
                                }
                            }
                        }

                        var relFiglio = estensione.Relazioni.Where(r => r.Destinazione == tagClasse);
                        foreach (var currRel in relFiglio)
                        {
                            // Controllo se destinazione esiste in TOC
                            List<IFeatureLayer> layList = UiUtils.get_all_feature_layer(ArcMap.Document.FocusMap, currRel.Origine);
                            foreach (IFeatureLayer pFl in layList)
                            {
                                if (pFl != null)
                                {
                                    IFeatureClass destFC = pFl.FeatureClass;
                                    if (pFl != null)
                                    {
                                        int indiceIcona = AddinImpl.GetIndiceImmagine(pFl);
                                        TreeNode folder = new TreeNode(pFl.Name);
                                        folder.ImageIndex = indiceIcona;
                                        folder.SelectedImageIndex = indiceIcona;
                                        folder.Tag = new TagNodo { FeatureLayer = pFl, FeatureClass = destFC, Relazione = currRel };
                                        TreeNode childNode = new TreeNode("Loading...");
                                        folder.Nodes.Add(childNode);

                                        main.Nodes.Add(folder);
                                    }
                                    destFC = null;
                                }
                            }
                        }
                    }
                    pFC = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto di espansione relazioni", ex);
            }
        }

        /// <summary>
        /// Returns the layer name, used as the folder label.
        /// </summary>
        private string GetNomeNodoRelazione(IFeatureLayer layer)
        {
            string name = layer.Name;
            IFeatureClass pFC = layer.FeatureClass;
            string tagClasse = UiUtils.GetNome(pFC);
            if (tagClasse.EndsWith(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
            {
                IMapLayerInfo info = layer as IMapLayerInfo;
            }
            pFC = null;
            return name;
        }

        /// <summary>
        /// Fills a relation folder. nodo is the placeholder, padre is the folder, nonno is the
        /// feature the folder hangs under, and bisnonno is the node naming that feature's class.
        /// Cardinality "3" goes through the relation table. Otherwise the direction comes from
        /// which side of the relation each class is on.
        /// </summary>
        public void EspandiOggetti(object parametro)
        {
            try
            {
                // Il parametro contiene il nodo che è stato espanso
                TreeNode nodo = parametro as TreeNode;
                TreeNode padre = nodo.Parent; // sarà o del tipo layer di destinazione della relazione
                TreeNode nonno = padre.Parent;//container
                TreeNode bisnonno = nonno.Parent;///feature

                if (nodo != null)
                {
                    // Clearing drops the placeholder before the related features are added.
                    padre.Nodes.Clear();
                    TagNodo tagNodoPadre = padre.Tag as TagNodo;
                    TagNodo tagNonno = bisnonno.Tag as TagNodo;
                    Relazione relazioneDelNodo = tagNodoPadre.Relazione;
                    string classeNodo = UiUtils.GetNome(tagNodoPadre.FeatureClass);
                    string classeNonno = UiUtils.GetNome(tagNonno.FeatureClass);
                    IFeatureLayer nodoLayer = tagNodoPadre.FeatureLayer;
                    IFeatureLayer nonnoLayer = tagNonno.FeatureLayer;
                    // When the classes match the relation in neither direction, nothing is added
                    // and the folder is labelled with a count of 0.
                    if (relazioneDelNodo.Cardinalita != "3")
                    {
                        if (classeNonno == relazioneDelNodo.Origine && classeNodo == relazioneDelNodo.Destinazione)
                        {
                            EspandiOggetti1N(relazioneDelNodo, nonno, padre, nonnoLayer, nodoLayer);
                        }
                        if (classeNonno == relazioneDelNodo.Destinazione && classeNodo == relazioneDelNodo.Origine)
                        {
                            EspandiOggettiN1(relazioneDelNodo, nonno, padre, nodoLayer, nonnoLayer);
                        }
                    }
                    else
                    {
                        EspandiOggettiNN(tagNonno,nonno, relazioneDelNodo,ref nodoLayer,padre,ref nonnoLayer);
                    }

                    // Aggiorno la label per quest'ultima perchè ogni volta che scade chiamo la query. Non è
                    // male anche perchè questa informazione non è in nessun posto altrimenti
                    int numChild = padre.Nodes.Count;
                    padre.Text = string.Format("{0} ({1})", nodoLayer.Name, numChild);
                    nodoLayer = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto di espansione oggetti", ex);
            }
        }

        #region Gestione N:N
        /// <summary>
        /// Performs the N:N expansion through the relation table. Rows whose key column on this
        /// side equals the expanded feature's key give the link values, and each link is then
        /// resolved to a feature of the folder's class. The PK/FK pair on each side is chosen by
        /// which end of the relation the expanded feature's class is.
        /// </summary>
        private void EspandiOggettiNN(TagNodo tagOrig, TreeNode elemento,Relazione rel, ref IFeatureLayer layDestinazione, TreeNode destinazione,ref IFeatureLayer layOrigine)
        {
            IFeatureClass fcOrigine = tagOrig.FeatureClass;
            string classe = UiUtils.GetNome(fcOrigine);
            TagFeature feature = elemento.Tag as TagFeature;
            IFeature featureOrigine = fcOrigine.GetFeature(feature.OID);

            IFeatureClass fcBase = layOrigine.FeatureClass;
            IFeatureClass fcRelazione = layDestinazione.FeatureClass;
            IDisplayString ids = layDestinazione as IDisplayString;

            // Se l'origine è la classe
            // pk = este_telecom
            // fk = cod_este
            string campoPKBase = classe == rel.Origine ? rel.PKOrigine : rel.PKDestinazione;
            string campoFKBase = classe == rel.Origine ? rel.FKOrigine : rel.FKDestinazione;
            string campoPKRel = classe == rel.Origine ? rel.PKDestinazione : rel.PKOrigine;
            string campoFKRel = classe == rel.Origine ? rel.FKDestinazione : rel.FKOrigine;


            // Compongo la where clause per cercare i legami
            string valoreChiave = string.Format("{0}", featureOrigine.get_Value(featureOrigine.Fields.FindField(campoPKBase)));

            if (fcBase != null && fcRelazione != null)
            {
                ITable tabRelazione = UiUtils.get_standalone_table(((IDataset)fcRelazione).Workspace, rel.Tabella);
                if (tabRelazione != null)
                {
                    int iFieldLinkDestinazione = tabRelazione.FindField(campoFKRel);
                    if (iFieldLinkDestinazione >= 0)
                    {
                        foreach (string linkDestinazione in ListaIdCollegamento(campoFKBase, valoreChiave, tabRelazione, iFieldLinkDestinazione))
                        {
                            EspandiOggettoNN(campoPKRel, linkDestinazione, ref fcRelazione, ref ids, destinazione);
                        }
                    }
                    tabRelazione = null;
                }
            }
            ids = null;
            fcBase = null;
            fcRelazione = null;

            featureOrigine = null;
            fcOrigine = null;
        }

        /// <summary>
        /// Adds at most one node per link value. Only the first feature found with that key is
        /// shown.
        /// </summary>
        private void EspandiOggettoNN(string campoDestinazione, string idCollegamento, ref IFeatureClass fcDestinazione, ref IDisplayString displayString, TreeNode destinazione)
        {
            IQueryFilter qfEventi = new QueryFilterClass();
            // Keys are always compared as quoted text, with embedded quotes doubled, so O'Neil
            // becomes 'O''Neil'.
            qfEventi.WhereClause = string.Format("{0} = '{1}'", campoDestinazione, idCollegamento.Replace("'", "''"));
            IFeatureCursor cursore = fcDestinazione.Search(qfEventi, false);
            IFeature foundFeature = cursore.NextFeature();
            if (foundFeature != null)
            {
                // The label comes from the layer's display expression. An empty result falls back
                // to the OID, for example "1534".
                string text = displayString.FindDisplayString((IObject)foundFeature).Trim();
                text = text == string.Empty ? foundFeature.OID.ToString() : text;
                TreeNode child = new TreeNode(text);
                child.Tag = new TagFeature { OID = foundFeature.OID, Descrizione = text };
                child.ImageIndex = 4;
                child.SelectedImageIndex = 4;
                if (!EsisteGiaIlNodo(destinazione, foundFeature.OID, foundFeature.Class.ObjectClassID))
                {
                    TreeNode childNode = new TreeNode("Loading...");
                    child.Nodes.Add(childNode);
                }
                destinazione.Nodes.Add(child); 
            }
            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursore);
            cursore = null;
            qfEventi = null;
        }

        /// <summary>
        /// This is a lazy iterator. The query runs only when enumeration starts, and the cursor
        /// stays open while the caller resolves each link and adds nodes. It is released only after
        /// the last row has been read.
        /// </summary>
        private IEnumerable<string> ListaIdCollegamento(string linkOrigine, string idIniziale, ITable tabRelazione, int iFieldLinkDestinazione)
        {
            IQueryFilter qfRelazione = new QueryFilterClass();
            qfRelazione.WhereClause = string.Format("{0} = '{1}'", linkOrigine, idIniziale.Replace("'", "''"));
            ICursor cursore = tabRelazione.Search(qfRelazione, false);
            IRow row = cursore.NextRow();
            while (row != null)
            {
                // Estraggo l'informazione di destinazione delle features
                string linkDestinazione = string.Format("{0}", row.get_Value(iFieldLinkDestinazione));
                // Each link value is handed to the caller before the next row is fetched.
                yield return linkDestinazione;
                
                row = cursore.NextRow();
            }
            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursore);
            cursore = null;
            qfRelazione = null;
        }

        #endregion

        /// <summary>
        /// Here the expanded feature is on the destination side. Its FKOrigine value is looked up
        /// as PKOrigine in the origin class, and only the first match is added. An empty foreign
        /// key adds nothing.
        /// </summary>
        private void EspandiOggettiN1(Relazione rel,TreeNode elemento,TreeNode destinazione, IFeatureLayer layOrigine,IFeatureLayer layDestinazione)
        {
            try
            {
                // Lo vanno cercare su origine, ho destinazione c'è solo la key della relazione

                IFeatureClass fcDest = layDestinazione.FeatureClass;
                if (fcDest == null)
                {
                    return;
                }
                // da dove inizio la ricerca??
                TagFeature feature = elemento.Tag as TagFeature;
                IFeature pFeature = fcDest.GetFeature(feature.OID);//già selezionato dal genitore (O1)

                //Ricerco il campo di legame nella feature selezionata
                int iFieldLink = fcDest.Fields.FindField(rel.FKOrigine);
                if (iFieldLink >= 0)
                {
                    string valoreChiave = string.Format("{0}", pFeature.get_Value(iFieldLink));
                    if (valoreChiave != string.Empty)
                    {
                        // Ricerco nella classe di origine la feature in relazione
                        IFeatureClass fcRelazione = layOrigine.FeatureClass;
                        IDisplayString ids = layOrigine as IDisplayString;
                        string queryClause = string.Format("{0} = '{1}'", rel.PKOrigine, valoreChiave.Replace("'", "''"));

                        IQueryFilter qfEventi = new QueryFilterClass();
                        qfEventi.WhereClause = queryClause;
                        IFeatureCursor cursore = fcRelazione.Search(qfEventi, false);
                        IFeature foundFeature = cursore.NextFeature();
                        if (foundFeature != null)
                        {
                            string text = ids.FindDisplayString((IObject)foundFeature).Trim();
                            text = text == string.Empty ? foundFeature.OID.ToString() : text;
                            TreeNode child = new TreeNode(text);
                            child.Tag = new TagFeature { OID = foundFeature.OID, Descrizione = text };
                            child.ImageIndex = 4;
                            child.SelectedImageIndex = 4;
                            if (!EsisteGiaIlNodo(destinazione, foundFeature.OID, foundFeature.Class.ObjectClassID))
                            {
                                TreeNode childNode = new TreeNode("Loading...");
                                child.Nodes.Add(childNode);
                            }
                            destinazione.Nodes.Add(child);
                        }
                        foundFeature = null;
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursore);
                        cursore = null;
                        qfEventi = null;
                        ids = null;
                        fcRelazione = null;
                    }
                }
                pFeature = null;
                fcDest = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore espansione relazione N1", ex);
            }
        }

        /// <summary>
        /// Here the expanded feature is on the origin side. Every destination feature whose
        /// FKOrigine equals its PKOrigine value is added. A null key is searched for as an empty
        /// string.
        /// </summary>
        private void EspandiOggetti1N(Relazione rel,TreeNode elemento, TreeNode destinazione, IFeatureLayer layOrigine, IFeatureLayer layDestinazione)
        {
            try
            {
                // Lo vanno cercare su destinazione, c'è la key della relazione
                IFeatureClass fcOrig = layOrigine.FeatureClass;
                IFeatureClass fcRel = layDestinazione.FeatureClass;
                if (fcRel == null || fcOrig == null)
                {
                    return;
                }
                IDisplayString ids = (IDisplayString)layDestinazione as IDisplayString;
                // da dove inizio la ricerca??
                TagFeature feature = elemento.Tag as TagFeature;
                IFeature pFeature = fcOrig.GetFeature(feature.OID);//già selezionato dal genitore (O1)

                //Ricerco la key di origine nella feature selezionata
                int iFieldLink = fcOrig.Fields.FindField(rel.PKOrigine);
                if (iFieldLink >= 0)
                {
                    string valoreChiave = string.Format("{0}", pFeature.get_Value(iFieldLink));

                    // Ricerco nella classe di destinazione le features in relazione

                    string queryClause = string.Format("{0} = '{1}'", rel.FKOrigine, valoreChiave.Replace("'", "''"));
                    
                    IQueryFilter qfEventi = new QueryFilterClass();
                    qfEventi.WhereClause = queryClause;
                    IFeatureCursor cursore = fcRel.Search(qfEventi, false);
                    IFeature foundFeature = cursore.NextFeature();
                    while (foundFeature != null)
                    {
                        string text = ids.FindDisplayString((IObject)foundFeature).Trim();
                        text = text == string.Empty ? foundFeature.OID.ToString() : text;
                        TreeNode child = new TreeNode(text);
                        child.Tag = new TagFeature { OID = foundFeature.OID, Descrizione = text };
                        child.ImageIndex = 4;
                        child.SelectedImageIndex = 4;
                        if (!EsisteGiaIlNodo(destinazione, foundFeature.OID, foundFeature.Class.ObjectClassID))
                        {
                            TreeNode childNode = new TreeNode("Loading...");
                            child.Nodes.Add(childNode);
                        }
                        destinazione.Nodes.Add(child);
                        foundFeature = cursore.NextFeature();
                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursore);
                    cursore = null;
                    qfEventi = null;
                    ids = null;
                }
                fcRel = null;
                fcOrig = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore espansione relazione 1N", ex);
            }
        }

        /// <summary>
        /// Returns true when the same feature, with the same OID and the same object class ID,
        /// already sits in the branch under this node's top-level ancestor. Callers then add the
        /// node without a "Loading..." child, so it can never be expanded again and cyclic
        /// relations stop after one repeat. Other top-level branches are not searched, so the same
        /// feature may still expand under a different layer.
        /// </summary>
        private bool EsisteGiaIlNodo(TreeNode nodoAttuale, int oidDaCercare, int objectClassID)
        {
            try
            {
                TreeNode root = nodoAttuale;

                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                var result = root.Nodes.Find("", true)
                    .Where(n => n.Tag is TagFeature && ((TagFeature)n.Tag).OID == oidDaCercare);
                foreach (TreeNode nodo in result)
                {
                    // A feature node's parent always carries a TagNodo, either a layer node or a
                    // relation folder.
                    TagNodo currTag = nodo.Parent.Tag as TagNodo;
                    if (currTag.FeatureClass != null)
                    {
                        if (currTag.FeatureClass.ObjectClassID == objectClassID)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto controllando la ricorsivita' dei nodi", ex);
                // Alla fine è un errore che tende a generare cicli ripetuti: diciamo che lo trova
                return true;
            }
        }

        #region CONTEXT MENU

        private void eliminaRelazioneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    if (MessageBox.Show("Cancellare la relazione selezionata ?", "Conferma cancellazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        TreeNode featureNode = twSelezione.SelectedNode;
                        TreeNode padre = featureNode.Parent;
                        TagNodo tagRelazioni = padre.Tag as TagNodo;
                        Relazione rel = tagRelazioni.Relazione;
                        // NB IL TAGPADRE È QUELLO CHE DEFINISCE IL TIPO DI RELZIONE (A QUALE SERIE SI RIFESCE),
                        // IL TAG FEATURE DEFINISCE LA FEATURE SELEZIONATA
                        if (rel.Cardinalita != "3")
                        {
                            EliminaSingolaRelazioneSemplice(tagRelazioni,featureNode);
                        }
                        else
                        {
                            EliminaSingolaRelazioneComplessa(tagRelazioni, featureNode);                            
                        }

                        UiUtils.refresh_selection(ArcMap.Document.FocusMap);
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore eliminazione relazione", ex);
            }
        }

        /// <summary>
        /// Deletes only the relation-table rows linking exactly these two features: FKOrigine equal
        /// to the origin key and FKDestinazione equal to the destination key.
        /// </summary>
        private void EliminaSingolaRelazioneComplessa(TagNodo tag, TreeNode nodoFeature)
        {
            IMap mappa = ArcMap.Document.FocusMap;
            TreeNode padreAttuale = nodoFeature.Parent;//Il nome canonico della classe, quello in origine
            TreeNode padrePadre = padreAttuale.Parent;//il nome della feature in editing

            if (padrePadre.Parent != null)
            {
                TreeNode nonno = padrePadre.Parent;//Il nome canonico della classe, quello in origine
                TagNodo nonnoTag = nonno.Tag as TagNodo;
                string tagAttualeClasse = UiUtils.GetNome(tag.FeatureClass);
                string nonnoNome = UiUtils.GetNome(nonnoTag.FeatureClass);
                ITable tabRelazione = UiUtils.get_standalone_table(ref mappa, tag.Relazione.Tabella);
                if (tabRelazione != null)
                {
                    TagFeature primoFeature = padrePadre.Tag as TagFeature;
                    TagFeature secondoFeature = nodoFeature.Tag as TagFeature;
                    int oidPrimoFeature = primoFeature.OID;
                    IFeature primoFeatureClasse = nonnoTag.FeatureClass.GetFeature(oidPrimoFeature);
                    int oidSecondoFeature = secondoFeature.OID;
                    IFeature secondoFeatureClasse = tag.FeatureClass.GetFeature(oidSecondoFeature);
                    string campo1 = tag.Relazione.FKOrigine;
                    string campo2 = tag.Relazione.FKDestinazione;


                    // The feature of the destination class is treated as destination, and the
                    // other one as origin.
                    IFeature oriFeature = tagAttualeClasse == tag.Relazione.Destinazione ? primoFeatureClasse : secondoFeatureClasse;
                    IFeature destFeature = tagAttualeClasse == tag.Relazione.Destinazione ? secondoFeatureClasse : primoFeatureClasse;

                    int oriIndice = oriFeature.Fields.FindField(tag.Relazione.PKOrigine);
                    string valoreOrig = string.Format("{0}", oriFeature.get_Value(oriIndice));
                    int destIndice = destFeature.Fields.FindField(tag.Relazione.PKDestinazione);
                    string valoreDest = string.Format("{0}", destFeature.get_Value(destIndice));
                    string whereRel = string.Format("{0} = '{1}' AND {2} = '{3}'", campo1, valoreOrig.Replace("'", "''"), campo2, valoreDest.Replace("'", "''"));
                    IQueryFilter qf = new QueryFilterClass();
                    qf.WhereClause = whereRel;
                    _editor.StartOperation();
                    try
                    {
                        tabRelazione.DeleteSearchedRows(qf);
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore cancellazione relazione", ex);
                        MessageBox.Show("Errore cancellando la relazione: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    _editor.StopOperation("cancellazione relazione");

                    destFeature = null;
                    oriFeature = null;
                }
                else
                    MessageBox.Show("Tabella di relazione non trovata in mappa", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

                tabRelazione = null;
            }
            mappa = null;

        }

        /// <summary>
        /// Breaks one simple link by setting FKOrigine to null on whichever of the two features
        /// holds it. That is the selected feature when the folder's class is the destination,
        /// otherwise the feature above the folder.
        /// </summary>
        private void EliminaSingolaRelazioneSemplice(TagNodo tag, TreeNode nodoFeature)
        {
            TreeNode padreAttuale = nodoFeature.Parent.Parent;//Il nome canonico della classe, quello in origine
            TreeNode padrePadre = padreAttuale.Parent;//il nome della feature in editing
            string tagAttualeClasse = UiUtils.GetNome(tag.FeatureClass);
            string padreAttualeNome = string.Empty;
            if (padrePadre != null)
            {
                TagNodo padreTag = padrePadre.Tag as TagNodo;
                padreAttualeNome = UiUtils.GetNome(padreTag.FeatureClass);//canonica
                IFeatureClass pFC = null;
                int oid = -1;
                IFeature pFeature = null;//feature afferente al layer in editing
                if (tagAttualeClasse == tag.Relazione.Destinazione)
                {
                    pFC = tag.FeatureClass;
                    TagFeature feature = nodoFeature.Tag as TagFeature;
                    oid = feature.OID;
                }
                else if (tagAttualeClasse == tag.Relazione.Origine)
                {
                    pFC = padreTag.FeatureClass;
                    TagFeature featureSecondo = padreAttuale.Tag as TagFeature;
                    oid = featureSecondo.OID;
                }
                pFeature = pFC.GetFeature(oid);
                int iFieldLink = pFeature.Fields.FindField(tag.Relazione.FKOrigine);
                if (iFieldLink >= 0)
                {
                    _editor.StartOperation();
                    try
                    {
                        pFeature.set_Value(iFieldLink, DBNull.Value);
                        pFeature.Store();
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore cancellazione relazione", ex);
                        MessageBox.Show("Errore cancellando la relazionie " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    _editor.StopOperation("cancellazione relazione");
                }
                pFeature = null;
                pFC = null;
            }
        }

        private void eliminaQuesteRelazioniToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    if (MessageBox.Show("Cancellare la relazione selezionata ?", "Conferma cancellazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        TagNodo tagRelazioni = twSelezione.SelectedNode.Tag as TagNodo;
                        Relazione rel = tagRelazioni.Relazione;
                        if (rel.Cardinalita != "3")
                        {
                            EliminaRelazioniSemplici(tagRelazioni, twSelezione.SelectedNode);
                        }
                        else
                        {
                            EliminaRelazioniComplesse(tagRelazioni, twSelezione.SelectedNode);                            
                        }
                        UiUtils.refresh_selection(ArcMap.Document.FocusMap);
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore eliminazione relazioni", ex);
            }
        }

        /// <summary>
        /// Deletes every relation-table row keyed on the feature above the folder, whatever
        /// features are listed under the folder.
        /// </summary>
        private void EliminaRelazioniComplesse(TagNodo tag, TreeNode nodo)
        {
            IMap mappa = ArcMap.Document.FocusMap;
            TreeNode padreAttuale = nodo.Parent;
            if (padreAttuale.Parent != null)
            {
                TreeNode parentParent = padreAttuale.Parent;
                TagNodo padreTag = parentParent.Tag as TagNodo;
                string tagAttualeClasse = UiUtils.GetNome(tag.FeatureClass);
                string padreAttualeNome = UiUtils.GetNome(padreTag.FeatureClass);
                ITable tabRelazione = UiUtils.get_standalone_table(ref mappa, tag.Relazione.Tabella);
                if (tabRelazione != null)
                {
                    TagFeature colPadreTag = padreAttuale.Tag as TagFeature;
                    int colPadreOid = colPadreTag.OID;
                    IFeature colPadreFeature = padreTag.FeatureClass.GetFeature(colPadreOid);
                    string campo = string.Empty;
                    string valore = string.Empty;
                    int indice = -1;
                    if (tagAttualeClasse == tag.Relazione.Destinazione)
                    {
                        campo = tag.Relazione.FKOrigine;
                        indice = colPadreFeature.Fields.FindField(tag.Relazione.PKOrigine);
                        valore = string.Format("{0}", colPadreFeature.get_Value(indice));
                    }
                    else if (tagAttualeClasse == tag.Relazione.Origine)
                    {
                        campo = tag.Relazione.FKDestinazione;
                        indice = colPadreFeature.Fields.FindField(tag.Relazione.PKDestinazione);
                        valore = string.Format("{0}", colPadreFeature.get_Value(indice));
                    }
                    string whereRel = string.Format("{0} = '{1}'", campo, valore.Replace("'", "''"));
                    IQueryFilter qf = new QueryFilterClass();
                    qf.WhereClause = whereRel;
                    _editor.StartOperation();
                    try
                    {
                        tabRelazione.DeleteSearchedRows(qf);
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore cancellazione relazione", ex);
                        MessageBox.Show("Errore cancellando le relazioni: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    _editor.StopOperation("cancellazione relazione");
                }
                else
                    MessageBox.Show("Tabella di relazione non trovata in mappa", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            mappa = null;
        }

        /// <summary>
        /// When the feature above is the origin, FKOrigine is cleared on every destination feature
        /// of the class carrying its key, not only on those listed under the folder. When it is the
        /// destination, its own foreign key is cleared.
        /// </summary>
        private void EliminaRelazioniSemplici(TagNodo tag, TreeNode nodo)
        {
            TreeNode padreAttuale = nodo.Parent;
            if (padreAttuale.Parent != null)
            {
                TreeNode parentParent = padreAttuale.Parent;
                TagNodo padreTag = parentParent.Tag as TagNodo;
                string padreAttualeNome = UiUtils.GetNome(padreTag.FeatureClass);
                TagFeature colPadreTag = padreAttuale.Tag as TagFeature;
                int colPadreOid = colPadreTag.OID;
                IFeature colPadreFeature = padreTag.FeatureClass.GetFeature(colPadreOid);
                IFeatureClass pFCOrig = null;
                IFeatureClass pFCDest = null;
                if (tag.Relazione.Origine == padreAttualeNome)
                {
                    pFCOrig = padreTag.FeatureClass;
                    pFCDest = tag.FeatureClass;

                    int indiceOrig = pFCOrig.Fields.FindField(tag.Relazione.PKOrigine);
                    int indiceDest = pFCDest.Fields.FindField(tag.Relazione.FKOrigine);
                    // Missing key fields end the method before any edit operation is opened.
                    if (indiceOrig < 0 || indiceDest < 0)
                        return;

                    string valoreOrig = string.Format("{0}", colPadreFeature.get_Value(indiceOrig));
                    _editor.StartOperation();
                    try
                    {
                        IQueryFilter qf = new QueryFilterClass();
                        qf.WhereClause = string.Format("{0} = '{1}'", tag.Relazione.FKOrigine, valoreOrig.Replace("'", "''"));
                        IFeatureCursor cursore = pFCDest.Search(qf, false);
                        IFeature rFeature = cursore.NextFeature();
                        while (rFeature != null)
                        {
                            rFeature.set_Value(indiceDest, DBNull.Value);
                            rFeature.Store();
                            rFeature = cursore.NextFeature();
                        }
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursore);
                        cursore = null;
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore cancellazione relazione", ex);
                        MessageBox.Show("Errore cancellando le relazioni: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    _editor.StopOperation("eliminazione relazione");
                }
                else if (tag.Relazione.Destinazione == padreAttualeNome)
                {
                    int indiceLink = colPadreFeature.Fields.FindField(tag.Relazione.FKOrigine);
                    if (indiceLink >= 0)
                    {
                        _editor.StartOperation();
                        try
                        {
                            colPadreFeature.set_Value(indiceLink, DBNull.Value);
                            colPadreFeature.Store();
                        }
                        catch (Exception ex)
                        {
                            UiUtils.log_error("Errore cancellazione relazione", ex);
                            MessageBox.Show("Errore cancellando la relazione: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        _editor.StopOperation("eliminazione relazione");
                    }
                }
            }
        }

        #endregion

        //Menu Feature class e Feature
        private void twSelezione_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    System.Drawing.Point point = new System.Drawing.Point(e.X, e.Y);
                    TreeNode node = twSelezione.GetNodeAt(point);
                    if (node != null)
                    {
                        // The clicked node is selected first, so every menu handler can work from
                        // SelectedNode.
                        twSelezione.SelectedNode = node;
                        // Level 0 is a layer node and level 1 a selected feature. Deeper even
                        // levels are relation folders, and deeper odd levels are related features.
                        // The deselect entries act on layer selections, so they are disabled below
                        // level 1.
                        if (node.Level > 1)
                        {
                            deselezionaToolStripMenuItem.Enabled = false;
                            deselezionaSoloQuestiToolStripMenuItem.Enabled = false;

                            // An even level here is a relation folder and gets the class menu. An
                            // odd level is a related feature and gets the feature menu.
                            if (node.Level % 2 == 0)
                            {
                                // Editing entries are enabled only when the node's class lives in
                                // the workspace being edited and an edit session is active.
                                bool abilitoEditing = InEditingSuWorkspaceCorretto(node.Tag as TagNodo);
                                eliminaQuesteRelazioniToolStripMenuItem.Enabled = abilitoEditing;
                                eliminaQuestiToolStripMenuItem.Enabled = abilitoEditing;
                                impostaLayerSelectableToolStripMenuItem.CheckState = ((node.Tag as TagNodo).FeatureLayer.Selectable) ? CheckState.Checked : CheckState.Unchecked;
                                impostaLayerVisibileToolStripMenuItem.CheckState = ((node.Tag as TagNodo).FeatureLayer.Visible) ? CheckState.Checked : CheckState.Unchecked;
                                menuFeatureClass.Show(twSelezione, point);
                            }
                            else
                            {
                                bool abilitoEditing = InEditingSuWorkspaceCorretto(node.Parent.Tag as TagNodo);
                                eliminaRelazioneToolStripMenuItem.Enabled = abilitoEditing;
                                eliminaFeatureToolStripMenuItem.Enabled = abilitoEditing;
                                selezionaFeatureOriginaleToolStripMenuItem.Visible = DoSelectFeatureOriginale((node.Parent.Tag as TagNodo).FeatureClass);
                                menuFeature.Show(twSelezione, point);
                            }
                        }
                        else if (node.Level == 1)
                        {

                            deselezionaToolStripMenuItem.Enabled = true;
                            // A feature directly under a layer node was not reached through a
                            // relation, so there is no relation to delete.
                            eliminaRelazioneToolStripMenuItem.Enabled = false;
                            bool abilitoEditing = InEditingSuWorkspaceCorretto(node.Parent.Tag as TagNodo);
                            eliminaFeatureToolStripMenuItem.Enabled = abilitoEditing;
                            selezionaFeatureOriginaleToolStripMenuItem.Visible = DoSelectFeatureOriginale((node.Parent.Tag as TagNodo).FeatureClass);
                            menuFeature.Show(twSelezione, point);
                        }
                        else if (node.Level == 0)
                        {
                            deselezionaSoloQuestiToolStripMenuItem.Enabled = true;
                            eliminaQuesteRelazioniToolStripMenuItem.Enabled = false;
                            bool abilitoEditing = InEditingSuWorkspaceCorretto(node.Tag as TagNodo);
                            eliminaQuestiToolStripMenuItem.Enabled = abilitoEditing;
                            impostaLayerSelectableToolStripMenuItem.CheckState = ((node.Tag as TagNodo).FeatureLayer.Selectable) ? CheckState.Checked : CheckState.Unchecked;
                            impostaLayerVisibileToolStripMenuItem.CheckState = ((node.Tag as TagNodo).FeatureLayer.Visible) ? CheckState.Checked : CheckState.Unchecked;
                            menuFeatureClass.Show(twSelezione, point);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore in seleziona tasto destro", ex);
            }
        }

        #region MENU

        #region ELEMENTO SINGOLO
        /// <summary>
        /// Compares the dataset's workspace with the editor's edit workspace by reference. A class
        /// from any other workspace is never editable from this panel.
        /// </summary>
        private bool InEditingSuWorkspaceCorretto(TagNodo tagNodo)
        {
            IFeatureClass pFC = tagNodo.FeatureClass;
            bool enableEditing = false;
            if (((IDataset)pFC).Workspace != ArcMap.Editor.EditWorkspace)
                enableEditing = false;
            else
                enableEditing = _editor.EditState == esriEditState.esriStateEditing;
            return enableEditing;
        }

        private void deselezionaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TreeNode classeFC = feature.Parent;
                    TagFeature tagFeature = feature.Tag as TagFeature;
                    TagNodo tagClasseFC = classeFC.Tag as TagNodo;
                    string tagClasse = UiUtils.GetNome(tagClasseFC.FeatureClass);
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    if (pLay != null)
                    {
                        SalvaNodiAperti();
                        int oid = tagFeature.OID;
                        IFeatureSelection pFSel = pLay as IFeatureSelection;
                        // RemoveList takes a count and the first element, so the single OID is
                        // passed by reference.
                        pFSel.SelectionSet.RemoveList(1, ref oid);
                        pFSel = null;
                        UiUtils.refresh_view(ArcMap.Document);
                        RicaricaNodiAperti();
                    }
                    pLay = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore deselezione feature", ex);
            }
        }

        /// <summary>
        /// Remembers only the expanded top-level layer nodes. Expansions deeper down are not
        /// restored.
        /// </summary>
        private void SalvaNodiAperti()
        {
            listaNodiAperti = new List<TagNodo>();
            foreach (TreeNode nodo in twSelezione.Nodes)
            {
                if (nodo.IsExpanded)
                    if (nodo.Tag != null && nodo.Tag is TagNodo)
                        listaNodiAperti.Add(nodo.Tag as TagNodo);
            }
        }

        private void RicaricaNodiAperti()
        {
            foreach (TreeNode nodo in twSelezione.Nodes)
            {
                if (nodo.Tag != null && nodo.Tag is TagNodo)
                {
                    TagNodo tag = nodo.Tag as TagNodo;
                    // Nodes are matched by feature class, so a layer node reopens if any
                    // remembered node had the same class.
                    TagNodo aperto = listaNodiAperti.FirstOrDefault(t => t.FeatureClass.Equals( tag.FeatureClass));
                    if (aperto != null)
                    {
                        nodo.Expand();
                    }
                }
            }
        }

        private void selezionaSoloQuestoElementoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TreeNode classeFC = feature.Parent;
                    TagFeature tagFeature = feature.Tag as TagFeature;
                    TagNodo tagClasseFC = classeFC.Tag as TagNodo;
                    string tagClasse = UiUtils.GetNome(tagClasseFC.FeatureClass);
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    if (pLay != null)
                    {
                        SalvaNodiAperti();
                        UiUtils.clear_selection(ArcMap.Document);
                        int oid = tagFeature.OID;
                        IFeatureSelection pFSel = pLay as IFeatureSelection;

                        pFSel.SelectionSet.Add(oid);
                        pFSel = null;
                        // Aggiorno la selezione in mappa
                        UiUtils.refresh_view(ArcMap.Document);
                        RicaricaNodiAperti();
                    }

                    pLay = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore selezione feature", ex);
            }
        }

        private void zoomAllaFeatureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TreeNode classeFC = feature.Parent;
                    TagFeature tagFeature = feature.Tag as TagFeature;
                    TagNodo tagClasseFC = classeFC.Tag as TagNodo;
                    string tagClasse = UiUtils.GetNome(tagClasseFC.FeatureClass);
                    IFeatureClass pFC = UiUtils.get_feature_class(ArcMap.Document.FocusMap, tagClasse);
                    if (pFC != null)
                    {
                        IFeature pFeature = pFC.GetFeature(tagFeature.OID);
                        UiUtils.zoom_to_feature(ArcMap.Document, pFeature);
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore zoom to", ex);
            }
        }

        private void evidenziaFeatureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TreeNode classeFC = feature.Parent;
                    TagFeature tagFeature = feature.Tag as TagFeature;
                    TagNodo tagClasseFC = classeFC.Tag as TagNodo;
                    string tagClasse = UiUtils.GetNome(tagClasseFC.FeatureClass);
                    IFeatureClass pFC = UiUtils.get_feature_class(ArcMap.Document.FocusMap, tagClasse);
                    if (pFC != null)
                    {
                        IFeature pFeature = pFC.GetFeature(tagFeature.OID);
                        UiUtils.FlashFeature(ref pFeature);
                        pFeature = null;
                    }
                    pFC = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore durante l'evienziazione delle feature", ex);
            }
        }

        private void eliminaFeatureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TreeNode classeFC = feature.Parent;
                    TagFeature tagFeature = feature.Tag as TagFeature;
                    TagNodo tagClasseFC = classeFC.Tag as TagNodo;
                    string tagClasse = UiUtils.GetNome(tagClasseFC.FeatureClass);
                    IFeatureClass pFC = UiUtils.get_feature_class(ArcMap.Document.FocusMap, tagClasse);
                    if (pFC != null)
                    {
                        IFeature pFeature = pFC.GetFeature(tagFeature.OID);
                        ArcMap.Editor.StartOperation();
                        pFeature.Delete();
                        ArcMap.Editor.StopOperation("Cancellazione feature");
                        UiUtils.refresh_selection(ArcMap.Document.FocusMap);
                        // Aggiorno la mappa per fare vedere che la feature non c'è +
                        UiUtils.refresh_view(ArcMap.Document);
                        pFeature = null;
                    }

                    pFC = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore durante l'eleiminazione delle feature", ex);
                // Aborting closes the operation opened before Delete, so a failed delete does not
                // leave it open.
                ArcMap.Editor.AbortOperation();
            }
        }

        #endregion


        #region LAYER
        private void deselezionaSoloQuestiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    string tagClasse = UiUtils.GetNome(tagClasseFC.FeatureClass);
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    if (pLay != null)
                    {
                        SalvaNodiAperti();
                        IFeatureSelection pFSel = pLay as IFeatureSelection;
                        pFSel.Clear();
                        pFSel = null;
                        UiUtils.refresh_view(ArcMap.Document);
                        RicaricaNodiAperti();
                    }
                    pLay = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore deselezione feature di featureClass", ex);
            }
        }



        private void proprietàLayerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    IContentsView tocContentView = UiUtils.GetDisplayContentsViewFromArcMap(ArcMap.Document);
                    // The layer command acts on the contents view's context item, so that item is
                    // set to this layer before the command runs.
                    tocContentView.ContextItem = pLay;

                    this.Cursor = Cursors.WaitCursor;
                    //così apro le proprietà del layer in TOC 
                    IApplication pApplication = ArcMap.Application;
                    UID newUID = new UIDClass();
                    newUID.Value = "esriArcMapUI.LayerContextMenuItems";
                    newUID.SubType = 9;
                    ICommandItem command = pApplication.Document.CommandBars.Find(newUID, false, false);
                    this.Cursor = Cursors.Arrow;
                    command.Execute();

                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore apertura finestra proprietà layer", ex);
            }
        }

        private void apriTabellaAttributiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try 
	        {	        
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;

                    ITableWindow finestraEsistente = null;
                    ITableWindow2 tableWin = new TableWindowClass();
                    // An existing table window for the layer is reused and only brought up. A new
                    // window is configured first.
                    finestraEsistente = tableWin.FindViaLayer(pLay as ILayer);
                    if (finestraEsistente == null)
                    {
                        //Specify the layer to show in the window
                        tableWin.Layer = pLay as ILayer;

                        //Specify table behavior and search parameters
                        tableWin.TableSelectionAction = esriTableSelectionActions.esriSelectionActionZoomToSelectedRows;
                        tableWin.ShowSelected = false;
                        tableWin.ShowAliasNamesInColumnHeadings = true;

                        tableWin.Application = ArcMap.Application;
                    }
                    else
                        tableWin = finestraEsistente as ITableWindow2;

                    if (!tableWin.IsVisible)
                        tableWin.Show(true);
                }
	        }
	        catch (Exception ex)
	        {
                UiUtils.log_error("Errore apertura tabella attributi", ex);
	        }
        }

        private void individuaNellaTOCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    IContentsView tocContentView = UiUtils.GetDisplayContentsViewFromArcMap(ArcMap.Document);
                    ArcMap.Document.CurrentContentsView = tocContentView;
                    tocContentView.RemoveFromSelectedItems(tocContentView.SelectedItem);
                    tocContentView.AddToSelectedItems(pLay);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore impostazione layer nella TOC", ex);
            }
        }

        private void impostaLayerVisibileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    // The menu check shows the layer's state when the menu opened, and the click
                    // sets the opposite.
                    pLay.Visible = !(impostaLayerVisibileToolStripMenuItem.CheckState == CheckState.Checked);
                    ArcMap.Document.ActiveView.Refresh();
                    ArcMap.Document.UpdateContents();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore impostazione layer visibility", ex);
            }

        }

        private void impostaLayerSelectableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    if (impostaLayerSelectableToolStripMenuItem.CheckState == CheckState.Checked)
                    {
                        // Turning selection off also clears the layer's selection, but only when
                        // the menu came from a layer node, where that entry is enabled.
                        pLay.Selectable = false;
                        if (deselezionaSoloQuestiToolStripMenuItem.Enabled)
                            deselezionaSoloQuestiToolStripMenuItem_Click(sender,e);
                    }
                    else
                    {
                        pLay.Selectable = true;
                       
                    }
                    ArcMap.Document.UpdateContents();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore impostazione layer selectable", ex);
            }

        }

        private void selezionaSoloQuestiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    IFeatureClass pFC = tagClasseFC.FeatureClass;
                    string tagClasse = UiUtils.GetNome(pFC);
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    if (pLay != null)
                    {
                        var featureItera = GetOIDList(feature,pLay);
                        if (featureItera.Count > 0)
                        {
                            SalvaNodiAperti();
                            
                            // The whole map selection is cleared first, so only these features
                            // stay selected.
                            UiUtils.clear_selection(ArcMap.Document);
                            int[] arrayOIDs = featureItera.ToArray();
                            IFeatureSelection pFSel = pLay as IFeatureSelection;
                            // AddList reads Length OIDs starting from the first element. The Count
                            // check above guarantees arrayOIDs[0] exists.
                            pFSel.SelectionSet.AddList(arrayOIDs.Length,ref arrayOIDs[0]);
                            pFSel = null;
                            // Aggiorno la selezione in mappa
                            UiUtils.refresh_view(ArcMap.Document);
                            RicaricaNodiAperti();
                        }
                    }
                    pLay = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore selezione feature di featureClass", ex);
            }
        }

        private void zoomQuestiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                IArray contenitore = GetActionArray(twSelezione.SelectedNode);
                if (contenitore.Count > 0)
                {
                    _actions.DoActionOnMultiple(contenitore, esriHookActions.esriHookActionsZoom);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore zoom feature di featureClass", ex);
            }
        }
        private void evidenziaQuestiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                IArray contenitore = GetActionArray(twSelezione.SelectedNode);
                if (contenitore.Count > 0)
                {
                    _actions.DoActionOnMultiple(contenitore, esriHookActions.esriHookActionsFlash);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore evidenzia feature di featureClass", ex);
            }
        }

        private void eliminaQuestiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TagNodo tagClasseFC = feature.Tag as TagNodo;
                    IFeatureClass pFC = tagClasseFC.FeatureClass;
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    if (pLay != null)
                    {
                        List<int> featureItera = GetOIDList(feature,pLay);

                        if (featureItera.Count > 0)
                        {
                            // All deletions share one edit operation. If one fails, the loop
                            // stops, and the features already deleted stay deleted once
                            // StopOperation closes the operation.
                            _editor.StartOperation();
                            try
                            {
                                foreach (int oid in featureItera)
                                {
                                    IFeature featureDaCancellare = pFC.GetFeature(oid);
                                    featureDaCancellare.Delete();
                                }
                            }
                            catch (Exception ex1)
                            {
                                UiUtils.log_error("Errore cancellazione feature di featureClass", ex1);
                            }
                            _editor.StopOperation("eliminazione feature di featureclass");
                            UiUtils.refresh_selection(ArcMap.Document.FocusMap);
                            // Aggiorno la mappa per fare vedere che la feature non c'è +
                            UiUtils.refresh_view(ArcMap.Document);
                        }
                    }
                    pLay = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore cancellazione feature di featureClass", ex);
            }
        }
        #endregion
        private void selezionaFeatureOriginaleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (twSelezione.SelectedNode != null)
                {
                    TreeNode feature = twSelezione.SelectedNode;
                    TreeNode classeFC = feature.Parent;
                    TagFeature tagFeature = feature.Tag as TagFeature;
                    TagNodo tagClasseFC = classeFC.Tag as TagNodo;
                    IFeatureClass pFC = tagClasseFC.FeatureClass;
                    string tagClasse = UiUtils.GetNome(pFC);
                    IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                    if (pLay != null)
                    {
                        string tagClasseDS = UiUtils.GetNome(pFC);   
                        // A class whose name ends with the renamed suffix points to the class
                        // named without it. Replace strips every occurrence of the suffix, not
                        // only the trailing one. Features are matched on the main identifier
                        // field, and only the first original found is added to the existing
                        // selection.
                        if(tagClasseDS.EndsWith(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
                        {
                            string tagClasseOriginale = tagClasseDS.Replace(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE, "");
                            IFeatureLayer layerOrig = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, tagClasseOriginale);
                            if (layerOrig != null)
                            {
                                // Estraggo la chiave principale della relazione del layer attuale
                                string campoChiave = estensione.GetIdentificativoClassePrincipale(tagClasseOriginale);
                                if (campoChiave != string.Empty)
                                {
                                    // ora cerco la relazione con il layer non in editing, le cui feature siano corispondenti a quelle selezionate
                                    IFeatureClass pFCOrig = layerOrig.FeatureClass;
                                    IFeature pFeature = pFC.GetFeature(tagFeature.OID);
                                    string valore = string.Format("{0}", pFeature.get_Value(pFeature.Fields.FindField(campoChiave)));
                                    IQueryFilter qf = new QueryFilterClass();
                                    qf.WhereClause = string.Format("{0} = '{1}'", campoChiave, valore.Replace("'", "''"));

                                    IFeatureCursor cursore = pFCOrig.Search(qf, false);
                                    IFeature featOrig = cursore.NextFeature();
                                    if (featOrig != null)
                                    {
                                        IFeatureSelection pFSel = layerOrig as IFeatureSelection;
                                        pFSel.SelectionSet.Add(featOrig.OID);
                                        pFSel = null;
                                        // Aggiorno la selezione in mappa
                                        UiUtils.refresh_view(ArcMap.Document);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Attenzione: non esiste una Feature originale per la Feature selezionata", "Feature Originale", MessageBoxButtons.OK, MessageBoxIcon.Information);                                    
                                    }
                                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursore);
                                    cursore = null;
                                    featOrig = null;

                                    qf = null;
                                    pFeature = null;
                                }
                               
                            }
                            layerOrig = null;
                        }
                    }
                    pLay = null;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore selezione feature originale", ex);
            }
        }

        /// <summary>
        /// The entry is shown only for renamed classes whose original class is in the map and is a
        /// main class.
        /// </summary>
        private bool DoSelectFeatureOriginale(IFeatureClass pFC)
        {
            bool abilitaSelez = false;
            string tagClasse = UiUtils.GetNome(pFC);
            string tagClasseDS = UiUtils.GetNome(pFC);
            if (tagClasseDS.EndsWith(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
            {
                string tagClasseOriginale = tagClasseDS.Replace(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE, "");
                IFeatureClass pFCOrigine = UiUtils.get_feature_class(ArcMap.Document.FocusMap, tagClasseOriginale);
                if (pFCOrigine != null)
                {
                    abilitaSelez = estensione.IsClassePrincipale(tagClasseOriginale);
                }
            }
            return abilitaSelez;
        }

        /// <summary>
        /// Collects the shapes of the features from GetOIDList. An empty array makes the zoom and
        /// flash handlers do nothing.
        /// </summary>
        private IArray GetActionArray(TreeNode nodoFeatureClass)
        {
            IArray actionArray = new ESRI.ArcGIS.esriSystem.ArrayClass();

            if (nodoFeatureClass != null)
            {
                TagNodo tagClasseFC = nodoFeatureClass.Tag as TagNodo;
                IFeatureClass pFC = tagClasseFC.FeatureClass;
                IFeatureLayer pLay = tagClasseFC.FeatureLayer;
                if (pLay != null)
                {
                    var featureItera = GetOIDList(nodoFeatureClass,pLay);
                            
                    foreach (int oid in featureItera)
                    {
                        IFeature feature = pFC.GetFeature(oid);
                        actionArray.Add(feature.Shape);
                    }
                }
                pLay = null; 
            }
            return actionArray;
        }

        /// <summary>
        /// For a layer node, the OIDs come from the layer's selection set. For a relation folder,
        /// they are the OIDs of its child nodes. That needs the folder to be expanded and
        /// non-empty; otherwise a warning is shown and the list is empty.
        /// </summary>
        private List<int> GetOIDList(TreeNode nodoFeatureClass, IFeatureLayer layer)
        {
            bool deselAll = nodoFeatureClass.Level == 0;
            List<int> listaOid = new List<int>();
            if (deselAll)
            {
                IFeatureSelection pFSel = layer as IFeatureSelection;
                IEnumIDs enumIDs = pFSel.SelectionSet.IDs;
                enumIDs.Reset();
                int oid = enumIDs.Next();
                // Next returns -1 after the last ID.
                while (oid != -1)
                {
                    listaOid.Add(oid);
                    oid = enumIDs.Next();
                }
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumIDs);
                enumIDs = null;
                pFSel = null;
            }
            else
            {
                if (nodoFeatureClass.Nodes.Count > 0)
                {
                    // A remaining placeholder means the folder was never expanded, so its features
                    // are not known yet.
                    if (nodoFeatureClass.Nodes[0].Text != "Loading...")
                    {
                        IFeatureClass pFC = layer.FeatureClass;
                        IEnumerator items = nodoFeatureClass.Nodes.GetEnumerator();
                        items.Reset();
                        bool altri = items.MoveNext();
                        while (altri)
                        {
                            TreeNode nodoFeature = items.Current as TreeNode;
                            TagFeature tagFeature = nodoFeature.Tag as TagFeature;
                            listaOid.Add(tagFeature.OID);
                            altri = items.MoveNext();
                        }
                        
                    }
                    else
                    {
                        MessageBox.Show("ATTENZIONE: per effettuare questa operazione è necessario espandere il nodo " + nodoFeatureClass.Text + "!", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("ATTENZIONE: per effettuare questa operazione è necessario che il nodo " + nodoFeatureClass.Text + " abbia almeno un elemento!", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return listaOid;
        }

        #endregion






        #region TAG CLASSI

        /// <summary>
        /// Tag of layer nodes, where Relazione is null, and of relation folders, where Relazione is
        /// set. FeatureClass is the class of the features listed under the node.
        /// </summary>
        public class TagNodo
        {
            public IFeatureLayer FeatureLayer { get; set; }
            public IFeatureClass FeatureClass { get; set; }
            public Relazione Relazione { get; set; }
        }

        /// <summary>
        /// Tag of a feature node. The feature itself is always re-read by OID from the class of the
        /// parent node.
        /// </summary>
        public class TagFeature
        {
            public int OID { get; set; }
            public string Descrizione { get; set; }
        }
        #endregion

        #region AddinImpl

        /// <summary>
        /// Dock window entry point. It hosts the control and rebuilds its tree from the map
        /// selection.
        /// </summary>
        public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
        {
            private AddInDock_AttributeEditor m_windowUI;

            public AddinImpl()
            {
            }

            /// <summary>
            /// The control is created only when the dock window first asks for its child handle.
            /// CaricaSelezione reads m_windowUI and relies on that having happened.
            /// </summary>
            protected override IntPtr OnCreateChild()
            {
                m_windowUI = new AddInDock_AttributeEditor(this.Hook);
                return m_windowUI.Handle;
            }

            protected override void Dispose(bool disposing)
            {
                if (m_windowUI != null)
                    m_windowUI.Dispose(disposing);

                base.Dispose(disposing);
            }

            #region Selezione

            /// <summary>
            /// Rebuilds the tree from the focus map, with one top-level node per feature layer that
            /// has a selection, labelled like "Edifici (3)". Layers inside composite layers are
            /// included. The grid and every tab after the first are cleared as well.
            /// </summary>
            public void CaricaSelezione()
            {
                m_windowUI.twSelezione.Nodes.Clear();
                m_windowUI.dgAttributi.Rows.Clear();
                if (m_windowUI.tcAttributi.TabPages.Count > 1)
                {
                    // i holds the starting count, so Count - 1 pages are removed, always at index
                    // 1. With 4 pages, only the first is left.
                    for (int i = m_windowUI.tcAttributi.TabPages.Count, j = 1; j < i; j++)
                        m_windowUI.tcAttributi.TabPages.RemoveAt(1);
                }
                try
                {
                    IMap mappa = ArcMap.Document.FocusMap;
                    for (int i = 0; i < mappa.LayerCount; i++)
                    {
                        ILayer layer = mappa.get_Layer(i);
                        if (layer is IFeatureLayer)
                        {
                            IFeatureLayer pFL = (IFeatureLayer)layer;
                            IFeatureSelection pFS = (IFeatureSelection)pFL;
                            ISelectionSet selSet = pFS.SelectionSet;

                            if (selSet != null)
                            {
                                if (selSet.Count > 0)
                                {
                                    // creo il nodo e lo attacco al tv
                                    TreeNode oNode = new TreeNode();
                                    oNode.Text = layer.Name;
                                    oNode.Tag = new TagNodo { FeatureLayer = pFL, FeatureClass = pFL.FeatureClass, Relazione = null };

                                    int indiceIcona = GetIndiceImmagine(ref pFL);
                                    oNode.ImageIndex = indiceIcona;
                                    oNode.SelectedImageIndex = indiceIcona;

                                    AggiungiSelezionati(ref pFS, oNode);

                                    oNode.Text += string.Format(" ({0})", oNode.Nodes.Count);
                                    m_windowUI.twSelezione.Nodes.Add(oNode);
                                }
                            }
                            pFS = null;
                        }
                        else
                            if (layer is ICompositeLayer)
                            {
                                ICompositeLayer comp = (ICompositeLayer)layer;
                                CaricaSelezione(comp);
                                comp = null;
                            }
                        layer = null;
                    }
                    if (m_windowUI.twSelezione.Nodes.Count > 0)
                    {
                        // Only the first layer node is opened.
                        m_windowUI.twSelezione.Nodes[0].Expand();
                    }
                    mappa = null;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore imprevisto di caricamento dati", ex);
                }
            }

            private void CaricaSelezione(ICompositeLayer pCompLay)
            {
                try
                {
                    for (int i = 0; i < pCompLay.Count; i++)
                    {
                        ILayer layer = pCompLay.get_Layer(i);

                        if (layer is IFeatureLayer)
                        {
                            IFeatureLayer pFL = (IFeatureLayer)layer;
                            IFeatureSelection pFS = (IFeatureSelection)pFL;
                            ISelectionSet selSet = pFS.SelectionSet;

                            if (selSet != null)
                            {
                                if (selSet.Count > 0)
                                {
                                    // creo il nodo e lo attacco al tv
                                    TreeNode oNode = new TreeNode();
                                    oNode.Text = layer.Name;
                                    oNode.Tag = new TagNodo { FeatureLayer = pFL, FeatureClass = pFL.FeatureClass, Relazione = null };
                                    
                                    int indiceIcona = GetIndiceImmagine(ref pFL);
                                    oNode.ImageIndex = indiceIcona;
                                    oNode.SelectedImageIndex = indiceIcona;

                                    AggiungiSelezionati(ref pFS, oNode);

                                    oNode.Text += string.Format(" ({0})", oNode.Nodes.Count);
                                    m_windowUI.twSelezione.Nodes.Add(oNode);
                                }
                            }
                            pFS = null;
                        }
                        else
                            if (layer is IGroupLayer)
                            {
                                // Inside a composite layer, only group layers are walked further.
                                // At the top level, any composite layer is walked.
                                ICompositeLayer comp = (ICompositeLayer)layer;
                                CaricaSelezione(comp);
                                comp = null;
                            }
                        layer = null;
                    }
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore imprevisto di caricamento dati", ex);
                }
            }

            

            /// <summary>
            /// Image indexes follow treeImageList: 1 for lines, 2 for points, 3 for polygons, and 0
            /// for anything else or on error. Index 4 is used for feature nodes.
            /// </summary>
            public static int GetIndiceImmagine(ref IFeatureLayer pFeatLay)
            {
                try
                {
                    switch (pFeatLay.FeatureClass.ShapeType)
                    {
                        case esriGeometryType.esriGeometryPolyline:
                            return 1;

                        case esriGeometryType.esriGeometryPoint:
                            return 2;

                        case esriGeometryType.esriGeometryPolygon:
                            return 3;
                        default:
                            return 0;
                    }
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Impossibile trovare l'indice dell'immagine",ex);
                }
                return 0;
            }
            public static int GetIndiceImmagine(IFeatureLayer pFeatLay)
            {
                try
                {
                    switch (pFeatLay.FeatureClass.ShapeType)
                    {
                        case esriGeometryType.esriGeometryPolyline:
                            return 1;

                        case esriGeometryType.esriGeometryPoint:
                            return 2;

                        case esriGeometryType.esriGeometryPolygon:
                            return 3;
                        default:
                            return 0;
                    }
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Impossibile trovare l'indice dell'immagine", ex);
                }
                return 0;
            }
            #endregion

            /// <summary>
            /// Adds one feature node per selected OID, each with a "Loading..." child so its
            /// relations load on first expansion.
            /// </summary>
            private void AggiungiSelezionati(ref IFeatureSelection pFeatSel, TreeNode m_node)
            {

                try
                {
                    IFeatureClass pFC = null;
                    TagNodo tag = (TagNodo)m_node.Tag;
                    IDisplayString ids = (IDisplayString)pFeatSel as IDisplayString;
                    IDisplayTable idt = (IDisplayTable)pFeatSel as IDisplayTable;
                    if (idt != null)
                    {
                        // When the layer's display table is itself a feature class, it is used for
                        // the lookup. Otherwise the tag's class is used.
                        if (idt.DisplayTable is IFeatureClass)
                        {
                            pFC = (IFeatureClass)(idt.DisplayTable as IFeatureClass);
                        }
                    }
                    if (pFC == null)
                        pFC = tag.FeatureClass;
                    IEnumIDs enumIDs = pFeatSel.SelectionSet.IDs;
                    enumIDs.Reset();

                    int oid = enumIDs.Next();
                    while (oid != -1)
                    {
                        IFeature pFeature = pFC.GetFeature(oid);
                        string text = ids.FindDisplayString((IObject)pFeature).Trim();
                        text = text == string.Empty ? oid.ToString() : text;
                        TreeNode child = new TreeNode(text);
                        child.Tag = new TagFeature { OID = oid, Descrizione = text };
                        child.ImageIndex = 4;
                        child.SelectedImageIndex = 4;
                        TreeNode childNode = new TreeNode("Loading...");
                        child.Nodes.Add(childNode);
                        m_node.Nodes.Add(child);

                        pFeature = null;
                        oid = enumIDs.Next();

                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumIDs);
                    enumIDs = null;
                    pFC = null;
                    ids = null;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore di caricamento selezionati",ex);
                }
            }
        }

        #endregion
    }
}
