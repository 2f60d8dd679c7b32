/*
 * After the user confirms, removes the imported data from the focus map. It removes the feature
 * layers returned for the renamed-classes suffix resource, then standalone tables whose dataset
 * name ends with that suffix, then any top-level composite layer left with no children. OnUpdate
 * enables it only outside an edit session, with the extension enabled, a proposal loaded and
 * reduction not active. An exception is logged, and removals already done stay in effect.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_RimuoviDatiImport : ESRI.ArcGIS.Desktop.AddIns.Button
    {

        #region Variabili private

        private AddInExtension_EditorDBTopo estensione = null;

        #endregion

        #region Costruttore

        public AddInButton_RimuoviDatiImport()
        {
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        #endregion

        #region Metodi overridati

        protected override void OnClick()
        {
            RimuoviDati();
        }

        #endregion

        #region funzioni private

        private void RimuoviDati()
        {
            try
            {
                // Conferma richiesta
                if (MessageBox.Show("Confermi la rimozione dei dati di import dalla mappa?", "Conferma rimozione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;

                IMap map = ArcMap.Document.FocusMap;

                // layers rinominati
                List<IFeatureLayer> rinominati = UiUtils.get_all_feature_layer(map, Properties.Resources.SUFFISSO_CLASSI_RINOMINATE);
                foreach (IFeatureLayer layer in rinominati)
                {
                    map.DeleteLayer(layer as ILayer);
                }

                // Standalone
                IStandaloneTableCollection sTables = map as IStandaloneTableCollection;
                int c = sTables.StandaloneTableCount;
                // Tables are collected first and removed after the scan; removing inside the
                // indexed loop would shift positions and skip the next table.
                List<IStandaloneTable> to_delete_sTable = new List<IStandaloneTable>();
                for (int i = 0; i < c; i++)
                {
                    IStandaloneTable sTable = sTables.get_StandaloneTable(i);
                    // The match is on the dataset name, not the table's display name in the map.
                    if ((sTable.Table as IDataset).Name.EndsWith(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
                    {
                        to_delete_sTable.Add(sTable);
                    }
                }

                foreach (IStandaloneTable sTable in to_delete_sTable)
                    sTables.RemoveStandaloneTable(sTable);

                sTables = null;

                // se qualche DataFrame è rimasto vuoto, lo elimina
                List<ILayer> toDelete = new List<ILayer>();
                for (int i = 0; i < map.LayerCount; i++)
                {
                    ILayer l = map.get_Layer(i);
                    if (l is ICompositeLayer)
                    {
                        ICompositeLayer cl = l as ICompositeLayer;
                        // Layers already deleted above can leave a group with zero children; such
                        // groups are gathered here and deleted after the loop, for the same index
                        // reason as the tables.
                        if (cl.Count <= 0)
                            toDelete.Add(l);
                        cl = null;
                    }
                    l = null;
                }

                foreach (ILayer l in toDelete)
                    map.DeleteLayer(l);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto rimozione dati", ex);
            }
        }

        protected override void OnUpdate()
        {
            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            bool not_editing = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;

            // PropostaCorrente is null-checked before Ridotta is read, so no proposal means "not
            // reduced" rather than an exception.
            bool riduzione_attiva = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Ridotta;

            bool proposta_caricata = estensione.PropostaCorrente != null;

            // Sono abilitati solo se non si è in editing e se la riduzione non è attiva e se è stata caricata una proposta
            Enabled = (enabled && not_editing) && proposta_caricata && !riduzione_attiva;
        }

        #endregion
    }
}
