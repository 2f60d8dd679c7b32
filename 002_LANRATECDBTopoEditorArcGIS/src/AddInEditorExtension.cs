using ESRI.ArcGIS.Desktop.AddIns;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Display;
using System.Runtime.InteropServices;
using log4net;
using ESRI.ArcGIS.Geometry;
using System.Windows.Forms;
using System.Globalization;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// A class for extending the ArcMap user interface
    public class AddInEditorExtension : ESRI.ArcGIS.Desktop.AddIns.Extension
    {
        #region enums
        /// <summary>
        /// Codes written to TP_MODIF. FlagModifica, ModificaFonte and ModificaTabella read the
        /// stored value as three digits padded with zeros: the last digit is the kind of change (0
        /// none, 2 shape, 3 attributes, 4 both), and the middle digit is 1 for a reduced proposal.
        /// So 11 and 15 are the reduced forms written for a first load and for a deletion record;
        /// FlagModifica treats a last digit of 1 or 5 as a newly loaded feature and leaves it
        /// alone.
        /// </summary>
        public enum tipoModifica { Nessuna = 0, PrimoCaricamento = 1, PrimoCaricamentoRidotta = 11, CancellazioneRidotta = 15, Shape = 2, Attributi = 3, Entrambe = 4, Cancellazione = 5, PropostaRidotta = 10, Relazione = 100 };
        #endregion
        #region Variabili locali
        /// <summary>
        /// Name of the end-of-validity date field; a class without this field gets no end date,
        /// neither in the log nor through the delete dialog.
        /// </summary>
        private const string NomeCampoDataFinVal = "DT_FIN_VAL";
        /// <summary>
        /// Resolved lazily by GestioneStartup; holds the loaded proposal and the configuration
        /// lists that every handler reads, and stays null until the first handler runs.
        /// </summary>
        AddInExtension_EditorDBTopo estensione = null;
        /// <summary>
        /// Topology combo box, also resolved in GestioneStartup; only the template-change handler
        /// uses it, to select or clear a topology.
        /// </summary>
        AddInCombo_MapTopo mapTopologies = null;
        /// <summary>
        /// Set by CreaEstremo while it writes a junction ID into an edge and stores it;
        /// ModificaFeature does nothing while it is true, so that Store does not start another
        /// round of flagging and junction creation.
        /// </summary>
        bool inGestioneNetwork = false;
        /// <summary>
        /// Set by Events_OnDeleteFeature around the deletion cascade; while it is true
        /// ModificaFeature still flags changed features but creates no network junctions.
        /// </summary>
        bool inCancellazione = false;
        /// <summary>
        /// Static, so it is shared by all instances; LogAggiornamenti sets it while inserting its
        /// own log feature and clears it in finally, so the insert into the log class is never
        /// itself logged.
        /// </summary>
        private static bool disableLog = false;
        /// <summary>
        /// Set from the warning dialog's checkbox in VerificaEditingInZonaDiAggiornamento; once
        /// true the out-of-zone warning is no longer shown by this instance, while the method still
        /// returns true for features outside the zone.
        /// </summary>
        private bool disabilitaMessaggioVerificaZona = false;
        /// <summary>
        /// Whether the user asked to keep the answer of the automatic civic-number prompt; reset to
        /// false at each start of editing, so the question returns in every editing session.
        /// </summary>
        private bool mantieniImpostazioneCreazioneCivici = false;
        /// <summary>
        /// The remembered answer of that prompt: true creates a civic feature for a new ACC_GPT
        /// feature when no point is already there; it is reset with the previous field at start of
        /// editing.
        /// </summary>
        private bool creaCivicoAutomaticamente = false;
        /// <summary>
        /// Alias of a target class that CreaFeatureInRelazioneTopologica must not create; set
        /// through EscludiCreazioneDipendenti and kept, across instances, until it is set again.
        /// </summary>
        private static string esclusioneClasseCreazDipendenti = null;
        /// <summary>
        /// Class that receives the operation log; the create, change and delete handlers return at
        /// once for objects of this class, so log inserts do not feed back into the log.
        /// </summary>
        private const string OperazioniProposteFcName = "OPERAZIONI_PROPOSTE";
        /// <summary>
        /// True while the follow-up work of a handler runs; LogAggiornamenti writes TIPO "A" when
        /// it is set and "M" otherwise, and SetDefaultValues receives it to decide whether a new
        /// GUID is assigned during a substitution.
        /// </summary>
        private bool automaticMode = false;
        #endregion

        public AddInEditorExtension()
        {

        }
        /// <summary>
        /// Subscribes the editor handlers; OnShutdown removes exactly the same set, so both lists
        /// have to change together when a handler is added or removed.
        /// </summary>
        protected override void OnStartup()
        {
            // Aggancio gli eventi dell'editor
            Events.OnStartEditing += Events_OnStartEditing;
            Events.OnStopEditing += Events_OnStopEditing;
            Events2.OnSaveEdits += Events2_OnSaveEdits;
            Events.OnCreateFeature += Events_OnCreateFeature;
            Events.OnChangeFeature += Events_OnChangeFeature;
            Events.OnDeleteFeature += Events_OnDeleteFeature;
            Events5.OnCurrentTemplateChanged += Events5_OnCurrentTemplateChanged;
        }
        protected override void OnShutdown()
        {
            Events.OnStartEditing -= Events_OnStartEditing;
            Events.OnStopEditing -= Events_OnStopEditing;
            Events2.OnSaveEdits -= Events2_OnSaveEdits;
            Events.OnCreateFeature -= Events_OnCreateFeature;
            Events.OnChangeFeature -= Events_OnChangeFeature;
            Events.OnDeleteFeature -= Events_OnDeleteFeature;
            Events5.OnCurrentTemplateChanged -= Events5_OnCurrentTemplateChanged;
        }
        #region gestione startup
        /// <summary>
        /// Looks up the two add-in singletons by ID on first use and keeps them; every handler
        /// calls this before reading estensione or mapTopologies, which are null until then.
        /// </summary>
        private void GestioneStartup()
        {
            #region Gestione Startup
            if (estensione == null) estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            if (mapTopologies == null) mapTopologies = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInCombo_MapTopo>(ThisAddIn.IDs.AddInCombo_MapTopo);
            #endregion
        }
        #endregion
        #region Eventi ESRI
        void Events_OnStartEditing()
        {
            #region Gestione StartEditing
            GestioneStartup();
            #region StartEditing
            // Nothing is prepared when the extension is disabled or no proposal is loaded; the
            // same two checks gate the create, change, delete and template handlers.
            if (estensione.State == ExtensionState.Enabled)
            {
                if (estensione.PropostaCorrente == null) return;
                {
                    // The civic-number prompt choice lasts for one editing session, so both fields
                    // are cleared here when editing starts.
                    mantieniImpostazioneCreazioneCivici = false;
                    creaCivicoAutomaticamente = false;
                    #region Event Firing
                    // Il controllo di EnableEventFiringForAllTools è fatto all'inizio dell'evento e non nel metodo di salvataggio
                    // per evitare problemi nel caso in cui durante la sessione di editing il file di configurazione venga modificato
                    try
                    {
                        if (Properties.Settings.Default.EnableEventFiringForAllTools)
                        {
                            IWorkspace workspace = ArcMap.Editor.EditWorkspace;
                            // Store events are forced only when the edit workspace path equals the
                            // proposal's edit workspace, compared case-insensitively; other
                            // workspaces keep their default behaviour.
                            if (String.Compare(workspace.PathName, estensione.PropostaCorrente.WorkspaceClassiEdit, true) == 0)
                            {
                                // Abilito eventi per tutti gli strumenti di editing: alcuni strumenti (es. "Union") modificano le geometrie
                                // direttamente a livello di database senza scatenare gli eventi, mentre gli strumenti custom e i tool
                                // di creazione (es. la creazione delle FONTI) hanno bisogno di intercettarli.
                                IWorkspaceEditControl wsEditControl = (IWorkspaceEditControl)workspace;
                                wsEditControl.SetStoreEventsRequired(); // will apply to whole workspace
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only logged; editing still starts, just without forced
                        // store events.
                        UiUtils.log_error("Errore di impostazione SetStoreEventsRequired in StartEditing", ex);
                    }
                    #endregion
                }
            }
            else
            {
                return;
            }
            #endregion
            #endregion
        }
        /// <summary>
        /// Does nothing when editing stops; the proposal state is updated in Events2_OnSaveEdits
        /// instead.
        /// </summary>
        void Events_OnStopEditing(bool save)
        {
        }


        /// <summary>
        /// Returns true when the feature is not completely inside the proposal's update zone
        /// (ZonaAggiornamento) and warns the user unless the warning was silenced. Classes FONTE
        /// and FONTE_RID, and classes aggregated under a principal class per
        /// estensione.Aggregazione, are never tested and give false. tipoOperazione picks the
        /// message wording: 'I' insert, 'M' edit, 'C' delete. Exceptions are logged; the method
        /// then returns whatever rtnValue held, which is false unless the containment test had
        /// already failed.
        /// </summary>
        private bool VerificaEditingInZonaDiAggiornamento(IFeature pFeature, char tipoOperazione)
        {
            #region VerificaEditingInZonaDiAggiornamento

            bool rtnValue = false;
            IFeatureClass pCurrentFC;
            IPolygon pCurrentZon;
            try
            {
                pCurrentFC = (IFeatureClass)pFeature.Class;
                string classe = UiUtils.GetNome(pCurrentFC);
                if (classe == "FONTE" || classe == "FONTE_RID")
                {
                    return false;
                }

                if (!String.IsNullOrEmpty(classe))
                {
                    // Class names are compared lower-cased; a class aggregated under a principal
                    // class is exempt from the zone test.
                    Aggregate rel = estensione.Aggregazione.FirstOrDefault(r => r.ClasseAggregata.ToLower() == classe.ToLower());
                    if (rel != null)
                    {
                        string classeAggregante = rel.ClasseAggregante;
                        bool principale = estensione.IsClassePrincipale(classeAggregante);
                        if (principale)
                        {
                            return false;
                        }
                    }
                }

                pCurrentZon = (IPolygon)estensione.PropostaCorrente.ZonaAggiornamento;

                // A feature counts as outside unless UiUtils.CompletelyContains reports its
                // geometry copy within the zone polygon, so a feature straddling the boundary is
                // reported like one fully outside.
                if (!UiUtils.CompletelyContains(pCurrentZon, pFeature.ShapeCopy))
                {
                    rtnValue = true;
                    string msg = string.Empty;
                    if (!disabilitaMessaggioVerificaZona)
                    {
                        switch (tipoOperazione)
                        {
                            case 'I':
                                msg = "Sulla classe " + classe + " si sta inserendo una feature che\nrisulta esterna o a cavallo della Zona di Aggiornamento;\nla zona non è prenotata per l'editing.";
                                break;
                            case 'M':
                                msg = "Sulla classe " + classe + " si sta editando una feature che\nrisulta esterna o a cavallo della Zona di Aggiornamento;\nprobabilmente non è prenotata per l'editing.";
                                break;
                            case 'C':
                                msg = "Sulla classe " + classe + " si sta cancellando una feature che\nrisulta esterna o a cavallo della Zona di Aggiornamento;\nprobabilmente non è prenotata per l'editing.";
                                break;
                        }
                        LANRATEC.DBTopo.EditorArcGIS.Utils.MsgBox mb = new LANRATEC.DBTopo.EditorArcGIS.Utils.MsgBox("ATTENZIONE!\n\n" + msg + "\n\nSi consiglia di NON SALVARE le modifiche effettuate.",
                                                        "Errore di editing",
                                                        MessageBoxIcon.Warning);
                        // The flag takes the checkbox state each time the dialog closes; since the
                        // dialog is not shown again once it is true, it cannot be switched back
                        // within this instance.
                        mb.SetCheckbox("Non visualizzare più fino al prossimo avvio di ArcMap", false);
                        mb.ShowDialog();
                        disabilitaMessaggioVerificaZona = mb.CheckboxChecked;
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di verifica editing", exc);
            }
            return rtnValue;
            #endregion
        }

        /// <summary>
        /// Links a new row to the proposal's default source by inserting a row into
        /// ISTANZA_FONTE_AS, or into ISTANZA_FONTE_AS_RID when the class name ends with the
        /// renamed-class suffix. It needs TY_E and ID_E fields with non-blank values and a default
        /// source ID that parses as a non-negative integer; otherwise nothing is written. The
        /// inserted link carries the row's ID_E and TY_E, the source ID and FONTE_PRIN = 1. Rows of
        /// the two link tables themselves are skipped, so a link never gets a link of its own.
        /// </summary>
        void SetFontePredefinita(ref IRow riga, ref AddInExtension_EditorDBTopo estensione, IWorkspace workspace)
        {
            try
            {
                string nome = UiUtils.GetNome(riga.Table);
                if (nome == "ISTANZA_FONTE_AS_RID" || nome == "ISTANZA_FONTE_AS")
                    return; //Evita l'assegnazione della fonte predefinita per gli oggetti fonte
                ITable tabellaCollegata;
                int indexTY_E = riga.Fields.FindField("TY_E");
                int indexID_E = riga.Fields.FindField("ID_E");
                if (indexID_E < 0 || indexTY_E < 0) return;
                // Values are formatted and trimmed, so DBNull and whitespace-only values both
                // become empty and end the method without a link.
                string tyE = string.Format("{0}", riga.get_Value(indexTY_E)).Trim();
                string idE = string.Format("{0}", riga.get_Value(indexID_E)).Trim();
                if (string.IsNullOrEmpty(tyE) || string.IsNullOrEmpty(idE)) return;
                if (nome.EndsWith(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
                    tabellaCollegata = UiUtils.get_standalone_table(workspace, "ISTANZA_FONTE_AS_RID");
                else
                    tabellaCollegata = UiUtils.get_standalone_table(workspace, "ISTANZA_FONTE_AS");
                if (tabellaCollegata != null)
                {
                    // A negative ID means there is no usable default source for the proposal, and
                    // no link row is created.
                    int idFontePredef = GetIdFontePredefinita();
                    if (idFontePredef < 0)
                        return;
                    int indexTY_E1 = tabellaCollegata.Fields.FindField("TY_E");
                    int indexID_E1 = tabellaCollegata.Fields.FindField("ID_E");
                    int indexID_FONTE1 = tabellaCollegata.Fields.FindField("ID_FONTE");
                    int indexPrio = tabellaCollegata.Fields.FindField("FONTE_PRIN");
                    //Set dei valori della FONTE con i codici della fonte predefinita della proposta
                    IRow rigaNuova = tabellaCollegata.CreateRow();
                    rigaNuova.set_Value(indexID_E1, idE);
                    rigaNuova.set_Value(indexTY_E1, tyE);
                    rigaNuova.set_Value(indexID_FONTE1, idFontePredef);
                    rigaNuova.set_Value(indexPrio, 1);
                    rigaNuova.Store();
                }

            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore impostando la fonte predefinita", exc);
            }
        }

        /// <summary>
        /// Returns the current proposal's default source ID as an integer, or -1 when there is no
        /// proposal, no default source, an empty ID or one that is not an integer: "12" gives 12,
        /// "A7" gives -1, and "0" gives 0, which callers accept.
        /// </summary>
        int GetIdFontePredefinita()
        {
            string id = string.Empty;
            if (estensione.PropostaCorrente != null && estensione.PropostaCorrente.FontePredefinita != null && !String.IsNullOrEmpty(estensione.PropostaCorrente.FontePredefinita.ID_FONTE))
            {
                id = estensione.PropostaCorrente.FontePredefinita.ID_FONTE;
            }
            int idFontePredef = -1;
            if (!string.IsNullOrEmpty(id))
            {
                if (!Int32.TryParse(id, out idFontePredef))
                {
                    idFontePredef = -1;
                }
            }

            return idFontePredef;
        }

        /// <summary>
        /// On every save the proposal's state is set to Validare_Localmente and written out through
        /// UtilsDBTR.updatePropostaCorrente, marking the saved proposal for local validation.
        /// </summary>
        void Events2_OnSaveEdits()
        {
            GestioneStartup();
            if (estensione.PropostaCorrente != null)
            {
                estensione.PropostaCorrente.Stato = LANRATEC.DBTopo.EditorArcGIS.Utils.StatoProposta.Validare_Localmente;
                LANRATEC.DBTopo.EditorArcGIS.Utils.UtilsDBTR.updatePropostaCorrente(estensione.PropostaCorrente);
            }
        }

        /// <summary>
        /// Handles each new feature or row of the proposal, in this order: zone check, default
        /// values, DT_CREAZ and TP_MODIF, the log entry, then the creation cascade with
        /// automaticMode forced to true. Rows of the log class are skipped. Exceptions inside the
        /// try block are logged and do not cancel the edit.
        /// </summary>
        void Events_OnCreateFeature(IObject obj)
        {
            #region Gestione Create Feature
            GestioneStartup();
            if (estensione.State == ExtensionState.Enabled)
            {
                if (estensione.PropostaCorrente == null) return;
                try
                {
                    if (obj == null) return;
                    string nomeClasse = UiUtils.GetNome(obj.Table);
                    // Case-sensitive comparison: only a class named exactly OPERAZIONI_PROPOSTE is
                    // skipped.
                    if (String.Compare(nomeClasse, OperazioniProposteFcName) == 0)
                    {
                        return;
                    }
                    bool esterna = false;
                    if (obj is IFeature) esterna = VerificaEditingInZonaDiAggiornamento(obj as IFeature, 'I');
                    IRow riga = obj;
                    // automaticMode is passed before it is forced to true below, so a feature
                    // drawn by the user gets the outer value; if this handler is re-entered while
                    // a cascade is running, that call passes true.
                    SetDefaultValues(ref riga, ref estensione, automaticMode);
                    int indexDataCreazione = riga.Fields.FindField("DT_CREAZ");
                    // Written after SetDefaultValues, so the current time replaces any configured
                    // default; RichiediDataFineValidità later treats a filled DT_CREAZ as a reason
                    // not to ask for an end date.
                    if (indexDataCreazione >= 0) riga.set_Value(indexDataCreazione, DateTime.Now);
                    int indexFlag = riga.Fields.FindField("TP_MODIF");
                    // Codes for new features: 1 in a normal proposal; in a reduced proposal 11, or
                    // 15 for classes whose name ends with the deletion suffix. Padded to "001",
                    // "011" or "015", their last digit is 1 or 5, so FlagModifica keeps these
                    // codes when the feature is later edited.
                    if (indexFlag >= 0)
                    {
                        if (!estensione.PropostaCorrente.Ridotta)
                            riga.set_Value(indexFlag, (int)tipoModifica.PrimoCaricamento);
                        else
                        {
                            if (!nomeClasse.EndsWith(Properties.Resources.SUFFISSO_CLASSI_CANCELLAZIONE))
                            {
                                riga.set_Value(indexFlag, (int)tipoModifica.PrimoCaricamentoRidotta);
                            }
                            else
                            {
                                // Classi di cancellazione
                                riga.set_Value(indexFlag, (int)tipoModifica.CancellazioneRidotta);
                            }
                        }
                    }
                    // logging delle operazioni
                    LogAggiornamenti(obj, 'I', esterna: esterna); // Segnalazione degli inserimenti che risultano esterni alla zona di aggiornamento
                    // The previous value is restored after the cascade instead of being set to
                    // false, so a nested handler call does not switch an outer automatic call back
                    // to manual.
                    bool precAutomaticMode = automaticMode;
                    automaticMode = true;
                    if (obj is IFeature)
                    {
                        // The cascade runs after logging, so any log rows written for features the
                        // cascade creates come after the row of this feature.
                        CreazioneFeature(obj as IFeature);

                    }
                    else if (obj != null) CreazioneRiga(obj);
                    automaticMode = precAutomaticMode;

                }
                catch (Exception exc)
                {
                    UiUtils.log_error("Errore inaspettato di gestione creazione feature/row", exc);
                }
            }
            #endregion
        }
        /// <summary>
        /// Handles an edited feature or row: zone check with 'M', a log entry carrying the current
        /// DT_FIN_VAL value when the feature has that field, then ModificaFeature for features or
        /// ModificaTabella for rows, with automaticMode forced to true meanwhile.
        /// </summary>
        void Events_OnChangeFeature(IObject obj)
        {
            #region Gestione Change Feature
            GestioneStartup();
            if (estensione.State == ExtensionState.Enabled)
            {
                if (estensione.PropostaCorrente == null) return;
                string nomeClasse = UiUtils.GetNome(obj.Table);
                if (String.Compare(nomeClasse, OperazioniProposteFcName) == 0) return;
                bool esterna = false;
                if (obj is IFeature) esterna = VerificaEditingInZonaDiAggiornamento(obj as IFeature, 'M');
                // Aggiornamento log operazioni
                //recupero la data di fine validità per l'aggiornamento dell'id in post-process
                DateTime? dataFineValidita = null;
                if (obj is IFeature)
                {
                    IFeature feature = (IFeature)obj;
                    int indexFineValidita = feature.Fields.FindField(NomeCampoDataFinVal);
                    if (indexFineValidita != -1)
                    {
                        // The value is taken as stored: DBNull or a non-date value becomes null
                        // and no end date is logged; edits never open the end-date dialog.
                        dataFineValidita = feature.get_Value(indexFineValidita) as DateTime?;
                    }
                }
                LogAggiornamenti(obj, 'M', dataFineValidita, esterna);
                bool precAutomaticMode = automaticMode;
                automaticMode = true;
                if (obj is IFeature)
                {
                    ModificaFeature(obj as IFeature);
                }
                else if (obj != null) ModificaTabella(obj);
                automaticMode = precAutomaticMode;
            }
            #endregion
        }

        /// <summary>
        /// Handles a deletion. It returns at once while a custom split is running, because that
        /// tool handles deletions itself. Otherwise it checks the zone with 'C', resolves the
        /// end-of-validity date, logs the operation and runs the delete cascade with automaticMode
        /// and inCancellazione set.
        /// </summary>
        void Events_OnDeleteFeature(IObject obj)
        {
            #region Gestione Delete Feature
            GestioneStartup();
            if (estensione.State == ExtensionState.Enabled)
            {
                if (estensione.PropostaCorrente == null) return;
                if (estensione.CustomSplitInCorso) return; // In questo caso gestisco la cancellazione nel tool
                string nomeClasse = UiUtils.GetNome(obj.Table);
                if (String.Compare(nomeClasse, OperazioniProposteFcName) == 0) return;
                // Aggiornamento log operazioni
                bool esterna = false;
                if (obj is IFeature) esterna = VerificaEditingInZonaDiAggiornamento(obj as IFeature, 'C');

                DateTime? dataFineValidita;
                // Resolved before LogAggiornamenti so the date, possibly typed into the dialog, is
                // stored in the log row; the dialog therefore appears before any dependent data is
                // removed.
                dataFineValidita = GestioneDataFineValidita(obj);
                // Segnalazione delle cancellazioni di elementi al di fuori della zona di aggiornamento
                LogAggiornamenti(obj, 'C', dataFineValidita, esterna);
                bool precAutomaticMode = automaticMode;
                automaticMode = true;
                // inCancellazione is saved and restored around the cascade, also when it throws.
                // While it is set, ModificaFeature does not create network junctions for features
                // changed by the deletion cascade.
                bool precInCancellazione = inCancellazione;
                inCancellazione = true;
                try
                {
                    if (obj is IFeature)
                    {
                        CancellaFeature(obj as IFeature, esterna);

                    }
                    else if (obj != null) CancellaRiga(obj);
                }
                finally
                {
                    automaticMode = precAutomaticMode;
                    inCancellazione = precInCancellazione;
                }
            }
            #endregion
        }

        /// <summary>
        /// The topology combo follows the layer of the newly chosen template; a template whose
        /// layer is not a feature layer changes nothing, and a null template clears the topology
        /// selection.
        /// </summary>
        void Events5_OnCurrentTemplateChanged(IEditTemplate editTemplate)
        {
            #region Cambio template
            GestioneStartup();
            if (estensione.State == ExtensionState.Enabled)
            {
                if (estensione.PropostaCorrente == null) return;
                if (editTemplate != null)
                {
                    if (editTemplate.Layer is IFeatureLayer)
                    {
                        mapTopologies.SelezionaTopologiaDaLayer(editTemplate.Layer as IFeatureLayer);
                    }
                }
                else
                {
                    // Editing dei layer di Reference
                    mapTopologies.DeselezionaTopologia();
                }
            }
            #endregion
        }
        #endregion
        #region Gestioni

        /// <summary>
        /// Works out the end-of-validity date for a deleted object. Returns null for objects
        /// without geometry, during a reduced-proposal import, or when the class has no DT_FIN_VAL
        /// field, and returns the stored value if one is set. Otherwise, when
        /// RichiediDataFineValidità says so, a dialog asks the user and the answer is also kept on
        /// the proposal as DataFineValiditaImpostata. For a principal class that needs no prompt,
        /// the proposal's default text for DT_FIN_VAL is parsed with the it-IT culture (day before
        /// month) and used if it parses.
        /// </summary>
        DateTime? GestioneDataFineValidita(IObject obj)
        {
            DateTime? dataFineValidita = null;
            if (!(obj is IFeature)) return null;
            if (estensione.PropostaCorrente.ImportRidottaAvviata) return null;
            IFeature feature = (IFeature)obj;
            // Se il campo non esiste non viene gestita la data di fine validità
            int indexFineValidita = feature.Fields.FindField(NomeCampoDataFinVal);
            if (indexFineValidita == -1) return null;
            dataFineValidita = feature.get_Value(indexFineValidita) as DateTime?;
            if (dataFineValidita.HasValue) return dataFineValidita;

            string nomeClasse = GetNomeClasse(obj);
            bool richiediData = RichiediDataFineValidità(obj);
            bool principale = estensione.IsClassePrincipale(nomeClasse);
            if (richiediData)
            {
                string id_e = string.Empty;
                int indexIDE = feature.Fields.FindField("ID_E");
                // A null ID_E gives null, and the dialog shows it empty.
                id_e = indexIDE != -1 ? feature.get_Value(indexIDE) as string : string.Empty;
                using (Finestre.frmDataFineValProposta dataFinVal = new Finestre.frmDataFineValProposta(estensione.PropostaCorrente, nomeClasse, id_e))
                {
                    UiUtils.SettaFinestra(dataFinVal, ArcMap.Application);
                    // The date is read from the form after it closes, whatever DialogResult it
                    // returned.
                    DialogResult dlgRes = dataFinVal.ShowDialog();
                    dataFineValidita = dataFinVal.DataFineValidita;
                    estensione.PropostaCorrente.DataFineValiditaImpostata = dataFineValidita;
                }
            }
            else if (!richiediData & principale)
            {
                // Se la data di cessazione non è stata richiesta per una classe principale
                // la prendo dai valori di default della proposta
                CultureInfo ci = new CultureInfo("it-IT");
                DateTime tmp = new DateTime();
                LANRATEC.DBTopo.EditorArcGIS.Utils.ValoreDefaultCampo valoreDefault = estensione.PropostaCorrente.GetValoriDefaultByClasseAndCampo(nomeClasse, NomeCampoDataFinVal);
                // With no default, or one that does not parse as an it-IT date, the result stays
                // null and the log row gets no end date.
                if (valoreDefault != null && DateTime.TryParse(valoreDefault.Valore, ci, DateTimeStyles.None, out tmp))
                {
                    dataFineValidita = tmp;
                }
            }

            return dataFineValidita;
        }

        /// <summary>
        /// Only ISTANZA_FONTE_AS rows have follow-up on delete: removing a source link is handled
        /// like editing it, so ModificaFonte flags the principal features that the link referred
        /// to. Rows of other tables are ignored; exceptions are logged together with the class
        /// name.
        /// </summary>
        private void CancellaRiga(IRow riga)
        {
            string classe = string.Empty;
            try
            {
                ITable table = riga.Table;
                classe = UiUtils.GetNome(table);
                if (classe == "ISTANZA_FONTE_AS")
                {
                    ModificaFonte(riga, table, classe);
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato cancellazione riga; classe: " + classe, exc);
            }
        }

        /// <summary>
        /// Runs the delete cascade for a feature. With a reduced proposal, or none, the feature is
        /// first copied into its deletion class, so the removal leaves a record. The cleanup steps
        /// run only when neither the custom split nor the custom merge is in progress, and each of
        /// them reads its key values from the feature being deleted.
        /// </summary>
        private void CancellaFeature(IFeature feature, bool esterna)
        {
            GestioneStartup();
            if (estensione.PropostaCorrente == null || estensione.PropostaCorrente.Ridotta)
            {
                AggiungiFeatureCancellata(ref feature); // Aggiunge la feature alle FC di cancellazione
            }
            if (!IsCustomSplitTool() && !IsCustomMergeTool())
            {
                CancellaElementiDipendenti(ref feature); // Cancella le feature in relazione topologica
                CancellaRelazioniAlfanumeriche(ref feature); // Cancella le relazioni alfanumeriche
                CancellaRelazioniNN(ref feature); // Cancella le relazioni alfanumeriche N:N
                CancellaFontiCollegate(ref feature); // Cancella i collegamenti alle fonti
                AggiornaPadre(ref feature); // Aggiorna il padre (es. se cancello una particella aggiorna i civici collegati)
            }

        }

        /// <summary>
        /// Unlike IsCustomSplitTool, this reads the extension's CustomMergeInCorso flag instead of
        /// the current tool's name.
        /// </summary>
        bool IsCustomMergeTool()
        {
            return estensione.CustomMergeInCorso;
        }

        /// <summary>
        /// Finds or creates the deletion class for the feature's class and copies the feature into
        /// it; its name is the class name followed by SUFFISSO_CLASSI_CANCELLAZIONE. Features
        /// outside the proposal's edit workspace (paths compared case-insensitively), features of a
        /// deletion class and features of classes starting with ERRORI_VALIDAZIONE are skipped. The
        /// deletion-class test also keeps a record from being copied again when the record itself
        /// is deleted. Exceptions are logged with the class name.
        /// </summary>
        void AggiungiFeatureCancellata(ref IFeature feature)
        {
            string classe = string.Empty;
            try
            {

                string workspaceCorrente = estensione.PropostaCorrente.WorkspaceClassiEdit;
                IFeatureClass fcCorrente = (IFeatureClass)feature.Class;
                IWorkspace workspace = ((IDataset)fcCorrente).Workspace;
                IFeatureWorkspace featureWorkspace = (IFeatureWorkspace)workspace;
                classe = UiUtils.GetNome(fcCorrente);
                if (String.Compare(workspaceCorrente, workspace.PathName, true) != 0)
                    return;
                if (classe.EndsWith(Properties.Resources.SUFFISSO_CLASSI_CANCELLAZIONE))
                    return;
                if (classe.StartsWith("ERRORI_VALIDAZIONE")) return;
                string nomeFC = classe + Properties.Resources.SUFFISSO_CLASSI_CANCELLAZIONE;
                IFeatureClass outputFC = null;
                // OpenFeatureClass throws when the class does not exist yet; the exception is
                // swallowed and the null outputFC then leads to creating the class from the
                // current one.
                try
                {
                    outputFC = featureWorkspace.OpenFeatureClass(nomeFC);
                }
                catch
                {
                }
                // Se non esiste la classe di cancellazione la creo
                if (outputFC == null) outputFC = CreateFCFromExistingFC(fcCorrente, workspace, nomeFC);

                AggiungiFeatureCancellata(ref feature, ref outputFC);
                outputFC = null;
                workspace = null;
                fcCorrente = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato creazione feature cancellata; classe: " + classe, exc);
            }


        }

        /// <summary>
        /// Aggiunge una feature alla classe di cancellazione
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="pFCCancellazioni"></param>
        void AggiungiFeatureCancellata(ref IFeature feature, ref IFeatureClass pFCCancellazioni)
        {

            // The new record is filled from the deleted feature by UiUtils.copia_valori_2. When
            // the target has a TP_MODIF field the record is marked 15 (CancellazioneRidotta),
            // given a copy of the original geometry and stored.
            IFeature currentFeature = pFCCancellazioni.CreateFeature();
            UiUtils.copia_valori_2(feature, currentFeature);

            int indexTpModif = currentFeature.Fields.FindField("TP_MODIF");
            if (indexTpModif >= 0)
            {
                currentFeature.set_Value(indexTpModif, (int)tipoModifica.CancellazioneRidotta);
                //memorizzo geometria non bufferizzata
                currentFeature.Shape = feature.ShapeCopy;
                currentFeature.Store();
            }

        }
        /// <summary>
        /// Creates a feature class named sNewFCName in the DM_EC_FD feature dataset of pWS, with
        /// the same fields as pTemplateFC. The template's OID field is replaced by a fresh OID
        /// field named ObjectID; every other field is cloned. The field set is checked by a
        /// FieldChecker bound to pWS, and the class is created from the validated set, the
        /// template's CLSID, a simple feature type and a shape field named "Shape".
        /// </summary>
        public IFeatureClass CreateFCFromExistingFC(IFeatureClass pTemplateFC, IWorkspace pWS, string sNewFCName)
        {

            IFeatureClass pOutputFC;
            IFieldChecker ipFldCheck = new FieldCheckerClass();

            // Il field checker valida i campi rispetto al workspace di destinazione
            ipFldCheck.ValidateWorkspace = pWS;

            // Collezione dei campi copiata dalla feature class di partenza
            Fields pFields;

            pFields = new FieldsClass();
            IFieldsEdit pFieldsEdit = pFields as IFieldsEdit;

            // The collection is sized first so set_Field can fill each slot by index, which keeps
            // the template's field order.
            pFieldsEdit.FieldCount_2 = pTemplateFC.Fields.FieldCount;

            IClone pClone;
            IField2 pClonefield;
            IField2 pOIDField;
            IFieldEdit2 pOIDFieldEdit;

            for (int i = 0; i < pTemplateFC.Fields.FieldCount; i++)
            {

                // Force to write ObjectID and force OID in fc mantaining in other fc the same fieldName
                if (pTemplateFC.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeOID)
                {
                    pOIDField = new ESRI.ArcGIS.Geodatabase.Field() as IField2;
                    pOIDFieldEdit = (IFieldEdit2)pOIDField;
                    pOIDFieldEdit.Name_2 = "ObjectID";
                    pOIDFieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;
                    pFieldsEdit.set_Field(i, pOIDField as IField);
                }
                else
                {
                    pClone = (IClone)pTemplateFC.Fields.get_Field(i);
                    pClonefield = (IField2)pClone.Clone();
                    pFieldsEdit.set_Field(i, (IField)pClonefield);
                }
            }

            // Validazione della collezione dei campi
            IEnumFieldError pEnumFldError = null;
            IFields pValidatedFields = null;

            // Validate returns a corrected copy of the field set in pValidatedFields, adjusted to
            // the rules of the target workspace, and that copy is what the class is created with.
            ipFldCheck.Validate(pFields as IFields, out pEnumFldError, out pValidatedFields);

            UID pCLSID;
            string shapefield;
            pCLSID = pTemplateFC.CLSID as UID;
            // The geometry field is named by this fixed string, so the template's geometry field
            // is expected to be called Shape.
            shapefield = "Shape";

            IFeatureWorkspace pFeatureWS = (IFeatureWorkspace)pWS;
            // The deletion class always goes into the DM_EC_FD feature dataset, whichever dataset
            // the template class belongs to.
            IFeatureDataset feature_ds = pFeatureWS.OpenFeatureDataset("DM_EC_FD");
            pOutputFC = feature_ds.CreateFeatureClass(sNewFCName, pValidatedFields, pCLSID, null, esriFeatureType.esriFTSimple, shapefield, "");

            return pOutputFC;
        }

        /// <summary>
        /// After a deletion, touches the parent record: every feature in the parent class returned
        /// by UtilsDBTR.GetFeatureClassPadre with the same ID_E gets DT_MODIF set to the current
        /// time and is stored. This happens only when the deleted feature's class has no configured
        /// non-empty ID_E default; features without an ID_E field, or classes without a parent
        /// class, are left alone.
        /// </summary>
        private void AggiornaPadre(ref IFeature feature)
        {
            // I campi di data e flag sui padri non vengono aggiornati in quanto presumo che sia già stata fatta
            // un'operazione di modifica sul padre o a livello di alfanumerica o grafica
            IFeatureClass fcCorrente = (IFeatureClass)feature.Class;
            string nomeClasse = UiUtils.GetNome(fcCorrente);
            int indexID_E = feature.Fields.FindField("ID_E");
            if (indexID_E < 0) return;
            // The default lookup compares class and field names exactly, without case folding.
            DefaultValue valDefaultID_E = estensione.ValoriDefault.FirstOrDefault(v => v.Classe == nomeClasse
                                                                                        && v.Campo == "ID_E");

            // Se non è stato specificato un valore di default (tipico delle FONTI e dei loro oggetti (ISTANZAFONTE, 
            // ISTANZA_FONTE_AS, etc ...)) aggiorna anche il padre: ad es. con la cancellazione di civici devo aggiornare la 
            // data di modifica del civico corrispondente
            if (valDefaultID_E == null || string.IsNullOrEmpty(valDefaultID_E.Valore))
            {
                IFeatureClass pFCPadre = Utils.UtilsDBTR.GetFeatureClassPadre(ref feature);
                if (pFCPadre != null)
                {
                    // L'oggetto padre viene identificato tramite il valore dell'attributo ID_E
                    string id = feature.get_Value(feature.Fields.FindField("ID_E")).ToString();

                    IQueryFilter queryFilter = new QueryFilter();
                    // QuotaSql doubles single quotes, so an ID_E of AB'1 gives the clause ID_E =
                    // 'AB''1'.
                    queryFilter.WhereClause = string.Format("{0} = '{1}'", "ID_E", QuotaSql(id));
                    IFeatureCursor cursorPadre = pFCPadre.Search(queryFilter, false);
                    IFeature featurePadre = cursorPadre.NextFeature();
                    while (featurePadre != null)
                    {
                        featurePadre.set_Value(featurePadre.Fields.FindField("DT_MODIF"), DateTime.Now);
                        featurePadre.Store();
                        featurePadre = cursorPadre.NextFeature();
                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursorPadre);
                    cursorPadre = null;
                }
            }
        }

        /// <summary>
        /// Deletes the link rows of each N:N relation (Cardinalita "3") in which the feature's
        /// class is origin or destination. For each relation the link table is opened in the
        /// feature's workspace, and every row whose FK equals the feature's key, compared as quoted
        /// text, is deleted. If the class matches both ends of a relation, the origin's key pair is
        /// used.
        /// </summary>
        private void CancellaRelazioniNN(ref IFeature feature)
        {
            IFeatureClass fcCorrente = (IFeatureClass)feature.Class;
            string nome = UiUtils.GetNome(fcCorrente);
            // EndsWith lets a configured name that has some prefix before the class name match as
            // well.
            IEnumerable<LANRATEC.DBTopo.EditorArcGIS.Relazione> listaRelMod = estensione.Relazioni.Where(r => (r.Origine.EndsWith(nome) || r.Destinazione.EndsWith(nome)) && r.Cardinalita == "3");
            foreach (LANRATEC.DBTopo.EditorArcGIS.Relazione rel in listaRelMod)
            {
                // The link table is found by the relation's Tabella name in the feature's own
                // workspace; when it is missing, that relation is skipped.
                ITable tabellaCollegata = UiUtils.get_standalone_table(((IDataset)fcCorrente).Workspace, rel.Tabella);
                if (tabellaCollegata != null)
                {
                    string pk = string.Empty;
                    string fk = string.Empty;
                    if (rel.Origine.EndsWith(nome))
                    {
                        pk = rel.PKOrigine;
                        fk = rel.FKOrigine;
                    }
                    else
                    {
                        pk = rel.PKDestinazione;
                        fk = rel.FKDestinazione;
                    }
                    int indexPk = feature.Fields.FindField(pk);
                    int indexFk = tabellaCollegata.Fields.FindField(fk);
                    if (indexPk >= 0 && indexFk >= 0)
                    {
                        string valPk = string.Format("{0}", feature.get_Value(indexPk));
                        IQueryFilter queryFilter = new QueryFilter();
                        queryFilter.WhereClause = string.Format("{0} = '{1}'", fk, QuotaSql(valPk));
                        ICursor cursor = tabellaCollegata.Search(queryFilter, false);
                        IRow row = cursor.NextRow();
                        while (row != null)
                        {
                            // Cancellazione relazione N:N        
                            row.Delete();
                            row = cursor.NextRow();
                        }
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                        cursor = null;
                        queryFilter = null;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Removes the feature's source links: every ISTANZA_FONTE_AS row in the feature's
        /// workspace with the same ID_E is deleted. Features without the metadata fields checked by
        /// UtilsDBTR.HaCampiMetadati, or without an ID_E field, are left untouched.
        /// </summary>
        private void CancellaFontiCollegate(ref IFeature feature)
        {
            if (!Utils.UtilsDBTR.HaCampiMetadati(ref feature)) return;
            IFeatureClass fcCorrente = (IFeatureClass)feature.Class;
            ITable tabellaCollegata = UiUtils.get_standalone_table(((IDataset)fcCorrente).Workspace, "ISTANZA_FONTE_AS");
            if (tabellaCollegata != null)
            {
                int indexID_E = feature.Fields.FindField("ID_E");
                if (indexID_E < 0) return;
                string id_E = string.Format("{0}", feature.get_Value(indexID_E));
                IQueryFilter queryFilter = new QueryFilter();
                queryFilter.WhereClause = string.Format("ID_E = '{0}'", QuotaSql(id_E));
                foreach (IRow rigaCollegata in tabellaCollegata.SearchIter(queryFilter, false))
                {
                    rigaCollegata.Delete();
                }
                queryFilter = null;
            }
        }


        /// <summary>
        /// Deletes rows of standalone tables that depend on the feature through non-N:N relations
        /// where its class is the origin, matching FKOrigine in the table with the feature's
        /// PKOrigine value. Destinations found as feature classes in the focus map are skipped
        /// here; they are removed only by CancellaElementiDipendenti, and only when a Cancellazione
        /// rule names them.
        /// </summary>
        void CancellaRelazioniAlfanumeriche(ref IFeature feature)
        {
            IFeatureClass fcCorrente = (IFeatureClass)feature.Class;
            string nome = UiUtils.GetNome(fcCorrente);
            IEnumerable<LANRATEC.DBTopo.EditorArcGIS.Relazione> listaRel = estensione.Relazioni.Where(r => r.Origine.EndsWith(nome) && r.Cardinalita != "3");
            foreach (LANRATEC.DBTopo.EditorArcGIS.Relazione rel in listaRel)
            {
                IFeatureClass fcDestinazione = UiUtils.get_feature_class(ArcMap.Document.FocusMap, rel.Destinazione);
                if (fcDestinazione == null)
                {
                    ITable tabellaCollegata = UiUtils.get_standalone_table(((IDataset)fcCorrente).Workspace, rel.Destinazione);
                    if (tabellaCollegata != null)
                    {
                        int indexPk = feature.Fields.FindField(rel.PKOrigine);
                        int indexFk = tabellaCollegata.Fields.FindField(rel.FKOrigine);
                        if (indexPk >= 0 && indexFk >= 0)
                        {
                            esriFieldType fieldType = tabellaCollegata.Fields.get_Field(indexFk).Type;
                            string valPk = string.Format("{0}", feature.get_Value(indexPk));
                            IQueryFilter queryFilter = new QueryFilter();
                            // Integer FK fields get an unquoted value, all others a quoted and
                            // escaped one: a key of 42 gives FKOrigine = 42 or FKOrigine = '42'.
                            if (fieldType == esriFieldType.esriFieldTypeInteger || fieldType == esriFieldType.esriFieldTypeSmallInteger)
                                queryFilter.WhereClause = string.Format("{0} = {1}", rel.FKOrigine, valPk);
                            else
                                queryFilter.WhereClause = string.Format("{0} = '{1}'", rel.FKOrigine, QuotaSql(valPk));
                            ICursor cursor = tabellaCollegata.Search(queryFilter, false);
                            IRow row = cursor.NextRow();
                            while (row != null)
                            {
                                row.Delete();
                                row = cursor.NextRow();
                            }
                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                            cursor = null;
                            queryFilter = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes features of dependent classes according to the Cancellazione rules whose
        /// ClasseCancellata ends with the feature's class name. For each target class present in
        /// the focus map, a non-N:N relation from this class to the target supplies the key pair,
        /// and every target feature whose FKOrigine equals this feature's PKOrigine value is
        /// deleted. A rule without such a relation is only logged; an exception ends the loop over
        /// the remaining rules and is logged.
        /// </summary>
        void CancellaElementiDipendenti(ref IFeature feature)
        {
            // Scopre le Feature Class dipendenti e le cancella
            try
            {
                IFeatureClass fcCorrente = (IFeatureClass)feature.Class;
                string nome = UiUtils.GetNome(fcCorrente);
                IEnumerable<LANRATEC.DBTopo.EditorArcGIS.Utils.Delete> listaDel = estensione.Cancellazione.Where(r => r.ClasseCancellata.EndsWith(nome));
                foreach (LANRATEC.DBTopo.EditorArcGIS.Utils.Delete rel in listaDel)
                {
                    IFeatureClass fcDestinazione = UiUtils.get_feature_class(ArcMap.Document.FocusMap, rel.ClasseDaCancellare);
                    if (fcDestinazione != null)
                    {
                        // Only the first relation running from this class to the target class is
                        // used.
                        LANRATEC.DBTopo.EditorArcGIS.Relazione relAlf = estensione.Relazioni.FirstOrDefault(r => r.Origine.EndsWith(nome)
                            && (r.Destinazione.EndsWith(rel.ClasseDaCancellare) && r.Cardinalita != "3"));
                        if (relAlf != null)
                        {
                            int indexPk = feature.Fields.FindField(relAlf.PKOrigine);
                            int indexFk = fcDestinazione.Fields.FindField(relAlf.FKOrigine);
                            if (indexPk >= 0 && indexFk >= 0)
                            {
                                string valPk = string.Format("{0}", feature.get_Value(indexPk));
                                IQueryFilter queryFilter = new QueryFilter();
                                queryFilter.WhereClause = string.Format("{0} = '{1}'", relAlf.FKOrigine, QuotaSql(valPk));
                                IFeatureCursor cursor = fcDestinazione.Search(queryFilter, false);
                                IFeature feat = cursor.NextFeature();
                                while (feat != null)
                                {
                                    feat.Delete();
                                    feat = cursor.NextFeature();
                                }
                                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                                cursor = null;
                                queryFilter = null;
                            }
                        }
                        else
                        {
                            UiUtils.log_error("Cancellazione senza relazione alfanumerica");
                        }
                    }
                    fcDestinazione = null;
                }
                fcCorrente = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore cancellando i figli", exc);
            }
        }
        /// <summary>
        /// Inserts one feature into OPERAZIONI_PROPOSTE for an operation: azione is 'I', 'M' or
        /// 'C', dataFineValidita goes to DT_FIN_VAL when present, and esterna goes to ESTERNA as 1
        /// or 0. Nothing is logged when DBLogMode is off, during the log's own insert, without a
        /// proposal, during a reduced import, when the log class is missing from the proposal's
        /// workspace, for objects of another workspace, or when no identifier field is found. Once
        /// the try block is entered, finally clears disableLog whatever happens.
        /// </summary>
        private void LogAggiornamenti(IObject obj, char azione, DateTime? dataFineValidita = null, bool esterna = false)
        {
            GestioneStartup();
            if (disableLog) return;
            if (!Properties.Settings.Default.DBLogMode) return; // Abilita/disabilita logging da configurazione
            // Non effettua logging delle operazioni quando sta leggendo una proposta ridotta
            if (estensione.PropostaCorrente == null) return;
            if (estensione.PropostaCorrente.ImportRidottaAvviata) return;
            string nomeClasse = string.Empty;
            try
            {
                // The log class is opened from the proposal's edit workspace path, independently
                // of the layers in the map.
                string workspaceCorrente = estensione.PropostaCorrente.WorkspaceClassiEdit;
                // Prendo la feature class delle operazioni di editing (esiste solo nella proposta estesa)
                IFeatureClass fcClassificazioneEdit = UiUtils.get_feature_class_from_Mdb(workspaceCorrente, OperazioniProposteFcName);
                if (fcClassificazioneEdit == null) return;
                // Prendo gli indici dei campi
                int indexTY_E = fcClassificazioneEdit.FindField("TY_E");
                // Only RIDOTTA, TY_E, DT_FIN_VAL and ID_E_2 are written conditionally below; the
                // other indices are used without a check.
                int indexIDAGG = fcClassificazioneEdit.FindField("ID_AGG");
                int indexID_ESEZ = fcClassificazioneEdit.FindField("SEZ_ID_E");
                int indexDataFineVal = fcClassificazioneEdit.FindField(NomeCampoDataFinVal);
                int indexDataAttuale = fcClassificazioneEdit.FindField("DATA");
                int indexClasse = fcClassificazioneEdit.FindField("CLASSE");
                int indexAzione = fcClassificazioneEdit.FindField("AZIONE");
                int indexTipologia = fcClassificazioneEdit.FindField("TIPO");
                int indexIDE = fcClassificazioneEdit.FindField("ID_E");
                int indexIDE2 = fcClassificazioneEdit.FindField("ID_E_2");
                int indexClassePrincipale = fcClassificazioneEdit.FindField("CLASSE_PRINCIPALE");
                int indexEsterna = fcClassificazioneEdit.FindField("ESTERNA");
                int indexRidotta = fcClassificazioneEdit.FindField("RIDOTTA");

                // Se la riga è un attributo di una feature recupero l'id elemento
                string value_idE = string.Empty;
                string value_idE2 = string.Empty;
                string nomeIdE = string.Empty;
                string nomeIdE2 = string.Empty;
                // The logged identifier is searched in this order: a field named ID_E; the
                // LogFieldsMapping entry for the table, which may also name a second field; the
                // first two fields whose names end in ID_E (with fields A_ID_E and B_ID_E, A_ID_E
                // goes to ID_E and B_ID_E to ID_E_2); finally the first field whose name starts
                // with ID_.
                if (obj is IFeature || obj is IRow)
                {
                    IRow riga = (IRow)obj;
                    ITable tabella = ((Object)riga.Table) as ITable;
                    string workspace = (((IDataset)tabella).Workspace).PathName;
                    if (String.Compare(workspaceCorrente, workspace, true) != 0) return;
                    int indexIdE = riga.Fields.FindField("ID_E");
                    if (indexIdE >= 0)
                    {
                        nomeIdE = "ID_E";
                        // "as string" turns a value that is not text, including DBNull, into null;
                        // only the last fallback below converts with ToString.
                        value_idE = riga.get_Value(indexIdE) as string;
                    }
                    if (string.IsNullOrEmpty(nomeIdE))
                    {
                        string tableName = UiUtils.GetNome(tabella);
                        LogFieldsMapping mapping = estensione.LogFieldsMapping.FirstOrDefault(map => map.Table == tableName);
                        if (mapping != null)
                        {
                            nomeIdE = mapping.IdE;
                            nomeIdE2 = mapping.IdE2;
                            value_idE = riga.getValue<string>(nomeIdE);
                            value_idE2 = riga.getValue<string>(nomeIdE2);
                        }
                        else
                        {
                            for (int i = 0; i < riga.Fields.FieldCount; i++)
                            {
                                string nomeCampo = riga.Fields.get_Field(i).Name;
                                if (nomeCampo.EndsWith("ID_E"))
                                    if (string.IsNullOrEmpty(nomeIdE))
                                    {
                                        nomeIdE = nomeCampo;
                                        value_idE = riga.get_Value(i) as string;
                                    }
                                    else
                                    {
                                        nomeIdE2 = nomeCampo;
                                        value_idE2 = riga.get_Value(i) as string;
                                        break;
                                    }
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(nomeIdE))
                    {
                        for (int i = 0; i < riga.Fields.FieldCount; i++)
                        {
                            string nomeCampo = riga.Fields.get_Field(i).Name;
                            if (nomeCampo.StartsWith("ID_"))
                            {
                                nomeIdE = nomeCampo;
                                object objval = riga.get_Value(i);
                                // DBNull leaves value_idE empty instead of writing the text of
                                // DBNull into the log.
                                if (!DBNull.Value.Equals(objval)) value_idE = riga.get_Value(i).ToString();
                                break;
                            }
                        }
                    }

                }
                // With no identifier field the operation is not logged at all.
                if (string.IsNullOrEmpty(nomeIdE)) return;
                disableLog = true; // Altrimenti viene loggata anche l'editing della tabella di log
                IFeature featureLOG = fcClassificazioneEdit.CreateFeature();

                // Log dell'operazione di editing: (classe, codice elemento editato, tipo di operazione: modifica/cancellazione/inserimento)
                string codiceTy = string.Empty;
                if (obj is IFeature)
                {
                    IFeature feature = obj as IFeature;
                    IFeatureClass fc = (IFeatureClass)feature.Class;
                    nomeClasse = UiUtils.GetNome(fc);
                    int indexTy_e = feature.Fields.FindField("TY_E");
                    codiceTy = indexTy_e == -1 ? String.Empty : feature.getValue<string>("TY_E");
                    // Polygons are logged with a copy of their own geometry; points and lines are
                    // buffered by 0.5 map units into a polygon.
                    if (feature.Shape.GeometryType == esriGeometryType.esriGeometryPolygon)
                    {
                        featureLOG.Shape = feature.ShapeCopy; // Per le geometrie areali copio la geometria
                    }
                    else
                    {
                        ITopologicalOperator op = (ITopologicalOperator)feature.Shape; // Per gli altri tipi di geometria faccio il buffer...
                        IGeometry geo = op.Buffer(0.5);
                        featureLOG.Shape = geo;
                        geo = null;
                        op = null;
                    }
                    fc = null;
                    feature = null;
                }
                else if (obj is IRow)
                {
                    // Table rows have no geometry, so their log feature is stored without a shape.
                    IRow riga = (IRow)obj;
                    ITable tabella = riga.Table;
                    nomeClasse = UiUtils.GetNome(tabella);
                    int indexTy_e = riga.Fields.FindField("TY_E");
                    codiceTy = indexTy_e == -1 ? String.Empty : riga.getValue<string>("TY_E");
                    tabella = null;
                    riga = null;

                }
                int ClassePrincipale = estensione.IsClassePrincipale(nomeClasse) ? 1 : 0;
                int esternaZona = esterna ? 1 : 0;
                int ridotta = estensione.PropostaCorrente.Ridotta ? 1 : 0;

                featureLOG.set_Value(indexDataAttuale, DateTime.Now);
                featureLOG.set_Value(indexClasse, nomeClasse);
                featureLOG.set_Value(indexAzione, azione.ToString());
                // The value reflects automaticMode at the moment of the call: "A" during a
                // handler's follow-up work, "M" for the user's own edit.
                featureLOG.set_Value(indexTipologia, automaticMode ? "A" : "M");
                featureLOG.set_Value(indexIDE, value_idE);
                featureLOG.set_Value(indexIDAGG, estensione.PropostaCorrente.Id);
                featureLOG.set_Value(indexClassePrincipale, ClassePrincipale);
                featureLOG.set_Value(indexEsterna, esternaZona);  // Segnala gli elementi editati fuori dalla zona di aggiornamento
                if (indexRidotta != -1) featureLOG.set_Value(indexRidotta, ridotta);
                if (!string.IsNullOrEmpty(codiceTy))
                {
                    featureLOG.set_Value(indexTY_E, codiceTy);
                }
                if (dataFineValidita.HasValue)
                {
                    featureLOG.set_Value(indexDataFineVal, dataFineValidita.Value);
                }
                if (!string.IsNullOrEmpty(nomeIdE2))
                {
                    featureLOG.set_Value(indexIDE2, value_idE2);
                }
                featureLOG.Store();
                featureLOG = null;
                fcClassificazioneEdit = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore nell'inserimento della riga di log delle operazioni; classe: " + nomeClasse, exc);
            }
            finally
            {
                disableLog = false;
            }
        }
        /// <summary>
        /// Reacts to a created or changed table row. ISTANZA_FONTE_AS rows always go to
        /// ModificaFonte. Other tables matter only in a reduced proposal: a link table of an N:N
        /// relation marks both linked features, and a table that is the destination of a relation
        /// with Cardinalita "2" marks its origin feature. Marking rewrites TP_MODIF as "11"
        /// followed by the old last digit. Exceptions are logged.
        /// </summary>
        private void ModificaTabella(IRow riga)
        {
            try
            {
                GestioneStartup();
                if (riga == null) return;

                if (estensione.PropostaCorrente == null) return;
                ITable tabella = riga.Table;
                string nomeTabella = UiUtils.GetNome(tabella);
                if (nomeTabella == "ISTANZA_FONTE_AS")
                {
                    ModificaFonte(riga, tabella, nomeTabella);
                    return;
                }
                // Il resto...
                if (!estensione.PropostaCorrente.Ridotta) return;
                // Relations are looked up by exact table name here, with no EndsWith matching.
                Relazione rel = estensione.Relazioni.FirstOrDefault(r => r.Tabella == nomeTabella && r.Cardinalita == "3");
                if (rel != null)
                {
                    // Se è presente in relazioni e la tabella gestisce relazioni N:N opero in maniera diversa, devo recuperare le due feature collegate in relazione...
                    string nomeFC1 = rel.Origine;
                    string pkVal1 = string.Format("{0}", riga.get_Value(riga.Fields.FindField(rel.FKOrigine)));
                    IFeatureClass featureClass1 = UiUtils.get_feature_class(ArcMap.Document.FocusMap, nomeFC1); //se non trova le feature class (perchè non editabili e presenti sulla mappa), non continua
                    if (featureClass1 == null)
                    {
                        UiUtils.log_error("Impossibile trovare la classe " + nomeFC1 + " in mappa");
                        return;
                    }
                    IQueryFilter queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = string.Format("{0} = '{1}'", rel.PKOrigine, QuotaSql(pkVal1));
                    // Only the first feature with the key is taken; any other feature with the
                    // same key is not marked.
                    IFeature feature1 = featureClass1.SearchIter(queryFilter, false).FirstOrDefault();
                    queryFilter = null;
                    featureClass1 = null;
                    if (feature1 == null)
                    {
                        UiUtils.log_error("Impossibile trovare la feature corrispondente in origine alla relazione");
                        return; //se non trova la corrispondente feature, non continua
                    }

                    // Recupero la feature di destinazione
                    string nomeFC2 = rel.Destinazione;
                    string pkVal2 = string.Format("{0}", riga.get_Value(riga.Fields.FindField(rel.FKDestinazione)));
                    IFeatureClass featureClass2 = UiUtils.get_feature_class(ArcMap.Document.FocusMap, nomeFC2); //se non trova le feature class (perchè non editabili e presenti sulla mappa), non continua
                    if (featureClass2 == null)
                    {
                        UiUtils.log_error("Impossibile trovare la classe " + nomeFC2 + " in mappa");
                        return;
                    }
                    IQueryFilter queryFilter2 = new QueryFilterClass();
                    queryFilter2.WhereClause = string.Format("{0} = '{1}'", rel.PKDestinazione, QuotaSql(pkVal2));
                    IFeature feature2 = featureClass2.SearchIter(queryFilter2, false).FirstOrDefault();
                    queryFilter2 = null;
                    featureClass2 = null;
                    if (feature2 == null)
                    {
                        UiUtils.log_error("Impossibile trovare la feature corrispondente in destinazione alla relazione");
                        return; //se non trova la corrispondente feature, non continua
                    }

                    // Adesso bisogna decorare le due feature come se fossero state modificate direttamente
                    int indexFlagModifica1 = feature1.Fields.FindField("TP_MODIF");
                    int indexFlagModifica2 = feature2.Fields.FindField("TP_MODIF");

                    if (indexFlagModifica1 > 0)
                    {
                        // Trace: an old value 3 pads to "0003", keeps "003" and becomes "113",
                        // stored as 113; 14 gives "014" and 114; 0 gives "000" and 110.
                        string flagOld = string.Format("000{0}", feature1.get_Value(indexFlagModifica1));
                        flagOld = flagOld.Substring(flagOld.Length - 3);
                        string primalettura = (11).ToString();
                        string tipomod = flagOld[2].ToString();
                        int newFlag = int.Parse(primalettura + tipomod);
                        feature1.set_Value(indexFlagModifica1, newFlag);
                        feature1.Store();
                    }
                    if (indexFlagModifica2 > 0)
                    {
                        string flagOld = string.Format("000{0}", feature2.get_Value(indexFlagModifica2));
                        flagOld = flagOld.Substring(flagOld.Length - 3);
                        string primalettura = (11).ToString();
                        string tipomod = flagOld[2].ToString();
                        int newFlag = int.Parse(primalettura + tipomod);
                        feature2.set_Value(indexFlagModifica2, newFlag);
                        feature2.Store();
                    }

                    tabella = null;
                    return;
                }
                // Se si arriva fin qui ora vuol dire che non gestisce relazioni N:N
                Relazione rel2 = estensione.Relazioni.FirstOrDefault(r => r.Destinazione == nomeTabella && r.Cardinalita == "2");
                // In questo caso recupero la feature identificata dalla chiave esterna (che è sulla origine della relazione), quindi
                // gestisco la notifica come se la feature fosse stata modificata direttamente
                if (rel2 != null)
                {
                    string pkVal = string.Format("{0}", riga.get_Value(riga.Fields.FindField(rel2.FKOrigine)));
                    if (pkVal == string.Empty) return; // Per la destinazione con cardinalità opzionale = 0
                    string nomeFC = rel2.Origine;
                    IFeatureClass featureClass = UiUtils.get_feature_class(ArcMap.Document.FocusMap, nomeFC); //se non trova le feature class (perchè non editabili e presenti sulla mappa), non continua
                    if (featureClass == null)
                    {
                        UiUtils.log_error("Impossibile trovare la classe " + nomeFC + " in mappa");
                        return;
                    }
                    IQueryFilter queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = string.Format("{0} = '{1}'", rel2.PKOrigine, QuotaSql(pkVal));
                    IFeature feature = featureClass.SearchIter(queryFilter, false).FirstOrDefault();
                    queryFilter = null;
                    featureClass = null;
                    if (feature == null)
                    {
                        UiUtils.log_error("Impossibile trovare la feature corrispondente in origine alla relazione");
                        return;
                    }

                    // Aggiorna flag di modifica
                    int indexFlagModifica = feature.Fields.FindField("TP_MODIF");
                    if (indexFlagModifica > 0)
                    {
                        string flagOld = string.Format("000{0}", feature.get_Value(indexFlagModifica));
                        flagOld = flagOld.Substring(flagOld.Length - 3);
                        string primalettura = (11).ToString();
                        string tipomod = flagOld[2].ToString();
                        int newFlag = int.Parse(primalettura + tipomod);
                        feature.set_Value(indexFlagModifica, newFlag);
                        feature.Store();
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore imprevisto gestione modifica tabelle", exc);
            }

        }

        /// <summary>
        /// Flags the principal features that a source link row refers to. The row's TY_E selects
        /// each principal class whose configured TY_E default equals it, and in each such class
        /// found in the map the first feature with the row's ID_E is updated. The last TP_MODIF
        /// digit decides: 1, 3 or 4 stay; 2 becomes 4; any other becomes 3, with the middle digit 1
        /// in a reduced proposal. Example: old 2 in a normal proposal gives "004", stored as 4; old
        /// 0 in a reduced proposal gives "013", stored as 13.
        /// </summary>
        private void ModificaFonte(IRow riga, ITable tabella, string nomeTabella)
        {
            int indexTY_E = riga.Fields.FindField("TY_E");
            int indexID_E = riga.Fields.FindField("ID_E");
            string tyE = string.Format("{0}", riga.get_Value(indexTY_E));
            string idE = string.Format("{0}", riga.get_Value(indexID_E));
            if (tyE != string.Empty && idE != string.Empty)
            {
                // Se vengono modificati i valori di una fonte per ogni mapping IST_TY_E -> TY_E segnalo la modifica degli elementi..
                // ... in cui compare la classe corrispondente a IST_TY_E e con lo stesso ID_E
                // Ristretto alle classi principali
                IEnumerable<DefaultValue> defaultValues = estensione.ValoriDefault.Where(v => v.Campo == "TY_E" && v.Valore == tyE && estensione.IsClassePrincipale(v.Classe));
                foreach (DefaultValue defaultValue in defaultValues)
                {
                    string nomeClasse = defaultValue.Classe;
                    // Recupera la feature di IST_TY_E con ID_E
                    IFeatureClass fc = UiUtils.get_feature_class(ArcMap.Document.FocusMap, nomeClasse);
                    if (fc != null)
                    {
                        IQueryFilter queryFilter = new QueryFilterClass();
                        // Only the first feature with this ID_E is marked in each class.
                        queryFilter.WhereClause = string.Format("ID_E = '{0}'", QuotaSql(idE));
                        IFeatureCursor cursor = fc.Search(queryFilter, false);
                        IFeature feature = cursor.NextFeature();
                        if (feature != null)
                        {
                            int indexFlagModifica = feature.Fields.FindField("TP_MODIF");
                            int indexDataModifica = feature.Fields.FindField("DT_MODIF");
                            if (indexFlagModifica >= 0)
                            {
                                string flagOld = string.Format("000{0}", feature.get_Value(indexFlagModifica));
                                flagOld = flagOld.Substring(flagOld.Length - 3);
                                // The third character of the padded code is the kind digit,
                                // compared with the enum's single-digit values in the switch.
                                int tipoMod = int.Parse(flagOld[2].ToString());//Prendo il terzo valore
                                switch (tipoMod) // non aggiorna se la feature è appena caricata o ha già gli attributi modificati
                                {
                                    case (int)tipoModifica.PrimoCaricamento:
                                    case (int)tipoModifica.Attributi:
                                    case (int)tipoModifica.Entrambe:
                                        break;
                                    default:
                                        int flag = tipoMod == (int)tipoModifica.Shape ? (int)tipoModifica.Entrambe : (int)tipoModifica.Attributi;
                                        string cifra = estensione.PropostaCorrente.Ridotta ? "1" : "0";
                                        string flagnew = flagOld[0] + cifra + flag; // la seconda cifra in base alla ridotta o normale
                                        int flagResult = int.Parse(flagnew);
                                        // DT_MODIF is stamped only on a feature never modified
                                        // before; a feature already flagged for shape changes
                                        // keeps its earlier date.
                                        if (tipoMod == (int)tipoModifica.Nessuna) feature.set_Value(indexDataModifica, System.DateTime.Now);
                                        feature.set_Value(indexFlagModifica, flagResult);
                                        feature.Store();
                                        break;
                                }
                            }
                        }
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                        cursor = null;
                    }
                }
            }
        }
        /// <summary>
        /// Imposta il valore di default del campo flag modifica per operazioni di modifica 
        /// </summary>
        /// <param name="feature"></param>
        void ModificaFeature(IFeature feature)
        {
            try
            {
                // The whole update is skipped while CreaEstremo stores an edge, and also when
                // neither the shape nor a tracked attribute really changed.
                if (!inGestioneNetwork)
                {
                    // Per non avere problemi di doppia notifica sulla topologia si verifica se sono state
                    // effettivamente modificate la geometria (Shape) o gli attributi; il tipo di modifica è gestito in FlagModifica
                    if (FeatureEffettivamenteModificata(feature))
                    {
                        FlagModifica(ref feature);
                        int indexData = feature.Fields.FindField("DT_MODIF");
                        if (indexData >= 0)
                        {
                            feature.set_Value(indexData, DateTime.Now);
                        }
                        // During a delete cascade the feature is still flagged and dated, but no
                        // new network junctions are created.
                        if (!inCancellazione)
                        {
                            CreazioneJunctionRetiGeometriche(feature);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore durante la modifica della feature", exc);
            }
        }

        /// <summary>
        /// True when IsShapeChanged or AreAttributesChanged reports a change; the attribute test
        /// ignores the bookkeeping fields this class writes itself.
        /// </summary>
        bool FeatureEffettivamenteModificata(IFeature feature)
        {
            return IsShapeChanged(feature) || AreAttributesChanged(feature);
        }

        /// <summary>
        /// Updates TP_MODIF on an edited feature. The old value is padded to three digits; the
        /// first digit is kept, the middle one becomes 1 in a reduced proposal and 0 otherwise, and
        /// the last becomes the new kind. A last digit of 1 or 5 is never changed. A never-modified
        /// feature takes the detected kind; a shape change on top of attributes, or attributes on
        /// top of a shape change, gives 4; 4 stays 4. Other combinations, such as the same kind
        /// again, leave the field as it is.
        /// </summary>
        private void FlagModifica(ref IFeature feature)
        {
            try
            {
                int indexTp = feature.Fields.FindField("TP_MODIF");
                if (indexTp < 0) return;
                int flagOld = 0;
                try
                {
                    object v = feature.get_Value(indexTp);
                    // If the stored value cannot be read or unboxed as an int, flagOld stays 0 and
                    // the feature is treated as never modified.
                    if (!System.DBNull.Value.Equals(v)) flagOld = (int)v;
                }
                catch
                {
                }
                // Local digit characters for the kinds; in this method both '1' and '5' mark a
                // newly loaded feature.
                char Nessuna = "0"[0];
                char PrimoCaricamentoRidotta = "1"[0];//tipo att primo caricamento normale
                char Shape = "2"[0];
                char Attributi = "3"[0]; // tipo att attributi 
                char Entrambe = "4"[0];
                char PrimoCaricamento = "5"[0];//tipo att primo caricamento
                char prRidotta = estensione.PropostaCorrente.Ridotta ? '1' : '0';
                string nuovoFlag = string.Empty;
                string oldFlag = "00" + flagOld;
                oldFlag = oldFlag.Substring(oldFlag.Length - 3);//Così gestisco i numeri a tre cifre 
                char letturaOld = oldFlag[0];
                char tipoModifOld = oldFlag[2];
                if (tipoModifOld == PrimoCaricamento || tipoModifOld == PrimoCaricamentoRidotta)
                    return; // Se viene modificata la feature appena creata memorizza la commessa di creazione
                //Gestisco i vari casi possibili in base alli valori di Nessuna, Shape, PrimoCaricamento, Attributi ed Entrambe
                bool shapeChanged = IsShapeChanged(feature);
                bool attributeChanged = AreAttributesChanged(feature);
                char tipomodind;
                if (shapeChanged && attributeChanged)
                {
                    tipomodind = Entrambe;
                }
                else if (shapeChanged)
                {
                    tipomodind = Shape;
                }
                else if (attributeChanged)
                {
                    tipomodind = Attributi;
                }
                else
                {
                    tipomodind = Nessuna;//situazione se l'attributo non è stato modificato e non  è stata fatta la redefinizione shape
                }
                char nuovoTipoModif = Nessuna;
                if (tipomodind != Nessuna) // se ho effettivamente notificato il cambiamento dell'attributo 
                {
                    if (tipoModifOld == Nessuna) nuovoTipoModif = tipomodind; // Se non è mai stato editato la flag impostata diventa tipoMod
                    else if (tipomodind == Shape && tipoModifOld == Attributi)
                        nuovoTipoModif = Entrambe;// Se flag precedente = attributi e tipoMod = shape il valore diventa proprietà di entrambi 
                    else if (tipomodind == Attributi && tipoModifOld == Shape)
                        nuovoTipoModif = Entrambe;// Se flag precedente = shape e tipoMod = attributi diventa proprietà di entrambi 
                    else if (tipoModifOld == Entrambe) nuovoTipoModif = tipoModifOld; //Se la proprietà attuale è entrambi rimane Entrambe 
                    //Se il flag=Relazione (aggregazione) il campo flag non viene modificato
                    if (nuovoTipoModif != Nessuna)
                    {
                        // Trace: old value 3 ("003") plus a shape-only change gives "0"+"0"+"4",
                        // stored as 4 in a normal proposal, or "014", stored as 14, in a reduced
                        // one.
                        string flagnew = string.Empty + letturaOld + prRidotta + nuovoTipoModif;
                        int flagResult = int.Parse(flagnew);
                        feature.set_Value(indexTp, flagResult);
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore aggiornamento flag modifica", exc);
            }
        }

        /// <summary>
        /// Checks IRowChanges.ValueChanged field by field and stops at the first change. Fields
        /// whose upper-cased names contain SHAPE, TP_MODIF, DT_MODIF or DT_CREAZ are skipped; since
        /// this is a substring test, derived fields such as SHAPE_LENGTH are skipped as well.
        /// </summary>
        bool AreAttributesChanged(IFeature feature)
        {
            IRowChanges featChanges = feature as IRowChanges;
            bool attributeChanged = false;
            for (int i = 0; i < feature.Fields.FieldCount; i++)
            {
                IField field = feature.Fields.get_Field(i);

                // skippa il controllo se il campo è la Shape
                if (field.Name.ToUpper().IndexOf("SHAPE") >= 0) continue;

                // skippa il controllo se il campo è flag o data di modifica (altrimenti si continua a notificare ogni modifica...)
                if (field.Name.ToUpper().IndexOf("TP_MODIF") >= 0) continue;
                if (field.Name.ToUpper().IndexOf("DT_MODIF") >= 0) continue;
                if (field.Name.ToUpper().IndexOf("DT_CREAZ") >= 0) continue;

                if (featChanges.get_ValueChanged(i))
                {
                    attributeChanged = true;
                    if (attributeChanged) break;
                }
            }
            return attributeChanged;
        }

        /// <summary>
        /// Reports a geometry change only when IFeatureChanges.ShapeChanged is set. A point counts
        /// as changed on that flag alone; any other geometry is compared with OriginalShape through
        /// UiUtils.GeometrieUguali, so a store whose geometry equals the original by that test does
        /// not count.
        /// </summary>
        bool IsShapeChanged(IFeature feature)
        {
            bool shapeChanged = false;
            IFeatureChanges featureChanges = (IFeatureChanges)feature;
            bool geometryIsChanged = featureChanges.ShapeChanged;
            bool usePolygonFix = false;
            if (geometryIsChanged)
            {
                if (geometryIsChanged && usePolygonFix) shapeChanged = true;
                else
                {
                    if (feature.Shape.GeometryType == esriGeometryType.esriGeometryPoint) shapeChanged = true;
                    else shapeChanged = !UiUtils.GeometrieUguali(feature.Shape, featureChanges.OriginalShape); // rileva anche le modifiche alle shape inferiori agli 0.1 decimali
                }
            }
            return shapeChanged;
        }

        /// <summary>
        /// A new table row is handled like a changed one: ModificaTabella marks the features that
        /// the row refers to.
        /// </summary>
        private void CreazioneRiga(IRow iRow)
        {
            try
            {
                ITable table = iRow.Table;
                string nomeTabella = UiUtils.GetNome(table);
                ModificaTabella(iRow);
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di gestione creazione riga", exc);
            }
        }

        /// <summary>
        /// Creation cascade for a new feature. A default source link is added unless a custom split
        /// or merge is running, except for point features produced by the custom split. While no
        /// tool whose name contains "split" is active, each Creazione rule for the class builds a
        /// related feature: ring outlines for polygon-to-polyline rules, otherwise a copy of the
        /// geometry. Finally, lines of a configured network get their end junctions. Exceptions are
        /// logged.
        /// </summary>
        private void CreazioneFeature(IFeature feature)
        {
            try
            {
                IFeatureClass fc = (IFeatureClass)feature.Class;
                string nomeClasse = UiUtils.GetNome(fc);
                IRow riga = feature;
                bool custSplit = IsCustomSplitTool();
                if (!(custSplit || IsCustomMergeTool()) //Esclude le feature in operazioni di merge/split
                    || (custSplit && feature.Shape is IPoint))//Nuova feature derivata da custom split
                {
                    // The link row is written into the link table of the feature's own workspace.
                    SetFontePredefinita(ref riga, ref estensione, ((IDataset)fc).Workspace);
                }
                if (!IsSplitTool()) //Esclude le feature in operazioni di split, già gestite dall'evento di split
                {
                    IEnumerable<Create> creazioniRel = estensione.Creazione.Where(r => r.ClasseCreata == nomeClasse);
                    foreach (Create relazione in creazioniRel)
                    {
                        if (Boundary(relazione))
                        {
                            CreaBoundaryConRingInterni(feature, relazione);

                        }
                        else
                        {
                            CreaFeatureInRelazioneTopologica(feature, relazione, esclusioneClasseCreazDipendenti);
                        }
                    }
                }
                // Junctions are created for every new line of a configured network, including
                // lines created while a split tool is active.
                CreazioneJunctionRetiGeometriche(feature);
                fc = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di gestione creazione feature", exc);
            }
        }

        /// <summary>
        /// True when the current tool's name contains "split" in any case; with no current tool the
        /// name is empty and the result is false.
        /// </summary>
        bool IsSplitTool()
        {
            string tooln = string.Empty;
            if (ArcMap.Application.CurrentTool != null) tooln = ArcMap.Application.CurrentTool.Name;
            return tooln.ToLower().IndexOf("split") >= 0;
        }

        /// <summary>
        /// Exact, case-insensitive comparison of the current tool's name with this add-in's split
        /// tool ID.
        /// </summary>
        bool IsCustomSplitTool()
        {
            string tooln = string.Empty;
            if (ArcMap.Application.CurrentTool != null) tooln = ArcMap.Application.CurrentTool.Name;
            return tooln.ToLower() == ThisAddIn.IDs.AddInTool_Split.ToLower();
        }

        /// <summary>
        /// A rule is a boundary rule when both classes are found in the focus map, the created
        /// class is polygonal and the target class is a polyline class; a class missing from the
        /// map gives false.
        /// </summary>
        private bool Boundary(Create relazione)
        {
            bool boundary = false;
            IFeatureClass fcCreata = UiUtils.get_feature_class(ArcMap.Document.FocusMap, relazione.ClasseCreata);
            IFeatureClass fcDest = UiUtils.get_feature_class(ArcMap.Document.FocusMap, relazione.ClasseDaCreare);
            if (fcCreata != null && fcDest != null)
            {
                if (fcCreata.ShapeType == esriGeometryType.esriGeometryPolygon && fcDest.ShapeType == esriGeometryType.esriGeometryPolyline)
                {
                    boundary = true;
                }
            }
            fcDest = null;
            fcCreata = null;
            return boundary;
        }

        /// <summary>
        /// Builds a single polyline from the topological boundary of the whole polygon, so all of
        /// its rings end up in one feature, and links it with CreaRelazioneAlfanumerica; exceptions
        /// are logged.
        /// </summary>
        private void CreaBoundary(IFeature feature, Create relazione)
        {


            try
            {
                IFeatureClass fc = UiUtils.get_feature_class(ArcMap.Document.FocusMap, relazione.ClasseDaCreare);
                if (fc != null)
                {
                    try
                    {
                        IFeature newFeature = fc.CreateFeature();
                        ITopologicalOperator3 topof = feature.ShapeCopy as ITopologicalOperator3;
                        newFeature.Shape = topof.Boundary;
                        newFeature.Store();
                        CreaRelazioneAlfanumerica(feature, newFeature);
                        newFeature = null;
                    }
                    catch (Exception exc)
                    {
                        UiUtils.log_error("Errore creando una feature", exc);
                    }
                }
                fc = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di creazione boundary", exc);
            }
        }
        /// <summary>
        /// Crea il boundary di una feature e lo associa alla fc passata come parametro, memorizza anche la relazione alfanumerica
        /// tra la feature passata come prima parametro e l'elemento creato.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="fcDestinazione"></param>
        /// <param name="ring"></param>
        public static void CreaBoundary(ref IFeature feature, ref IFeatureClass fcDestinazione, IGeometry ring)
        {
            try
            {
                IFeature newFeature = fcDestinazione.CreateFeature();
                // The ring's vertices are copied into a new polyline; because a ring ends where it
                // starts, the polyline closes on itself.
                IPolyline polyline = new PolylineClass();
                IPointCollection pointcollection = (IPointCollection)polyline;
                pointcollection.AddPointCollection((IPointCollection)ring);
                newFeature.Shape = polyline;
                newFeature.Store();
                CreaRelazioneAlfanumerica(feature, newFeature);
                newFeature = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore creando una feature", exc);
            }
        }

        /// <summary>
        /// Only polygon shapes produce outlines: for any other shape the IPolygon4 cast gives null
        /// and nothing is created.
        /// </summary>
        private void CreaBoundaryConRingInterni(IFeature feature, Create relazione)
        {
            try
            {
                IFeatureClass fc = UiUtils.get_feature_class(ArcMap.Document.FocusMap, relazione.ClasseDaCreare);
                if (fc != null)
                {
                    IPolygon4 polygon = feature.Shape as IPolygon4;
                    if (polygon != null)
                    {
                        CreaBoundaries(ref feature, ref fc, ref polygon);
                    }
                    polygon = null;
                }
                fc = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di creazione boundary", exc);
            }
        }

        /// <summary>
        /// Crea i boundary di tutti i ring di una feature in una classe di destinazione, memorizza anche la relazione alfanumerica...
        /// ...tra la feature passata come prima parametro e l'insieme degli elementi creati
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="fcDestinazione"></param>
        /// <param name="polygon"></param>
        public static void CreaBoundaries(ref IFeature feature, ref IFeatureClass fcDestinazione, ref IPolygon4 polygon)
        {
            // Each exterior ring, followed by each of its interior rings, becomes its own polyline
            // feature linked to the same source: a polygon with one outer ring and two holes gives
            // three features.
            IGeometryBag extRingBag = polygon.ExteriorRingBag;
            IGeometryCollection extRingColl = (IGeometryCollection)extRingBag;
            for (int i = 0; i < extRingColl.GeometryCount; i++)
            {
                IGeometry geom = extRingColl.get_Geometry(i);
                CreaBoundary(ref feature, ref fcDestinazione, geom);
                IGeometryBag intRingBag = polygon.get_InteriorRingBag((IRing)geom);
                IGeometryCollection intRingColl = (IGeometryCollection)intRingBag;
                for (int j = 0; j < intRingColl.GeometryCount; j++)
                {
                    IGeometry geom1 = intRingColl.get_Geometry(j);
                    CreaBoundary(ref feature, ref fcDestinazione, geom1);
                    geom1 = null;
                }
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(intRingColl);
                intRingColl = null;
                intRingBag = null;
                geom = null;
            }
            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(extRingColl);
            extRingColl = null;
            extRingBag = null;
        }

        /// <summary>
        /// For a polyline whose class ends one network's configured edge class name, finds or
        /// creates junction points at both ends in the network's junction class, and writes their
        /// ID_E into the edge fields named by the network's From and To settings. Other geometries
        /// and classes are ignored; exceptions are logged.
        /// </summary>
        private void CreazioneJunctionRetiGeometriche(IFeature feature)
        {
            try
            {
                if (feature.Shape is IPolyline)
                {
                    string nome = UiUtils.GetNome((IFeatureClass)feature.Class);
                    LANRATEC.DBTopo.EditorArcGIS.Utils.Network dettaglioNetwork = estensione.Networks.FirstOrDefault(n => n.EdgeClass.EndsWith(nome));
                    if (dettaglioNetwork != null)
                    {
                        IFeatureClass junctionClass = UiUtils.get_feature_class(ArcMap.Document.FocusMap, dettaglioNetwork.JunctionClass);
                        IPolyline polyline = feature.Shape as IPolyline;

                        // Primo estremo
                        CreaEstremo(ref feature, polyline.FromPoint, "FROM", nome, ref junctionClass, dettaglioNetwork.From);
                        // Secondo estremo
                        CreaEstremo(ref feature, polyline.ToPoint, "TO", nome, ref junctionClass, dettaglioNetwork.To);

                        junctionClass = null;
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore imprevisto di gestione network", exc);
            }
        }

        /// <summary>
        /// Links one end of an edge to a junction. Junctions within 0.05 map units of the end point
        /// are searched; with none, a new point is created exactly at the end, otherwise the first
        /// one found is used. Its ID_E is written into campoRelazione on the edge, which is stored
        /// again. Example: with an end at (100, 200) and a junction at (100.03, 200), the existing
        /// junction is reused. An empty ID_E or an empty or missing field name leaves the edge
        /// untouched.
        /// </summary>
        private void CreaEstremo(ref IFeature feature, IPoint punto, string estremo, string nomeLinee, ref IFeatureClass punti, string campoRelazione)
        {
            inGestioneNetwork = true; //Evita che durante l'editing dei caratteri alfanumerici dei punti vengano creati ulteriori duplicati dei punti originali grazie alla topologia gestita dal tool network
            try
            {
                string sFeatCls = UiUtils.GetNome(punti);
                ITopologicalOperator topOp = (ITopologicalOperator)punto; // Buffer attorno all'estremo per cercare un punto già esistente
                IGeometry bufferPoint = topOp.Buffer(0.05);
                ISpatialFilter spatFil = new SpatialFilter();
                spatFil.Geometry = bufferPoint;
                spatFil.GeometryField = punti.ShapeFieldName;
                spatFil.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                string valCampoRel = string.Empty;
                if (punti.FeatureCount(spatFil) <= 0)
                {
                    IFeature newPoint = punti.CreateFeature();
                    newPoint.Shape = punto;
                    newPoint.Store();
                    int indexIdE = newPoint.Fields.FindField("ID_E");
                    if (indexIdE >= 0) valCampoRel = string.Format("{0}", newPoint.get_Value(indexIdE));
                }
                else
                {
                    IFeatureCursor cursor = punti.Search(spatFil, false);
                    IFeature newPoint = cursor.NextFeature();

                    if (newPoint != null)
                    {
                        int indexIdE = newPoint.Fields.FindField("ID_E");
                        if (indexIdE >= 0) valCampoRel = string.Format("{0}", newPoint.get_Value(indexIdE));
                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                    cursor = null;
                }
                if (valCampoRel != string.Empty)
                {
                    if (campoRelazione != string.Empty)
                    {
                        int indexCampo = feature.Fields.FindField(campoRelazione);
                        if (indexCampo >= 0)
                        {
                            feature.set_Value(indexCampo, valCampoRel);
                            feature.Store();
                        }
                    }
                }
                spatFil = null;
                bufferPoint = null;
                topOp = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore imprevisto di gestione network", exc);
            }
            // Reset after the try/catch; since the catch takes every exception, the flag is
            // cleared whether or not an error was logged.
            inGestioneNetwork = false;
        }

        /// <summary>
        /// Creates the feature that a Creazione rule asks for and links it to the new feature. A
        /// target class missing from the map, or whose alias equals the excluded class, is skipped,
        /// and an optional rule asks the user first. For ACC_GPT features the user may instead
        /// decline creating the civic feature; every other rule copies the geometry into a new
        /// target feature. Exceptions are logged.
        /// </summary>
        private void CreaFeatureInRelazioneTopologica(IFeature feature, Create relazione, string esclusioneClasseCreazDipendenti)
        {
            try
            {
                IFeatureClass fc = UiUtils.get_feature_class(ArcMap.Document.FocusMap, relazione.ClasseDaCreare);
                if (fc != null && fc.AliasName != esclusioneClasseCreazDipendenti)
                {
                    if (relazione.Opzionale)
                    {
                        string msg = string.Format("La creazione automatica di {0} è opzionale\nContinuare ?", relazione.NomeDaCreare);
                        if (MessageBox.Show(msg, "Conferma creazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                    }
                    try
                    {
                        IFeature newFeature = null;
                        if (relazione.ClasseCreata == "ACC_GPT")
                        {
                            // Per i civici verifica se c'è un accesso (senza partizione) e crea il civico in corrispondenza
                            newFeature = GetFeaturePuntualeSovrapposta(feature, fc);
                            // A point of the target class already within 0.1 map units is linked
                            // instead of creating one; only when none is found and no substitution
                            // is running does the civic-number choice come into play.
                            if (newFeature == null && !estensione.SostituzioneInCorso)
                            {
                                // Se è stato scelto di mantenere l'impostazione non chiede all'utente...
                                if (!mantieniImpostazioneCreazioneCivici)
                                {
                                    MsgBox msgBox = new MsgBox("Vuoi creare il civico automaticamente in corrispondenza dell'accesso appena inserito ?",
                                                                                "Creazione civico", MessageBoxIcon.Question);
                                    msgBox.SetButtons(new String[] { "Si", "No" }, new DialogResult[] { DialogResult.Yes, DialogResult.No });
                                    msgBox.SetCheckbox("Mantieni impostazione per la sessione corrente di editing corrente");
                                    DialogResult res = msgBox.ShowDialog();
                                    mantieniImpostazioneCreazioneCivici = msgBox.CheckboxChecked;
                                    creaCivicoAutomaticamente = res == DialogResult.Yes;
                                }

                                // On a negative answer no feature is created and the access
                                // feature itself is stored with PR_CIV set, so newFeature stays
                                // null and no link is written.
                                if (creaCivicoAutomaticamente)
                                {
                                    newFeature = fc.CreateFeature();
                                    newFeature.Shape = feature.ShapeCopy;
                                    newFeature.Store();
                                }
                                else
                                {
                                    #region CAN5521/CAN 5823: se il valore di PR_CIV è null, il sistema di lavorazione 
                                    //lo inizializza a zero (IGNOTO) e questo impedisce che il civico venga poi correttamente valutato;
                                    //il valore impostato è 2 (ASSENTE)
                                    feature.setValue("PR_CIV", 2);
                                    #endregion
                                    feature.Store();
                                }
                            }
                        }
                        else
                        {
                            newFeature = fc.CreateFeature();
                            newFeature.Shape = feature.ShapeCopy;
                            newFeature.Store();
                        }
                        if (newFeature != null)
                        {
                            CreaRelazioneAlfanumerica(feature, newFeature);
                        }
                        newFeature = null;
                    }
                    catch (Exception exc)
                    {
                        UiUtils.log_error("Errore creando una feature", exc);
                    }
                }
                fc = null;
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di creazione feature in relazione", exc);
            }
        }

        /// <summary>
        /// Sets the static exclusion read by every later CreaFeatureInRelazioneTopologica call,
        /// compared with the target class alias; passing null lifts it for classes that have an
        /// alias.
        /// </summary>
        public static void EscludiCreazioneDipendenti(string nomeClasse)
        {
            esclusioneClasseCreazDipendenti = nomeClasse;
        }

        /// <summary>
        /// Fills a new row's fields from estensione.ValoriDefault for the row's class and from the
        /// field definitions, skipping non-editable fields and fields whose name contains "shape".
        /// A "[NEWGUID]" default, matched in any case, writes a fresh GUID even over an existing
        /// value. Other fields are filled only when empty or "0", except TY_E, which is processed
        /// even when it holds a value: first from the configured default, otherwise from the
        /// field's own default, for a nullable field only when its value is DBNull and for a
        /// non-nullable field only when that default is not DBNull.
        /// </summary>
        public static void SetDefaultValues(ref IRow riga, ref AddInExtension_EditorDBTopo estensione, bool automatica)
        {
            try
            {
                string nomeClasse = UiUtils.GetNome(riga.Table);
                for (int field = 0; field < riga.Fields.FieldCount; field++)
                {
                    IField field1 = riga.Fields.get_Field(field);
                    if (field1.Editable && !field1.Name.ToLower().Contains("shape")) //Controllo sui campi shape: altrimenti verrebbe assegnato loro il valore di default
                    {
                        DefaultValue valoreDefault = estensione.ValoriDefault.FirstOrDefault(v => v.Classe == nomeClasse && v.Campo == field1.Name);
                        if (valoreDefault != null && valoreDefault.Valore.ToUpper() == "[NEWGUID]")
                        {
                            // The non-short-circuit | evaluates both sides; the GUID is withheld
                            // only when a substitution is running and the call is not automatic,
                            // and then the field falls through to the normal rules.
                            if (!estensione.SostituzioneInCorso | automatica)
                            {
                                string newGUID = System.Guid.NewGuid().ToString();
                                riga.set_Value(field, newGUID);
                                continue;
                            }
                        }
                        object fieldValue = riga.get_Value(field);
                        string valoreStrField = string.Format("{0}", fieldValue).Trim();

                        //TY_E non è nullabile: se vuoto viene comunque valorizzato
                        if (valoreStrField != "0" && valoreStrField != string.Empty && field1.Name.ToLower() != "ty_e") continue; // Esce dal ciclo in quanto contiene già un valore assegnato
                        // Example: a non-nullable field holding 0 with no configured default is
                        // reset to the field's own default when it has one, while a nullable field
                        // holding 0 keeps it, since 0 is not DBNull.
                        if (valoreDefault != null && valoreDefault.Valore.ToUpper() != "[NEWGUID]")
                        {
                            riga.set_Value(field, valoreDefault.Valore);
                        }
                        else
                        {
                            if (field1.IsNullable)
                            {
                                if (!System.DBNull.Value.Equals(fieldValue)) continue;
                                riga.set_Value(field, field1.DefaultValue);
                            }
                            else if (!System.DBNull.Value.Equals(field1.DefaultValue))
                            {
                                riga.set_Value(field, field1.DefaultValue);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore impostando i valori di default", exc);
            }
        }

        /// <summary>
        /// Stores the key link between two features using the Relazioni entry for their classes. If
        /// only the reverse pair is configured, the two arguments are swapped so padre is always
        /// the relation's origin. For non-N:N relations the origin's PKOrigine value is copied as
        /// text into the child's FKOrigine and the child is stored; for N:N (Cardinalita "3") a row
        /// holding both keys is added to the relation table, but only when both keys are non-empty.
        /// With no matching relation nothing is written.
        /// </summary>
        public static void CreaRelazioneAlfanumerica(IFeature padre, IFeature figlio)
        {
            try
            {
                AddInExtension_EditorDBTopo estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                string origine = UiUtils.GetNome(padre.Class as IFeatureClass);
                string destinazione = UiUtils.GetNome(figlio.Class as IFeatureClass);
                // Class names are matched exactly here, unlike the EndsWith matching used by the
                // delete cascade.
                Relazione rel = estensione.Relazioni.FirstOrDefault(r => r.Origine == origine && r.Destinazione == destinazione);
                if (rel == null)
                {
                    rel = estensione.Relazioni.FirstOrDefault(r => r.Origine == destinazione && r.Destinazione == origine);
                    IFeature temp = padre;
                    padre = figlio;
                    figlio = temp;
                }
                if (rel != null)
                {
                    if (rel.Cardinalita != "3")
                    {
                        int indexColonnaPadre = padre.Fields.FindField(rel.PKOrigine);
                        int indexColonnaFiglio = figlio.Fields.FindField(rel.FKOrigine);
                        if (indexColonnaPadre >= 0 && indexColonnaFiglio >= 0)
                        {
                            // The key is copied as formatted text, so a DBNull key is written as
                            // an empty string.
                            string value = string.Format("{0}", padre.get_Value(indexColonnaPadre));
                            try
                            {
                                figlio.set_Value(indexColonnaFiglio, value);
                                figlio.Store();
                            }
                            catch (Exception exc)
                            {
                                UiUtils.log_error("Errore di salvataggio relazione", exc);
                            }
                        }
                    }
                    else
                    {
                        string nomeTabella = rel.Tabella;
                        string valFK1 = padre.getValue<string>(rel.PKOrigine);
                        string valFK2 = figlio.getValue<string>(rel.PKDestinazione);
                        if (!string.IsNullOrEmpty(valFK1) && !string.IsNullOrEmpty(valFK2))
                        {
                            // The link table is opened in the origin feature's workspace, after
                            // any swap above.
                            IWorkspace workspace = ((IDataset)padre.Class).Workspace;
                            ITable tabella = UiUtils.get_standalone_table(workspace, nomeTabella);
                            if (tabella != null)
                            {
                                IRow row = tabella.CreateRow();
                                int indexCampoFK1 = tabella.FindField(rel.FKOrigine);
                                int indexCampoFK2 = tabella.FindField(rel.FKDestinazione);
                                if (indexCampoFK2 != -1 && indexCampoFK1 != -1)
                                {
                                    row.set_Value(indexCampoFK1, valFK1);
                                    row.set_Value(indexCampoFK2, valFK2);
                                    row.Store();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore inaspettato di creazione relazione", exc);
            }
        }

        /// <summary>
        /// Returns the first feature of featureClass within 0.1 map units of a point feature; null
        /// when either the feature or the class is not point or multipoint, or when nothing lies
        /// within the buffer.
        /// </summary>
        private IFeature GetFeaturePuntualeSovrapposta(IFeature feature, IFeatureClass featureClass)
        {
            if (feature.ShapeCopy.GeometryType != esriGeometryType.esriGeometryMultipoint && feature.ShapeCopy.GeometryType != esriGeometryType.esriGeometryPoint) return null;
            if (featureClass.ShapeType != esriGeometryType.esriGeometryMultipoint && featureClass.ShapeType != esriGeometryType.esriGeometryPoint) return null;
            ITopologicalOperator pointTopOp = (ITopologicalOperator)feature.ShapeCopy;
            IGeometry pointBuffer = pointTopOp.Buffer(0.1);
            ISpatialFilter sf = new SpatialFilterClass();
            sf.Geometry = pointBuffer;
            sf.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
            IEnumerable<IFeature> features = featureClass.SearchIter(sf, false);
            IFeature foundFeature = features.FirstOrDefault();
            return foundFeature;
        }

        /// <summary>
        /// Escapes text for a quoted SQL literal by doubling single quotes; null stays null, which
        /// string.Format then writes as an empty value.
        /// </summary>
        private static string QuotaSql(string valore)
        {
            return valore == null ? null : valore.Replace("'", "''");
        }
        #endregion

        /// <summary>
        /// Each property casts ArcMap.Editor to one of the editor event interfaces; "as" gives null
        /// when the editor does not implement that interface.
        /// </summary>
        private ESRI.ArcGIS.Editor.IEditEvents_Event Events
        {
            get { return ArcMap.Editor as ESRI.ArcGIS.Editor.IEditEvents_Event; }
        }

        private ESRI.ArcGIS.Editor.IEditEvents2_Event Events2
        {
            get { return ArcMap.Editor as ESRI.ArcGIS.Editor.IEditEvents2_Event; }
        }

        private ESRI.ArcGIS.Editor.IEditEvents3_Event Events3
        {
            get { return ArcMap.Editor as ESRI.ArcGIS.Editor.IEditEvents3_Event; }
        }

        private ESRI.ArcGIS.Editor.IEditEvents4_Event Events4
        {
            get { return ArcMap.Editor as ESRI.ArcGIS.Editor.IEditEvents4_Event; }
        }

        private ESRI.ArcGIS.Editor.IEditEvents5_Event Events5
        {
            get { return ArcMap.Editor as ESRI.ArcGIS.Editor.IEditEvents5_Event; }
        }

        /// <summary>
        /// Decides whether deleting this object needs the end-of-validity dialog. Only features
        /// qualify, only with DT_CREAZ empty (the create handler fills DT_CREAZ where the field
        /// exists), only principal classes, and only when the proposal defines no default for
        /// DT_FIN_VAL in that class. Class and field names are compared case-insensitively; a class
        /// absent from the proposal defaults, or with a null default list, does need the dialog.
        /// </summary>
        private bool RichiediDataFineValidità(IObject elemento)
        {
            // La data di fine validità viene richiesta solo per le classi principali senza valore di default
            if (elemento is IFeature)
            {
                string classe = string.Empty;
                IFeature feature = elemento as IFeature;
                DateTime? dataCreaz = feature.getValue<DateTime?>("DT_CREAZ");
                if (dataCreaz != null) return false; // Durante il caricamento/conversione o la replica di una proposta di modifiche la data fine validità non dovrebbe mai essere valorizzata: è un'operazione di editing
                IFeatureClass currentFC = (IFeatureClass)feature.Class;
                classe = UiUtils.GetNome(currentFC);
                feature = null;
                currentFC = null;
                bool principale = estensione.IsClassePrincipale(classe);
                if (principale == false)
                    return principale;
                IEnumerable<ValoriDefaultClasse> listaValoriClassi = estensione.PropostaCorrente.GetValoriDefaultProposta();
                ValoriDefaultClasse valoriDaImpostare = listaValoriClassi.FirstOrDefault(elem => elem.Classe.ToLower() == classe.ToLower());
                if (valoriDaImpostare == null) return true;
                if (valoriDaImpostare.ValoriDefault != null) //The Exist Method doesn't handle null
                {
                    return !valoriDaImpostare.ValoriDefault.Any(elem => elem.NomeCampo.ToLower() == NomeCampoDataFinVal.ToLower());
                }
                else
                {
                    return true;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the class name of a feature or the table name of a row, and an empty string for
        /// anything else.
        /// </summary>
        private string GetNomeClasse(IObject elemento)
        {
            // questo metodo restituisce il nome di un elemento o di una feature
            string nomeClasse = string.Empty;
            if (elemento is IFeature)
            {
                IFeature feature = elemento as IFeature;
                IFeatureClass currentFC = (IFeatureClass)feature.Class;
                nomeClasse = UiUtils.GetNome(currentFC);
                feature = null;
                currentFC = null;
            }
            else if (elemento is IRow)
            {
                IRow riga = elemento as IRow;
                ITable tabella = riga.Table;
                nomeClasse = UiUtils.GetNome(tabella);
                riga = null;
                tabella = null;

            }
            return nomeClasse;

        }
    }
}
