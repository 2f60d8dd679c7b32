/*
 * Loads the list of reserved update zones and shows the download window for them, or closes an
 * open one when clicked again. A click with no window open creates frmDownloadProposta, fills it
 * behind a loading form, and shows it modally only if proposals were found; otherwise it reports
 * that none are reserved. When a proposal is already loaded the user must confirm first, and the
 * ArcMap document is reset before the window opens. Each path that creates the window disposes it
 * and clears the field afterwards, so the button is ready for the next click.
 */
using System.Windows.Forms;

using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using ESRI.ArcGIS.Editor;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Classe per la gestione del click sul pulsante di caricamento della proposta di aggiornamento
    /// </summary>
    public class AddInButton_DownloadProposta : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        // estensione
        private AddInExtension_EditorDBTopo estensione = null;

        // frame caricamento
        private frmDownloadProposta frmDownload = null;

        /// <summary>
        /// The extension instance is resolved once and gives access to the current proposal that
        /// this button clears.
        /// </summary>
        public AddInButton_DownloadProposta()
        {
            estensione = AddInExtension_EditorDBTopo.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        /// <summary>
        /// frmDownload doubles as an in-progress flag: null starts a new download, while non-null
        /// makes the click cancel the open one.
        /// </summary>
        protected override void OnClick()
        {
            // se non c'è nessun caricamento in corso
            if (frmDownload == null)
            {
                // se c'è già un progetto caricato chiedi conferma
                if (estensione.PropostaCorrente != null)
                {
                    // chiedi conferma
                    if (System.Windows.Forms.MessageBox.Show("ATTENZIONE: tutte le modifiche non salvate andranno perse.\nContinuare?", "Download dati zona di aggiornamento",
                                                             System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // crea un nuovo frame di caricamento della proposta
                        frmDownload = new frmDownloadProposta();

                        // carica le proposte di aggiornamento
                        using (frmCaricamento frm = new frmCaricamento("Caricamento proposte..."))
                        {
                            // The loading form is shown and painted through DoEvents before the
                            // synchronous load, and the using block disposes it whatever the
                            // result.
                            UiUtils.SettaFinestra(frm, ArcMap.Application);
                            frm.Show();
                            System.Windows.Forms.Application.DoEvents();

                            // loadProposteDiAggiornamento reports failure by returning false; the
                            // window is then disposed and the field reset so the next click starts
                            // over, and the loaded proposal is kept.
                            if (!frmDownload.loadProposteDiAggiornamento())
                            {
                                System.Windows.Forms.MessageBox.Show("ATTENZIONE: si è verificato un errore durante il caricamento delle proposte di aggiornamento." +
                                                                     "\n Consultare i log per maggiori dettagli.", "Download proposte",
                                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                                     System.Windows.Forms.MessageBoxIcon.Warning);
                                frmDownload.Dispose();
                                frmDownload = null;
                                return;
                            }
                        }

                        // se ci sono proposte disponibili vengono aperte nel frame, altrimenti avvisa
                        if (frmDownload.hasProposte)
                        {
                            // svota il progetto corrente
                            ArcMap.Application.NewDocument(false, ArcMap.Application.Templates[0]);

                            // azzera la proposta corrente
                            estensione.PropostaCorrente = null;

                            // apri il frame
                            frmDownload.ShowDialog(UiUtils.ArcMapWindow);
                        }
                        else System.Windows.Forms.MessageBox.Show("ATTENZIONE: non risultano zone di aggiornamento prenotate.", "Download dati zona di aggiornamento",
                                 System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                        // annulla il caricamento
                        frmDownload.Dispose();
                        // Clearing the field after disposing lets the next click start a new
                        // download and turns off Checked in OnUpdate; this runs after the modal
                        // dialog closes or after the "no zones" message.
                        frmDownload = null;
                    }
                }
                else
                {
                    // crea un nuovo frame di caricamento della proposta
                    frmDownload = new frmDownloadProposta();
                    // With no proposal loaded, no confirmation is asked and the ArcMap document is
                    // not reset; the window is set up with SettaFinestra here and later shown
                    // modally without an explicit owner.
                    UiUtils.SettaFinestra(frmDownload, ArcMap.Application);

                    // carica le proposte di aggiornamento
                    using (frmCaricamento frm = new frmCaricamento("Caricamento proposte..."))
                    {
                        UiUtils.SettaFinestra(frm, ArcMap.Application);
                        frm.Show();
                        System.Windows.Forms.Application.DoEvents();

                        // Same failure handling as in the confirmed branch: dispose, reset the
                        // field, return.
                        if (!frmDownload.loadProposteDiAggiornamento())
                        {
                            System.Windows.Forms.MessageBox.Show("ATTENZIONE: si è verificato un errore durante il caricamento delle proposte di aggiornamento." +
                                                                 "\n Consultare i log per maggiori dettagli.", "Download dati zona di aggiornamento",
                                                                 System.Windows.Forms.MessageBoxButtons.OK,
                                                                 System.Windows.Forms.MessageBoxIcon.Warning);
                            frmDownload.Dispose();
                            frmDownload = null;
                            return;
                        }
                    }

                    // se ci sono proposte disponibili vengono aperte nel frame, altrimenti avvisa
                    if (frmDownload.hasProposte)
                    {
                        // The current proposal is cleared only once proposals are known to exist,
                        // right before the dialog opens.
                        estensione.PropostaCorrente = null;

                        // apri il frame
                        frmDownload.ShowDialog();
                    }
                    else System.Windows.Forms.MessageBox.Show("ATTENZIONE: non risultano zone di aggiornamento prenotate.", "Download dati zona di aggiornamento",
                             System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                    // annulla il caricamento
                    frmDownload.Dispose();
                    frmDownload = null;
                }
            }
            else
            {
                // annulla il caricamento
                frmDownload.Close();
                // Cancelling also drops the current proposal, not just the window.
                frmDownload.Dispose();
                frmDownload = null;

                // azzera la vecchia proposta corrente
                estensione.PropostaCorrente = null;
            }
        }

        /// <summary>
        /// Enabled when the extension is enabled and no edit session is active; if a proposal is
        /// loaded it must also not be reduced.
        /// </summary>
        protected override void OnUpdate()
        {
            bool enable = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled &&
                          ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;
            if (enable)
                if (estensione.PropostaCorrente != null) enable = !estensione.PropostaCorrente.Ridotta;
            base.Enabled = enable;
            // Checked shows an open download window, but only while the button is enabled.
            Checked = frmDownload != null && base.Enabled;
        }

        /// <summary>
        /// Hides the inherited Checked and simply forwards to it, giving the property this class's
        /// public accessibility.
        /// </summary>
        public new bool Checked
        {
            get { return base.Checked; }
            set { base.Checked = value; }
        }
    }
}
