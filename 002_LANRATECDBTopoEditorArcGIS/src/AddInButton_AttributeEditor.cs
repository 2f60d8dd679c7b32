/*
 * A toolbar button that shows or hides the attribute-editor dockable window. The constructor
 * resolves the editor extension, the window handle and the window's add-in object once. OnClick
 * toggles the window and, when opening it, has the add-in object load the selection. OnUpdate
 * enables the button only while the extension is enabled and checks it while the window is
 * visible.
 */
using System;

using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Desktop.AddIns;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_AttributeEditor : Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        private IDockableWindow _DockWindow = null;
        private AddInDock_AttributeEditor.AddinImpl dockableWindow = null;

        public AddInButton_AttributeEditor()
        {
            try
            {
                estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

                UID windowID = new UIDClass();
                windowID.Value = ThisAddIn.IDs.AddInDock_AttributeEditor;
                // _DockWindow is the framework handle used to show and hide the window;
                // dockableWindow is the add-in object behind the same ID, used to fill it.
                _DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(windowID);
                dockableWindow = AddIn.FromID<AddInDock_AttributeEditor.AddinImpl>(ThisAddIn.IDs.AddInDock_AttributeEditor);
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di caricamento AttributeEditor", exc);
            }
        }

        protected override void OnClick()
        {
            // If the window lookup failed in the constructor, the handle stays null and clicks do
            // nothing.
            if (_DockWindow == null)
                return;

            if (_DockWindow.IsVisible())
            {
                _DockWindow.Show(false);
            }
            else
            {
                _DockWindow.Show(true);
                // The selection is loaded after Show(true), so the window is already open when its
                // content is filled.
                dockableWindow.CaricaSelezione();
            }
        }

        protected override void OnUpdate()
        {
            Enabled = estensione.State == ExtensionState.Enabled;
            Checked = dockableWindow != null && _DockWindow.IsVisible() && Enabled;
        }

        public new bool Checked
        {
            get { return base.Checked; }
            set { base.Checked = value; }
        }
    }
}
