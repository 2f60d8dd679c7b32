using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.Properties;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class frmSelezionaResaGrafica : Form
    {
        private string tabellaResaGrafica;
        private const string NomeCampoSimbolo = "ID_SY";
        private const string NomeCampoScala = "SCALA";
        private const string NomeCampoAngle = "ANGLE";

        private const int DefaultValueScala = 3;

        public ResaGrafica ResaGraficaSelezionata { get; set; }

        private AddInExtension_EditorDBTopo estensione = null;

        public frmSelezionaResaGrafica(InfoRelazioneResaGrafica infoRelazioneResaGrafica, bool sovrascrivi = false)
        {
            InitializeComponent();

            // Preset so that closing the dialog any other way returns Cancel. Only a successful
            // confirmation sets OK.
            DialogResult = DialogResult.Cancel;

            tabellaResaGrafica = infoRelazioneResaGrafica.RelazioneRG.Destinazione;
            chkSovrascrivi.Checked = sovrascrivi;

            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

            VerificaEsistenzaCampoAngle(infoRelazioneResaGrafica);

            // Must run after the extension is fetched, because the domain lookups read its Domini
            // list.
            CaricaDatiReseGrafica();
        }

        private void VerificaEsistenzaCampoAngle(InfoRelazioneResaGrafica infoRelazioneResaGrafica)
        {
            IFeatureLayer layer = infoRelazioneResaGrafica.FeatureLayer as IFeatureLayer;
            IFeatureClass classePadre = layer.FeatureClass;
            ITable t = UiUtils.get_standalone_table(((IDataset)classePadre).Workspace, infoRelazioneResaGrafica.RelazioneRG.Destinazione);
            if (t != null)
            {
                int i = t.FindField(NomeCampoAngle);
                // FindField returns -1 when the field is absent. In that case the angle box stays
                // disabled, as the designer leaves it.
                if (i != -1)
                    valoreAngleNumeric.Enabled = true;
            }
        }

        private void CaricaDatiReseGrafica()
        {
            // Cerco i domini
            Domain domSimbolo = estensione.Domini.FirstOrDefault(d => d.Classe == tabellaResaGrafica && d.Campo == NomeCampoSimbolo);
            Domain domScala = estensione.Domini.FirstOrDefault(d => d.Classe == tabellaResaGrafica && d.Campo == NomeCampoScala);

            if (domSimbolo != null)
            {
                List<KeyValuePair<int, string>> kvpSimboli = domSimbolo.Valori.ToList();
                cmbSimbolo.ValueMember = "Key";
                cmbSimbolo.DisplayMember = "Value";
                cmbSimbolo.DataSource = kvpSimboli;
                cmbSimbolo.DropDownWidth = DropDownWidth(cmbSimbolo);
            }
            
            if (domScala != null)
            {
                List<KeyValuePair<int, string>> kvpScale = domScala.Valori.ToList();
                cmbScala.ValueMember = "Key";
                cmbScala.DisplayMember = "Value";
                cmbScala.DataSource = kvpScale;
                // Preselects the domain entry whose key is DefaultValueScala.
                cmbScala.SelectedValue = DefaultValueScala;
                cmbScala.DropDownWidth = DropDownWidth(cmbScala);
            }
        }


        /// <summary>
        /// Returns 0 when the combo has no items.
        /// </summary>
        private int DropDownWidth(System.Windows.Forms.ComboBox combo)
        {
            int maxWidth = 0;
            int temp = 0;
            foreach (var obj in combo.Items)
            {
                temp = TextRenderer.MeasureText(obj.ToString(), combo.Font).Width;
                if (temp > maxWidth)
                {
                    maxWidth = temp;
                }
            }
            return maxWidth;
        }

        private void BtnConfermaClickHandler(object sender, EventArgs e)
        {
            int idSimbolo = cmbSimbolo.SelectedIndex;
            int idScala = cmbScala.SelectedIndex;
            // When the angle box is disabled it keeps its designer default, so tables without
            // ANGLE get 0.
            double angle = (double)valoreAngleNumeric.Value;
            bool sovrascrivi = chkSovrascrivi.Checked;

            // An index of -1 means nothing is selected. This includes a list left unbound because
            // its domain was not found.
            if (idSimbolo == -1 || idScala == -1)
                MessageBox.Show("Selezionare tutte le informazioni per la resa grafica", "Attenzion",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
            {
                // The casts work because ValueMember is the int Key of each KeyValuePair.
                ResaGraficaSelezionata = new ResaGrafica()
                {
                    Scala = (int)cmbScala.SelectedValue,
                    SimboloResaGrafica = (int)cmbSimbolo.SelectedValue,
                    Angolo = angle,
                    Sovrascrivi = sovrascrivi
                };

                DialogResult = DialogResult.OK;
            }
        }
    }
}
