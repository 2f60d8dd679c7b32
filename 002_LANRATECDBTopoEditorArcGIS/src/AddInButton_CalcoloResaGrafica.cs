/*
 * A toolbar button that opens frmElaborazioneResaGrafica as a modal dialog and disposes it when
 * the dialog closes. It is enabled only when the add-in extension is enabled, ArcMap is not in an
 * edit session, and a current proposal exists that is neither Ridotta nor Chiusa.
 */
using System;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Editor;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

using LANRATEC.DBTopo.EditorArcGIS.Classi;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using System.Windows.Forms;
using ESRI.ArcGIS.Desktop.AddIns;
using System.Timers;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;


namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_CalcoloResaGrafica : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        private IEditor editor = null;
       

        public AddInButton_CalcoloResaGrafica()
        {
            try
            {
                estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
            }
            catch (Exception exc)
            {
                // A failed lookup is only logged; the button is still constructed, with whichever
                // fields were assigned before the failure.
                UiUtils.log_error("AddInButton_CalcoloResaGrafica.AddInButton_CalcoloResaGrafica: Errore di inizializzazione bottone", exc);
            }
        }

        protected override void OnClick()
        {
           

            using (frmElaborazioneResaGrafica frm = new frmElaborazioneResaGrafica())
            {
                // The form is set up against the ArcMap application, and pending window messages
                // are processed before ShowDialog blocks in its modal loop.
                UiUtils.SettaFinestra(frm, ArcMap.Application);

                System.Windows.Forms.Application.DoEvents();
                frm.ShowDialog();
            }
        }

        protected override void OnUpdate()
        {
            bool enabilitato = estensione.State == ExtensionState.Enabled;
            if (enabilitato)
                enabilitato = editor.EditState == esriEditState.esriStateNotEditing;
            if (enabilitato)
            {
                enabilitato = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta && !(estensione.PropostaCorrente.Stato == Utils.StatoProposta.Chiusa);
            }
            Enabled = enabilitato;

        }
    }
}
