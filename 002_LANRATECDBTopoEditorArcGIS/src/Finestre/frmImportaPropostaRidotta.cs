/*
 * Imports a zipped proposal archive chosen by the user into the local repository, showing progress
 * through a five-row status grid. The download button validates the inputs, which also creates the
 * proposal object and its folder, and then starts a background worker. On its own thread the
 * worker reads the properties XML from the archive, rejects archives whose "Ridotta" element is
 * not true or whose Id already exists in the repository, and extracts every entry into the
 * proposal folder after a path check. When the worker completes, the UI thread deserializes the
 * properties, loads the zone geometry, adds the RIDOTTA field, writes a feature to the repository
 * MDB and runs a backup, stopping at the first failing step. While the import runs, the form
 * refuses to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using Ionic.Zip;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Path = System.IO.Path;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    public partial class frmImportaPropostaRidotta : Form
    {
        
        /// <summary>
        /// Add-in extension, looked up once in the constructor. The import sets the new proposal as
        /// its current proposal before the backup step and resets it to null afterwards.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione=null;
        /// <summary>
        /// Rows of the status grid. Code elsewhere addresses them by position (0 to 4) through
        /// aggiornaRiga and RunWorkerCompleted, so the order in which popolaElencoOperazioni adds
        /// them must match those indices.
        /// </summary>
        private SortableBindingList<Operazione> listaOperazioni = new SortableBindingList<Operazione>();
        /// <summary>
        /// Set to true when the worker starts. Every return path of RunWorkerCompleted sets it back
        /// to false, and FormClosing cancels any close while it is true.
        /// </summary>
        private bool disableWindowClose = false;
        //dimensione massima del nome della pda (in precedenza era limitata alla dimensione dello stato.nome del pgdb)
        private const int MaxLenghtNomeProposta = 50;
        /// <summary>
        /// Name of the feature class, inside the proposal's edit workspace, that receives the
        /// RIDOTTA field.
        /// </summary>
        private const string OperazioniProposteNomeTabella = "OPERAZIONI_PROPOSTE";

        /// <summary>
        /// InitializeComponent must run before popolaElencoOperazioni, because that method
        /// configures and binds elencoControlli, which the designer code creates.
        /// </summary>
        public frmImportaPropostaRidotta()
        {
            InitializeComponent();
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            popolaElencoOperazioni();
        }

        /// <summary>
        /// A default-initialized value is 0, which matches neither named member, because the
        /// members start at 1.
        /// </summary>
        public enum Esito
        {
            errore=1,
            ok=2
        }

        /// <summary>
        /// Row item bound to the status grid. Descrizione can be set only through the constructor,
        /// while Esito can be changed at any time.
        /// </summary>
        public class Operazione 
        {
            private string _descrizione;
            private Esito _esito;

            public string Descrizione
            {
                get { return _descrizione; }
            }

            public Esito Esito
            {
                get { return _esito; }
                set { _esito = value; }
            }

            public Operazione(string descOperazione)
            {
                _descrizione = descOperazione;
            }
        }

        /// <summary>
        /// Cancels every close request, including the title-bar button, while an import is in
        /// progress.
        /// </summary>
        private void frmDownloadProposta_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(disableWindowClose)
                e.Cancel = true;
        }

        /// <summary>
        /// Lets the user pick a zip through openZipPath. When a file is chosen, it fills the path
        /// box and proposes the file name without its extension as the proposal name.
        /// </summary>
        private void btnPathStrati_Click(object sender, EventArgs e)
        {
            string path = string.Empty;

            if (Directory.Exists(txtUrlStrati.Text)) {
                path = txtUrlStrati.Text;
            }

            //seleziono il percorso del modello a strati
            path = openZipPath();

            // openZipPath returns an empty string when the dialog is cancelled, so the current
            // text is kept in that case.
            if (path != string.Empty) {
                txtUrlStrati.Text = path;
                try {
                    // For example, a selected file "zona12.zip" proposes the name "zona12".
                    // checkInputs later limits the name to MaxLenghtNomeProposta characters.
                    txtNome.Text = Path.GetFileNameWithoutExtension(path);
                } catch {
                }
            }
        }

        /// <summary>
        /// Entry point of the import. checkInputs runs first, and as a side effect it creates
        /// _propostaRidotta and its folder, which the worker needs. Nothing starts unless the user
        /// confirms with OK.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            if (!checkInputs()) return;

            DialogResult result = MessageBox.Show("Avviare la procedura di importazione della PdA ridotta dal file indicato ?\n\nIl caricamento può richiedere alcuni minuti.", "Avviso", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result != DialogResult.OK) return;

            pnlElaborazione.Visible = true;
            // The zip path is handed over as the worker argument, so DoWork does not read the text
            // box from the background thread.
            backgroundWorker1.RunWorkerAsync(txtUrlStrati.Text);
        }

        /// <summary>
        /// Created by checkInputs, filled in by DoWork (extraction folder) and by
        /// RunWorkerCompleted (properties, geometry, ObjectID), and then handed to the extension.
        /// </summary>
        private PropostaAggiornamento _propostaRidotta;

        private void frmDownloadProposta_Load(object sender, EventArgs e)
        {

        }

        private void cbProposte_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// AutoGenerateColumns is turned off so that only the designer's columns appear and cell 0
        /// stays the status column. A null NullValue leaves the status cells empty until
        /// aggiornaRiga fills them.
        /// </summary>
        private void popolaElencoOperazioni()
        {
            elencoControlli.AutoGenerateColumns = false;
            elencoControlli.DefaultCellStyle.NullValue = null;
            listaOperazioni.Add(new Operazione("Estrazione dati della proposta di aggiornamento ridotta."));
            listaOperazioni.Add(new Operazione("Caricamento dati della proposta di aggiornamento ridotta."));
            listaOperazioni.Add(new Operazione("Caricamento MXD della proposta."));
            listaOperazioni.Add(new Operazione("Memorizzazione della proposta di aggiornamento ridotta nel repository locale."));
            listaOperazioni.Add(new Operazione("Creazione della copia di backup dei dati caricati."));
            elencoControlli.DataSource = listaOperazioni;
        }

        /// <summary>
        /// Opens the repository MDB, updates Stato and DataUltimaModifica on the feature with
        /// proposta.ObjectID, and saves. It returns false, after logging and showing a warning, on
        /// any failure.
        /// </summary>
        private bool updatePropostaCorrente(PropostaAggiornamento proposta)
        {
            IWorkspace2 pWS;
            IWorkspaceEdit pWSE=null;
            try
            {
                Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);

                string dbPath = System.IO.Path.Combine(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.REPOSITORY_MDB);

                pWS = workspaceFactory.OpenFromFile(dbPath, 0) as IWorkspace2;
                pWSE = pWS as IWorkspaceEdit;

                // Starts an edit session only when none is already active on this workspace.
                if (!pWSE.IsBeingEdited())
                    pWSE.StartEditing(false);

                IFeatureWorkspace pFWS = (IFeatureWorkspace)pWS;
                IFeatureClass pProposteFC;
                pProposteFC = pFWS.OpenFeatureClass(LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.FEATURE_CLASS_PROPOSTE);
                try
                {
                    pWSE.StartEditOperation();

                    // ObjectID is the OID that addPropostaToLocalGeoDatabase stored on the
                    // proposal after creating the feature.
                    IFeature pFeature = pProposteFC.GetFeature(proposta.ObjectID);


                    pFeature.set_Value(pFeature.Fields.FindField("Stato"), proposta.Stato);
                    pFeature.set_Value(pFeature.Fields.FindField("DataUltimaModifica"), proposta.DataUltimaModifica);
                    pFeature.Store();
                    return true;
                }
                catch(Exception ex)
                {
                    UiUtils.log_error("Errore creazione feature di una proposta di aggiornamento", ex);
                    MessageBox.Show("ATTENZIONE: errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NAME_EXT_EDITORDBTOPO, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                finally
                {
                    // Ends the edit operation on both the success path and the failure path.
                    pWSE.StopEditOperation();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione proposta di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NAME_EXT_EDITORDBTOPO, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // Saves the edits and closes the session whenever the workspace was opened,
                // including after a failure.
                if (pWSE != null) pWSE.StopEditing(true);
            }
        }

        /// <summary>
        /// Runs the custom geoprocessing tool "AppendClassiFromSHPToMDB" from the toolbox that
        /// UtilsDBTR registers. It returns true when Execute does not throw. On an error it logs
        /// the tool messages and shows a warning.
        /// </summary>
        private bool appendShapeToMdb(string dirShape,string pathMdb,string dirStratiOrig)
        {
            IGeoProcessor2 geoProcessor = new GeoProcessorClass();

            geoProcessor.LogHistory = LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.GPLogMode;
            geoProcessor.AddToResults = false;
            geoProcessor.OverwriteOutput = true;
            UtilsDBTR.AddEditorToolbox(geoProcessor);

            // The tool's parameters are positional: shapefile folder, original layers folder,
            // target MDB, and then the debug flag.
            IVariantArray parameters = new VarArrayClass();
            parameters.Add(dirShape);
            parameters.Add(dirStratiOrig);
            parameters.Add(pathMdb);
            // bool.ToString gives "True" or "False", and lowering it passes "true" or "false" to
            // the tool.
            parameters.Add(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.DebugMode.ToString().ToLower());

            object sev = null;

            try
            {
                // The timer keeps moving the bar in a loop through timer1_Tick, because the tool
                // reports no real percentage.
                timer1.Enabled = true;
                progressBar1.Minimum = 0;
                progressBar1.Maximum = 100;
                progressBar1.Value = 0;
                progressBar1.Show();

                // Execute throws when the tool fails, so the catch below handles tool failures as
                // well as setup errors.
                IGeoProcessorResult results = (IGeoProcessorResult)geoProcessor.Execute("AppendClassiFromSHPToMDB", parameters, null);

                if (Properties.Settings.Default.DebugMode)
                {
                    UiUtils.log_debug(geoProcessor.GetMessages(ref sev));
                }

                progressBar1.Value = 100;
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nella toolbox", ex);
                // After a failure, GetMessages returns the tool's own messages, which are logged
                // in addition to the exception.
                string errorMessageG = geoProcessor.GetMessages(ref sev);
                UiUtils.log_error("Dettaglio: "+errorMessageG);
                MessageBox.Show("ATTENZIONE: errore durante il popolamento del personal geodatabase del modello a classi.\nConsultare i log per maggiori dettagli.", "Download dati proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // The timer is stopped before the bar is hidden, whatever the outcome.
                timer1.Enabled = false;
                progressBar1.Hide();
            }
        }

        /// <summary>
        /// Deletes the zip and then the extracted folder. Each deletion has its own try, so a
        /// failure on the zip does not skip the folder. Errors are only logged.
        /// </summary>
        private void deleteFromTempDir(string pathZipStratiFile, string pathUnzippedFile)
        {
            //delete the zip file
            try
            {
                File.Delete(pathZipStratiFile);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore cancellazione file zip del modello", ex);
            }

            //delete unzipped file
            try
            {
                // The recursive flag also removes every file and subfolder inside.
                Directory.Delete(pathUnzippedFile, true);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore cancellazione directory dei dile del modello", ex);
            }
        }

        /// <summary>
        /// Downloads a URL into targetPath and reports progress through the worker. It picks the
        /// file name from the Content-Disposition header first, then from the last segment of the
        /// URL, and otherwise uses defaultFileName. It returns false after showing a warning on any
        /// error.
        /// </summary>
        private bool downloadDatiPropostaFromHttp(string httpUrl, string targetPath, out string targetFileName, string defaultFileName)
        {
            targetFileName = string.Empty;

            try
            {
                string url = httpUrl;
                Uri uri = new Uri(url);

                // This first request serves only to read the headers and ContentLength. The body
                // is read through a separate WebClient request below.
                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(uri);
                HttpWebResponse httpWRes = (HttpWebResponse)httpWReq.GetResponse();
                httpWRes.Close();
                

                try
                {
                    string header = httpWRes.GetResponseHeader("Content-Disposition");
                    if (!string.IsNullOrEmpty(header))
                    {
                        ContentDisposition contentDisposition = new ContentDisposition(header);
                        targetFileName = contentDisposition.FileName;
                    }
                }
                catch {}
                
                if(string.IsNullOrEmpty(targetFileName)){

                    try
                    {
                        // For a URL ending in "/dati/pda.zip", GetFileName gives "pda.zip". The
                        // FileInfo is built only so that an invalid name throws and falls back to
                        // defaultFileName.
                        targetFileName=Path.GetFileName(url);
                        FileInfo fi = new FileInfo(targetFileName);
                    }
                    catch 
                    {
                        targetFileName= defaultFileName;
                    }
                }

                string pathRep = Path.Combine(targetPath,targetFileName);
                // ContentLength is -1 when the server does not send a length, and the buffer and
                // progress code below allow for that.
                long lengthFile = httpWRes.ContentLength;

                long totBytesRead = 0;
                using (WebClient wc = new WebClient())
                {
                    using (Stream input = wc.OpenRead(new Uri(url)))
                    {
                        // FileMode.Create overwrites any file of the same name already in
                        // targetPath.
                        using (Stream output = new FileStream(pathRep, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                        {
                            int bytesRead = 0;
                            // The buffer is sized to ContentLength. That value is -1 when the
                            // server sends no length (chunked), and a buffer of its own size is
                            // used then, as for a zero length.
                            byte[] buffer = new byte[lengthFile > 0 ? lengthFile : 65536];

                            // Read returns 0 only at the end of the stream, which ends the loop.
                            // Each pass writes exactly the bytes read.
                            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, bytesRead);

                                totBytesRead += bytesRead;
                                double dIndex = (double)totBytesRead;
                                // Progress is bytes read over the expected length. For example,
                                // 500,000 of 2,000,000 bytes reports (int)(0.25 × 100) = 25. With
                                // no length it is what has arrived.
                                double dTotal = (double)Math.Max(lengthFile, totBytesRead);
                                double dProgressPercentage = (dIndex / dTotal);
                                int iProgressPercentage = (int)(dProgressPercentage * 100);

                                // Raises backgroundWorker1_ProgressChanged on the UI thread. The
                                // Math.Max above keeps the value at or below 100.
                                backgroundWorker1.ReportProgress(iProgressPercentage);
                            }

                            output.Close();
                        }
                        input.Close();
                    }
                }
                
                return true;
            }
            catch (WebException ex)
            {
                UiUtils.log_error("Si è verificato un errore durante il download del file.", ex);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il download dei dati della zona di aggiornamento.\n Consultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            catch (NotSupportedException ex)
            {
                UiUtils.log_error("Si è verificato un errore durante il download del file.", ex);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il download dei dati della zona di aggiornamento.\n Consultare i log per maggiori dettagli.", "Download dati zona di  aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Si è verificato un errore durante il download del file.", ex);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante il download dei dati della proposta di aggiornamento.\n Consultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Copies a local zip into targetPath under defaultFileName, overwriting any existing file.
        /// Any error returns false without a log entry or a message.
        /// </summary>
        private bool downloadDatiPropostaFromZip(string pathZip, string targetPath, string defaultFileName)
        {

            string pathRep = Path.Combine(targetPath, defaultFileName);
            try
            {
                File.Copy(pathZip,pathRep,true);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Folder the zip dialog opens in. It starts at the repository path and then follows the
        /// folder of the last chosen file, so the next dialog reopens there.
        /// </summary>
        string m_initialDirectory = LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale;

        /// <summary>
        /// Shows the zip file dialog and returns the chosen path, or an empty string when the user
        /// cancels.
        /// </summary>
        private string openZipPath()
        {
            string selPath = string.Empty;
            OpenFileDialog openFileDialog = new OpenFileDialog();

            try
            {
                openFileDialog.InitialDirectory = m_initialDirectory;
                openFileDialog.Filter = "File compressi (*.zip)|*.zip";
                openFileDialog.FilterIndex = 2;
                // RestoreDirectory puts the process's current directory back after the dialog, so
                // relative paths used elsewhere are not affected by browsing.
                openFileDialog.RestoreDirectory = true;

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    selPath = openFileDialog.FileName;
                    m_initialDirectory = Path.GetDirectoryName(selPath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return selPath;
        }

        /// <summary>
        /// Checks, in order: the repository path is configured, the repository folder exists or can
        /// be created, the zip path is given and exists, and the name is non-empty and short
        /// enough. Only when every check passes does it create _propostaRidotta and its main folder
        /// and return true.
        /// </summary>
        private bool checkInputs()
        {
            if (string.IsNullOrEmpty(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale)){
                MessageBox.Show("ATTENZIONE: non è stato specificato il percorso del repository locale nel file di configurazione.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (!Directory.Exists(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale))
            {
                try
                {
                    // creaDirectory rethrows any failure as an Exception with a user-facing
                    // message, which is shown here.
                    creaDirectory(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale);
                  
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtUrlStrati.Text)) {
                MessageBox.Show("ATTENZIONE: specificare il path locale della proposta di aggiornamento ridotta", "File non specificato", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            } else if(!File.Exists(txtUrlStrati.Text)){
                MessageBox.Show("ATTENZIONE: il file specificato non esiste", "File inesistente", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The trimmed text becomes the proposal name, so a name made only of spaces is
            // rejected as empty.
            string nomeProposta = txtNome.Text.Trim();
            if (nomeProposta == string.Empty)
            {
                MessageBox.Show("ATTENZIONE: non hai specificato un nome per la proposta di aggiornamento ridotta", "Nome proposta", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            //controllo lunghezza del campo nome
            if(txtNome.Text.Length > MaxLenghtNomeProposta)
            {
                MessageBox.Show(string.Format("ATTENZIONE: il nome della proposta di aggiornamento è troppo lungo, la lunghezza massima deve essere di {0} caratteri.", MaxLenghtNomeProposta), "Nome proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            _propostaRidotta = new PropostaAggiornamento();
            _propostaRidotta.Nome = nomeProposta;

            // CartellaPrincipale is read only after Nome has been assigned. The extraction in
            // DoWork needs this folder to exist.
            if (!System.IO.Directory.Exists(_propostaRidotta.CartellaPrincipale))
            {
                System.IO.Directory.CreateDirectory(_propostaRidotta.CartellaPrincipale);
            }

            return true;

        }

        /// <summary>
        /// Creates a folder and turns each framework exception into a logged detail plus a plain
        /// Exception whose message can be shown to the user. PathTooLong and DirectoryNotFound are
        /// caught before IOException, and ArgumentNull before Argument, because they derive from
        /// those types and would otherwise never be reached.
        /// </summary>
        private void creaDirectory(string dirPath)
        {
            try
            {
                Directory.CreateDirectory(dirPath);
            }
            catch (PathTooLongException ex)
            {
                UiUtils.log_error("Il percorso " + dirPath + " è troppo lungo.", ex);
                throw new Exception("ATTENZIONE: errore durante la creazione della cartella " + dirPath);
            }
            catch (DirectoryNotFoundException ex)
            {
                UiUtils.log_error("Il percorso "+dirPath+" non è valido.", ex);
                throw new Exception("ATTENZIONE: errore durante la creazione della cartella "+dirPath);
            }
            catch (IOException ex)
            {
                UiUtils.log_error("Il percorso "+dirPath+" non rappresenta una directory.", ex);
                throw new Exception("ATTENZIONE: errore durante la creazione della cartella "+dirPath);
            }
            catch (UnauthorizedAccessException ex)
            {
                UiUtils.log_error("Non si hanno i privilegi per scrivere in " + LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale, ex);
                throw new Exception("ATTENZIONE: non si hanno i privilegi per scrivere in " + LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale);
            }
            catch (ArgumentNullException ex)
            {
                UiUtils.log_error("Il percorso non è stato specificato.", ex);
                throw new Exception("ATTENZIONE: il percorso non è stato specificato.");
            }
            catch (ArgumentException ex)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi.", ex);
                throw new Exception("ATTENZIONE: il percorso contiene caratteri non ammessi.");
            }
            catch (NotSupportedException ex)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi (:).", ex);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi (:).");
           }
        }

        /// <summary>
        /// Copies a file with overwrite, mapping exceptions the same way as creaDirectory.
        /// FileNotFoundException also has to stay above IOException, its base type.
        /// </summary>
        private void copiaFile(string sourcePath, string destPath)
        {
            try
            {
                File.Copy(sourcePath,destPath,true);
            }
            catch (PathTooLongException ex)
            {
                UiUtils.log_error("Il percorso " + destPath + " è troppo lungo.",ex);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (DirectoryNotFoundException ex)
            {
                UiUtils.log_error("Il percorso " + sourcePath + " o " + destPath + " non sono validi.",ex);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (FileNotFoundException ex)
            {
                UiUtils.log_error("Il file "+sourcePath+" non è stato trovato.",ex);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (IOException ex)
            {
                UiUtils.log_error("Si è verificato un errore di scrittura/lettura del file "+sourcePath, ex);
                throw new Exception("ATTENZIONE: errore durante la copia del file " + sourcePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                UiUtils.log_error("Non si hanno i privilegi per scrivere il file " + destPath, ex);
                throw new Exception("ATTENZIONE: non si hanno i privilegi per scrivere il file " + destPath);
            }
            catch (ArgumentNullException ex)
            {
                UiUtils.log_error("Il percorso non è stato specificato.", ex);
                throw new Exception("ATTENZIONE: il percorso non è stato specificato.");
            }
            catch (ArgumentException ex)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi.", ex);
                throw new Exception("ATTENZIONE: il percorso contiene caratteri non ammessi.");
            }
            catch (NotSupportedException ex)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi (:).", ex);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi (:).");
            }
        }

        /// <summary>
        /// Extracts every entry of a zip into unpackDirectory, overwriting existing files, and
        /// reports progress by entry count. An entry that would land outside the folder throws,
        /// which stops extraction, although entries already extracted stay on disk. Any error
        /// returns false after a message.
        /// </summary>
        private bool unzipFile(string zipToUnpack, string unpackDirectory)
        {
            try
            {
                using (var zip = Ionic.Zip.ZipFile.Read(zipToUnpack))
                {
                    int totFiles = zip.Count, cnt = 1;
                    foreach (ZipEntry e in zip)
                    {
                        if (!isEntryInsideDirectory(unpackDirectory, e.FileName))
                            throw new IOException("Percorso non valido nell'archivio: " + e.FileName);
                        e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);

                        // Progress is the entry's 1-based position over the total. For example,
                        // the 3rd of 12 entries gives (int)(0.25 × 100) = 25, and the last entry
                        // gives 100.
                        double dIndex = (double)cnt;
                        double dTotal = (double)totFiles;
                        double dProgressPercentage = (dIndex / dTotal);
                        int iProgressPercentage = (int)(dProgressPercentage * 100);

                        backgroundWorker1.ReportProgress(iProgressPercentage);

                        cnt++;
                    }

                    return true;
                }
            }
	        catch (Exception ex)
            {
                UiUtils.log_error("Errore estrazione dati zona di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: si è verificato un errore durante l'estrazione del file "+zipToUnpack+"\nConsultare i log per maggiori dettagli.", "Download dati zona di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false; 
            }
        }

        /// <summary>
        /// Tells whether a zip entry, once resolved, stays inside baseDirectory. GetFullPath
        /// collapses ".." segments, so with base "C:\pda\" the entry "..\x.txt" resolves to
        /// "C:\x.txt" and gives false. An absolute entry name replaces the base in Path.Combine and
        /// is judged on its own path.
        /// </summary>
        private static bool isEntryInsideDirectory(string baseDirectory, string entryName)
        {
            // An empty or null base means the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops a sibling folder sharing the prefix, such as
            // "C:\pda2\f" against base "C:\pda", from passing the StartsWith test.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // A null entry name becomes empty and resolves to the base folder itself, which counts
            // as inside.
            string entryPath = Path.GetFullPath(Path.Combine(basePath, entryName ?? string.Empty));
            // The comparison ignores case, matching Windows paths.
            return entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks a group layer recursively and rebuilds the relationship classes of each non-group
        /// child through RelationSimpleLayer. The argument must be a composite layer, otherwise the
        /// cast gives null and accessing Count throws.
        /// </summary>
        private void RelationCompositeLayer(ILayer pLayer)
        {
            ICompositeLayer pCompLayer = pLayer as ICompositeLayer;

            int layerCount = pCompLayer.Count;

            for (int i = 0; i < layerCount; i++)
            {
                ILayer pChildLayer = pCompLayer.get_Layer(i);

                if (pChildLayer is ICompositeLayer)
                {
                    RelationCompositeLayer(pChildLayer);
                }
                else
                    RelationSimpleLayer(pChildLayer);
            }
        }

        /// <summary>
        /// For each relationship class on the layer, removes it and adds an in-memory replacement.
        /// The replacement joins the layer's feature class to the map's table or feature class of
        /// the same dataset name and keeps the keys, labels and cardinality.
        /// </summary>
        private void RelationSimpleLayer(ILayer pLayer)
        {


            // These casts are outside the try, so a layer lacking these interfaces throws to the
            // caller.
            IRelationshipClassCollectionEdit pRelClassColEdit = (IRelationshipClassCollectionEdit)pLayer;
            IRelationshipClassCollection pRelClassCol = (IRelationshipClassCollection)pLayer;
            IEnumRelationshipClass pRelEnum = pRelClassCol.RelationshipClasses;
            IRelationshipClass pRelation = pRelEnum.Next();

            //a questo punto ho la lista delle RC
            while (pRelation != null)
            {
                try
                {
                    IMap map = ArcMap.Document.FocusMap;
                    // The removal comes before the replacement is built, so a failure later in
                    // this block leaves the class removed with nothing added in its place.
                    pRelClassColEdit.RemoveRelationshipClass(pRelation);
                    IObjectClass originClass = ((IFeatureLayer)pLayer).FeatureClass;
                    IObjectClass destinationClass2 = null;

                    // A feature class also implements ITable, so for a feature class both branches
                    // run and the feature-class lookup, which comes second, wins. A destination
                    // matching neither leaves destinationClass2 null.
                    if (pRelation.DestinationClass is ITable)
                    {
                        destinationClass2 = (IObjectClass)UiUtils.get_standalone_table(ref map, ((IDataset)pRelation.DestinationClass).Name);
                    }

                    if (pRelation.DestinationClass is IFeatureClass)
                    {
                        destinationClass2 = UiUtils.get_feature_class(map, ((IDataset)pRelation.DestinationClass).Name);
                    }

                    // The memory relationship class factory builds a relationship class that is
                    // not stored in any geodatabase. Its name is the forward label followed by the
                    // backward label.
                    IMemoryRelationshipClassFactory pMemClassFacto = new MemoryRelationshipClassFactoryClass();
                    IRelationshipClass pRelClass = pMemClassFacto.Open(
                        pRelation.ForwardPathLabel + pRelation.BackwardPathLabel,
                        originClass,
                        pRelation.OriginPrimaryKey,
                        destinationClass2,
                        pRelation.OriginForeignKey,
                        pRelation.ForwardPathLabel,
                        pRelation.BackwardPathLabel,
                        pRelation.Cardinality);
                    pRelClassColEdit.AddRelationshipClass(pRelClass);

                    // Next is called in both the try and the catch, so a failing class is skipped
                    // and the loop always advances.
                    pRelation = pRelEnum.Next();
                }
                catch (Exception ex)
                {
                    pRelation = pRelEnum.Next();
                }
            }
        }

        /// <summary>
        /// Adds each relationship class of oldTable to newTable unchanged. A class that newTable
        /// rejects is skipped, and the loop moves on.
        /// </summary>
        private void CopyRelationTable(IStandaloneTable oldTable, IStandaloneTable newTable)
        {


            IRelationshipClassCollectionEdit pRelClassColEdit = (IRelationshipClassCollectionEdit)oldTable;
            IRelationshipClassCollection pRelClassCol = (IRelationshipClassCollection)oldTable;
            IEnumRelationshipClass pRelEnum = pRelClassCol.RelationshipClasses;
            IRelationshipClass pRelation = pRelEnum.Next();

            //a questo punto ho la lista delle RC
            while (pRelation != null)
            {
                try
                {
                    IRelationshipClassCollectionEdit pRelClassColEditNew = (IRelationshipClassCollectionEdit)newTable;
                    pRelClassColEditNew.AddRelationshipClass(pRelation);

                    pRelation = pRelEnum.Next();
                }
                catch (Exception ex)
                {
                    pRelation = pRelEnum.Next();
                }
            }
        }

        /// <summary>
        /// Same rebuild as RelationSimpleLayer, but the origin is the standalone table's underlying
        /// table instead of a layer's feature class.
        /// </summary>
        private void RelationTable(IStandaloneTable table)
        {
            IRelationshipClassCollectionEdit pRelClassColEdit = (IRelationshipClassCollectionEdit)table;
            IRelationshipClassCollection pRelClassCol = (IRelationshipClassCollection)table;
            IEnumRelationshipClass pRelEnum = pRelClassCol.RelationshipClasses;
            IRelationshipClass pRelation = pRelEnum.Next();

            //a questo punto ho la lista delle RC
            while (pRelation != null)
            {
                try
                {
                    IMap map = ArcMap.Document.FocusMap;
                    pRelClassColEdit.RemoveRelationshipClass(pRelation);
                    IObjectClass originClass = (IObjectClass)table.Table;
                    IObjectClass destinationClass = pRelation.DestinationClass;
                    IObjectClass destinationClass2 = null;

                    if (destinationClass is ITable)
                    {
                        destinationClass2 = (IObjectClass)UiUtils.get_standalone_table(ref map, ((IDataset)pRelation.DestinationClass).Name);
                    }

                    // As in RelationSimpleLayer, a feature class passes both type checks, and this
                    // second lookup takes precedence.
                    if (destinationClass is IFeatureClass)
                    {
                        destinationClass2 = UiUtils.get_feature_class(map, ((IDataset)pRelation.DestinationClass).Name);
                    }

                    IMemoryRelationshipClassFactory pMemClassFacto = new MemoryRelationshipClassFactoryClass();
                    IRelationshipClass pRelClass = pMemClassFacto.Open(
                        pRelation.ForwardPathLabel + pRelation.BackwardPathLabel,
                        originClass,
                        pRelation.OriginPrimaryKey,
                        destinationClass2,
                        pRelation.OriginForeignKey,
                        pRelation.ForwardPathLabel,
                        pRelation.BackwardPathLabel,
                        pRelation.Cardinality);
                    pRelClassColEdit.AddRelationshipClass(pRelClass);

                    pRelation = pRelEnum.Next();
                }
                catch (Exception ex)
                {
                    pRelation = pRelEnum.Next();
                }
            }
        }
        
        /// <summary>
        /// Moves the bar up by 1 on each tick and wraps from 100 back to 0. The bar's Maximum is
        /// set to 100 in appendShapeToMdb.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (progressBar1.Value >= 100)
                progressBar1.Value = 0;
            else
                progressBar1.Value += 1;
        }

        /// <summary>
        /// Runs on the worker thread and reaches the UI only through aggiornaRiga and
        /// mostraMessaggio, which marshal through Invoke. It opens the zip twice: first to read
        /// only the properties entry into memory for validation, then to extract everything. Each
        /// failure sets e.Cancel, which RunWorkerCompleted sees as Cancelled and then skips every
        /// later step.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Set here on the worker thread, before any step can fail.
            disableWindowClose = true;
            string pathZip = (string)e.Argument;
            //estrazione dei dati
            aggiornaRiga(0, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_running, true);

            try
            {
                using (var ms = new MemoryStream())
                {

                    using (var zip = Ionic.Zip.ZipFile.Read(pathZip))
                    {
                        // SingleOrDefault throws when more than one entry ends with
                        // "_properties.xml". The outer catch handles that as an import error.
                        var propFile=zip.SingleOrDefault(f => f.FileName.EndsWith("_properties.xml"));
                        if (propFile == null)
                        {
                            mostraMessaggio("Il file selezionato non contiene il file delle proprietà, impossibile continuare", "Importazione PdA Ridotta", MessageBoxIcon.Warning);
                            UiUtils.log_error("Il file selezionato non contiene il file delle proprietà, impossibile continuare");
                            aggiornaRiga(0, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error, false);
                            e.Cancel = true;
                            return;
                        }
                        propFile.Extract(ms);
                    }

                    // GetString keeps a UTF-8 byte order mark as the character U+FEFF at the start
                    // of the text. Decoding the preamble produces that same character, so it can
                    // be matched and removed before XDocument.Parse sees it.
                    var bytes = ms.ToArray();

                    var content = Encoding.UTF8.GetString(bytes);
                    var preamble = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
                    if (content.StartsWith(preamble))
                    {
                        content = content.Remove(0, preamble.Length);
                    }
                    var xDoc = XDocument.Parse(content);
                    // Takes the first "Ridotta" element anywhere in the document. The lowercase
                    // comparison accepts "true" in any letter case.
                    var pubbR = xDoc.Descendants("Ridotta").FirstOrDefault();
                    if (pubbR.Value.ToLower() !="true")
                    {
                        mostraMessaggio("Il file selezionato non contiene una Proposta di Aggiornamento ridotta, impossibile continuare", "Caricamento Dati di Import", MessageBoxIcon.Warning);
                        UiUtils.log_error("Il file selezionato non contiene una Proposta di Aggiornamento ridotta, impossibile continuare");
                        aggiornaRiga(0, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error, false);
                        e.Cancel = true;
                        return;
                    }

                    var idElement = xDoc.Descendants("Id").FirstOrDefault();
                    // Looks up the archive's Id in the repository feature class. A match stops the
                    // import before anything is extracted.
                    if (EsisteGia(idElement.Value))
                    {
                        mostraMessaggio("Esiste già una PdA con lo stesso id della proposta di aggiornamento che si vuole importare, impossibile continuare", "Caricamento Dati di Import", MessageBoxIcon.Warning);
                        UiUtils.log_error("Esiste già una PdA con lo stesso id, impossibile continuare");
                        aggiornaRiga(0, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error, false);
                        e.Cancel = true;
                        return;
                    }
                }


                //apertura Zip contente i dati
                using (var zip = new Ionic.Zip.ZipFile(pathZip))
                {
                    // Each entry's path is checked before extraction, so one bad entry aborts the
                    // rest. Files already written remain in CartellaPrincipale.
                    foreach (var z in zip)
                    {
                        if (!isEntryInsideDirectory(_propostaRidotta.CartellaPrincipale, z.FileName))
                            throw new IOException("Percorso non valido nell'archivio: " + z.FileName);
                        z.Extract(_propostaRidotta.CartellaPrincipale,ExtractExistingFileAction.OverwriteSilently);
                    }
                }
                //rinomino il documento mxd se c'è
                var fileMxd = new DirectoryInfo(_propostaRidotta.CartellaPrincipale).GetFiles("*.mxd").FirstOrDefault();
                if (fileMxd != null) File.Move(fileMxd.FullName,_propostaRidotta.ProgettoMXD);

            }
            catch (Exception ex)
            {
                mostraMessaggio("Errore nell'import della PdA ridotta, consultare i log.", "Caricamento Dati di Import", MessageBoxIcon.Stop);
                UiUtils.log_error("Errore unzip pda ridotta", ex);
                aggiornaRiga(0, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error, false);
                e.Cancel = true;
                return;
            }

            // Reached only when every check and the extraction succeeded.
            aggiornaRiga(0, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_ok, false);
        }

        /// <summary>
        /// Invoke runs the delegate synchronously on the UI thread, so the worker waits until the
        /// grid has been updated. The index refers to the order in popolaElencoOperazioni, and cell
        /// 0 holds the status value.
        /// </summary>
        private void aggiornaRiga(int indice, object valore, bool selezionata)
        {
            Invoke((MethodInvoker)delegate
            {
                elencoControlli.Rows[indice].Cells[0].Value = valore;
                elencoControlli.Rows[indice].Selected = selezionata;
            });
        }

        /// <summary>
        /// The message box is shown on the UI thread. Because Invoke is synchronous, the worker
        /// stays blocked until the user closes it.
        /// </summary>
        private void mostraMessaggio(string testo, string titolo, MessageBoxIcon icona)
        {
            Invoke((MethodInvoker)delegate
            {
                MessageBox.Show(testo, titolo, MessageBoxButtons.OK, icona);
            });
        }

        /// <summary>
        /// Counts the features in the repository's proposal feature class whose ID equals id.
        /// Single quotes are doubled for the SQL literal, so "ab'c" becomes ID = 'ab''c', and a
        /// null id is searched as ''.
        /// </summary>
        private bool EsisteGia(string id)
        {
            Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
            IWorkspaceFactory workspaceObject = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
            var dbPath = System.IO.Path.Combine(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.REPOSITORY_MDB);
            IWorkspace workspace  = workspaceObject.OpenFromFile(dbPath, 0);

            IFeatureWorkspace featureWorkspace = (IFeatureWorkspace)workspace;

            IFeatureClass featureClassPropostaSuppPunti = featureWorkspace.OpenFeatureClass(LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.FEATURE_CLASS_PROPOSTE);
            IQueryFilter qf = new QueryFilterClass();
            qf.WhereClause =string.Format("ID = '{0}'", (id ?? string.Empty).Replace("'", "''"));

            bool esiste = featureClassPropostaSuppPunti.FeatureCount(qf) > 0;

            // The references are set to null only; nothing here calls a release on the COM
            // objects.
            qf = null;
            featureWorkspace = null;
            workspace = null;
            workspaceObject = null;

            return esiste;
        }

        /// <summary>
        /// Opens the shapefile folder "zona" under WorkspaceStratiOrig and returns a copy of the
        /// first feature's shape from "dt_zona_aggiornamento", or null when that class has no
        /// features.
        /// </summary>
        private IGeometry CaricaZonaAggiornamentoDaShapefile()
        {
            //apertura workspace shapefile
            Type factoryType = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
            IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);

            string workspacePath = System.IO.Path.Combine(_propostaRidotta.WorkspaceStratiOrig, "zona");
            IWorkspace pWs = workspaceFactory.OpenFromFile(workspacePath, 0);
            IFeatureWorkspace pFWorkspace = pWs as IFeatureWorkspace;

            IFeatureClass pZonaFeatureClass = pFWorkspace.OpenFeatureClass("dt_zona_aggiornamento");

            IFeatureCursor cursor;
            // The cursor is non-recycling, so the fetched feature stays valid after the cursor is
            // released on the next lines.
            cursor = pZonaFeatureClass.Search(null, false);
            IFeature zonaFeature = cursor.NextFeature();
            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
            cursor = null;
            if (zonaFeature != null)
                return zonaFeature.ShapeCopy;
            else
                return null;
        }

        /// <summary>
        /// Runs on the UI thread. The senders compute values between 0 and 100, which fit the bar's
        /// range.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread once DoWork ends. It performs rows 1 to 4 in order, marking each
        /// row as running and then as ok or error. The first failure logs the error, re-enables
        /// closing and returns, so later steps do not run. DoEvents repaints the grid between the
        /// blocking steps.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(e.Cancelled)
            {
                disableWindowClose = false;
                return;
            }

            //controllo modello a classi
            elencoControlli.Rows[1].Selected = true;
            elencoControlli.Rows[1].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_running;
            Application.DoEvents();

            try
            {
                // The properties file is read from the folder that DoWork extracted into, not from
                // the zip.
                var fInfo = new DirectoryInfo(_propostaRidotta.CartellaPrincipale).GetFiles("*_properties.xml").FirstOrDefault();
                if (fInfo == null) throw new Exception("Impossibile trovare il file delle proprietà per la proposta ridotta selezionata");
                // The serializer is built from the runtime type of _propostaRidotta, so it
                // deserializes into that same type.
                XmlSerializer x = new XmlSerializer(_propostaRidotta.GetType());

                using (StreamReader sr = new StreamReader(fInfo.FullName))
                {
                    var d = x.Deserialize(sr) as PropostaAggiornamento;
                    if (d != null)
                    {
                        // Fields are copied one by one onto the existing object. Nome is not
                        // copied, so the name typed in the form is kept.
                        _propostaRidotta.Allegati = d.Allegati;
                        _propostaRidotta.DataCreazione = d.DataCreazione;
                        _propostaRidotta.DataUltimaModifica = d.DataUltimaModifica;
                        _propostaRidotta.Descrizione = d.Descrizione;
                        _propostaRidotta.FontePredefinita = d.FontePredefinita;
                        _propostaRidotta.IdFonte = d.IdFonte;
                        _propostaRidotta.Note = d.Note;
                        _propostaRidotta.Stato = d.Stato;
                        _propostaRidotta.Tipo = d.Tipo;
                        _propostaRidotta.Id = d.Id;
                        _propostaRidotta.ZonaAggiornamento = CaricaZonaAggiornamentoDaShapefile();
                    }
                    // This call sits outside the null check, so the field is added even if
                    // deserialization returned null.
                    AggiungiCampoRidottaOperazioniProposte(_propostaRidotta);
                }

            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore unzip pda ridotta", ex);
                elencoControlli.Rows[1].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error;
                elencoControlli.Rows[1].Selected = false;
                disableWindowClose = false;
                Application.DoEvents();
                return;
            }

            elencoControlli.Rows[1].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_ok;
            elencoControlli.Rows[1].Selected = false;
            Application.DoEvents();


            //controllo mxd
            elencoControlli.Rows[2].Selected = true;
            elencoControlli.Rows[2].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_running;
            Application.DoEvents();

            try
            {
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore apertura MXD", ex);
                elencoControlli.Rows[2].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error;
                elencoControlli.Rows[2].Selected = false;
                disableWindowClose = false;
                Application.DoEvents();
                return;
            }

            elencoControlli.Rows[2].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_ok;
            elencoControlli.Rows[2].Selected = false;
            Application.DoEvents();


            //aggiungo la proposta a locazione del modello a strati
            elencoControlli.Rows[3].Selected = true;
            elencoControlli.Rows[3].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_running;
            Application.DoEvents();
            try
            {
                // addPropostaToLocalGeoDatabase shows its own message and returns false on
                // failure. That result is turned into an exception here so the row is marked as an
                // error.
                if (!addPropostaToLocalGeoDatabase(_propostaRidotta))
                {
                    throw new Exception("Impossibile aggiungere la proposta al geodatabase");
                }
                // The proposal is set as current before the backup step, and both paths of that
                // step reset it to null.
                estensione.PropostaCorrente = _propostaRidotta;

            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore caricamento proposta nel repository locale", ex);
                elencoControlli.Rows[3].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error;
                elencoControlli.Rows[3].Selected = false;
                disableWindowClose = false;
                Application.DoEvents();
                return;
            }

            elencoControlli.Rows[3].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_ok;
            elencoControlli.Rows[3].Selected = false;
            Application.DoEvents();

            elencoControlli.Rows[4].Selected = true;
            elencoControlli.Rows[4].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_running;
            Application.DoEvents();
            try
            {
                // The backup button instance is looked up by its add-in ID, and a null result is
                // turned into a step error.
                AddInButton_CreaBackup cb = AddIn.FromID<AddInButton_CreaBackup>(ThisAddIn.IDs.AddInButton_CreaBackup);
                if (cb == null) throw new Exception("Impossibile trovare il pulsante per la creazione dei backup");
                cb.CreaBackup("backup_iniziale_proposta_ridotta", false, true);
                estensione.PropostaCorrente = null;
            }
            catch (Exception ex)
            {
                estensione.PropostaCorrente = null;
                UiUtils.log_error("Errore creazione backup", ex);
                elencoControlli.Rows[4].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_error;
                elencoControlli.Rows[4].Selected = false;
                disableWindowClose = false;
                Application.DoEvents();
                return;
            }

            elencoControlli.Rows[4].Cells[0].Value = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.validazione_ok;
            elencoControlli.Rows[4].Selected = false;
            Application.DoEvents();

            MessageBox.Show("Proposta di aggiornamento ridotta importata correttamente", "Importazion PdA Ridotta", MessageBoxButtons.OK, MessageBoxIcon.Information);

            disableWindowClose = false;
            // Close succeeds only because disableWindowClose was cleared on the line above;
            // otherwise FormClosing would cancel it.
            Close();
        }

        /// <summary>
        /// Creates a feature in the repository's proposal feature class with the zone geometry and
        /// the proposal's fields. It sets Ridotta to 1 and sets ID_FONTE only when FontePredefinita
        /// is not null. The new OID is written back into proposta.ObjectID, which
        /// updatePropostaCorrente relies on. On failure it shows a message and returns false.
        /// </summary>
        private bool addPropostaToLocalGeoDatabase(PropostaAggiornamento proposta)
        {
            IWorkspace2 pWS;
            IWorkspaceEdit pWSE=null;
            try
            {
                Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);

                string dbPath = System.IO.Path.Combine(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.REPOSITORY_MDB);

                pWS = workspaceFactory.OpenFromFile(dbPath, 0) as IWorkspace2;
                pWSE = pWS as IWorkspaceEdit;

                // As in updatePropostaCorrente, an edit session is started only when none is
                // active.
                if (!pWSE.IsBeingEdited())
                    pWSE.StartEditing(false);

                IFeatureWorkspace pFWS = (IFeatureWorkspace)pWS;
                IFeatureClass pProposteFC;
                pProposteFC = pFWS.OpenFeatureClass(LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.FEATURE_CLASS_PROPOSTE);
                bool stored = false;
                try
                {
                    pWSE.StartEditOperation();

                    IFeature pProposaFeature = pProposteFC.CreateFeature();

                    IGeometry proposalGeometryUltimaModifica = proposta.ZonaAggiornamento;

                    pProposaFeature.Shape = proposalGeometryUltimaModifica;

                    // FindField returns -1 for a missing field, and set_Value then throws. The
                    // catch below handles that, and the operation is aborted.
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("Nome"), proposta.Nome);
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("Stato"), proposta.Stato);
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("Descrizione"), proposta.Descrizione);
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("Nota"), proposta.Note);
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("DataCreazione"), proposta.DataCreazione);
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("ID"), proposta.Id);
                    // A null Tipo throws here and takes the same abort path.
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("Tipo"), proposta.Tipo.Codice);
                    pProposaFeature.set_Value(pProposaFeature.Fields.FindField("Ridotta"), 1);
                    if (proposta.FontePredefinita != null) pProposaFeature.set_Value(pProposaFeature.Fields.FindField("ID_FONTE"), proposta.FontePredefinita.ID_FONTE);

                    pProposaFeature.Store();

                    proposta.ObjectID = pProposaFeature.OID;
                    stored = true;
                    return true;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore creazione feature di una proposta di aggiornamento", ex);
                    MessageBox.Show("ATTENZIONE: Errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NAME_EXT_EDITORDBTOPO, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                finally
                {
                    // A failed write aborts the operation, so no half-filled proposal is kept.
                    if (stored)
                        pWSE.StopEditOperation();
                    else
                        pWSE.AbortEditOperation();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione proposta di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: Errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NAME_EXT_EDITORDBTOPO, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // StopEditing(true) saves, and it runs on the failure paths as well, after the
                // operation of a failed write was aborted.
                if(pWSE != null) pWSE.StopEditing(true);
            }
        }

        /// <summary>
        /// Opens the proposal's edit workspace (an Access MDB), adds a small-integer "RIDOTTA"
        /// field with default 0 to the OPERAZIONI_PROPOSTE feature class, and then sets the field
        /// to 0 on every existing row. Nothing here catches exceptions, so a failure propagates to
        /// the caller, whose catch marks row 1 as an error.
        /// </summary>
        private void AggiungiCampoRidottaOperazioniProposte(PropostaAggiornamento proposta)
        {
            // Creo una new instance della classe IFieldEdit2
            IFieldEdit2 newField = new FieldClass();

            // recupero il workspace delle classi personalizzate e apro il feature
            Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
            IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
            IWorkspace workspace = workspaceFactory.OpenFromFile(proposta.WorkspaceClassiEdit, 0);
            IFeatureClass featureClass = UiUtils.get_feature_class(workspace, OperazioniProposteNomeTabella);

            // setto le proprietà del campo
            newField.Name = "RIDOTTA";
            newField.Type = esriFieldType.esriFieldTypeSmallInteger;
            newField.Length = 2;
            newField.DefaultValue = 0;

            // aggiungo la field alla tabella
            featureClass.AddField(newField);

            //imposto a zero tutti i valori del campo
            SetDefaultValueCampoRidottaOperazioniProposte(featureClass);
            workspace = null;
            workspaceFactory = null;
            featureClass = null;
        }

        /// <summary>
        /// Runs the CalculateField tool to write 0 into RIDOTTA on every row of the given class.
        /// AddOutputsToMap is false so the run adds nothing to the map. A null result from Execute
        /// becomes an exception carrying the tool's messages.
        /// </summary>
        private void SetDefaultValueCampoRidottaOperazioniProposte(IFeatureClass featureClassOperazioniProposte)
        {
            Geoprocessor geoprocessor = new Geoprocessor();
            geoprocessor.AddOutputsToMap = false;
            CalculateField calculateField = new CalculateField(featureClassOperazioniProposte, "RIDOTTA", 0);
            object result = geoprocessor.Execute(calculateField, null);
            object sev = null;
            if (result == null) throw new Exception(geoprocessor.GetMessages(ref sev));
        }
    }
}
