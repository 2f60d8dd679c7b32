/*
 * Toolbar button that shows or hides the ACI export dockable window and fills that window from an
 * ACI configuration held in a static object. The constructor finds the extension, the ArcMap
 * editor and the dock, then loads the configuration. OnUpdate enables the button only when the
 * extension is enabled, no edit session is running, a current proposal exists and the AbilitaACI
 * setting allows it; when these fail it closes the dock. OnClick either hides and clears the dock,
 * or fills it behind a loading form and then shows it.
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
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Editor;

using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.Controlli;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using System.Xml.Serialization;
using System.IO;
using LANRATEC.DBTopo.EditorArcGIS.ACI;

namespace LANRATEC.DBTopo.EditorArcGIS
{
	public class AddInButton_ExportGeometrieACI : ESRI.ArcGIS.Desktop.AddIns.Button
	{
		#region variabili

		private AddInExtension_EditorDBTopo estensione = null;
		private IEditor editor = null;
		/// <summary>
		/// Set when loading the configuration throws. OnUpdate recomputes Enabled without reading
		/// this flag, so the flag is what makes OnClick do nothing.
		/// </summary>
		private bool isCorrupted = false;
		/// <summary>
		/// Static, so every instance of this button loads into and shares the same configuration
		/// object.
		/// </summary>
		private static ConfigurazioneACI configACI = new ConfigurazioneACI();
		private ESRI.ArcGIS.Framework.IDockableWindow _DockWindow = null;
		private AddInDock_ExportACI.AddinImpl dockableWindow = null;
		#endregion variabili

		public AddInButton_ExportGeometrieACI()
		{
			estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
			editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");

			UID dockWinID = new UIDClass();
			dockWinID.Value = ThisAddIn.IDs.AddInDock_ExportACI;
			_DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(dockWinID);
			dockableWindow = AddIn.FromID<AddInDock_ExportACI.AddinImpl>(ThisAddIn.IDs.AddInDock_ExportACI);
			try
			{
				UtilsACI.CaricaConfigurazione(configACI);
			}
			catch (Exception ex)
			{
				Enabled = false;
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
                using (frmCaricamento caricamento = new frmCaricamento("Caricamento elementi ..."))
				{
                    UiUtils.SettaFinestra(caricamento, ArcMap.Application);

					caricamento.Show();
					// Lets the loading form paint before populateWindow blocks the UI thread. The
					// using block disposes the form before the dock is shown.
					System.Windows.Forms.Application.DoEvents();

					dockableWindow.populateWindow(configACI);
				}
				_DockWindow.Show(true);
			}
		}

		protected override void OnUpdate()
		{
			bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
			if (enabled)
				enabled = editor.EditState == esriEditState.esriStateNotEditing;

			// Export needs an AbilitaACI value of at least 2 and no edit session running.
			Enabled = enabled && estensione.PropostaCorrente != null && AddInExtension_EditorDBTopo.Settings.AbilitaACI >= 2;

			if (!Enabled && (dockableWindow != null && _DockWindow.IsVisible()))
				_DockWindow.Show(false);

			Checked = dockableWindow != null && _DockWindow.IsVisible() && Enabled;
		}

		public new bool Checked
		{
			get { return base.Checked; }
			set { base.Checked = value; }
		}
	}
}
