/*
 * Replaces the shape of one selected feature of an aggregated class with the union of the selected
 * features of its aggregating class, then rewrites the stored links between them. A click first
 * lets the user confirm, in a dialog, which aggregation relations apply to the layers holding a
 * selection. For each chosen relation it requires exactly one selected aggregated feature, can
 * select that feature's currently linked aggregating features, and asks for confirmation. The
 * geometry update and the link rewrite run inside one editor operation, and lines are buffered
 * when they must become a polygon. The keep-selection flag set by the dialog carries into the
 * per-relation loop, and OnUpdate enables the button only while editing an open proposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.Desktop.AddIns;

using ESRI.ArcGIS;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.SystemUI;
using System.Collections;
using Ionic.Zip;
namespace LANRATEC.DBTopo.EditorArcGIS {
    public class AddInButton_AggregaGeometriaEsistente : ESRI.ArcGIS.Desktop.AddIns.Button {

        /// <summary>
        /// Supplies the aggregation list, the relation definitions and the current proposal;
        /// resolved in the constructor and left null if that lookup throws.
        /// </summary>
        AddInExtension_EditorDBTopo estensione = null;

        /// <summary>
        /// ArcMap object editor, used both to test the edit state and to open and close the edit
        /// operation around each update.
        /// </summary>
        IEditor editor = null;

        /// <summary>
        /// When true, the automatic selection of aggregating features is skipped and the user's own
        /// selection is used. Set only when the relation dialog closes with OK; otherwise it keeps
        /// its previous value.
        /// </summary>
        private bool mantieniSelezione = false;

        #region Init

        public AddInButton_AggregaGeometriaEsistente() {
            try {
                estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
            }
            catch (Exception ex) {
                // Errors are only logged, so the button still loads with whatever fields were
                // resolved before the exception.
                UiUtils.log_error("AddInButton_AggregaGeometrieAggregatoEsistente.AddInButton_AggregaGeometrieAggregatoEsistente:Errore di inizializzazione bottone", ex);
            }
        }

        #endregion Init

        #region Private Functions

        /// <summary>
        /// Doubles single quotes so a key can sit inside a quoted SQL literal, e.g. l'asse becomes
        /// l''asse; null passes through as null.
        /// </summary>
        private static string EscapeApici(string valore) {
            return valore == null ? null : valore.Replace("'", "''");
        }

        /// <summary>
        /// Shows a non-modal wait window, and DoEvents lets it paint before the work starts. Any
        /// warning about the aggregated selection returns from the whole click, so the remaining
        /// relations and the final refresh are skipped.
        /// </summary>
        protected override void OnClick() {
            try {
                using (frmCaricamento frm = new frmCaricamento("Aggregazione in corso...")) {
                    UiUtils.SettaFinestra(frm, ArcMap.Application);
                    frm.Show();
                    System.Windows.Forms.Application.DoEvents();

                    foreach (Aggregate relazione in ListaRelazioniConSelezionati()) {
                        // ClasseAggregante names the layer whose selected features are merged,
                        // ClasseAggregata the layer whose single feature is updated; a relation
                        // whose two layers are not both in the focus map is skipped.
                        IFeatureLayer layerOrigine = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, relazione.ClasseAggregante); //01
                        IFeatureLayer layerDestinazione = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, relazione.ClasseAggregata); //01
                        if (layerOrigine != null && layerDestinazione != null) {
                            IFeatureSelection selezioneOrigine = (layerOrigine as IFeatureSelection); //02
                            IFeatureSelection selezioneDestinazine = (layerDestinazione as IFeatureSelection);
                            // Exactly one aggregated feature must be selected, because only the
                            // first selected ID is later read and rewritten.
                            if (selezioneDestinazine.SelectionSet.Count == 0) {
                                MessageBox.Show("Non è stato selezionato l'elemento aggregato da aggiornare.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            if (selezioneDestinazine.SelectionSet.Count > 1) {
                                MessageBox.Show("Sono stati selezionati due o più elementi aggregati da aggiornare, selezionare un solo elemento.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            // Adds to the aggregating selection the features currently linked to
                            // the aggregated one; if any end up selected the user must confirm the
                            // overwrite, and if none do the manual-selection warning below is
                            // shown.
                            if (!this.mantieniSelezione) {
                                SelezionaElementiAggreganti(layerOrigine, layerDestinazione, relazione); //03
                                if (selezioneOrigine.SelectionSet.Count > 0) {
                                    DialogResult res = MessageBox.Show("Sono stati selezionati gli elementi aggreganti relativi all'elemento aggregato selezionato, procedere con l'aggiornamento della feature selezionata ?", "Info", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (res == DialogResult.No)
                                        return;
                                }
                            }
                            if (selezioneOrigine.SelectionSet.Count > 0) {
                                AggiornaAggregazione(layerOrigine, layerDestinazione, selezioneOrigine, selezioneDestinazine, relazione);
                            }
                            else {
                                MessageBox.Show("Elementi aggreganti non selezionati, selezionare gli elementi manualmente.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            // The aggregating selection is cleared after each processed relation
                            // so it does not carry into the next one.
                            selezioneOrigine.Clear();
                            selezioneOrigine = null;
                        }
                        layerDestinazione = null;
                        layerOrigine = null;
                    }
                }
            }
            catch (Exception ex) {
                UiUtils.log_error("AddInButton_AggregaGeometrieAggregatoEsistente.OnClick:Errore inaspettato", ex);
            }
            // Redraws the map after the loop ends or after a logged exception; the early returns
            // above exit before this line.
            UiUtils.refresh_view(ArcMap.Document);
        }

        protected override void OnUpdate() {
            // Each test runs only if the previous one passed, so the editor and the proposal are
            // read only when the extension is enabled; the proposal must exist and not be Chiusa.
            bool canUse = estensione.State == ExtensionState.Enabled;
            if (canUse)
                canUse = editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateEditing;
            if (canUse)
                canUse = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;
            Enabled = canUse;
        }

        #region Lista Relazioni Da Selezione

        /// <summary>
        /// Collects, for each focus-map layer with selected features, the aggregations whose
        /// aggregated class has that layer's class name, then lets the user confirm them in
        /// frmAggregazioni. Returns an empty list when nothing matches, when the dialog is
        /// cancelled or on an error, so the click then does nothing.
        /// </summary>
        private IEnumerable<Aggregate> ListaRelazioniConSelezionati() {
            List<Aggregate> relazioni = new List<Aggregate>();
            try {
                List<IFeatureLayer> layers = UiUtils.get_all_feature_layer(ArcMap.Document.FocusMap, ""); //01
                foreach (IFeatureLayer featureLayer in layers) { //02
                    IFeatureSelection featureSelection = featureLayer as IFeatureSelection;
                    if (featureSelection.SelectionSet.Count > 0) { //03
                        IFeatureClass fc = featureLayer.FeatureClass;
                        string nomeFc = UiUtils.GetNome(fc); //04
                        // Matching is by class name from GetNome, so two layers on the same class
                        // each add their relations and the list can hold repeats.
                        var relE = estensione.Aggregazione.Where(r => r.ClasseAggregata == nomeFc);
                        int l = relE.Count();
                        relazioni.AddRange(relE);
                        fc = null;
                    }
                }
                if (relazioni.Count >= 1) {
                    using (frmAggregazioni frm = new frmAggregazioni(relazioni, false)) {
                        UiUtils.SettaFinestra(frm, ArcMap.Application);
                        // Emptied before the dialog so that only the entries the user confirms
                        // with OK are returned.
                        relazioni.Clear();
                        if (frm.ShowDialog() == DialogResult.OK) {
                            foreach (var item in frm.ElencoRelazioni) {
                                relazioni.Add(item as Aggregate);
                            }
                            this.mantieniSelezione = frm.MantieniAggregantiSelezionati;
                        }
                    }
                }
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore verificando le relazioni effettive", ex);
            }
            return relazioni;
        }

        #endregion Lista Relazioni Da Selezione

        #region Aggregazione Geometria

        /// <summary>
        /// Builds the new shape first, then replaces the geometry of the selected aggregated
        /// feature and rewrites its links inside one editor operation, so a single Undo reverses
        /// both. If the union or the buffer yields null, nothing is written.
        /// </summary>
        private void AggiornaAggregazione(IFeatureLayer layerOrigine, IFeatureLayer layerDestinazione, IFeatureSelection selezioneOrigine, IFeatureSelection selezioneDestinazine, Aggregate relazione) {
            try {

                IFeatureClass fcOrigine = layerOrigine.FeatureClass; //elementi che contribuiscono
                IFeatureClass fcDestinazione = layerDestinazione.FeatureClass; //elementi che vengono aggiornati

                //prima di aggiornare la destinazione..verifico il tipo di geometria degli elementi di origine
                //per applicare un buffer nel caso in cui gli elementi siano lineari
                IGeometry geometriaAggregata = UnionGeometrie(fcOrigine, selezioneOrigine);

                // Lines have no area, so a polyline union must be buffered before it can become a
                // polygon shape; every other pair of shape types stores the union unchanged.
                if ((fcOrigine.ShapeType == esriGeometryType.esriGeometryPolyline) && (fcDestinazione.ShapeType == esriGeometryType.esriGeometryPolygon)) { //05
                    geometriaAggregata = CaricaBuffer(geometriaAggregata);
                }

                if (geometriaAggregata != null) { //06
                    // Only the first selected ID is read; OnClick has already ensured there is
                    // exactly one.
                    int iFeatId = selezioneDestinazine.SelectionSet.IDs.Next(); //07
                    IFeature featElementoAggregato = fcDestinazione.GetFeature(iFeatId);

                    editor.StartOperation();

                    // A failure in the store or the link rewrite is logged and the operation is
                    // still stopped, so the steps that succeeded stay committed as one operation.
                    try {
                        featElementoAggregato.Shape = geometriaAggregata; //08
                        featElementoAggregato.Store();
                        CreaRelazione(fcOrigine, fcDestinazione, featElementoAggregato, selezioneOrigine); //09
                    }
                    catch (Exception ex) {
                        UiUtils.log_error("Errore aggiornando la geometria aggregata", ex);
                    }

                    editor.StopOperation("Creazione feature aggregata");
                    featElementoAggregato = null;
                }
                fcDestinazione = null;
                fcOrigine = null;
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore elaborando al selezione", ex);
            }
        }

        /// <summary>
        /// Folds the selected features into one geometry: the first shape is taken as is and each
        /// later shape is unioned into the running result, so A, B, C give (A ∪ B) ∪ C. Returns
        /// null when nothing is selected or when any step throws.
        /// </summary>
        private IGeometry UnionGeometrie(IFeatureClass fcOrigine, IFeatureSelection selezione) {
            IGeometry geometriaRisultante = null;
            try {
                IEnumIDs ids = selezione.SelectionSet.IDs;
                int iFeatureId = ids.Next();
                // Next returns -1 once the enumeration is exhausted; the test also stops at an ID
                // of 0.
                while (iFeatureId > 0) {
                    IFeature featOrigine = fcOrigine.GetFeature(iFeatureId);
                    if (geometriaRisultante == null) {
                        // ShapeCopy yields a geometry detached from the feature, so the union does
                        // not alter the source shapes.
                        geometriaRisultante = featOrigine.ShapeCopy;
                    }
                    else {
                        ITopologicalOperator topOp = geometriaRisultante as ITopologicalOperator;
                        IGeometry tempGeometry = topOp.Union(featOrigine.ShapeCopy);
                        topOp = null;
                        geometriaRisultante = tempGeometry;
                        tempGeometry = null;
                    }
                    featOrigine = null;
                    iFeatureId = ids.Next();
                }
                // Releases the COM enumerator at once instead of waiting for garbage collection.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(ids);
                ids = null;
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore di union tra geometrie", ex);
            }
            return geometriaRisultante;
        }

        /// <summary>
        /// Links the aggregated feature to the selected aggregating ones. For each kind of relation
        /// the old links are removed before the new ones are written, so aggregating features left
        /// out of the new selection lose their link. In the relation list Origine is the aggregated
        /// class and Destinazione the aggregating class, the reverse of the layer names used in
        /// OnClick. Each helper acts only when exactly one relation of its kind matches: none does
        /// nothing, several are logged.
        /// </summary>
        private void CreaRelazione(IFeatureClass fcOrigine, IFeatureClass fcDestinazione, IFeature featAggregata, IFeatureSelection selezione) {
            #region Validazione Relazione
            try {
                string aggreganti = UiUtils.GetNome(fcOrigine);
                string aggregata = UiUtils.GetNome(fcDestinazione);

                PulisciRelazioni1N(aggregata, aggreganti, featAggregata, fcOrigine);
                CreaRelazioni1N(aggregata, aggreganti, featAggregata, fcOrigine, selezione);

                PulisciRelazioniNN(aggregata, aggreganti, featAggregata, fcOrigine);
                CreaRelazioniNN(aggregata, aggreganti, featAggregata, fcOrigine, selezione);
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore creando la relazione", ex);
            }
            #endregion Validazione Relazione
        }

        /// <summary>
        /// For the single relation with Cardinalita "3", deletes every link-table row whose
        /// FKOrigine equals the aggregated feature's PKOrigine value. All four field indexes must
        /// be found, or nothing is deleted.
        /// </summary>
        private void PulisciRelazioniNN(string aggregata, string aggreganti, IFeature featAggregata, IFeatureClass fcOrigine) {
            try {
                var rels = estensione.Relazioni.Where(r => r.Origine == aggregata && r.Destinazione == aggreganti && r.Cardinalita == "3");
                int l = rels.Count();
                if (l == 1) {
                    Relazione relazione = rels.First();

                    ITable tabellaRelazione = UiUtils.get_standalone_table((fcOrigine as IDataset).Workspace, relazione.Tabella);
                    if (tabellaRelazione != null) {
                        int iFKOrigine = tabellaRelazione.FindField(relazione.FKOrigine);
                        int iFKDestinazione = tabellaRelazione.FindField(relazione.FKDestinazione);
                        int iPKOrigine = featAggregata.Fields.FindField(relazione.PKOrigine);
                        int iPKDestinazione = fcOrigine.FindField(relazione.PKDestinazione);
                        if (iPKOrigine >= 0 && iPKDestinazione >= 0 && iFKOrigine >= 0 && iFKDestinazione >= 0) {
                            // A null key formats to an empty string and is still used in the
                            // filter.
                            string chiaveOrigine = string.Format("{0}", featAggregata.get_Value(iPKOrigine));
                            IQueryFilter queryFilter = new QueryFilter();
                            // Keys are compared as quoted text, e.g. key 12 gives FKOrigine =
                            // '12'.
                            queryFilter.WhereClause = string.Format("{0} = '{1}'", relazione.FKOrigine, EscapeApici(chiaveOrigine));
                            tabellaRelazione.DeleteSearchedRows(queryFilter);
                        }
                    }
                    tabellaRelazione = null;
                }
                else if (l > 1) {
                    UiUtils.log_error(string.Format("Più di una relazione NN tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore pulendo le relazioni NN", ex);
            }
        }

        /// <summary>
        /// For a relation whose Cardinalita is not "3", the link is the FKOrigine field on the
        /// aggregating class: every aggregating feature whose field holds the aggregated key has it
        /// set to an empty string.
        /// </summary>
        private void PulisciRelazioni1N(string aggregata, string aggreganti, IFeature featAggregata, IFeatureClass fcOrigine) {
            try {
                var rels = estensione.Relazioni.Where(r => r.Origine == aggregata && r.Destinazione == aggreganti && r.Cardinalita != "3");
                int l = rels.Count();
                if (l == 1) {
                    Relazione relazione = rels.First();
                    int iPKOrigine = featAggregata.Fields.FindField(relazione.PKOrigine);
                    int iFKOrigine = fcOrigine.Fields.FindField(relazione.FKOrigine);

                    if (iPKOrigine >= 0 && iFKOrigine >= 0) {
                        string chiave = string.Format("{0}", featAggregata.get_Value(iPKOrigine));
                        IQueryFilter queryFilter = new QueryFilter();
                        queryFilter.WhereClause = string.Format("{0} = '{1}'", relazione.FKOrigine, EscapeApici(chiave));
                        foreach (IFeature featOrigine in Extensions.SearchIter(fcOrigine, queryFilter, false)) {
                            featOrigine.set_Value(iFKOrigine, string.Empty);
                            featOrigine.Store();
                        }
                    }
                }
                else if (l > 1) {
                    UiUtils.log_error(string.Format("Più di una relazione 1N tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore pulendo le relazioni 1N", ex);
            }
        }

        /// <summary>
        /// Adds a link-table row pairing the aggregated key with the PKDestinazione value of each
        /// selected aggregating feature. Pairs with an empty key are skipped, and a pair already in
        /// the table is not inserted again, so two selected features with the same key produce a
        /// single row.
        /// </summary>
        private void CreaRelazioniNN(string aggregata, string aggreganti, IFeature featAggregata, IFeatureClass fcOrigine, IFeatureSelection selezione) {
            try {
                var rels = estensione.Relazioni.Where(r => r.Origine == aggregata && r.Destinazione == aggreganti && r.Cardinalita == "3");
                int l = rels.Count();
                if (l == 1) {
                    Relazione relazione = rels.First();

                    ITable tabellaRelazione = UiUtils.get_standalone_table((featAggregata.Class as IDataset).Workspace, relazione.Tabella);
                    if (tabellaRelazione != null) {
                        int iFKOrigine = tabellaRelazione.FindField(relazione.FKOrigine);
                        int iFKDestinazione = tabellaRelazione.FindField(relazione.FKDestinazione);
                        int iPKOrigine = featAggregata.Fields.FindField(relazione.PKOrigine);
                        int iPKDestinazione = fcOrigine.FindField(relazione.PKDestinazione);
                        if (iPKOrigine >= 0 && iPKDestinazione >= 0 && iFKOrigine >= 0 && iFKDestinazione >= 0) {
                            string chiaveOrigine = string.Format("{0}", featAggregata.get_Value(iPKOrigine));
                            foreach (IFeature featOrigine in UiUtils.list_selected_features(fcOrigine, selezione)) {
                                string chiaveDestinazione = string.Format("{0}", featOrigine.get_Value(iPKDestinazione));
                                if (chiaveOrigine != string.Empty && chiaveDestinazione != string.Empty) {
                                    IQueryFilter queryFilter = new QueryFilter();
                                    queryFilter.WhereClause = string.Format("{0} = '{1}' AND {2} = '{3}'", relazione.FKOrigine, EscapeApici(chiaveOrigine), relazione.FKDestinazione, EscapeApici(chiaveDestinazione));
                                    // RowCount counts rows matching both keys; 0 means the pair is
                                    // new.
                                    if (tabellaRelazione.RowCount(queryFilter) <= 0) {
                                        CreaRigaRelazioneNN(tabellaRelazione, iFKOrigine, chiaveOrigine, iFKDestinazione, chiaveDestinazione);
                                    }
                                }
                            }
                        }
                    }
                    tabellaRelazione = null;
                }
                else if (l > 1) {
                    UiUtils.log_error(string.Format("Più di una relazione NN tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore creando le relazioni NN", ex);
            }
        }

        /// <summary>
        /// Writes the aggregated key into FKOrigine of every selected aggregating feature,
        /// overwriting any earlier value; unlike the link-table case, an empty key is still
        /// written.
        /// </summary>
        private void CreaRelazioni1N(string aggregata, string aggreganti, IFeature featAggregata, IFeatureClass fcOrigine, IFeatureSelection selezione) {
            try {
                var rels = estensione.Relazioni.Where(r => r.Origine == aggregata && r.Destinazione == aggreganti && r.Cardinalita != "3");
                int l = rels.Count();
                if (l == 1) {
                    Relazione relazione = rels.First();
                    int iPKOrigine = featAggregata.Fields.FindField(relazione.PKOrigine);
                    if (iPKOrigine >= 0) {
                        string chiaveOrigine = string.Format("{0}", featAggregata.get_Value(iPKOrigine));
                        int iFKOrigine = fcOrigine.Fields.FindField(relazione.FKOrigine);
                        if (iFKOrigine >= 0) {
                            IEnumIDs ids = selezione.SelectionSet.IDs;
                            int iFeatureId = ids.Next();
                            while (iFeatureId > 0) {
                                IFeature featOrigine = fcOrigine.GetFeature(iFeatureId);

                                featOrigine.set_Value(iFKOrigine, chiaveOrigine);
                                featOrigine.Store();

                                featOrigine = null;
                                iFeatureId = ids.Next();
                            }
                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(ids);
                            ids = null;
                        }
                    }
                }
                else if (l > 1) {
                    UiUtils.log_error(string.Format("Più di una relazione 1N tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore creando le relazioni 1N", ex);
            }
        }

        /// <summary>
        /// Inserts one link row holding both keys; a failure is logged and does not stop the
        /// remaining pairs.
        /// </summary>
        private void CreaRigaRelazioneNN(ITable tabella, int iFKOrigine, string chiaveOrigine, int iFKDestinazione, string chiaveDestinazione) {
            try {
                IRow row = tabella.CreateRow();
                row.set_Value(iFKOrigine, chiaveOrigine);
                row.set_Value(iFKDestinazione, chiaveDestinazione);
                row.Store();
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore creando la relazione", ex);
            }
        }

        #endregion Aggregazione Geometria

        #region Buffer

        /// <summary>
        /// Asks for the buffer distance, default 2, and buffers the geometry by it in the
        /// geometry's own units. The prompt repeats until the text parses to a number above zero:
        /// cancel, "abc" or "-1" all leave the distance at or below zero and ask again. Parsing
        /// follows the current culture, so the decimal separator depends on the machine settings.
        /// Returns null if the buffer throws.
        /// </summary>
        IGeometry CaricaBuffer(IGeometry geometria) {
            IGeometry geomRet = null;
            try {
                double distanza = 0d;
                while (distanza <= 0d) {
                    string valore = "2";
                    if (UiUtils.InputDialog(ArcMap.Application, "Buffer di unione", "Inserisci il valore del buffer in metri", ref valore) == DialogResult.OK) {
                        if (!double.TryParse(valore, out distanza))
                            distanza = 0d;
                    }
                }
                // Lets the map window repaint after the input dialog closes and before the buffer
                // runs.
                System.Windows.Forms.Application.DoEvents();
                ITopologicalOperator topOp = geometria as ITopologicalOperator;
                geomRet = topOp.Buffer(distanza);
                topOp = null;
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore creazioen buffer", ex);
            }
            return geomRet;
        }

        #endregion Buffer

        #region Selezione Aggregati

        /// <summary>
        /// Reads the first selected aggregated feature and, if it exists, adds its linked
        /// aggregating features to the aggregating layer's selection. It relies on the aggregated
        /// layer having a selection, which OnClick checks first.
        /// </summary>
        private void SelezionaElementiAggreganti(IFeatureLayer layerElementiAggreganti, IFeatureLayer layerElementoAggregato, Aggregate relazione) {

            if (layerElementoAggregato == null || layerElementiAggreganti == null)
                return;

            #region Selezione

            IFeatureClass fcElementoAggregato = layerElementoAggregato.FeatureClass;
            IFeatureSelection selElementoAggregato = layerElementoAggregato as IFeatureSelection;
            int iFeatureId = selElementoAggregato.SelectionSet.IDs.Next();
            IFeature featAggregata = fcElementoAggregato.GetFeature(iFeatureId);

            if (featAggregata != null) {
                SelezionaElementiAggregantiDaFeatureAggregata(layerElementiAggreganti, fcElementoAggregato, featAggregata);
            }
            fcElementoAggregato = null;
            selElementoAggregato = null;
            featAggregata = null;
            layerElementiAggreganti = null;
            layerElementoAggregato = null;
            #endregion Selezione
        }

        /// <summary>
        /// Looks up the relation by the two class names regardless of cardinality, then takes the
        /// link-table path for Cardinalita "3" and the foreign-key path otherwise. Zero or several
        /// matches leave the selection unchanged and tell the user to select by hand.
        /// </summary>
        private void SelezionaElementiAggregantiDaFeatureAggregata(IFeatureLayer featureLayerElementiAggreganti, IFeatureClass fcElementoAggregato, IFeature featAggregata) {
            try {
                IFeatureClass fcElementiAggreganti = featureLayerElementiAggreganti.FeatureClass;

                string aggreganti = UiUtils.GetNome(fcElementiAggreganti);
                string aggregata = UiUtils.GetNome(fcElementoAggregato);
                var relazioni = estensione.Relazioni.Where(rel => rel.Origine == aggregata && rel.Destinazione == aggreganti).ToList();
                if (relazioni.Count == 0) {
                    UiUtils.log_info(string.Format("AddInButton_AggregaGeometrieAggregatoEsistente.SelezionaElementiAggregantiDaFeatureAggregata: Nessuna relazione tra le classi {0} e {1}", aggregata, aggreganti));
                    MessageBox.Show(string.Format("Nessuna relazione tra le classi {0} e {1}, selezionare gli elementi aggreganti manualmente.", aggregata, aggreganti), "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (relazioni.Count > 1) {
                    UiUtils.log_info(string.Format("AddInButton_AggregaGeometrieAggregatoEsistente.SelezionaElementiAggregantiDaFeatureAggregata: Più di una relazione tra le classi {0} e {1}", aggregata, aggreganti));
                    MessageBox.Show(string.Format("Più di una relazione tra le classi {0} e {1}, selezionare gli elementi aggreganti manualmente.", aggregata, aggreganti), "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                Relazione relazione = relazioni.FirstOrDefault();
                if (relazione.Cardinalita == "3") {
                    SelezionaElementiAggregantiInRelNM(featureLayerElementiAggreganti, featAggregata, relazione);
                }
                else {
                    SelezionaElementiAggregantiInRel1N(featureLayerElementiAggreganti, featAggregata, relazione);
                }
                fcElementiAggreganti = null;
            }
            catch (Exception ex) {
                UiUtils.log_error("AddInButton_AggregaGeometrieAggregatoEsistente.SelezionaElementiAggregantiDaFeatureAggregata: Errore nella selezione degli elementi aggreganti.", ex);
            }

        }

        /// <summary>
        /// Selects aggregating features whose FKOrigine equals the aggregated PKOrigine value,
        /// adding them to any existing selection instead of replacing it.
        /// </summary>
        private void SelezionaElementiAggregantiInRel1N(IFeatureLayer featureLayerElementiAggreganti, IFeature featAggregata, Relazione relazione) {
            IFeatureClass fcElementiAggreganti = featureLayerElementiAggreganti.FeatureClass;

            int iPKOrigine = featAggregata.Fields.FindField(relazione.PKOrigine);
            int iFKOrigine = fcElementiAggreganti.Fields.FindField(relazione.FKOrigine);
            if (iPKOrigine >= 0 && iFKOrigine >= 0) {
                IQueryFilter queryFilter = new QueryFilter();
                IFeatureSelection featureSelection = featureLayerElementiAggreganti as IFeatureSelection;
                // Here the key is read by field name as a string, not through string.Format as in
                // the other helpers.
                string chiaveOrigine = featAggregata.getValue<string>(relazione.PKOrigine);
                queryFilter.WhereClause = string.Format("{0} = '{1}'", relazione.FKOrigine, EscapeApici(chiaveOrigine));
                featureSelection.SelectFeatures(queryFilter, esriSelectionResultEnum.esriSelectionResultAdd, false);
                queryFilter = null;
                featureSelection = null;
            }
            fcElementiAggreganti = null;
            featureLayerElementiAggreganti = null;
            featAggregata = null;
        }

        /// <summary>
        /// Works in two steps: reads the link rows for the aggregated key, then selects the
        /// aggregating features whose PKDestinazione is among the collected FKDestinazione values;
        /// rows holding A1 and A2 give PKDestinazione IN ('A1','A2').
        /// </summary>
        private void SelezionaElementiAggregantiInRelNM(IFeatureLayer featureLayerElementiAggreganti, IFeature featAggregata, Relazione relazione) {
            IFeatureClass fcElementiAggreganti = featureLayerElementiAggreganti.FeatureClass;
            //trovo la tabella di relazione
            ITable tabellaRelazione = UiUtils.get_standalone_table((fcElementiAggreganti as IDataset).Workspace, relazione.Tabella);
            if (tabellaRelazione != null) {
                int iFKOrigine = tabellaRelazione.FindField(relazione.FKOrigine);
                int iFKDestinazione = tabellaRelazione.FindField(relazione.FKDestinazione);
                int iPKOrigine = featAggregata.Fields.FindField(relazione.PKOrigine);
                int iPKDestinazione = fcElementiAggreganti.FindField(relazione.PKDestinazione);
                if (iPKOrigine >= 0 && iPKDestinazione >= 0 && iFKOrigine >= 0 && iFKDestinazione >= 0) {
                    IFeatureSelection featureSelection = featureLayerElementiAggreganti as IFeatureSelection;
                    string chiaveOrigine = string.Format("{0}", featAggregata.get_Value(iPKOrigine));
                    IQueryFilter queryFilter = new QueryFilter();
                    queryFilter.WhereClause = string.Format("{0} = '{1}'", relazione.FKOrigine, EscapeApici(chiaveOrigine));
                    IEnumerable<IRow> righe = Extensions.SearchIter(tabellaRelazione, queryFilter, false);
                    List<string> idElementiAggreganti = new List<string>();
                    // Each value is escaped and wrapped in quotes before the list is joined with
                    // commas.
                    righe.ToList().ForEach(riga => idElementiAggreganti.Add("'" + EscapeApici(riga.getValue<string>(relazione.FKDestinazione)) + "'"));
                    queryFilter.WhereClause = string.Format("{0} IN ({1})", relazione.PKDestinazione, string.Join(",", idElementiAggreganti.ToArray()));
                    featureSelection.SelectFeatures(queryFilter, esriSelectionResultEnum.esriSelectionResultAdd, false);
                    featureSelection = null;
                    queryFilter = null;
                }
            }

            featAggregata = null;
            fcElementiAggreganti = null;
            tabellaRelazione = null;
        }

        #endregion Selezione Aggregati

        #endregion
    }
}
