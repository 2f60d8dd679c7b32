/*
 * A toolbar button for choosing update proposals to delete. A click shows a loading form while
 * frmEliminaProposte loads the proposals. It then either opens that form modally or, if none were
 * found, reports that there is nothing to delete; a failed load shows a warning instead. The
 * button is enabled whenever the extension is enabled and no edit session is open, with no check
 * on the current proposal.
 */
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using ESRI.ArcGIS.Framework;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS.Classi;
using DBTopoManagerAddin;
using System.Data.Linq;

using LANRATEC.DBTopo.EditorArcGIS.Convalida;

using System.Data.OleDb;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Display;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;
using ESRI.ArcGIS.Editor;


using NetTopologySuite.Operation.Overlay;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geoprocessing;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_CancellaProposta : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
     

        public AddInButton_CancellaProposta()
        {
            estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
           
        }

        protected override void OnClick()
        {
            // carica la lista delle proposte
            frmEliminaProposte frm = new frmEliminaProposte();
            // The using block disposes the loading form when loading ends, including on the early
            // return after a failed load.
            using (frmCaricamento formCaricamento = new frmCaricamento("Caricamento proposte..."))
            {
                UiUtils.SettaFinestra(formCaricamento, ArcMap.Application);

                formCaricamento.Show();
                // DoEvents lets the loading form paint before the synchronous load holds the UI
                // thread.
                System.Windows.Forms.Application.DoEvents();

                if (!frm.loadProposteDiAggiornamento())
                {
                    
                    MessageBox.Show("ATTENZIONE: si è verificato un errore durante il caricamento delle proposte di aggiornamento.\n Consultare i log per maggiori dettagli.",
                        "Eliminazione proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                      frm.Dispose();
                    frm = null;

                    return;

                }

            }
            // hasProposte is read only after a successful load, and the proposal form is disposed
            // afterwards whether it was shown or not.
            if (frm.hasProposte)
                frm.ShowDialog(UiUtils.ArcMapWindow);
            else
                MessageBox.Show("ATTENZIONE: non esistono proposte di aggiornamento da eliminare.",
                        "Cancellazione proposta", MessageBoxButtons.OK, MessageBoxIcon.Information);

            frm.Dispose();
            frm = null;

        }

        protected override void OnUpdate()
        {
            Enabled = estensione.State == ExtensionState.Enabled && ArcMap.Editor.EditState == esriEditState.esriStateNotEditing ;
        }
    }
}
