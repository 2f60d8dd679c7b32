using System;
using System.Reflection;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    public partial class frmInfo : Form
    {
        /// <summary>
        /// Empty means no licensee is known, and the license label is hidden.
        /// </summary>
        private string _ente = string.Empty;

        public frmInfo()
        {
            InitializeComponent();
        }
        public frmInfo(String currentEnte)
        {
            InitializeComponent();
            // A null or empty argument leaves _ente empty, the same as the parameterless
            // constructor.
            if (!string.IsNullOrEmpty(currentEnte))
                _ente = currentEnte;
        }

        private void frmInfo_Load(object sender, EventArgs e)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyName asmName = asm.GetName();

            this.Version.Text = string.Format(this.Version.Text, asmName.Version.Major, asmName.Version.Minor, asmName.Version.Build);
            this.Version.Text += "." + asmName.Version.Revision;
            this.ApplicationTitle.Text = ((AssemblyTitleAttribute)(asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0])).Title;
            this.Copyright.Text = ((AssemblyCopyrightAttribute)(asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0])).Copyright;
            this.MarchiReg.Text = ((AssemblyTrademarkAttribute)(asm.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false)[0])).Trademark;
            if (_ente != string.Empty)
            {
                this.Licenza.Text = string.Format(this.Licenza.Text, _ente);
            }
            else
            {
                this.Licenza.Visible = false;
            }
            this.Descrizione.Text = ((AssemblyDescriptionAttribute)(asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0])).Description;
        }
        private void btnChiudi_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
