/*
 * Provides a map tool that copies the rendering values ID_SY and SCALA, plus ANGLE when present,
 * from the feature clicked on the map to the selected features of one layer, writing them to the
 * layer's related rendering table. Activation accepts only exactly one layer with a selection. The
 * click finds that layer, its relation to a table whose name contains "_RG", and the single
 * feature under the cursor, then reads that feature's rendering row and updates or creates rows
 * for the selection. The tool deactivates itself after each click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInTool_CopiaResaGrafica : SnappedTool
    {
        #region campi

        /// <summary>
        /// Field names looked up in both the feature class and the rendering table. ID_F links a
        /// feature to its rendering rows, ID_CV is copied into new rows, and TIPO_SY and ANGLE are
        /// written only when the table has them.
        /// </summary>
        private const string IDFNomeCampo = "ID_F";
        private const string IDCVNomeCampo = "ID_CV";
        private const string ResaGraficaNomeCampo = "ID_SY";
        private const string ScalaNomeCampo = "SCALA";
        private const string NomeCampoAngle = "ANGLE";
        private const string TipoSYNomeCampo = "TIPO_SY";
      
        private AddInExtension_EditorDBTopo estensione = null;
        private IEditor editor = null;
        #endregion

        #region costruttori
        public AddInTool_CopiaResaGrafica()
        {
            try
            {
                estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                // The editor is found by its extension name and is used only to read the edit
                // state in OnUpdate.
                editor = ((IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor"));
            }
            catch (System.Exception ex)
            {
                UiUtils.log_error("AddInTool_CopiaResaGrafica.AddInTool_CopiaResaGrafica:Errore di inizializzazione", ex);
            }
        }
        #endregion

        #region eventi sovrascritti
        protected override void OnActivate()
        {
            base.OnActivate();
            try
            {
                // Zero layers or several layers with a selection both reset CurrentTool to null,
                // which deactivates the tool right after the warning. For example, selections in
                // two layers give a count of 2.
                int layerSelezionati = VerificaLayerFeatureSelezionate();
                if (layerSelezionati > 1)
                {
                    MessageBox.Show("Le feature selezionate appartengono a layer diversi, selezionare elementi appartenti allo stesso layer.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ArcMap.Application.CurrentTool = null;
                }
                else if (layerSelezionati == 0)
                {
                    MessageBox.Show("Nessuna feature selezionata, selezionare uno o più elementi appartenti allo stesso layer.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ArcMap.Application.CurrentTool = null;
                }
            }
            catch (System.Exception ex)
            {
                UiUtils.log_error("AddInTool_CopiaResaGrafica.OnActivate: Errore nella verifica delle features selezionate", ex);
                // An error during the check also deactivates the tool, after it is logged.
                ArcMap.Application.CurrentTool = null;
            }
        }

        protected override void OnMouseDown(MouseEventArgs arg)
        {
            try
            {
                // If the selection changed after activation, the first layer in list order that
                // has a selection is the one used.
                ILayer layerFeatureSelezionate = GetLayerFeatureSelezionate();
                if (layerFeatureSelezionate == null)
                {
                    System.Windows.Forms.MessageBox.Show("Non è stato possibile rilevare i layer di appartenenza delle feature selezionate, impossibile continuare.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // Each lookup below returns null when it cannot continue, and each null stops the
                // click with its own warning. The finally block still deactivates the tool.
                InfoRelazioneResaGrafica infoRelazioneResaGrafica = GetRelazioneTabellaResaGrafica(layerFeatureSelezionate);
                if (infoRelazioneResaGrafica == null)
                {
                    System.Windows.Forms.MessageBox.Show("Non è stato possibile rilevare la tabella di resa grafica delle feature selezionate, impossibile continuare.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // The source values come from the feature under the click in the selected layer,
                // which need not be one of the selected features.
                ResaGrafica resaGraficaDaCopiare = GetResaGraficaDaCopiare(infoRelazioneResaGrafica, layerFeatureSelezionate);
                if (resaGraficaDaCopiare == null)
                {
                    System.Windows.Forms.MessageBox.Show("Non è stato possibile rilevare le informazioni di resa grafica da copiare per le feature selezionate, impossibile continuare.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // A count of 0 is shown both when nothing qualified and when ImpostaSimbologia
                // caught and logged an error.
                int elementiAggiornati = ImpostaSimbologia(infoRelazioneResaGrafica, resaGraficaDaCopiare);
                UiUtils.refresh_view(ArcMap.Document);
                System.Windows.Forms.MessageBox.Show($"La resa grafica per le feature selezionate è stata impostata correttamente.\nNumero di feature aggiornate: {elementiAggiornati}", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                
            }
            catch (System.Exception ex)
            {
                UiUtils.log_error("AddInTool_CopiaResaGrafica.OnMouseDown: Errore durante la procedura di impostazione della resa grafica per le feature selezionate", ex);
                System.Windows.Forms.MessageBox.Show("Errore durante la procedura di impostazione della resa grafica per le feature selezionate, la simbologia non è stata applicata", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every outcome, including the early returns above, so each copy needs the
                // tool to be activated again.
                ArcMap.Application.CurrentTool = null;
            }
            return;
        }

        protected override void OnUpdate()
        {
            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            // Each gate runs only if the previous one passed, so the edit state and the proposal
            // are read only when the extension is enabled.
            if(enabled)
                enabled = editor.EditState == esriEditState.esriStateEditing;

            if(enabled)
                enabled = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta 
                            && !(estensione.PropostaCorrente.Stato == StatoProposta.Chiusa);

            base.Enabled = enabled;

         }
        #endregion

        #region metodi
        /// <summary>
        /// Counts the layers returned for the focus map whose selection set is not empty.
        /// OnActivate accepts only a result of exactly 1.
        /// </summary>
        private int VerificaLayerFeatureSelezionate()
        {
            int layerSelezionati = 0;
            //verifica node featureclass selezionato
            List<IFeatureLayer> layers = UiUtils.get_all_visible_feature_layer(ArcMap.Document.FocusMap, "");
            foreach (ILayer layer in layers)
            {
                IFeatureLayer featureLayer = layer as IFeatureLayer;
                IFeatureSelection featureSelection = featureLayer as IFeatureSelection;
                if (featureSelection.SelectionSet.Count > 0)
                    layerSelezionati++;
            }
            return layerSelezionati;
        }

        /// <summary>
        /// Returns the first such layer, or null when no layer has a selection.
        /// </summary>
        private ILayer GetLayerFeatureSelezionate()
        {
            ILayer layerFeatureSelezionate = null;
            //verifica node featureclass selezionato
            List<IFeatureLayer> layers = UiUtils.get_all_visible_feature_layer(ArcMap.Document.FocusMap, "");
            foreach (ILayer layer in layers)
            {
                IFeatureLayer featureLayer = layer as IFeatureLayer;
                IFeatureSelection featureSelection = featureLayer as IFeatureSelection;
                if (featureSelection.SelectionSet.Count > 0)
                {
                    layerFeatureSelezionate = layer;
                    break;
                }
            }
            return layerFeatureSelezionate;
        }

        private ResaGrafica GetResaGraficaDaCopiare(InfoRelazioneResaGrafica infoRelazioneResaGrafica, ILayer layerFeatureSelezionate)
        {
            ResaGrafica resaGrafica = null;
            IFeatureLayer featureLayer = layerFeatureSelezionate as IFeatureLayer;
            IFeatureClass featureClass = featureLayer.FeatureClass;
            double searchTolerance = ArcMap.Document.SearchTolerance;
            // The click point is grown by the document search tolerance into a polygon, and the
            // features intersecting it are searched in the selected layer's class.
            IPolygon buffer = ((ITopologicalOperator)Position).Buffer(searchTolerance) as IPolygon;
            //querty filter
            ISpatialFilter spatialFilter = new SpatialFilter();
            spatialFilter.Geometry = buffer;
            spatialFilter.GeometryField = featureClass.ShapeFieldName;
            spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
            List<IFeature> features = featureClass.SearchIter(spatialFilter, false).ToList();
            // Exactly one hit is required. No feature, or several overlapping features within the
            // tolerance, leaves the result null.
            if (features.Count == 1)
            {
                IFeature feature = features.First();
                //definizione id feature
                string idf = feature.getValue<string>(IDFNomeCampo);
                
                //imposta il workspace della tabella di resa grafica sullo stesso workspace degli elementi selezionati
                ITable tabellaResaGrafica = UiUtils.get_standalone_table(((IDataset)featureClass).Workspace, infoRelazioneResaGrafica.RelazioneRG.Destinazione);
                if (tabellaResaGrafica != null)
                {
                    IQueryFilter queryFilter = new QueryFilter();
                    // Quotes in the ID are doubled, so o'b gives ID_F = 'o''b'. A null ID searches
                    // for the empty string.
                    queryFilter.WhereClause = $"{IDFNomeCampo} = '{(idf ?? string.Empty).Replace("'", "''")}'";
                    List<IRow> rows = tabellaResaGrafica.SearchIter(queryFilter, false).ToList();
                    // Only the first matching row is read. With no row the result stays null and
                    // the click is refused.
                    if (rows.Any())
                    {
                        IRow row = rows.First();
                        int resaGraficaCorrente = row.getValue<int>(ResaGraficaNomeCampo);
                        int scala = row.getValue<int>(ScalaNomeCampo);
                        int indexAngolo= row.Fields.FindField(NomeCampoAngle);
                        resaGrafica = new ResaGrafica() { SimboloResaGrafica = resaGraficaCorrente, Scala = scala };
                        // ANGLE is optional in the table, and when it is absent Angolo is not set
                        // here.
                        if (indexAngolo != -1)
                            resaGrafica.Angolo = row.getValue<double>(NomeCampoAngle);
                       
                    }
                }
            }
            return resaGrafica;
        }
       
        /// <summary>
        /// Writes the copied rendering to the rendering rows of the selected features that have a
        /// non-empty ID_F, and returns how many rows were updated or created. Existing rows are
        /// overwritten only if the user confirms, and are never duplicated. Features without a row
        /// get a new one. Nothing is written when ID_SY, ID_F, ID_CV or SCALA is missing from the
        /// table.
        /// </summary>
        private int ImpostaSimbologia(InfoRelazioneResaGrafica infoRelazioneResaGrafica, ResaGrafica resaGrafica)
        {
            int elementiAggiornati = 0;
            if (infoRelazioneResaGrafica != null)
            {
                try
                {
                    IFeatureLayer featureLayer = infoRelazioneResaGrafica.FeatureLayer as IFeatureLayer;
                    IFeatureSelection featureSelection = featureLayer as IFeatureSelection;
                    if (featureSelection.SelectionSet.Count > 0)
                    {
                        IFeatureClass featureClass = featureLayer.FeatureClass;
                        string featureClassName = featureClass.GetNome();
                        Relazione relazione = infoRelazioneResaGrafica.RelazioneRG;

                        if (relazione != null)
                        {
                            //imposta il workspace della tabella di resa grafica sullo stesso workspace degli elementi selezionati
                            ITable tabellaResaGrafica = UiUtils.get_standalone_table(((IDataset)featureClass).Workspace, relazione.Destinazione);
                            if (tabellaResaGrafica != null)
                            {
                                //recupero indici di campo dalla tabella di resaGraficaCorrente
                                int indexCampoRG = tabellaResaGrafica.FindField(ResaGraficaNomeCampo);
                                int indexCampoIDF = tabellaResaGrafica.FindField(IDFNomeCampo);
                                int indexCampoIDCV = tabellaResaGrafica.FindField(IDCVNomeCampo);
                                int indexCampoScala = tabellaResaGrafica.FindField(ScalaNomeCampo);
                                int indexAngolo = tabellaResaGrafica.FindField(NomeCampoAngle);
                                int indexTipoSY = tabellaResaGrafica.FindField(TipoSYNomeCampo);
                                string idcv = string.Empty;
                                List<string> idFeaturesSelezionate = new List<string>();
                                IEnumIDs enumIDs = featureSelection.SelectionSet.IDs;
                                // Walks the selection by object ID until the enumeration ends (-1).
                                int FeatId = enumIDs.Next();
                                while (FeatId != -1)
                                {
                                    // Each ID is read from a freshly fetched feature. Null or
                                    // empty IDs are skipped and get no row.
                                    IFeature feature = featureClass.GetFeature(FeatId);
                                    string idf = feature.getValue<string>(IDFNomeCampo);
                                    if (!string.IsNullOrEmpty(idf))
                                        idFeaturesSelezionate.Add(idf);
                                    // ID_CV is taken from the first selected feature that has one,
                                    // and that single value goes into every new row.
                                    if(string.IsNullOrEmpty(idcv))
                                        idcv = feature.getValue<string>(IDCVNomeCampo);
                                    FeatId = enumIDs.Next();
                                }
                                // Nothing is written unless some ID was collected and all four
                                // required fields exist. In that case the result stays 0.
                                if (idFeaturesSelezionate.Any() && indexCampoRG != -1 && indexCampoIDF != -1 && indexCampoIDCV!= -1 && indexCampoScala != -1)
                                {
                                    //nel caso in cui su logo di feature è gia impostato qualcosa mostra conferma che dice se sovrascrivere o meno la resa grafica 
                                    //per le rimanenti
                                    List<string> featuresRGAggiornata = new List<string>();
                                    IQueryFilter queryFilter = new QueryFilter();
                                    // Builds one IN list with doubled quotes. For example, IDs a
                                    // and o'b give ID_F IN ('a','o''b').
                                    queryFilter.WhereClause = $"{IDFNomeCampo} IN ({string.Join(",", idFeaturesSelezionate.Select(idf => $"'{idf.Replace("'", "''")}'").ToArray())})";
                                    List<IRow> featureSYSelect = tabellaResaGrafica.SearchIter(queryFilter, false).ToList();
                                    // The question is asked once for the whole selection, and only
                                    // when at least one selected feature already has a row.
                                    if (featureSYSelect.Any())
                                    {
                                        DialogResult dr = System.Windows.Forms.MessageBox.Show("Sovrascrivere la simbologia di resa grafica per le features dove è già impostata ?", "Info", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                        // The answer is stored on the ResaGrafica object passed in
                                        // by the caller.
                                        resaGrafica.Sovrascrivi = dr == DialogResult.Yes;
                                        // When overwriting, every matched row is updated and
                                        // counted, so a feature with two rows adds 2. Its ID is
                                        // recorded even when not overwritten, which keeps it out
                                        // of the creation step.
                                        featureSYSelect.ForEach(feature =>
                                        {
                                            string idfeature = feature.getValue<string>(IDFNomeCampo);
                                            if (resaGrafica.Sovrascrivi)
                                            {
                                                feature.set_Value(indexCampoRG, resaGrafica.SimboloResaGrafica);
                                                feature.set_Value(indexCampoScala, resaGrafica.Scala);
                                                if (indexTipoSY != -1)
                                                    feature.set_Value(indexTipoSY, 1);
                                                if (indexAngolo != -1)
                                                    feature.set_Value(indexAngolo, resaGrafica.Angolo);
                                                feature.Store();
                                                elementiAggiornati++;
                                            }
                                            featuresRGAggiornata.Add(idfeature);
                                        });
                                    }
                                    
                                    // Except also drops duplicates, so each remaining ID gets
                                    // exactly one new row. For example, a selection A, B, C with
                                    // an existing row for A gives 2 with No (B and C created) and
                                    // 3 with Yes.
                                    List<string> featuresSenzaRG = idFeaturesSelezionate.Except(featuresRGAggiornata).ToList();
                                    featuresSenzaRG.ForEach(idfeature =>
                                    {
                                        // New rows take the ID, the shared ID_CV and the copied
                                        // values. TIPO_SY is set to 1, as for updated rows.
                                        IRow row = tabellaResaGrafica.CreateRow();
                                        row.set_Value(indexCampoRG, resaGrafica.SimboloResaGrafica);
                                        row.set_Value(indexCampoIDF, idfeature);
                                        row.set_Value(indexCampoIDCV, idcv);
                                        row.set_Value(indexCampoScala, resaGrafica.Scala);
                                        if (indexTipoSY != -1)
                                            row.set_Value(indexTipoSY, 1);
                                        if (indexAngolo != -1)
                                            row.set_Value(indexAngolo, resaGrafica.Angolo);
                                        row.Store();
                                        elementiAggiornati++;
                                    });
                                }


                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    UiUtils.log_error("AddInTool_CopiaResaGrafica.ImpostaSimbologia: Errore nell'impostazione della simbologia per le features selezionate", ex);
                    // Rows stored before the exception stay written; only the returned count
                    // becomes 0.
                    return 0;
                }
            }
            return elementiAggiornati;
        }

        /// <summary>
        /// Finds the first relation in the extension's list whose Origine equals the class name
        /// from GetNome and whose Destinazione contains "_RG", compared case-sensitively. Returns
        /// null when none matches or on an error, which is logged.
        /// </summary>
        private InfoRelazioneResaGrafica GetRelazioneTabellaResaGrafica(ILayer layer)
        {
            InfoRelazioneResaGrafica infoRelazioneResaGrafica = null;
            try
            {
                IFeatureLayer featureLayer = layer as IFeatureLayer;
                IFeatureClass featureClass = featureLayer.FeatureClass;
                string featureClassName = featureClass.GetNome();
                Relazione relazione = estensione.Relazioni.FirstOrDefault(r => r.Origine == featureClassName && r.Destinazione.Contains("_RG"));
                if (relazione != null)
                {
                    infoRelazioneResaGrafica = new InfoRelazioneResaGrafica()
                    {
                        FeatureLayer = layer,
                        RelazioneRG = relazione
                    };
                }
            }
            catch (System.Exception ex)
            {
                UiUtils.log_error("AddInTool_CopiaResaGrafica.GetRelazioneTabellaResaGrafica: Errore nella ricerca della relazione con la tabella di resa grafica", ex);
            }
            return infoRelazioneResaGrafica;
        }
        #endregion
    }

}
