/*
 * Starts an ArcMap edit session on the shapefile workspace that holds the editable copy of the
 * current proposal's strata. The workspace is opened from the proposal's WorkspaceStratiEdit
 * folder, and editing starts while a loading form is shown. Any exception along the way ends in a
 * warning that at least one strata shapefile must exist.
 */
using System;
using System.Windows.Forms;

using LANRATEC.DBTopo.EditorArcGIS.Finestre;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.System;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Classe per la gestione del click sul pulsante di editing strati
    /// </summary>
    public class AddInButton_EditingStrati : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        // estensione
        private AddInExtension_EditorDBTopo estensione = null;

        // editor
        private ESRI.ArcGIS.Editor.IEditor editor = null;

        public AddInButton_EditingStrati()
        {
            estensione = AddInExtension_EditorDBTopo.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            // The editor is looked up by extension name once, at construction, and is used only by
            // OnUpdate to read the edit state.
            editor = (ESRI.ArcGIS.Editor.IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
        }

        protected override void OnClick()
        {
            // effetua lo start edit degli strati
            try
            {
                // carica il worskpace degli shape
                System.Type shapeWSType = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
                ESRI.ArcGIS.Geodatabase.IWorkspaceFactory shapeWSFactory = (ESRI.ArcGIS.Geodatabase.IWorkspaceFactory)Activator.CreateInstance(shapeWSType);
                // The second argument of OpenFromFile is the parent window handle; 0 passes none.
                ESRI.ArcGIS.Geodatabase.IWorkspace shapeWorkspace = shapeWSFactory.OpenFromFile(estensione.PropostaCorrente.WorkspaceStratiEdit, 0);

                // attiva l'editing sulla copia degli strati (NB deve esistere almeno uno shape)
                using (frmCaricamento frm = new frmCaricamento("Start Editing Strati in corso..."))
                {
                    UiUtils.SettaFinestra(frm, ArcMap.Application);
                    frm.Show();
                    System.Windows.Forms.Application.DoEvents();
                    // StartEditing runs while the loading form is visible, and the using block
                    // disposes the form whether the call succeeds or throws.
                    ArcMap.Editor.StartEditing(shapeWorkspace);
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Deve essere presente almeno uno shape del modello a strati per iniziare l'editing", "Attenzione",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        protected override void OnUpdate()
        {
            bool enable = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
            if (enable) enable = editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;
            // Requires a loaded proposal that is neither reduced nor in the Chiusa state, checked
            // only after the extension and edit-state tests pass.
            if (enable)
                enable = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta &&
                         estensione.PropostaCorrente.Stato != LANRATEC.DBTopo.EditorArcGIS.Utils.StatoProposta.Chiusa;

            base.Enabled = enable;
        }
    }
}
