/*
 * Toolbar button that shows or hides the ACI import dockable window and fills that window from an
 * ACI configuration held in a static object. The constructor finds the extension, the ArcMap
 * editor and the dock, gives the dock its own IDockableWindow, and then loads the configuration.
 * If loading fails, the button is disabled. OnUpdate allows use only while an edit session is
 * active, a current proposal exists and AbilitaACI is at least 1; otherwise it hides the dock.
 * OnClick either hides and clears the dock, or fills it behind a loading form and then shows it.
 */
using System;
using System.Windows.Forms;

using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;

using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using LANRATEC.DBTopo.EditorArcGIS.ACI;

using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.Controlli;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using System.Xml.Serialization;
using System.IO;

namespace LANRATEC.DBTopo.EditorArcGIS
{
	public class AddInButton_ImportACI : ESRI.ArcGIS.Desktop.AddIns.Button
	{
		#region variabili

		private AddInExtension_EditorDBTopo estensione = null;
		private IEditor editor = null;
		private bool isCorrupted = false;

		private static ConfigurazioneACI configACI = new ConfigurazioneACI();

		private ESRI.ArcGIS.Framework.IDockableWindow _DockWindow = null;
		private AddInDock_ImportACI.AddinImpl dockableWindow = null;
		#endregion variabili

		public AddInButton_ImportACI()
		{
			estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
			editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");

			UID dockWinID = new UIDClass();
			dockWinID.Value = ThisAddIn.IDs.AddInDock_ImportACI;
			_DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(dockWinID);
			dockableWindow = AddIn.FromID<AddInDock_ImportACI.AddinImpl>(ThisAddIn.IDs.AddInDock_ImportACI);
			// Gives the dock implementation a handle to its own window, which the export button
			// does not do.
			dockableWindow.setDockableWindow(_DockWindow);

			try
			{
				UtilsACI.CaricaConfigurazione(configACI);
			}
			catch (Exception ex)
			{
				Enabled = false;
				// Enabled is recomputed on every OnUpdate, so this flag is what makes OnClick
				// return early after a failed load.
				isCorrupted = true;
				UiUtils.log_error("File di configurazione mancante o corrotto", ex);
				MessageBox.Show("ERRORE: File di configurazione mancante o corrotto", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

		}

		protected override void OnClick()
		{
			if (isCorrupted)
				return;
			if (_DockWindow == null)
				return;

			if (_DockWindow.IsVisible())
			{
				_DockWindow.Show(false);
				dockableWindow.cleanWindow();
			}
			else
			{
				using (frmCaricamento caricamento = new frmCaricamento("Caricamento elementi ACI ..."))
				{
					UiUtils.SettaFinestra(caricamento, ArcMap.Application);

					caricamento.Show();
					System.Windows.Forms.Application.DoEvents();

					dockableWindow.populateWindow(configACI);
				}
				_DockWindow.Show(true);
			}
		}

		protected override void OnUpdate()
		{
			bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
			// Unlike export, import requires an active edit session.
			if (enabled)
				enabled = editor.EditState == esriEditState.esriStateEditing;

			Enabled = enabled && estensione.PropostaCorrente != null && AddInExtension_EditorDBTopo.Settings.AbilitaACI >= 1;

			if (!Enabled && (dockableWindow != null && _DockWindow.IsVisible()))
				_DockWindow.Show(false);

			// Checked follows dock visibility on each update, so the button's pressed state
			// matches the window even after the window is closed some other way.
			Checked = dockableWindow != null && _DockWindow.IsVisible() && Enabled;
		}

		public new bool Checked
		{
			get { return base.Checked; }
			set { base.Checked = value; }
		}
	}
}
