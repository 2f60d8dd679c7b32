/*
 * Info button that opens the info form without blocking ArcMap; it is enabled whenever the editor
 * extension is enabled.
 */
using System.Windows.Forms;

using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geodatabase;

using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.EditorExt;

using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.Controlli;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;


namespace LANRATEC.DBTopo.EditorArcGIS
{
  public class AddInButton_Info : ESRI.ArcGIS.Desktop.AddIns.Button
  {
    #region variabili
    private AddInExtension_EditorDBTopo estensione = null;
    #endregion variabili

    public AddInButton_Info()
    {
      estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
    }

    protected override void OnClick()
    {
      // A new form is created on each click and shown without an owner, so several can be open at
      // once.
      frmInfo frmPortal = new frmInfo();
      frmPortal.Show();
    }

    protected override void OnUpdate()
    {
      Enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
    }

  }
}
