#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.GeoDatabaseUI;
using ESRI.ArcGIS.DataSourcesFile;
using LANRATEC.DBTopo.EditorArcGIS.Custom;
using LANRATEC.DBTopo.EditorArcGIS.Custom.ProgressBarSample;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using log4net;

#endregion

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    ///     Form utilizzata per generare i controlli
    /// </summary>
    public partial class frmControllaProposta : Form
    {
        private List<ClassePrincipale> classiDaElaborare = new List<ClassePrincipale>();
        private SortableBindingList<Regola> listaRegole = new SortableBindingList<Regola>();
        private AddInExtension_EditorDBTopo estensione = null;
        /// <summary>
        /// Set by the stop button and seen by the run loop only after DoEvents. It is reset in the
        /// run's finally block.
        /// </summary>
        private bool stopControl = false;

        public frmControllaProposta()
        {
            InitializeComponent();
            // Only the designer columns are shown. They bind through DataPropertyName, and the
            // code relies on their index order (0 outcome, 2 controls, 3 execute, 4 findings).
            elencoControlli.AutoGenerateColumns = false;
            // Null outcome cells draw empty instead of the image column's default placeholder.
            elencoControlli.DefaultCellStyle.NullValue = null;
            // estensione must be set before loading, because the selected-classes file is located
            // from the current proposal.
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            CaricaControlliClassi();
        }

        /// <summary>
        ///     Carica l'elenco dei controlli in base alle regole specificate in ValidationRules.xml
        /// </summary>
        private void CaricaControlliClassi()
        {
            try
            {
                // Reading the selected classes inside this try means a bad class file is reported
                // as a configuration error too.
                CaricaClassiSelezionate();
                string percorso_configurazione = Path.Combine(Path.Combine(Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "ValidationRules.xml");
                XDocument validationRuleClassi = XDocument.Load(percorso_configurazione);
                // Only Rule elements under ValidationRulesClassi are read, at any nesting depth.
                IEnumerable<XElement> rules = validationRuleClassi.Root.Descendants("ValidationRulesClassi").Descendants("Rule");
                foreach (XElement validationRule in rules)
                {
                    // A missing attribute or a Blocking value other than true/false throws. The
                    // grid is then never bound and the configuration error is shown.
                    Regola regola = new Regola(
                        validationRule.Attribute("Name").Value,
                        validationRule.Attribute("Description").Value,
                        validationRule.Attribute("Info").Value,
                        Boolean.Parse(validationRule.Attribute("Blocking").Value),
                        validationRule.Attribute("ErrorLevel").Value,
                        validationRule.Attribute("Code").Value
                        );
                    IEnumerable<XElement> ruleItems = validationRule.Descendants("RuleItem");

                    foreach (XElement ruleItem in ruleItems)
                    {
                        Controllo controllo = new Controllo();
                        List<Parametro> parametri = new List<Parametro>();
                        // Every RuleItem attribute becomes a parameter, with the attribute name as
                        // Tipo, in document order. The first one is used for the progress text, so
                        // its position matters.
                        foreach (XAttribute attribute in ruleItem.Attributes())
                        {
                            Parametro parametro = new Parametro()
                            {
                                Valore = attribute.Value,
                                Tipo = attribute.Name.LocalName
                            };
                            parametri.Add(parametro);
                        }
                        // The rule's error level is always appended as the last parameter of each
                        // control.
                        Parametro parametroLivelloErrore = new Parametro()
                        {
                            Valore = regola.LivelloErrore,
                            Tipo = "LivelloErrore"
                        };
                        parametri.Add(parametroLivelloErrore);
                        controllo.NomeRegola = regola.NomeTool;
                        controllo.ParametriInput = parametri;
                        regola.Controlli.Add(controllo);
                    }
                    listaRegole.Add(regola);
                }
                //attraverso il binding colleghiamo regole(il risultato della query) alla gridview
                elencoControlli.DataSource = listaRegole;
                elencoControlli.Refresh();
                Refresh();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("frmControllaProposta.CaricaControlliClassi:File di configurazione mancante o corrotto", ex);
                MessageBox.Show("File di configurazione mancante o corrotto", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        ///     Metodo per eseguire il geoprocessing dei controlli selezionati
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void controllaBtn_Click(object sender, EventArgs e)
        {
            if (!AlmenoUnaClasseSelezionata())
            {
                MessageBox.Show("Devi selezionare almeno una classe su cui eseguire i controlli", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (ControllaSelezionati())
            {
                DialogResult dlg = MessageBox.Show(
                    "I controlli di pre-validazione possono impiegare diversi minuti in base agli elementi editati." +
                    "\n\nAvviare i controlli di pre-validazione ?",
                    "Avviso",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question);
                if (dlg == DialogResult.OK)
                {
                    IGeoProcessor2 gp = new GeoProcessorClass();
                    gp.LogHistory = Settings.Default.GPLogMode;
                    gp.AddToResults = false;
                    //ottieni il path della proposta, dal quale verrà definito il risultato
                    string path_proposta = estensione.PropostaCorrente.WorkspaceClassiEdit;

                    // The start button is disabled during the run because DoEvents would otherwise
                    // let it be clicked again mid-run.
                    controllaBtn.Enabled = false;
                    stopControlliBtn.Enabled = true;
                    //resetto i campi di controllo nella gridview
                    ResetDataGriedView();
                    //aggiunge la toolbox descritta in EditorToolbox.xml al geoprocessing
                    UtilsDBTR.AddEditorToolbox(gp);
                    //iterazione su regole
                    try
                    {
                        avanzamentoControlliPrb.Maximum = 1;
                        avanzamentoControlliPrb.Value = 0;

                        // Every record in the error class is deleted before the rules run, so the
                        // counts and layers reflect this run only.
                        CancellaRecordErrori(path_proposta);
                        bool edit_error = false;
                        foreach (DataGridViewRow rowReg in elencoControlli.Rows)
                        {
                            //per mettere in risalto la riga che si sta analizzando di volta in volta
                            rowReg.Selected = true;
                            // Setting CurrentCell scrolls the running rule into view.
                            elencoControlli.CurrentCell = rowReg.Cells[0];

                            Regola regola = (Regola)rowReg.DataBoundItem;
                            // Pumps the message queue so a click on the stop button is delivered
                            // before the next check.
                            System.Windows.Forms.Application.DoEvents();

                            // Unchecked rules, and every rule reached after a stop, get the skip
                            // icon.
                            if (regola.EseguiRegola && !stopControl)
                            {
                                elencoControlli.Refresh();
                                rowReg.Cells[0].Value = Resources.validazione_running;
                                elencoControlli.Refresh();
                                int numero_errori_totali = 0;
                                bool blocco_regola = false;
                                int controlli_eseguiti = 0;
                                avanzamentoControlliPrb.Maximum = regola.Controlli.Count;
                                avanzamentoControlliPrb.Value = 0;

                                //Iterazione controlli, esecuzione singolo controllo
                                foreach (Controllo controllo in regola.Controlli)
                                {
                                    bool existFeatureDaLavorare = false;
                                    System.Windows.Forms.Application.DoEvents();
                                    // A stop inside a rule still records that rule's partial
                                    // counts and outcome.
                                    if (stopControl)
                                    {
                                        break;
                                    }
                                    IVariantArray parametri = controllo.CreaParametriToolClassi(path_proposta);
                                    try
                                    {
                                        // The class list "A;B" is shown as "A B" in the progress
                                        // text.
                                        string[] tempArray = controllo.ParametriInput.ElementAt(0).Valore.Split(new char[] { ';' });
                                        string output = string.Join(" ", tempArray);
                                        // True when none of the classes named by this control is
                                        // among the selected ones. In that case the control is not
                                        // executed, only the progress bar advances.
                                        existFeatureDaLavorare = !VerificaClassiSelezionateControllo(controllo);

                                        avanzamentoControlliPrb.CustomText = controllo.NomeRegola + ":" + output;
                                        avanzamentoControlliPrb.Refresh();
                                    }
                                    catch (Exception ex)
                                    {
                                        UiUtils.log_error("Errore Visualizzazione fase nella progress bar", ex);
                                    }
                                    // Skipped controls are not counted as executed, so the grid
                                    // can show, for example, "2/5".
                                    if (existFeatureDaLavorare)
                                    {
                                        avanzamentoControlliPrb.Value++;
                                        continue;
                                    }


                                    if (parametri != null)
                                    {
                                        // The tool's trailing messages carry its results: after
                                        // Execute, the message at MessageCount-2 holds the error
                                        // count and MessageCount-3 holds the block flag. A
                                        // non-numeric count makes Int32.Parse throw, which ends
                                        // the whole run through the outer catch.
                                        gp.Execute(regola.NomeTool, parametri, null);
                                        controlli_eseguiti++;
                                    }
                                    else
                                    {
                                        // Aborts the whole run. Error layers are not rebuilt and
                                        // the proposal status is not updated.
                                        throw new Exception("Errore nei parametri di input\nVerificare l'integrità del database");
                                    }


                                    //verifica il risultato del tool GP, i messaggi di risultato sono settati sul tool python
                                    //la tool ci ha ridato 5 param. dopo l'esecuzione, l'elemento + importante è il terzo,
                                    //corrsipondente a quanti errori ci sono -1 rispetto all'elenco dei 5
                                    numero_errori_totali += Int32.Parse(gp.GetMessage(gp.MessageCount - 2));
                                    //prese il blocco riscontrato da questo controllo in or al blocco della regola this.
                                    bool blocco_controllo;
                                    if (bool.TryParse(gp.GetMessage(gp.MessageCount - 3), out blocco_controllo))
                                        blocco_regola = blocco_regola || blocco_controllo;

                                    //aggiorna la progress bar
                                    avanzamentoControlliPrb.Value++;
                                    //forza il richedering dei controlli dentro il datagrid
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                //aggiorna il contatore errori nella griglia
                                rowReg.Cells[2].Value = string.Format("{0}/{1}", controlli_eseguiti, regola.Controlli.Count);
                                rowReg.Cells[4].Value = numero_errori_totali;
                                // Becomes true as soon as any executed rule reports findings, and
                                // it decides the final status.
                                if (numero_errori_totali > 0 && !edit_error)
                                    edit_error = true;
                                if (numero_errori_totali == 0)
                                    rowReg.Cells[0].Value = Resources.validazione_ok;
                                else
                                    rowReg.Cells[0].Value = Resources.validazione_error;
                                //forza il refresh della griglia
                                elencoControlli.Refresh();
                                Refresh();
                                //controlla se la regola in esecuzione abbia un blocco, in tal caso blocca
                                //l'esecuzione dei controlli successivi e si notifica tramite un messagebox
                                if ((regola.Blocco || blocco_regola) && numero_errori_totali > 0)
                                {
                                    // A blocking rule with findings stops all later rules. Those
                                    // keep an empty outcome cell after the reset.
                                    avanzamentoControlliPrb.Value = avanzamentoControlliPrb.Maximum;
                                    MessageBox.Show(
                                        "Questo controllo è propedeutico ai successivi controlli di pre-validazione.\nCorreggere gli errori segnalati e riavviare i controlli di pre-validazione",
                                        "Avviso",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                    break;
                                }
                            }
                            else
                            {
                                rowReg.Cells[0].Value = Resources.validazione_salta;
                                elencoControlli.Refresh();
                                Refresh();
                            }
                            System.Windows.Forms.Application.DoEvents();
                        }

                        //ora verifico che per ogni tipo di errore ci sia un apposito layer
                        CreaLayerErrori();
                        // After a stop the status is set only if an executed rule reported
                        // findings, as a run that was not completed validates nothing.
                        if (!stopControl || edit_error)
                            valutaStatoProposta(edit_error);
                        avanzamentoControlliPrb.CustomText = string.Empty;
                        avanzamentoControlliPrb.Value = 0;
                        avanzamentoControlliPrb.Refresh();
                        //annullo il GP
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(gp);
                        gp = null;
                        if (stopControl)
                            MessageBox.Show("Controlli di validazione interrotti, non tutte le regole selezionate sono state eseguite", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else if (edit_error)
                            MessageBox.Show("Controlli di validazione terminati, sono state rilevate delle segnalazioni", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Controlli di validazione terminati, nessuna segnalazione rilevata", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (COMException ce)
                    {
                        string messageSev = string.Empty;
                        // Collects the geoprocessor messages, except the last, for the log and the
                        // dialog.
                        for (int i = 0; i < gp.MessageCount - 1; i++)
                            messageSev = messageSev + gp.GetMessage(i) + "\n";
                        UiUtils.log_error(ce.Message + "\n" + messageSev);
                        messageSev += "Errore generato da un errata configurazione";
                        MessageBox.Show(messageSev, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (Exception exc)
                    {
                        UiUtils.log_error("Problemi controlli validazione", exc);
                        MessageBox.Show("Problemi controlli validazione\n" + exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        // Runs on success and on failure, so the form is always usable again and
                        // the stop flag is cleared for the next run.
                        controllaBtn.Enabled = true;
                        stopControlliBtn.Enabled = false;
                        stopControl = false;
                    }
                }
            }
            else
                MessageBox.Show("Deve essere selezionata almeno una regola per avviare i controlli di pre-validazione", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Controlla se è stata selezionata almeno una classe da elaborare
        /// </summary>
        /// <returns></returns>
        private bool AlmenoUnaClasseSelezionata()
        {
            return classiDaElaborare.Any(c => c.DaVerificare);
        }


        /// <summary>
        ///     Metodo per gestire il click su una cella del DataGridView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void elencoControlli_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            //se si preme ctrl o alt azzera o seleziona tutti i check
            //il tutto è possibile cliccando su di uno dei checkbox
            if (Control.ModifierKeys != Keys.None)
            {
                // Any modifier key, Shift included, turns the click into a bulk toggle. If the
                // current row is checked, all rows are cleared, otherwise all are checked.
                if (elencoControlli.Rows[elencoControlli.CurrentRow.Index].Cells[3].Value.ToString() == "True")
                {
                    foreach (DataGridViewRow row in elencoControlli.Rows)
                    {
                        row.Cells[3].Value = false;
                    }
                }
                else
                {
                    foreach (DataGridViewRow row in elencoControlli.Rows)
                    {
                        row.Cells[3].Value = true;
                    }
                }
            }
        }

        /// <summary>
        ///     Metodo per gestire il "cambio" di riga selezionata nel DataGridView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void elencoControlli_SelectionChanged(object sender, EventArgs e)
        {
            if (elencoControlli.SelectedRows.Count > 0)
            {
                Regola regola = (Regola)elencoControlli.SelectedRows[0].DataBoundItem;
                // Info texts in the XML hold a literal backslash-n, which is turned into a real
                // line break here.
                infoAreaTxt.Text = regola.Info.Replace(@"\n", "\n");
                infoAreaTxt.Refresh();
            }
        }


        /// <summary>
        ///     Crea i layer contenti gli errori (puntuali) rilecati dai controlli
        /// </summary>
        public void CreaLayerErrori()
        {
            IMxDocument mxdoc = ArcMap.Document;

            IMap map = mxdoc.FocusMap;
            string path_proposta = estensione.PropostaCorrente.WorkspaceClassiEdit;
            // Retrieve Feature classes
            IFeatureClass featureClassErrori = UiUtils.get_feature_class_from_Mdb(path_proposta, "ERRORI_VALIDAZIONE_CLASSI");
            // A second handle to the same class is used as the data source of the new layers.
            IFeatureClass featureClassErroriLayer = UiUtils.get_feature_class_from_Mdb(path_proposta, "ERRORI_VALIDAZIONE_CLASSI");
            IFeatureClass featureClassZona = UiUtils.get_feature_class(map, Resources.FC_ZONA_AGGIORNAMENTO);

            try
            {
                //trova errori esterni alla zona di aggiornamento e li consegna alla classe AREA_MIN
                TrovaErroriEsterni(featureClassErrori, featureClassZona);
                // Delete previous error layers
                IEnumLayer enumLayer = mxdoc.FocusMap.get_Layers(null, true);
                enumLayer.Reset();
                ILayer layer = enumLayer.Next();
                while (layer != null)
                {
                    // Only the first group with the configured name is removed. The loop stops
                    // right after DeleteLayer, so the enumerator is not advanced after the map
                    // changed.
                    if (layer.Name.Equals(Settings.Default.LayerGroupValidazioniClassi))
                    {
                        map.DeleteLayer(layer);
                        break;
                    }
                    layer = enumLayer.Next();
                }
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumLayer);
                enumLayer = null;
                // The group is rebuilt from scratch on every run, under the same name.
                layer = new GroupLayerClass() { Name = Settings.Default.LayerGroupValidazioniClassi };
                map.AddLayer(layer);

                // Load layer for rendering
                string percorso_file_lyr = Path.Combine(Path.Combine(Settings.Default.PathInstallazione, Resources.PATH_SIMBOLOGIA), "Validazione Classi.lyr");
                bool styleRendering = false;
                ILayer simbologiaRegole = null;
                if (File.Exists(percorso_file_lyr))
                {
                    simbologiaRegole = OpenLyrFile(percorso_file_lyr);
                    styleRendering = true;
                }

                //mette in un elenco i tipi di errori rilevati
                List<string> classi_con_errori = GetClassiConErrori(featureClassErrori);
                // One layer is created per distinct TY_E value, filtered by a definition
                // expression.
                foreach (string tipo_errore in classi_con_errori)
                {
                    IFeatureLayer featureLayer = new FeatureLayerClass();
                    featureLayer.FeatureClass = featureClassErroriLayer;
                    IFeatureLayerDefinition featureLayerDefinition = (IFeatureLayerDefinition)featureLayer;
                    // Single quotes are doubled, so O'X becomes TY_E = 'O''X'.
                    featureLayerDefinition.DefinitionExpression = string.Format("TY_E = '{0}'", (tipo_errore ?? string.Empty).Replace("'", "''"));
                    //Set featurelayer name valore dell'errore
                    if (tipo_errore.Equals(string.Empty))
                        featureLayer.Name = "Errori_Identificativi";
                    else
                        featureLayer.Name = "Segnalazioni_" + tipo_errore;


                    if (styleRendering)
                    {
                        IGeoFeatureLayer simbologia = (IGeoFeatureLayer)featureLayer;
                        CopyRenderer((IGeoFeatureLayer)simbologiaRegole, ref simbologia);
                        simbologia = null;
                    }

                    ((IGroupLayer)layer).Add(featureLayer);

                    featureLayerDefinition = null;
                    featureLayer = null;
                }
                simbologiaRegole = null;
                layer = null;
                mxdoc.UpdateContents();
                // The map document is saved after the group is rebuilt.
                ArcMap.Application.SaveDocument(null);
                //Pausa necessaria, per dare tempo ad ArcMap di caricare il gruppo dei layer
                System.Windows.Forms.Application.DoEvents();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione layer errori", ex);
                MessageBox.Show("Errore creazione layer errori", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                featureClassErrori = null;
                featureClassErroriLayer = null;
                featureClassZona = null;
                map = null;
                mxdoc = null;
            }
        }

        /// <summary>
        /// Recupera la lista delle classi con errori, per fare il rendering filtrato per tipologia di errore
        /// </summary>
        /// <param name="featureClassErrori"></param>
        /// <returns></returns>
        private List<string> GetClassiConErrori(IFeatureClass featureClassErrori)
        {
            List<string> classiConErrori = new List<string>();

            try
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                // SubFields plus the DISTINCT prefix return each TY_E value only once.
                queryFilter.SubFields = "TY_E";
                IQueryFilterDefinition2 q2 = queryFilter as IQueryFilterDefinition2;
                q2.PrefixClause = "DISTINCT";
                IFeatureCursor errCursor = featureClassErrori.Search(queryFilter, false);
                IFeature feature = errCursor.NextFeature();
                while (feature != null)
                {
                    string type = feature.getValue<string>("TY_E");
                    classiConErrori.Add(type);
                    feature = errCursor.NextFeature();
                }
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(errCursor);
                errCursor = null;
                q2 = null;
                queryFilter = null;
            }
            catch (Exception ex)
            {
                // On failure, whatever was already read is returned, possibly an empty list, which
                // means no error layers.
                UiUtils.log_error("Errore ricerca errori", ex);
            }
            return classiConErrori;
        }

        /// <summary>
        /// Cerca eventuali errori esterni alla zona di aggiornamento, in base alla regola di controllo corrispondente 
        /// e modifica il campo tipo errore in 'I' (fa rientrare le geometrie creando problemi nelle classi AR_SATELLITARE  e
        /// AR_RURALE)
        /// </summary>
        /// <param name="featureClassErrori"></param>
        /// <param name="featureClassZona"></param>
        private void TrovaErroriEsterni(IFeatureClass featureClassErrori, IFeatureClass featureClassZona)
        {
            try
            {
                var classi_derivate = AddInExtension_EditorDBTopo.Settings.ClassiAggregateDerivate;
                var gp = new Geoprocessor() { LogHistory = false, OverwriteOutput = true, AddOutputsToMap = false };
                // The make-layer, select-completely-within-zone and switch-selection steps leave
                // selected exactly the errors that are not fully inside the update zone.
                // OverwriteOutput lets "errors_lyr" be recreated on each run.
                var makeFLErrors = new MakeFeatureLayer(featureClassErrori, "errors_lyr");
                if (gp.Execute(makeFLErrors, null) != null)
                {
                    var selErrors = new SelectLayerByLocation(makeFLErrors.out_layer.ToString());
                    selErrors.overlap_type = "COMPLETELY_WITHIN";
                    selErrors.select_features = featureClassZona;
                    selErrors.selection_type = "NEW_SELECTION";
                    if (gp.Execute(selErrors, null) != null)
                    {
                        var sel = new SelectLayerByAttribute(makeFLErrors.out_layer.ToString());
                        sel.selection_type = "SWITCH_SELECTION";
                        if (gp.Execute(sel, null) != null)
                        {
                            var factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                            var f = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                            var path_re = Path.Combine(Settings.Default.PathRepositoryLocale, Resources.REPOSITORY_MDB);
                            var repository = f.OpenFromFile(path_re, 0) as IWorkspace2;
                            f = null;
                            var workspaceEdit = repository as IWorkspaceEdit;
                            // The edit session is opened on the local repository workspace. An
                            // existing session is reused, and undo/redo is not requested.
                            if (!workspaceEdit.IsBeingEdited()) workspaceEdit.StartEditing(false);
                            workspaceEdit.StartEditOperation();

                            try
                            {
                                var gfeatureLayer = new GPFeatureLayerClass();
                                gfeatureLayer.SetAsText(makeFLErrors.out_layer.ToString());
                                var getFLayer = gp.Open(gfeatureLayer) as IFeatureLayer;
                                var setSelection = ((IFeatureSelection)getFLayer).SelectionSet;
                                ICursor cursor = null;
                                IFeatureCursor selErrorsCursor = null;
                                // With nothing selected, the operation is closed and the session
                                // stopped without saving.
                                if (setSelection.Count != 0)
                                {
                                    setSelection.Search(null, false, out cursor);
                                    if (cursor != null)
                                    {
                                        selErrorsCursor = cursor as IFeatureCursor;
                                        int tipo_errore_idx = selErrorsCursor.FindField("TIPO_ERR");
                                        int cod_err_idx = selErrorsCursor.FindField("COD_ERR");
                                        var selErrorFeature = selErrorsCursor.NextFeature();
                                        while (selErrorFeature != null)
                                        {
                                            var type = selErrorFeature.getValue<string>("TY_E");

                                            // Errors whose TY_E matches an aggregate derived class
                                            // are left unchanged.
                                            var esisteAggregataDerivata = classi_derivate.Any(aggregata => aggregata.Contains(type));
                                            if (selErrorFeature.Shape != null &&
                                                (!esisteAggregataDerivata))
                                            {
                                                int cod_err = 0;
                                                int.TryParse((string)selErrorFeature.get_Value(cod_err_idx), out cod_err);
                                                // Codes 1501 and 1502 are never reclassified. A code
                                                // that cannot be parsed stays 0 and is reclassified.
                                                if (cod_err != 1501 && cod_err != 1502)
                                                {
                                                    selErrorFeature.set_Value(tipo_errore_idx, "I");
                                                    selErrorFeature.Store();
                                                }
                                            }
                                            selErrorFeature = selErrorsCursor.NextFeature();
                                        }
                                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(selErrorsCursor);
                                        selErrorsCursor = null;
                                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                                        cursor = null;
                                        if (workspaceEdit != null)
                                        {
                                            workspaceEdit.StopEditOperation();
                                            // Edits are saved only here, after every selected
                                            // error has been visited.
                                            workspaceEdit.StopEditing(true);
                                        }
                                    }

                                    setSelection = null;
                                    getFLayer = null;
                                    gfeatureLayer = null;
                                }
                                else
                                {
                                    if (workspaceEdit != null)
                                    {
                                        workspaceEdit.StopEditOperation();
                                        workspaceEdit.StopEditing(false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                UiUtils.log_error("Errore inaspettato", ex);
                                if (workspaceEdit != null)
                                {
                                    // On any failure during the update, the operation is aborted
                                    // and edits are discarded.
                                    workspaceEdit.AbortEditOperation();
                                    workspaceEdit.StopEditing(false);
                                }
                            }
                            workspaceEdit = null;
                            repository = null;

                        }
                        sel = null;
                    }
                    selErrors = null;
                }
                makeFLErrors = null;
                gp = null;
            }
            catch (Exception ex)
            {
                // Any failure here propagates to CreaLayerErrori, which then skips rebuilding the
                // error layers.
                throw ex;
            }
        }

        /// <summary>
        ///     Metodo per aprire il file simbologia
        /// </summary>
        /// <param name="fileName"></param>
        private ILayer OpenLyrFile(string fileName)
        {
            // Returns null for an empty path, a missing file, or a file that cannot be opened.
            if (string.IsNullOrEmpty(fileName))
                return null;
            if (!System.IO.File.Exists(fileName))
                return null;

            IGxFile gxFile;
            IGxLayer gxLayer = new GxLayerClass();

            gxFile = gxLayer as IGxFile;
            gxFile.Path = fileName;
            try
            {
                gxFile.Open();
            }
            catch (Exception)
            {
                return null;
            }

            return gxLayer.Layer;
        }

        /// <summary>
        ///     Metodo per copia della simbologia
        /// </summary>
        /// <param name="pFromLayer"></param>
        /// <param name="pToLayer"></param>
        /// <returns></returns>
        private string CopyRenderer(IGeoFeatureLayer pFromLayer, ref IGeoFeatureLayer pToLayer)
        {
            try
            {
                if (pToLayer == null)
                    return "Il tema non è valido";
                IFeatureRenderer featureRenderer = pFromLayer.Renderer;
                IObjectCopy objectCopy = new ObjectCopyClass();
                // The renderer is copied so each layer gets its own instance. Annotation
                // properties are assigned, not copied.
                pToLayer.Renderer = objectCopy.Copy(pFromLayer.Renderer) as IFeatureRenderer;
                objectCopy = null;
                if (pFromLayer.AnnotationProperties != null)
                {
                    pToLayer.AnnotationProperties = pFromLayer.AnnotationProperties;
                    pToLayer.DisplayAnnotation = pFromLayer.DisplayAnnotation;
                }

                pToLayer.ScaleSymbols = pFromLayer.ScaleSymbols;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        ///     pulisce la lista dei controlli ed i loro risultati
        /// </summary>
        private void ResetDataGriedView()
        {
            // Clears the outcome icon, the controls count and the findings count.
            foreach (DataGridViewRow rowReg in elencoControlli.Rows)
            {
                rowReg.Cells[0].Value = null;
                rowReg.Cells[2].Value = null;
                rowReg.Cells[4].Value = null;
            }
        }

        /// <summary>
        ///     conta il numero di controlli previsti, utliizzato per sistemare la progress bar
        /// </summary>
        /// <returns></returns>
        private int CountNumControlli()
        {
            int numeroControlli = 0;
            foreach (DataGridViewRow rowReg in elencoControlli.Rows)
            {
                Regola regola = (Regola)rowReg.DataBoundItem;
                if (regola.EseguiRegola)
                    numeroControlli += regola.Controlli.Count;
            }
            return numeroControlli;
        }

        /// <summary>
        ///     Metodo per bloccare l'esecuzione dei controlli in streasse classi
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stopControlliBtn_Click(object sender, EventArgs e)
        {
            // A second click does nothing. Filling the bar is only visual, and a tool already
            // executing is not interrupted.
            if (!stopControl)
            {
                stopControl = true;
                avanzamentoControlliPrb.Value = avanzamentoControlliPrb.Maximum;
            }
        }

        private void valutaStatoProposta(bool _findError)
        {
            if (_findError)
                estensione.PropostaCorrente.Stato = StatoProposta.Validata_Localmente_Con_Segnalazioni;
            else
                estensione.PropostaCorrente.Stato = StatoProposta.Validata_Localmente;
            UtilsDBTR.updatePropostaCorrente(estensione.PropostaCorrente);
            return;
        }

        /// <summary>
        /// Deletes every feature of the error class one by one.
        /// </summary>
        private void CancellaRecordErrori(string path_proposta)
        {
            IFeatureClass featureClassErrori = UiUtils.get_feature_class_from_Mdb(path_proposta, "ERRORI_VALIDAZIONE_CLASSI");

            foreach (var feature in featureClassErrori.SearchIter(null, false))
                feature.Delete();
        }

        private bool ControllaSelezionati()
        {
            var result = false;
            foreach (DataGridViewRow rowReg in elencoControlli.Rows)
            {
                Regola regola = (Regola)rowReg.DataBoundItem;
                if (regola.EseguiRegola)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the class names a control works on. A parameter named "FeatureClassError" is
        /// ignored, other names containing "FeatureClass" give one class, and "MultivalueClass"
        /// values are split on ';' (e.g. "A;B" gives A and B). It returns true if any name is a
        /// selected class or a child of a selected class. No class names means false.
        /// </summary>
        private bool VerificaClassiSelezionateControllo(Controllo controllo)
        {
            var result = false;
            var listaParametriInput = controllo.ParametriInput;
            var listaClassiDaControllare = new List<string>();
            foreach (Parametro p in listaParametriInput)
            {
                var pTipo = p?.Tipo ?? string.Empty;
                var pValore = p?.Valore ?? string.Empty;
                if (pTipo == "FeatureClassError")
                    continue;
                if (pTipo.Contains("FeatureClass"))
                {
                    listaClassiDaControllare.Add(pValore);
                    continue;
                }
                if (pTipo.Contains("MultivalueClass"))
                {
                    var listaMultivalue = pValore.Split(new[] { ';' }).ToList();
                    listaClassiDaControllare.AddRange(listaMultivalue);
                    continue;
                }
            }

            foreach (var featureClassName in listaClassiDaControllare)
            {
                if (
                    classiDaElaborare.Any(fc => fc.Nome == featureClassName && fc.DaVerificare) ||
                    classiDaElaborare.Any(fc => fc.DaVerificare && fc.ClassiFiglie.Any(f => f.Nome == featureClassName))
                   )
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        private void cmdSelezionaClassi_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog receives the current list. Afterwards the list is reloaded from file,
                // so only what the dialog saved there takes effect.
                using (var selezionaClassi = new frmControllaPropostaSelezionaClassi())
                {
                    selezionaClassi.ClassiDaElaborare = classiDaElaborare;
                    selezionaClassi.CaricaElenco();
                    selezionaClassi.ShowDialog();
                }
                CaricaClassiSelezionate();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto selezione", ex);
            }
        }

        private void CaricaClassiSelezionate()
        {
            // The selected-classes file lives in the proposal's main folder and replaces
            // classiDaElaborare on every call.
            var file_configurazione = Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, Resources.NOME_FILE_CLASSI_DA_VERIFICARE);
            var VerificaValue = string.Empty;
            var classiDaVerificare = -1;
            //carica elenco classe da verificare
            classiDaElaborare = frmControllaPropostaSelezionaClassi.CaricaClassiDaFile(file_configurazione, estensione);
            //calcolo classi selezionate
            classiDaVerificare = classiDaElaborare.Count(c => c.DaVerificare);
            // An empty class list counts as "(Nessuna)", because the zero check comes first.
            if (classiDaVerificare == 0)
                VerificaValue = "(Nessuna)";
            else if (classiDaVerificare == classiDaElaborare.Count)
                VerificaValue = "(Tutte)";
            else
            {
                var classiSelezionate = classiDaElaborare
                                       .Where(c => c.DaVerificare)
                                       .Select(e => e.Nome)
                                       .ToArray();
                VerificaValue = string.Join(",", classiSelezionate);
                // Longer lists are cut to 60 characters plus "...", so a 70-character list becomes
                // 63 characters.
                if (VerificaValue.Length > 63)
                    VerificaValue = VerificaValue.Substring(0, 60) + "...";
            }

            //set controlli
            lblNumeroClassiSelezionate.Text = string.Format("{0}/{1}:",
                classiDaElaborare.Count(c => c.DaVerificare),
                classiDaElaborare.Count);
            lblListaClassiSelezionate.Text = VerificaValue;

        }
    }
}
