/*
 * A toolbar button that toggles the WMS/WFS list dockable window and keeps that list in step with
 * the active map. The constructor resolves the extension, the window handle and the window's
 * add-in object. It also hooks the new-document and open-document events to SeguiMappa. SeguiMappa
 * moves an ItemDeleted listener onto the current focus map and reloads the list if the window is
 * visible. When a WMS layer is removed from that map, its name is passed to the panel so the list
 * selection can follow. OnUpdate enables and checks the button the same way as the attribute
 * editor button.
 */
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Desktop.AddIns;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_CaricaWmsWfs : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione;
        IDockableWindow _DockWindow;
        AddInDock_WmsWfsList.AddinImpl dockableWindow;
        IActiveViewEvents_Event m_events;

        public AddInButton_CaricaWmsWfs()
        {
            try
            {
                estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

                UID windowID = new UIDClass();
                windowID.Value = ThisAddIn.IDs.AddInDock_WmsWfsList;
                _DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(windowID);
                dockableWindow = AddIn.FromID<AddInDock_WmsWfsList.AddinImpl>(ThisAddIn.IDs.AddInDock_WmsWfsList);

                // il pannello mostra la mappa attiva: quella di un nuovo documento o di uno aperto
                ArcMap.Events.NewDocument += SeguiMappa;
                // Both document events re-point the listener, since a new or opened document can
                // carry a different focus map. The direct call covers the document already open
                // when the button is created.
                ArcMap.Events.OpenDocument += SeguiMappa;
                SeguiMappa();
            }
            catch (System.Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di caricamento WmsWfsList", exc);
            }
        }

        protected override void OnClick()
        {
            if (_DockWindow == null)
                return;

            if (_DockWindow.IsVisible())
            {
                _DockWindow.Show(false);
            }
            else
            {
                _DockWindow.Show(true);
                // After Show(true), SeguiMappa finds the window visible and so reloads the WMS
                // list through CaricaWms.
                SeguiMappa();
            }
        }

        /// <summary>
        /// La rimozione dei layer si ascolta sulla mappa attiva, che il pannello, se visibile, elenca
        /// </summary>
        private void SeguiMappa()
        {
            // Detaching from the previous map first stops this handler from staying attached to an
            // old map or being attached twice to the same one.
            if (m_events != null) m_events.ItemDeleted -= m_events_ItemDeleted;
            m_events = ArcMap.Document.FocusMap as IActiveViewEvents_Event;
            m_events.ItemDeleted += m_events_ItemDeleted;
            if (dockableWindow != null && _DockWindow.IsVisible()) dockableWindow.CaricaWms();
        }

        private void m_events_ItemDeleted(object Item)
        {
            if (dockableWindow != null && _DockWindow != null && _DockWindow.IsVisible())
            {
                // Only WMS layers matter here; any other deleted item is ignored.
                if (Item is WMSMapLayerClass)
                {
                    string nomeWMS = ((WMSMapLayerClass)Item).Name;
                    dockableWindow.updateWmsListSelection(nomeWMS);
                }
            }
        }

        protected override void OnUpdate()
        {
            Enabled = estensione.State == ExtensionState.Enabled;
            // Checked mirrors the window's visibility but is false whenever the button is
            // disabled.
            Checked = dockableWindow != null && _DockWindow.IsVisible() && Enabled;
        }

        public new bool Checked
        {
            get { return base.Checked; }
            set { base.Checked = value; }
        }
    }
}
