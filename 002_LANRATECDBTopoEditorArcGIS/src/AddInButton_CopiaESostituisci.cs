/*
 * A toolbar button for ArcMap that shows or hides one dockable window of this add-in. The
 * constructor looks up the editor extension and the window once, shares the extension through a
 * static field, and hides the window if it starts out visible. A click hides a visible window;
 * otherwise it shows the window and calls Carica on it while a loading form is on screen.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_CopiaESostituisci : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        private IDockableWindow _DockWindow = null;
        private AddInDock_CopiaSostituisci.AddinImpl dockableWindow = null;
        /// <summary>
        /// Holds the same instance as estensione for code that has no reference to this button;
        /// each new button overwrites it.
        /// </summary>
        public static AddInExtension_EditorDBTopo estensioneStatica = null;


        public AddInButton_CopiaESostituisci()
        {
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            estensioneStatica = estensione;

            UID dockWindowID = new UIDClass();
            dockWindowID.Value = ThisAddIn.IDs.AddInDock_CopiaSostituisci;
            _DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(dockWindowID);
            dockableWindow = AddIn.FromID<AddInDock_CopiaSostituisci.AddinImpl>(ThisAddIn.IDs.AddInDock_CopiaSostituisci);
            // If the window is not found, the constructor stops here and OnClick later does
            // nothing.
            if (_DockWindow == null)
                return;
            if (_DockWindow.IsVisible())
            {
                _DockWindow.Show(false);
            }
        }

        protected override void OnClick()
        {

            try
            {
                if (_DockWindow== null)
                    return;
                if (_DockWindow.IsVisible())
                {
                    _DockWindow.Show(false);
                }
                else
                {
                    // The using block disposes the loading form, which closes it, once Carica
                    // returns.
                    using (frmCaricamento frm = new frmCaricamento())
                    {
                        UiUtils.SettaFinestra(frm, ArcMap.Application);
                        frm.Show();
                        // Pumps pending messages so the loading form is drawn before Carica runs
                        // on this same thread.
                        System.Windows.Forms.Application.DoEvents();

                            _DockWindow.Show(true);
                            dockableWindow.Carica();      
                    }
                }
            }
            catch (System.Exception ex)
            {
                UiUtils.log_error("Errore caricamento finestra Copia&Sostituisci", ex);
            }
        }

        protected override void OnUpdate()
        {
            
            bool enabled = estensione.State  == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            // A missing proposal, or one whose Stato is Chiusa, disables the button.
            bool stato = estensione.PropostaCorrente != null && !(estensione.PropostaCorrente.Stato == StatoProposta.Chiusa);

            base.Enabled = enabled && stato;

            // This is tied to base.Enabled, so a disabled button never appears checked.
            this.Checked = (dockableWindow != null && _DockWindow != null && _DockWindow.IsVisible() && base.Enabled);
   
        }

        public new bool Checked
        {
            get
            {
                return base.Checked;
            }
            set
            {
                base.Checked = value;
            }
        }
    }

}
