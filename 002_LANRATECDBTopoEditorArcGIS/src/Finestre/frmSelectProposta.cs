using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using Ionic.Zip;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    /// <summary>
    /// Elenco delle proposte di aggiornamento del repository locale (escluse le chiuse):
    /// quella scelta viene aperta (progetto mxd) e diventa la proposta corrente
    /// </summary>
    public partial class frmSelectProposta : Form
    {
        private PropostaAggiornamento[] _proposte;
        private AddInExtension_EditorDBTopo estensione = null;

        public bool hasProposte
        {
            get { return _proposte != null && _proposte.Length > 0; }
        }

        public frmSelectProposta()
        {
            InitializeComponent();
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            dgvProposte.AutoGenerateColumns = false;
        }

        public bool loadProposteDiAggiornamento()
        {
            // Stato holds the enum's integer code, so closed proposals are filtered out in the
            // query.
            _proposte = LeggiProposte("Stato <> " + (int)StatoProposta.Chiusa);
            if (_proposte == null) return false;
            dgvProposte.DataSource = _proposte;
            return true;
        }

        /// <summary>
        /// Legge le proposte dalla feature class delle proposte del repository locale, ordinate per nome;
        /// null in caso di errore
        /// </summary>
        /// <param name="whereClause">Filtro sulle proposte (null per tutte)</param>
        internal static PropostaAggiornamento[] LeggiProposte(string whereClause)
        {
            try
            {
                string pathRepository = Path.Combine(Properties.Settings.Default.PathRepositoryLocale, Properties.Resources.REPOSITORY_MDB);
                IFeatureWorkspace repository = (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(pathRepository, 0);
                IFeatureClass fcProposte = repository.OpenFeatureClass(Properties.Resources.FEATURE_CLASS_PROPOSTE);
                // A null filter reads every proposal.
                IQueryFilter filtro = null;
                if (whereClause != null)
                {
                    filtro = new QueryFilterClass();
                    filtro.WhereClause = whereClause;
                }

                List<PropostaAggiornamento> proposte = new List<PropostaAggiornamento>();
                foreach (IFeature feature in fcProposte.SearchIter(filtro))
                {
                    Func<string, object> valore = campo => feature.get_Value(feature.Fields.FindField(campo));
                    PropostaAggiornamento prop = new PropostaAggiornamento();
                    prop.ObjectID = feature.OID;
                    prop.Id = valore("ID") as string;
                    prop.Nome = valore("Nome") as string;
                    prop.Descrizione = valore("Descrizione") as string;
                    prop.Note = valore("Nota") as string;
                    // A null Stato or Tipo makes Convert.ToInt32 throw, so one bad record makes
                    // the whole list null.
                    prop.Stato = (StatoProposta)Convert.ToInt32(valore("Stato"));
                    int codiceTipo = Convert.ToInt32(valore("Tipo"));
                    // Single throws when the code matches no configured type, or more than one,
                    // with the same result.
                    prop.Tipo = AddInExtension_EditorDBTopo.Settings.TipiProposta.Single(t => t.Codice == codiceTipo);
                    // The value is compared as text, so a numeric or text field both work, and
                    // null gives false.
                    prop.Ridotta = string.Format("{0}", valore("Ridotta")) == "1";
                    prop.ZonaAggiornamento = feature.Shape;
                    // DataCreazione is required, and a null value throws. DataUltimaModifica is
                    // optional.
                    prop.DataCreazione = (DateTime)valore("DataCreazione");
                    if (valore("DataUltimaModifica") is DateTime)
                        prop.DataUltimaModifica = (DateTime)valore("DataUltimaModifica");
                    int idFonte;
                    // A null ID_FONTE formats as an empty string, fails the parse and leaves
                    // IdFonte unchanged.
                    if (int.TryParse(string.Format("{0}", valore("ID_FONTE")), out idFonte))
                        prop.IdFonte = idFonte;
                    // ripristino di un backup richiesto con il pulsante di ripristino (un solo file .restore)
                    prop.RestoreBackupPending = Directory.Exists(prop.CartellaBackup) && new DirectoryInfo(prop.CartellaBackup).GetFiles("*.restore").Length == 1;
                    proposte.Add(prop);
                }
                return proposte.OrderBy(p => p.Nome).ToArray();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore popolamento elenco proposte di aggiornamento", ex);
                return null;
            }
        }

        private void btnCarica_Click(object sender, EventArgs e)
        {
            // Nothing happens when no row is current.
            if (dgvProposte.CurrentRow == null) return;
            PropostaAggiornamento proposta = (PropostaAggiornamento)dgvProposte.CurrentRow.DataBoundItem;
            try
            {
                // The restore runs before the project check, so a backup can supply a missing mxd.
                if (proposta.RestoreBackupPending)
                    RipristinaBackup(proposta);
                if (!File.Exists(proposta.ProgettoMXD))
                {
                    MessageBox.Show("ATTENZIONE: il progetto della proposta di aggiornamento non è stato trovato:\n" + proposta.ProgettoMXD,
                        "Caricamento proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                proposta.FontePredefinita = LeggiFonte(proposta);

                // l'apertura del documento azzera la proposta corrente dell'estensione
                ArcMap.Application.OpenDocument(proposta.ProgettoMXD);
                estensione.PropostaCorrente = proposta;
                Close();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore caricamento proposta di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il caricamento della proposta di aggiornamento.\n Consultare i log per maggiori dettagli.",
                    "Caricamento proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void dgvProposte_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 for a double click on the column header.
            if (e.RowIndex >= 0) btnCarica_Click(sender, e);
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// La fonte predefinita (ID_FONTE del repository) letta dalla classe FONTE della proposta
        /// </summary>
        private static frmFonti.Fonte LeggiFonte(PropostaAggiornamento proposta)
        {
            // A negative IdFonte means no default source.
            if (proposta.IdFonte < 0) return null;
            IWorkspace workspace = new AccessWorkspaceFactoryClass().OpenFromFile(proposta.WorkspaceClassiEdit, 0);
            IFeatureClass fc = UiUtils.get_feature_class(workspace, "FONTE");
            if (fc == null) return null;
            int iId = fc.FindField("ID_FONTE");
            int iTipo = fc.FindField("TIPO_FONTE");
            // IDs are compared as text, so a numeric or string ID_FONTE field matches either way.
            IFeature fonte = fc.SearchIter().ToList().FirstOrDefault(f => string.Format("{0}", f.get_Value(iId)) == proposta.IdFonte.ToString());
            if (fonte == null) return null;
            return new frmFonti.Fonte() { ID_FONTE = proposta.IdFonte.ToString(), TIPO_FONTE = string.Format("{0}", fonte.get_Value(iTipo)) };
        }

        /// <summary>
        /// Ripristino del backup scelto con il pulsante di ripristino: il file .restore nella cartella dei backup
        /// contiene il nome dello zip, i cui file (progetto e personal geodatabase) sostituiscono quelli della proposta
        /// </summary>
        private static void RipristinaBackup(PropostaAggiornamento proposta)
        {
            // Single throws if the .restore files have changed since the list was read.
            FileInfo fileRipristino = new DirectoryInfo(proposta.CartellaBackup).GetFiles("*.restore").Single();
            // The file names the zip relative to the backup folder. Trim drops a trailing newline.
            string pathBackup = Path.Combine(proposta.CartellaBackup, File.ReadAllText(fileRipristino.FullName).Trim());
            using (ZipFile zip = ZipFile.Read(pathBackup))
            {
                foreach (ZipEntry entry in zip.Where(z => !z.IsDirectory))
                {
                    // Paths inside the zip are dropped. The mxd goes to the main folder and every
                    // other file goes next to the edit mdb, overwriting what is there.
                    string nomeFile = Path.GetFileName(entry.FileName);
                    string cartella = nomeFile.EndsWith(".mxd", StringComparison.OrdinalIgnoreCase) ? proposta.CartellaPrincipale : Path.GetDirectoryName(proposta.PathMdbClassiEdit);
                    using (FileStream fs = File.Create(Path.Combine(cartella, nomeFile)))
                        entry.Extract(fs);
                }
            }
            // The .restore file is deleted only after every entry is extracted. If extraction
            // fails, the restore stays pending and runs again on the next load.
            fileRipristino.Delete();
            proposta.RestoreBackupPending = false;
            UiUtils.log_info("Ripristinato il backup " + pathBackup);
        }
    }
}
