/*
 * Opens the proposal check dialog modally over the ArcMap window. It is enabled only when the
 * extension is enabled, no edit session is open and a current proposal exists that is not closed.
 * Unlike the layer check and the upload, it stays available for reduced proposals.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.esriSystem;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_Validazione : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        private IEditor editor = null;

        public AddInButton_Validazione(){
            estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
        }

        protected override void OnClick()
        {
            // A new dialog is built on every click and centred on the screen; the click returns
            // only after the dialog closes.
            frmControllaProposta form = new frmControllaProposta();
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowDialog(UiUtils.ArcMapWindow);
        }

        protected override void OnUpdate()
        {
            bool abilitato = (estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled);
            if (abilitato) abilitato = (editor.EditState == esriEditState.esriStateNotEditing);
            // Reached only when the first two checks passed. A null proposal or one with Stato
            // Chiusa disables the button, while Ridotta is not considered.
            if (abilitato) abilitato = ((estensione.PropostaCorrente != null) && (estensione.PropostaCorrente.Stato != StatoProposta.Chiusa));
            this.Enabled = abilitato;
        }
    }
}
