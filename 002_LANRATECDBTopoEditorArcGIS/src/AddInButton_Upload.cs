/*
 * Uploads the current update proposal to a remote service from ArcMap and records whether it was
 * delivered. A click makes sure the proposal dock window is open and filled, then runs a fixed
 * chain of steps: field checks on that window, a check that the edited shapefile folder holds
 * files, a notes dialog, and a login that returns a token. Next it stamps dates on the proposal's
 * AGGIORNAMENTO row in the Access workspace, copies that row and its SEZIONE feature into the
 * shapefile workspace, and calls the upload. Each step returns early on failure. Only a reply
 * reporting a completed upload marks the proposal as delivered.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.esriSystem;
using System.IO;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_Upload : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        /// <summary>
        /// Shared extension holding the current proposal (PropostaCorrente); both the enabled check
        /// and the upload read it.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione = null;
        /// <summary>
        /// Framework handle of the proposal dock window, used to query and change its visibility
        /// and caption; when it is null, clicks do nothing.
        /// </summary>
        private IDockableWindow _DockWindow = null;
        /// <summary>
        /// Add-in implementation behind the same dock window, used to fill, check and clear its
        /// fields.
        /// </summary>
        private AddInDock_ModificaProposta.AddinImpl dockableWindow = null;
        private IEditor editor = null;

        public AddInButton_Upload()
        {
            estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            // Looked up once at construction; OnUpdate reads its edit state on every refresh.
            editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");

            ESRI.ArcGIS.esriSystem.UID pID = new ESRI.ArcGIS.esriSystem.UIDClass();
            pID.Value = ThisAddIn.IDs.AddInDock_ModificaProposta;
            // The dock window is found through a UID whose value is the add-in ID, while FromID
            // below returns its implementation object.
            _DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(pID);
            dockableWindow = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInDock_ModificaProposta.AddinImpl>(ThisAddIn.IDs.AddInDock_ModificaProposta);
        }

        protected override void OnClick()
        {
            if (_DockWindow == null)
                return;            
            // Remembers whether the user already had the window open, so it is closed again after
            // the upload only when this click opened it.
            bool prima = (_DockWindow.IsVisible());

            // se il form non è aperto va prima aperto inizializzato e compilato 
            if (!_DockWindow.IsVisible())
            {               
                // The loading form is shown and DoEvents lets it paint before popolateFields
                // blocks the UI thread; the using block closes the form once the fields are
                // filled.
                using (frmCaricamento loadingForm = new frmCaricamento("Caricamento dettaglio " + Environment.NewLine + "proposta..."))
                {
                    UiUtils.SettaFinestra(loadingForm, ArcMap.Application);
                    loadingForm.Show();
                    System.Windows.Forms.Application.DoEvents();
                    dockableWindow.popolateFields(false);
                }
                //torno al titolo di modifica prima di chiudere e ripulire
                _DockWindow.Caption = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.TITOLO_DOCK_PROPRIETA_1;
                // The window must be filled before the upload, since checkFields in
                // UploadPropostaCorrente validates the values it holds.
                _DockWindow.Show(true);
            }

            //richiamo la funzione con effettua l'upload
            UploadPropostaCorrente();

            //se dopo l'upload la finestra spuntasse ancora aperta la chiudo e ripulo i campi
            if (_DockWindow.IsVisible() && !prima) {
                _DockWindow.Show(false);
                dockableWindow.cleanFields();
            }
        }

        protected override void OnUpdate()
        {
            // Enabled only when the extension is enabled, ArcMap is not in an edit session, a
            // current proposal exists, it is not marked Ridotta and its state is not Chiusa; the
            // step-by-step checks avoid reading Ridotta when there is no proposal.
            bool abilitato = (estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled);
            if (abilitato) abilitato = (editor.EditState == esriEditState.esriStateNotEditing);
            if (abilitato && estensione.PropostaCorrente != null) abilitato = !estensione.PropostaCorrente.Ridotta;
            this.Enabled = (abilitato && estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != StatoProposta.Chiusa);
        }

        /// <summary>
        /// Runs the upload chain for the current proposal. A failing step shows or logs its own
        /// message and returns, while an exception is logged and reported as one generic error.
        /// </summary>
        private void UploadPropostaCorrente()
        {
            // Set only after the service reports a completed upload and the new state is saved;
            // the finally block reads it to decide whether the result file is renamed.
            bool consegnata = false;
            // Filled by UploadProposta through its out parameter; it stays empty when the chain
            // stops before that call, so then no file is renamed.
            string resultFilePath = string.Empty;
            try
            {
                PropostaAggiornamento proposta = estensione.PropostaCorrente;

                //effettuo alcuni controlli sulla validità del form
                if (!this.dockableWindow.checkFields()) return;
             
                //controllo che ci siano feature editate da caricare
                string[] filesList = Directory.GetFiles(proposta.WorkspaceStratiEdit);
                // Only the presence of files in the folder is checked, not their names or content.
                if (filesList.Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Strati editati non presenti.\n\n" +
                        "Probabilmente non è stato avviato il processo di conversione, avviare il processo e riprovare", 
                        "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                }

                using (frmNote noteForm = new frmNote())
                {
                    // The dialog starts from the proposal's saved notes; the edited text is sent
                    // with the upload and saved back to the proposal only on success.
                    noteForm.noteConsegna = proposta.Note;
				    if (noteForm.ShowDialog(UiUtils.ArcMapWindow) == DialogResult.OK) {

					    // prima dell'upload richiedo i dati di login all'utente che saranno usati per l'autenticazione
					    string utenteId = null;
                        // LoginSdG returns the token and gives the user id through utenteId; a
                        // null token ends the chain before anything is written locally.
                        string tokenId = InterfacciaSdG.LoginSdG(out utenteId);
                        if (tokenId == null) return;

                        // faccio l'update del record proposta sul database della proposta in locale
                        //aggiorno la data di aggiornamento dell'aggiornamento su stesso DB di edit 
                        if (!UpdateAggiornamento(proposta))
                            return;

                        // riallineo i metadati negli strati da editare
                        if (!RiallineaMetadatiInStrati(proposta))
                            return;

                        // eseguo l'upload della proposta di aggiornamento
                        string esito = InterfacciaSdG.UploadProposta(proposta, noteForm.noteConsegna, tokenId, out resultFilePath);
                        // A null reply ends the chain with the proposal in its current state; the
                        // finally block still renames any result file the call produced.
                        if (esito == null) return;

                        // comunico l'esito all'utente
                        System.Windows.Forms.MessageBox.Show("Il servizio per l'upload ha restituito il seguente esito:\n\n" + esito, 
                            "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // se l'esito contiene "Upload" e "completato" aggiorno la proposta, altrimenti rimango in modifica
                        if (esito.ToUpper().Contains("UPLOAD") && esito.ToUpper().Contains("COMPLETATO"))
                        {
                            // The test uses ToUpper, so case does not matter: a reply such as
                            // "Upload completato con successo" marks the proposal Consegnata,
                            // while a reply lacking either word leaves it editable.
                            proposta.Stato = StatoProposta.Consegnata;
                            proposta.Note = noteForm.noteConsegna;                            
                            // The state and notes are saved before consegnata is set, so if this
                            // save throws, the result file is still renamed as not delivered.
                            UtilsDBTR.updatePropostaCorrente(proposta);
                            consegnata = true;
                        } 
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Problemi nell'invio della proposta di aggiornamento", ex);
                System.Windows.Forms.MessageBox.Show("Problemi nell'invio della proposta di aggiornamento", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (!consegnata) {
                    if (!string.IsNullOrEmpty(resultFilePath) && File.Exists(resultFilePath)) {
                        // Keeps the result file but marks it in its name: for example esito.xml
                        // becomes "esito (non consegnato).xml" in the same folder.
                        string newPath = Path.Combine(Path.GetDirectoryName(resultFilePath), Path.GetFileNameWithoutExtension(resultFilePath) + " (non consegnato)" + Path.GetExtension(resultFilePath));
                        File.Move(resultFilePath, newPath);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps DATA_AGG and DT_FIN with the current time on each AGGIORNAMENTO row in the Access
        /// workspace whose ID_PROP_AG matches the proposal, inside one edit operation, and saves
        /// the edits when done. It returns true even if no row matched. It runs before
        /// RiallineaMetadatiInStrati, which copies these same dates into the shapefiles.
        /// </summary>
        private bool UpdateAggiornamento(PropostaAggiornamento proposta) {
            IWorkspace2 clWorkspace;
            IWorkspaceEdit clWorkspaceEdit = null;
            try
            {
                Type factoryType = typeof(AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                // OpenFromFile with window handle 0 opens the personal geodatabase at
                // WorkspaceClassiEdit.
                clWorkspace = workspaceFactory.OpenFromFile(proposta.WorkspaceClassiEdit, 0) as IWorkspace2;
                clWorkspaceEdit = clWorkspace as IWorkspaceEdit;
                // An edit session without undo/redo is started only when none is already open.
                if (!clWorkspaceEdit.IsBeingEdited()) clWorkspaceEdit.StartEditing(false);
                IFeatureWorkspace featWorkspace = (IFeatureWorkspace)clWorkspace;
                ITable aggiornamentiTable = featWorkspace.OpenTable("AGGIORNAMENTO");
                try
                {
                    clWorkspaceEdit.StartEditOperation();
                    // A null filter returns every row, so the match on the proposal id is done in
                    // code.
                    ICursor cursor = aggiornamentiTable.Search(null, false);
                    try
                    {
                        IRow recordRow = cursor.NextRow();
                        while (recordRow != null)
                        {
							// ID_PROP_AG is read as an int and compared as text with proposta.Id:
							// a stored 42 matches Id "42" but not "042". Every matching row is
							// stamped, not only the first.
							if (((int)recordRow.get_Value(recordRow.Fields.FindField("ID_PROP_AG"))).ToString().Equals(proposta.Id)) {
                                recordRow.set_Value(recordRow.Fields.FindField("DATA_AGG"), DateTime.Now);
                                recordRow.set_Value(recordRow.Fields.FindField("DT_FIN"), DateTime.Now); // intendo per data consegna
                                recordRow.Store();
                            }
                            recordRow = cursor.NextRow();
                        }
                    }
                    finally
                    {
                        // Released in finally so the cursor is freed even when a row update
                        // throws.
                        ComReleaser.ReleaseCOMObject(cursor);
                    }
                    return true;
                }
                catch (Exception ex2)
                {
                    UiUtils.log_error("Errore aggiornamento feature di una proposta di aggiornamento", ex2);
                    System.Windows.Forms.MessageBox.Show("Attenzione: errore durante l'aggiornamento della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.",
                        "Upload proposta di aggiornamento", 
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }                
                finally
                {
                    // Closes the edit operation on success and failure alike, before the outer
                    // finally ends the session.
                    clWorkspaceEdit.StopEditOperation();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione proposta di aggiornamento", ex);
                System.Windows.Forms.MessageBox.Show("Attenzione: errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.",
                    "Upload proposta di aggiornamento",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // StopEditing(true) saves the edits; it runs on both the success and the error
                // path once the workspace has been opened for editing.
                if (clWorkspaceEdit != null) clWorkspaceEdit.StopEditing(true);
            }
        }

        /// <summary>
        /// Copies the proposal's metadata from the Access workspace into the shapefile workspace in
        /// two phases. The first phase only reads: it finds the first AGGIORNAMENTO row matching
        /// the proposal and the first SEZIONE feature carrying that row's ID_AGG. The second phase
        /// deletes each matching AGGIORNAMENTO row and SEZIONE feature in the shapefiles and writes
        /// fresh copies, so repeated uploads leave one set per proposal.
        /// </summary>
        private bool RiallineaMetadatiInStrati(PropostaAggiornamento proposta) {
            IRow aggiornamentoRowClassi = null;
            IFeature selectedSezioneFeature = null;
            // Stays -1 until the matching row is found; the SEZIONE deletion in the shapefiles
            // compares against it.
            int idAggClassi = -1;

            IWorkspace2 classiWorkspace;
            try
            {
                Type factoryType = typeof(AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                classiWorkspace = workspaceFactory.OpenFromFile(proposta.WorkspaceClassiEdit, 0) as IWorkspace2;

                IFeatureWorkspace workClassiFeatWorkspace = (IFeatureWorkspace)classiWorkspace;
                ITable aggiornamentiClassiTable = workClassiFeatWorkspace.OpenTable("AGGIORNAMENTO");
                ICursor classiAggCursor = aggiornamentiClassiTable.Search(null, false);
                aggiornamentoRowClassi = classiAggCursor.NextRow();
                while (aggiornamentoRowClassi != null)
                {
					if (((int)aggiornamentoRowClassi.get_Value(aggiornamentoRowClassi.Fields.FindField("ID_PROP_AG"))).ToString().Equals(proposta.Id)) {
                        // The loop stops at the first match and leaves aggiornamentoRowClassi on
                        // that row; its values are read later, after the cursor is released.
                        break;
                    }
                    aggiornamentoRowClassi = classiAggCursor.NextRow();
                }
                ComReleaser.ReleaseCOMObject(classiAggCursor);
                // Without this row there is nothing to copy, so the method fails before touching
                // the shapefiles.
                if (aggiornamentoRowClassi == null) {
                    UiUtils.log_error("Impossibile trovare la riga nella tabella AGGIORNAMENTO (classi) con ID_PROP_AGG = " + proposta.Id);
                    System.Windows.Forms.MessageBox.Show("Impossibile trovare la riga nella tabella AGGIORNAMENTO (classi) con ID_PROP_AGG = " + proposta.Id,
                        "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                idAggClassi = (int)aggiornamentoRowClassi.get_Value(aggiornamentoRowClassi.Fields.FindField("ID_AGG"));
                IFeatureClass sezioneClassesFeatureClass = workClassiFeatWorkspace.OpenFeatureClass("SEZIONE");
                IFeatureCursor sezioneClassesFeatCursor = sezioneClassesFeatureClass.Search(null, false);
                selectedSezioneFeature = sezioneClassesFeatCursor.NextFeature();
                // If no SEZIONE has this ID_AGG, selectedSezioneFeature ends null: the phase below
                // then deletes old shapefile sections but writes no new one.
                while (selectedSezioneFeature != null)
                {
                    int idAggSezioneClassi = (int)selectedSezioneFeature.get_Value(selectedSezioneFeature.Fields.FindField("ID_AGG"));
                    if (idAggSezioneClassi == idAggClassi)     {
                        break;
                    }
                    selectedSezioneFeature = sezioneClassesFeatCursor.NextFeature();
                }
                ComReleaser.ReleaseCOMObject(sezioneClassesFeatCursor);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nel recupero dei metadati della proposta", ex);
                System.Windows.Forms.MessageBox.Show("Attenzione: errore durante il recupero dei metadati della proposta.\n Consultare i log per maggiori dettagli.",
                    "Upload proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            IWorkspace2 strati_workspace = null;
            IWorkspaceEdit strati_workspaceEdit = null;
            ICursor aggiornamentiTableCursor = null;
            IFeatureCursor sezione_cursor = null;
            try
            {
                Type factoryType = typeof(ShapefileWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                // Opens the shapefile folder at WorkspaceStratiEdit; every change below happens in
                // one edit operation that the finally block closes and saves.
                strati_workspace = workspaceFactory.OpenFromFile(proposta.WorkspaceStratiEdit, 0) as IWorkspace2;
                strati_workspaceEdit = strati_workspace as IWorkspaceEdit;
                if (!strati_workspaceEdit.IsBeingEdited()) strati_workspaceEdit.StartEditing(false);
                strati_workspaceEdit.StartEditOperation();

                IFeatureWorkspace stratiFeatWorkspace = (IFeatureWorkspace)strati_workspace;
                ITable aggiornamentiStratiTable = stratiFeatWorkspace.OpenTable("AGGIORNAMENTO");
                aggiornamentiTableCursor = aggiornamentiStratiTable.Search(null, false);
                IRow aggiornamentoRow = aggiornamentiTableCursor.NextRow();
                while (aggiornamentoRow != null)
                {
                    // Deletes all rows for this proposal, using the same int-to-text comparison as
                    // the Access table.
                    if (((int)aggiornamentoRow.get_Value(aggiornamentoRow.Fields.FindField("ID_PROP_AG"))).ToString().Equals(proposta.Id)) aggiornamentoRow.Delete();
                    aggiornamentoRow = aggiornamentiTableCursor.NextRow();
                }

                // The new row takes its values from the Access row; CopiaCampo skips empty values
                // except in date fields.
                IRow aggiornamentoRowStrati = aggiornamentiStratiTable.CreateRow();
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "ID_AGG");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "DATA_AGG");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "TIPO_AGG");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "TP_PROC_AM");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "ID_PROP_AG");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "DESCRIZ");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "ENTE");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "OPERATORE");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "DT_INI");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "DT_FIN");
                CopiaCampo(aggiornamentoRowClassi, aggiornamentoRowStrati, "SCALA");
                aggiornamentoRowStrati.Store();
                ComReleaser.ReleaseCOMObject(aggiornamentiTableCursor);

                IFeatureClass sezioneFeatureClass = stratiFeatWorkspace.OpenFeatureClass("SEZIONE");
                sezione_cursor = sezioneFeatureClass.Search(null, false);
                IFeature sezioneFeature = sezione_cursor.NextFeature();
                while (sezioneFeature != null)
                {
                    int idAggSezione = (int)sezioneFeature.get_Value(sezioneFeature.Fields.FindField("ID_AGG"));
                    // Sections are matched by the ID_AGG taken from the Access row, not by
                    // proposal id.
                    if (idAggSezione == idAggClassi) sezioneFeature.Delete();
                    sezioneFeature = sezione_cursor.NextFeature();
                }

                if (selectedSezioneFeature != null) {
                    IFeature sezioneFeatStrati = sezioneFeatureClass.CreateFeature();
                    // ID_CV, ID_F and CODCS are set here rather than copied; ID_F gets a fresh
                    // GUID string on each upload.
                    sezioneFeatStrati.set_Value(sezioneFeatStrati.Fields.FindField("ID_CV"), "SEZ");
                    sezioneFeatStrati.set_Value(sezioneFeatStrati.Fields.FindField("ID_F"), Guid.NewGuid().ToString());
                    sezioneFeatStrati.set_Value(sezioneFeatStrati.Fields.FindField("CODCS"), (int)3);
                    // ShapeCopy gives the new feature its own geometry rather than the source
                    // feature's object.
                    sezioneFeatStrati.Shape = selectedSezioneFeature.ShapeCopy;

                    CopiaCampo(selectedSezioneFeature, sezioneFeatStrati, "TY_E");
                    CopiaCampo(selectedSezioneFeature, sezioneFeatStrati, "ID_E");
                    CopiaCampo(selectedSezioneFeature, sezioneFeatStrati, "TY_SEZ");
                    CopiaCampo(selectedSezioneFeature, sezioneFeatStrati, "NOME");
                    CopiaCampo(selectedSezioneFeature, sezioneFeatStrati, "SCALA");
                    CopiaCampo(selectedSezioneFeature, sezioneFeatStrati, "ID_AGG");
                    sezioneFeatStrati.Store();
                }
                
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nell'aggiornamento dei metadati della proposta sugli strati", ex);
                System.Windows.Forms.MessageBox.Show("Attenzione: Errore nell'aggiornamento dei metadati della proposta sugli strati.\n Consultare i log per maggiori dettagli.",
                    "Upload proposta di aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (aggiornamentiTableCursor != null) ComReleaser.ReleaseCOMObject(aggiornamentiTableCursor);
                if (sezione_cursor != null) ComReleaser.ReleaseCOMObject(sezione_cursor);
                if (strati_workspaceEdit != null)
                {
                    // Runs on both success and error, so changes stored before an error are also
                    // saved.
                    strati_workspaceEdit.StopEditOperation();
                    strati_workspaceEdit.StopEditing(true);
                }
            }
        }

        /// <summary>
        /// copia il valore di un campo da una riga all'altra se i campi sono popolati
        /// </summary>
        private void CopiaCampo(IRow oldRow, IRow newRow, string fieldName) {
            // Example: a null DESCRIZ is not written, so the target keeps its default value, while
            // a null DT_FIN is written as null because the target field is a date.
            object valueToCopy;
            IField newField = newRow.Fields.get_Field(newRow.Fields.FindField(fieldName));
            valueToCopy = oldRow.get_Value(oldRow.Fields.FindField(fieldName));
            //se il campo non è vuoto oppure è di tipo data
            if ((valueToCopy != DBNull.Value && valueToCopy != null) || newField.Type == esriFieldType.esriFieldTypeDate)
                newRow.set_Value(newRow.Fields.FindField(fieldName), valueToCopy);
        }
    }
}
