using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS {
    public partial class frmBuffer : Form {

        private MappingEntitaACI mappingEntita;
        private IGeometry geometry;
        private string tipo;
        private string idSelected;
        public string IdSelected {
            get { return idSelected; }
        }
        private SortableBindingList<ElementoImportACI> elementiAci;

        public frmBuffer(MappingEntitaACI _mappingEntita, IGeometry _geometry, string _tipo, SortableBindingList<ElementoImportACI> _elementiAci) {
            InitializeComponent();
            mappingEntita = _mappingEntita;
            geometry = _geometry;
            tipo = _tipo;
            elementiAci = _elementiAci;
            // Any other tipo keeps the designer header "Descrizione" and an empty description.
            if (tipo.Equals(Resources.TIPO_ACI_EDIFICIO))
                DescrizioneClm.HeaderText = "Tipologia Edificio";
            if (tipo.Equals(Resources.TIPO_ACI_CIVICO))
                DescrizioneClm.HeaderText = "Numero Civico";
            if (tipo.Equals(Resources.TIPO_ACI_LOTTO))
                DescrizioneClm.HeaderText = "Tipologia Lotto";
        }

        private void ricercaBtn_Click(object sender, EventArgs e) {
            try {
                Cursor.Current = Cursors.WaitCursor;
                viewRicerca.Rows.Clear();
                IMxDocument doc = ArcMap.Application.Document as IMxDocument;
                // Empty or non-numeric text throws here. The rows were already cleared, so the
                // grid stays empty.
                double distanza = double.Parse(distanzaTxt.Text);
                IEnvelope envelope = geometry.Envelope;
                // The third argument false makes the values absolute distances in map units rather
                // than ratios, so each side grows by distanza. For example, a 10 x 20 box with 5
                // metres becomes 20 x 30. The search area is this rectangle, not a true buffer
                // around the shape.
                envelope.Expand(distanza, distanza, false);
                // With Contains, only features lying wholly inside the expanded box are returned;
                // features crossing its edge are left out.
                ISpatialFilter filter = new SpatialFilterClass {
                    SpatialRel = esriSpatialRelEnum.esriSpatialRelContains,
                    Geometry = envelope
                };
                IFeatureClass featureClass = UiUtils.get_feature_class(doc.FocusMap, mappingEntita.FeatureClass);
                // A recycling cursor reuses the same feature object on every NextFeature call, so
                // all values are copied into strings before advancing.
                IFeatureCursor cursor = featureClass.Search(filter, true);
                IFeature feature = cursor.NextFeature();
                while (feature != null) {
                    String descrizione = string.Empty;
                    String campo = mappingEntita.GetCampo("UUID");
                    int indice = feature.Fields.FindField(campo);
                    string uuid = (string)feature.get_Value(indice);
                    if (tipo.Equals(Resources.TIPO_ACI_EDIFICIO)) {
                        campo = mappingEntita.GetCampo("Tipo_Edificio");
                        indice = feature.Fields.FindField(campo);
                        string codice = feature.get_Value(indice).ToString();
                        IField field = feature.Fields.get_Field(indice);
                        // Without a domain the description stays empty instead of showing the raw
                        // code.
                        if (field.Domain != null) {
                            descrizione = UiUtils.get_domain_text(field.Domain, codice);
                        }
                    }
                    if (tipo.Equals(Resources.TIPO_ACI_LOTTO)) {
                        campo = mappingEntita.GetCampo("Tipo_Lotto");
                        indice = feature.Fields.FindField(campo);
                        string codice = feature.get_Value(indice).ToString();
                        IField field = feature.Fields.get_Field(indice);
                        if (field.Domain != null) {
                            descrizione = UiUtils.get_domain_text(field.Domain, codice);
                        }
                    }
                    if (tipo.Equals(Resources.TIPO_ACI_CIVICO)) {
                        campo = mappingEntita.GetCampo("Numero");
                        indice = feature.Fields.FindField(campo);
                        // A house number is shown as Numero followed by Esponente, so 12 and "B"
                        // give "12B".
                        descrizione = ((int)feature.get_Value(indice)).ToString();
                        campo = mappingEntita.GetCampo("Esponente");
                        indice = feature.Fields.FindField(campo);
                        descrizione += Convert.ToString(feature.get_Value(indice));
                    }
                    // Column order is relied on elsewhere: zoom and double-click parse the object
                    // ID from cell 0, and associaBtn_Click reads the UUID from cell 3.
                    string[] row = new string[] { feature.OID.ToString(), tipo, descrizione, uuid };
                    viewRicerca.Rows.Add(row);
                    feature = cursor.NextFeature();
                }
                Cursor.Current = Cursors.Arrow;
            } catch (Exception exc) {
                Cursor.Current = Cursors.Arrow;
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }



        private void associaBtn_Click(object sender, EventArgs e) {
            if (viewRicerca.SelectedRows.Count > 0) {
                bool giaAssociato = false;
                foreach (ElementoImportACI elemento in elementiAci) {
                    // A row counts as already linked when its UUID matches any imported record's
                    // UUID.
                    if (elemento.UUID.Equals((string)viewRicerca.SelectedRows[0].Cells[3].Value)) {
                        giaAssociato = true;
                        break;
                    }
                }
                if (!giaAssociato) {
                    // The caller reads IdSelected after the dialog closes. It stays null if the
                    // dialog is closed any other way.
                    idSelected = (string)viewRicerca.SelectedRows[0].Cells[3].Value;
                    this.Close();
                } else
                    MessageBox.Show("L'elemento selezionato è già associato ad un oggetto ACI\nSelezionare un altro elemento", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else {
                MessageBox.Show("Non è stao selezionato nessun elemento da associare", "Info", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void zoomBtn_Click(object sender, EventArgs e) {
            try {
                if (viewRicerca.SelectedRows.Count > 0) {
                    int idFeature = Int32.Parse((string)viewRicerca.SelectedRows[0].Cells[0].Value);
                    IMxDocument doc = ArcMap.Application.Document as IMxDocument;
                    IFeatureClass featureClass = UiUtils.get_feature_class(doc.FocusMap, mappingEntita.FeatureClass);
                    IFeature feature = UiUtils.get_feature(idFeature, featureClass);
                    IHookHelper hookHelper = new HookHelperClass();
                    hookHelper.Hook = ArcMap.Application;
                    IHookActions hook = (IHookActions)hookHelper;
                    UiUtils.zoom(ref feature, ref hook);
                    // This processes pending window messages so the zoom is handled before
                    // localizza runs.
                    Application.DoEvents();
                    UiUtils.localizza(ref feature, ref hook);
                }
            } catch (Exception exc) {

            }
        }

        private void viewRicerca_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            try {
                // Double-clicking a column header gives RowIndex -1, which makes the row lookup
                // throw.
                int indice = e.RowIndex;
                DataGridViewRow row = ((DataGridView)sender).Rows[indice];
                int idFeature = Int32.Parse((string)row.Cells[0].Value);
                IMxDocument doc = ArcMap.Application.Document as IMxDocument;
                IFeatureClass featureClass = UiUtils.get_feature_class(doc.FocusMap, mappingEntita.FeatureClass);
                IFeature feature = UiUtils.get_feature(idFeature, featureClass);
                IHookHelper hookHelper = new HookHelperClass();
                hookHelper.Hook = ArcMap.Application;
                IHookActions hook = (IHookActions)hookHelper;
                UiUtils.zoom(ref feature, ref hook);
                Application.DoEvents();
                UiUtils.localizza(ref feature, ref hook);
            } catch (Exception exc) {

            }
        }


    }
}
