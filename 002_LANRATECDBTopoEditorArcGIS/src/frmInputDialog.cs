using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Richiesta di un valore di testo all'utente
    /// </summary>
    public partial class frmInputDialog : Form
    {
        public frmInputDialog(string titolo, string messaggio)
        {
            InitializeComponent();

            this.Text = titolo;
            lblMessaggio.Text = messaggio;
        }

        /// <summary>
        /// Valore inserito (impostato prima di aprire la finestra è il valore proposto)
        /// </summary>
        public string Valore
        {
            get { return txtValore.Text; }
            set { txtValore.Text = value; }
        }
    }
}
