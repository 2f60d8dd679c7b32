/*
 * A toolbar button that shows or hides the dockable window with the current proposal's details. It
 * toggles the window on click. Its enabled and checked state follow the editor extension. The
 * constructor looks up the extension and both handles to the window by add-in ID. OnClick and
 * OnUpdate rely on those handles.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using log4net;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_ModificaProposta : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        #region Variabili private

        private AddInExtension_EditorDBTopo estensione = null;
        private IDockableWindow _DockWindow = null;
        private AddInDock_ModificaProposta.AddinImpl dockableWindow = null;
        #endregion

        #region Costruttore

        public AddInButton_ModificaProposta()
        {
            // Two handles to the same window are kept: the ArcMap one drives visibility and
            // caption, the add-in one fills and clears the fields.
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            ESRI.ArcGIS.esriSystem.UID uid = new ESRI.ArcGIS.esriSystem.UIDClass();
            uid.Value = ThisAddIn.IDs.AddInDock_ModificaProposta;
            _DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(uid);
            dockableWindow = AddIn.FromID<AddInDock_ModificaProposta.AddinImpl>(ThisAddIn.IDs.AddInDock_ModificaProposta);
        }

        #endregion

        #region Metodi overridati

        protected override void OnClick()
        {
            // If ArcMap did not return the window, a click does nothing.
            if (_DockWindow == null)
                return;

            if (_DockWindow.IsVisible())
            {
                _DockWindow.Show(false);
                dockableWindow.cleanFields();
            }
            else
            {
                // The loading form is disposed by the using block as soon as the fields are
                // filled, before the dock is shown.
                using (frmCaricamento caricamento = new frmCaricamento("Caricamento dettaglio " + Environment.NewLine + "proposta..."))
                {
                    UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                    caricamento.Show();
                    // Pumps pending messages so the loading form paints before the blocking field
                    // fill starts.
                    Application.DoEvents();

                    // Ripopola i campi in base alla nuova proposta
                    dockableWindow.popolateFields(false);
                }

                _DockWindow.Caption = Properties.Resources.TITOLO_DOCK_PROPRIETA_1;
                _DockWindow.Show(true);
            }
        }

        protected override void OnUpdate()
        {
            // ArcMap polls OnUpdate, so these states follow the extension without explicit
            // notification.
            Enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled && estensione.PropostaCorrente != null;
            Checked = dockableWindow != null && _DockWindow.IsVisible() && Enabled;

            // Se non c'è una proposta aperta chiudi la dockable window
            if (estensione.PropostaCorrente == null)
            {
                _DockWindow.Show(false);
                dockableWindow.cleanFields();
            }
        }

        #endregion
    }
}
