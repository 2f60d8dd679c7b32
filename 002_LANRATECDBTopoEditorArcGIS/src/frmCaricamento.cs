using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Finestra non modale di attesa durante le elaborazioni lunghe: il chiamante la mostra con Show,
    /// la aggiorna con Application.DoEvents e la chiude alla fine del blocco using
    /// </summary>
    public partial class frmCaricamento : Form
    {
        public frmCaricamento()
        {
            InitializeComponent();
        }

        public frmCaricamento(string messaggio) : this()
        {
            lblMessaggio.Text = messaggio;
        }
    }
}
