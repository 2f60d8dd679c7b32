using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Elenco dei backup della proposta corrente, per scegliere quello da ripristinare
    /// </summary>
    public partial class frmElencoBackup : Form
    {
        public frmElencoBackup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backup scelto; null se non ne è selezionato alcuno
        /// </summary>
        public FileInfo FileSelezionato
        {
            get { return lvBackup.SelectedItems.Count > 0 ? lvBackup.SelectedItems[0].Tag as FileInfo : null; }
        }

        /// <summary>
        /// Carica l'elenco dei file di backup, dal più recente
        /// </summary>
        public void CaricaFiles(FileInfo[] files)
        {
            lvBackup.Items.Clear();
            foreach (FileInfo fi in files.OrderByDescending(f => f.LastWriteTime))
            {
                ListViewItem item = new ListViewItem(new string[] { fi.Name, fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm") });
                item.Tag = fi;
                lvBackup.Items.Add(item);
            }
            if (lvBackup.Items.Count > 0) lvBackup.Items[0].Selected = true;
        }

        private void lvBackup_DoubleClick(object sender, EventArgs e)
        {
            if (FileSelezionato == null) return;
            DialogResult = DialogResult.OK;
        }
    }
}
