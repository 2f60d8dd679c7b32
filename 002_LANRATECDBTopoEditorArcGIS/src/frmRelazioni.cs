using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Scelta delle relazioni da usare quando l'elemento cliccato ne ammette più di una
    /// </summary>
    public partial class frmRelazioni : Form
    {
        public frmRelazioni(List<Relazione> relazioni)
        {
            InitializeComponent();

            foreach (Relazione rel in relazioni)
            {
                ListViewItem item = new ListViewItem(new string[] { rel.Nome, rel.Origine, rel.Destinazione });
                item.Tag = rel;
                lvRelazioni.Items.Add(item);
            }
        }

        /// <summary>
        /// Relazioni spuntate dall'utente
        /// </summary>
        public List<Relazione> ElencoRelazioni
        {
            get { return lvRelazioni.CheckedItems.Cast<ListViewItem>().Select(i => (Relazione)i.Tag).ToList(); }
        }
    }
}
