/*
 * Merges two or more selected line features of one class into a single feature inside one ArcMap
 * edit operation. OnClick loads the hook actions, validates the selection and then runs
 * EseguiMerge. EseguiMerge unions the geometries and, for network edge classes, refuses disjoint
 * results and collects the junctions touched. It asks the user which feature to keep, deletes the
 * others and stores the union on the kept one. When that feature has no parent class, it moves
 * every reference from the old ID_E values to the kept one in 1:N, source, N:M and child tables,
 * merges child copies and drops junctions left unused. Duplicate rows are detected with
 * RigaDaConfrontare, which compares rows by a key string built from their field values.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.GeoDatabaseUI;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using log4net;
using System.Reflection;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Controls;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_Merge : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        /// <summary>
        /// Looked up once in the constructor. If the lookup throws, the error is only logged and
        /// the field stays null, while OnUpdate and EseguiMerge read it unguarded.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione = null;
        /// <summary>
        /// Rebuilt on every click by CaricaActions and hooked to the ArcMap application.
        /// </summary>
        private IHookHelper hookHelper = null;
        /// <summary>
        /// Same object as hookHelper, seen through IHookActions; it is handed to the selection
        /// dialog so the dialog can act on the map.
        /// </summary>
        private IHookActions actions = null;

        public AddInButton_Merge()
        {
            try
            {
                //Recupero l'istanza dell'estensione
                estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di inizializzazione bottone", exc);
            }
        }

        protected override void OnClick()
        {
            // Loaded before the selection check so that actions is ready when
            // SelezionaFeatureDaMantenere opens the dialog.
            CaricaActions();
            var lineeSelezionate = CaricaSelezione();
            // CaricaSelezione returns an empty list for every invalid selection, after it has
            // shown its own message, so nothing is edited and the map is not refreshed.
            if (lineeSelezionate.Count > 0)
            {
                EseguiMerge(lineeSelezionate);
                RefreshMap();
            }
        }

        private void CaricaActions()
        {
            try
            {
                hookHelper = new HookHelperClass();
                hookHelper.Hook = ArcMap.Application;
                actions = (IHookActions)hookHelper;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di caricamento actions", exc);
            }
        }

        /// <summary>
        /// Ottiene l'elenco di elementi da fondere
        /// </summary>
        /// <returns></returns>
        private List<IFeature> CaricaSelezione()
        {
            List<IFeature> lineeSelezionate = new List<IFeature>();
            try
            {
                // SelectionCount covers the selected features of every layer in the focus map, so
                // one line plus one point still passes here and is rejected by the class check
                // below.
                if (ArcMap.Document.FocusMap.SelectionCount < 2)
                {
                    MessageBox.Show(Properties.Resources.MSG_MERGE_LINEE_ERRORE_SELEZIONE, "Merge elementi lineari", MessageBoxButton.OK, MessageBoxImage.Error);
                    return new List<IFeature>();
                }

                IEnumFeature iSelFeats = ArcMap.Document.FocusMap.FeatureSelection as IEnumFeature;

                // The COM enumerator is copied into a list so that it can be released right away
                // and the features can be walked more than once later.
                lineeSelezionate = iSelFeats.ToList();
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(iSelFeats);
                iSelFeats = null;
                string classe = string.Empty;
                // The first feature fixes the reference class and must be a line or polyline.
                // Every later feature only has to have the same class name, and any mismatch shows
                // the error and returns an empty list.
                foreach (IFeature feat in lineeSelezionate)
                {
                    if (classe == string.Empty)
                    {
                        if (feat.Shape.GeometryType != esriGeometryType.esriGeometryLine && feat.Shape.GeometryType != esriGeometryType.esriGeometryPolyline)
                        {
                            MessageBox.Show(Properties.Resources.MSG_MERGE_LINEE_ERRORE_SELEZIONE, "Merge elementi lineari", MessageBoxButton.OK, MessageBoxImage.Error);
                            return new List<IFeature>();
                        }
                        else
                        {
                            classe = UiUtils.GetNome(feat.Class);
                        }
                    }
                    else
                    {
                        string classeFeat = UiUtils.GetNome(feat.Class);
                        if (classe != classeFeat)
                        {
                            MessageBox.Show(Properties.Resources.MSG_MERGE_LINEE_ERRORE_SELEZIONE, "Merge elementi lineari", MessageBoxButton.OK, MessageBoxImage.Error);
                            return new List<IFeature>();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di verifica selezione", exc);
            }
            return lineeSelezionate;
        }

        /// <summary>
        /// Esegue la fusione delle linee selezionate
        /// </summary>
        /// <param name="lineeSelezionate"></param>
        private void EseguiMerge(List<IFeature> lineeSelezionate)
        {
            // Set before the operation starts and cleared in finally, so the flag stays true for
            // the whole merge, including the early aborts and the exception path.
            estensione.CustomMergeInCorso = true;
            ArcMap.Editor.StartOperation();

            try
            {
                // Caricamento dati necessari alle successive operazioni
                string classe = UiUtils.GetNome(lineeSelezionate.First().Class);
                // Computed before anything is changed. A failed union gives null or an empty
                // polyline, and the throw sends control to the catch below, which aborts the
                // operation.
                IGeometry unione = UnionGeometrie(lineeSelezionate);
                if (unione == null || unione.IsEmpty)
                    throw new Exception("Unione delle geometrie non riuscita");
                // The class counts as topological when some configured network uses it as its edge
                // class.
                bool isTopologia = estensione.Networks.Any(n => n.EdgeClass == classe);
                List<IFeature> elencoVecchieGiunzioni = new List<IFeature>();
                
                // verifica per evitare la fusione di geometrie disgiunte
                if (isTopologia)
                {
                    // Example: two lines meeting end to end union into one path, so GeometryCount
                    // is 1 and the merge goes on. Two lines with no shared point give 2 paths, so
                    // the user sees the error and the operation is aborted.
                    if (GeometrieDisgiunte(unione))
                    {
                        MessageBox.Show(Properties.Resources.MSG_MERGE_LINEE_ERRORE_DISJOINT, "Merge elementi lineari", MessageBoxButton.OK, MessageBoxImage.Error);
                        ArcMap.Editor.AbortOperation();
                        return;
                    }
                    // Junctions are collected while the old lines still exist, because after the
                    // deletions and the shape update they can no longer be reached through those
                    // lines.
                    elencoVecchieGiunzioni = CaricaGiunzioniTopologiche(classe, lineeSelezionate);
                }

                IFeature lineaSelezionata = SelezionaFeatureDaMantenere(lineeSelezionate);

                // The user cancelled the dialog. Nothing has been stored yet, so aborting leaves
                // the data unchanged.
                if (lineaSelezionata == null)
                {
                    ArcMap.Editor.AbortOperation();
                    return;
                }

                // The feature is passed by ref, so the call may replace the variable. A non-null
                // parent class means only the geometry is merged and all the relation updates
                // below are skipped.
                bool isFiglia = Utils.UtilsDBTR.GetFeatureClassPadre(ref lineaSelezionata) != null;
                // The ID_E values of the features about to be deleted, read before the deletion.
                // With at least two selected features this list has at least one entry.
                List<string> vecchiIDE = lineeSelezionate.Where(l => l.OID != lineaSelezionata.OID).Select(l => l.getValue<string>("ID_E")).ToList();

                // Deleting the other lines before storing the union on the kept feature.
                CancellaLineeNonSelezionate(lineeSelezionate, lineaSelezionata);
                AggiornaShapeModificata(lineaSelezionata, unione);

                if (!isFiglia)
                {
                    // ID_E and TY_E come from the kept feature, and every table row that pointed
                    // to an old ID_E is moved to this value.
                    string ID_E = lineaSelezionata.getValue<string>("ID_E");
                    string TY_E = lineaSelezionata.getValue<string>("TY_E");
                    AggiornaRelazioniAlfanumeriche1N(lineaSelezionata, ID_E, vecchiIDE);
                    AggiornaFonti(lineaSelezionata, ID_E, TY_E, vecchiIDE);
                    AggiornaRelazioniNM(lineaSelezionata, ID_E, vecchiIDE);
                    RiassociaEFondiFigli(lineaSelezionata, ID_E, vecchiIDE);
                    // Run last, after the lines are final, so that GiunzioneInUso judges each
                    // junction against the merged network.
                    if (isTopologia)
                        EliminaVecchieGiunzioni(elencoVecchieGiunzioni, lineaSelezionata, classe);
                    
                }
                //strato Editor - OPERAZIONE - fine
                ArcMap.Editor.StopOperation("Merge elementi lineari");
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore imprevisto di merge", exc);
                // Any exception rolls back the whole operation, so no deletion or table update is
                // left half done.
                ArcMap.Editor.AbortOperation();
            }
            finally
            {
                estensione.CustomMergeInCorso = false;
            }
        }

        /// <summary>
        /// The candidates are the old junctions that are no longer attached to the merged line.
        /// Each candidate is deleted only if no other line still uses it. Example: merging A-B with
        /// B-C into A-C gives old {A,B,C} and new {A,C}, so only B is checked and B is deleted if
        /// no other line touches it.
        /// </summary>
        private void EliminaVecchieGiunzioni(IEnumerable<IFeature> elencoVecchieGiunzioni, IFeature linea, string classe)
        {
            IFeatureClass pFCLinee = linea.Class as IFeatureClass;
            // Single throws when zero or several networks share the edge class, and that exception
            // aborts the merge.
            Utils.Network topologia = estensione.Networks.Single(n => n.EdgeClass == classe);
            List<IFeature> elencoNuoveGiunzioni = CaricaGiunzioniTopologiche(classe, linea);
            IEnumerable<IFeature> giunzioniDaTenere = elencoVecchieGiunzioni.Where(v => !elencoNuoveGiunzioni.Select(n => n.OID).Contains(v.OID));
            foreach (IFeature vecchiaGiunzione in giunzioniDaTenere)
            {
                if (!GiunzioneInUso(pFCLinee, linea, topologia, vecchiaGiunzione))
                {
                    vecchiaGiunzione.Delete();
                }
            }
        }

        private bool GiunzioneInUso(IFeatureClass pFCLinee, IFeature linea, Utils.Network topologia, IFeature giunzione)
        {
            // A network is directed when both From and To are set. In that case lines reference
            // junctions through key fields rather than through shared coordinates.
            bool isTopologiaDirezionata = (topologia.From != string.Empty && topologia.To != string.Empty);
            if (isTopologiaDirezionata)
            {
                var qRelazioni = estensione.Relazioni.Where(r => r.Origine == topologia.JunctionClass && r.Destinazione == topologia.EdgeClass);
                // The two relations from the junction class to the edge class stand for the from
                // and to ends. Any other count throws, and the throw aborts the whole merge.
                if (qRelazioni.Count() != 2)
                    throw new Exception("Impossibile trovare le relazioni di TO e FROM per la topologia " + topologia.Nome);
                string IdxEstremo = giunzione.getValue<string>(qRelazioni.First().PKOrigine);
                // Counts lines whose from key or to key equals the junction key. Example: key N5
                // gives FK_A = 'N5' OR FK_B = 'N5'.
                string fl = string.Format("{0} = '{2}' OR {1} = '{2}'", qRelazioni.ElementAt(0).FKOrigine, qRelazioni.ElementAt(1).FKOrigine, EscapeApici(IdxEstremo));
                return pFCLinee.FeatureCount(new QueryFilterClass() { WhereClause = fl }) > 0;
            }
            else
            {
                // tutte le linee tranne quella che sto trattando
                return pFCLinee.ListaFeatureNelPunto(giunzione.Shape)
                    .Count(lineaTrovata => lineaTrovata.OID != linea.OID) > 0;
            }
        }

        /// <summary>
        /// Ottiene la lista di tutte le giunzioni collegate alla geometria della linea
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="linea"></param>
        /// <returns></returns>
        private List<IFeature> CaricaGiunzioniTopologiche(string classe, IFeature linea)
        {
            // Finds the junctions attached to one line. If the junction class is not in the focus
            // map, an empty list comes back and no junction is touched.
            var elencoGiunzioni = new List<IFeature>();
            Utils.Network topologia = estensione.Networks.Single(n => n.EdgeClass == classe);
            IFeatureClass pFCGiunzioni = UiUtils.get_feature_class(ArcMap.Document.FocusMap, topologia.JunctionClass);

            if (pFCGiunzioni == null) return elencoGiunzioni;

            bool isTopologiaDirezionata = (topologia.From != string.Empty && topologia.To != string.Empty);
            if (isTopologiaDirezionata)
            {
                // In a directed network, each junction-to-edge relation gives one end of the line.
                // The line's foreign key value is matched against the junction key field, and
                // results are kept unique by OID.
                var qRelazioni = estensione.Relazioni.Where(r => r.Origine == topologia.JunctionClass && r.Destinazione == classe);
                //ID del nodo nella relazione con la linea 
                foreach (var r in qRelazioni)
                {
                    //nome dei campi
                    string sCampo = r.FKOrigine;
                    string sCampoIdx = r.PKOrigine;
                    //prendo l'ID della linea
                    string sValoreCampo = linea.getValue<string>(sCampo);
                    //prendo il nodo giusto
                    var expr = string.Format("{0} = '{1}'", sCampoIdx, EscapeApici(sValoreCampo));
                    // The value is escaped and quoted as a string literal, so the query expects a
                    // text key field.
                    var giunzioniTrovate = pFCGiunzioni.SearchIter(new QueryFilter() { WhereClause = expr }).ToList();

                    foreach (var giunzione in giunzioniTrovate)
                    {
                        if (!elencoGiunzioni.Any(g => g.OID == giunzione.OID))
                            elencoGiunzioni.Add(giunzione);
                    }
                }
            }
            else
            {
                // In an undirected network the junctions are found spatially, at the line's first
                // and last vertex.
                IPolyline currentPolyline = linea.Shape as IPolyline;
                IPoint fromPoint = currentPolyline.FromPoint;
                IPoint toPoint = currentPolyline.ToPoint;

                var vecchieFromGiunzioni = pFCGiunzioni.ListaFeatureNelPunto(fromPoint).ToList();
                var vecchieToGiunzioni = pFCGiunzioni.ListaFeatureNelPunto(toPoint).ToList();

                elencoGiunzioni.AddRange(vecchieFromGiunzioni);
                elencoGiunzioni.AddRange(vecchieToGiunzioni);
                toPoint = null;
                fromPoint = null;
                currentPolyline = null;
            }
            pFCGiunzioni = null;
            return elencoGiunzioni;
        }

        /// <summary>
        /// Ottiene la lista di tutte le giunzioni collegate alla geometria delle linee selezionate
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="lineeSelezionate"></param>
        /// <returns></returns>
        private List<IFeature> CaricaGiunzioniTopologiche(string classe, IEnumerable<IFeature> lineeSelezionate)
        {
            // Collects the junctions of several lines, skipping OIDs already in the list. A
            // junction shared by two selected lines, such as their meeting point, is therefore
            // kept once.
            List<IFeature> elencoGiunzioni = new List<IFeature>();
            foreach (var linea in lineeSelezionate)
            {
                var giunzioni = CaricaGiunzioniTopologiche(classe, linea);
                // aggiungo tutte le giunzioni ma senza ripetermi
                elencoGiunzioni.AddRange(giunzioni.Where(j => !elencoGiunzioni.Select(o => o.OID).Contains(j.OID)));
            }
            return elencoGiunzioni;
        }

        /// <summary>
        /// Riassocia i feature delle classi figlie che hanno come padre il feature fuso con le sue vecchie copie
        /// </summary>
        /// <param name="linea"></param>
        /// <param name="ID_E"></param>
        /// <param name="vecchiIDE"></param>
        private void RiassociaEFondiFigli(IFeature linea, string ID_E, List<string> vecchiIDE)
        {
            // Child classes come from the Creazione rules whose created class is this line class.
            // Child classes absent from the focus map are skipped.
            string classe = UiUtils.GetNome(linea.Class);
            var figliDelFeature = estensione.Creazione.Where(c => c.ClasseCreata == classe);
            // The joined text is wrapped later as IN ('...'). Example: ["a","b"] becomes a','b,
            // which gives ID_E IN ('a','b').
            string elencoIDE = string.Join("','", vecchiIDE.Select(v => EscapeApici(v)).ToArray());
            foreach (var nomeClasseFiglia in figliDelFeature)
            {
                IFeatureClass pFCFiglio = UiUtils.get_feature_class(ArcMap.Document.FocusMap, nomeClasseFiglia.ClasseDaCreare);
                if (pFCFiglio == null) continue;
                int iLink = pFCFiglio.FindField("ID_E");
                // Repointing comes first, so that children of the old and the kept line share one
                // ID_E and can then be grouped as copies.
                RiassociaFigli(ID_E, elencoIDE, pFCFiglio);
                FondiFigli(ID_E, pFCFiglio, iLink);
                pFCFiglio = null;
            }
        }

        /// <summary>
        /// In caso di molteplici relazioni con se stesso (copie) unisco le geometrie dei figli
        /// </summary>
        /// <param name="ID_E"></param>
        /// <param name="pFCFiglio"></param>
        /// <param name="iLink"></param>
        private void FondiFigli(string ID_E, IFeatureClass pFCFiglio, int iLink)
        {
            // Children of the kept line are grouped by their key string, which leaves out the ID_E
            // field by its index. Any group with more than one row holds copies of the same child.
            IEnumerable<RigaDaConfrontare> figli = pFCFiglio.SearchIter(new QueryFilter() { WhereClause = string.Format("ID_E = '{0}'", EscapeApici(ID_E)) })
                 .Select(f => new RigaDaConfrontare() { Riga = f, IndiceChiave = iLink });
            IEnumerable<IGrouping<string, RigaDaConfrontare>> gruppi = figli.GroupBy(f => f.Chiave);

            foreach (var g in gruppi)
            {
                if (g.Count() > 1)
                {
                    // trovate piu' copie dello stesso figlio da fondere
                    FondiFigli(g.Select(g1 => g1.Riga).Cast<IFeature>());
                }
            }
        }

        /// <summary>
        /// Every child row whose ID_E is one of the old values is given the kept value and stored
        /// one by one.
        /// </summary>
        private void RiassociaFigli(string ID_E, string elencoIDE, IFeatureClass pFCFiglio)
        {
            IFeatureClass figlio = pFCFiglio;
            QueryFilterClass filtro = new QueryFilterClass();
            filtro.WhereClause = string.Format("ID_E IN ('{0}')", elencoIDE);
            foreach (var feature in figlio.SearchIter(filtro))
            {
                feature.setValue("ID_E", ID_E);
                feature.Store();
            }
        }

        /// <summary>
        /// Fonde le geometrie del gruppo di feature di classe figlia sovrapposti e cancella quelli eccedenti 
        /// </summary>
        /// <param name="listaFigli"></param>
        private void FondiFigli(IEnumerable<IFeature> listaFigli)
        {
            // The copies are merged only when their union forms a single part. The first feature
            // of the group takes the union and the others are deleted. When the union is disjoint,
            // the group is left as it is.
            IGeometry unioneFigli = UnionGeometrie(listaFigli);
            if (!GeometrieDisgiunte(unioneFigli))
            {
                // tengo il primo
                IFeature figlio = listaFigli.First();
                figlio.Shape = unioneFigli;
                figlio.Store();
                // elimino gli altri
                IEnumerable<IFeature> doppi = listaFigli.Where(f => f.OID != figlio.OID);
                foreach (IFeature f in doppi)
                    f.Delete();
            }
            unioneFigli = null;
        }

        /// <summary>
        /// Aggiorna le tabelle con relazione N:M
        /// </summary>
        /// <param name="linea"></param>
        /// <param name="ID_E"></param>
        /// <param name="vecchiIDE"></param>
        private void AggiornaRelazioniNM(IFeature linea, string ID_E, List<string> vecchiIDE)
        {
            IDataset dataset = (IDataset)linea.Class;
            string nome = dataset.Name;
            IWorkspace ws = dataset.Workspace;
            // Only relations with Cardinalita "3", the N:M ones, are handled here, with the line
            // class on either side. The foreign key field is taken from the side where the line
            // class sits.
            var relazioni = estensione.Relazioni.Where(r => r.Cardinalita == "3" && (r.Origine == nome || r.Destinazione == nome));
            foreach (Relazione relazione in relazioni)
            {
                string nomeTabellaRel = relazione.Tabella;
                string nomeCampoVecchioIDE = (relazione.Origine == nome ? relazione.FKOrigine : relazione.FKDestinazione);
                string classeOpposta = (relazione.Origine == nome ? relazione.Destinazione : relazione.Origine); //Nome dell'altra tabella proprietaria del PK
                bool isAggregante = estensione.Aggregazione.Any(r => r.ClasseAggregata == nome && r.ClasseAggregante == classeOpposta);
                ITable tabellaRel = UiUtils.get_standalone_table(ws, nomeTabellaRel);
                // A relation table that is not found in the line's workspace is skipped.
                if (tabellaRel == null) continue;

                string query = string.Format("{0} IN ('{1}')", nomeCampoVecchioIDE, string.Join("','", vecchiIDE.Select(v => EscapeApici(v)).ToArray()));
                int iLink = tabellaRel.FindField(nomeCampoVecchioIDE);

                AggiornaRigheEdEliminaDuplicati(nomeCampoVecchioIDE, ID_E, query, tabellaRel);
            }
        }

        /// <summary>
        /// Rows holding an old key and rows already holding the kept key are both read before
        /// anything is updated. The old rows are then given the kept key, both sets are pooled, and
        /// rows equal in every compared field are deleted. Example: (old, X=5) and (new, X=5) both
        /// end up as new with X=5, and only the first one found, the updated old row, survives.
        /// </summary>
        private void AggiornaRigheEdEliminaDuplicati(string CampoChiave, string ID_E, string QueryVecchieRighe, ITable tabella)
        {
            IQueryFilter filtroVecchieRighe = new QueryFilterClass() { WhereClause = QueryVecchieRighe };
            var listaVecchieRighe = tabella.SearchIter(filtroVecchieRighe).ToList();
            // Prelevo le righe con il nuovo ID
            filtroVecchieRighe.WhereClause = string.Format("{0} = '{1}'", CampoChiave, EscapeApici(ID_E));
            var listaNuoveRighe = tabella.SearchIter(filtroVecchieRighe).ToList();
            filtroVecchieRighe = null;

            var minIndex = tabella.FindField(CampoChiave);
            // vecchie righe
            AggiornaRighe(listaVecchieRighe, minIndex, ID_E);
            // metto insieme righe vecchie e righe nuove
            listaVecchieRighe.AddRange(listaNuoveRighe);
            // cancello eventuali righe duplicate
            CancellaRigheDuplicate(listaVecchieRighe, minIndex);
        }

        private void AggiornaFonti(IFeature linea, string ID_E, string TY_E, List<string> vecchiIDE)
        {
            IDataset dataset = (IDataset)linea.Class;
            string nome = dataset.Name;
            IWorkspace ws = dataset.Workspace;

            ITable tabellaFonte = null;
            // Classes whose name ends with the renamed-class suffix keep their source rows in the
            // _RID table.
            if (nome.EndsWith (Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
                tabellaFonte = UiUtils.get_standalone_table(ws, "ISTANZA_FONTE_AS_RID");
            else
                tabellaFonte = UiUtils.get_standalone_table(ws, "ISTANZA_FONTE_AS");

            string elencoIDE = string.Join("','", vecchiIDE.Select(v => EscapeApici(v)).ToArray());
            // Only source rows whose TY_E matches the kept feature are moved.
            string condizione = string.Format("ID_E IN ('{0}') AND TY_E = '{1}'", elencoIDE, EscapeApici(TY_E));
            AggiornaRigheEdEliminaDuplicati("ID_E", ID_E, condizione, tabellaFonte);
        }

        /// <summary>
        /// Aggiorna le tabelle con la relazione 1:N
        /// </summary>
        /// <param name="lineaSelezionata"></param>
        /// <param name="ID_E"></param>
        /// <param name="vecchiIDE"></param>
        private void AggiornaRelazioniAlfanumeriche1N(IFeature lineaSelezionata, string ID_E, IEnumerable<string> vecchiIDE)
        {
            // Handles the 1:N relations where the line class is the origin. Destinations found as
            // a feature layer in the focus map are not handled here; only standalone tables in the
            // line's workspace are updated.
            IFeatureClass pFCLinea = (IFeatureClass)lineaSelezionata.Class;
            string nome = UiUtils.GetNome(pFCLinea);
            var ref1N = estensione.Relazioni.Where(r => r.Origine == nome && r.Cardinalita != "3");
            foreach (var relazione in ref1N)
            {
                IFeatureLayer figlio = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, relazione.Destinazione);
                if (figlio == null)
                {
                    ITable tabellaRel = UiUtils.get_standalone_table(((IDataset)pFCLinea).Workspace, relazione.Destinazione);
                    if (tabellaRel == null) continue;

                    // Ottengo il valore del campo che definisce la relazione sulla Feature Class
                    int primaryKeyIDX = pFCLinea.Fields.FindField(relazione.PKOrigine);
                    // Relations whose primary key field is missing from the line class are
                    // skipped.
                    if (primaryKeyIDX < 0) continue;

                    //filtro sulle righe che hanno il foreign key a vecchi valori
                    string elencoIDE = string.Join("','", vecchiIDE.Select(v => EscapeApici(v)).ToArray());
                    string condizione = string.Format("{0} IN ('{1}')", relazione.FKOrigine, elencoIDE);

                    AggiornaRigheEdEliminaDuplicati(relazione.FKOrigine, ID_E, condizione, tabellaRel);
                }
                figlio = null;
            }
            pFCLinea = null;
        }

        /// <summary>
        /// Distinct keeps the first row of each key, in list order, so the updated old rows win
        /// over rows that already held the kept key. Except then removes those kept rows by
        /// reference, and every other row is deleted.
        /// </summary>
        private void CancellaRigheDuplicate(List<IRow> listaVecchieRighe, int iLink)
        {
            //trovo le duplicate
            // elimino le duplicate
            IEnumerable<RigaDaConfrontare> righeDaConfrontare = listaVecchieRighe.Select(r => new RigaDaConfrontare() { Riga = r, IndiceChiave = iLink });
            IEnumerable<RigaDaConfrontare> distinctRows = righeDaConfrontare.Distinct();
            IEnumerable<IRow> daEliminare = righeDaConfrontare.Select(t => t.Riga).Except(distinctRows.Select(u => u.Riga));
            foreach (var r in daEliminare)
            {
                r.Delete();
            }
        }

        /// <summary>
        /// The key is written by field index, and each row is stored on its own.
        /// </summary>
        private void AggiornaRighe(List<IRow> listaRighe, int iLink, string ID_E)
        {
            foreach (IRow r in listaRighe)
            {
                r.set_Value(iLink, ID_E);
                r.Store();
            }
        }

        private void AggiornaShapeModificata(IFeature lineaSelezionata, IGeometry nuovaGeometria)
        {
            lineaSelezionata.Shape = nuovaGeometria;
            lineaSelezionata.Store();
        }

        /// <summary>
        /// Cancella le linee che non sono state selezionate dall'utente
        /// </summary>
        /// <param name="lineeSelezionate"></param>
        /// <param name="lineaSelezionata"></param>
        private void CancellaLineeNonSelezionate(IEnumerable<IFeature> lineeSelezionate, IFeature lineaSelezionata)
        {
            // Every selected feature whose OID differs from the kept one is deleted, and the kept
            // feature itself is never deleted.
            foreach (IFeature f in lineeSelezionate.Where(l => l.OID != lineaSelezionata.OID))
            {
                f.Delete();
            }
        }

        /// <summary>
        /// Restituisce la linea da fondere che l'utente ha selezionato dal form
        /// </summary>
        /// <param name="lineeSelezionate"></param>
        /// <returns></returns>
        private IFeature SelezionaFeatureDaMantenere(List<IFeature> lineeSelezionate)
        {
            // Cancel returns null, which aborts the merge. Any other result returns the feature
            // the form reports. The form is disposed when the using block ends.
            using (frmSelezionaFeature selezionaFeature = new frmSelezionaFeature(lineeSelezionate))
            {
                selezionaFeature.HookActions = actions;
                if (selezionaFeature.ShowDialog(UiUtils.ArcMapWindow) == System.Windows.Forms.DialogResult.Cancel)
                    return null;
                else
                    return selezionaFeature.FeatureSelezionata;
            }
        }

        /// <summary>
        /// Verifica se l'unione non è composta da una sola geometria
        /// </summary>
        /// <param name="unione"></param>
        /// <returns></returns>
        private bool GeometrieDisgiunte(IGeometry unione)
        {
            // A polyline union is a collection of paths, and any count other than exactly one is
            // treated as disjoint.
            var collection = unione as IGeometryCollection;
            return collection.GeometryCount != 1;
        }

        /// <summary>
        /// Ottiene un poligono di una geometria
        /// </summary>
        /// <param name="geometria"></param>
        /// <returns></returns>
        private IGeometry CaricaBuffer(IGeometry geometria)
        {
            IGeometry buffer = null;
            try
            {
                // A fixed distance of 0.01 in the geometry's own units, which is 1 cm only when
                // those units are meters.
                double buffer_x = 0.01; // 1 cm in coord. reali
                ITopologicalOperator pTopOper = geometria as ITopologicalOperator;
                buffer = pTopOper.Buffer(buffer_x);
                pTopOper = null;
            }
            catch (Exception exc)
            {
                // On failure the error is logged and null is returned.
                UiUtils.log_error("Errore creazione buffer", exc);
            }
            return buffer;
        }

        /// <summary>
        /// Effettua il merge di un elenco di feature
        /// </summary>
        /// <param name="elementiDaFondere"></param>
        /// <returns></returns>
        private IGeometry UnionGeometrie(IEnumerable<IFeature> elementiDaFondere)
        {
            IGeometry unione = null;
            try
            {
                object missing = Type.Missing;
                // Every shape goes into a GeometryBag, and ConstructUnion then builds one polyline
                // from the bag.
                IGeometryCollection pGeometryCollection = new GeometryBag();
                foreach (IFeature feature in elementiDaFondere)
                {
                    pGeometryCollection.AddGeometry(feature.Shape, ref missing, ref missing);
                }

                // The polyline is created before the union. If ConstructUnion throws, an empty
                // polyline is returned; if filling the bag throws, null is returned.
                unione = new Polyline();
                ITopologicalOperator topOp = unione as ITopologicalOperator;
                topOp.ConstructUnion(pGeometryCollection as IEnumGeometry);
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di union tra geometrie", exc);
            }

            return unione;
        }

        private static string EscapeApici(string valore)
        {
            // Doubles single quotes for SQL string literals, so l'asse becomes l''asse. Null stays
            // null, and string.Format then renders it as an empty string.
            return valore == null ? null : valore.Replace("'", "''");
        }

        private void RefreshMap()
        {
            UiUtils.refresh_view(ArcMap.Document);
        }

        protected override void OnUpdate()
        {
            // All three conditions must hold: the extension is enabled, an edit session is open,
            // and a current proposal exists whose state is not Chiusa. Each check runs only when
            // the previous one passed.
            bool enabled = estensione.State == ExtensionState.Enabled;
            if (enabled)
                enabled = ArcMap.Editor.EditState == esriEditState.esriStateEditing;
            if (enabled)
                enabled = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;
            base.Enabled = enabled;
        }

        /// <summary>
        /// classe di supporto per le clausole distinct e except
        /// </summary>
        private class RigaDaConfrontare
        {
            /// <summary>
            /// Index of the field left out of Chiave, normally the key field being rewritten. A
            /// value of -1 leaves no field out by index.
            /// </summary>
            public int IndiceChiave { get; set; }
            public IRow Riga { get; set; }

            /// <summary>
            /// restituisce una stringa concatenata di tutti i valori di tutti i campi escluso il chiave
            /// </summary>
            public string Chiave
            {
                get
                {
                    StringBuilder chiave = new StringBuilder();

                    // The OID, shape, length and area fields are left out, together with the fixed
                    // list of bookkeeping fields below, so rows that differ only in these still
                    // count as duplicates.
                    string sOID = Riga.Table.OIDFieldName;
                    string sShape = string.Empty;
                    string sLength = string.Empty;
                    string sArea = string.Empty;

                    if (Riga.Table is IFeatureClass)
                    {
                        IFeatureClass fc = Riga.Table as IFeatureClass;
                        sShape = fc.ShapeFieldName;
                        sLength = (fc.LengthField != null ? fc.LengthField.Name : string.Empty);
                        sArea = (fc.AreaField != null ? fc.AreaField.Name : string.Empty);
                    }
                    //
                    string[] daEscludere = new string[] { sShape, sLength, sArea, sOID, "DT_CREAZ", "DT_MODIF", "TP_MODIF", "FONTE_PRIN" };
                    for (int i = 0; i < Riga.Fields.FieldCount; i++)
                    {
                        IField f = Riga.Fields.Field[i];
                        if (daEscludere.Contains(f.Name)) continue;
                        if (i == IndiceChiave) continue;
                        // Values are formatted as text and joined with "_". Example: NOME "Via"
                        // and TIPO 3, with the key field skipped, give "Via_3". Null values become
                        // empty text.
                        string sValore = string.Format("{0}", Riga.Value[i]);
                        if (chiave.Length > 0)
                            chiave.Append("_");
                        chiave.Append(sValore);
                        f = null;
                    }

                    return chiave.ToString();
                }
            }

            public override int GetHashCode()
            {
                // Equal key strings give equal hash codes, and Distinct uses this to bucket the
                // rows.
                return Chiave.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                // Two wrappers count as equal when their key hashes match, and this is what makes
                // Distinct drop rows with the same field values.
                return GetHashCode() == (obj as RigaDaConfrontare).GetHashCode();
            }

        }
    }
}
