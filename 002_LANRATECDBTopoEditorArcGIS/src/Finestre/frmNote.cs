using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    /// <summary>
    /// Note che accompagnano la consegna della proposta di aggiornamento
    /// </summary>
    public partial class frmNote : Form
    {
        public frmNote()
        {
            InitializeComponent();
        }

        public string noteConsegna
        {
            get { return txtNote.Text; }
            set { txtNote.Text = value; }
        }
    }
}
