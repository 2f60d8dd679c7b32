using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    /// <summary>
    /// Elenco di tutte le proposte di aggiornamento del repository locale: quelle selezionate vengono
    /// eliminate dalla feature class delle proposte insieme alla loro cartella
    /// </summary>
    public partial class frmEliminaProposte : Form
    {
        private PropostaAggiornamento[] _proposte;
        private AddInExtension_EditorDBTopo estensione = null;

        public bool hasProposte
        {
            get { return _proposte != null && _proposte.Length > 0; }
        }

        public frmEliminaProposte()
        {
            InitializeComponent();
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            dgvProposte.AutoGenerateColumns = false;
        }

        public bool loadProposteDiAggiornamento()
        {
            _proposte = frmSelectProposta.LeggiProposte(null);
            if (_proposte == null) return false;
            dgvProposte.DataSource = _proposte;
            return true;
        }

        private void btnElimina_Click(object sender, EventArgs e)
        {
            // DataSource is the proposal array, so each selected row's DataBoundItem is a
            // PropostaAggiornamento.
            List<PropostaAggiornamento> selezionate = dgvProposte.SelectedRows.Cast<DataGridViewRow>().Select(r => (PropostaAggiornamento)r.DataBoundItem).ToList();
            if (selezionate.Count == 0) return;
            // la proposta caricata non si elimina: il suo progetto e i suoi dati sono aperti
            PropostaAggiornamento corrente = estensione.PropostaCorrente;
            // The warning appears only if the loaded proposal was among those selected, and the
            // other selected proposals are still deleted.
            if (corrente != null && selezionate.RemoveAll(p => p.Id == corrente.Id) > 0)
                MessageBox.Show("ATTENZIONE: la proposta di aggiornamento attualmente caricata non può essere eliminata.",
                    "Eliminazione proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Nothing is left when the only selected row was the loaded proposal.
            if (selezionate.Count == 0) return;
            if (MessageBox.Show("Eliminare definitivamente le proposte di aggiornamento selezionate e tutti i loro dati?\n\n" + string.Join("\n", selezionate.Select(p => p.Nome)),
                "Eliminazione proposta", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            if (!EliminaProposte(selezionate))
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante l'eliminazione delle proposte di aggiornamento.\n Consultare i log per maggiori dettagli.",
                    "Eliminazione proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // The list is reloaded even after a failure, so the grid shows what actually remains.
            // A failed reload also counts as no proposals, and the form closes.
            loadProposteDiAggiornamento();
            if (!hasProposte) Close();
        }

        private void btnChiudi_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancella le proposte dal repository locale e poi le loro cartelle
        /// </summary>
        private bool EliminaProposte(List<PropostaAggiornamento> proposte)
        {
            IWorkspaceEdit wsEdit = null;
            try
            {
                string pathRepository = Path.Combine(Properties.Settings.Default.PathRepositoryLocale, Properties.Resources.REPOSITORY_MDB);
                IWorkspace repository = new AccessWorkspaceFactoryClass().OpenFromFile(pathRepository, 0);
                wsEdit = (IWorkspaceEdit)repository;
                // An edit session already open on the repository is reused instead of starting a
                // second one.
                if (!wsEdit.IsBeingEdited()) wsEdit.StartEditing(false);
                IFeatureClass fcProposte = ((IFeatureWorkspace)repository).OpenFeatureClass(Properties.Resources.FEATURE_CLASS_PROPOSTE);
                // All deletions form one edit operation. If any GetFeature fails, the operation is
                // still closed and the catch discards the whole session, so no record is deleted.
                wsEdit.StartEditOperation();
                try
                {
                    foreach (PropostaAggiornamento proposta in proposte)
                        fcProposte.GetFeature(proposta.ObjectID).Delete();
                }
                finally
                {
                    wsEdit.StopEditOperation();
                }
                wsEdit.StopEditing(true);
                // Once the session is saved, clearing wsEdit stops the catch from trying to
                // discard it.
                wsEdit = null;

                // Folders are removed only after the records are committed. A folder that fails is
                // logged and the rest are still tried, but the result is false.
                bool ok = true;
                foreach (PropostaAggiornamento proposta in proposte)
                {
                    try
                    {
                        // A missing folder counts as already deleted.
                        if (Directory.Exists(proposta.CartellaPrincipale))
                            Directory.Delete(proposta.CartellaPrincipale, true);
                        UiUtils.log_info("Eliminata la proposta di aggiornamento " + proposta.Nome);
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore eliminazione cartella della proposta " + proposta.CartellaPrincipale, ex);
                        ok = false;
                    }
                }
                return ok;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore eliminazione proposte di aggiornamento", ex);
                if (wsEdit != null) wsEdit.StopEditing(false);
                return false;
            }
        }
    }
}
