using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geodatabase;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Scelta di una feature tra più feature (es. la linea da conservare in una fusione o in una divisione):
    /// la feature selezionata nell'elenco viene evidenziata in mappa
    /// </summary>
    public partial class frmSelezionaFeature : Form
    {
        private List<IFeature> features;

        /// <summary>
        /// Azioni di mappa (zoom, evidenziazione) usate per mostrare la feature selezionata
        /// </summary>
        public IHookActions HookActions { get; set; }

        public frmSelezionaFeature(List<IFeature> features) : this(features, false)
        {
        }

        /// <param name="features">Feature tra cui scegliere</param>
        /// <param name="creaHookActions">true se chi chiama non passa le HookActions: vengono ricavate da ArcMap</param>
        public frmSelezionaFeature(List<IFeature> features, bool creaHookActions)
        {
            InitializeComponent();

            this.features = features;
            foreach (IFeature f in features)
            {
                lstFeature.Items.Add(string.Format("Elemento {0}", f.OID));
            }

            if (creaHookActions)
            {
                IHookHelper hookHelper = new HookHelperClass();
                hookHelper.Hook = ArcMap.Application;
                HookActions = (IHookActions)hookHelper;
            }
        }

        /// <summary>
        /// Feature scelta; null se nessuna è selezionata
        /// </summary>
        public IFeature FeatureSelezionata
        {
            get { return lstFeature.SelectedIndex >= 0 ? features[lstFeature.SelectedIndex] : null; }
        }

        private void lstFeature_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = btnZoom.Enabled = lstFeature.SelectedIndex >= 0;
            Evidenzia(false);
        }

        private void btnZoom_Click(object sender, EventArgs e)
        {
            Evidenzia(true);
        }

        private void Evidenzia(bool zoom)
        {
            IFeature feature = FeatureSelezionata;
            if (feature == null || HookActions == null) return;
            try
            {
                if (zoom)
                {
                    HookActions.DoAction(feature.Shape, esriHookActions.esriHookActionsZoom);
                    Application.DoEvents();
                }
                HookActions.DoAction(feature.Shape, esriHookActions.esriHookActionsFlash);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("frmSelezionaFeature: errore evidenziazione feature", ex);
            }
        }
    }
}
