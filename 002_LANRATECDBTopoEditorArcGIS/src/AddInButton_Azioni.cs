/*
 * A toolbar button that toggles the actions dockable window. The constructor resolves the
 * extension, the ArcMap editor, the window handle and the window's add-in object, then hides the
 * window so it starts closed. A click that opens the window first reloads the actions list.
 * OnUpdate enables the button only outside an edit session and only while the extension holds a
 * current proposal that is neither reduced nor closed.
 */
using System;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Display;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_Azioni : Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        private IEditor editor = null;
        private AddInDock_AzioniEditor.AddinImpl azioniWindow = null;
        IDockableWindow dockWindow = null;

        public AddInButton_Azioni()
        {
            try
            {
                estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");

                UID windowID = new UIDClass();
                windowID.Value = ThisAddIn.IDs.AddInDock_AzioniEditor;
                dockWindow = ArcMap.DockableWindowManager.GetDockableWindow(windowID);
                azioniWindow = AddIn.FromID<AddInDock_AzioniEditor.AddinImpl>(ThisAddIn.IDs.AddInDock_AzioniEditor);
                // The window is forced hidden here, so it starts closed when the button is
                // created.
                dockWindow.Show(false);
            }
            catch (Exception exc)
            {
                UiUtils.log_error("AddInButton_Azioni.AddInButton_Azioni: Errore di inizializzazione bottone", exc);
            }
        }

        protected override void OnClick()
        {
            if (dockWindow == null)
                return;

            if (dockWindow.IsVisible())
            {
                dockWindow.Show(false);
            }
            else
            {
                // The actions are loaded before Show(true), the reverse of the attribute editor
                // button, which loads after showing.
                azioniWindow.LoadAzioni();
                dockWindow.Show(true);
            }
        }

        protected override void OnUpdate()
        {
            bool enabilitato = estensione.State == ExtensionState.Enabled;
            // Each check runs only if the previous one passed, so the editor state and the
            // proposal are read only while the extension is enabled.
            if (enabilitato)
                enabilitato = editor.EditState == esriEditState.esriStateNotEditing;
            if (enabilitato)
            {
                // A null PropostaCorrente disables the button, as does a proposal flagged Ridotta
                // or in the Chiusa state.
                enabilitato = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta && !(estensione.PropostaCorrente.Stato == Utils.StatoProposta.Chiusa);
            }
            Enabled = enabilitato;

        }
    }
}
