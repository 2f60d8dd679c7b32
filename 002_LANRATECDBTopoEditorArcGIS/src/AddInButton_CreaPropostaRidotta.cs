/*
 * Exports the loaded update proposal as a zip package from which a reduced proposal can be
 * created, and keeps the button disabled when that makes no sense. A click asks the user to
 * confirm and then asks for the zip path. A progress form then walks through three numbered steps:
 * saving the map document, writing a properties XML that marks the proposal as reduced, and
 * packing the workspaces, project, attachments and XML into the zip. The progress form's Annulla
 * flag is checked between steps so the user can stop before the next one starts, and failures are
 * logged and end the export early.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

using Ionic.Zip;

using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Properties;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Classe per la gestione del click sul pulsante di creazione di una nuova proposta ridotta
    /// </summary>
    public class AddInButton_CreaPropostaRidotta : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        // estensione
        private AddInExtension_EditorDBTopo estensione = null;

        /// <summary>
        /// Resolves the shared extension instance once, so OnClick and OnUpdate both read the same
        /// current proposal.
        /// </summary>
        public AddInButton_CreaPropostaRidotta()
        {
            estensione = AddInExtension_EditorDBTopo.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        protected override void OnClick()
        {

            CreaPropostaRidotta();
        }

        /// <summary>
        /// Metodo per la creazione di una proposta ridotta
        /// </summary>
        private void CreaPropostaRidotta()
        {
            // Declared outside the try so the success path after it can close the progress form
            // and name the written file.
            frmElaborazioni frmElab = null;
            string NomeFile = string.Empty;

            // The outer catch turns any unexpected exception into a log entry and one error
            // message, while the inner try blocks handle the save and zip steps with their own
            // step-state updates.
            try
            {
                // se la proposta corrente è ridotta esci con errore
                if (estensione.PropostaCorrente.Ridotta)
                {
                    // A proposal already marked reduced cannot be reduced again; OnUpdate normally
                    // keeps the button disabled in that case, and this repeats the rule at click
                    // time.
                    System.Windows.Forms.MessageBox.Show("Impossibile esportare i dati per creare una Proposta di Aggiornamento Ridotta, la proposta attualmente caricata è già ridotta", "Creazione PdA Ridotta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // chiedi conferma all'utente
                if (System.Windows.Forms.MessageBox.Show("Sei sicuro di voler esportare i dati per la creazione di una Proposta di Aggiornamento Ridotta ?", "Conferma creazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes) return;

                // chiedi il percorso di salvataggio
                string NomeTemp = string.Empty;
                // The dialog is disposed as soon as the path is read; cancelling it ends the
                // export before any file or step is touched.
                using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.Title = "Salva esportazione dati per PdA Ridotta";
                    dialog.OverwritePrompt = true;
                    dialog.AddExtension = true;
                    dialog.Filter = "Zip file (*.zip)|*.zip";
                    dialog.DefaultExt = "zip";
                    // The suggested name is the proposal's normalized name followed by "
                    // (Ridotta)", and AddExtension appends .zip when the user does not type it.
                    dialog.FileName = estensione.PropostaCorrente.NomeNormalizzato + " (Ridotta)";
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    NomeTemp = dialog.FileName;

                }

                // The user already agreed to overwrite through OverwritePrompt, so any existing
                // archive at this path is removed before the new one is built.
                if (File.Exists(NomeTemp)) File.Delete(NomeTemp);
                // Only the file name, not the full path, is kept, and it is used only in the final
                // success message.
                NomeFile = Path.GetFileName(NomeTemp);

                // crea il frame di elaborazione
                frmElab = new frmElaborazioni("Creazione proposta ridotta");
                UiUtils.SettaFinestra(frmElab, ArcMap.Application);
                // The three labels are addressed by StepCounter as 0, 1 and 2: save, properties
                // XML, zip.
                frmElab.AggiungiOperazioni(new string[] { "Salvataggio progetto MXD",
                                                          "Creazione XML proprietà",
                                                          "Creazione pacchetto Zip" });
                frmElab.Show();
                // Lets the progress form paint before the synchronous work below holds the UI
                // thread.
                System.Windows.Forms.Application.DoEvents();

                // variabile contatore
                int StepCounter = 0;

                // salva la proposta
                try
                {
                    // Step 0: the map document is saved first so the .mxd that goes into the zip
                    // reflects the current state.
                    frmElab.SetStepElaborazione(StepCounter, Stato.InCorso);

                    ArcMap.Document.RelativePaths = true;        // ai fini della riproducibilità dell’ambiente dell’ognuna delle 2 aree di lavoro, nel progetto sono obbligatoriamente settati i percorsi relativi.
                    ArcMap.Application.SaveDocument(null);
                    UiUtils.refresh_view(ArcMap.Document);

                    frmElab.SetStepElaborazione(StepCounter, Stato.Passato);
                }
                catch (System.Exception e2)
                {
                    // A save failure marks step 0 as failed and stops, so no XML or zip is
                    // produced.
                    UiUtils.log_error("Errore salvataggio", e2);
                    frmElab.SetStepElaborazione(StepCounter, Stato.Errore);
                    return;
                }

                // Cancellation is honoured only between steps, never in the middle of one.
                if (frmElab.Annulla)
                {
                    frmElab.Annullata();
                    return;
                }
                // The pre-increment moves to step 1 before marking it as running.
                frmElab.SetStepElaborazione(++StepCounter, Stato.InCorso);

                // recupera i nomi dei workspace locali
                string mdbClassiEdit = estensione.PropostaCorrente.WorkspaceClassiEdit;
                // These paths locate the files and folders that the zip step packs.
                string cartellaClassiOrig = estensione.PropostaCorrente.WorkspaceClassiOrig;
                // Only the "zona" subfolder of the original strata workspace is packed, not the
                // whole folder.
                string cartellaStratiZona = Path.Combine(estensione.PropostaCorrente.WorkspaceStratiOrig, "zona");
                string progettoMxd = estensione.PropostaCorrente.ProgettoMXD;
                string cartellaAllegati = estensione.PropostaCorrente.CartellaAllegati;

                // crea il file xml delle proprietà della proposta
                string fileProprieta = CreaXmlProprieta(estensione.PropostaCorrente);

                frmElab.SetStepElaborazione(StepCounter, Stato.Passato);

                if (frmElab.Annulla)
                {
                    frmElab.Annullata();
                    return;
                }
                // Step 2: building the archive.
                frmElab.SetStepElaborazione(++StepCounter, Stato.InCorso);

                // crea il file zip delle informazioni
                try
                {
                    // Entry layout: the edit database, the original classes folder, the zona
                    // strata folder and the attachments go under folder names taken from
                    // resources, while the .mxd and the properties XML sit at the archive root
                    // because their directory path is empty.
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddFile(mdbClassiEdit, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_EDIT);
                        zip.AddDirectory(cartellaClassiOrig, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_ORIG);
                        zip.AddDirectory(cartellaStratiZona, Properties.Resources.PATH_PRENOTAZIONE_STRATI + "\\zona");
                        zip.AddFile(progettoMxd, string.Empty);
                        zip.AddDirectory(cartellaAllegati, Properties.Resources.PATH_ALLEGATI);
                        zip.AddFile(fileProprieta, string.Empty);
                        // The archive is written to disk only here, after all entries are queued,
                        // and the using block then releases the ZipFile.
                        zip.Save(NomeTemp);
                    }
                }
                catch (System.Exception e2)
                {
                    // Unlike the save step, a zip failure is shown to the user in a message box as
                    // well as being logged.
                    System.Windows.Forms.MessageBox.Show("ATTENZIONE: si è verificato un errore nell'esportazione dati " +
                                                     "per la creazione di una proposta ridotta, verificare il file di log", "Creazione PdA Ridotta", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    UiUtils.log_error("Errore creazione zip", e2);
                    frmElab.SetStepElaborazione(StepCounter, Stato.Errore);
                    return;
                }
                frmElab.SetStepElaborazione(StepCounter, Stato.Passato);
            }
            catch (System.Exception e)
            {
                // Catches anything the inner blocks do not, such as a null current proposal or
                // errors from the dialogs and progress form; it logs, informs the user and returns
                // without the success message.
                UiUtils.log_error("Errore inaspettato di esportazione dati per creazione Proposta Ridotta", e);
                System.Windows.Forms.MessageBox.Show("ATTENZIONE: si è verificato un errore nell'esportazione dati " +
                                                 "per la creazione di una proposta ridotta, verificare il file di log", "Creazione PdA Ridotta", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // chiudi il frame di elaborazione
            if (frmElab != null)
                frmElab.Close();

            // informa l'utente del corretto termine del processo
            System.Windows.Forms.MessageBox.Show(string.Format("Esportazione dati per PdA ridotta [{0}] effettuata correttamente", NomeFile), "Esportazione per PdA Ridotta", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Serializes the proposal to a UTF-8, tab-indented XML file in the system temp folder and
        /// returns its full path, or logs and returns an empty string instead of throwing. The file
        /// name replaces dots and spaces in the normalized name with underscores: "Zona 1.2"
        /// becomes "Zona_1_2_properties.xml".
        /// </summary>
        private string CreaXmlProprieta(PropostaAggiornamento propostaAggiornamento)
        {
            string cPath = string.Empty;
            string cTemp = System.IO.Path.GetTempPath();
            string cFile = propostaAggiornamento.NomeNormalizzato.Replace(".", "_").Replace(" ", "_") + "_properties.xml";
            cPath = Path.Combine(cTemp, cFile);

            // Ridotta is true only while serializing, so the written XML describes a reduced
            // proposal; it is reset to false on both the success and the error path, leaving the
            // loaded proposal as it was.
            propostaAggiornamento.Ridotta = true;
            try
            {
                // crea il nuovo xml
                if (File.Exists(cPath)) File.Delete(cPath);
                // XmlSerializer is built from the runtime type, so a subclass of
                // PropostaAggiornamento is serialized with its own members.
                XmlSerializer serializer = new XmlSerializer(propostaAggiornamento.GetType());
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = "\t";
                settings.NewLineChars = System.Environment.NewLine;
                settings.ConformanceLevel = System.Xml.ConformanceLevel.Document;
                // The XML is built in memory first; the XmlWriter must be disposed, which flushes
                // it, before ms.ToArray() is read, so the file write comes after its using block.
                using (var ms = new MemoryStream())
                {
                    using (XmlWriter xw = XmlWriter.Create(ms, settings))
                    {
                        serializer.Serialize(xw, propostaAggiornamento);
                    }
                    using (var fs = new StreamWriter(cPath))
                    {
                        fs.Write(Encoding.UTF8.GetString(ms.ToArray()));
                    }
                }

            }
            catch (System.Exception e)
            {
                UiUtils.log_error("Errore creazione xml", e);
                propostaAggiornamento.Ridotta = false;
                return string.Empty;
            }
            propostaAggiornamento.Ridotta = false;
            return cPath;
        }

        /// <summary>
        /// Enabled only when the extension is enabled, ArcMap is not in an edit session, a proposal
        /// is loaded whose state is not Chiusa, and that proposal is not already reduced.
        /// </summary>
        protected override void OnUpdate()
        {
            bool enable = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
            bool notEditing = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;
            bool propostaAperta = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != StatoProposta.Chiusa;
            bool propostaRidotta = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Ridotta;
            base.Enabled = enable && notEditing && propostaAperta && !propostaRidotta;
        }
    }
}
