using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_AggiornaGeometrieAggregate : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        /// <summary>
        /// nome tabella in cui sono riporatl le modifiche fatte agli elementi delle tabelle dello schema
        /// </summary>
        private const string NomeTabellaOperazioni = "OPERAZIONI_PROPOSTE";

        // estensione
        private AddInExtension_EditorDBTopo estensione = null;

        private ESRI.ArcGIS.Editor.IEditor editor = null;

        private Loggatore logger;

        /// <summary>
        /// lista degli elementi di cui è stato aggiornato correttamente l'aggregato
        /// </summary>
        private List<ElementoAggregato> elementiAggiornatiCorrettamente;

        /// <summary>
        /// lista degli elementi di cui non è stato aggiornato l'aggregato
        /// </summary>
        private List<ElementoAggregato> elementiNonAggiornati;

        /// <summary>
        /// default constructor
        /// </summary>
        public AddInButton_AggiornaGeometrieAggregate()
        {
            try
            {
                // If this lookup fails, the fields stay null and later calls to OnUpdate or
                // OnClick will throw.
                estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                editor = ArcMap.Editor;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("AddInButton_AggiornaGeometrieAggregate.AddInButton_AggiornaGeometrieAggregate: Errore di inizializzazione bottone", exc);
                return;
            }

        }

        /// <summary>
        /// Occurs when this button is clicked
        /// </summary>
        protected override void OnClick()
        {
            bool operazioneAperta = false;
            try
            {
                DialogResult confermaAvvioAggiornamento = MessageBox.Show("Tutte le geometrie aggregate che risultano soggette a modifica verrano automaticamente aggiornate.\n\nVuoi continuare ?", "Info", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Any answer other than No (only Yes is possible here) continues.
                if (confermaAvvioAggiornamento == DialogResult.No) return;

                using (frmCaricamento form = new frmCaricamento("Aggiornamento in corso..."))
                {
                    UiUtils.SettaFinestra(form, ArcMap.Application);
                    form.Show();
                    // Pumps the message loop so the progress form is drawn before the long
                    // synchronous work blocks the UI thread.
                    System.Windows.Forms.Application.DoEvents();

                    var elementiModificati = GetElementiModificati();
                    if (!elementiModificati.Any())
                    {
                        // Returns before Inizializza, so the log file is not created or
                        // overwritten when there is nothing to do.
                        MessageBox.Show("Non sono stati trovati elementi modificati che fanno parte di aggregazioni");
                        return;
                    }

                    // inizializzazione variabili e logger
                    Inizializza();

                    logger.Logga("--------Aggregazione automatica------");
                    logger.Logga("Ricerca elementi aggregati da aggiornare.");

                    var elementiDaAggiornare = GetElementiAggregatiDaAggiornare(elementiModificati);

                    logger.Logga("Inizio elaborazione elementi aggregati da aggiornare.");

                    // A single edit operation wraps the whole cascade, so the user can undo every
                    // recomputed geometry as one step.
                    editor.StartOperation();
                    operazioneAperta = true;

                    // faccio l'update di ogni elemento aggregato che ne risulta coinvolto dopo l'aggiornamento dell'elemento aggregante
                    elementiDaAggiornare.ToList().ForEach(elementoAggregato => AggiornaElementoAggregato(elementoAggregato));

                    logger.Logga($"Elementi aggiornati: {elementiAggiornatiCorrettamente.Count}");

                    // Stopped before the failed elements are selected and the message shown, so
                    // selection changes are not part of the undoable operation.
                    editor.StopOperation("Aggiornamento features aggregate");
                    operazioneAperta = false;

                    logger.Logga("Fine elaborazione elementi aggregati.");

                    // Must follow the processing, since it reads elementiNonAggiornati, and
                    // Inizializza cleared the map earlier so only this run's failures end up
                    // selected.
                    SelezionaElementiNonAggiornati();

                    string msg = string.Empty;
                    // msg di fine operazione
                    if (elementiAggiornatiCorrettamente.Count == 0)
                    {
                        if (elementiNonAggiornati.Count == 0)
                            msg = $"Elaborazione completata.\n\nNessun elemento aggregato necessita di aggiornamento della geometria.";
                        else
                            msg = $"Elaborazione completata.\n\nNessun elemento aggregato è stato aggiornato.\n\n{elementiNonAggiornati.Count} elementi non sono stati aggiornati a causa di errori, sono selezionati in mappa.";
                    }
                    else
                    {
                        string report = ReportAggiornamenti();
                        if (elementiNonAggiornati.Count == 0)
                            msg = $"Elaborazione completata.\n\nSono stati aggiornati i seguenti elementi:\n{report}";
                        else
                            msg = $"Elaborazione completata.\n\nSono stati aggiornati i seguenti elementi:\n{report}\n\n{elementiNonAggiornati.Count} elementi non sono stati aggiornati a causa di errori, sono selezionati in mappa.";
                    }
                    // Every outcome message ends with the same question. The log is opened only on
                    // Yes.
                    DialogResult apriFileLog = MessageBox.Show(msg + "\n\nVuoi consultare il file di log ?", "Info", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (apriFileLog == DialogResult.Yes)
                        ApriFileDiLog();
                }
            }
            catch (Exception exc)
            {
                // Any exception escaping the batch aborts the operation if it is still open, rolling
                // back every geometry already stored in this run.
                if (operazioneAperta)
                    editor.AbortOperation();
                UiUtils.log_error("AddInButton_AggiornaGeometrieAggregate.OnClick: Errore inaspettato", exc);
            }

            // Runs on every path, including the early returns inside the using block and after an
            // exception.
            UiUtils.refresh_view(ArcMap.Document);
        }        

        #region private methods

        private void Inizializza()
        {
            UiUtils.clear_selection(ArcMap.Document.FocusMap);
            elementiAggiornatiCorrettamente = new List<ElementoAggregato>();
            elementiNonAggiornati = new List<ElementoAggregato>();

            // The same path is rebuilt in ApriFileDiLog. Both must stay in sync, or the log
            // offered to the user will not be the one just written.
            var pathLog = Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, "Aggiorna_Geometrie_Aggregate.log");
            logger = new Loggatore(pathLog);
        }

        protected override void OnUpdate()
        {
            // Enabled only when all three hold: the extension is enabled, an edit session is
            // active, and there is a current proposal that is not closed.
            bool enabled = (estensione.State == ExtensionState.Enabled);
            if (enabled)
                enabled = editor.EditState == esriEditState.esriStateEditing;
            if (enabled)
                enabled = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;

            Enabled = enabled;
        }
                
        /// <summary>
        /// ottiene la lista di elementi che necessitano di essere aggiornati in quanto aggregati
        /// </summary>
        /// <param name="elementiModificati">elementi modificati dall'utente</param>
        /// <param name="verificaSoloModificati">se true vengono considerate solo le aggregazioni di tipo modificate</param>
        /// <returns>lista di elementi da aggiornare, con relativo relativo layer in cui sono contenuti ed il campo che ne fa da identificativo </returns>
        private IEnumerable<ElementoAggregato> GetElementiAggregatiDaAggiornare(IEnumerable<ElementoModificato> elementiModificati, bool verificaSoloModificati = false)
        {
            IWorkspace workspace = GetWorkspacePropostaCorrente();

            // lista degli elementi da aggiornare
            var elementiAggregati = new List<ElementoAggregato>();

            // sulla base dell'aggregazione delle entità verifico la lista degli elementi modificati che sono aggreganti
            foreach (var aggregazione in estensione.Aggregazione)
            {
                // verificaSoloModificati is true only in the cascade. There, "Nessuna" and "Tutti"
                // aggregations are ignored and only "Modificate" ones are evaluated.
                if (!verificaSoloModificati)
                {
                    if (aggregazione.AggiornaAggregazioni == AggiornaAggregazioni.Nessuna)
                    {
                        // se esiste un aggregazione di tipo nessuna-tutte per la tipologia in questione salto
                        continue;
                    }

                    // "Tutti" queues every feature of the aggregated class, whatever was edited.
                    // Duplicates are detected by the pair Id_E + class.
                    if (aggregazione.AggiornaAggregazioni == AggiornaAggregazioni.Tutti)
                    {
                        // aggiungo tutti gli elementi che sono soggetti a questo tipo di aggregazione
                        IFeatureClass fc = UiUtils.get_feature_class(workspace, aggregazione.ClasseAggregata);
                        if (fc != null)
                        {
                            var elementi = fc.SearchIter();
                            foreach (var elemento in elementi)
                            {
                                var identificativo = elemento.getValue<string>("ID_E");
                                var classe = aggregazione.ClasseAggregata;
                                bool esistente = elementiAggregati.Any(elem => elem.Id_E == identificativo && elem.Classe == classe);
                                if (!esistente)
                                {
                                    elementiAggregati.Add(new ElementoAggregato(identificativo, classe, "ID_E", aggregazione));
                                }
                            }
                        }                        
                    }
                }                

                // For "Modificate", an aggregate is queued only when one of its aggregating parts
                // appears among the edited elements.
                if (aggregazione.AggiornaAggregazioni == AggiornaAggregazioni.Modificate)
                {
                    // aggiono tutti gli elementi delle aggregazioni di tipo modiifcate-tutte o modiifcate-nessuna
                    var elementiAggreganti = elementiModificati.Where(elem => elem.Classe == aggregazione.ClasseAggregante).ToList();
                    foreach(var elemento in elementiAggreganti)
                    {
                        var elementiAggregatiDaElAggiornato = GetFeaturesAggregate(elemento, aggregazione);
                        foreach (var featureAggregata in elementiAggregatiDaElAggiornato)
                        {
                            bool esistente = elementiAggregati.Any(elem => elem.Id_E == featureAggregata.Id_E && elem.Classe == featureAggregata.Classe);
                            // An aggregate reached from several edited parts is kept once, and
                            // every part that reached it is accumulated in
                            // ElementiAggregantiModificati.
                            if (esistente)
                            {
                                // se già presente aggiungo l'elemento aggregante che l'ha intercettato tra quelli da cui riselezionare quelli aggregati
                                var elementoAggregatoInLista = elementiAggregati.FirstOrDefault(elem => elem.Id_E == featureAggregata.Id_E && elem.Classe == featureAggregata.Classe);
                                elementoAggregatoInLista.ElementiAggregantiModificati.Add(elemento);
                            }
                            else
                            {
                                // se non trovato lo aggiungo 
                                featureAggregata.ElementiAggregantiModificati.Add(elemento);
                                elementiAggregati.Add(featureAggregata);
                            }
                        }
                    }

                    // se l'aggiornamento è su aggregazioni di tipo modifiche-tutte aggiungo anche la feature originale
                    var elementiDaAggiungere = elementiModificati.Where(elem => elem.Classe == aggregazione.ClasseAggregata).ToList();
                    elementiDaAggiungere.ForEach(elem =>
                    {
                        // aggiungo l'elemento originale dalla quale valutare se aggiornare la relativa aggregazione se di tipo modifiche-tutte
                        var elementoAggregatoInLista = new ElementoAggregato(elem.Id_E, elem.Classe, "ID_E", aggregazione);
                        var esisteInElementiAggregati = elementiAggregati.Any(aggr => aggr.Id_E == elementoAggregatoInLista.Id_E && elem.Classe == elementoAggregatoInLista.Classe);
                        if (!esisteInElementiAggregati)
                        {
                            elementiAggregati.Add(elementoAggregatoInLista);
                        }
                    });
                }
            }

            // Entries with a null or empty Id_E are dropped. They can come from a missing ID_E
            // value or from a foreign key that could not be resolved.
            var result = elementiAggregati.Where(el => !string.IsNullOrEmpty(el.Id_E)).ToList();
            return result;
        }

        /// <summary>
        /// ottiene gli elementi che sono stati modificati dall'utente
        /// </summary>
        /// <returns>lista degli elementi modificati</returns>
        private IEnumerable<ElementoModificato> GetElementiModificati()
        {
            var elementiModificati = new List<ElementoModificato>();

            IWorkspace workspace = GetWorkspacePropostaCorrente();
            IFeatureClass fc = UiUtils.get_feature_class(workspace, NomeTabellaOperazioni);
            // Every row of the operations table is read, whatever its AZIONE value. The operation
            // code is carried along but not used for filtering.
            var elementi = fc.SearchIter();
            foreach (var elemento in elementi)
            {
                var id_e = elemento.getValue<string>("ID_E");
                var classe = elemento.getValue<string>("CLASSE");
                var id_e_2 = elemento.getValue<string>("ID_E_2"); // identificativo del secondo elemento
                var operazione = elemento.getValue<string>("AZIONE");

                // A row without ID_E_2 describes a single element. A row with ID_E_2 describes a
                // relationship change between two elements.
                if (string.IsNullOrEmpty(id_e_2))
                {
                    // impostazione elemento modificato
                    elementiModificati.Add(new ElementoModificato()
                    {
                        Classe = classe,
                        Id_E = id_e,
                        Operazione = operazione
                    });
                    continue;
                }

                // se operazione sulla relazione tra due classi
                var relazione = estensione.Relazioni.FirstOrDefault(rel => rel.Tabella == classe);
                var mappaLog = estensione.LogFieldsMapping.FirstOrDefault(map => map.Table == classe);

                var id_e_padre = id_e;
                var id_e_figlio = id_e_2;
                if (relazione != null)
                {
                    if (mappaLog != null)
                    {
                        // By default ID_E is the parent (origin) and ID_E_2 the child. When the
                        // log mapping stores the origin foreign key in the ID_E_2 column, the two
                        // are swapped. Example: ID_E = "B", ID_E_2 = "A" with FKOrigine equal to
                        // IdE2 gives parent "A", child "B".
                        if (relazione.FKOrigine == mappaLog.IdE2)
                        {
                            id_e_padre = id_e_2;
                            id_e_figlio = id_e;
                        }
                    }

                    // impostazione elementi modificati
                    elementiModificati.Add(new ElementoModificato()
                    {
                        Classe = relazione.Origine,
                        Id_E = id_e_padre,
                        Operazione = operazione
                    });
                    elementiModificati.Add(new ElementoModificato()
                    {
                        Classe = relazione.Destinazione,
                        Id_E = id_e_figlio,
                        Operazione = operazione
                    });
                }
            }

            return elementiModificati;
        }

        /// <summary>
        /// aggiornamento dellla geometria di un elemento aggregato
        /// </summary>
        /// <param name="elementoAggregato">elemento aggregato di cui aggiornare l'aggregazione</param>
        private void AggiornaElementoAggregato(ElementoAggregato elementoAggregato)
        {
            ESRI.ArcGIS.Carto.IFeatureLayer featureLayerElementiAggreganti = null;
            IWorkspace workspace = GetWorkspacePropostaCorrente();

            try
            {
                // la feature di cui aggiornare la geometria aggregata
                IFeature featureAggregata = GetFeatureDaTabella(elementoAggregato.Classe, elementoAggregato.Id_E, elementoAggregato.NomeCampoIdentificativo, workspace);
                // A missing feature is logged but not added to elementiNonAggiornati, so it is not
                // selected or counted as failed.
                if (featureAggregata == null)
                {
                    logger.Logga($"La feature con ID_E {elementoAggregato.Id_E} non è stata trovata nella feature class {elementoAggregato.Classe}");
                    return;
                }

                // layer da cui ricavare i vertici per l'aggiornamento dell'aggregazione
                var aggregatoPrincipale = elementoAggregato.Aggregazione;
                featureLayerElementiAggreganti = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, aggregatoPrincipale.ClasseAggregante);
                // If the aggregating class has no layer in the focus map, nothing is done and
                // nothing is logged for this element.
                if (featureLayerElementiAggreganti != null)
                {
                    var count = SelezionaElementiAggreganti(featureAggregata, featureLayerElementiAggreganti, aggregatoPrincipale);
                    // Zero also covers the configuration cases where SelezionaElementiAggreganti
                    // finds no relationship or more than one; all of these are reported as "parts
                    // not found".
                    if (count <= 0)
                    {
                        logger.Logga($"ATTENZIONE: La feature con ID_E {elementoAggregato.Id_E}, feature class {elementoAggregato.Classe}, non è stata aggiornata in quanto non sono stati trovati gli elementi aggreganti.");
                        elementiNonAggiornati.Add(elementoAggregato);
                        return;
                    }

                    bool aggiornamentoEseguito = AggiornaAggregazione(featureAggregata, featureLayerElementiAggreganti, aggregatoPrincipale);
                    if (aggiornamentoEseguito)
                    {
                        // verifico se questo aggregato è a sua volta aggregante
                        logger.Logga($"La feature con ID_E {elementoAggregato.Id_E}, feature class {elementoAggregato.Classe}, è stata elaborata correttamente.");

                        var elementoModificato = new ElementoModificato() {
                            Id_E = elementoAggregato.Id_E,
                            Classe = elementoAggregato.Classe,
                            Operazione = "M"
                        };
                        // Recomputing this aggregate counts as a modification ("M") of its own
                        // class, so the aggregates above it are found and rebuilt recursively,
                        // cascading up through nested aggregations. Passing
                        // verificaSoloModificati: true skips the "Tutti" and "Nessuna" branches,
                        // so only "Modificate" aggregations are followed, and the element's own
                        // Id_E is filtered out so it does not reprocess itself.
                        var elementiDaAggregareAncora = GetElementiAggregatiDaAggiornare(new List<ElementoModificato>() { elementoModificato }, verificaSoloModificati: true).Where(elem => !string.IsNullOrEmpty(elem.Id_E) && elem.Id_E != elementoAggregato.Id_E).ToList();

                        // se esistono elementi che devono essere aggiornati a causa del nuovo aggregato eseguo il loro aggiornamento
                        if (elementiDaAggregareAncora.Any())
                        {
                            // Each nested call selects on its own aggregating layer and clears
                            // that selection in its finally block. The union for this element has
                            // already been stored, so the nested selections no longer affect it.
                            elementiDaAggregareAncora.ToList().ForEach(elem => AggiornaElementoAggregato(elem));                            
                        }

                        // The element is recorded as updated only after its nested aggregates have
                        // been processed, so during the cascade parents are added before children.
                        elementiAggiornatiCorrettamente.Add(elementoAggregato);
                    }
                    else
                    {
                        logger.Logga($"La feature con ID_E {elementoAggregato.Id_E}, feature class {elementoAggregato.Classe}, non è stata aggiornata in quanto la geometria non risulta modificata.");
                    }
                }
                
            }
            catch (Exception exc)
            {
                // A failure here is isolated to this element: it is logged and marked failed, and
                // the loop in OnClick continues with the next one.
                UiUtils.log_error("AddInButton_AggiornaGeometrieAggregate.AggiornaGeomtriaAggregata: Errore inaspettato nell'aggiornamento dell'aggregazione", exc);
                logger.Logga($"La feature con ID_E {elementoAggregato.Id_E}, feature class {elementoAggregato.Classe}, non è stata aggiornata a causa di un errore di elaborazione.");
                elementiNonAggiornati.Add(elementoAggregato);
            }
            finally
            {
                // The selection on the aggregating layer is what UnionGeometrie reads. It is
                // cleared on every exit path (success, early return, exception) so the next
                // element starts from an empty selection and does not merge parts from the
                // previous one.
                workspace = null;
                // pulisco il selection set prima di passare alla prossima elaborazione
                if(featureLayerElementiAggreganti != null)
                {
                    IFeatureSelection selezioneElementiAggreganti = featureLayerElementiAggreganti as IFeatureSelection;
                    selezioneElementiAggreganti.Clear();
                }                
            }
        }

        /// <summary>
        /// ottiene tutti gli elementi aggregati in relazione 1-N da un elemento modificato
        /// </summary>
        /// <param name="featureAggregante">elemento modificato dall'utente</param>
        /// <param name="aggregazione">aggregazione tra le due classi</param>
        /// <returns></returns>
        private IEnumerable<ElementoAggregato> GetFeaturesAggregate(ElementoModificato featureAggregante, Aggregate aggregazione)
        {
            var elementiAggregati = new List<ElementoAggregato>();

            // Only the relationship whose origin is the aggregated class and whose destination is
            // the aggregating class is considered. If none exists, the list is empty.
            var relazione = estensione.Relazioni.FirstOrDefault(rel => rel.Origine == aggregazione.ClasseAggregata && rel.Destinazione == aggregazione.ClasseAggregante);
            if (relazione != null)
            {
                IWorkspace workspace = GetWorkspacePropostaCorrente();

                // Any cardinality other than "3" yields at most one aggregate, the parent
                // referenced by the edited part. "3" is handled below through the link table.
                if (relazione.Cardinalita != "3")
                {
                    var id_e = featureAggregante.Id_E;
                    // se il campo del layer origine sul quale sto facendo la verifica non è quello sul quale ho la chiave primariia,
                    // allora mi recupero l'id_e dall'elemento del layer destinazione. ES: VERIFICO ACQUE ELE PER AGGREGAZIONI CON IDR,
                    // SE ACQUEELE MODIFICATA SU IDR ALLORA:
                    // - recupero l'idr dall' elemento
                    // - riciclo gli elementi che hanno id_e = id_e del code_idr del link modificato
                    if (relazione.FKOrigine != "ID_E")
                    {
                        IFeatureClass featureClassDestinazione = UiUtils.get_feature_class(workspace, relazione.Destinazione);
                        if (featureClassDestinazione != null)
                        {
                            string valoreChiavePrimaria = featureAggregante.Id_E;

                            QueryFilterClass queryFilter = new QueryFilterClass();
                            queryFilter.WhereClause = $"{relazione.PKOrigine} = '{EscapeValore(valoreChiavePrimaria)}'";
                            var featureDestinazione = featureClassDestinazione.SearchIter(queryFilter).ToList().FirstOrDefault();
                            queryFilter = null;

                            // If no destination row matches, the edited element's own Id_E is used
                            // as the key.
                            id_e = featureDestinazione != null ? featureDestinazione.getValue<string>(relazione.FKOrigine) : featureAggregante.Id_E;
                        }
                    }

                    // The aggregate is later looked up by PKOrigine, not ID_E, so the identifier
                    // field stored here must match the key read above.
                    var elementoAggregato = new ElementoAggregato(id_e, aggregazione.ClasseAggregata, relazione.PKOrigine, aggregazione);

                    elementiAggregati.Add(elementoAggregato);
                }
                else
                {
                    // verifico se sono presenti elementi da aggiornare di tipo N-N
                    ITable tabellaRelazioniNM = UiUtils.get_standalone_table(workspace, relazione.Tabella);
                    if (tabellaRelazioniNM != null)
                    {
                        // The edited element is the destination side, so the link table is filtered
                        // on FKDestinazione and the aggregates are read from FKOrigine.
                        var nomeCampoFiltro = relazione.FKDestinazione;
                        var nomeCampoAggregato = relazione.FKOrigine;
                        var nomeCampoPK = relazione.PKOrigine;
                        var valoreCampoPK = featureAggregante.Id_E;

                        QueryFilterClass queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = $"{nomeCampoFiltro} = '{EscapeValore(valoreCampoPK)}'";
                        var records = tabellaRelazioniNM.SearchIter(queryFilter).ToList();
                        queryFilter = null;

                        foreach (var record in records)
                        {
                            var valoreAggregato = record.getValue<string>(nomeCampoAggregato);
                            // Every link row yields one aggregate. Duplicates are collapsed later
                            // by the caller.
                            var elementoAggregato = new ElementoAggregato(valoreAggregato, aggregazione.ClasseAggregata, nomeCampoPK, aggregazione);


                            elementiAggregati.Add(elementoAggregato);
                        }
                    }
                    tabellaRelazioniNM = null;
                }

                workspace = null;
            }

            return elementiAggregati;            
        }

        /// <summary>
        /// selezione degli elementi aggreganti di un elemento aggregato
        /// </summary>
        /// <param name="featureAggregata">feture di cui aggiornare la geometria sulla base degli elementi aggreganti</param>
        /// <param name="layerElementiAggreganti">layer in cui sono contenuti gli elementi aggreganti</param>
        /// <param name="aggregazione">aggregazione tra le due classi</param>
        /// <returns>il numero degli elementi aggreganti trovati per l'aggregato</returns>
        private int SelezionaElementiAggreganti(IFeature featureAggregata, IFeatureLayer layerElementiAggreganti, Aggregate aggregazione)
        {
            try
            {
                if (featureAggregata == null || layerElementiAggreganti == null) return 0;

                // ottengo tutte le relazioni tra le due classi
                var relazioni = estensione.Relazioni.Where(rel => rel.Origine == aggregazione.ClasseAggregata && rel.Destinazione == aggregazione.ClasseAggregante).ToList();
                if (relazioni.Count == 0)
                {
                    UiUtils.log_info($"AddInButton_AggregaGeometrieAggregatoEsistente.SelezionaElementiAggreganti: Nessuna relazione tra le classi {aggregazione.ClasseAggregata} e {aggregazione.ClasseAggregante}");
                    return 0;
                }

                // Ambiguous configurations are not resolved. With two or more relationships
                // between the classes nothing is selected and 0 is returned.
                if (relazioni.Count > 1)
                {
                    // molteplici relazioni tra le due classi
                    UiUtils.log_info($"AddInButton_AggregaGeometrieAggregatoEsistente.SelezionaElementiAggregantiDaFeatureAggregata: Più di una relazione tra le classi {aggregazione.ClasseAggregata} e {aggregazione.ClasseAggregante}");
                    return 0;
                }

                Relazione relazione = relazioni.FirstOrDefault();
                if (relazione.Cardinalita == "3")
                {
                    // sul layer aggancio gli elementi aggreganti
                    SelezionaElementiAggregantiInRelNM(layerElementiAggreganti, featureAggregata, relazione);
                }
                else
                {                    
                    SelezionaElementiAggregantiInRel1N(layerElementiAggreganti, featureAggregata, relazione);
                }

                var fs = layerElementiAggreganti as IFeatureSelection;
                // The return value is the size of the layer selection just built with
                // esriSelectionResultNew, so it counts only this aggregate's parts.
                return fs.SelectionSet.Count;
            }
            finally
            {
                featureAggregata = null;
                layerElementiAggreganti = null;
            }
        }

        /// <summary>
        /// seleziona gli elementi aggreganti dalla feature aggregata per la relazione N-N
        /// l'insieme degli elementi che devono essere selezionalti viene identificata da una tabella
        /// </summary>
        /// <param name="featureLayerElementiAggreganti"></param>
        /// <param name="featAggregata"></param>
        /// <param name="relazione"></param>
        private void SelezionaElementiAggregantiInRelNM(IFeatureLayer featureLayerElementiAggreganti, IFeature featAggregata, Relazione relazione)
        {
            var fClass = featureLayerElementiAggreganti.FeatureClass;

            // ottengo la lista degli elementi aggreganti, identificata dal campo FKDestinazione
            var workspace = ((IDataset)fClass).Workspace;
            var relTable = UiUtils.get_standalone_table(workspace, relazione.Tabella);
            if (relTable != null)
            {
                var iFkOrigine = relTable.Fields.FindField(relazione.FKOrigine);
                var iFkDestinazione = relTable.Fields.FindField(relazione.FKDestinazione);

                var iPkOrigine = featAggregata.Fields.FindField(relazione.PKOrigine);
                var iPkDestinazione = fClass.Fields.FindField(relazione.PKDestinazione);
                if (iPkOrigine >= 0 && iPkDestinazione >= 0 && iFkOrigine >= 0 && iFkDestinazione >= 0)
                {
                    var featureSelection = featureLayerElementiAggreganti as IFeatureSelection;

                    // valore chiave primaria dell'elemento originario
                    var valoreFkOrigine = $"{featAggregata.get_Value(iPkOrigine)}";
                    QueryFilterClass queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = $"{relazione.FKOrigine} = '{EscapeValore(valoreFkOrigine)}'";
                    var records = relTable.SearchIter(queryFilter).ToList();

                    var idElementiAggreganti = new List<string>();
                    records.ForEach(riga => idElementiAggreganti.Add($"'{EscapeValore(riga.getValue<string>(relazione.FKDestinazione))}'"));
                    // With no link rows the selection is not touched. The count in the caller then
                    // relies on it having been cleared beforehand.
                    if (idElementiAggreganti.Any())
                    {
                        // Builds one IN list from the link rows, e.g. rows "A1" and "A2" give
                        // PKDestinazione IN ('A1','A2'). The list has no size limit.
                        queryFilter.WhereClause = $"{relazione.PKDestinazione} IN ({string.Join(",", idElementiAggreganti.ToArray())})";
                        featureSelection.SelectFeatures(queryFilter, esriSelectionResultEnum.esriSelectionResultNew, false);
                    }

                    featureSelection = null;
                    queryFilter = null;
                }
            }

            featAggregata = null;            
            workspace = null;
            fClass = null;
            relTable = null;
        }

        /// <summary>
        /// seleziona gli elementi aggreganti in relazione 1-N
        /// ossia dove ill campo PK dell'elemento aggregato è contenuto in un campo del layer aggregante
        /// </summary>
        /// <param name="featureLayerElementiAggreganti"></param>
        /// <param name="featAggregata"></param>
        /// <param name="relazione"></param>
        private void SelezionaElementiAggregantiInRel1N(IFeatureLayer featureLayerElementiAggreganti, IFeature featAggregata, Relazione relazione)
        {
            var fClass = featureLayerElementiAggreganti.FeatureClass;

            var iPk = featAggregata.Fields.FindField(relazione.PKOrigine);
            var iFk = fClass.Fields.FindField(relazione.FKOrigine);
            if (iPk >= 0 && iFk >= 0)
            {
                // pk - chiave primaria dell'elemento aggregato
                // id_e - valore dell'identificativo della feature aggregata
                // fk - chiave che associa il layer aggregante all'aggregato
                var featureSelection = featureLayerElementiAggreganti as IFeatureSelection;
                var valore = featAggregata.getValue<string>(relazione.PKOrigine);
                // A parent with no key value selects nothing, so its update is reported as "parts
                // not found".
                if (!string.IsNullOrEmpty(valore))
                {
                    QueryFilterClass queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = $"{relazione.FKOrigine} = '{EscapeValore(valore)}'";

                    // The parts are the features of the aggregating layer whose foreign key equals
                    // the parent's key.
                    featureSelection.SelectFeatures(queryFilter, esriSelectionResultEnum.esriSelectionResultNew, false);
                    queryFilter = null;
                }
                featureSelection = null;
            }

            featureLayerElementiAggreganti = null;
            featAggregata = null;
            fClass = null;
        }

        /// <summary>
        /// aggiorna la geometria dell'elemento aggregato sulla base della geometria risultante dall' intersezione degli elementi aggreganti
        /// </summary>
        /// <param name="featureAggragata">elemento aggregato</param>
        /// <param name="layerAggregante">layer delle feature aggreganti</param>
        /// <returns>true se la feature è stata aggiornata, false se non risulta necessario l'aggiornamento</returns>
        private bool AggiornaAggregazione(IFeature featureAggragata, IFeatureLayer layerAggregante, Aggregate relazione)
        {
            bool aggiornata = false;

            IFeatureClass fcAggregante = layerAggregante.FeatureClass;
            IFeatureClass fcAggregata = featureAggragata.Class as IFeatureClass;
            IFeatureSelection fsAggregante = layerAggregante as IFeatureSelection;
            
            IGeometry geometry = UnionGeometrie(fcAggregante, fsAggregante);
            if (geometry != null)
            {
                // A union of lines has no area, so when polyline parts build a polygon aggregate,
                // the lines are buffered into a polygon. The user is prompted for the distance
                // once for every aggregate that needs it.
                if (fcAggregante.ShapeType == esriGeometryType.esriGeometryPolyline && fcAggregata.ShapeType == esriGeometryType.esriGeometryPolygon)
                {
                    // se aggiorno poligoni usando linee calcolo il buffer
                    geometry = CaricaBuffer(geometry);
                }

                // prima di eseguire l'assegnazione della geometria verifico se sono realmente diverse per evitare inutili lavorazioni in fase di aggiornamento dell'elemento aggregato
                var geometrieUguali = UiUtils.GeometrieUguali(geometry, featureAggragata.ShapeCopy);
                if (geometrieUguali)
                    return aggiornata;

                // Store() writes inside the edit operation opened in OnClick, so all changes from
                // one click undo together.
                featureAggragata.Shape = geometry;
                featureAggragata.Store();
                aggiornata = true;
            }

            fcAggregata = null;
            fcAggregante = null;
            featureAggragata = null;

            return aggiornata;
        }

        /// <summary>
        /// esegue la union dei poligoni selezionati nel layer origine
        /// </summary>
        /// <param name="fcOrigine">feature che contiene gli elementi ricavati dall'unione</param>
        /// <param name="selezione">selezioen dei poligoni, tipicamente l'unione fra questi sarà il poligono che verrà assegnato a destinazione</param>
        /// <returns></returns>
        private IGeometry UnionGeometrie(IFeatureClass fcOrigine, IFeatureSelection selezione)
        {
            try
            {
                // creazione di una multipart geom
                IGeometry collection = new GeometryBagClass();
                // The bag takes the spatial reference of the source class so the union is built in
                // that coordinate system.
                collection.SpatialReference = ((IGeoDataset)fcOrigine).SpatialReference;
                IGeometryCollection geometryCollection = collection as IGeometryCollection;

                IEnumIDs enumIDs = selezione.SelectionSet.IDs;
                int id = enumIDs.Next();

                // Get all the required Area geometries
                while (id > 0)
                {
                    IFeature feature = fcOrigine.GetFeature(id);

                    object miss = Type.Missing;
                    // ShapeCopy is added so the union does not alter the features' stored shapes.
                    geometryCollection.AddGeometry(feature.ShapeCopy, ref miss, ref miss);

                    feature = null;

                    id = enumIDs.Next();
                }

                // The enumerator is a COM object and is released at once, so it does not hold the
                // selection set until the garbage collector runs.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumIDs);
                enumIDs = null;

                IGeometry unionGeometry = null;
                // Only polygon and polyline sources are unioned. Any other shape type returns
                // null, and the caller then leaves the feature untouched.
                if (fcOrigine.ShapeType == esriGeometryType.esriGeometryPolygon)
                {
                    ITopologicalOperator unionedPolygon = new PolygonClass();
                    unionedPolygon.ConstructUnion(collection as IEnumGeometry);
                    unionGeometry = (IGeometry)unionedPolygon;
                }
                else if (fcOrigine.ShapeType == esriGeometryType.esriGeometryPolyline)
                {
                    ITopologicalOperator unionedPolygon = new PolylineClass();
                    unionedPolygon.ConstructUnion(collection as IEnumGeometry);
                    unionGeometry = (IGeometry)unionedPolygon;
                }
                
                return unionGeometry;
            }
            catch (Exception exc)
            {
                // A union error is logged and turned into null. The caller then reports the
                // element as "geometry not modified" rather than as failed.
                UiUtils.log_error("Errore di union tra geometrie", exc);

                return null;
            }
        }

        private IGeometry CaricaBuffer(IGeometry geometria)
        {
            IGeometry geometriaHull = null; ;
            try
            {
                double dValore = 0.0;
                // Only a value that parses to a number greater than zero leaves the loop. Cancel,
                // a non-numeric entry, zero or a negative value all reopen the dialog, with "2"
                // (metres) proposed again each time.
                while (dValore <= 0)
                {
                    string valore = "2";
                    if (UiUtils.InputDialog(ArcMap.Application, "Buffer di unione", "Inserisci il valore del buffer in metri", ref valore) == DialogResult.OK)
                    {
                        if (!double.TryParse(valore, out dValore)) dValore = 0;
                    }
                }

                // Lets the UI repaint after the dialog closes, before the buffer is computed.
                System.Windows.Forms.Application.DoEvents();

                ITopologicalOperator top = geometria as ITopologicalOperator;
                // The buffer distance is in the units of the geometry's spatial reference, which
                // the prompt presents as metres.
                geometriaHull = top.Buffer(dValore);


                top = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore creazioen buffer", exc);
                return null;
            }
            
            return geometriaHull;
        }

        /// <summary>
        /// ottiene la il geodatabase della proposta corrente
        /// </summary>
        /// <returns>geodatabase della proposta corrente o null se non è possibile ottenerlo</returns>
        private IWorkspace GetWorkspacePropostaCorrente()
        {
            try
            {
                string nomeGDB = estensione.PropostaCorrente.WorkspaceClassiEdit;
                // Each call opens the proposal's edit geodatabase through the Access workspace
                // factory by ProgID. Any error, including no current proposal, returns null.
                Type Factorytype = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(Factorytype);
                IWorkspace workspace = workspaceFactory.OpenFromFile(nomeGDB, 0);

                // clean up
                workspaceFactory = null;
                Factorytype = null;

                return workspace;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// otteniene una feture da una tabella dato un id
        /// </summary>
        /// <param name="nomeFeatureClass">nome feature class</param>
        /// <param name="identificativo">identificativo univoco dell'elemento</param>
        /// <param name="nomeCampoIdentificativo">nome del campo identificativo</param>
        /// <param name="workspace">workspace</param>
        /// <returns>oulla se non trovato</returns>
        private IFeature GetFeatureDaTabella(string nomeFeatureClass, string identificativo, string nomeCampoIdentificativo, IWorkspace workspace)
        {
            IFeature feat = null;
            IFeatureClass fc = UiUtils.get_feature_class(workspace, nomeFeatureClass);
            if (fc != null)
            {
                QueryFilterClass queryFilter = new QueryFilterClass();
                queryFilter.WhereClause = $"{nomeCampoIdentificativo} = '{EscapeValore(identificativo)}'";
                // Only the first match is used. If the identifier is not unique, the other rows
                // are ignored.
                feat = fc.SearchIter(queryFilter).ToList().FirstOrDefault();
            }

            return feat;
        }

        /// <summary>
        /// ottiene un report con le classi e gli aggergati aggiornati
        /// </summary>
        /// <returns></returns>
        private string ReportAggiornamenti()
        {
            StringBuilder aggiornamenti = new StringBuilder();

            var result = elementiAggiornatiCorrettamente.GroupBy(elem => elem.Classe);
            foreach(var grp in result)
            {
                // GroupBy never produces empty groups, so this check never skips one.
                if (!grp.Any()) continue;

                var count = grp.Count();
                // Within a class, the aggregation name is taken from the first element. Each line
                // reads like "3 CLASSE NomeAggregata".
                var nomeAggregata = grp.FirstOrDefault().Aggregazione.NomeAggregata;
                var nomeAggregante = grp.Key;

                aggiornamenti.Append($"{count} {nomeAggregante} {nomeAggregata}\n");
            }

            return aggiornamenti.ToString();
        }

        /// <summary>
        /// seleziona nella mappa gli elementi che non sono stati aggiornati a causa di errori
        /// </summary>
        private void SelezionaElementiNonAggiornati()
        {
            var result = elementiNonAggiornati.GroupBy(elem => elem.Classe);
            foreach (var grp in result)
            {
                if (!grp.Any()) continue;

                // The identifier field is taken from the first element of the group, so all failed
                // elements of one class are assumed to share it.
                var nomeCampoIdentificativo = grp.FirstOrDefault().NomeCampoIdentificativo;
                var elementi = grp.ToList();

                string classe = grp.Key;
                var layer = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, classe);
                // If the class has no layer in the focus map, layer is null and the class is
                // skipped. The selection is added to any existing one.
                var fs = layer as IFeatureSelection;
                if (fs == null) continue;

                QueryFilterClass qf = new QueryFilterClass();
                // Example: failed Ids "X1" and "l'a" give ID_E IN ('X1','l''a').
                qf.WhereClause = $"{nomeCampoIdentificativo} IN ({string.Join(",", elementi.Select(elem => "'" + EscapeValore(elem.Id_E) + "'").ToArray())})";
                fs.SelectFeatures(qf, esriSelectionResultEnum.esriSelectionResultAdd, false);
            }
        }

        /// <summary>
        /// raddoppia gli apici di un valore da inserire in una clausola where
        /// </summary>
        /// <param name="valore">valore da inserire tra apici</param>
        /// <returns>valore con gli apici raddoppiati</returns>
        private static string EscapeValore(string valore)
        {
            // Single quotes are doubled for SQL string literals, e.g. "l'acqua" becomes
            // "l''acqua". Null is returned as null and ends up as an empty literal.
            return valore?.Replace("'", "''");
        }

        /// <summary>
        /// apertura con il programma di default del file di log relativo all'aggiornamento geometrie aggregate
        /// </summary>
        private void ApriFileDiLog()
        {
            var pathLog = Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, "Aggiorna_Geometrie_Aggregate.log");
            try
            {
                if (!File.Exists(pathLog))
                {
                    MessageBox.Show("ATTENZIONE: impossibile trovare il file di log\n" + pathLog, "Apertura file di log", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Opens the log with the program associated with the .log extension in Windows.
                System.Diagnostics.Process.Start(pathLog);
            }
            catch (Exception eccezione)
            {
                UiUtils.log_error($"Errore imprevisto apertura file di log", eccezione);
                MessageBox.Show("Errore imprevisto apertura file di log\n" + pathLog, "Apertura file di log", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }        
        #endregion
    }
}
