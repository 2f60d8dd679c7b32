/*
 * After the user confirms, removes from the table of contents every layer whose data comes from
 * the current proposal's edit workspace path, leaving the data on disk. It makes the display
 * contents view current, shows a status bar message during the removal and clears it afterwards,
 * and tells the user when no layer matched. OnUpdate enables the button only when the extension is
 * enabled, a proposal is loaded and not reduced, no edit session is active and the proposal is not
 * closed.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using log4net;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_RimuoviStratiToc : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        #region Variabili private

        private AddInExtension_EditorDBTopo estensione = null;
        /// <summary>
        /// Found by extension name in the constructor and used only in OnUpdate to read the edit
        /// state.
        /// </summary>
        private IEditor editor = null;

        #endregion

        #region Costruttore

        public AddInButton_RimuoviStratiToc()
        {
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            editor = ArcMap.Application.FindExtensionByName("ESRI Object Editor") as IEditor;
        }

        #endregion

        #region Metodi overridati

        protected override void OnClick()
        {
            RemoveStrati();
        }

        protected override void OnUpdate()
        {
            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            if (enabled)
                enabled = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta;

            if (enabled)
                enabled = editor.EditState == esriEditState.esriStateNotEditing;

            // Reached only after PropostaCorrente was found non-null above, so this read cannot
            // see a null proposal.
            if (enabled)
                enabled = estensione.PropostaCorrente.Stato != StatoProposta.Chiusa;

            Enabled = enabled;
        }

        #endregion

        #region Funzioni private

        private void RemoveStrati()
        {
            // Conferma richiesta
            DialogResult dres = MessageBox.Show(
                "Confermi la rimozione degli strati dalla mappa ?" +
                "\n\nATTENZIONE: gli strati saranno semplicemente rimossi dalla TOC" +
                "\nma non saranno cancellati fisicamente dal disco; sarà sempre" +
                "\npossibile inviarli al Sistema di Gestione DBTR." +
                "\n\nGli strati saranno cancellati solo qualora venga rilanciata" +
                "\nla procedura di conversione classi --> strati (AUTOMA).",
                "Rimozione strati", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dres != DialogResult.Yes)
                return;

            // The workspace path is the key for removal: any layer whose dataset lives there is
            // taken out, whatever its name.
            string workspace = estensione.PropostaCorrente.WorkspaceStratiEdit;

            // Visualizza un messaggio di avviso per l'utente
            UiUtils.DisplayStatusBarMessage(ArcMap.Application, "Rimozione degli strati dalla TOC  ....");

            // Imposta come ContentView attivo quello relativo alla sessione corrente
            IContentsView contentsView = UiUtils.GetDisplayContentsViewFromArcMap(ArcMap.Document);
            ArcMap.Document.CurrentContentsView = contentsView;

            // Rimuove tutti i layer che usano il workspace delle proposed
            int num = UtilsDBTR.RemoveDatasetByPathFromTOC(workspace);
            // num counts the layers removed; zero means no layer in the map pointed to this
            // workspace.
            if (num == 0)
                MessageBox.Show("Nessun layer rimosso; strati non presenti in mappa", "Rimozione strati", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // The status message is cleared and the view refreshed whether or not any layer was
            // removed.
            UiUtils.DisplayStatusBarMessage(ArcMap.Application, string.Empty);
            UiUtils.refresh_view(ArcMap.Document);
        }

        #endregion
    }
}
