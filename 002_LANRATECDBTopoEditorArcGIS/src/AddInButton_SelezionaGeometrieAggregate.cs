/*
 * Extends the map selection from aggregated features to the features that aggregate them. For each
 * aggregation pair in the extension, OnClick finds both layers by class name. When the aggregated
 * layer has a selection, it stores that layer's object IDs in a Selezione record. Selections are
 * extended only after the whole scan, so features added for one pair never become input for
 * another pair in the same click. SelezionaGeometrieAggregate finds the matching relation by class
 * names and, for each stored ID, adds destination features either through a direct key or, when
 * cardinality is "3", through a link table.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using log4net;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_SelezionaGeometrieAggregate : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        #region  Variabili private

        /// <summary>
        /// Stays null if the lookup throws; the error is only logged.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione = null;

        #endregion

        #region Costruttore

        public AddInButton_SelezionaGeometrieAggregate()
        {
            try
            {
                estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di inizializzazione bottone", ex);
            }
        }

        #endregion

        #region Metodi overridati

        protected override void OnClick()
        {
            using (frmCaricamento caricamento = new frmCaricamento("Selezione in corso..."))
            {
                UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                caricamento.Show();
                Application.DoEvents();

                try
                {
                    List<Selezione> sels = new List<Selezione>();
                    foreach (Aggregate aggregate in estensione.Aggregazione)
                    {
                        IFeatureLayer flAggregante = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, aggregate.ClasseAggregante);
                        IFeatureLayer flAggregato = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, aggregate.ClasseAggregata);
                        // A pair whose two layers are not both in the focus map is skipped without
                        // a message.
                        if (flAggregante != null && flAggregato != null)
                        {
                            IFeatureSelection fselAggregato = flAggregato as IFeatureSelection;
                            if (fselAggregato.SelectionSet.Count > 0)
                            {
                                // The IDs are copied now, before any selection changes, so later
                                // additions to this layer do not alter this pair's input.
                                List<int> listaOid = GetListaOid(ref fselAggregato);
                                sels.Add(new Selezione() { origine = flAggregato, destinazione = flAggregante, oidSelezionati = listaOid, relazione = aggregate });

                            }
                            fselAggregato = null;
                        }
                        flAggregato = null;
                        flAggregante = null;
                    }

                    foreach (Selezione sel in sels)
                    {
                        SelezionaGeometrieAggregate(sel.oidSelezionati, sel.origine, sel.destinazione, sel.relazione);
                    }
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore inaspettato", ex);
                }

            }
            UiUtils.refresh_view(ArcMap.Document);
        }

        /// <summary>
        /// Reads every ID of the layer's selection set into a list. If reading fails, the error is
        /// logged and the IDs gathered so far are returned.
        /// </summary>
        private List<int> GetListaOid(ref IFeatureSelection featSelOrigine)
        {
            List<int> c = new List<int>();

            try
            {
                IEnumIDs esIDOrigine = featSelOrigine.SelectionSet.IDs;
                int oidOrigine = esIDOrigine.Next();
                // A non-positive ID marks the end of the enumeration.
                while (oidOrigine > 0)
                {
                    c.Add(oidOrigine);
                    oidOrigine = esIDOrigine.Next();
                }
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(esIDOrigine);
                esIDOrigine = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore caricamento lista", ex);
            }
            return c;
        }

        /// <summary>
        /// Origin is the aggregated layer and destination the aggregating layer, as filled in
        /// OnClick. All new features are added to the destination selection and never replace it.
        /// </summary>
        private void SelezionaGeometrieAggregate(List<int> listaOid, IFeatureLayer layerOrigine, IFeatureLayer layerDestinazione, Aggregate aggregate)
        {
            try
            {
                IFeatureClass fcOrigine = layerOrigine.FeatureClass;
                IFeatureClass fcDestinazione = layerDestinazione.FeatureClass;

                string origine = UiUtils.GetNome(fcOrigine);
                string destinazione = UiUtils.GetNome(fcDestinazione);

                // The relation is matched on the names returned by GetNome. If no relation
                // matches, nothing is selected for this pair.
                Relazione relaz = estensione.Relazioni.FirstOrDefault(r => r.Origine == origine && r.Destinazione == destinazione);
                if (relaz == null)
                    return;

                IFeatureSelection fselDestinazione = layerDestinazione as IFeatureSelection;

                foreach (int oid in listaOid)
                {
                    IFeature featOrigine = fcOrigine.GetFeature(oid);

                    // If the origin key field is missing, every ID is skipped, so nothing is
                    // selected.
                    int iPosPKOrigine = fcOrigine.FindField(relaz.PKOrigine);
                    if (iPosPKOrigine < 0)
                        continue;

                    string idOrigine = string.Format("{0}", featOrigine.get_Value(iPosPKOrigine));

                    // Direct link: destination features whose FKOrigine equals the origin key are
                    // added. Example: key value A1 and FKOrigine CODE select destination features
                    // where CODE = 'A1'.
                    if (relaz.Cardinalita != "3")
                    {
                        IQueryFilter qfOrigine = new QueryFilterClass();
                        qfOrigine.WhereClause = string.Format("{0} = '{1}'", relaz.FKOrigine, idOrigine.Replace("'", "''"));
                        fselDestinazione.SelectFeatures(qfOrigine, esriSelectionResultEnum.esriSelectionResultAdd, false);
                        qfOrigine = null;
                    }
                    else
                    {
                        // Cardinality "3" uses the link table named in the relation, opened from
                        // the origin class's workspace. If the table is not found, this origin
                        // feature adds nothing.
                        ITable tab = UiUtils.get_standalone_table((fcOrigine as IDataset).Workspace, relaz.Tabella);
                        if (tab != null)
                        {
                            int iPosFK1 = tab.FindField(relaz.FKOrigine);
                            int iPosFK2 = tab.FindField(relaz.FKDestinazione);
                            // Both link fields must exist in the table; otherwise this origin
                            // feature adds nothing.
                            if (iPosFK1 >= 0 && iPosFK2 >= 0)
                            {
                                IQueryFilter qfOrigine = new QueryFilterClass();
                                qfOrigine.WhereClause = string.Format("{0} = '{1}'", relaz.FKOrigine, idOrigine.Replace("'", "''"));
                                ICursor cursOrigine = tab.Search(qfOrigine, false);
                                IRow rOrigine = cursOrigine.NextRow();
                                while (rOrigine != null)
                                {
                                    // Each link row maps the origin key to one destination key.
                                    // Rows (A1,B7) and (A1,B9) run two queries, selecting
                                    // destination features whose PKDestinazione is 'B7' or 'B9'.
                                    string id2 = string.Format("{0}", rOrigine.get_Value(iPosFK2));
                                    IQueryFilter qfDest = new QueryFilterClass();
                                    qfDest.WhereClause = string.Format("{0} = '{1}'", relaz.PKDestinazione, id2.Replace("'", "''")); ;

                                    fselDestinazione.SelectFeatures(qfDest, esriSelectionResultEnum.esriSelectionResultAdd, false);
                                    rOrigine = cursOrigine.NextRow();
                                }
                                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursOrigine);
                                cursOrigine = null;
                            }
                        }
                        tab = null;
                    }

                    featOrigine = null;
                }
                fselDestinazione = null;
                fcDestinazione = null;
                fcOrigine = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di selezione", ex);
            }
        }

        /// <summary>
        /// Unlike the editing buttons, this one does not check the edit state, so it works both
        /// inside and outside an edit session.
        /// </summary>
        protected override void OnUpdate()
        {
            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            if (enabled)
                enabled = estensione.PropostaCorrente != null;

            Enabled = enabled;
        }

        #endregion

        #region Classi private

        /// <summary>
        /// Snapshot of one pair's work, gathered during the scan in OnClick and applied afterwards.
        /// </summary>
        private class Selezione
        {
            public IFeatureLayer origine { get; set; }
            public IFeatureLayer destinazione { get; set; }
            public List<int> oidSelezionati { get; set; }
            public Aggregate relazione { get; set; }
        }

        #endregion

    }
}
