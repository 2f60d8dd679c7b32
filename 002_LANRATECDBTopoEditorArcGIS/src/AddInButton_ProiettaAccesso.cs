/*
 * Projects each selected access point onto one selected road element and stores the nearest point
 * on the road in a projection feature class keyed by the access's ID_E. OnClick finds the three
 * layers by name in the focus map, checks the selection counts, and calls Proietta once per
 * selected access. Proietta creates a projection feature, or moves the first existing one with the
 * same ID_E, inside its own editor operation, then adds that feature to the projection layer's
 * selection. OnUpdate requires an enabled extension, an active edit session and a current proposal
 * that is not closed.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using log4net;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_ProiettaAccesso : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        #region  Variabili private

        /// <summary>
        /// Stays null if the lookup in the constructor throws; that error is only logged.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione = null;

        #endregion

        #region Costruttore

        public AddInButton_ProiettaAccesso()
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
            try
            {
                IFeatureLayer flAccessi = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, "ACC_GPT");
                IFeatureLayer flEstGLI = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, "EST_GLI");
                IFeatureLayer flProiezioni = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, "ACC_PROIEZ_GPT");
                // All three layers must be in the focus map; otherwise the user is told and
                // nothing is projected.
                if (flAccessi == null || flEstGLI == null || flProiezioni == null)
                {
                    MessageBox.Show("Attenzione, non tutti gli elementi sono in mappa, impossibile proiettare", "Proietta Accesso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                IFeatureSelection fselAccessi = flAccessi as IFeatureSelection;
                IFeatureSelection fselEstGLI = flEstGLI as IFeatureSelection;
                IFeatureSelection fselProiezioni = flProiezioni as IFeatureSelection;
                // Exactly one road element is required because only the first ID of its selection
                // set is read below.
                if (fselAccessi.SelectionSet.Count < 1 || fselEstGLI.SelectionSet.Count != 1)
                {
                    MessageBox.Show("ATTENZIONE: devono essere selezionati uno o più Accessi e un solo Elemento Stradale;\nimpossibile effettuare la proiezione", "Proiezione Accessi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                IFeatureClass fcAccessi = flAccessi.FeatureClass;
                IFeatureClass fcEstGLI = flEstGLI.FeatureClass;
                IFeatureClass fcProiezioni = flProiezioni.FeatureClass;
                int oidEstGLI = fselEstGLI.SelectionSet.IDs.Next();
                IFeature featEstGLI = fcEstGLI.GetFeature(oidEstGLI);
                IEnumIDs enumIdsAccessi = fselAccessi.SelectionSet.IDs;
                int oidAccesso = enumIdsAccessi.Next();
                // The enumerator signals the end with a non-positive ID, so the loop runs once per
                // selected access.
                while (oidAccesso > 0)
                {
                    IFeature featAccesso = fcAccessi.GetFeature(oidAccesso);
                    Proietta(ref featAccesso, ref featEstGLI, ref fcAccessi, ref fcEstGLI, ref fcProiezioni, ref fselProiezioni);
                    featAccesso = null;
                    oidAccesso = enumIdsAccessi.Next();
                }
                // The enumerator is released explicitly so the COM object is freed at once rather
                // than at garbage collection.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumIdsAccessi);
                enumIdsAccessi = null;
                featEstGLI = null;
                fcProiezioni = null;
                fcEstGLI = null;
                fcAccessi = null;
                fselProiezioni = null;
                fselEstGLI = null;
                fselAccessi = null;
                flProiezioni = null;
                flEstGLI = null;
                flAccessi = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore inaspettato", ex);
            }

            // Outside the try block, so the view is refreshed even after an error has been logged.
            UiUtils.refresh_view(ArcMap.Document);
        }

        void Proietta(ref IFeature featAccesso, ref IFeature featElemento, ref IFeatureClass fcAccessi, ref IFeatureClass fcElementi, ref IFeatureClass fcProiezioni, ref IFeatureSelection selProiezioni)
        {
            // A loading form is opened and closed for each access, so five selected accesses flash
            // five forms.
            using (frmCaricamento caricamento = new frmCaricamento("Proiezione in corso..."))
            {
                UiUtils.SettaFinestra(caricamento, ArcMap.Application);
                caricamento.Show();
                Application.DoEvents();

                // Calcola il nodo più vicino tra la stradale e l'accesso
                try
                {
                    IPoint ptAccesso = featAccesso.Shape as IPoint;
                    IProximityOperator poFeat = featElemento.Shape as IProximityOperator;
                    IPoint ptPiu_Vicino = new PointClass();
                    // Without segment extension, the result is the closest point lying on the road
                    // itself. Example: a road from (0,0) to (20,0) and an access at (10,5) give
                    // (10,0); an access at (25,5) gives the endpoint (20,0).
                    poFeat.QueryNearestPoint(ptAccesso, esriSegmentExtension.esriNoExtension, ptPiu_Vicino);

                    // Calcola il buffer di 5 centimetri attorno al nodo più vicino
                    ITopologicalOperator topointPiu_Vicino = ptPiu_Vicino as ITopologicalOperator;
                    IGeometry buffer_point = topointPiu_Vicino.Buffer(0.05);

                    string idEAccesso = string.Format("{0}", featAccesso.get_Value(featAccesso.Fields.FindField("ID_E")));
                    IQueryFilter qf = new QueryFilterClass();
                    // Single quotes are doubled so the value stays one SQL literal: an ID of A'B
                    // becomes 'A''B'.
                    qf.WhereClause = string.Format("ID_E = '{0}'", idEAccesso.Replace("'", "''"));

                    // Se non trova proiezioni con lo stesso ID allora crea una nuova riga
                    if (fcProiezioni.FeatureCount(qf) <= 0)
                    {
                        // Each access is its own undoable operation. StopOperation still runs
                        // after a logged failure, because the catch does not rethrow.
                        ArcMap.Editor.StartOperation();
                        try
                        {
                            IFeature feat = fcProiezioni.CreateFeature();
                            feat.Shape = ptPiu_Vicino;
                            feat.set_Value(feat.Fields.FindField("ID_E"), idEAccesso);
                            feat.Store();
                            selProiezioni.Add(feat);
                        }
                        catch (Exception e)
                        {
                            UiUtils.log_error("Errore creando la proiezione", e);
                        }
                        ArcMap.Editor.StopOperation("Nuova proiezione");
                    }
                    else // modifica 
                    {
                        ArcMap.Editor.StartOperation();
                        try
                        {
                            // A non-recycling cursor is used, so the returned feature stays a
                            // distinct object that can be edited and stored.
                            IFeatureCursor cur = fcProiezioni.Search(qf, false);
                            IFeature feat = cur.NextFeature();
                            feat.Shape = ptPiu_Vicino;
                            feat.Store();
                            selProiezioni.Add(feat);

                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cur);
                            cur = null;
                        }
                        catch (Exception e)
                        {
                            UiUtils.log_error("Errore aggiornando la proiezione", e);
                        }
                        ArcMap.Editor.StopOperation("Aggiornamento proiezione");
                    }
                    qf = null;
                    buffer_point = null;
                    topointPiu_Vicino = null;
                    ptPiu_Vicino = null;
                    poFeat = null;
                    ptAccesso = null;
                }
                catch (Exception e)
                {
                    UiUtils.log_error("Errore di proiezione", e);
                }
            }
        }

        /// <summary>
        /// Each check runs only if the previous one passed, so the edit state and the proposal are
        /// not read while the extension is disabled.
        /// </summary>
        protected override void OnUpdate()
        {
            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
            if (enabled)
                enabled = ArcMap.Editor.EditState == esriEditState.esriStateEditing;
            if (enabled)
                enabled = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;

            Enabled = enabled;
        }

        #endregion
    }
}
