using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.Properties;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Dettagli di un atto ACI: i dati dell'atto e, per ogni tipo di immobile, gli immobili che l'atto
    /// crea, modifica o cessa (dalla visura dell'atto)
    /// </summary>
    public partial class frmDettagliAtto : Form
    {
        public frmDettagliAtto(ConfigurazioneACI configACI, Atto atto, Dictionary<string, List<EntitaAci>> categorie)
        {
            InitializeComponent();

            // An ente missing from the configuration leaves ente null, and the label then shows
            // the raw IdEnte.
            EnteAci ente = configACI.Enti.FirstOrDefault(en => en.IdEnte == atto.IdEnte);
            // The designer texts are format templates, so each label can be formatted only once,
            // right after InitializeComponent.
            lblAtto.Text = string.Format(lblAtto.Text, atto.Numero, atto.Anno, atto.Data);
            lblEnte.Text = string.Format(lblEnte.Text, ente != null ? ente.NomeEnte : atto.IdEnte);
            lblTipo.Text = string.Format(lblTipo.Text, atto.MacroTipo, atto.Tipo);
            lblStato.Text = string.Format(lblStato.Text, atto.Stato);

            // una scheda per tipo di immobile; le righe sono copiate perché il chiamante riusa il dizionario
            foreach (string tipo in configACI.TipiImmobile.Where(t => categorie.ContainsKey(t)))
            {
                DataGridView griglia = new DataGridView()
                {
                    Dock = DockStyle.Fill,
                    ReadOnly = true,
                    AllowUserToAddRows = false,
                    AllowUserToDeleteRows = false,
                    RowHeadersVisible = false,
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                    SelectionMode = DataGridViewSelectionMode.FullRowSelect
                };
                griglia.Columns.Add("clmAzione", "Azione");
                griglia.Columns.Add("clmDescrizione", "Descrizione");
                griglia.Columns.Add("clmUUID", "UUID");
                // Values go in the same order as the three columns added above.
                foreach (EntitaAci entita in categorie[tipo])
                    griglia.Rows.Add(DescrizioneAzione(entita.Azione), entita.Descrizione, entita.UUID);

                TabPage scheda = new TabPage(string.Format("{0} ({1})", tipo, categorie[tipo].Count));
                scheda.Controls.Add(griglia);
                // Tabs follow the order of TipiImmobile; keys of categorie not listed there get no
                // tab.
                tcImmobili.TabPages.Add(scheda);
            }
        }

        /// <summary>
        /// The sign of azione picks the text: above zero creation, below zero cancellation, zero
        /// modification.
        /// </summary>
        private static string DescrizioneAzione(int azione)
        {
            if (azione > 0) return Resources.IMPORT_ACI_CREAZIONE;
            if (azione < 0) return Resources.IMPORT_ACI_CANCELLAZIONE;
            return Resources.IMPORT_ACI_MODIFICA;
        }

        private void btnChiudi_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
