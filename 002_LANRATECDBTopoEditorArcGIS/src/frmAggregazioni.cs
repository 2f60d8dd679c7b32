using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Scelta delle aggregazioni da elaborare tra quelle in cui sono coinvolti gli elementi selezionati
    /// </summary>
    public partial class frmAggregazioni : Form
    {
        /// <param name="aggregazioni">Aggregazioni proposte</param>
        /// <param name="nuovaAggregazione">true per la creazione di un nuovo aggregato: la scelta di mantenere gli aggreganti selezionati vale solo per l'aggiornamento di un aggregato esistente</param>
        public frmAggregazioni(List<Aggregate> aggregazioni, bool nuovaAggregazione)
        {
            InitializeComponent();

            chkMantieni.Visible = !nuovaAggregazione;
            foreach (Aggregate agg in aggregazioni)
            {
                ListViewItem item = new ListViewItem(new string[] { agg.NomeAggregante, agg.NomeAggregata });
                item.Tag = agg;
                lvAggregazioni.Items.Add(item);
            }
        }

        /// <summary>
        /// Aggregazioni spuntate dall'utente
        /// </summary>
        public List<Aggregate> ElencoRelazioni
        {
            get { return lvAggregazioni.CheckedItems.Cast<ListViewItem>().Select(i => (Aggregate)i.Tag).ToList(); }
        }

        /// <summary>
        /// Usare gli elementi aggreganti selezionati dall'utente invece di quelli già collegati all'aggregato
        /// </summary>
        public bool MantieniAggregantiSelezionati
        {
            get { return chkMantieni.Checked; }
        }
    }
}
