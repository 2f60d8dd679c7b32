/*
 * Drives a toolbar combo that lists the extension's topologies by name. Picking one rebuilds
 * ArcMap's map topology from that topology's classes, and picking the blank entry clears the map
 * topology. The constructor fills the list once. OnSelChange turns the selected cookie back into
 * its item and hands off to CaricaTopologia or ScaricaTopologie, which both reach the topology
 * extension by its ProgID. SelezionaTopologiaDaLayer and DeselezionaTopologia change the selection
 * in code through Select. OnUpdate keeps the combo enabled only while an open proposal is being
 * edited, and each method logs and swallows its own exceptions.
 */
using System;
using System.Linq;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInCombo_MapTopo : ComboBox
    {
        /// <summary>
        /// Set once in the constructor. Its Topologie list fills the items, and its State and
        /// PropostaCorrente decide OnUpdate.
        /// </summary>
        AddInExtension_EditorDBTopo estensione = null;

        public AddInCombo_MapTopo()
        {
            try
            {
                estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

                // Clearing first leaves the list holding only the blank entry plus the sorted
                // topologies.
                this.Clear();

                // The blank entry has a null Tag, which OnSelChange and DeselezionaTopologia read
                // as "no topology".
                this.Add("");
                // Sorting by Nome gives, for topologies named "Strade" and "Edifici", the order:
                // blank, "Edifici", "Strade".
                var ordinato = estensione.Topologie.OrderBy(t => t.Nome);
                foreach (var t in ordinato)
                {
                    // The Topologia itself is stored as the Tag, so a later selection can be
                    // turned back into its class list.
                    this.Add(t.Nome, t);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di inizializzazione combo", ex);
            }
        }

        protected override void OnSelChange(int cookie)
        {
            try
            {
                // Single throws when no item, or more than one, has this cookie; the catch below
                // logs that case.
                var item = items.Single(i => i.Cookie == cookie);
                // Only the blank entry has no Tag, so any other selection loads a topology.
                if (item.Tag != null)
                    CaricaTopologia(item.Tag as Topologia);
                else
                    ScaricaTopologie();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore inaspettato", ex);
            }
        }

        /// <summary>
        /// Deseleziona qualunque topologia di mappa (anche se non è definita dal DB)
        /// </summary>
        public void DeselezionaTopologia()
        {
            try
            {
                // The first item without a Tag is the blank entry added in the constructor; if
                // there is none, nothing is selected.
                var item = items.FirstOrDefault(i => i.Tag == null);
                if (item != null) Select(item.Cookie);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di deselezione", ex);
            }
        }

        /// <summary>
        /// Seleziona la topologia di mappa associata alla layer
        /// </summary>
        /// <param name="layer"></param>
        public void SelezionaTopologiaDaLayer(IFeatureLayer layer)
        {
            try
            {
                Boolean selezionata = false;

                // The layer's class name is matched against each topology's Classi in list order,
                // so the first topology in alphabetical order that lists the name is selected.
                String nome = UiUtils.GetNome(layer.FeatureClass);
                foreach (var item in items)
                {
                    if (item.Tag is Topologia)
                    {
                        var topo = item.Tag as Topologia;
                        if (topo.Classi.Contains(nome))
                        {
                            Select(item.Cookie);
                            selezionata = true;
                            break;
                        }
                    }
                }

                // Falls back to the blank entry when no topology lists the layer's class.
                if (!selezionata)
                    DeselezionaTopologia();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di deselezione", ex);
            }
        }

        /// <summary>
        /// Imposta la topologia di mappa
        /// </summary>
        /// <param name="topologia"></param>
        private void CaricaTopologia(Topologia topologia)
        {
            try
            {
                // The topology extension is found by ProgID, the same way ArcMap.Editor finds the
                // editor.
                UID comID = new UIDClass();
                comID.Value = "esriEditorExt.TopologyExtension";
                ITopologyExtension topoext = ArcMap.Application.FindExtensionByCLSID(comID)
                                             as ITopologyExtension;

                IMapTopology mapTopo = topoext.MapTopology;
                IMap Map = ArcMap.Document.FocusMap;

                // Rimozione del vecchio dataset
                mapTopo.ClearClasses();

                // Both classes and layers are removed before adding, so no class from the previous
                // topology is left in the map topology.
                ClearLayers(ref mapTopo);

                foreach (var nome in topologia.Classi)
                {
                    try
                    {
                        // Each class is added by name from the focus map. Where AddClass raises
                        // NotImplementedException, the matching feature layer is added through the
                        // extension instead.
                        mapTopo.AddClass(UiUtils.get_feature_class(Map, nome));
                    }
                    catch (NotImplementedException)
                    {
                        AddLayer(ref mapTopo, UiUtils.get_feature_layer(Map, nome));
                    }
                }

                // The graph is built only over the current view extent.
                ITopologyGraph4 topographcache = mapTopo.Cache as ITopologyGraph4;
                topographcache.Build(ArcMap.Document.ActiveView.Extent, false);

                // Setting CurrentTopology after the build makes this map topology the one the
                // extension uses.
                topoext.CurrentTopology = mapTopo;

                topographcache = null;
                Map = null;
                mapTopo = null;
                topoext = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di caricamento topologie", ex);
            }
        }


        private void ClearLayers(ref IMapTopology mapTopo)
        {
            try
            {
                AddInExtension_EditorDBTopo.ClearLayers(mapTopo);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore pulizia layers", ex);
            }
        }


        private void AddLayer(ref IMapTopology mapTopo, IFeatureLayer featureLayer)
        {
            try
            {
                // A null layer is skipped without logging.
                if (featureLayer == null) return;

                AddInExtension_EditorDBTopo.AddLayer(mapTopo, featureLayer);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di caricamento layer topologico", ex);
            }
        }


        /// <summary>
        /// Scarica la topologia di mappa
        /// </summary>
        private void ScaricaTopologie()
        {
            try
            {
                UID comID = new UIDClass();
                comID.Value = "esriEditorExt.TopologyExtension";
                ITopologyExtension topoext = ArcMap.Application.FindExtensionByCLSID(comID) as ITopologyExtension;

                IMapTopology mapTopo = topoext.MapTopology;

                // Rimozione del vecchio dataset
                mapTopo.ClearClasses();

                // The cached graph is emptied instead of rebuilt, and CurrentTopology is set to
                // null, so no map topology stays active.
                ITopologyGraph4 topographcache = mapTopo.Cache as ITopologyGraph4;
                topographcache.SetEmpty();

                topoext.CurrentTopology = null;

                topographcache = null;
                mapTopo = null;
                topoext = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di sccaricamento topologie", ex);
            }
        }



        protected override void OnUpdate()
        {

            // Three conditions are checked in turn: the extension is enabled, an edit session is
            // open, and there is a current proposal whose Stato is not Chiusa. Each check runs
            // only if the one before it passed, so PropostaCorrente is read only while editing.
            var enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
            if (enabled) enabled = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateEditing;
            if (enabled) enabled = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;

            Enabled = enabled;
        }

    }
}
