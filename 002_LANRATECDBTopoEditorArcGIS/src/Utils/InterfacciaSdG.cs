using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using NetTopologySuite.Geometries;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geoprocessor;
using LANRATEC.DBTopo.EditorArcGIS.Proxy;
using ESRI.ArcGIS.DataManagementTools;

namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// Static helpers for the management system's web services: sign-in, area reservation, layer
    /// upload and formal submission. Each public method shows its own error box and returns null
    /// instead of throwing.
    /// </summary>
    public class InterfacciaSdG
    {     
        private const string CartellaTemporaneaStrati = "UploadStrati";       
                
        /// <summary>
        /// Returns the session token, or null if the user cancels, the credentials are rejected or
        /// the call fails. On any null return, operatore is empty.
        /// </summary>
        public static string LoginSdG(out string operatore)
        {
            UiUtils.log_info("Richiesta credenziali all'utente");
            LANRATEC.DBTopo.EditorArcGIS.Finestre.frmLogin formLogin = new LANRATEC.DBTopo.EditorArcGIS.Finestre.frmLogin("Autenticazione al SdG");
            formLogin.StartPosition = FormStartPosition.CenterScreen;
            if (formLogin.ShowDialog(UiUtils.ArcMapWindow) != DialogResult.OK)
            {
                MessageBox.Show("Operazione annullata dall'utente.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                operatore = string.Empty;
                return null;
            }

            UiUtils.log_info("Creazione istanza servizio di login");
            DBTRLoginService _loginService = new DBTRLoginService();
            UiUtils.log_info("URL del servizio: " + _loginService.Url);

            login _loginServiceLogin = new login();
            _loginServiceLogin.arg0 = formLogin.Username;
            _loginServiceLogin.arg1 = formLogin.Password;
            // Only the user name is logged; the password stays out of the log.
            UiUtils.log_info("Impostazione credenziali: UserName=" + _loginServiceLogin.arg0);

            using (var caricamento = new frmCaricamento("Accesso in corso ..."))
            {
                UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                caricamento.Show();
                // DoEvents lets the loading window paint before the blocking call.
                System.Windows.Forms.Application.DoEvents();

                try
                {
                    UiUtils.log_info("Impostazione proxy");
                    UiUtils.setServiceProxy(_loginService);

                    UiUtils.log_info("Tentativo di login al Sistema di Gestione DBTR");
                    loginResponse _loginResp = _loginService.login(_loginServiceLogin);

                    UiUtils.log_info("Verifica esito login");
                    // An empty token in the reply means the credentials were rejected. A null
                    // reply throws and ends in the generic error branch below.
                    if (_loginResp.@return.Equals(string.Empty))
                    {
                        MessageBox.Show("Credenziali utente non valide", "ATTENZIONE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        UiUtils.log_info("Login fallito");
                        operatore = string.Empty;
                        return null;
                    }

                    UiUtils.log_info("Login effettuato");
                    operatore = _loginServiceLogin.arg0;
                    return _loginResp.@return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Impossibile effettuare il login al Sistema di Gestione DBTR.\nConsultare i log per maggiori dettagli.",
                        "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    UiUtils.log_error("Impossibile effettuare il login al Sistema di Gestione DBTR.", ex);
                    operatore = string.Empty;
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Returns the service's reservation result, or null on any exception. A non-null result
        /// still has to be checked through esito.
        /// </summary>
        public static risultatoPrenotazione PrenotaProposta(IGeometry ZonaAggiornamento, string TipoRichiesta, string Descrizione, string SecurityToken)
        {
            dbtrPrenotaPropostaResponse _dbtrPrenotaPropostaResp = null;
            try
            {
                using (var caricamento = new frmCaricamento("Richiesta prenotazione in corso ..."))
                {
                    UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                    caricamento.Show();
                    System.Windows.Forms.Application.DoEvents();

                    UiUtils.log_info("Creazione istanza servizio di prenotazione");
                    PrenotaPropostaService _prenotaPropostaService = new PrenotaPropostaService();
                    UiUtils.log_info("URL del servizio: " + _prenotaPropostaService.Url);

                    UiUtils.log_info("Impostazione parametri");
                    dbtrPrenotaProposta _dbtrPrenotaProposta = new dbtrPrenotaProposta();
                    // arg0 is always sent as null.
                    _dbtrPrenotaProposta.arg0 = null;
                    _dbtrPrenotaProposta.arg1 = CreaAreaProposta(ZonaAggiornamento);
                    _dbtrPrenotaProposta.arg2 = TipoRichiesta;
                    _dbtrPrenotaProposta.arg3 = SecurityToken;
                    _dbtrPrenotaProposta.arg4 = Descrizione;

                    UiUtils.log_info("Impostazione proxy");
                    UiUtils.setServiceProxy(_prenotaPropostaService);

                    UiUtils.log_info("Tentativo di prenotazione della Zona di Aggiornamento al Sistema di Gestione DBTR");
                    _dbtrPrenotaPropostaResp = _prenotaPropostaService.dbtrPrenotaProposta(_dbtrPrenotaProposta);

                    UiUtils.log_info("Esito prenotazione: " + string.Format("{0} {1} {2}",
                        _dbtrPrenotaPropostaResp.@return.esito, _dbtrPrenotaPropostaResp.@return.idProposta, _dbtrPrenotaPropostaResp.@return.messaggio));
                    UiUtils.log_info("Restituzione esito prenotazione");
                    return _dbtrPrenotaPropostaResp.@return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile effettuare la prenotazione della Zona di Aggiornamento.\nConsultare i log per maggiori dettagli.",
                    "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

                UiUtils.log_error("Impossibile effettuare la prenotazione della Zona di Aggiornamento.", ex);
                return null;
            }
        }

        /// <summary>
        /// On success returns the service reply, and ZipFile holds the archive left in
        /// CartellaUpload. If zipping succeeds but the upload fails, ZipFile still holds that path
        /// while null is returned.
        /// </summary>
        public static string UploadProposta(PropostaAggiornamento Proposta, string NoteConsegna, string SecurityToken, out string ZipFile)
        {
            UiUtils.log_info("Inizio Upload della Proposta di Aggiornamento");

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // Set first so the out value is defined even if packing fails.
            ZipFile = string.Empty;

            try
            {
                using (var caricamento = new frmCaricamento("Creazione pacchetto in corso..."))
                {
                    UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                    caricamento.Show();
                    System.Windows.Forms.Application.DoEvents();

                    // crea il pacchetto zip con le shape
                    UiUtils.log_info("Preparazione pacchetto da inviare");
                    // The archive is fully written and closed before the second window opens, and
                    // it is read back from disk.
                    ZipFile = ZipPacchettoUpload(Proposta.WorkspaceStratiEdit, Proposta.CartellaUpload);
                }

                using (var caricamento = new frmCaricamento("Upload proposta in corso..."))
                {
                    UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                    caricamento.Show();
                    System.Windows.Forms.Application.DoEvents();

                    byte[] buffer = FileToStream(ZipFile);

                    UiUtils.log_info("Creazione istanza servizio di upload");
                    ElaboraUploadConsegnaService _uploadService = new ElaboraUploadConsegnaService();
                    // Timeout is in milliseconds: 900000 = 15 minutes, for large archives.
                    _uploadService.Timeout = 900000;
                    UiUtils.log_info("URL del servizio: " + _uploadService.Url);

                    UiUtils.log_info("Impostazione parametri");
                    parameterWSUploadConsegna _parametersUploadConsegna = new parameterWSUploadConsegna();
                    // A non-numeric Id throws FormatException here, which ends in the outer catch
                    // and returns null.
                    _parametersUploadConsegna.idProposta = Int64.Parse(Proposta.Id);
                    _parametersUploadConsegna.sessionID = SecurityToken;
                    _parametersUploadConsegna.noteConsegna = NoteConsegna;
                    _parametersUploadConsegna.attachment = buffer;

                    UiUtils.log_info("Impostazione proxy");
                    UiUtils.setServiceProxy(_uploadService);

                    UiUtils.log_info("Tentativo di upload dei dati verso il Sistema di Gestione DBTR");
                    string _uploadNuovaConsegnaResp = string.Empty;
                    try
                    {
                        // Bypass Temporaneo per problema sul parsing del messaggio xml di errore
                        _uploadNuovaConsegnaResp = _uploadService.uploadNuovaConsegna(_parametersUploadConsegna);
                    }
                    catch (Exception e)
                    {
                        string message = e.Message;
                        // The exception text may embed the whole SOAP reply. If it does, the text
                        // inside <return> is used as the outcome instead of failing.
                        int indxIni = message.IndexOf("<soap:Envelope");
                        if (indxIni > 0)
                        {
                            int indxFin = message.IndexOf("</soap:Envelope>", indxIni);

                            // estraggo la risposta xml completa
                            string wsMsgResp = message.Substring(indxIni, indxFin - indxIni + 16);

                            // estraggo il campo realmente valorizzato
                            int indxInnerStart = wsMsgResp.IndexOf("<return>");
                            int indxInnerEnd = wsMsgResp.IndexOf("</return>", indxInnerStart);
                            // 8 is the length of "<return>". Only the text between the tags is
                            // taken.
                            _uploadNuovaConsegnaResp = wsMsgResp.Substring(indxInnerStart + 8, indxInnerEnd - indxInnerStart - 8);
                        }
                        else
                        {
                            // Without an embedded envelope the original exception is rethrown to
                            // the outer catch.
                            throw;
                        }
                    }

                    UiUtils.log_info("Esito upload: " + _uploadNuovaConsegnaResp);
                    UiUtils.log_info("Restituzione esito upload");
                    return _uploadNuovaConsegnaResp;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problemi nell'invio dei dati della Proposta di Aggiornamento al Sistema di Gestione DBTR.\nConsultare i log per maggiori dettagli.",
                    "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

                UiUtils.log_error("Problemi nell'invio dei dati della Proposta di Aggiornamento al Sistema di Gestione DBTR.", ex);
                return null;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Zips the attachments folder into the temp folder and sends it as the formal submission.
        /// On failure the archive is deleted and ZipFile is empty. On success the archive stays for
        /// the caller.
        /// </summary>
        public static string InvioFormaleProposta(PropostaAggiornamento Proposta, string SecurityToken, out string ZipFile)
        {
            UiUtils.log_info("Inizio Invio Formale della Proposta di Aggiornamento");

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            string pathZipFile = string.Empty;

            try
            {
                using (var caricamento = new frmCaricamento("Invio formale proposta in corso..."))
                {
                    UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                    caricamento.Show();
                    System.Windows.Forms.Application.DoEvents();

                    UiUtils.log_info("Preparazione pacchetto da inviare");
                    // crea il pacchetto zip con gli allegati
                    string cartellaTemp = Path.GetTempPath();
                    // Path.GetTempPath ends with a directory separator, which ZipPacchettoAllegati
                    // needs because it appends the file name directly.
                    pathZipFile = ZipPacchettoAllegati(Proposta.CartellaAllegati, cartellaTemp);
                    byte[] buffer = FileToStream(pathZipFile);

                    UiUtils.log_info("Creazione istanza servizio di invio formale");
                    ElaboraUploadConsegnaService _uploadService = new ElaboraUploadConsegnaService();
                    _uploadService.Timeout = 900000; // 15 minuti
                    UiUtils.log_info("URL del servizio: " + _uploadService.Url);

                    UiUtils.log_info("Impostazione parametri");
                    parameterWSUploadFormale _parameters = new parameterWSUploadFormale();
                    _parameters.idProposta = Int64.Parse(Proposta.Id);
                    _parameters.sessionID = SecurityToken;
                    _parameters.attachment = buffer;

                    UiUtils.log_info("Impostazione proxy");
                    UiUtils.setServiceProxy(_uploadService);

                    UiUtils.log_info("Tentativo di invio formale della proposta verso il Sistema di Gestione DBTR");
                    string _uploadFormaleResp = _uploadService.uploadFormale(_parameters);

                    UiUtils.log_info("Esito invio formale: " + _uploadFormaleResp);
                    UiUtils.log_info("Restituzione esito invio formale");
                    ZipFile = pathZipFile;
                    return _uploadFormaleResp;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problemi nell'invio formale della Proposta di Aggiornamento al Sistema di Gestione DBTR.\nConsultare i log per maggiori dettagli.",
                    "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

                UiUtils.log_error("Problemi nell'invio formale della Proposta di Aggiornamento al Sistema di Gestione DBTR.", ex);
                if (!string.IsNullOrEmpty(pathZipFile) && File.Exists(pathZipFile)) File.Delete(pathZipFile);
                ZipFile = string.Empty;
                return null;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Arrow;
            }
        }
                
        #region Metodi di servizio

        /// <summary>
        /// Copies every vertex, in order, into a single ring. The geometry must be castable to
        /// IPointCollection, otherwise polygon is null and the loop throws. Parts and holes are not
        /// kept apart.
        /// </summary>
        private static polygon CreaAreaProposta(IGeometry _geometriaArea)
        {
            IPointCollection polygon = _geometriaArea as IPointCollection;

            point[] pnts = new point[polygon.PointCount];
            for (int p = 0; p < polygon.PointCount; p++)
            {
                point pnt = new point();
                pnt.x = polygon.get_Point(p).X;
                pnt.y = polygon.get_Point(p).Y;
                pnts[p] = pnt;
            }

            polygon _area = new polygon();
            ring _ring = new ring();
            _ring.pointArray = pnts;
            _area.ringArray = new ring[1];
            _area.ringArray[0] = _ring;
            // The spatial reference factory code is sent as the polygon's SRID.
            _area.srid = _geometriaArea.SpatialReference.FactoryCode;
            return _area;
        }

        /// <summary>
        /// Works on a temporary copy so that dropping TIPO_SY never touches the edited layers. The
        /// finally block removes the copy even when zipping fails.
        /// </summary>
        private static string ZipPacchettoUpload(string CartellaStrati, string CartellaUpload)
        {
            // cartella di destinazione pacchetto .zip
            string cartellaDest = CartellaUpload;
            if (!Directory.Exists(cartellaDest)) Directory.CreateDirectory(cartellaDest);

            // path che punta al file pacchetto .zip
            string buffFilePath = Path.Combine(cartellaDest, "Consegna" + DateTime.Now.ToString("'_'yyyyMMdd'_'HHmmss") + ".zip");

            // copio gli strati nella cartella temporanea
            string cartellaStratiTemp = CopiaStratiInCartellaTemporanea(CartellaStrati);

            try
            {
                // elimino il campo TIPO_SY nei raggruppamenti (in caso ci fosse)
                RimuoviCampoTipoRG(cartellaStratiTemp);

                // creo il pacchetto .zip in output con tutti gli shape convertiti eliminando i formati diversi
                using (ZipFile zipBuffer = new ZipFile())
                {
                    zipBuffer.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression; // livello di compressione

                    // The same extensions the temporary folder was filled with. Entries go to the
                    // archive root.
                    zipBuffer.AddFiles(Directory.GetFiles(cartellaStratiTemp, "*.shp"), string.Empty);
                    zipBuffer.AddFiles(Directory.GetFiles(cartellaStratiTemp, "*.shx"), string.Empty);
                    zipBuffer.AddFiles(Directory.GetFiles(cartellaStratiTemp, "*.dbf"), string.Empty);
                    zipBuffer.AddFiles(Directory.GetFiles(cartellaStratiTemp, "*.prj"), string.Empty);

                    zipBuffer.Save(buffFilePath);
                    return buffFilePath;
                }
            }
            finally
            {
                // elimino la cartella temporanea
                Directory.Delete(cartellaStratiTemp, true);
            }
        }        

        /// <summary>
        /// The folder name is UploadStrati plus the month, day and year digits. An existing folder
        /// with that name is emptied first, so uploads on the same day reuse it. Only the top-level
        /// .shp, .dbf, .shx and .prj files are copied.
        /// </summary>
        private static string CopiaStratiInCartellaTemporanea(string cartellaStrati)
        {
            // creo la cartella temporanea nella cartella utente
            string cartellaTemporanea = Path.Combine(Path.GetTempPath(), string.Format("{0}{1:MMddyyyy}", CartellaTemporaneaStrati, DateTime.Now));
            if (Directory.Exists(cartellaTemporanea)) Directory.Delete(cartellaTemporanea, true);
            Directory.CreateDirectory(cartellaTemporanea);

            // Prendo la lista di tutti i file da ciascuna cartella dello strato
            string[] shapeFiles = Directory.GetFiles(cartellaStrati, "*.shp");
            string[] dbfFiles = Directory.GetFiles(cartellaStrati, "*.dbf");
            string[] shxFiles = Directory.GetFiles(cartellaStrati, "*.shx");
            string[] prjFiles = Directory.GetFiles(cartellaStrati, "*.prj");

            // copio tutta la lista di files (facendo l'overwrite degli eventuali file)
            var lstOrigFiles = shapeFiles.Concat(dbfFiles).Concat(shxFiles).Concat(prjFiles);
            foreach (string origFilePath in lstOrigFiles)
            {
                string nomeFile = Path.GetFileName(origFilePath);
                string pathDestinazione = Path.Combine(cartellaTemporanea, nomeFile);
                File.Copy(origFilePath, pathDestinazione, true);
            }

            return cartellaTemporanea;
        }

        /// <summary>
        /// Elimina il campo TIPO_SY nei raggruppamenti (in caso ci fosse)
        /// </summary>
        /// <param name="pathCartellaStrati"></param>
        private static void RimuoviCampoTipoRG(string pathCartellaStrati)
        {
            if (Directory.Exists(pathCartellaStrati))
            {
                Geoprocessor gp = new Geoprocessor();
                // Keeps the modified copies from being added to the open map.
                gp.AddOutputsToMap = false;

                DeleteField _deleteField = new DeleteField();

                string[] shapeFiles = Directory.GetFiles(pathCartellaStrati, "*.shp");
                foreach (string shapePath in shapeFiles)
                {
                    string shapeName = Path.GetFileName(shapePath); // nome del file non comprensivo della cartella
                    if (shapeName.Contains("_RG"))
                    {
                        string pathShape = Path.Combine(pathCartellaStrati, shapeName);
                        _deleteField.in_table = pathShape;
                        _deleteField.drop_field = "TIPO_SY";

                        object gpResult = gp.Execute(_deleteField, null);
                        // A null result means the tool failed. Its messages become the exception
                        // text, which aborts the packing.
                        if (gpResult == null)
                        {
                            object severMsg = null;
                            throw new Exception(gp.GetMessages(ref severMsg));
                        }
                    }
                }
            }
        }
                
        /// <summary>
        /// Destinazione must end with a separator, because the name is appended without one. Files
        /// from all subfolders go to the archive root, so equal names in different subfolders
        /// collide.
        /// </summary>
        private static string ZipPacchettoAllegati(string Sorgente, string Destinazione)
        {
            string nomeZip = Destinazione + "pacchetto_allegati.zip";

            DirectoryInfo directory = new DirectoryInfo(Sorgente);

            using (ZipFile zip = new ZipFile())
            {
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                foreach (FileInfo file in directory.GetFiles("*.*", System.IO.SearchOption.AllDirectories))
                {
                    string _ext = (string.IsNullOrEmpty(file.Extension) ? string.Empty : file.Extension);

                    // Any file whose extension contains "cpg" is left out of the archive.
                    if (_ext.ToLower().Contains("cpg"))
                        continue;

                    zip.AddFile(file.FullName, string.Empty);
                }

                zip.Save(nomeZip);
            }

            return nomeZip;
        }

        /// <summary>
        /// Reads the whole file into memory. The length goes through Convert.ToInt32, so a file
        /// longer than Int32.MaxValue bytes throws.
        /// </summary>
        private static byte[] FileToStream(string PercorsoFile)
        {
            FileStream file = File.OpenRead(PercorsoFile);
            byte[] buffer = new byte[file.Length];
            try
            {
                file.Read(buffer, 0, Convert.ToInt32(file.Length));
            }
            finally
            {
                file.Close();
            }
            return buffer;
        }

        #endregion
    }
}
