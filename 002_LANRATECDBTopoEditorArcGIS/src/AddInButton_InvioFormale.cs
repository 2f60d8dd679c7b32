/*
 * Toolbar button that opens the proposal-detail dock for formal submission and always reloads its
 * fields before showing it. The constructor finds the extension, the ArcMap editor and the
 * ModificaProposta dock. OnClick hides the dock if it is open, refills it behind a loading form,
 * sets the caption and shows it. OnUpdate enables the button only when no edit session is running
 * and there is a current proposal that is not Ridotta and whose Stato is Consegnata.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using System;
using System.Windows.Forms;

// Strumenti ESRI
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geometry;


using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;

namespace LANRATEC.DBTopo.EditorArcGIS
{
	 public class AddInButton_InvioFormale : ESRI.ArcGIS.Desktop.AddIns.Button
	 {
		 #region variabili

		 private AddInExtension_EditorDBTopo estensione = null;
		 private ESRI.ArcGIS.Framework.IDockableWindow _DockWindow = null;
		 private AddInDock_ModificaProposta.AddinImpl dockableWindow = null;

		 private IEditor editor = null;

		 #endregion variabili

		 public AddInButton_InvioFormale()
		 {
			 estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

			 editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
			 
			 UID dockWinID = new UIDClass();
			 dockWinID.Value = ThisAddIn.IDs.AddInDock_ModificaProposta;
			 _DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(dockWinID);
			 dockableWindow = AddIn.FromID<AddInDock_ModificaProposta.AddinImpl>(ThisAddIn.IDs.AddInDock_ModificaProposta);
		 }

		 protected override void OnClick()
		 {
			 if (_DockWindow == null)
				 return;

			 // An open dock is hidden rather than toggled off, so each click rebuilds the dock and
			 // shows it again with the submission caption.
			 if (_DockWindow.IsVisible())
			 {
			   _DockWindow.Show(false);
			 }

             using (frmCaricamento caricamento = new frmCaricamento("Caricamento dettaglio " + Environment.NewLine + "proposta..."))
			 {
                 UiUtils.SettaFinestra(caricamento, ArcMap.Application);

				 caricamento.Show();
				 System.Windows.Forms.Application.DoEvents();

				 dockableWindow.popolateFields(true);
			 }
			 _DockWindow.Caption = LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.TITOLO_DOCK_PROPRIETA_2;
			 _DockWindow.Show(true);
		 }

		 protected override void OnUpdate()
		 {
			bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
			if (enabled)
				enabled = editor.EditState == esriEditState.esriStateNotEditing;
			if (enabled)
			 enabled = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta && estensione.PropostaCorrente.Stato == StatoProposta.Consegnata;

			 Enabled = enabled;
		 }

	 }
}
