using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Scelta delle associazioni da eseguire tra l'elemento cliccato e quelli selezionati
    /// </summary>
    public partial class frmSelezionaAssociazioni : Form
    {
        public frmSelezionaAssociazioni(IEnumerable<Associazione> associazioni)
        {
            InitializeComponent();

            foreach (Associazione ass in associazioni)
            {
                clbAssociazioni.Items.Add(ass);
            }
        }

        /// <summary>
        /// Associazioni spuntate dall'utente
        /// </summary>
        public List<Associazione> AssociazioniSelezionate
        {
            get { return clbAssociazioni.CheckedItems.Cast<Associazione>().ToList(); }
        }
    }
}
