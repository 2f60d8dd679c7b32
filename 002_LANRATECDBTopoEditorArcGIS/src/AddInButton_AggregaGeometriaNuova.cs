/*
 * Builds one new feature in an aggregated class from the features selected in an aggregating
 * class, then links the two sets in the attribute data. OnClick gathers the aggregation rules that
 * match layers holding a selection and lets the user confirm them. For each confirmed rule, the
 * selected shapes are unioned, and buffered when lines feed a polygon class. The result is stored
 * as a new feature inside one editor operation. CreaRelazione then rewrites the 1-to-N foreign
 * keys and the N-to-N link-table rows from the Relazioni list held by the shared extension.
 * Failures are logged through UiUtils and never reach ArcMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System.Windows.Forms;
using System.Security.AccessControl;
using Ionic.Zip;
using ESRI.ArcGIS.Controls;
using Ionic.Zlib;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.ArcMapUI;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms.Integration;
using APPLICATION = System.Windows.Application;
using log4net;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.SystemUI;
using System.IO.Compression;
using System.Xml.XPath;
using IWorkspace = ESRI.ArcGIS.Geodatabase.IWorkspace;
using IWorkspaceFactory = ESRI.ArcGIS.Geodatabase.IWorkspaceFactory;
using ESRI.ArcGIS.DataSourcesFile;
using XmlValidationError = ESRI.ArcGIS.GISClient.XmlValidationError;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Record of one changed element: its identifier, class name and operation, each kept as a
    /// plain string.
    /// </summary>
    class ElementoModificato
    {
        private string id_e;

        public string Id_E
        {
            // A null or empty identifier reads as an empty string, and any other value is trimmed,
            // so a stored " A1 " compares equal to "A1".
            get { return string.IsNullOrEmpty(id_e) ? string.Empty : id_e.Trim(); }
            set { id_e = value; }
        }

        public string Classe { get; set; }

        public string Operazione { get; set; }
    }

    /// <summary>
    /// Record of one aggregated element, with the rule it belongs to and the modified aggregating
    /// elements attached to it.
    /// </summary>
    class ElementoAggregato
    {
        private string id_e;

        public string Id_E
        {
            get { return string.IsNullOrEmpty(id_e) ? string.Empty : id_e.Trim(); }
            set { id_e = value; }
        }

        public string Classe { get; set; }

        public string NomeCampoIdentificativo { get; set; }

        public Aggregate Aggregazione { get; set; }

        public List<ElementoModificato> ElementiAggregantiModificati { get; set; }

        /// <summary>
        /// Writes the backing field directly, so the identifier is trimmed only when read. The list
        /// starts empty, so callers can add to it without a null check.
        /// </summary>
        public ElementoAggregato(string identificativo, string classe, string nomeCampoIdentificativo, Aggregate aggregazione)
        {
            id_e = identificativo;
            Classe = classe;
            NomeCampoIdentificativo = nomeCampoIdentificativo;
            Aggregazione = aggregazione;
            ElementiAggregantiModificati = new List<ElementoModificato>();
        }
    }

    /// <summary>
    /// Bottone per la creazione di una feature data da un insieme di features in relazione:
    /// - geometria = union di tutte le geometrie selezionate dell'origine
    /// - relazione = tutti gli elementi selezionati dell'origine
    ///</summary>
    public class AddInButton_AggregaGeometriaNuova : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        #region declaration
        /// <summary>
        /// Both references are filled once in the constructor and read by every click and update.
        /// If lookup fails they stay null.
        /// </summary>
        AddInExtension_EditorDBTopo estensione = null;
        IEditor editor = null;
        #endregion
        /// <summary>
        /// Any exception while resolving the add-in extension or the ArcMap editor is logged rather
        /// than thrown, so the button is still created.
        /// </summary>
        public AddInButton_AggregaGeometriaNuova()
        {
            try
            {
                estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                editor = ArcMap.Application.FindExtensionByName("ESRI Object Editor") as IEditor;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di inizializzazione bottone", ex);
            }
        }

        /// <summary>
        /// Runs the full aggregation for every rule the user confirms, one rule at a time, behind a
        /// progress window.
        /// </summary>
        protected override void OnClick()
        {
            try
            {
                using (frmCaricamento loader = new frmCaricamento("Aggregazione in corso..."))
                {
                    UiUtils.SettaFinestra(loader, ArcMap.Application);
                    loader.Show();
                    // Lets the modeless loader paint before the blocking geometry and edit work
                    // begins.
                    Application.DoEvents();

                    // An empty sequence comes back when no rule matches or the dialog is
                    // cancelled, and then nothing is edited.
                    foreach (Aggregate r in ListaRelazioniConSelezionati())
                    {
                        IFeatureLayer layerOrigine = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, r.ClasseAggregante);
                        IFeatureLayer layerDestinazione = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, r.ClasseAggregata);
                        // A rule whose aggregating or aggregated class has no layer in the focus
                        // map is skipped without a message.
                        if (layerOrigine != null && layerDestinazione != null)
                        {
                            IFeatureSelection selezioneOrigine = layerOrigine as IFeatureSelection;
                            IFeatureSelection selezioneDestinazioni = layerDestinazione as IFeatureSelection;
                            // Only the aggregating layer's selection matters here. The destination
                            // always receives a newly created feature.
                            if (selezioneOrigine.SelectionSet.Count > 0)
                            {
                                CreaAggregazione(ref layerOrigine, ref layerDestinazione, ref selezioneOrigine, r);
                            }
                            else
                            {
                                MessageBox.Show("Non sono stati selezionati elementi da aggregare, selezionare due o più elementi.",
                                    "Attenzione",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            selezioneOrigine = null;
                        }

                        layerDestinazione = null;
                        layerOrigine = null;
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore inaspettato", ex);
            }

            // Runs after the try block, so the map is redrawn even when an unexpected error was
            // logged.
            UiUtils.refresh_view(ArcMap.Document);
        }

        /// <summary>
        /// Collects the aggregation rules whose aggregating class matches any layer with a
        /// selection, then returns only the rules the user keeps in the frmAggregazioni dialog.
        /// </summary>
        private IEnumerable<Aggregate> ListaRelazioniConSelezionati()
        {
            List<Aggregate> relazioniTrovate = new List<Aggregate>();

            try
            {
                // Every feature layer of the focus map is scanned. Two selected layers with the
                // same class name add the same rules twice.
                List<IFeatureLayer> all_feature_layer = UiUtils.get_all_feature_layer(ArcMap.Document.FocusMap, "");
                foreach (IFeatureLayer feature_layer in all_feature_layer)
                {
                    IFeatureSelection selezioneOrigine = feature_layer as IFeatureSelection;
                    if (selezioneOrigine.SelectionSet.Count > 0)
                    {
                        IFeatureClass fcOrigine = feature_layer.FeatureClass;
                        string nomeTabOrigine = UiUtils.GetNome(fcOrigine);
                        // A rule matches on its ClasseAggregante equal to the selected layer's
                        // table name from UiUtils.GetNome.
                        var elencoRelazioniOrigine = from r in estensione.Aggregazione where r.ClasseAggregante == nomeTabOrigine select r;
                        int iRelazioni = elencoRelazioniOrigine.Count();
                        relazioniTrovate.AddRange(elencoRelazioniOrigine);

                        fcOrigine = null;
                    }
                }

                // With no matching rule no dialog is shown and the empty list is returned.
                if (relazioniTrovate.Count >= 1)
                {
                    using (frmAggregazioni f = new frmAggregazioni(relazioniTrovate, true))
                    {
                        UiUtils.SettaFinestra(f, ArcMap.Application);
                        // The list is reused for the answer: it is emptied and refilled only with
                        // the dialog's chosen items, so Cancel yields an empty result.
                        relazioniTrovate.Clear();
                        if (f.ShowDialog() == DialogResult.OK)
                        {
                            foreach (var item in f.ElencoRelazioni)
                            {
                                relazioniTrovate.Add(item as Aggregate);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore verificando le relazioni effettive", ex);
            }

            return relazioniTrovate;
        }

        /// <summary>
        /// Counterpart of CreaAggregazione that reshapes an existing destination feature instead of
        /// creating one, then rebuilds its relations with the same CreaRelazione call.
        /// </summary>
        private void AggiornaAggregazione(ref IFeatureLayer layerOrigine, ref IFeatureLayer layerDestinazione, ref IFeatureSelection selezioneOrigine, ref IFeatureSelection selezioneDestinazine, Aggregate relazione)
        {
            try
            {
                IFeatureClass fcOrigine = layerOrigine.FeatureClass;
                IFeatureClass fcDestinazione = layerDestinazione.FeatureClass;
                // A null union, for example from an empty selection, leaves geometriaAggregata
                // null, and the edit block below is skipped.
                IGeometry geometriaAggregata = UnionGeometrie(ref fcOrigine, ref selezioneOrigine);
                // Lines cannot become a polygon by union alone, so they are buffered first.
                // CaricaBuffer returns null when the user cancels, which also skips the edit.
                if (fcOrigine.ShapeType == esriGeometryType.esriGeometryPolyline &&
                    fcDestinazione.ShapeType == esriGeometryType.esriGeometryPolygon)
                {
                    geometriaAggregata = CaricaBuffer(geometriaAggregata);
                }

                if (geometriaAggregata != null)
                {
                    // Only the first selected destination feature is updated. With no destination
                    // selection, GetFeature fails and the outer catch logs it before any edit
                    // operation starts.
                    int iIdDest = selezioneDestinazine.SelectionSet.IDs.Next();

                    IFeature featureTrovata = fcDestinazione.GetFeature(iIdDest);
                    // The shape change and the relation rewrite share one operation, so they form
                    // a single undo step.
                    editor.StartOperation();

                    try
                    {
                        featureTrovata.Shape = geometriaAggregata;
                        featureTrovata.Store();

                        CreaRelazione(ref fcOrigine, ref fcDestinazione, ref featureTrovata, ref selezioneOrigine);
                    } catch (Exception ex)
                    {
                        UiUtils.log_error("Errore aggiornando la geometria aggregata", ex);
                    }

                    // StopOperation also runs after a logged failure, so any edits stored before
                    // the error remain in the operation.
                    editor.StopOperation("Creazione feature aggregata");

                    featureTrovata = null;
                }

                fcDestinazione = null;
                fcOrigine = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore elaborando al selezione", ex);
            }
        }

        /// <summary>
        /// Creates the aggregated feature: union of the selected aggregating shapes, optional
        /// buffer, new destination feature, destination selection update, then relation rewrite,
        /// all inside one editor operation.
        /// </summary>
        private void CreaAggregazione(ref IFeatureLayer layerOrigine, ref IFeatureLayer layerDestinazione, ref IFeatureSelection selezione, Aggregate relazione)
        {
            try
            {
                IFeatureClass fcOrigine = layerOrigine.FeatureClass;
                IFeatureClass fcDestinazione = layerDestinazione.FeatureClass;
                // For example, three selected parcels A, B and C give (A ∪ B) ∪ C. This geometry
                // becomes the shape of the new feature.
                IGeometry geometriaAggregata = UnionGeometrie(ref fcOrigine, ref selezione);
                if (fcOrigine.ShapeType == esriGeometryType.esriGeometryPolyline &&
                    fcDestinazione.ShapeType == esriGeometryType.esriGeometryPolygon)
                {
                    geometriaAggregata = CaricaBuffer(geometriaAggregata);
                }

                // A null here, from a failed union or a cancelled buffer prompt, means no
                // operation is started and nothing is created.
                if (geometriaAggregata != null)
                {
                    editor.StartOperation();

                    try
                    {
                        // Dependent-feature creation for the aggregating class alias is suppressed
                        // only around CreateFeature and Store.
                        AddInEditorExtension.EscludiCreazioneDipendenti(fcOrigine.AliasName);
                        IFeature featureNuova = fcDestinazione.CreateFeature();
                        featureNuova.Shape = geometriaAggregata;
                        featureNuova.Store();
                        // If CreateFeature or Store throws, this reset is skipped and the
                        // suppression is lifted in the catch block instead.
                        AddInEditorExtension.EscludiCreazioneDipendenti(null);

                        // Adding the new feature to the destination selection leaves it selected
                        // on the map after the operation.
                        IFeatureSelection feature_selection = layerDestinazione as IFeatureSelection;
                        feature_selection.Add(featureNuova);
                        feature_selection = null;
                        CreaRelazione(ref fcOrigine, ref fcDestinazione, ref featureNuova, ref selezione);
                    }
                    catch (Exception ex)
                    {
                        AddInEditorExtension.EscludiCreazioneDipendenti(null);
                        UiUtils.log_error("Errore creando la geometria aggregata", ex);
                    }

                    // The operation is stopped, not aborted, even after a logged error, so
                    // whatever was already stored stays in it.
                    editor.StopOperation("Creazione feature aggregata");
                }

                fcDestinazione = null;
                fcOrigine = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore elaborando al selezione", ex);
            }
        }

        /// <summary>
        /// Asks the user for a buffer distance and returns the buffered geometry. It returns null
        /// on cancel or on a buffer error, and callers treat null as "do not edit".
        /// </summary>
        private IGeometry CaricaBuffer(IGeometry geometria)
        {
            IGeometry nuovaGeometria = null;

            try
            {
                double bufferValue = 0;
                // The prompt repeats until a positive number parses; cancelling returns no
                // geometry, so nothing is ever buffered by zero or a negative distance.
                while (bufferValue <= 0)
                {
                    // The prompt is pre-filled with 2 on every attempt. Text that fails to parse,
                    // such as "abc", becomes 0 and the dialog is shown again.
                    string sBufferValue = "2";
                    if (UiUtils.InputDialog(ArcMap.Application, "Buffer di unione", "Inserisci il valore del buffer in metri", ref sBufferValue) == DialogResult.OK)
                    {
                        if (!double.TryParse(sBufferValue, out bufferValue))
                            bufferValue = 0;
                    }
                    else
                        return null;
                }
                Application.DoEvents();

                ITopologicalOperator topo = geometria as ITopologicalOperator;
                // The distance is passed unchanged to ITopologicalOperator.Buffer, in the units of
                // the geometry's spatial reference.
                nuovaGeometria = topo.Buffer(bufferValue);
                topo = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazioen buffer", ex);
            }

            return nuovaGeometria;
        }

        /// <summary>
        /// Unions the shapes of all features selected in fcOrigine into one geometry. It returns
        /// null for an empty selection or when the first read fails.
        /// </summary>
        private IGeometry UnionGeometrie(ref IFeatureClass fcOrigine, ref IFeatureSelection selezione)
        {
            IGeometry geometriaIniziale = null;

            try
            {
                IEnumIDs enumIds = selezione.SelectionSet.IDs;
                int iIDTrovato = enumIds.Next();
                // Stops at the first non-positive ID, which is how the enumerator signals its end.
                while (iIDTrovato > 0)
                {
                    IFeature featureTrovata = fcOrigine.GetFeature(iIDTrovato);
                    // The first shape is a copy, so later unions never change a stored feature's
                    // geometry.
                    if (geometriaIniziale == null)
                    {
                        geometriaIniziale = featureTrovata.ShapeCopy;
                    }
                    else
                    {
                        ITopologicalOperator topo = geometriaIniziale as ITopologicalOperator;
                        // Each union returns a new geometry, which replaces the running result, so
                        // the cost grows with the size of the accumulated shape.
                        IGeometry geomTemp = topo.Union(featureTrovata.ShapeCopy);

                        topo = null;
                        geometriaIniziale = geomTemp;
                        geomTemp = null;
                    }

                    featureTrovata = null;
                    iIDTrovato = enumIds.Next();
                }

                // The COM enumerator is released explicitly. An exception in the loop skips this
                // release and leaves the partial union as the result.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumIds);
                enumIds = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di union tra geometrie", ex);
            }

            return geometriaIniziale;
        }

        /// <summary>
        /// Rewrites the links between the aggregated feature and the selected aggregating features.
        /// It uses the class names from UiUtils.GetNome to find rules in the extension's Relazioni
        /// list.
        /// </summary>
        private void CreaRelazione(ref IFeatureClass fcOrigine, ref IFeatureClass fcDestinazione, ref IFeature featAggregata, ref IFeatureSelection selezione)
        {
            try
            {
                string aggreganti = UiUtils.GetNome(fcOrigine);
                string aggregata = UiUtils.GetNome(fcDestinazione);

                // Each kind is cleared before it is created, so the aggregated feature ends up
                // linked only to the current selection and not to earlier members.
                PulisciRelazioni1N(aggregata, aggreganti, ref featAggregata, ref fcOrigine);
                CreaRelazioni1N(aggregata, aggreganti, ref featAggregata, ref fcOrigine, ref selezione);

                // The N-to-N pass runs after the 1-to-N pass and is independent of it. A class
                // pair may use either kind, both, or neither.
                PulisciRelazioniNN(aggregata, aggreganti, ref featAggregata, ref fcOrigine);
                CreaRelazioniNN(aggregata, aggreganti, ref featAggregata, ref fcOrigine, ref selezione);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creando la relazione", ex);
            }
        }

        /// <summary>
        /// Deletes every link-table row that points at the aggregated feature's key, for the single
        /// rule whose Cardinalita is "3".
        /// </summary>
        private void PulisciRelazioniNN(string aggregata, string aggreganti, ref IFeature featAggregata, ref IFeatureClass fcOrigine)
        {
            try
            {
                var elencoRelazioni = from r in estensione.Relazioni
                                      where r.Origine == aggregata
                                      && r.Destinazione == aggreganti
                                      && r.Cardinalita == "3"
                                      select r;
                int iRelazioniTrovate = elencoRelazioni.Count();
                // No matching rule does nothing. More than one is only logged, because the method
                // cannot tell which link table to clean.
                if (iRelazioniTrovate == 1)
                {
                    Relazione relazioneTrovata = elencoRelazioni.First();

                    // The link table is looked up in the aggregating class's workspace by the
                    // rule's Tabella name. A missing table skips the cleanup.
                    ITable tabellaRelazione = UiUtils.get_standalone_table(((IDataset)fcOrigine).Workspace, relazioneTrovata.Tabella);
                    if (tabellaRelazione != null)
                    {
                        int iFKOrigine = tabellaRelazione.FindField(relazioneTrovata.FKOrigine);
                        int iFKDestinazione = tabellaRelazione.FindField(relazioneTrovata.FKDestinazione);
                        // The rule's Origine is the aggregated class, so its PKOrigine field is
                        // read on the aggregated feature and PKDestinazione on the aggregating
                        // class.
                        int iPKDestinazione = featAggregata.Fields.FindField(relazioneTrovata.PKOrigine);
                        int iPKOrigine = fcOrigine.FindField(relazioneTrovata.PKDestinazione);
                        if (iPKDestinazione >= 0 && iPKOrigine >= 0 && iFKOrigine >= 0 && iFKDestinazione >= 0)
                        {
                            string valoreChiaveDestinazione = string.Format("{0}", featAggregata.get_Value(iPKDestinazione));
                            IQueryFilter filtro = new QueryFilterClass();
                            // The key is always compared as a quoted string with single quotes
                            // doubled, so a key AB'1 becomes 'AB''1' in the where clause.
                            filtro.WhereClause = string.Format("{0} = '{1}'", relazioneTrovata.FKOrigine, valoreChiaveDestinazione.Replace("'", "''"));
                            // All rows of the aggregated key go, whatever aggregating feature they
                            // name. CreaRelazioniNN then adds back only the current selection.
                            tabellaRelazione.DeleteSearchedRows(filtro);
                        }
                    }

                    tabellaRelazione = null;
                }
                else if (iRelazioniTrovate > 1)
                {
                    UiUtils.log_error(String.Format("Più di una relazione NN tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore pulendo le relazioni NN", ex);
            }
        }

        /// <summary>
        /// Detaches every aggregating feature whose foreign key holds the aggregated feature's key,
        /// for the single rule whose Cardinalita is not "3".
        /// </summary>
        private void PulisciRelazioni1N(string aggregata, string aggreganti, ref IFeature featAggregata, ref IFeatureClass fcOrigine)
        {
            try
            {
                var elencoRelazioni = from r in estensione.Relazioni
                                      where r.Origine == aggregata
                                      && r.Destinazione == aggreganti
                                      && r.Cardinalita != "3"
                                      select r;
                int iRelazioniTrovate = elencoRelazioni.Count();
                if (iRelazioniTrovate == 1)
                {
                    Relazione relazioneTrovata = elencoRelazioni.First();
                    int iPKDestinazione = featAggregata.Fields.FindField(relazioneTrovata.PKOrigine);
                    // The foreign key sits on the aggregating class itself, because no link table
                    // is used in this kind of relation.
                    int iFKOrigine = fcOrigine.Fields.FindField(relazioneTrovata.FKOrigine);
                    if (iPKDestinazione >= 0 && iFKOrigine >= 0)
                    {
                        string valoreChiaveDestinazione = string.Format("{0}", featAggregata.get_Value(iPKDestinazione));
                        IQueryFilter filtro = new QueryFilterClass();
                        filtro.WhereClause = string.Format("{0} = '{1}'", relazioneTrovata.FKOrigine, valoreChiaveDestinazione.Replace("'", "''"));
                        // Each match gets an empty-string foreign key and is stored one by one, so
                        // Store runs for every former member.
                        foreach (IFeature featurePrec in fcOrigine.SearchIter(filtro, false))
                        {
                            featurePrec.set_Value(iFKOrigine, string.Empty);
                            featurePrec.Store();
                        }
                    }
                }
                else if (iRelazioniTrovate > 1)
                {
                    UiUtils.log_error(String.Format("Più di una relazione 1N tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore pulendo le relazioni 1N", ex);
            }
        }

        /// <summary>
        /// Adds one link-table row for each selected aggregating feature that is not yet linked to
        /// the aggregated feature.
        /// </summary>
        private void CreaRelazioniNN(string aggregata, string aggreganti, ref IFeature featAggregata, ref IFeatureClass fcOrigine,ref IFeatureSelection selezione)
        {
            try
            {
                var elencoRelazioni = from r in estensione.Relazioni
                                      where r.Origine == aggregata
                                      && r.Destinazione == aggreganti
                                      && r.Cardinalita == "3"
                                      select r;
                int iRelazioniTrovate = elencoRelazioni.Count();
                if (iRelazioniTrovate == 1)
                {
                    Relazione relazioneTrovata = elencoRelazioni.First();

                    // Unlike the cleanup, this lookup uses the workspace of the aggregated
                    // feature's class.
                    ITable tabellaRelazione = UiUtils.get_standalone_table(((IDataset)((IObject)featAggregata).Class).Workspace, relazioneTrovata.Tabella);
                    if (tabellaRelazione != null)
                    {
                        int iFKOrigine = tabellaRelazione.FindField(relazioneTrovata.FKOrigine);
                        int iFKDestinazione = tabellaRelazione.FindField(relazioneTrovata.FKDestinazione);
                        int iPKDestinazione = featAggregata.Fields.FindField(relazioneTrovata.PKOrigine);
                        int iPKOrigine = fcOrigine.FindField(relazioneTrovata.PKDestinazione);
                        if (iPKDestinazione >= 0 && iPKOrigine >= 0 && iFKOrigine >= 0 && iFKDestinazione >= 0)
                        {
                            string valoreChiaveDestinazione = string.Format("{0}", featAggregata.get_Value(iPKDestinazione));
                            // Selected features come through UiUtils.list_selected_features rather
                            // than the raw ID enumerator used in the 1-to-N pass.
                            List<IFeature> selected_features = UiUtils.list_selected_features(fcOrigine, selezione);
                            foreach (IFeature featureTrovata in selected_features)
                            {
                                string valoreChiaveOrigine = string.Format("{0}", featureTrovata.get_Value(iPKOrigine));
                                // string.Format turns a null or DBNull key into an empty string,
                                // and such pairs are skipped, so no row is written with a blank
                                // key.
                                if (valoreChiaveDestinazione != string.Empty && valoreChiaveOrigine != string.Empty)
                                {
                                    IQueryFilter filtro = new QueryFilterClass();
                                    filtro.WhereClause = string.Format("{0} = '{1}' AND {2} = '{3}'", relazioneTrovata.FKOrigine, valoreChiaveDestinazione.Replace("'", "''"), relazioneTrovata.FKDestinazione, valoreChiaveOrigine.Replace("'", "''"));
                                    // The existence check keeps the pair unique when the same
                                    // aggregating feature is listed twice or a row survived the
                                    // cleanup.
                                    if (tabellaRelazione.RowCount(filtro) <= 0)
                                    {
                                        // The aggregated key goes into the FKOrigine column and
                                        // the aggregating key into FKDestinazione, matching the
                                        // filter above even though the parameter names read the
                                        // other way round.
                                        CreaRigaRelazioneNN(ref tabellaRelazione, iFKOrigine, valoreChiaveDestinazione, iFKDestinazione, valoreChiaveOrigine);
                                    }
                                }
                            }
                        }
                    }

                    tabellaRelazione = null;
                }
                else if (iRelazioniTrovate > 1)
                {
                    UiUtils.log_error(String.Format("Più di una relazione NN tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creando le relazioni NN", ex);
            }
        }

        /// <summary>
        /// Writes one link row with the two keys already formatted as strings. A failure is logged
        /// and only that row is lost.
        /// </summary>
        private void CreaRigaRelazioneNN(ref ITable tabella, int iFKOrigine, string chiaveOrigine, int iFKDestinazione, string chiaveDestinazione)
        {
            try
            {
                IRow riga_da_creare = tabella.CreateRow();
                riga_da_creare.set_Value(iFKOrigine, chiaveOrigine);
                riga_da_creare.set_Value(iFKDestinazione, chiaveDestinazione);
                riga_da_creare.Store();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creando la relazione", ex);
            }
        }

        /// <summary>
        /// Writes the aggregated feature's key into the foreign-key field of each selected
        /// aggregating feature, for the single rule whose Cardinalita is not "3".
        /// </summary>
        private void CreaRelazioni1N(string aggregata, string aggreganti, ref IFeature featAggregata, ref IFeatureClass fcOrigine, ref IFeatureSelection selezione)
        {
            try
            {
                var elencoRelazioni = from r in estensione.Relazioni
                                      where r.Origine == aggregata
                                      && r.Destinazione == aggreganti
                                      && r.Cardinalita != "3"
                                      select r;
                int iRelazioniTrovate = elencoRelazioni.Count();
                if (iRelazioniTrovate == 1)
                {
                    Relazione relazioneTrovata = elencoRelazioni.First();
                    int iPKDestinazione = featAggregata.Fields.FindField(relazioneTrovata.PKOrigine);
                    // Unlike the N-to-N pass, an empty key is still written, because no
                    // empty-value check is made here.
                    if (iPKDestinazione >= 0)
                    {
                        string valoreChiaveDestinazione = string.Format("{0}", featAggregata.get_Value(iPKDestinazione));
                        int iFKOrigine = fcOrigine.Fields.FindField(relazioneTrovata.FKOrigine);
                        if (iFKOrigine >= 0)
                        {
                            IEnumIDs enumIds = selezione.SelectionSet.IDs;
                            int iIDTrovato = enumIds.Next();
                            // Walks the selection IDs directly and fetches each feature by
                            // ObjectID, ending at the first non-positive ID.
                            while (iIDTrovato > 0)
                            {
                                IFeature featureTrovata = fcOrigine.GetFeature(iIDTrovato);
                                // Overwrites any earlier foreign key, so a feature taken from
                                // another aggregate moves to this one.
                                featureTrovata.set_Value(iFKOrigine, valoreChiaveDestinazione);
                                featureTrovata.Store();

                                featureTrovata = null;
                                iIDTrovato = enumIds.Next();
                            }

                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumIds);
                            enumIds = null;
                        }
                    }
                }
                else if (iRelazioniTrovate > 1)
                {
                    UiUtils.log_error(String.Format("Più di una relazione 1N tra le classi {0} e {1}", aggregata, aggreganti));
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creando le relazioni 1N", ex);
            }
        }

        /// <summary>
        /// Enables the button only while the extension is enabled, an edit session is running, and
        /// a current proposal exists that is not closed.
        /// </summary>
        protected override void OnUpdate()
        {
            // The checks run in sequence and each later one runs only if the earlier ones passed,
            // so the proposal is read only during editing.
            bool abilita = estensione.State == ExtensionState.Enabled;
            if (abilita)
                abilita = editor.EditState == esriEditState.esriStateEditing;
            if (abilita)
                abilita =
                    estensione.PropostaCorrente != null
                    && estensione.PropostaCorrente.Stato != StatoProposta.Chiusa;

            Enabled = abilita;
        }
    }
}
