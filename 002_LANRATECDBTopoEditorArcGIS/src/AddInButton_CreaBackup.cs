/*
 * Creates a zip backup of an update proposal, holding its personal geodatabase and, when it
 * exists, its MXD project, inside the proposal's backup folder. The toolbar click runs the
 * interactive path, and the public overloads let other code choose the backup name, a silent mode
 * and an editing check. The checks run in order (edit session, loaded proposal, geodatabase file,
 * backup folder, free file name) before the archive is written. In interactive mode each problem
 * is shown in a message box and the method returns false. In silent mode it is thrown as an
 * exception instead.
 */
using ESRI.ArcGIS.Desktop.AddIns;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_CreaBackup : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        public AddInButton_CreaBackup()
        {
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        protected override void OnClick()
        {
            CreaBackup();
        }

        protected override void OnUpdate()
        {
            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            // Backups are offered only outside an edit session, so the click path can skip the
            // editing check used by the overloads.
            bool notEditing = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;
     
            // Abilitazione / Disabilitaziona
            base.Enabled = enabled && notEditing && estensione.PropostaCorrente != null;
        }

        /// <summary>
        /// Interactive path used by the click: current proposal, name asked from the user, no
        /// editing check.
        /// </summary>
        public bool CreaBackup()
        {
            return CreaBackup(estensione.PropostaCorrente, string.Empty, false, false);
        }

        /// <summary>
        /// Backs up the current proposal under the given name. An empty name falls back to the
        /// prompt.
        /// </summary>
        public bool CreaBackup(string backupName, bool silenzioso, bool controllaEditing)
        {
            return CreaBackup(estensione.PropostaCorrente, backupName, silenzioso, controllaEditing);

        }

        public bool CreaBackup(PropostaAggiornamento proposta, string backupName, bool silenzioso, bool controllaEditing)
        {
            if (controllaEditing) {
                if (ArcMap.Editor.EditState != ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing)
                {
                    if (!silenzioso)
                        MessageBox.Show("E' necessario terminare la sessione di editing per creare un backup", "Creazione Backup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        throw new Exception("E' necessario terminare la sessione di editing per creare un backup");
                    // Reached only in interactive mode, because the silent branch has already
                    // thrown. The same holds for each later return false that follows a throw.
                    return false;
                }
            }
            if (proposta == null)
            {
                if (!silenzioso)
                    MessageBox.Show("ATTENZIONE: non è stata caricata alcuna Proposta di Aggiornamento", "Creazione Backup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    throw new Exception("ATTENZIONE: non è stata caricata alcuna Proposta di Aggiornamento");
                return false;
            }
            else if(!File.Exists(proposta.WorkspaceClassiEdit))
            {
                if (!silenzioso)
                    MessageBox.Show("ATTENZIONE: impossibile trovare il Personal Geodatabase corrente", "Creazione Backup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    throw new Exception("ATTENZIONE: impossibile trovare il Personal Geodatabase corrente");
                return false;
            }

            //verifica la presenza della cartella di backup
            string backupFolder = proposta.CartellaBackup;
            // A missing folder is created together with any missing parents. A failure is logged
            // before it is reported or thrown.
            if (!Directory.Exists(backupFolder))
            {
                try
                {
                    Directory.CreateDirectory(backupFolder);
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore creazione directory backup", ex);
                    if (!silenzioso)
                        MessageBox.Show("Impossibile creare la cartella per i backup", "Creazione Backup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        throw new Exception("Impossibile creare la cartella per i backup");
                    return false;
                }

            }

            string backupFilePath = string.Empty;
            // Repeats until the chosen name gives a zip path that does not yet exist in the backup
            // folder.
            do
            {
                string ibackupName = backupName;
                if (ibackupName == string.Empty)
                {
                    //richiesta del nome del backup all'utente
                    ibackupName = $"backup_{DateTime.Now:yyyyMMdd_HHmmss}";
                    // The dialog starts from a timestamped default and reappears while the edited
                    // name is empty. Cancel ends the whole method with false.
                    do
                    {
                        using (frmInputDialog frm = new frmInputDialog("Nome backup", "Indicare il nome da assegnare al backup"))
                        {
                            frm.Valore = ibackupName;
                            UiUtils.SettaFinestra(frm, ArcMap.Application);
                            if (frm.ShowDialog() != DialogResult.OK)
                                return false;
                            // Dots and spaces become underscores, so "stato 1.2" turns into
                            // "stato_1_2" and then "stato_1_2.zip". Since no dot survives, the
                            // extension is always appended to prompted names.
                            ibackupName = frm.Valore.Replace(".", "_").Replace(" ", "_");
                        }
                    } while (ibackupName == string.Empty);
                }

                //verifica che non sia gia presente un backup cn lo stesso nome
                //percorso e nome del backup
                if (!ibackupName.ToLower().EndsWith(".zip"))
                    ibackupName += ".zip";
                backupFilePath = Path.Combine(backupFolder, ibackupName);
                // In interactive mode a name clash clears both the path and the caller's name. The
                // loop then repeats, and the next pass prompts the user even if a name was passed
                // in.
                if (File.Exists(backupFilePath))
                {
                    if (!silenzioso)
                    {
                        backupFilePath = string.Empty;
                        backupName = string.Empty;
                        MessageBox.Show("ATTENZIONE: esiste già un backup con lo stesso nome", "Creazione Backup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        throw new Exception("ATTENZIONE: esiste già un backup con lo stesso nome");
                    }
                }
            } while (backupFilePath == string.Empty);
            


            try
            {
                using (frmCaricamento frm = new frmCaricamento("Backup in corso"))
                {
                    // The loading form is created in both modes but displayed only in interactive
                    // mode.
                    if (!silenzioso)
                    {
                        //mostra finestra di caricamento
                        UiUtils.SettaFinestra(frm, ArcMap.Application);
                        frm.Show();
                        System.Windows.Forms.Application.DoEvents();
                    }  

                    //crea il backup come file zip
                    using (ZipFile zip = new ZipFile())
                    {
                        // Both files go to the archive root. A missing MXD is skipped, while the
                        // geodatabase was already checked to exist.
                        if (File.Exists(proposta.ProgettoMXD))
                            zip.AddFile(proposta.ProgettoMXD, string.Empty);
                        zip.AddFile(proposta.WorkspaceClassiEdit, string.Empty);
                        zip.Save(backupFilePath);
                    }

                }

            }
            catch (Exception ex)
            {
                // Any failure while zipping is logged, then reported, or rethrown as a generic
                // exception.
                UiUtils.log_error("Errore imprevisto di creazione backup", ex);
                if (!silenzioso)
                    MessageBox.Show("ATTENZIONE: si è verificato un errore nella creazione del backup, verificare il file di log", "Creazione Backup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    throw new Exception("ATTENZIONE: si è verificato un errore nella creazione del backup");
                return false;

            }

            // The success message appears only in interactive mode. Silent callers learn of
            // success from the true result.
            if (!silenzioso)
                MessageBox.Show("Backup creato correttamente", "Creazione Backup", MessageBoxButtons.OK, MessageBoxIcon.Information);

            return true;
        }
    }

}
