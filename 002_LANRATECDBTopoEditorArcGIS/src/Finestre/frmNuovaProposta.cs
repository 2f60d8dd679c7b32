using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Proxy;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.EditorExt;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    public partial class frmNuovaProposta : Form
    {
        private PropostaAggiornamento _proposta = null;
        private Dictionary<Int32, String> tipoProposta = null;
        
        public frmNuovaProposta()
        {
            InitializeComponent();

            try
            {
                tipoProposta = new Dictionary<int, string>();
                // Sorted by name, so the combo lists the types alphabetically.
                foreach (TipoProposta t in AddInExtension_EditorDBTopo.Settings.TipiProposta.OrderBy(t => t.Nome))
                {
                    // Add throws on a duplicate Codice, which jumps to the catch before the combo
                    // is bound.
                    tipoProposta.Add(t.Codice, t.Nome);
                }

                // Created after the type loop, so if the loop throws, _proposta stays null.
                _proposta = new PropostaAggiornamento();

                this.cbTipoRichiesta.DataSource = new BindingSource(tipoProposta, null);
                this.cbTipoRichiesta.DisplayMember = "Value";
                this.cbTipoRichiesta.ValueMember = "Key";

                // Selects the first type in settings order, not the first in the sorted list. An
                // empty list throws here and is only logged, leaving no selection. Validation then
                // rejects the submit because SelectedIndex is -1.
                this.cbTipoRichiesta.SelectedValue = AddInExtension_EditorDBTopo.Settings.TipiProposta[0].Codice;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di inizializzazione", ex);
            }
        }

        private void tsbInvia_Click(object sender, EventArgs e)
        {
            // With no layers in the map there is nothing to frame the zone on, so the user is
            // stopped before being asked to confirm.
            if (ArcMap.Document.FocusMap.LayerCount == 0)
            {
                MessageBox.Show("ATTENZIONE: E' necessario caricare in mappa almeno un strato cartografico\nper inquadrare la zona di aggiornamento.", "Nuova prenotazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            else if (MessageBox.Show("ATTENZIONE: Una volta prenotata, non sarà più possibile modificare la zona di aggiornamento.\nProcedere con la prenotazione della zona di aggiornamento ?", "Nuova prenotazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                IGeometry selectedUpdateZone = this.getSelectedZonaAggiornamento();
                if (selectedUpdateZone == null) return; //Controllo se ho selezionato una (ed una sola) geometria

                if (selectedUpdateZone.GeometryType != esriGeometryType.esriGeometryPolygon)
                {
                    MessageBox.Show("ATTENZIONE: La selezione della zona di aggiornamento deve essere rappresentata da un'area poligonale chiusa", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else if (UiUtils.IsMultiPartGeometry(selectedUpdateZone))
                {
                    MessageBox.Show("ATTENZIONE: La selezione della zona di aggiornamento deve essere rappresentata da un singolo poligono privo di isole", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else if (validatePropostaDiAggiornamento())
                {
                    String operatore = null;
                    // A null user ends the click. operatore is the value later written to the
                    // OPERATORE column.
                    String logged_user = LANRATEC.DBTopo.EditorArcGIS.Utils.InterfacciaSdG.LoginSdG(out operatore);
                    if (logged_user == null)
                        return;

                    // From here on the zone is booked on the server. Every later failure calls
                    // rollBackCreation, which deletes only the local folder; nothing in this
                    // method releases the booking. The type code is sent as the text of
                    // SelectedValue.
                    risultatoPrenotazione res = LANRATEC.DBTopo.EditorArcGIS.Utils.InterfacciaSdG.PrenotaProposta(
                            selectedUpdateZone,
                            cbTipoRichiesta.SelectedValue.ToString(),
                            txtDescrizione.Text,
                            logged_user);
                    if (res == null)
                        return;

                    try
                    {
                        if (res.esito)
                        {
                            //Creazione della cartella di lavoro per la proposta
                            PropostaAggiornamento p = new PropostaAggiornamento { Nome = txtNome.Text.Trim() };
                            string dirProposta = p.CartellaPrincipale;

                            if (!creaStrutturaSuFileSystem(dirProposta))
                            {
                                rollBackCreation(dirProposta);
                                return;
                            }

                            //Copiatura degli allegati
                            bool coptError = false;
                            // Every row is attempted and a failure only sets the flag, so the
                            // rollback below runs once, after all copies. copiaFile logs the
                            // cause.
                            foreach (DataGridViewRow allegato in this.dgvAllegati.Rows)
                            {
                                try
                                {
                                    // The destination name is the file name shown in the grid, and
                                    // copiaFile overwrites. Two attachments with the same file
                                    // name from different folders end up as one file, with the
                                    // later copy winning, and the same path is added twice to
                                    // Allegati.
                                    copiaFile(allegato.Cells["pathColumn"].Value as String, Path.Combine(p.CartellaAllegati, allegato.Cells["nameColumn"].Value as String));
                                    _proposta.Allegati.Add(Path.Combine(p.CartellaAllegati, allegato.Cells["nameColumn"].Value as String));
                                }
                                catch (Exception)
                                {
                                    coptError = true;
                                }
                            }
                            if (coptError)
                            {
                                MessageBox.Show("ERRORE: Non è stato possibile copiare alcuni file in " + p.CartellaAllegati + "\nConsultare i log per maggiori dettagli.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                rollBackCreation(dirProposta);
                                return;
                            }

                            //Copiatura mdb classi
                            try
                            {
                                // Copies the template classes database from the repository root
                                // into the new proposal. A failure rolls back the folder.
                                copiaFile(Path.Combine(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale,
                                    LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.TEMPLATE_MDB_CLASSI_NAME), p.PathMdbClassiEdit);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message + "\nConsultare i log per maggiori dettagli.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                rollBackCreation(dirProposta);
                                return;
                            }

                            //Imposto la proposta corrente
                            if (!aggiornaPropostaCorrente(res.idProposta.ToString(), selectedUpdateZone))
                            {
                                rollBackCreation(dirProposta);
                                return;
                            }

                            //Aggiorno il database locale
                            if (!addPropostaToLocalGeoDatabase(_proposta))
                            {
                                rollBackCreation(dirProposta);
                                return;
                            }

                            //Memorizzo in AGGIORNAMENTO la nuova proposta
                            if (!addAggiornamentoRow(_proposta, operatore))
                            {
                                rollBackCreation(dirProposta);
                                return;
                            }
                            MessageBox.Show("La zona di aggiornamento richiesta è stata prenotata\ncorrettamente ed è identificata dall'ID Proposta:\n" + _proposta.Id, "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Cleared before closing, as the cancel button also does.
                            _proposta = null;
                            this.Close();
                        }
                        else
                        {
                            MessageBox.Show(res.messaggio, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }

        private void tsbAnnulla_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("ATTENZIONE: Tutte le modifiche non salvate andranno perse.\nContinuare?", "Nuova proposta aggiornamento", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                _proposta = null;
                this.Close();
            }
        }

        #region Gestione degli allegati
        private void btnAllega_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Tutti i files (*.*)|*.*";
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (ofd.ShowDialog(UiUtils.ArcMapWindow) == DialogResult.OK && !string.IsNullOrEmpty(ofd.FileName))
                {
                    // The values follow the column order: the hidden selection flag, the file
                    // name, then the full path.
                    this.dgvAllegati.Rows.Add(new object[] { false, ofd.SafeFileName, ofd.FileName });
                    this.dgvAllegati.Refresh();
                }
            }
        }

        private void dgvAllegati_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            switch (e.ColumnIndex)
            {
                // Indices 3 and 4 are viewColumn and delColumn in the designer's column order;
                // reordering the columns there changes these cases.
                case 3: //Visualizzo il file
                    this.showFile(this.dgvAllegati.Rows[e.RowIndex].Cells["pathColumn"].Value as String);
                    break;
                case 4: //Cancello il file
                    this.deleteFile(this.dgvAllegati.Rows[e.RowIndex]);
                    break;
            }
        }
        #endregion

        #region Gestione dei comandi di editing sulla Zona di Aggiornamento (EditText nell'XML)
        private void tsbDrawRect_Click(object sender, EventArgs e)
        {
            IApplication arcMap = ArcMap.Application;

            /**
             * Comando DRAW RECTANGLE
             * Path: {3A9767C3-F253-11D0-83A4-080009B996CC} commandId
             * */

            UID uid = null;
            try
            {
                uid = new UIDClass();
                // The identifier picks the ArcMap command named in the comment above. Assigning
                // the found item to CurrentTool activates it on the map.
                uid.Value = "{3A9767C3-F253-11D0-83A4-080009B996CC}";

                ICommandItem command = arcMap.Document.CommandBars.Find(uid, false, false);
                arcMap.CurrentTool = command;
                uid = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile richiamare il comando DRAW RECTANGLE.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile richiamare il comando DRAW RECTANGLE.", ex);
            }
        }

        private void tsbDrawPoly_Click(object sender, EventArgs e)
        {
            IApplication arcMap = ArcMap.Application;

            /**
             * Comando DRAW POLYGON
             * Path: {12957C21-F327-11D0-83A5-080009B996CC} commandId
             * */

            UID uid = null;
            try
            {
                uid = new UIDClass();
                uid.Value = "{12957C21-F327-11D0-83A5-080009B996CC}";

                ICommandItem command = arcMap.Document.CommandBars.Find(uid, false, false);
                uid = null;
                arcMap.CurrentTool = command;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile richiamare il comando DRAW POLYGON.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile richiamare il comando DRAW POLYGON.", ex);
            }
        }

        private void tsbRotate_Click(object sender, EventArgs e)
        {
            IApplication arcMap = ArcMap.Application;

            /**
             * Comando ROTATE
             * Path: {66770314-FBC0-11D1-A24E-080009B6F22B} commandId
             * */

            UID uid = null;
            try
            {
                uid = new UIDClass();
                uid.Value = "{66770314-FBC0-11D1-A24E-080009B6F22B}";

                ICommandItem command = arcMap.Document.CommandBars.Find(uid, false, false);
                ICommand comm = (ICommand)command;
                // The tool is activated only when ArcMap reports the command as enabled; otherwise
                // the user is told to select the zone first.
                if (comm.Enabled)
                    arcMap.CurrentTool = command;
                else
                    MessageBox.Show("Selezionare la zona di aggiornamento da modificare!", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                uid = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile richiamare il comando ROTATE.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile richiamare il comando ROTATE.", ex);
            }
        }

        private void tsbEditVertices_Click(object sender, EventArgs e)
        {
            IApplication arcMap = ArcMap.Application;

            /**
             * Comando EDIT VERTICES
             * Path: {D5109671-75B9-11D2-A2D3-080009B6F22B} commandId
             * */

            UID uid = null;
            try
            {
                uid = new UIDClass();
                uid.Value = "{D5109671-75B9-11D2-A2D3-080009B6F22B}";

                ICommandItem command = arcMap.Document.CommandBars.Find(uid, false, false);
                ICommand comm = (ICommand)command;
                // Same rule as tsbRotate_Click: the tool is activated only when the command is
                // enabled.
                if (comm.Enabled == true)
                    arcMap.CurrentTool = command;
                else
                    MessageBox.Show("La zona di aggiornamento non risulta selezionata, o non è modificabile!", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                uid = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile richiamare il comando EDIT VERTICES.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile richiamare il comando EDIT VERTICES.", ex);
            }
        }
        #endregion

        #region Ausiliari
        private void rollBackCreation(string pathProposta)
        {
            DirectoryInfo di = new DirectoryInfo(pathProposta);
            try
            {
                // Deletes the folder recursively. A failure is only shown and logged, never
                // rethrown, so callers return in every case and the folder may remain.
                if (di.Exists)
                    di.Delete(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ATTENZIONE: Non è stato possibile effettuare il rollback dell'operazione.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                UiUtils.log_error("Rollback creazione proposta", ex);
            }
            finally { di = null; }
        }

        private Boolean creaStrutturaSuFileSystem(string dirProposta)
        {
            try
            {
                // The root folder is made first. Each creaDirectory throws a plain Exception whose
                // message is shown below, so the first failure skips the remaining folders and
                // leaves the ones already created for the caller's rollback.
                creaDirectory(dirProposta);
                creaDirectory(Path.Combine(dirProposta, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_EDIT));
                creaDirectory(Path.Combine(dirProposta, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_ORIG));
                creaDirectory(Path.Combine(dirProposta, Properties.Resources.PATH_PRENOTAZIONE_STRATI));
                creaDirectory(Path.Combine(dirProposta, Properties.Resources.PATH_PRENOTAZIONE_STRATI_EDIT));
                creaDirectory(Path.Combine(dirProposta, Properties.Resources.PATH_ALLEGATI));
                creaDirectory(Path.Combine(dirProposta, Properties.Resources.PATH_UPLOAD));
                creaDirectory(Path.Combine(dirProposta, Properties.Resources.PATH_DOWNLOAD));
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        private Boolean aggiornaPropostaCorrente(string idProposta, IGeometry zonaAggiornamento)
        {
            try
            {
                _proposta.Nome = txtNome.Text.Trim();
                // Description and notes are set only when the box is non-empty; otherwise
                // _proposta keeps its previous values. Text made only of spaces passes the check
                // and becomes an empty string after Trim.
                if (!string.IsNullOrEmpty(txtDescrizione.Text)) _proposta.Descrizione = txtDescrizione.Text.Trim();
                if (!string.IsNullOrEmpty(txtNote.Text)) _proposta.Note = txtNote.Text.Trim();
                _proposta.Stato = StatoProposta.Zona_Prenotata;
                _proposta.Id = idProposta;
                // Single throws if no type, or more than one type, has the selected code, and the
                // catch then returns false. The cast works because the combo's values are the int
                // keys of tipoProposta.
                _proposta.Tipo = AddInExtension_EditorDBTopo.Settings.TipiProposta.Single(t => t.Codice == (Int32)cbTipoRichiesta.SelectedValue);
                // These are two separate DateTime.Now reads, so the creation and last-modified
                // times can differ slightly.
                _proposta.DataCreazione = DateTime.Now;
                _proposta.DataUltimaModifica = DateTime.Now;
                _proposta.Ridotta = false;
                _proposta.ZonaAggiornamento = zonaAggiornamento;
                return _proposta.ZonaAggiornamento != null;
            }
            catch (Exception) { return false; }
        }

        private Boolean validatePropostaDiAggiornamento()
        {
            try
            {
                if (string.IsNullOrEmpty(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale))
                {
                    MessageBox.Show("ATTENZIONE: Non è stato specificato il percorso del repository locale nel file di configurazione.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                else if (!Directory.Exists(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale))
                {
                    // A missing repository root is created rather than rejected.
                    try { creaDirectory(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale); }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(this.txtNome.Text.Trim()))
                {
                    MessageBox.Show("ATTENZIONE: E' necessario assegnare un nome di progetto alla proposta di aggiornamento.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                else
                {
                    PropostaAggiornamento p = new PropostaAggiornamento { Nome = this.txtNome.Text.Trim() };
                    // An existing folder with this name means a local project already uses it, so
                    // the submit is refused before anything is booked.
                    if (Directory.Exists(p.CartellaPrincipale))
                    {
                        MessageBox.Show("ATTENZIONE: Il progetto specificato è già presente nel repository locale.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    else
                    {
                        try { Directory.CreateDirectory(p.CartellaPrincipale); }
                        catch (Exception ex)
                        {
                            MessageBox.Show("ATTENZIONE: Non è possibile creare la cartella\n" + p.CartellaPrincipale + "\n\nSi è verificato il seguente errore:\n" + ex.ToString(), "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        // The project folder is created and deleted at once only to prove that the
                        // trimmed name works as a folder under the repository. The real structure
                        // is made after the server booking. An exception from this delete reaches
                        // the outer catch and returns false with no message.
                        Directory.Delete(p.CartellaPrincipale, true);
                    }
                }

                // Repeats the single-graphic check against the map's current graphics.
                if (!hasSelectedZonaAggiornamento()) return false;
                    
                if (cbTipoRichiesta.SelectedIndex < 0) {
                    MessageBox.Show("ATTENZIONE: E' necessario specificare la tipologia di richiesta.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        private Boolean hasSelectedZonaAggiornamento()
        {
            IMxApplication mxApplication = (IMxApplication)ArcMap.Application;
            IMxDocument mxDocument = (IMxDocument)ArcMap.Application.Document;
            IGraphicsContainerSelect elementSelect = (IGraphicsContainerSelect)mxDocument.FocusMap;

            // SelectAllElements selects every graphic element in the focus map, so the zone is
            // whatever single graphic the map holds. Any other graphic, such as text or a second
            // shape, pushes the count above one and the check fails. The selection is left in
            // place afterwards.
            elementSelect.SelectAllElements();

            if (elementSelect.ElementSelectionCount == 0)
            {
                MessageBox.Show("ATTENZIONE: Non è stata selezionata nessuna zona di aggiornamento.", "Nuova proposta di aggiornamento.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else if (elementSelect.ElementSelectionCount == 1)
            {
                //Prendo la sola geometria selezionata
                IElement geom = elementSelect.SelectedElement(0);
                IGeometry tmp = geom.Geometry;
                return true;
            }
            else
            {
                MessageBox.Show("ATTENZIONE: Sono state rilevate più geometrie per la zona di aggiornamento.", "Nuova proposta di aggiornamento.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        private IGeometry getSelectedZonaAggiornamento()
        {
            IMxApplication mxApplication = (IMxApplication)ArcMap.Application;
            IMxDocument mxDocument = (IMxDocument)ArcMap.Application.Document;
            IGraphicsContainerSelect elementSelect = (IGraphicsContainerSelect)mxDocument.FocusMap;
            // Same rule as hasSelectedZonaAggiornamento: all graphics are selected and exactly one
            // must exist. This runs before validation, and validation repeats the count.
            elementSelect.SelectAllElements();

            if (elementSelect.ElementSelectionCount == 0)
            {
                MessageBox.Show("ATTENZIONE: Non è stata rilevata nessuna zona di aggiornamento.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            else if (elementSelect.ElementSelectionCount == 1)
            {
                //Prendo la sola geometria selezionata
                IElement geom = elementSelect.SelectedElement(0);
                return geom.Geometry;
            }
            else
            {
                MessageBox.Show("ATTENZIONE: Sono state rilevate più geometrie per la zona di aggiornamento.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
        }

        private void creaDirectory(string dirPath)
        {
            // The catches below turn each failure into a plain Exception carrying a user message,
            // which callers show. PathTooLongException and DirectoryNotFoundException derive from
            // IOException, and ArgumentNullException derives from ArgumentException, so the
            // specific catches must stay above the general ones. CreateDirectory also creates
            // missing parents and does nothing if the folder exists.
            try { Directory.CreateDirectory(dirPath); }
            catch (PathTooLongException ptle)
            {
                UiUtils.log_error("Il percorso " + dirPath + " è troppo lungo.", ptle);
                throw new Exception("ATTENZIONE: Errore durante la creazione della cartella " + dirPath);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                UiUtils.log_error("Il percorso " + dirPath + " non è valido.", dnfe);
                throw new Exception("ATTENZIONE: Errore durante la creazione della cartella " + dirPath);
            }
            catch (IOException ioe)
            {
                UiUtils.log_error("Il percorso " + dirPath + " non rappresenta una directory.", ioe);
                throw new Exception("ATTENZIONE: Errore durante la creazione della cartella " + dirPath);
            }
            catch (UnauthorizedAccessException uae)
            {
                // The message names the repository root, not dirPath, whichever folder failed.
                UiUtils.log_error("Non si hanno i privilegi per scrivere in " + LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale, uae);
                throw new Exception("ATTENZIONE: Non si hanno i privilegi per scrivere in " + LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale);
            }
            catch (ArgumentNullException ane)
            {
                UiUtils.log_error("Il percorso non è stato specificato.", ane);
                throw new Exception("ATTENZIONE: Il percorso non è stato specificato.");
            }
            catch (ArgumentException ae)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi.", ae);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi.");
            }
            catch (NotSupportedException nse)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi (:).", nse);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi (:).");
            }
        }

        private void copiaFile(string sourcePath, string destPath)
        {
            // Overwrites an existing destination. The catches follow the same order rule as
            // creaDirectory; FileNotFoundException is also an IOException.
            try { File.Copy(sourcePath, destPath, true); }
            catch (PathTooLongException ptle)
            {
                UiUtils.log_error("Il percorso " + destPath + " è troppo lungo.", ptle);
                throw new Exception("ATTENZIONE: Errore durante la copia del file " + sourcePath);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                UiUtils.log_error("Il percorso " + sourcePath + " o " + destPath + " non sono validi.", dnfe);
                throw new Exception("ATTENZIONE: Errore durante la copia del file " + sourcePath);
            }
            catch (FileNotFoundException fnfe)
            {
                UiUtils.log_error("Il file " + sourcePath + " non è stato trovato.", fnfe);
                throw new Exception("ATTENZIONE: Errore durante la copia del file " + sourcePath);
            }
            catch (IOException ioe)
            {
                UiUtils.log_error("Si è verificato un errore di scrittura/lettura del file " + sourcePath, ioe);
                throw new Exception("ATTENZIONE: Errore durante la copia del file " + sourcePath);
            }
            catch (UnauthorizedAccessException uae)
            {
                UiUtils.log_error("Non si hanno i privilegi per scrivere il file " + destPath, uae);
                throw new Exception("ATTENZIONE: Non si hanno i privilegi per scrivere il file " + destPath);
            }
            catch (ArgumentNullException ane)
            {
                UiUtils.log_error("Il percorso non è stato specificato.", ane);
                throw new Exception("ATTENZIONE: Il percorso non è stato specificato.");
            }
            catch (ArgumentException ae)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi.", ae);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi.");
            }
            catch (NotSupportedException nse)
            {
                UiUtils.log_error("Il percorso contiene caratteri non ammessi (:).", nse);
                throw new Exception("ATTENZIONE: Il percorso contiene caratteri non ammessi (:).");
            }
        }

        private void deleteFile(DataGridViewRow row)
        {
            if (MessageBox.Show("Il file verrà eliminato dalla proposta di aggiornamento.\nContinuare?", "Nuova proposta di aggiornamento", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Removes only the grid row; the file on disk is untouched.
                this.dgvAllegati.Rows.Remove(row);
                this.dgvAllegati.Refresh();
            }
        }

        private void showFile(string filePath)
        {
            // Opens the file with its associated program. A Win32Exception is shown with its own
            // message.
            try { System.Diagnostics.Process.Start(filePath); }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show(ex.Message, "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (System.IO.FileNotFoundException)
            {
                MessageBox.Show("Il file " + filePath + " non è esiste.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private Boolean addPropostaToLocalGeoDatabase(PropostaAggiornamento proposta)
        {
            IWorkspace2 wsp = null;
            IWorkspaceEdit wse = null;
            try
            {
                // Opens the personal geodatabase through its ProgID, so the Access workspace
                // factory must be registered on the machine.
                Type t = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory wsf = (IWorkspaceFactory)Activator.CreateInstance(t);
                string mdbLocale = Path.Combine(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale,
                        LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.REPOSITORY_MDB);
                wsp = wsf.OpenFromFile(mdbLocale, 0) as IWorkspace2;

                wse = wsp as IWorkspaceEdit;
                // Editing starts without undo/redo, and only if no session is already open on this
                // workspace.
                if (!wse.IsBeingEdited())
                    wse.StartEditing(false);

                IFeatureClass featClass;
                IFeatureWorkspace featWsp = (IFeatureWorkspace)wsp;
                featClass = featWsp.OpenFeatureClass(Properties.Resources.FEATURE_CLASS_PROPOSTE);
                bool stored = false;
                try
                {
                    wse.StartEditOperation();

                    IFeature feature = featClass.CreateFeature();

                    IGeometry geom = proposta.ZonaAggiornamento;
                    
                    feature.Shape = geom;
                    // FindField returns -1 for a missing field, which makes set_Value throw. The
                    // catch below then reports the failure and returns false.
                    feature.set_Value(feature.Fields.FindField("Nome"), proposta.Nome);
                    feature.set_Value(feature.Fields.FindField("Stato"), (int)proposta.Stato);
                    feature.set_Value(feature.Fields.FindField("Descrizione"), proposta.Descrizione);
                    feature.set_Value(feature.Fields.FindField("Nota"), proposta.Note);
                    feature.set_Value(feature.Fields.FindField("DataCreazione"), proposta.DataCreazione);
                    feature.set_Value(feature.Fields.FindField("ID"), proposta.Id);
                    feature.set_Value(feature.Fields.FindField("Tipo"), proposta.Tipo.Codice);
                    feature.set_Value(feature.Fields.FindField("Ridotta"), proposta.Ridotta ? 1 : 0);
                    // ID_FONTE is written only when a default source is set. Otherwise it keeps
                    // whatever value the new feature gets from the class.
                    if (proposta.FontePredefinita != null)
                        feature.set_Value(feature.Fields.FindField("ID_FONTE"), proposta.FontePredefinita.ID_FONTE);
                    feature.Store();
                    stored = true;

                    return true;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore creazione feature di una proposta di aggiornamento", ex);
                    MessageBox.Show("ATTENZIONE: Errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                finally
                {
                    // Closes the edit operation on success and aborts it on failure, before the
                    // outer finally stops the session.
                    if (stored)
                        wse.StopEditOperation();
                    else
                        wse.AbortEditOperation();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione proposta di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: Errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                if (wse != null)
                    wse.StopEditing(true);
            }
        }

        private Boolean addAggiornamentoRow(PropostaAggiornamento proposta, string operatore)
        {
            IWorkspace2 wsp = null;
            IWorkspaceEdit wse = null;
            try
            {
                Type t = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory wsf = (IWorkspaceFactory)Activator.CreateInstance(t);
                wsp = wsf.OpenFromFile(proposta.WorkspaceClassiEdit, 0) as IWorkspace2;

                wse = wsp as IWorkspaceEdit;
                if (!wse.IsBeingEdited())
                    wse.StartEditing(false);

                IFeatureWorkspace featWsp = (IFeatureWorkspace)wsp;
                ITable table = featWsp.OpenTable("AGGIORNAMENTO");
                try
                {
                    wse.StartEditOperation();

                    string ente = AddInExtension_EditorDBTopo.Settings.EntePredefinito;
                    IRow row = table.CreateRow();
                    // ID_AGG and ID_PROP_AG both take the id returned by the server booking.
                    row.set_Value(row.Fields.FindField("ID_AGG"), proposta.Id);
                    row.set_Value(row.Fields.FindField("TIPO_AGG"), 1);
                    row.set_Value(row.Fields.FindField("ID_PROP_AG"), proposta.Id);
                    row.set_Value(row.Fields.FindField("DESCRIZ"), proposta.Descrizione);
                    row.set_Value(row.Fields.FindField("ENTE"), ente);
                    row.set_Value(row.Fields.FindField("OPERATORE"), operatore);
                    row.set_Value(row.Fields.FindField("DT_INI"), proposta.DataCreazione);
                    row.Store();

                    // The designer sets cbSezione checked and hidden, so the SEZIONE feature is
                    // written unless code elsewhere changes the box. The feature shares one edit
                    // operation with the AGGIORNAMENTO row.
                    if (cbSezione.Checked)
                    {
                        IFeatureClass featClass = featWsp.OpenFeatureClass("SEZIONE");
                        IFeature feature = featClass.CreateFeature();
                        IGeometry geom = proposta.ZonaAggiornamento;
                        feature.Shape = geom;
                        feature.set_Value(feature.Fields.FindField("TY_E"), "SEZ");
                        // ID_E gets a new random GUID string on every call.
                        feature.set_Value(feature.Fields.FindField("ID_E"), Guid.NewGuid().ToString());
                        feature.set_Value(feature.Fields.FindField("ID_AGG"), proposta.Id);
                        feature.Store();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore creazione feature di una proposta di aggiornamento", ex);
                    MessageBox.Show("ATTENZIONE: Errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                finally
                {
                    wse.StopEditOperation();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione proposta di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: Errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.", "Nuova proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                if (wse != null)
                    wse.StopEditing(true);
            }
        }
        #endregion
    }
}
