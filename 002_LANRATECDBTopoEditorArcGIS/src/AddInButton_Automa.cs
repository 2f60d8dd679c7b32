/*
 * A toolbar button that opens frmElaborazioniAutoma as a modal dialog owned by the ArcMap window.
 * OnUpdate enables it only when the add-in extension is enabled, no edit session is open, and a
 * current proposal exists that is neither Ridotta nor in the Chiusa state.
 */
using System;

using LANRATEC.DBTopo.EditorArcGIS.Finestre;

using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Editor;
using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;
using Ionic.Zip;
using ESRI.ArcGIS.EditorExt;
using DBTopoManagerAddin;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_Automa : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        private IEditor editor = null;

        public AddInButton_Automa()
        {
            estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
        }

        protected override void OnClick()
        {
            frmElaborazioniAutoma frmAutoma = new frmElaborazioniAutoma();

            frmAutoma.ShowDialog(UiUtils.ArcMapWindow);
        }

        protected override void OnUpdate()
        {
            bool enabilitato = estensione.State == ExtensionState.Enabled;
            // Each check runs only if the previous one passed, so the editor and the proposal are
            // not consulted while the extension is disabled; a Chiusa proposal, for example, keeps
            // the button greyed even outside an edit session.
            if (enabilitato)
                enabilitato = editor.EditState == esriEditState.esriStateNotEditing;
            if (enabilitato )
                enabilitato = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta && ! (estensione.PropostaCorrente.Stato==Utils.StatoProposta.Chiusa);

            Enabled = enabilitato;
        }
    }
}
