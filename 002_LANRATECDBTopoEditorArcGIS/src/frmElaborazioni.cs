using System;
using System.Windows.Forms;

using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class frmElaborazioni : Form
    {
        private SortableBindingList<Operazione> listaOperazioni = new SortableBindingList<Operazione>();

        private bool _annulla = false;
        private bool _inCorso = false;

        public frmElaborazioni(string titolo)
        {
            InitializeComponent();

            Init();

            this.Text = titolo;
        }

        public bool Annulla
        {
            get { return _annulla; }
        }

        /// <summary>
        /// Inizializzazione form
        /// </summary>
        private void Init()
        {
            cmdAnnulla.Enabled = true;
            
            // l'autogeneerate delle colonne basta settarla sulla DataGrid
            elencoControlli.AutoGenerateColumns = false;
            //Imposto il dgv in maniera che le celle senza valori null siano vuote
            elencoControlli.DefaultCellStyle.NullValue = null;

            // carico la lista delle elaborazioni
            elencoControlli.DataSource = listaOperazioni;
        }


        /// <summary>
        /// Aggiunge un'operazione alla lista delle operazioni
        /// </summary>
        /// <param name="operazione">Descrizione operazione</param>
        public void AggiungiOperazione(string operazione)
        {
            // Rows appear in the order they are added. That order is the index SetStepElaborazione
            // expects.
            listaOperazioni.Add(new Operazione(operazione));
        }

        /// <summary>
        /// Aggiunge le operazioni alla lista
        /// </summary>
        /// <param name="listaOperazioni">Lista operazioni da aggiungere</param>
        public void AggiungiOperazioni(string[] listaOperazioni)
        {
            foreach (String step in listaOperazioni)
            {
                AggiungiOperazione(step);
            }
        }

         /// <summary>
        /// Setta lo stato di elaborazione di uno step
        /// </summary>
        /// <param name="indice">Indice dello step</param>
        /// <param name="stato">Stato dello step</param>
        public void SetStepElaborazione(int indice, Stato stato)
        {
            // Selection is cleared first, so after Errore or Idle no row stays selected.
            elencoControlli.ClearSelection();

            switch (stato)
            {
                case Stato.Passato:
                    // The index must be a valid row. Only Passato and InCorso leave the row
                    // highlighted.
                    elencoControlli.Rows[indice].Selected = true;
                    elencoControlli.Rows[indice].Cells[0].Value =
                        Resources.validazione_ok;
                    _inCorso = false;
                    break;
                case Stato.InCorso:
                    elencoControlli.Rows[indice].Selected = true;
                    elencoControlli.Rows[indice].Cells[0].Value = Resources.validazione_running;
                    _inCorso = true;
                    break;
                case Stato.Errore:
                    elencoControlli.Rows[indice].Cells[0].Value =
                        Resources.validazione_error;
                    elencoControlli.Rows[indice].Selected = false;
                    _inCorso = false;
                    break;
                case Stato.Idle:
                    // A null value shows an empty cell, because the grid's NullValue is set to
                    // null in Init.
                    elencoControlli.Rows[indice].Cells[0].Value = null;
                    elencoControlli.Rows[indice].Selected = false;
                    _inCorso = false;
                    break;
            }
            // refresh del form per il messaggio
            Application.DoEvents();
        }

        private void cmdAnnulla_Click(object sender, EventArgs e)
        {
            // This only raises a flag. The caller has to read Annulla between steps and stop by
            // itself. The button is disabled so the request is made once.
            _annulla = true;
            cmdAnnulla.Enabled = false;
        }

        private void frmElaborazioni_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a step is in progress, so the caller must move the running
            // step to another state before the form can close.
            e.Cancel = _inCorso;
        }

        internal void Annullata()
        {
            lblElaborazione.Text = "Elaborazione annullata";
        }

        internal void Completata()
        {
            lblElaborazione.Text = "Elaborazione completata";
        }
    }

    /// <summary>
    /// Operazione di una elaborazione
    /// </summary>
    public class Operazione
    {
        private string _descrizione;
        private Esito _esito;

        public string Descrizione
        {
            get { return _descrizione; }
        }

        public Esito Esito
        {
            get { return _esito; }
            set { _esito = value; }
        }

        public Operazione(string descOperazione)
        {
            _descrizione = descOperazione;
        }
    }
}
