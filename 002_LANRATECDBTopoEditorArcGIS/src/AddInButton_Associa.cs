/*
 * Implements an ArcMap editing tool that writes relationship keys between the features or table
 * rows already selected and the feature under a mouse click. On mouse up, the click point is
 * buffered into a small polygon. Candidate relations are gathered from the extension's relation
 * list for every selected layer or table whose other class has a visible feature inside that
 * polygon, and the user picks which of them to apply. Layers are processed before tables:
 * relations of kind "3" insert a row into a relation table linking two key values, and every other
 * kind copies the origin key into a foreign-key field on the destination object, each relation
 * inside its own editor operation. Every batch that stores at least one link is recorded in a
 * shared list, which OnMouseUp resets before the work and reads afterwards to show a summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Strumento il cui comportamento è quello di andare ad associare più elementi in base alle loro cardinalità
    /// </summary>
    public class AddInButton_Associa : ESRI.ArcGIS.Desktop.AddIns.Tool
    {
        /// <summary>
        /// Obtained once in the constructor; it supplies the relation catalogue read by
        /// GetAssociazioni, and the enabled state and current proposal checked by OnUpdate.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione = null;      // L'estensione plugin
        /// <summary>
        /// Looked up by extension name in the constructor; its operations wrap each relation's
        /// batch of writes so they are stopped or aborted as a unit, and its selection count and
        /// edit state gate the tool.
        /// </summary>
        private IEditor editor = null;                              // L'editor di ArcGIS
        /// <summary>
        /// Null until the first mouse up, which replaces it with a new list; the three association
        /// routines append one entry per relation that stored at least one link, and OnMouseUp
        /// reads it for the closing message.
        /// </summary>
        private List<AssociazioneEseguita> elencoAssociazioni = null;   // L'elenco delle associazioni

        /// <summary>
        /// A failure in either lookup is only logged, so any field it did not reach keeps its null
        /// value.
        /// </summary>
        public AddInButton_Associa()
            : base()
        {
            try
            {
                this.estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                this.editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
                
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore di inizializzazione tool", e);
            }
        }

        /// <summary>
        /// Verifica se nell'elenco delle tabelle ci sono righe selezionate
        /// </summary>
        /// <returns>TRUE se ne trova una selezionata, FALSE altrimenti</returns>
        private bool haRigheInTabelleSelezionate()
        {
            // Returns true as soon as any standalone table of the focus map has at least one
            // selected row; an exception while scanning is logged and the value found so far,
            // false if nothing was found, is returned.
            bool ret = false;
            try
            {
                List<IStandaloneTable> lstTabelle = UiUtils.get_all_standalone_table(ArcMap.Document.FocusMap);
                foreach (IStandaloneTable tabella in lstTabelle)
                {
                    // Standalone tables in the map are cast to ITableSelection to read their
                    // current selection set.
                    ITableSelection sel = (ITableSelection)tabella;
                    if (sel.SelectionSet.Count > 0) 
                    {
                        ret = true;
                        break;
                    }

                    sel = null;
                }
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore controllando la selezione in tabelle", e);
            }

            return ret;
        }

        /// <summary>
        /// Effettua l'associazione tra feature in base alle cardinalità
        /// </summary>
        /// <param name="clickBuffer"></param>
        /// <param name="associazioniSelezionate"></param>
        private void ElaboraLayers(IPolygon clickBuffer, IEnumerable<Associazione> associazioniSelezionate)
        {
            // Every visible feature layer is scanned, and the progress bar gets one step per layer
            // whether or not that layer takes part in any association.
            List<IFeatureLayer> lstLayers = UiUtils.get_all_visible_feature_layer(ArcMap.Document.FocusMap, "");
            UiUtils.setProgress(ArcMap.Application, lstLayers.Count, "Elaborazione layers in corso...");
            using (frmCaricamento frmCarica = new frmCaricamento("Elaborazione layers in corso..."))
            {
                frmCarica.SettaFinestra(ArcMap.Application);
                frmCarica.Show();
                // Lets the loading form paint before the loop below keeps the UI thread busy.
                Application.DoEvents();

                foreach (ILayer layer in lstLayers)
                {
                    UiUtils.stepProgress(ArcMap.Application);
                    try
                    {
                        IFeatureLayer featLay = (IFeatureLayer)layer;
                        IFeatureSelection selection = (IFeatureSelection)featLay;
                        if (selection.SelectionSet.Count > 0)    //Le feature class su cui eseguire la selezione devono per forza avere elementi selezionati
                        {
                            IFeatureClass fc = featLay.FeatureClass;
                            string classe = UiUtils.GetNome(fc);

                            // The query is deferred, so it is re-evaluated each time it is
                            // enumerated below; besides matching the class name at either end, it
                            // keeps only associations of kind FeatureClass, leaving table
                            // associations to ElaboraTabelle.
                            IEnumerable<Relazione> relazioniPotenziali = associazioniSelezionate.Where(r => (r.Relazione.Origine == classe || r.Relazione.Destinazione == classe) && r.Tipo == TipoAssociazione.FeatureClass).Select(r => r.Relazione);  // Troviamo tutte le relazioni in cui è coinvolta la feature class corrente
                            if (relazioniPotenziali.Count() > 0)
                            {
                                #region "Associazione 1:N"
                                // Both routines receive the same candidate relations, but the
                                // first keeps only kinds other than "3" and the second only kind
                                // "3", so each relation is applied by exactly one of them.
                                AssociaSelezionatiConCliccato_Semplice(classe, fc, selection, relazioniPotenziali, clickBuffer);
                                #endregion

                                #region Associazione N:N
                                AssociaSelezionatiConCliccato_Complesso(classe, fc, selection, relazioniPotenziali, clickBuffer);
                                #endregion
                            }

                            fc = null;
                        }

                        selection = null; ;
                        featLay = null;
                    }
                    catch (Exception e)
                    {
                        UiUtils.log_error("Errore elaborazione layer", e);
                    }
                }
            }

            // Per-layer errors are logged inside the loop and do not stop the remaining layers
            // from being processed.
            UiUtils.hideProgress(ArcMap.Application);
        }

        /// <summary>
        /// Elabora le differenti tabelle
        /// </summary>
        /// <param name="clickBuffer"></param>
        /// <param name="associazioniSelezionate"></param>
        private void ElaboraTabelle(IPolygon clickBuffer, IEnumerable<Associazione> associazioniSelezionate)
        {
            // Mirrors ElaboraLayers for standalone tables, with one progress step per table.
            List<IStandaloneTable> lstTabelle = UiUtils.get_all_standalone_table(ArcMap.Document.FocusMap);
            UiUtils.setProgress(ArcMap.Application, lstTabelle.Count, "Elaborazione tabelle\nin corso...");
            using (frmCaricamento frmCarica = new frmCaricamento("Elaborazione tabelle\nin corso..."))
            {
                frmCarica.SettaFinestra(ArcMap.Application);
                frmCarica.Show();
                Application.DoEvents();

                foreach (IStandaloneTable tabella in lstTabelle)
                {
                    UiUtils.stepProgress(ArcMap.Application);

                    try
                    {
                        ITableSelection selection = (ITableSelection)tabella;
                        if (selection.SelectionSet.Count > 0)    // Le tabelle su cui eseguire la selezione devono avere elementi selezionati
                        {
                            string classe = UiUtils.GetNome(tabella.Table);
                            // Only associations of kind Tabella are matched here, by the table's
                            // name at either end of the relation.
                            IEnumerable<Relazione> relazioniPotenziali = associazioniSelezionate.Where(r => (r.Relazione.Origine == classe || r.Relazione.Destinazione == classe) && r.Tipo == TipoAssociazione.Tabella).Select(r => r.Relazione);  // Troviamo tutte le relazioni in cui è coinvolta la tabella corrente
                            if (relazioniPotenziali.Count() > 0)
                            {
                                // Tables go only through the 1:N routine, which keeps relations
                                // whose kind is not "3", so relations of kind "3" offered for a
                                // table are not written in this pass.
                                AssociaRigheSelezionateConCliccato_Semplice(classe, tabella.Table, selection, relazioniPotenziali, clickBuffer);
                            }
                        }
                        selection = null;
                    }
                    catch (Exception e)
                    {
                        UiUtils.log_error("Errore elaborazione layer", e);
                    }
                }
            }

            UiUtils.hideProgress(ArcMap.Application);

        }

        /// <summary>
        /// Effettua l'associazione delle righe selezionate di una tabella con la classe che è stata cliccata (solo associazioni 1:N)
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="tabella"></param>
        /// <param name="selection"></param>
        /// <param name="relazioni"></param>
        /// <param name="clickBuffer"></param>
        private void AssociaRigheSelezionateConCliccato_Semplice(string classe, ITable tabella, ITableSelection selection, IEnumerable<Relazione> relazioni, IPolygon clickBuffer)
        {
            try
            {
                // Keeps only relations whose class at the other end has a visible feature
                // intersecting the click buffer; passing "2" selects every kind except "3".
                List<Relazione> relazioniDaConsiderare = CercaRelazioniEffettive(classe, relazioni, clickBuffer, "2");

                if ( relazioniDaConsiderare.Count() > 1)    // In questo caso devo chiedere all'utente con quale dei layer che ho trovato devo associare
                {
                    using (frmRelazioni frmS = new frmRelazioni(relazioniDaConsiderare))
                    {
                        frmS.SettaFinestra(ArcMap.Application);
                        // Cancel leaves the method before any relation is processed, so nothing is
                        // written for this table.
                        if (frmS.ShowDialog() == DialogResult.Cancel) return;

                        relazioniDaConsiderare.Clear();
                        foreach (Relazione rel in frmS.ElencoRelazioni)
                        {
                            relazioniDaConsiderare.Add(rel);
                        }
                    }
                }

                // Only relations where this table is the origin are applied: its selected row
                // supplies the key value and the clicked feature of the destination class receives
                // it.
                foreach (Relazione rel in relazioniDaConsiderare.Where(r => r.Cardinalita != "3" && r.Origine == classe))
                {
                    // The destination class is looked up by name in the focus map; when it is not
                    // found the relation is skipped without any message.
                    IFeatureClass fc = UiUtils.get_feature_class(ArcMap.Document.FocusMap, rel.Destinazione);

                    if (fc != null) //Le feature class su cui eseguire la selezione devono per forza avere elementi selezionati
                    {
                        bool modificata = false;
                        int contaAssociazioni = 0;

                        int conta = selection.SelectionSet.Count;
                        // Only one row is allowed because the single clicked feature has one
                        // foreign-key field, so several rows would overwrite each other; with 3
                        // selected rows the warning reports 3 and the relation is skipped before
                        // any edit operation is opened.
                        if (conta > 1)
                        {
                            MessageBox.Show(String.Format("ATTENZIONE: impossibile associare {2} righe di {0} con 1 {1}, devi selezionare solo una riga", rel.Origine, rel.Destinazione, conta), "Associazione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            continue;
                        }

                        // One editor operation per relation, closed further down by either
                        // StopOperation or AbortOperation.
                        editor.StartOperation();

                        try
                        {
                            foreach (IRow riga in tabella.list_selected_rows(selection))    //Prendo tutte le righe che sono state selezionate sul layer della tabella corrente
                            {
                                // The clicked feature is looked up again for every row; First
                                // takes the first feature from the buffer query, and if the query
                                // yields nothing, First throws and the catch below ends the loop.
                                IFeature featTrovata = fc.ListaFeatureNelPunto(clickBuffer).ToList().First();
                                if (featTrovata != null)
                                {
                                    if (AssociaRiga1N(featTrovata, riga, fc, tabella, rel))
                                    {
                                        modificata = true;
                                        contaAssociazioni++;
                                    }
                                }
                            }


                        }
                        catch (Exception e)
                        {
                            UiUtils.log_error("Errore associando le feature", e);
                        }

                        // This decision sits after the catch, so an exception raised after an
                        // earlier row was stored still stops the operation and keeps that change;
                        // with nothing stored the operation is aborted.
                        if (modificata)
                            editor.StopOperation("associazione");
                        else
                            editor.AbortOperation();

                        // The summary entry names the table as origin and the feature class as
                        // destination.
                        if (contaAssociazioni > 0)
                        {
                            AssociazioneEseguita a = new AssociazioneEseguita();
                            a.ElementiAssociati = contaAssociazioni;
                            a.AssociazioneOrigine = UiUtils.GetNome(tabella);
                            a.AssociazioeDestinazione = UiUtils.GetNome(fc);
                            elencoAssociazioni.Add(a);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore di associazione", e);
            }
        }

        /// <summary>
        /// Copies the value of the table row's PKOrigine field into the feature's FKOrigine field
        /// and stores the feature. It returns false after logging when either field is missing or
        /// the store fails; for example, PKOrigine absent from the table gives index -1 and nothing
        /// is written.
        /// </summary>
        private bool AssociaRiga1N(IFeature featTrovata, IRow rigaSelezionata, IFeatureClass fcDestinazione, ITable tabella, Relazione relazione)
        {
            bool ret = false;

            int fieldSelezionato = tabella.Fields.FindField(relazione.PKOrigine);
            int fieldTrovato = fcDestinazione.Fields.FindField(relazione.FKOrigine);

            if (fieldTrovato >= 0
             && fieldSelezionato >= 0)
            {
                try
                {
                    featTrovata.Value[fieldTrovato] = rigaSelezionata.Value[fieldSelezionato];
                    featTrovata.Store();
                    ret = true;
                }
                catch (Exception e)
                {
                    UiUtils.log_error("Errore di salvataggio", e);
                }
            }
            else
            {
                UiUtils.log_error("Errore: manca il campo chiave di relazione su una feature");
            }

            return ret;
        }

        /// <summary>
        /// Effettua l'associazione delle feature selezionate della classe selezionata con la classe che è stata cliccata (solo associazioni N:N)
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="fc"></param>
        /// <param name="selection"></param>
        /// <param name="relazioni"></param>
        /// <param name="clickBuffer"></param>
        private void AssociaSelezionatiConCliccato_Complesso(string classe, IFeatureClass fc, IFeatureSelection selection, IEnumerable<Relazione> relazioni, IPolygon clickBuffer)
        {
            try
            {
                // Keeps only relations of kind "3" with a visible feature of the other class in
                // the click buffer; unlike the 1:N routines, no choice dialog is shown when
                // several are found, so all of them are applied.
                List<Relazione> relazioniDaConsiderare = CercaRelazioniEffettive(classe, relazioni, clickBuffer, "3");

                foreach (Relazione rel in relazioniDaConsiderare.Where(r => r.Cardinalita == "3"))
                {
                    // The relation table is named by rel.Tabella and searched in the workspace of
                    // the selected layer's class; when it is not found there, the relation is
                    // skipped.
                    ITable relTable = UiUtils.get_standalone_table(((IDataset)fc).Workspace, rel.Tabella);
                    IFeatureClass fcOrigine = UiUtils.get_feature_class(ArcMap.Document.FocusMap, rel.Origine);
                    IFeatureClass fcDestinazione = UiUtils.get_feature_class(ArcMap.Document.FocusMap, rel.Destinazione);

                    // The class searched under the click is the relation's other end: the
                    // destination when the selected class is the origin, otherwise the origin.
                    IFeatureClass fcDaConsiderare = rel.Origine == classe ? fcDestinazione : fcOrigine;

                    if (fcOrigine != null && fcDestinazione != null && relTable != null)
                    {
                        bool modificata = false;
                        int contaAssociazioni = 0;

                        // One editor operation per relation; every selected feature is linked to
                        // the same clicked feature inside it.
                        editor.StartOperation();
                        try
                        {
                            foreach (IFeature featSelezionata in fc.list_selected_features(selection))    //Prendo tutte le feature che sono state selezionate sul layer della classe selezionata
                            {
                                // As in the other routines, First throws when nothing of that
                                // class lies in the buffer, and the catch below ends the loop.
                                IFeature featTrovata = fcDaConsiderare.ListaFeatureNelPunto(clickBuffer).ToList().First();
                                if (featTrovata != null)
                                {
                                    int iFKOrigine = -1;
                                    int iFKDestinazione = -1;

                                    string idOrigine = string.Empty;
                                    string idDestinazione = string.Empty;

                                    // Decides from the two features' classes which one supplies
                                    // the origin key and which the destination key, and fills the
                                    // relation-table field indices; the ids stay empty when
                                    // neither direction matches.
                                    CaricaIdAssociazione(rel, featSelezionata, featTrovata, fcOrigine, fcDestinazione, relTable, ref iFKOrigine, ref idOrigine, ref iFKDestinazione, ref idDestinazione);

                                    // A pair that is already linked makes AssociaNN return false,
                                    // so it is neither counted nor marks the operation as
                                    // modified.
                                    if (AssociaNN(featSelezionata, featTrovata, rel, iFKOrigine, idOrigine, iFKDestinazione, idDestinazione, relTable))
                                    {
                                        modificata = true;
                                        contaAssociazioni++;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            UiUtils.log_error("Errore associando le feature", e);
                        }

                        // As in the table routine, this follows the catch, so links stored before
                        // an exception are kept.
                        if (modificata)
                            editor.StopOperation("associazione");
                        else
                            editor.AbortOperation();

                        if (contaAssociazioni > 0)
                        {
                            AssociazioneEseguita a = new AssociazioneEseguita();
                            a.ElementiAssociati = contaAssociazioni;
                            // The summary names the selected class as origin and the clicked class
                            // as destination, whatever their roles in the relation.
                            a.AssociazioneOrigine = UiUtils.GetNome(fc);
                            a.AssociazioeDestinazione = UiUtils.GetNome(fcDaConsiderare);
                            elencoAssociazioni.Add(a);

                        }
                    }
                }


            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore di associazione", e);
            }
        }

        /// <summary>
        /// Effettua l'associazione N:N
        /// </summary>
        /// <param name="featureSelezionata"></param>
        /// <param name="featureTrovata"></param>
        /// <param name="relazione"></param>
        /// <param name="iFKOrigine"></param>
        /// <param name="idOrigine"></param>
        /// <param name="iFKDestinazione"></param>
        /// <param name="idDestinazione"></param>
        /// <param name="tabellaRelazione"></param>
        /// <returns></returns>
        private bool AssociaNN(IFeature featureSelezionata, IFeature featureTrovata, Relazione relazione, int iFKOrigine, string idOrigine, int iFKDestinazione, string idDestinazione, ITable tabellaRelazione)
        {
            // Nothing is written unless CaricaIdAssociazione produced both ids; an empty id means
            // the classes matched neither direction or a key field was missing.
            bool ret = false;

            if (   idOrigine != string.Empty
                && idDestinazione != string.Empty)
            {
                #region Verifico se ho già fatto l'associazione

                // Both ids are compared as quoted text, with single quotes doubled for the SQL
                // literal; for example, an id AB'1 becomes 'AB''1'.
                string campi = String.Format("{0} = '{1}' AND {2} = '{3}'", relazione.FKOrigine, idOrigine.Replace("'", "''"), relazione.FKDestinazione, idDestinazione.Replace("'", "''"));
                IQueryFilter filter = new QueryFilterClass();
                filter.WhereClause = campi;
                // The count covers existing rows linking the same pair of keys, so clicking the
                // same pair again adds no second row.
                if (tabellaRelazione.RowCount(filter) <= 0)    // Se non ho nessuna associazione tra questi 2 la posso fare
                {
                    #endregion

                    try
                    {
                        // The new row receives the two ids as text in the field indices found by
                        // CaricaIdAssociazione, and is stored inside the caller's editor
                        // operation.
                        IRow rigaDaAggiungere = tabellaRelazione.CreateRow();
                        rigaDaAggiungere.Value[iFKOrigine] = idOrigine;
                        rigaDaAggiungere.Value[iFKDestinazione] = idDestinazione;
                        rigaDaAggiungere.Store();
                        ret = true;
                    }
                    catch (Exception e)
                    {
                        UiUtils.log_error("Errore di salvataggio", e);
                    }
                }
                filter = null;
            }

            return ret;
        }

        /// <summary>
        /// Carica i valori che dovranno diventare le chiavi di associazione
        /// </summary>
        /// <param name="relazione"></param>
        /// <param name="featSelezionata"></param>
        /// <param name="featTrovata"></param>
        /// <param name="iFKOrigine"></param>
        /// <param name="idOrigine"></param>
        /// <param name="iFKDestinazione"></param>
        /// <param name="idDestinazione"></param>
        private void CaricaIdAssociazione(Relazione relazione, IFeature featSelezionata, IFeature featTrovata, IFeatureClass featOrigine, IFeatureClass featDestinazione, ITable tabellaRelazione, ref int iFKOrigine, ref string idOrigine, ref int iFKDestinazione, ref string idDestinazione)
        {
            // Index -1 stands for a field not found, matching what FindField returns for a missing
            // name.
            int iPKOrigine = -1;
            int iPKDestinazione = -1;

            // Direction is decided by ObjectClassID: here the selected feature belongs to the
            // origin class and the clicked one to the destination class, so the selected feature
            // supplies PKOrigine.
            if (featSelezionata.Class.ObjectClassID == featOrigine.ObjectClassID
             && featTrovata.Class.ObjectClassID == featDestinazione.ObjectClassID)
            {
                #region Leggo i valori originali
                iPKOrigine = featSelezionata.Fields.FindField(relazione.PKOrigine);
                iFKOrigine = tabellaRelazione.Fields.FindField(relazione.FKOrigine);
                iFKDestinazione = tabellaRelazione.Fields.FindField(relazione.FKDestinazione);
                iPKDestinazione = featTrovata.Fields.FindField(relazione.PKDestinazione);
                #endregion
                if (   iPKOrigine >= 0
                    && iFKOrigine >= 0
                    && iFKDestinazione >= 0
                    && iPKDestinazione >= 0)
                {
                    // The ids are read only when all four fields exist; String.Format turns the
                    // key values into text whatever their field type.
                    idOrigine = String.Format("{0}", featSelezionata.Value[iPKOrigine]);
                    idDestinazione = String.Format("{0}", featTrovata.Value[iPKDestinazione]);
                }
            }
            else if (featSelezionata.Class.ObjectClassID == featDestinazione.ObjectClassID
                  && featTrovata.Class.ObjectClassID == featOrigine.ObjectClassID)
            {
                #region Leggo i valori originali
                iPKOrigine = featTrovata.Fields.FindField(relazione.PKOrigine);
                iFKOrigine = tabellaRelazione.Fields.FindField(relazione.FKOrigine);
                iFKDestinazione = tabellaRelazione.Fields.FindField(relazione.FKDestinazione);
                iPKDestinazione = featSelezionata.Fields.FindField(relazione.PKDestinazione);
                #endregion
                if (   iPKOrigine >= 0
                    && iFKOrigine >= 0
                    && iFKDestinazione >= 0
                    && iPKDestinazione >= 0)
                {
                    idOrigine = String.Format("{0}", featTrovata.Value[iPKOrigine]);
                    idDestinazione = String.Format("{0}", featSelezionata.Value[iPKDestinazione]);
                }
            }
        }

        /// <summary>
        /// Returns the relations of the chosen kind ("3" for that kind, any other value for all
        /// other kinds) whose class at the far end from classe has a visible layer with at least
        /// one feature intersecting the click buffer; an exception is logged and the relations
        /// found before it are returned.
        /// </summary>
        private List<Relazione> CercaRelazioniEffettive(string classe, IEnumerable<Relazione> relazioni, IPolygon clickBuffer, string Cardinalita)
        {
            List<Relazione> ret = new List<Relazione>();
            try
            {
                IEnumerable<Relazione> relazioniDaConsiderare = Cardinalita == "3" ? relazioni.Where(r => r.Cardinalita == "3") : relazioni.Where(r => r.Cardinalita != "3");
                foreach (Relazione rel in relazioniDaConsiderare)
                {
                    // A relation where classe is the origin is tested on its destination,
                    // otherwise on its origin; only a visible layer counts, so relations whose
                    // other class is hidden or absent are dropped.
                    IFeatureLayer fl = UiUtils.get_visible_feature_layer(ArcMap.Document.FocusMap, rel.Origine == classe ? rel.Destinazione : rel.Origine);
                    if (fl != null)
                    {
                        IFeatureClass fc = fl.FeatureClass;
                        if (fc != null)
                        {
                            ISpatialFilter spatFilt = new SpatialFilterClass();
                            spatFilt.Geometry = (IGeometry)clickBuffer;
                            spatFilt.GeometryField = fc.ShapeFieldName;
                            spatFilt.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;

                            // One intersecting feature is enough to keep the relation; which
                            // feature will be used is decided later by the association routines.
                            if (fc.FeatureCount(spatFilt) > 0)
                            {
                                ret.Add(rel);
                            }
                            spatFilt = null;
                        }
                        fc = null;
                    }
                    fl = null;
                
                }
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore ricerca relazioni effettive", e);
            }
            return ret;
        }

        /// <summary>
        /// Effettua l'associazione delle feature selezionate della classe selezionata con la classe che è stata cliccata (solo associazioni 1:N)
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="fc"></param>
        /// <param name="selection"></param>
        /// <param name="relazioni"></param>
        /// <param name="clickBuffer"></param>
        private void AssociaSelezionatiConCliccato_Semplice(string classe, IFeatureClass fc, IFeatureSelection selection, IEnumerable<Relazione> relazioni, IPolygon clickBuffer)
        {
            try
            {
                // Same candidate search as the table routine, but here the selected class may sit
                // at either end of the relation.
                List<Relazione> relazioniDaConsiderare = CercaRelazioniEffettive(classe, relazioni, clickBuffer, "2");
                if ( relazioniDaConsiderare.Count() > 1)    // In questo caso devo chiedere all'utente con quale dei layer che ho trovato devo associare
                {
                    using (frmRelazioni frmS = new frmRelazioni(relazioniDaConsiderare))
                    {
                        frmS.SettaFinestra(ArcMap.Application);
                        // Cancel leaves before any relation is processed, so none of the selected
                        // features is changed.
                        if (frmS.ShowDialog() == DialogResult.Cancel) return;

                        relazioniDaConsiderare.Clear();
                        foreach (Relazione rel in frmS.ElencoRelazioni)
                        {
                            relazioniDaConsiderare.Add(rel);
                        }
                    }
                }

                // Unlike the table routine, both directions are applied: the selected class may be
                // the origin or the destination of the relation.
                foreach (Relazione rel in relazioniDaConsiderare.Where(r => r.Cardinalita != "3")) 
                {
                    IFeatureClass fcDestinazione = UiUtils.get_feature_class(ArcMap.Document.FocusMap, rel.Destinazione);
                    IFeatureClass fcOrigine = UiUtils.get_feature_class(ArcMap.Document.FocusMap, rel.Origine);

                    IFeatureClass fcDaConsiderare = rel.Origine == classe ? fcDestinazione : fcOrigine;

                    // Both ends must resolve to feature classes in the map, because Associa1N
                    // compares against both to tell the key receiver from the key source.
                    if (  fcOrigine != null
                       && fcDestinazione != null)
                    {
                        bool modificata = false;

                        int contaAssociazioni = 0;
                        editor.StartOperation();
                        try
                        {
                            foreach (IFeature featSelezionata in fc.list_selected_features(selection))    //Prendo tutte le feature che sono state selezionate sul layer della classe selezionata
                            {
                                // First throws when no feature of the other class lies in the
                                // buffer; that exception reaches the catch below and aborts the
                                // operation.
                                IFeature featTrovata = fcDaConsiderare.ListaFeatureNelPunto(clickBuffer).ToList().First();
                                if (featTrovata != null)
                                {
                                    // Associa1N chooses by class which feature receives the key,
                                    // so the write target may be the clicked feature or the
                                    // selected one.
                                    if (Associa1N(featTrovata, featSelezionata, fcDestinazione, fcOrigine, rel))
                                    {
                                        modificata = true;
                                        contaAssociazioni++;
                                    }
                                }
                            }
                            // Unlike the other two routines, the commit decision is inside the
                            // try; when nothing was stored, the count is cleared and the operation
                            // aborted.
                            if (modificata)
                            {
                                editor.StopOperation("associazione");
                            }
                            else
                            {
                                contaAssociazioni = 0;
                                editor.AbortOperation();
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception aborts the whole operation, dropping features stored
                            // earlier for this relation, and clears the count so nothing is
                            // reported for it.
                            contaAssociazioni = 0;
                            editor.AbortOperation();
                            UiUtils.log_error("Errore associando le feature", e);
                        }

                        // Only a committed operation with at least one stored feature adds a
                        // summary entry.
                        if (contaAssociazioni > 0)
                        {
                            AssociazioneEseguita a = new AssociazioneEseguita();
                            a.ElementiAssociati = contaAssociazioni;
                            a.AssociazioneOrigine = UiUtils.GetNome(fc);
                            a.AssociazioeDestinazione = UiUtils.GetNome(fcDaConsiderare);
                            elencoAssociazioni.Add(a);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore di associazione", e);
            }
        }



        /// <summary>
        /// The target is whichever feature belongs to the destination class and the value source
        /// whichever belongs to the origin class, each chosen by ObjectClassID. Selecting three
        /// destination features and clicking one origin feature writes the origin's PKOrigine value
        /// into FKOrigine on each of the three; selecting two origin features and clicking a
        /// destination feature writes into the clicked feature twice, so it keeps the key of the
        /// last selected feature.
        /// </summary>
        private bool Associa1N(IFeature featTrovata, IFeature featSelezionata, IFeatureClass fcDestinazione, IFeatureClass fcOrigine, Relazione relazione)
        {
            bool ret = false;
            IFeature featTarget = featTrovata.Class.ObjectClassID == fcDestinazione.ObjectClassID ? featTrovata : featSelezionata;
            IFeature featValore = featSelezionata.Class.ObjectClassID == fcOrigine.ObjectClassID ? featSelezionata : featTrovata;

            // PKOrigine is read from the origin-side feature and FKOrigine must exist on the
            // destination-side one; a missing field is logged and the method returns false.
            int fieldSelezionata = featValore.Fields.FindField(relazione.PKOrigine);
            int fieldTrovata = featTarget.Fields.FindField(relazione.FKOrigine);
            if (fieldTrovata >= 0
             && fieldSelezionata >= 0)
            {
                try
                {
                    featTarget.Value[fieldTrovata] = featValore.Value[fieldSelezionata];
                    featTarget.Store();
                    ret = true;
                }
                catch (Exception e)
                {
                    UiUtils.log_error("Errore di salvataggio", e);
                }
            }
            else
            {
                UiUtils.log_error("Errore: manca il campo chiave di relazione su una feature");
            }
            return ret;
        }

        /// <summary>
        /// Carica gli elementi associabili (layer)
        /// </summary>
        /// <param name="clickBuffer"></param>
        /// <returns></returns>
        private IEnumerable<Associazione> GetAssociazioni(IPolygon clickBuffer)  
        {
            // Leggo i feature layer visibili in mappa
            List<IFeatureLayer> lstLayers = UiUtils.get_all_visible_feature_layer(ArcMap.Document.FocusMap, "");

            // Filled for every visible layer and standalone table that has a selection, then made
            // distinct before returning.
            List<Associazione> associazioniTrovate = new List<Associazione>();

            foreach (ILayer layer in lstLayers)
            {
                try
                {

                    IFeatureLayer featLay = (IFeatureLayer)layer;
                    IFeatureSelection selection = (IFeatureSelection)featLay;
                    if (selection.SelectionSet.Count > 0)    //Le feature class su cui eseguire la selezione devono per forza avere elementi selezionati
                    {
                        IFeatureClass fc = featLay.FeatureClass;
                        string classe = UiUtils.GetNome(fc);

                        // The list is materialised with ToList so each of the two searches below
                        // enumerates the same fixed set of candidates.
                        List<Relazione> relazioniPotenziali = estensione.Relazioni.Where(r => r.Origine == classe || r.Destinazione == classe).ToList();  // Troviamo tutte le relazioni in cui è coinvolta la feature class corrente
                        // Two searches over the same candidates, first every kind except "3" and
                        // then kind "3"; both yield associations of kind FeatureClass, tied to the
                        // selected layer and to the layer at the relation's other end.
                        List<Relazione> relazioniCardinalita = CercaRelazioniEffettive(classe, relazioniPotenziali, clickBuffer, "2");
                        List<Relazione> relazioniNM = CercaRelazioniEffettive(classe, relazioniPotenziali, clickBuffer, "3");

                        relazioniCardinalita.ForEach(rel =>
                        {
                            // The other layer is looked up by the class name at the far end of the
                            // relation, the same end the click test used.
                            IFeatureLayer layDest = rel.Origine == classe ? UiUtils.get_feature_layer(ArcMap.Document.FocusMap, rel.Destinazione) : UiUtils.get_feature_layer(ArcMap.Document.FocusMap, rel.Origine);
                            associazioniTrovate.Add(new Associazione(rel, TipoAssociazione.FeatureClass, featLay, layDest));
                        });

                        relazioniNM.ForEach(rel =>
                        {
                            IFeatureLayer layDest = rel.Origine == classe ? UiUtils.get_feature_layer(ArcMap.Document.FocusMap, rel.Destinazione) : UiUtils.get_feature_layer(ArcMap.Document.FocusMap, rel.Origine);
                            associazioniTrovate.Add(new Associazione(rel, TipoAssociazione.FeatureClass, featLay, layDest));
                        });
                        fc = null;
                    }

                    selection = null; ;
                    featLay = null;
                }
                catch (Exception e)
                {
                    string resFor = layer != null ? layer.Name : "Non specificata";
                    UiUtils.log_error($"AddInButton.GetAssociazioni: Errore ricerca associazioni per la feature class '{resFor}'", e);
                }
            }
            // TABELLE
            List<IStandaloneTable> lstTabelle =  UiUtils.get_all_standalone_table(ArcMap.Document.FocusMap);
            foreach (var tab in lstTabelle)
            {
                try
                {
                    ITableSelection selection = (ITableSelection)tab;
                    if (selection.SelectionSet.Count > 0)    // Le tabelle su cui eseguire la selezione devono avere elementi selezionati
                    {
                        // Table associations carry only the relation and the selected table's
                        // name, with no layers attached.
                        string classe = UiUtils.GetNome(tab.Table);
                        List<Relazione> relazioniPotenziali = estensione.Relazioni.Where(r => r.Origine == classe || r.Destinazione == classe).ToList();  // Troviamo tutte le relazioni in cui è coinvolta la tabella corrente
                        List<Relazione> relazioniCardinalita = CercaRelazioniEffettive(classe, relazioniPotenziali, clickBuffer, "2");
                        List<Relazione> relazioniNM = CercaRelazioniEffettive(classe, relazioniPotenziali, clickBuffer, "3");
                        relazioniCardinalita.ForEach(rel => associazioniTrovate.Add(new Associazione(rel, TipoAssociazione.Tabella) { FClassElementoSelezionato = classe }));
                        relazioniNM.ForEach(rel => associazioniTrovate.Add(new Associazione(rel, TipoAssociazione.Tabella) { FClassElementoSelezionato = classe }));
                    }

                    selection = null;

                }
                catch (Exception e)
                {
                    string resFor = tab != null ? tab.Name : "Non specificata";
                    UiUtils.log_error($"AddInButton.GetAssociazioni: Errore ricerca associazioni per la tabella '{resFor}'", e);
                }
            }

            // DISTINCT
            var ret = associazioniTrovate.Distinct(new AssociazioneComparer()).ToList();


            // The list was made distinct with AssociazioneComparer just above, so entries from
            // several layers or tables that the comparer treats as equal appear once.
            return ret;
        }

        /// <summary>
        /// Prende le associazioni possibili
        /// </summary>
        /// <param name="clickBuffer"></param>
        /// <returns></returns>
        private IEnumerable<Associazione> GetPossibiliAssociazioni(IPolygon clickBuffer)
        {
            // Starts empty; the loading form is visible only while GetAssociazioni runs and is
            // disposed when it returns, since that result is already a concrete list.
            IEnumerable<Associazione> ret = Enumerable.Empty<Associazione>();

            // Visualizzo la form di caricamento
            using (frmCaricamento frm = new frmCaricamento("Elaborazione in corso..."))
            {
                frm.SettaFinestra(ArcMap.Application);
                frm.Show();
                Application.DoEvents(); //Aggiorniamo la grafica altrimenti non vedrà il form

                // Caricvo le associazioni
                ret = GetAssociazioni(clickBuffer);
            }

            return ret;
        }


        /// <summary>
        /// Lett le associazioni selezionate dall'utente
        /// </summary>
        /// <param name="associazioni"></param>
        /// <returns></returns>
        private List<Associazione> GetAssociazioniSelezionate(IEnumerable<Associazione> associazioni)
        {
            // Inizializo la lista che conterrà le associazioni da eseguire
            List<Associazione> ret = new List<Associazione>();

            // The dialog receives every candidate and returns the user's subset through
            // AssociazioniSelezionate.
            using (frmSelezionaAssociazioni frm = new frmSelezionaAssociazioni(associazioni))
            {
                frm.SettaFinestra(ArcMap.Application);
                DialogResult res = frm.ShowDialog();
                // Cancel returns the empty list, which makes OnMouseUp skip both processing passes
                // and report that nothing was associated.
                if (res == DialogResult.Cancel) return ret;

                ret = frm.AssociazioniSelezionate;
            }

            return ret;
        }

        /// <summary>
        /// Runs one full association pass per click: selection check, click buffer, candidate list,
        /// user choice, layer pass, table pass, then the summary message.
        /// </summary>
        protected override void OnMouseUp(ESRI.ArcGIS.Desktop.AddIns.Tool.MouseEventArgs arg)
        {
            #region "Controllo se sono state selezionate feature o righe"
            // Same guard as OnActivate: the click proceeds if the editor reports selected features
            // or any standalone table has selected rows.
            if (editor.SelectionCount <= 0)
            {
                if (!haRigheInTabelleSelezionate())
                {
                    ArcMap.Application.CurrentTool = null;
                    MessageBox.Show("ATTENZIONE: non è stata selezionata alcuna feature o riga", Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            #endregion
            try
            {
                // Inizializzo l'elenco delle associazioni fatte
                elencoAssociazioni = new List<AssociazioneEseguita>();

                // The screen position is converted to map coordinates and buffered by the
                // document's search tolerance, giving the polygon used by every later spatial
                // test.
                IDisplayTransformation dt = ArcMap.Document.ActiveView.ScreenDisplay.DisplayTransformation;
                IPoint p = dt.ToMapPoint(arg.X, arg.Y);
                IPolygon clickBuffer = ((ITopologicalOperator)p).Buffer(ArcMap.Document.SearchTolerance) as IPolygon;

                // Prendo le possibili associazioni
                var listaAssociazioni = GetPossibiliAssociazioni(clickBuffer);

                // This return leaves the method before base.OnMouseUp and before the current tool
                // is cleared, so the tool stays active.
                if (!listaAssociazioni.Any())
                {
                    MessageBox.Show("Nessuna relazione trovata per l'elemento selezionato", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Lascio decidere all'utente quali associazioni vuole attivare 
                List<Associazione> listaAssociazioniSelezionate = GetAssociazioniSelezionate(listaAssociazioni);
                // Se ne ho qualcuna
                if (listaAssociazioniSelezionate.Any())
                {
                    // Associazioni fra Feature
                    ElaboraLayers(clickBuffer, listaAssociazioniSelezionate);

                    // Associazioni fra Tabelle
                    ElaboraTabelle(clickBuffer, listaAssociazioniSelezionate);
                }
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore imprevisto", e);
            }

            // Reached after processing or after a logged error, so the tool is released and the
            // summary shown in both cases.
            base.OnMouseUp(arg);
            ArcMap.Application.CurrentTool = null;            // Devo farlo perché qui sotto aggiorno le selezioni e mi torna questo tool (!!!)

            #region "Alert"
            // elencoAssociazioni is replaced at the start of the try, so it holds only the batches
            // stored during this click.
            if (elencoAssociazioni.Any())
            {
                UiUtils.refresh_selection(ArcMap.Document.FocusMap);

                // Entries are made distinct with AssociazioneEseguitaComparer and each is shown
                // through its ToString, one per line.
                string[] arrWhere = elencoAssociazioni.Distinct(new AssociazioneEseguitaComparer()).Select(el => el.ToString()).ToArray();
                string strWhere = String.Join(Environment.NewLine, arrWhere);

                string msg = "Elementi associati:" + Environment.NewLine + strWhere;
                MessageBox.Show(msg, "Associazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("ATTENZIONE: nessun elemento associato", "Associazione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            #endregion
        }

        /// <summary>
        /// Refuses to activate when nothing is selected: the current tool is cleared, a warning is
        /// shown and base.OnActivate is not called.
        /// </summary>
        protected override void OnActivate()
        {
            #region "Controlliamo se è stata selezionata una feature o una riga"
            if (editor.SelectionCount <= 0)
            {
                if (!haRigheInTabelleSelezionate())
                {
                    ArcMap.Application.CurrentTool = null;
                    MessageBox.Show("ATTENZIONE: non è stata selezionata alcuna feature o riga", Properties.Resources.NOME_PRODOTTO, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            #endregion

            base.OnActivate();
        }


        protected override void OnUpdate()
        {
            // The tool needs the extension enabled and an edit session in progress.
            bool abil = estensione.State == ExtensionState.Enabled && editor.EditState == esriEditState.esriStateEditing;
            
            // Tra le azioni possibili non posso accettare quella di ESRI, ma devo avere aperta una proposta di modifiche
            if (abil) abil = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;

            // The proposal test runs only when abil is already true, so PropostaCorrente is read
            // only in that case; the tool also needs a current proposal whose state is not Chiusa.
            this.Enabled = abil;
        }


        /// <summary>
        /// Always allows the tool to be deactivated.
        /// </summary>
        protected override bool OnDeactivate() 
        {
            return true;
        }
    }
}
