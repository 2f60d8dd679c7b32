using System;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    /// <summary>
    /// Richiesta della data di fine validità dell'elemento di una classe principale che viene cancellato
    /// </summary>
    public partial class frmDataFineValProposta : Form
    {
        public frmDataFineValProposta(PropostaAggiornamento proposta, string nomeClasse, string id_e)
        {
            InitializeComponent();

            lblElemento.Text = string.Format(lblElemento.Text, nomeClasse, id_e);
            // si propone l'ultima data indicata per la proposta
            dtpDataFineValidita.Value = proposta.DataFineValiditaImpostata.HasValue ? proposta.DataFineValiditaImpostata.Value : DateTime.Today;
        }

        /// <summary>
        /// Data indicata; null se la finestra è stata chiusa senza confermare
        /// </summary>
        public DateTime? DataFineValidita
        {
            get
            {
                if (DialogResult != DialogResult.OK) return null;
                return dtpDataFineValidita.Value.Date;
            }
        }
    }
}
