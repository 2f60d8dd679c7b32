/*
 * Button that opens the reduced-proposal import dialog modally over ArcMap. OnUpdate enables it
 * only when the extension is enabled, no edit session is open and no proposal is loaded. When a
 * proposal is loaded, the click first asks for confirmation, because unsaved changes will be lost,
 * and then replaces the map document. In both cases the current proposal is cleared before the
 * dialog opens.
 */
using System.Windows.Forms;

using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;

using LANRATEC.DBTopo.EditorArcGIS.Finestre;

namespace LANRATEC.DBTopo.EditorArcGIS
{
  public class AddInButton_ImportaPropostaRidotta : ESRI.ArcGIS.Desktop.AddIns.Button
  {
    #region variabili
    private AddInExtension_EditorDBTopo estensione = null;
    #endregion variabili

    public AddInButton_ImportaPropostaRidotta()
    {
      estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
    }

    protected override void OnClick()
    {
      frmImportaPropostaRidotta frmImpRid = null;
      if (frmImpRid == null)
      {
        if (estensione.PropostaCorrente != null)
        {
          if (MessageBox.Show("ATTENZIONE: tutte le modifiche non salvate andranno perse.\nContinuare?", "Download dati zona di aggiornamento", MessageBoxButtons.YesNo) == DialogResult.Yes)
          {
            frmImpRid = new frmImportaPropostaRidotta();
            // Starts a new document from the first registered template without showing the
            // template chooser.
            ArcMap.Application.NewDocument(false, ArcMap.Application.Templates[0]);
            estensione.PropostaCorrente = null;
            frmImpRid.ShowDialog(LANRATEC.DBTopo.EditorArcGIS.UiUtils.ArcMapWindow);
            // The modal dialog is disposed once it closes.
            frmImpRid.Dispose();
            frmImpRid = null;
          }
        }
        else
        {
          frmImpRid = new frmImportaPropostaRidotta();
          estensione.PropostaCorrente = null;
          frmImpRid.ShowDialog(LANRATEC.DBTopo.EditorArcGIS.UiUtils.ArcMapWindow);
          frmImpRid.Dispose();
          frmImpRid = null;
        }
      }
      else
      {
        frmImpRid.Close();
        frmImpRid.Dispose();
        frmImpRid = null;
        estensione.PropostaCorrente = null;
      }
    }

    protected override void OnUpdate()
    {
      bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
      bool isNotEditing = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;
      bool propostaCaricata = estensione.PropostaCorrente != null;
      bool propostaRidotta = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Ridotta;

      // Requires that no proposal is currently loaded.
      Enabled = enabled & isNotEditing & estensione.PropostaCorrente == null;
    }
	}
}
