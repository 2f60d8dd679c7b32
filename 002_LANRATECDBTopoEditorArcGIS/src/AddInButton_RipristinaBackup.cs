/*
 * Schedules the restore of one of the current proposal's zip backups instead of restoring it
 * immediately. It checks that a proposal is loaded and that its backup folder holds at least one
 * .zip, lets the user pick one in a list form, asks for confirmation, then writes a marker file
 * beside the archive. Per the inline comment, the marker is read when the proposal object is
 * built, which is why the user is told to restart ArcMap. OnUpdate enables the button only outside
 * an edit session, with the extension enabled and a proposal that is not closed.
 */
using ESRI.ArcGIS.Desktop.AddIns;
using log4net;
using System;
using System.IO;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_RipristinaBackup : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        #region Variabili private

        private AddInExtension_EditorDBTopo estensione = null;

        #endregion

        #region Costruttore

        public AddInButton_RipristinaBackup()
        {
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        #endregion

        #region Metodi overridati

        protected override void OnClick()
        {
            RipristinaBackup();
        }

        protected override void OnUpdate()
        {
            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            bool not_editing = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;

            bool proposta_aperta = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;

            Enabled = (enabled && not_editing) && proposta_aperta;
        }

        #endregion

        #region Funzioni private

        private void RipristinaBackup()
        {
            try
            {
                // Repeats the OnUpdate condition, so a click with no current proposal ends with a
                // warning instead of a null reference.
                if (estensione.PropostaCorrente == null)
                {
                    MessageBox.Show("ATTENZIONE: non è stata caricata alcuna Proposta di Aggiornamento", "Ripristino Backup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string strCartellaBackup = estensione.PropostaCorrente.CartellaBackup;
                if (!Directory.Exists(strCartellaBackup))
                {
                    MessageBox.Show("ATTENZIONE: non è stato trovato alcun backup per la Proposta di Aggiornamento corrente", "Ripristino Backup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                DirectoryInfo di = new DirectoryInfo(strCartellaBackup);
                // Only .zip files directly in the folder are listed; subfolders are not searched.
                FileInfo[] fiBackup = di.GetFiles("*.zip");
                if (fiBackup.Length == 0)
                {
                    MessageBox.Show("ATTENZIONE: non è stato trovato alcun backup per la Proposta di Aggiornamento corrente", "Ripristino Backup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Visualizza il form con l'elenco dei Backup e fa scegliere l'utente
                FileInfo fiDaRipristinare = null;
                using (frmElencoBackup fElenco = new frmElencoBackup())
                {
                    UiUtils.SettaFinestra(fElenco, ArcMap.Application);
                    fElenco.CaricaFiles(fiBackup);

                    // Cancelling the list form returns before anything is written; a form that
                    // closes with OK but no selection is stopped by the null check below.
                    if (fElenco.ShowDialog() != DialogResult.OK)
                        return;
                    fiDaRipristinare = fElenco.FileSelezionato;
                }

                if (fiDaRipristinare == null)
                    return;

                // Conferma dalla scelta
                if (MessageBox.Show(string.Format("Si è sicuri di voler ripristinare il backup [{0}] ?", fiDaRipristinare.Name), "Conferma ripristino", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;

                // Crea il file per avviare il ripristino (verrà valutato in fase di costruzione oggetto proposta)
                string strFileRipristino = fiDaRipristinare.Name + ".restore";
                string path_file_ripristino = Path.Combine(strCartellaBackup, strFileRipristino);
                // append is false, so a marker already written for the same archive is
                // overwritten. Markers for other archives are left untouched.
                using (StreamWriter sw = new StreamWriter(path_file_ripristino, false))
                {
                    sw.WriteLine(fiDaRipristinare.Name);
                }
                MessageBox.Show("Ripristino configurato correttamente, verrà eseguito al successivo caricamento della proposta attualmente attiva; è necessario riavviare ArcMap.", "Ripristino Backup", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Failures such as an I/O error writing the marker are logged only; the user gets
                // no message.
                UiUtils.log_error("errore imprevisto ripristino backup", ex);
            }

        }

        #endregion
    }
}
