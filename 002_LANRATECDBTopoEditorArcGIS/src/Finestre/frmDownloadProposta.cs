/*
 * Loads an update zone ("proposta") into the editor. The user picks a proposal in state 0 from the
 * local repository and a zip given as an http URL or a local path, then an eight-phase procedure
 * runs on the UI thread. It backs up the proposal, fetches and checks the zip, and unpacks it. It
 * appends the class shapefiles into the proposal's personal geodatabase, rebuilds the template
 * MXD's layers and tables on it in the current map, marks the proposal as downloaded and backs up
 * again. Each phase marks its grid row through the shared counter idxFase, so phases must run in
 * row order; the first failure stops the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using System.IO;
using System.Net;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System.Security.AccessControl;
using Ionic.Zip;
using System.Xml.Linq;
using Path = System.IO.Path;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    public partial class frmDownloadProposta : Form
    {
        public enum Esito { errore = 1, ok = 2 };
        /// <summary>
        /// One row of the progress grid: a fixed description given at construction plus a settable
        /// outcome; popolaElencoOperazioni creates one per phase.
        /// </summary>
        public class Operazione
        {
            private string _descrizione;
            private Esito _esito;

            public string Descrizione { get { return _descrizione; } }
            public Esito Esito { get { return _esito; } set { _esito = value; } }

            public Operazione(string descOperazione)
            {
                _descrizione = descOperazione;
            }
        }

        /// <summary>
        /// The proposal selected in the combo box; every phase of the procedure works on this
        /// object.
        /// </summary>
        private PropostaAggiornamento _proposta;
        /// <summary>
        /// All proposals in state 0 read at load; it stays null when that read fails, which the
        /// Load handler tests.
        /// </summary>
        private PropostaAggiornamento[] _proposte;
        /// <summary>
        /// True only after loadProposteDiAggiornamento has filled _proposte with at least one
        /// proposal; false while it is null or empty.
        /// </summary>
        public bool hasProposte
        {
            get
            {
                if (null == _proposte || _proposte.Length == 0) return false;
                else return true;
            }
        }
        /// <summary>
        /// Starting folder for the zip picker; it moves to the folder of the last chosen file so
        /// the next dialog opens there.
        /// </summary>
        private string m_initialDirectory = Properties.Settings.Default.PathRepositoryLocale;

        /// <summary>
        /// Add-in extension whose PropostaCorrente is set to the downloaded proposal once the
        /// repository record has been updated.
        /// </summary>
        AddInExtension_EditorDBTopo estensione = null;
        /// <summary>
        /// One row per phase, bound to elencoControlli; its order defines which row each idxFase
        /// value refers to.
        /// </summary>
        SortableBindingList<Operazione> listaOperazioni = new SortableBindingList<Operazione>();
        /// <summary>
        /// While true, FormClosing cancels every close attempt; it is set at the start of the
        /// procedure and cleared on each stop and at the end.
        /// </summary>
        bool disableWindowClose = false;
        /// <summary>
        /// Index of the phase row currently running; each phase pre-increments it, so across the
        /// eight phases it goes from -1 up to 7.
        /// </summary>
        int idxFase = -1;
        /// <summary>
        /// The extension is looked up by its add-in ID, and the grid is filled here so it lists
        /// every phase before any run starts.
        /// </summary>
        public frmDownloadProposta()
        {
            InitializeComponent();
            estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            popolaElencoOperazioni();
        }

        #region Eventi UI
        private void frmDownloadProposta_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (disableWindowClose) e.Cancel = true;
        }

        /// <summary>
        /// Fills the source box with the zip chosen in the dialog; a cancelled dialog returns an
        /// empty string and leaves the box as it was.
        /// </summary>
        private void btnPathStrati_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            if (Directory.Exists(txtUrlStrati.Text))
            {
                path = txtUrlStrati.Text;
            }
            path = openZipPath();
            if (path != string.Empty) txtUrlStrati.Text = path;
        }

        /// <summary>
        /// Validates the inputs, asks for confirmation, shows the progress panel and runs the whole
        /// procedure synchronously on the UI thread.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            if (!checkInputs())
                return;
            DialogResult dlgresult = MessageBox.Show("Avviare la procedura di caricamento dati della zona di aggiornamento dal file indicato ?" +
                "\n\nIl caricamento può richiedere alcuni minuti.", "Avviso", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dlgresult != DialogResult.OK)
                return;


            // The panel holding the phase grid and the bar becomes visible only once the user has
            // confirmed.
            pnlElaborazione.Visible = true;

            // The worker handlers are called directly with null arguments, so no BackgroundWorker
            // thread is started; this runs the first four phases and chains to the last four only
            // if all of them succeed.
            backgroundWorker1_DoWork(null, null);
            // whichever step stopped the procedure, the form can be closed again
            disableWindowClose = false;
        }

        /// <summary>
        /// Fills the combo box with the proposals in state 0; on a read failure a warning is shown
        /// and the list stays empty.
        /// </summary>
        private void frmDownloadProposta_Load(object sender, EventArgs e)
        {
            loadProposteDiAggiornamento();
            if (null == _proposte)
            {
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il caricamento dei dati della zona di aggiornamento." +
                    "\nConsultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            foreach (PropostaAggiornamento p in _proposte)
            {
                cbProposte.Items.Add(p);
            }
        }

        /// <summary>
        /// A cleared selection sets _proposta to null, which checkInputs then rejects.
        /// </summary>
        private void cbProposte_SelectedIndexChanged(object sender, EventArgs e)
        {
            _proposta = cbProposte.SelectedItem as PropostaAggiornamento;
        }

        /// <summary>
        /// Adds the eight phase descriptions in execution order; AutoGenerateColumns is off so only
        /// the grid's own columns show, and a null NullValue keeps a status cell blank until a
        /// phase sets its image.
        /// </summary>
        private void popolaElencoOperazioni()
        {
            elencoControlli.AutoGenerateColumns = false;
            elencoControlli.DefaultCellStyle.NullValue = null;

            string desOperazione;
            desOperazione = "Creazione della copia di backup pre-caricamento.";
            listaOperazioni.Add(new Operazione(desOperazione));

            desOperazione = "Download dei dati.";
            listaOperazioni.Add(new Operazione(desOperazione));

            desOperazione = "Estrazione dati del modello a strati.";
            listaOperazioni.Add(new Operazione(desOperazione));

            desOperazione = "Estrazione dati del modello a classi.";
            listaOperazioni.Add(new Operazione(desOperazione));

            desOperazione = "Caricamento delle classi nel personal geodatabase.";
            listaOperazioni.Add(new Operazione(desOperazione));

            desOperazione = "Creazione e caricamento MXD della proposta.";
            listaOperazioni.Add(new Operazione(desOperazione));

            desOperazione = "Memorizzazione della nuova proposta nel repository locale.";
            listaOperazioni.Add(new Operazione(desOperazione));

            desOperazione = "Creazione della copia di backup dei dati caricati.";
            listaOperazioni.Add(new Operazione(desOperazione));

            // Bound after all rows are added, so the grid shows all eight rows from the start.
            elencoControlli.DataSource = listaOperazioni;
        }
        #endregion

        #region Metodi del Form
        /// <summary>
        /// Marks the proposal as Dati_Scaricati in the repository's proposals feature class, with
        /// the current time as last change, inside an edit operation. Returns false with a logged
        /// error and a warning on any failure; on every return the edit operation is stopped first
        /// and the edit session then stopped with its edits saved.
        /// </summary>
        private bool updatePropostaCorrente(PropostaAggiornamento proposta)
        {
            IWorkspace2 repository;
            IWorkspaceEdit repositoryEdit = null;

            try
            {
                // The repository is a personal geodatabase, so it is opened through the Access
                // workspace factory created by type.
                Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                string pathRp = Path.Combine(Properties.Settings.Default.PathRepositoryLocale,
                    Properties.Resources.REPOSITORY_MDB);
                repository = workspaceFactory.OpenFromFile(pathRp, 0) as IWorkspace2;
                repositoryEdit = repository as IWorkspaceEdit;
                // An edit session already open on the workspace is reused instead of being started
                // again; StopEditing(true) in the outer finally closes it either way.
                if (!repositoryEdit.IsBeingEdited()) repositoryEdit.StartEditing(false);
                IFeatureWorkspace repositoryFW = (IFeatureWorkspace)repository;
                IFeatureClass fcProposte = repositoryFW.OpenFeatureClass(Properties.Resources.FEATURE_CLASS_PROPOSTE);

                try
                {
                    repositoryEdit.StartEditOperation();
                    // The feature is found by the ObjectID read at load, so the proposal must come
                    // from loadProposteDiAggiornamento.
                    IFeature feature = fcProposte.GetFeature(_proposta.ObjectID);
                    // The only call shown passes _proposta itself, so the values then written from
                    // proposta are the ones just set here.
                    _proposta.Stato = StatoProposta.Dati_Scaricati;
                    feature.set_Value(feature.Fields.FindField("Stato"), (int)proposta.Stato);
                    _proposta.DataUltimaModifica = DateTime.Now;
                    feature.set_Value(feature.Fields.FindField("DataUltimaModifica"), proposta.DataUltimaModifica);
                    // Store writes the two new values to the table; the return after it still runs
                    // the inner finally and then the outer one.
                    feature.Store();
                    return true;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore creazione feature di una proposta di aggiornamento", ex);
                    MessageBox.Show("ATTENZIONE: errore durante la memorizzazione della proposta di aggiornamento nel database locale." +
                        "\n Consultare i log per maggiori dettagli.", "Download dati della zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                finally
                {
                    repositoryEdit.StopEditOperation();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione proposta di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: errore durante la memorizzazione della proposta di aggiornamento nel database locale." +
                    "\n Consultare i log per maggiori dettagli.", "Download dati della zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // repositoryEdit is null only when opening the workspace failed before the cast,
                // and then there is no session to close.
                if (null != repositoryEdit) repositoryEdit.StopEditing(true);
            }
        }

        /// <summary>
        /// Runs the geoprocessing tool AppendClassiFromSHPToMDB, from the toolbox that
        /// UtilsDBTR.AddEditorToolbox adds. It takes four positional arguments: the class shapefile
        /// folder, the layered-model folder, the target geodatabase path and the debug flag. If
        /// Execute throws, the tool messages are logged, the user is warned and false is returned.
        /// </summary>
        private bool appendShapeToMdb(string dirShape, string pathMdb, string dirStratiOrig)
        {
            IGeoProcessor2 gp = new GeoProcessorClass();
            // History logging follows the GPLogMode setting; AddToResults off keeps the run out of
            // the session's results, and OverwriteOutput lets the tool replace existing outputs.
            gp.LogHistory = Properties.Settings.Default.GPLogMode;
            gp.AddToResults = false;
            gp.OverwriteOutput = true;
            UtilsDBTR.AddEditorToolbox(gp);
            ESRI.ArcGIS.esriSystem.IVariantArray parameters = new ESRI.ArcGIS.esriSystem.VarArrayClass();
            parameters.Add(dirShape);
            parameters.Add(dirStratiOrig);
            parameters.Add(pathMdb);
            // bool.ToString gives "True" or "False", lowered here to "true" or "false" for the
            // tool.
            parameters.Add(Properties.Settings.Default.DebugMode.ToString().ToLower());
            object message = null;
            try
            {
                // timer1 cycles the bar while the tool runs; the finally block turns it off and
                // hides the bar on success and on failure.
                timer1.Enabled = true;
                progressBar1.Minimum = 0;
                progressBar1.Maximum = 100;
                progressBar1.Value = 0;
                progressBar1.Show();
                Application.DoEvents();

                // Execute blocks until the tool ends; the bar is then set to 100 before returning
                // true.
                IGeoProcessorResult results = gp.Execute("AppendClassiFromSHPToMDB", parameters, null);
                if (Properties.Settings.Default.DebugMode)
                {
                    // On success the tool messages are logged only in debug mode; on failure they
                    // are logged every time.
                    UiUtils.log_debug(gp.GetMessages(ref message));
                }
                progressBar1.Value = 100;
                Application.DoEvents();
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nella toolbox", ex);
                string errStr = gp.GetMessages(ref message);
                UiUtils.log_error("Dettaglio: " + errStr);
                MessageBox.Show("ATTENZIONE: errore durante il popolamento del personal geodatabase del modello a classi." +
                    "\nConsultare i log per maggiori dettagli.", "Download dati proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                timer1.Enabled = false;
                progressBar1.Hide();
            }
        }

        /// <summary>
        /// Deletes the downloaded zip and then the unpacked folder with its contents; each deletion
        /// has its own try, so a failure of the first still lets the second run, and failures are
        /// only logged.
        /// </summary>
        private void deleteFromTempDir(string pathZipStratiFile, string pathUnzippedFile)
        {
            try
            {
                File.Delete(pathZipStratiFile);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore cancellazione file zip del modello", ex);
            }
            try
            {
                Directory.Delete(pathUnzippedFile, true);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore cancellazione directory dei dile del modello", ex);
            }
        }

        /// <summary>
        /// Scarica i dati della proposta presenti nel path http in input
        /// </summary>
        private bool downloadDatiPropostaFromHttp(string httpUrl, string targetPath, out string targetFileName, string defaultFileName)
        {
            // The out name is set first so it has a value on every return path; the caller
            // combines it with targetPath to find the saved zip.
            targetFileName = string.Empty;
            try
            {
                string filePath = httpUrl;
                Uri url = new Uri(filePath);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // This first request supplies only the headers and the length; the body is fetched
                // again below through WebClient, so the URL is requested twice.
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                res.Close();
                long fileSize;
                try
                {
                    // The saved name comes from Content-Disposition when present, e.g. attachment;
                    // filename="zona.zip" gives zona.zip; GetFileName drops any folder part in it,
                    // and a header that fails to parse is ignored.
                    string contentDisposition = res.GetResponseHeader("Content-Disposition");
                    if (!string.IsNullOrEmpty(contentDisposition))
                    {
                        System.Net.Mime.ContentDisposition disposition = new System.Net.Mime.ContentDisposition(contentDisposition);
                        targetFileName = Path.GetFileName(disposition.FileName);
                    }
                }
                catch { }
                if (string.IsNullOrEmpty(targetFileName))
                {
                    try
                    {
                        targetFileName = Path.GetFileName(filePath);
                        FileInfo fiFile = new FileInfo(targetFileName);
                    }
                    catch
                    {
                        targetFileName = defaultFileName;
                    }
                }
                // FileMode.Create below replaces a file of the same name already in the download
                // folder.
                string savePath = Path.Combine(targetPath, targetFileName);
                // ContentLength is -1 when the server sends no length.
                fileSize = res.ContentLength;
                long totalRead = 0;
                using (WebClient client = new WebClient())
                {
                    using (Stream input = client.OpenRead(new Uri(filePath)))
                    {
                        using (Stream output = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            int bytesRead = 0;
                            // A response with no length (-1, chunked) or a zero one is read through a
                            // buffer of its own size, and the bar then shows what has arrived.
                            byte[] buffer = new byte[fileSize > 0 ? fileSize : 65536];
                            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, bytesRead);
                                totalRead += bytesRead;
                                double dTotalRead = totalRead;
                                // Dividing by the larger of the announced size and the bytes read
                                // keeps the value at or below 100: with 2,000,000 announced and
                                // 500,000 read the bar shows 25, and with no length every chunk
                                // shows 100.
                                double dFileSize = Math.Max(fileSize, totalRead);
                                double percentDone = dTotalRead / dFileSize;
                                int perc = (int)(percentDone * 100);
                                progressBar1.Value = perc;
                                // DoEvents lets the bar repaint, since the download runs on the UI
                                // thread.
                                Application.DoEvents();

                            }
                            output.Close();
                        }
                        input.Close();
                    }
                }
                return true;
            }
            catch (WebException webEx)
            {
                // WebException, NotSupportedException (an unsupported URI scheme) and any other
                // error are each logged and reported, and all three reach the final return false.
                UiUtils.log_error("Si è verificato un errore durante il download del file.", webEx);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il download dei dati della zona di aggiornamento." +
                    "\n Consultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (NotSupportedException notSupEx)
            {
                UiUtils.log_error("Si è verificato un errore durante il download del file.", notSupEx);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il download dei dati della zona di aggiornamento." +
                    "\n Consultare i log per maggiori dettagli.", "Download dati zona di  aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Si è verificato un errore durante il download del file.", ex);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il download dei dati della proposta di aggiornamento." +
                    "\n Consultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }

        /// <summary>
        /// Local counterpart of the HTTP download: it copies the chosen zip into targetPath under
        /// defaultFileName, replacing an existing copy, and returns false on any failure without
        /// logging or a message.
        /// </summary>
        private bool downloadDatiPropostaFromZip(String pathZip, String targetPath, String defaultFileName)
        {
            string targetFile = Path.Combine(targetPath, defaultFileName);
            try
            {
                File.Copy(pathZip, targetFile, true);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a zip-only file dialog that starts in m_initialDirectory and returns the chosen
        /// path, or an empty string when the user cancels.
        /// </summary>
        private String openZipPath()
        {
            string path = string.Empty;

            OpenFileDialog fileDialog = new OpenFileDialog();

            try
            {
                fileDialog.InitialDirectory = m_initialDirectory;
                fileDialog.Filter = "File compressi (*.zip)|*.zip";
                fileDialog.FilterIndex = 2;
                fileDialog.RestoreDirectory = true;
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    path = fileDialog.FileName;
                    m_initialDirectory = Path.GetDirectoryName(path);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return path;
        }

        /// <summary>
        /// Checks the inputs in order and stops at the first failure with a warning. The repository
        /// path must be configured and is created when missing. A proposal must be selected, its
        /// main folder must exist, and the source box must not be empty.
        /// </summary>
        private bool checkInputs()
        {
            if (string.IsNullOrEmpty(Properties.Settings.Default.PathRepositoryLocale))
            {
                MessageBox.Show("ATTENZIONE: non è stato specificato il percorso del repository locale nel file di configurazione.",
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (!Directory.Exists(Properties.Settings.Default.PathRepositoryLocale))
            {
                try
                {
                    // creaDirectory turns each failure into an Exception whose message is shown to
                    // the user unchanged.
                    creaDirectory(Properties.Settings.Default.PathRepositoryLocale);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Nuova proposta di aggiornamento",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return false;
                }
            }
            if (null == _proposta)
            {
                MessageBox.Show("ATTENZIONE: selezionare una proposta di aggiornamento dall'elenco.",
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // The proposal's main folder must already be in the repository, since all the
            // workspaces the procedure writes to are derived from the proposal.
            if (!Directory.Exists(_proposta.CartellaPrincipale))
            {
                MessageBox.Show("ATTENZIONE: la proposta selezionata non esiste nel repository locale.",
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(txtUrlStrati.Text))
            {
                MessageBox.Show("ATTENZIONE: spexificare l'indirizzo URL o il path locale per il download dei dati del modello a strati.",
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(txtUrlStrati.Text))
            {
                MessageBox.Show("ATTENZIONE: specificare l'indirizzo URL o il path locale per il download dei dati del modello a classi.",
                    "Download dati zona di aggiornamentoa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Creates the folder with any missing parents and turns each failure into a logged error
        /// plus a plain Exception carrying a message for the user. PathTooLongException and
        /// DirectoryNotFoundException derive from IOException, and ArgumentNullException derives
        /// from ArgumentException, so they have to be caught before their base types to get their
        /// own messages.
        /// </summary>
        private void creaDirectory(string dirPath)
        {
            try
            {
                Directory.CreateDirectory(dirPath);
            }
            catch (PathTooLongException ptlEx)
            {
                UiUtils.log_error("Il percorso " + dirPath + " è troppo lungo.", ptlEx);
                throw new Exception("ATTENZIONE: errore durante la creazione della cartella " + dirPath);
            }
            catch (DirectoryNotFoundException dnfEx)
            {
                UiUtils.log_error("Il percorso " + dirPath + " non è valido.", dnfEx);
                throw new Exception("ATTENZIONE: errore durante la creazione della cartella " + dirPath);
            }
            catch (IOException ioEx)
            {
                UiUtils.log_error("Il percorso " + dirPath + " non rappresenta una directory.", ioEx);
                throw new Exception("ATTENZIONE: errore durante la creazione della cartella " + dirPath);
            }
            catch (UnauthorizedAccessException uaEx)
            {
                // This message names the configured repository path, which is the dirPath that
                // checkInputs passes.
                UiUtils.log_error("Non si hanno i privilegi per scrivere in " + Properties.Settings.Default.PathRepositoryLocale, uaEx);
                throw new Exception("ATTENZIONE: non si hanno i privilegi per scrivere in " + Properties.Settings.Default.PathRepositoryLocale);
            }
            catch (ArgumentNullException argNEx)
            {
                UiUtils.log_error("Il percorso non è stato specificato.", argNEx);
                throw new Exception("ATTENZIONE: il percorso non è stato specificato.");
            }
            catch (ArgumentException argEx)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi.", argEx);
                throw new Exception("ATTENZIONE: il percorso contiene caratteri non ammessi.");
            }
            catch (NotSupportedException nsEx)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi (:).", nsEx);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi (:).");
            }

        }

        /// <summary>
        /// Copies sourcePath over destPath and translates exceptions the same way creaDirectory
        /// does; FileNotFoundException is also an IOException and so is caught before it.
        /// </summary>
        private void copiaFile(string sourcePath, string destPath)
        {
            try
            {
                System.IO.File.Copy(sourcePath, destPath, true);
            }
            catch (PathTooLongException ptlEx)
            {
                UiUtils.log_error("Il percorso " + destPath + " è troppo lungo.", ptlEx);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (DirectoryNotFoundException dnfEx)
            {
                UiUtils.log_error("Il percorso " + sourcePath + " o " + destPath + " non sono validi.", dnfEx);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (FileNotFoundException fnfEx)
            {
                UiUtils.log_error("Il file " + sourcePath + " non è stato trovato.", fnfEx);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (IOException ioEx)
            {
                UiUtils.log_error("Si è verificato un errore di scrittura/lettura del file " + sourcePath, ioEx);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (UnauthorizedAccessException uaEx)
            {
                UiUtils.log_error("Non si hanno i privilegi per scrivere il file " + destPath, uaEx);
                throw new Exception("ATTENZIONE: non si hanno i privilegi per scrivere il file " + destPath);
            }
            catch (ArgumentNullException argNEx)
            {
                UiUtils.log_error("Il percorso non è stato specificato.", argNEx);
                throw new Exception("ATTENZIONE: il percorso non è stato specificato.");
            }
            catch (ArgumentException argEx)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi.", argEx);
                throw new Exception("ATTENZIONE: il percorso contiene caratteri non ammessi.");
            }
            catch (NotSupportedException nsEx)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi (:).", nsEx);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi (:).");
            }
        }

        /// <summary>
        /// Extracts every entry of the zip into unpackDirectory, replacing existing files, and sets
        /// the bar to entries done over the total: with 4 entries it shows 25, 50, 75 and 100. An
        /// entry whose path leads outside the folder throws; that case and any other error is
        /// logged and reported, and the method returns false. Entries extracted before the failure
        /// stay on disk.
        /// </summary>
        private bool unzipFile(string zipToUnpack, string unpackDirectory)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipToUnpack))
                {
                    int nItems = zip.Count;
                    int ctlItem = 1;
                    foreach (ZipEntry e in zip)
                    {
                        // Checked before each extraction, so no file from an entry name such as
                        // ..\x.dll is written outside the target folder.
                        if (!isEntryInsideDirectory(unpackDirectory, e.FileName))
                            throw new IOException("Percorso non valido per l'elemento " + e.FileName);
                        e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                        double dItem = ctlItem;
                        double dnItems = nItems;
                        double percentDone = dItem / dnItems;
                        int perc = (int)(percentDone * 100);
                        progressBar1.Value = perc;
                        Application.DoEvents();
                        ctlItem++;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore estrazione dati zona di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante l'estrazione del file " + zipToUnpack + "\nConsultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }

        /// <summary>
        /// Resolves the entry against the base folder and checks that the result still starts with
        /// the base path, ignoring case. The trailing separator added here stops a sibling folder
        /// with a longer name from passing: with base C:\tmp\a, the entry ..\ab\f.txt resolves to
        /// C:\tmp\ab\f.txt, which starts with C:\tmp\a but not with C:\tmp\a\. An empty base means
        /// the current directory.
        /// </summary>
        private static bool isEntryInsideDirectory(string baseDirectory, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads every proposal with Stato = 0 from the repository's proposals feature class,
        /// sorted by name, into _proposte. That field is assigned only after the whole cursor has
        /// been read, so on any error it keeps its earlier value (null at first) and the method
        /// logs and returns false. The cursor is released in every case.
        /// </summary>
        public Boolean loadProposteDiAggiornamento()
        {
            IFeatureCursor featCur = null;
            try
            {
                // The repository version comes from the first Version element of the repository
                // XML file; it stays "?" when the file or the element is missing, and it is copied
                // into each proposal.
                string correntRepositoryVersion = "?";
                string pathRepositoryLocale = Properties.Settings.Default.PathRepositoryLocale;
                string pathTargetRepository = Path.Combine(pathRepositoryLocale,
                    Properties.Resources.NOME_FILE_REPOSITORY);
                if (File.Exists(pathTargetRepository))
                {
                    XDocument xmlRepository = XDocument.Load(pathTargetRepository);
                    XElement rootNode = xmlRepository.Descendants("Version").FirstOrDefault();
                    if (rootNode != null)
                        correntRepositoryVersion = rootNode.Value;
                }

                List<PropostaAggiornamento> proposte = new List<PropostaAggiornamento>();

                Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                string fullpath = Path.Combine(Properties.Settings.Default.PathRepositoryLocale,
                    Properties.Resources.REPOSITORY_MDB);
                IWorkspace2 repository = workspaceFactory.OpenFromFile(fullpath, 0) as IWorkspace2;
                IFeatureWorkspace repositoryFW = (IFeatureWorkspace)repository;
                IFeatureClass fcProposte = repositoryFW.OpenFeatureClass(Properties.Resources.FEATURE_CLASS_PROPOSTE);

                IQueryFilter uQfilter = new QueryFilterClass();
                uQfilter.WhereClause = "Stato = 0";
                IQueryFilterDefinition qfDef = uQfilter as IQueryFilterDefinition;
                // The sort goes in the postfix clause, not in the where clause; the combo box
                // lists proposals in this order.
                qfDef.PostfixClause = "ORDER BY Nome";

                featCur = fcProposte.Search(uQfilter, false);
                IFeature feature;
                while ((feature = featCur.NextFeature()) != null)
                {
                    PropostaAggiornamento prop = new PropostaAggiornamento();
                    prop.ObjectID = (int)feature.get_Value(feature.Fields.FindField("OBJECTID"));
                    prop.Nome = feature.get_Value(feature.Fields.FindField("Nome")) as string;

                    // Single throws when no configured type, or more than one, has the stored
                    // code, and that aborts the whole load.
                    prop.Tipo = AddInExtension_EditorDBTopo.Settings.TipiProposta.Single(t => t.Codice == feature.getValue<int>("Tipo"));

                    // The stored integer is cast straight to StatoProposta, the same mapping
                    // updatePropostaCorrente uses when it writes the state back.
                    prop.Stato = (StatoProposta)((int)feature.get_Value(feature.Fields.FindField("Stato")));
                    if (feature.get_Value(feature.Fields.FindField("Descrizione")) != null)
                        prop.Descrizione = feature.get_Value(feature.Fields.FindField("Descrizione")) as string;
                    if (feature.get_Value(feature.Fields.FindField("Nota")) != null)
                        prop.Note = feature.get_Value(feature.Fields.FindField("Nota")) as string;
                    prop.ZonaAggiornamento = feature.Shape;
                    prop.DataCreazione = (DateTime)feature.get_Value(feature.Fields.FindField("DataCreazione"));
                    if (!string.IsNullOrEmpty(feature.get_Value(feature.Fields.FindField("DataUltimaModifica")) as string))
                        prop.DataUltimaModifica = (DateTime)feature.get_Value(feature.Fields.FindField("DataUltimaModifica"));
                    prop.Id = feature.get_Value(feature.Fields.FindField("ID")) as string;
                    prop.RestoreBackupPending = false;
                    // A restore counts as pending only when the backup folder holds exactly one
                    // .restore file; none or several leave it false.
                    if (Directory.Exists(prop.CartellaBackup))
                        if (new DirectoryInfo(prop.CartellaBackup).GetFiles("*.restore").Length == 1)
                            prop.RestoreBackupPending = true;
                    prop.VersioneRepository = correntRepositoryVersion;
                    // string.Format turns a null value into an empty string, so only a stored
                    // value that prints as 1 gives true.
                    string strVal = string.Format("{0}", feature.get_Value(feature.Fields.FindField("Ridotta")));
                    prop.Ridotta = (strVal == "1");
                    proposte.Add(prop);
                }
                _proposte = proposte.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore popolamento elenco proposte di aggiornamento", ex);
                return false;
            }
            finally
            {
                if (null != featCur) ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(featCur);
            }
        }

        /// <summary>
        /// Rebuilds the template MXD's content on the proposal's personal geodatabase in the
        /// current ArcMap map, then saves that map as the proposal's MXD. Layers are rebound to the
        /// feature classes of the same name in mdbProposta and standalone tables to its tables,
        /// then relationships are rebuilt against the map's objects. Any failure is logged and
        /// reported, and the method returns false.
        /// </summary>
        private bool createAndLoadNewMxd(string mdbProposta)
        {
            IMapDocument mxdMasterTemplate = null;
            // The previous cursor is kept so the finally block can restore it whatever the
            // outcome.
            System.Windows.Forms.Cursor cursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                mxdMasterTemplate = new MapDocumentClass();
                // open master template
                mxdMasterTemplate.Open(System.IO.Path.Combine(Properties.Settings.Default.PathRepositoryLocale, Properties.Resources.TEMPLATE_MXD_CLASSI_NAME), "");
                Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                IWorkspace2 mdbProp = workspaceFactory.OpenFromFile(mdbProposta, 0) as IWorkspace2;
                IFeatureWorkspace mdbPropFW = (IFeatureWorkspace)mdbProp;

                // Only the first map of the template is used.
                IMap masterMap = mxdMasterTemplate.get_Map(0);
                // get layer count
                int layerCount = masterMap.LayerCount;
                // create layer array
                ILayer[] layers = new ILayer[layerCount];
                // populate layer array
                IEnumLayer enumLayer = masterMap.get_Layers(null, false);
                // get_Layers with a null UID and recursive false returns the top-level layers
                // only, the same set LayerCount counts, so the array is filled exactly.
                enumLayer.Reset();
                ILayer layer = enumLayer.Next();
                int i = 0;
                while (layer != null)
                {
                    // The layer named as LayerGroupACI is kept as the template's own layer and not
                    // rebound; every other layer is replaced by a new one on mdbProposta,
                    // recursing into groups.
                    if (!(layer.Name.Equals(Properties.Settings.Default.LayerGroupACI)))
                    {
                        if (layer is ICompositeLayer)
                            manageCompositeLayer(ref layer, mdbPropFW);
                        else
                            manageSimpleLayer(ref layer, mdbPropFW);
                    }
                    layers[i] = layer;
                    i++;
                    layer = enumLayer.Next();
                }
                // changed layer add sequence to preserve the layer ordering
                var reverseLayerList = layers.Reverse();
                // AddLayer puts each new layer on top, so adding in reverse keeps the template
                // order: for template A, B, C the adds are C, B, A and A ends on top.
                System.Collections.IEnumerator enumerator = reverseLayerList.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    ILayer pLayer = enumerator.Current as ILayer;
                    ArcMap.Document.FocusMap.AddLayer(pLayer);
                }

                // Tables are added before relationships are rebuilt, because the rebuild looks up
                // destination tables by name in the focus map.
                IStandaloneTableCollection focusStandaloneTableCollection = ArcMap.Document.FocusMap as IStandaloneTableCollection;
                IStandaloneTableCollection masterMapTableCollection = masterMap as IStandaloneTableCollection;
                i = 0;
                while (i < masterMapTableCollection.StandaloneTableCount)
                {
                    try
                    {
                        IStandaloneTable masterTable = masterMapTableCollection.get_StandaloneTable(i);
                        // A template table with no table of the same name in the proposal
                        // geodatabase throws and is skipped, as is any other failure for that
                        // table.
                        ITable tablePropostaMdb = mdbPropFW.OpenTable(masterTable.Name);
                        IStandaloneTable newTable = new StandaloneTableClass();
                        newTable.Name = masterTable.Name;
                        newTable.Table = tablePropostaMdb;
                        IDisplayString displayString = newTable as IDisplayString;
                        // The display expression and whether it is simple are copied from the
                        // template table.
                        displayString.ExpressionProperties.Expression = ((IDisplayString)masterTable).ExpressionProperties.Expression;
                        displayString.ExpressionProperties.IsExpressionSimple = ((IDisplayString)masterTable).ExpressionProperties.IsExpressionSimple;
                        // The template's relationship classes are attached unchanged;
                        // RelationTable later replaces them with ones bound to the new data.
                        CopyRelationTable(masterTable, newTable);
                        focusStandaloneTableCollection.AddStandaloneTable(newTable);
                    }
                    catch (Exception) { }
                    ++i;
                }

                // A second pass over the same reversed layers runs once every layer and table is
                // in the map, so relationship destinations can be found there.
                enumerator = reverseLayerList.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    ILayer pLayer = enumerator.Current as ILayer;
                    if (pLayer is ICompositeLayer)
                        RelationCompositeLayer(pLayer); else
                        RelationSimpleLayer(pLayer);
                }

                IStandaloneTableCollection tableCollection;
                tableCollection = ArcMap.Document.FocusMap as IStandaloneTableCollection;
                // Covers every standalone table in the focus map, including any that were there
                // before this load.
                for (int i1 = 0; i1 < tableCollection.StandaloneTableCount; i1++)
                {
                    IStandaloneTable table = tableCollection.get_StandaloneTable(i1);
                    RelationTable(table);
                }

                // Zooms the view to the envelope of the proposal's update zone geometry.
                ArcMap.Document.ActiveView.Extent = _proposta.ZonaAggiornamento.Envelope;

                UiUtils.refresh_view(ArcMap.Document);
                // A map with no spatial reference counts as different, so the question is asked in
                // that case too.
                if (!CompareSpatialRefs(ArcMap.Document.FocusMap.SpatialReference, masterMap.SpatialReference))
                {
                    System.Text.StringBuilder updQry = new System.Text.StringBuilder();
                    updQry.Append("ATTENZIONE: il sistema di riferimento della mappa è ");
                    if (ArcMap.Document.FocusMap.SpatialReference == null)
                        updQry.AppendLine("non definito.");
                    else
                        updQry.AppendLine(ArcMap.Document.FocusMap.SpatialReference.Name);
                    updQry.Append("Per l'editing conviene utilizzare il sistema di riferimento nativo dei dati ");
                    updQry.AppendLine(masterMap.SpatialReference.Name);
                    updQry.Append("Impostare il sistema di riferimento della mappa ?");
                    // The timer is paused while the modal question is open and started again after
                    // it.
                    timer1.Enabled = false;
                    DialogResult updRes = MessageBox.Show(updQry.ToString(), "Download dati zona di aggiornamento",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (updRes == DialogResult.Yes)
                    {
                        // Choosing yes copies the template's spatial reference, map units and
                        // distance units to the current map.
                        ArcMap.Document.FocusMap.SpatialReference = masterMap.SpatialReference;
                        ArcMap.Document.FocusMap.MapUnits = masterMap.MapUnits;
                        ArcMap.Document.FocusMap.DistanceUnits = masterMap.DistanceUnits;
                    }

                    timer1.Enabled = true;
                }


                // Relative paths are set before saving, so the saved MXD refers to its data
                // relative to its own location.
                ArcMap.Document.RelativePaths = true;
                ArcMap.Application.SaveAsDocument(_proposta.ProgettoMXD, false);
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nel caricamento dei layer in mappa", ex);
                MessageBox.Show("ATTENZIONE: errore durante il caricamento del template." +
                    "\nConsultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // The template document is closed here when it was created, after its layer
                // objects have been moved into the current map.
                if (null != mxdMasterTemplate) mxdMasterTemplate.Close();
                this.Cursor = cursor;
            }

        }
        /// <summary>
        /// Copies name, scale range and visibility from the template layer, then the renderer
        /// through AddInButton_RicercaAtti.CopyRenderer on both layers taken as IGeoFeatureLayer.
        /// </summary>
        private void CopyLayerAttributes(ILayer destination, ILayer source)
        {
            destination.Name = source.Name;
            destination.MaximumScale = source.MaximumScale;
            destination.MinimumScale = source.MinimumScale;
            destination.Visible = source.Visible;

            IGeoFeatureLayer destGeoLayer = destination as IGeoFeatureLayer;
            IGeoFeatureLayer sourceGeoLayer = source as IGeoFeatureLayer;

            AddInButton_RicercaAtti.CopyRenderer(sourceGeoLayer, ref destGeoLayer);
        }

        /// <summary>
        /// Builds a new feature layer on the dataset of the same name in the proposal database,
        /// with the template layer's attributes, then the caller's reference is replaced by it.
        /// </summary>
        private void manageSimpleLayer(ref ILayer pLayer, IFeatureWorkspace mdbClassi)
        {
            IFeatureLayer newLayer = new FeatureLayerClass();
            // The template feature class's dataset name is the name looked up in the proposal
            // geodatabase; a missing class throws and aborts createAndLoadNewMxd.
            newLayer.FeatureClass = mdbClassi.OpenFeatureClass(((IDataset)((IFeatureLayer)pLayer).FeatureClass).Name);
            CopyLayerAttributes(newLayer, pLayer);
            pLayer = newLayer;
        }

        /// <summary>
        /// Builds a new group layer with the template group's name, expanded state and visibility.
        /// It fills the group with rebuilt copies of the children in their order, recursing into
        /// nested groups, and then replaces the caller's reference with the new group.
        /// </summary>
        private void manageCompositeLayer(ref ILayer pLayer, IFeatureWorkspace mdbClassi)
        {
            IGroupLayer newCompositeLayer = new GroupLayerClass();
            newCompositeLayer.Name = pLayer.Name;
            newCompositeLayer.Expanded = (pLayer as IGroupLayer).Expanded;
            newCompositeLayer.Visible = pLayer.Visible;
            ICompositeLayer composite = pLayer as ICompositeLayer;
            int count = composite.Count;
            for (int i = 0; i < count; i++)
            {
                // Get the layer in the composite layer.
                ILayer aLayer = composite.get_Layer(i);
                if (aLayer is ICompositeLayer)
                {
                    manageCompositeLayer(ref aLayer, mdbClassi);
                }
                else
                    manageSimpleLayer(ref aLayer, mdbClassi);
                newCompositeLayer.Add(aLayer);
            }
            pLayer = newCompositeLayer;
        }

        /// <summary>
        /// Walks a group layer depth first and rebuilds the relationships of every non-group layer
        /// inside it.
        /// </summary>
        private void RelationCompositeLayer(ILayer pLayer)
        {
            ICompositeLayer composite = pLayer as ICompositeLayer;
            int count = composite.Count;
            for (int i = 0; i < count; i++)
            {
                // Get the layer in the composite layer.
                ILayer aLayer = composite.get_Layer(i);
                if (aLayer is ICompositeLayer)
                {
                    RelationCompositeLayer(aLayer);
                }
                else
                    RelationSimpleLayer(aLayer);
            }
        }

        /// <summary>
        /// Replaces each relationship class on the layer with an in-memory one. Its origin is the
        /// layer's feature class and its destination is the map's table or feature class with the
        /// same dataset name. Keys, labels and cardinality come from the old class, and the name is
        /// the forward label followed by the backward one, so "ha" and "di" give "hadi". A failure
        /// on one class skips to the next.
        /// </summary>
        private void RelationSimpleLayer(ILayer pLayer)
        {
            IRelationshipClassCollectionEdit relCollEditLyr = (IRelationshipClassCollectionEdit)pLayer;
            IRelationshipClassCollection relCollLyr = (IRelationshipClassCollection)pLayer;
            IEnumRelationshipClass origRels = relCollLyr.RelationshipClasses;
            IRelationshipClass origRel = origRels.Next();

            while (origRel != null)
            {
                try
                {
                    IMap map = ArcMap.Document.FocusMap;

                    relCollEditLyr.RemoveRelationshipClass(origRel);

                    IObjectClass origin = ((IFeatureLayer)pLayer).FeatureClass;
                    IObjectClass dest = null;

                    // A feature class destination also passes the ITable test; the IFeatureClass
                    // check after it then sets dest from the map's feature classes.
                    if (origRel.DestinationClass is ITable)
                        dest = (IObjectClass)UiUtils.get_standalone_table(ref map, ((IDataset)origRel.DestinationClass).Name);

                    if (origRel.DestinationClass is IFeatureClass)
                        dest = UiUtils.get_feature_class(map, ((IDataset)origRel.DestinationClass).Name);

                    IMemoryRelationshipClassFactory memRelClsFty = new MemoryRelationshipClassFactoryClass();

                    // The old origin primary key and origin foreign key are reused as the key pair
                    // linking the new origin and destination.
                    IRelationshipClass rel = memRelClsFty.Open(origRel.ForwardPathLabel + origRel.BackwardPathLabel, origin, origRel.OriginPrimaryKey, dest, origRel.OriginForeignKey, origRel.ForwardPathLabel, origRel.BackwardPathLabel, origRel.Cardinality);
                    relCollEditLyr.AddRelationshipClass(rel);
                    origRel = origRels.Next();
                }
                catch (Exception ex)
                {
                    origRel = origRels.Next();
                }
            }
        }

        /// <summary>
        /// Attaches each relationship class of the template table to the new table unchanged; a
        /// class that cannot be added is skipped.
        /// </summary>
        private void CopyRelationTable(IStandaloneTable oldTable, IStandaloneTable newTable)
        {
            IRelationshipClassCollectionEdit relCollEditLyr = (IRelationshipClassCollectionEdit)oldTable;
            IRelationshipClassCollection relCollLyr = (IRelationshipClassCollection)oldTable;
            IEnumRelationshipClass origRels = relCollLyr.RelationshipClasses;
            IRelationshipClass origRel = origRels.Next();

            while (origRel != null)
            {
                try
                {
                    IRelationshipClassCollectionEdit relCollEntityClass = (IRelationshipClassCollectionEdit)newTable;
                    relCollEntityClass.AddRelationshipClass(origRel);
                    origRel = origRels.Next();
                }
                catch (Exception ex)
                {
                    origRel = origRels.Next();
                }
            }
        }

        /// <summary>
        /// Same rebuild as RelationSimpleLayer, with the standalone table's own table as the
        /// origin.
        /// </summary>
        private void RelationTable(IStandaloneTable table)
        {
            IRelationshipClassCollectionEdit relCollEditLyr = (IRelationshipClassCollectionEdit)table;
            IRelationshipClassCollection relCollLyr = (IRelationshipClassCollection)table;
            IEnumRelationshipClass origRels = relCollLyr.RelationshipClasses;
            IRelationshipClass origRel = origRels.Next();

            while (origRel != null)
            {
                try
                {
                    IMap map = ArcMap.Document.FocusMap;

                    relCollEditLyr.RemoveRelationshipClass(origRel);

                    IObjectClass origin = (IObjectClass)table.Table;
                    IObjectClass dest = null;

                    if (origRel.DestinationClass is ITable)
                        dest = (IObjectClass)UiUtils.get_standalone_table(ref map, ((IDataset)origRel.DestinationClass).Name);

                    if (origRel.DestinationClass is IFeatureClass)
                        dest = UiUtils.get_feature_class(map, ((IDataset)origRel.DestinationClass).Name);

                    IMemoryRelationshipClassFactory memRelClsFty = new MemoryRelationshipClassFactoryClass();

                    IRelationshipClass rel = memRelClsFty.Open(origRel.ForwardPathLabel + origRel.BackwardPathLabel, origin, origRel.OriginPrimaryKey, dest, origRel.OriginForeignKey, origRel.ForwardPathLabel, origRel.BackwardPathLabel, origRel.Cardinality);
                    relCollEditLyr.AddRelationshipClass(rel);
                    origRel = origRels.Next();
                }
                catch (Exception ex)
                {
                    origRel = origRels.Next();
                }
            }
        }
        /// <summary>
        /// method to compare spatial references
        /// </summary>
        /// <param name="sourceSR">ISpatialReference</param>
        /// <param name="targetSR">ISpatialReference</param>
        /// <returns>True or False for the match</returns>
        public Boolean CompareSpatialRefs(ISpatialReference sourceSR, ISpatialReference targetSR)
        {
            ESRI.ArcGIS.esriSystem.IClone cloneSource;
            ESRI.ArcGIS.esriSystem.IClone cloneTarget;

            //See if the SR is defined.
            if (sourceSR == null)
            {
                // An undefined source reference is reported as not matching, which makes the
                // caller offer the template's reference.
                return false;
            }

            //cast to IClone and get SR properties
            cloneSource = sourceSR as ESRI.ArcGIS.esriSystem.IClone;
            cloneTarget = targetSR as ESRI.ArcGIS.esriSystem.IClone;

            //See if the SRs are equal.
            if (!cloneSource.IsEqual(cloneTarget))
            {
                return false;
            }
            return true;
        }

        #endregion
        #region Eventi Worker e Timer
        /// <summary>
        /// Advances the bar by one on each tick and wraps to 0 once it reaches 100, so the bar
        /// keeps moving during steps with no measurable progress.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (progressBar1.Value >= 100)
                progressBar1.Value = 0;
            else
                progressBar1.Value += 1;
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the first four phases: backup before loading, fetching the zip, unpacking the
        /// layered model and moving the class files. Each phase selects its row and shows the
        /// running image. On failure a phase sets the error image and returns; after the last
        /// phase, backgroundWorker1_RunWorkerCompleted is called directly for the other four.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            disableWindowClose = true;
            // Reset so the first pre-increment points at row 0.
            idxFase = -1;

            // The zip is fetched into the proposal's download folder, which is created when
            // missing.
            string dirTargetPath = _proposta.CartellaDownload;

            string downloadFileName = string.Empty;
            string pathZipStratiFile = string.Empty;
            string zipStratiFilename = string.Empty;
            bool esitoOp;

            if (!Directory.Exists(dirTargetPath))
                Directory.CreateDirectory(dirTargetPath);

            #region creazione backup pre-popolamento
            elencoControlli.Rows[++idxFase].Selected = true;
            // Application.DoEvents after each status change lets the grid repaint, since all work
            // runs on the UI thread.
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();
            try
            {
                AddInButton_CreaBackup btn = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInButton_CreaBackup>(ThisAddIn.IDs.AddInButton_CreaBackup);
                if (null == btn) throw new Exception("Impossibile trovare il pulsante per la creazione dei backup");
                // A failed backup stops the procedure before any data is touched.
                btn.CreaBackup(_proposta, "backup_precaricamento", true, true);
            }
            catch (Exception ex)
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                MessageBox.Show("Non è stato possibile creare la copia di backup dei dati pre-caricamento" +
                    "\nperchè si è verificato il seguente errore:\n" + ex.ToString(),
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();

            #endregion
            elencoControlli.Rows[++idxFase].Selected = true;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();
            // Any source that starts with http, ignoring case and surrounding spaces, is
            // downloaded; anything else is treated as a local zip path.
            if (txtUrlStrati.Text.Trim().ToLower().StartsWith("http"))
            {
                // Backslashes become slashes so that a URL typed with Windows separators still
                // parses.
                pathZipStratiFile = txtUrlStrati.Text.Trim().Replace(@"\", "/"); ;
                esitoOp = downloadDatiPropostaFromHttp(pathZipStratiFile, dirTargetPath, out downloadFileName, "PrenotazioneStrati.zip");
                if (!esitoOp)
                {
                    elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                    return;
                }
            }
            else
            {
                // The local file keeps its name in the download folder: C:\dati\zona.zip is copied
                // there as zona.zip.
                downloadFileName = txtUrlStrati.Text.Substring(txtUrlStrati.Text.LastIndexOf(@"\") + 1);
                esitoOp = downloadDatiPropostaFromZip(txtUrlStrati.Text, dirTargetPath, downloadFileName);
                if (!esitoOp)
                {
                    elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                    return;
                }
            }
            // Both branches leave the zip at the download folder combined with the name they
            // chose.
            pathZipStratiFile = Path.Combine(dirTargetPath, downloadFileName);

            string idProposta = _proposta.Id;
            // The archive is checked before anything is unpacked, so a zip for another proposal
            // stops the procedure at this phase.
            if (!verificaIdProposta(idProposta, pathZipStratiFile))
            {
                MessageBox.Show("Impossibile completare l'operazione di download, la proposta selezionata non corrisponde a quella scaricata", "Download Proposta", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                return;
            }

            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();
            #region estrazione dati strati
            elencoControlli.Rows[++idxFase].Selected = true;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();


            zipStratiFilename = _proposta.WorkspaceStratiOrig;
            // The whole archive is unpacked into the proposal's original layered-model workspace.
            esitoOp = unzipFile(pathZipStratiFile, zipStratiFilename);
            if (!esitoOp)
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                return;
            }
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();

            #endregion

            #region estrazione dati classi
            elencoControlli.Rows[++idxFase].Selected = true;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();
            DirectoryInfo di = new DirectoryInfo(zipStratiFilename);
            // The first subfolder of the unpacked data whose name contains "class" is used; with
            // none, the phase fails.
            DirectoryInfo[] subDirs = di.GetDirectories("*class*");
            if (subDirs.Length == 0)
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                MessageBox.Show("Non è stata trovata la sotto-cartella 'classi' nella cartella\n" + di.FullName,
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                string targetDir = _proposta.WorkspaceClassiOrig;
                // Only the files directly in that folder are moved into the original class
                // workspace; a file of the same name already there makes MoveTo throw, which ends
                // the phase.
                foreach (FileInfo fi in subDirs[0].GetFiles())
                {
                    fi.MoveTo(Path.Combine(targetDir, fi.Name));
                }
            }
            catch (Exception ex)
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                string targetDir = _proposta.WorkspaceClassiOrig;
                MessageBox.Show("Errore in spostamento dei file delle classi nella cartella\n" + targetDir +
                    "\nperchè si è verificato il seguente errore:\n" + ex.ToString(),
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                UiUtils.log_error("Errore in spostamento dei file delle classi nella cartella " + targetDir, ex);
                return;
            }
            try
            {
                // The emptied folder is then removed together with anything still inside it.
                subDirs[0].Delete(true);
            }
            catch (Exception ex)
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                MessageBox.Show("Errore in cancellazione della cartella\n" + subDirs[0] +
                    "\nperchè si è verificato il seguente errore:\n" + ex.ToString(),
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                UiUtils.log_error("Errore in cancellazione della cartella originale delle classi  " + subDirs[0].FullName, ex);
                return;
            }
            #endregion

            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();

            // Reached only when all four phases above succeeded.
            backgroundWorker1_RunWorkerCompleted(null, null);
        }

        /// <summary>
        /// Metodo per la verifica dell'id della proposta scaricata con quella presente nel repository
        /// </summary>

        private bool verificaIdProposta(string idProposta, string pathZipFile)
        {
            // Returns true only when the zone shapefile in the zip carries this proposal's ID in
            // ID_PROPOST, or the literal 9999999, which is accepted for any proposal; every other
            // outcome, thrown or not, gives false.
            bool esito = false;
            var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The extraction folder is named after the current time to the second under the user's
            // temp folder, and is reused when it already exists.
            var tempDir = Path.Combine(Path.GetTempPath(), timestamp);

            try
            {
                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);

                using (var zip = ZipFile.Read(pathZipFile))
                {
                    // SingleOrDefault throws when two entries end with the same name, and the
                    // catch below turns that into false.
                    var entryDbf = zip.SingleOrDefault(e => e.FileName.ToLower().EndsWith("dt_zona_aggiornamento.dbf"));
                    var entryPrj = zip.SingleOrDefault(e => e.FileName.ToLower().EndsWith("dt_zona_aggiornamento.prj"));
                    var entryShp = zip.SingleOrDefault(e => e.FileName.ToLower().EndsWith("dt_zona_aggiornamento.shp"));
                    var entryShx = zip.SingleOrDefault(e => e.FileName.ToLower().EndsWith("dt_zona_aggiornamento.shx"));

                    if (entryDbf == null || entryPrj == null || entryShp == null || entryShx == null)
                    {
                        UiUtils.log_error("Impossibile trovare i file necessari alla verifica dell'id per la proposta scaricata");
                        return false;
                    }

                    // Same containment check as in unzipFile, run before any of the four files is
                    // written.
                    if (!isEntryInsideDirectory(tempDir, entryDbf.FileName) || !isEntryInsideDirectory(tempDir, entryPrj.FileName) ||
                        !isEntryInsideDirectory(tempDir, entryShp.FileName) || !isEntryInsideDirectory(tempDir, entryShx.FileName))
                    {
                        UiUtils.log_error("Percorso non valido per i file necessari alla verifica dell'id per la proposta scaricata");
                        return false;
                    }

                    entryDbf.Extract(tempDir);
                    entryPrj.Extract(tempDir);
                    entryShp.Extract(tempDir);
                    entryShx.Extract(tempDir);
                }

                // The shapefile is opened from a zona subfolder, so the four entries are expected
                // under a folder of that name in the archive; otherwise the open fails and the
                // check returns false.
                tempDir = Path.Combine(tempDir, "zona");

                Type factoryType = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                IWorkspace workspace = workspaceFactory.OpenFromFile(tempDir, 0);
                IFeatureWorkspace fWorkspace = workspace as IFeatureWorkspace;
                IFeatureClass fc = fWorkspace.OpenFeatureClass("dt_zona_aggiornamento");

                if (fc == null)
                {
                    UiUtils.log_error("Impossibile aprire i file necessari alla verifica dell'id per la proposta scaricata");
                    return false;
                }

                // The first feature the search returns is the one checked; an empty shapefile
                // gives false.
                var feature = fc.SearchIter(null, false).FirstOrDefault();
                if (feature == null)
                {
                    UiUtils.log_error("Impossibile trovare lo shape necessario alla verifica dell'id per la proposta scaricata");
                    return false;
                }

                var index = feature.Fields.FindField("ID_PROPOST");
                var value = feature.get_Value(index);
                // The field value is compared as text against both accepted values.
                esito = value.ToString() == "9999999" || value.ToString() == idProposta;

                fWorkspace = null;
                workspace = null;
                workspaceFactory = null;
                factoryType = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di verifica id proposta scaricata", ex);
            }

            return esito;
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs the last four phases: appending the classes into the proposal geodatabase, building
        /// and saving the MXD, updating the repository record and the backup after loading. Each
        /// failure marks its row, clears disableWindowClose and returns; success shows a message
        /// and closes the form.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            #region caricamento classi in mdb proposta
            elencoControlli.Rows[++idxFase].Selected = true;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();
            string workspaceClassiOrig = _proposta.WorkspaceClassiOrig;
            // WorkspaceClassiEdit is the geodatabase the tool fills, and the MXD is then built on
            // it.
            string pathMdb = _proposta.WorkspaceClassiEdit;
            string workspaceStratiOrig = _proposta.WorkspaceStratiOrig;
            if (!appendShapeToMdb(workspaceClassiOrig, pathMdb, workspaceStratiOrig))
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                disableWindowClose = false;
                return;
            }
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();
            #endregion

            #region creazione e caricamento mxd
            elencoControlli.Rows[++idxFase].Selected = true;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();
            // The map is rebuilt only after the geodatabase has been filled, since every layer and
            // table is opened from it.
            if (!createAndLoadNewMxd(pathMdb))
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                disableWindowClose = false;
                return;
            }
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();
            #endregion

            #region update proposta
            elencoControlli.Rows[++idxFase].Selected = true;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();
            // The proposal is marked as downloaded only after its MXD has been saved.
            if (!updatePropostaCorrente(_proposta))
            {
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                disableWindowClose = false;
                return;
            }
            // The extension switches to this proposal only after its repository record has been
            // updated.
            estensione.PropostaCorrente = _proposta;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();

            #endregion
            #region creazione backup post-popolamento
            elencoControlli.Rows[++idxFase].Selected = true;
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_running;
            Application.DoEvents();
            try
            {
                AddInButton_CreaBackup btn = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInButton_CreaBackup>(ThisAddIn.IDs.AddInButton_CreaBackup);
                if (null == btn) throw new Exception("Impossibile trovare il pulsante per la creazione dei backup");
                // The label and flags differ from the backup taken before loading; a failure here
                // is reported as a partial success, because the data is already loaded.
                btn.CreaBackup(_proposta, "backup_iniziale_proposta", false, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("I dati della zona di aggiornamento sono stati caricati correttamente." +
                    "\nTuttavia non è stato possibile creare la copia di backup dei dati originali" +
                    "\nperchè si è verificato il seguente errore:\n" + ex.ToString(),
                    "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_error;
                disableWindowClose = false;
                return;
            }
            elencoControlli.Rows[idxFase].Cells[0].Value = Properties.Resources.validazione_ok;
            elencoControlli.Rows[idxFase].Selected = false;
            Application.DoEvents();
            #endregion

            MessageBox.Show("I dati della zona di aggiornamento sono stati caricati correttamente.",
                "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Cleared before Close, otherwise FormClosing would cancel it.
            disableWindowClose = false;
            Close();
        }
        #endregion


    }
}
