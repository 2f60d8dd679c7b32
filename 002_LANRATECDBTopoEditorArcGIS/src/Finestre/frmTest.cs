namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    public partial class frmTest : System.Windows.Forms.Form
    {
        /// <summary>
        /// Form with only designer defaults and no fields of its own.
        /// </summary>
        public frmTest()
        {
            InitializeComponent();
        }
    }
}
