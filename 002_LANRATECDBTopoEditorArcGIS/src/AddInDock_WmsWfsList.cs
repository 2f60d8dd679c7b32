using System;
using System.Windows.Forms;

using ESRI.ArcGIS.Carto;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Elenco dei servizi WMS caricati nella mappa attiva.
    /// </summary>
    public partial class AddInDock_WmsWfsList : UserControl
    {
        private object Hook
        {
            get;
            set;
        }

        public AddInDock_WmsWfsList(object hook)
        {
            InitializeComponent();
            Hook = hook;
        }

        #region AddinImpl

        /// <summary>
        /// Dock window entry point. It hosts the control and fills its list from the focus map.
        /// </summary>
        public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
        {
            private AddInDock_WmsWfsList m_windowUI;

            public AddinImpl()
            {
            }

            protected override IntPtr OnCreateChild()
            {
                m_windowUI = new AddInDock_WmsWfsList(this.Hook);
                return m_windowUI.Handle;
            }

            protected override void Dispose(bool disposing)
            {
                if (m_windowUI != null)
                    m_windowUI.Dispose(disposing);

                base.Dispose(disposing);
            }

            /// <summary>
            /// Ricarica l'elenco con i layer WMS della mappa attiva, anche dentro i gruppi.
            /// </summary>
            public void CaricaWms()
            {
                m_windowUI.lbWms.Items.Clear();
                IEnumLayer layers = ArcMap.Document.FocusMap.get_Layers(null, true);
                for (ILayer layer = layers.Next(); layer != null; layer = layers.Next())
                {
                    if (layer is WMSMapLayerClass)
                        m_windowUI.lbWms.Items.Add(layer.Name);
                }
            }

            /// <summary>
            /// Il servizio WMS indicato è stato rimosso dalla mappa: esce dall'elenco.
            /// </summary>
            public void updateWmsListSelection(string wmsName)
            {
                m_windowUI.lbWms.Items.Remove(wmsName);
            }
        }

        #endregion
    }
}
