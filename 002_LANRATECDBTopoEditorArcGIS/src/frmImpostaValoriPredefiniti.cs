using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Aggiunta alla proposta di una data di fine validità predefinita per le classi principali scelte
    /// (il valore che l'editor usa al posto di chiederla alla cancellazione di un elemento)
    /// </summary>
    public partial class frmImpostaValoriPredefiniti : Form
    {
        private const string NomeCampoDataFinVal = "DT_FIN_VAL";

        public frmImpostaValoriPredefiniti(List<ClassePrincipale> classiPrincipali)
        {
            InitializeComponent();

            clbClassi.DisplayMember = "DisplayName";
            foreach (ClassePrincipale classe in classiPrincipali)
            {
                clbClassi.Items.Add(classe);
            }
        }

        /// <summary>
        /// Un valore di default (campo DT_FIN_VAL, data in formato dd/MM/yyyy) per ciascuna classe spuntata
        /// </summary>
        public IEnumerable<ValoriDefaultProposta> ValoriDefaultSelezionati
        {
            get
            {
                string valore = dtpDataFineValidita.Value.ToString("dd/MM/yyyy");
                return clbClassi.CheckedItems.Cast<ClassePrincipale>().Select(c => new ValoriDefaultProposta()
                {
                    Classe = c.Nome,
                    Campo = NomeCampoDataFinVal,
                    Valore = valore,
                    DisplayName = c.DisplayName
                }).ToList();
            }
        }
    }
}
