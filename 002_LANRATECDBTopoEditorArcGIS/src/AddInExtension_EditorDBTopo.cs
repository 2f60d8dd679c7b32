/*
 * Reads the XML configuration files from the installation folder when ArcMap starts this add-in
 * extension and keeps the results in per-instance lists and in one static settings dictionary.
 * OnStartup resets the dictionary, checks the local repository version, runs the loaders in a
 * fixed order and then looks up the attribute-editor dockable window. Each loader catches and logs
 * its own exceptions, so a bad file leaves its list empty or null without stopping the rest of
 * startup. The dictionary keeps the first value stored under a key, so the load order decides
 * which file wins on duplicate names. The remaining members answer queries against the loaded data
 * and react to selection and document changes.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class AddInExtension_EditorDBTopo: Extension
    {
        #region Class attributes

        /// <summary>
        /// Framework handle for the attribute-editor dock window. It is set in OnStartup, and
        /// m_avEvents_SelectionChanged checks it to see whether the window is visible.
        /// </summary>
        private IDockableWindow _DockWindow = null;

        /// <summary>
        /// Add-in implementation behind the same dock window. Only its CaricaSelezione is called
        /// here, and only while _DockWindow reports the window as visible.
        /// </summary>
        private AddInDock_AttributeEditor.AddinImpl dockableWindow = null;

        /// <summary>
        /// Filled by CaricaValoriDiDefault from the fieldProperties section of EditingRules.xml.
        /// Entries whose Valore is "[NEWGUID]" mark main classes for CaricaParenteleClassi,
        /// GetIdentificativoClassePrincipale and IsClassePrincipale.
        /// </summary>
        private List<DefaultValue> valoriDefault = null;
        /// <summary>
        /// Creation, deletion, aggregation and log-mapping rules from CaricaRegoleEditing. They
        /// stay null if that method fails before creating them.
        /// </summary>
        private List<Create> creazione = null;
        private List<Delete> cancellazione = null;
        private List<Aggregate> aggregazione = null;
        private List<LogFieldsMapping> logFieldsMapping = null;
        /// <summary>
        /// Built from Schema.xml by CaricaRelazioni. It holds two entries per valid relationship
        /// class: the one as read and a copy with the renamed-class suffix.
        /// </summary>
        private List<Relazione> relazioni = null;
        private List<Topologia> topologie = null;
        private List<Utils.Network> networks = null;
        /// <summary>
        /// One Domain per class and field that names a domain, so a domain used by two fields
        /// appears twice.
        /// </summary>
        private List<Domain> domini = null;
        /// <summary>
        /// Derived from valoriDefault and relazioni, so it can be built only after both are loaded.
        /// </summary>
        private List<ClassePrincipale> classiPrincipali = null;

        #endregion

        #region Class properties

        /// <summary>
        /// This and the other list properties return the stored list itself, not a copy, so changes
        /// made by a caller are seen by every other reader. The value is null if the matching
        /// loader never reached its assignment.
        /// </summary>
        public List<DefaultValue> ValoriDefault
        {
            get
            {
                return this.valoriDefault;
            }
        }

        public List<Create> Creazione
        {
            get
            {
                return this.creazione;
            }
        }

        public List<Delete> Cancellazione
        {
            get
            {
                return this.cancellazione;
            }
        }

        public List<Aggregate> Aggregazione
        {
            get
            {
                return this.aggregazione;
            }
        }

        public List<LogFieldsMapping> LogFieldsMapping
        {
            get
            {
                return this.logFieldsMapping;
            }
        }

        public List<Relazione> Relazioni
        {
            get
            {
                return this.relazioni;
            }
        }

        public List<Topologia> Topologie
        {
            get
            {
                return this.topologie;
            }
        }

        public List<Utils.Network> Networks
        {
            get
            {
                return this.networks;
            }
        }

        public List<Domain> Domini
        {
            get
            {
                return this.domini;
            }
        }

        public List<ClassePrincipale> ClassiPrincipali
        {
            get
            {
                return this.classiPrincipali;
            }
        }

        /// <summary>
        /// Reset to null by OnNewDocument and OnOpenDocument, so a proposal never survives a change
        /// of map document.
        /// </summary>
        public PropostaAggiornamento PropostaCorrente { get; set; }

        public bool SostituzioneInCorso { get; set; }

        public bool CustomMergeInCorso { get; set; }

        public bool CustomSplitInCorso { get; set; }

        #endregion

        IDocumentEvents_Event m_docEvents = null;

        IActiveViewEvents_Event m_avEvents = null;
        
        /// <summary>
        /// Static settings shared by every instance and reachable without a reference to the
        /// extension.
        /// </summary>
        public class Settings
        {
            /// <summary>
            /// Created empty in OnStartup and filled by the loaders. Every getter below
            /// dereferences it, so reading them before OnStartup has run throws.
            /// </summary>
            public static Dictionary<String, Object> settingsParticolari;

            /// <summary>
            /// CaricaACI stores this value as an Int16, which is what makes the unboxing cast
            /// valid. It is 0 when the key is absent, for example when ACI.xml has no AbilitaACI
            /// element or failed to load.
            /// </summary>
            public static Int16 AbilitaACI
            {
                get
                {
                    return settingsParticolari.ContainsKey("AbilitaACI") ? (Int16)settingsParticolari["AbilitaACI"] : (Int16)0;
                }
            }

            /// <summary>
            /// This and the following string getters return the raw text stored by the loaders, or
            /// String.Empty when the key is missing.
            /// </summary>
            public static String Servizio_ACI_RicercaAtto
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_RicercaAtto") ? (String)settingsParticolari["Servizio_ACI_RicercaAtto"] : String.Empty;
                }
            }

            public static String Servizio_ACI_VisuraAtto
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_VisuraAtto") ? (String)settingsParticolari["Servizio_ACI_VisuraAtto"] : String.Empty;
                }
            }

            public static String Servizio_ACI_VisuraCivico
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_VisuraCivico") ? (String)settingsParticolari["Servizio_ACI_VisuraCivico"] : String.Empty;
                }
            }

            public static String Servizio_ACI_VisuraEdificio
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_VisuraEdificio") ? (String)settingsParticolari["Servizio_ACI_VisuraEdificio"] : String.Empty;
                }
            }

            public static String Servizio_ACI_VisuraLotto
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_VisuraLotto") ? (String)settingsParticolari["Servizio_ACI_VisuraLotto"] : String.Empty;
                }
            }

            public static String Servizio_ACI_VisuraVia
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_VisuraVia") ? (String)settingsParticolari["Servizio_ACI_VisuraVia"] : String.Empty;
                }
            }

            public static String Servizio_ACI_Autenticazione
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_Autenticazione") ? (String)settingsParticolari["Servizio_ACI_Autenticazione"] : String.Empty;
                }
            }
            
            public static String Servizio_ACI_AggiornaGeometrie
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_ACI_AggiornaGeometrie") ? (String)settingsParticolari["Servizio_ACI_AggiornaGeometrie"] : String.Empty;
                }
            }

            public static String Servizio_Regionale_Upload
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_Regionale_Upload") ? (String)settingsParticolari["Servizio_Regionale_Upload"] : String.Empty;
                }
            }

            public static String Servizio_Regionale_Login
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_Regionale_Login") ? (String)settingsParticolari["Servizio_Regionale_Login"] : String.Empty;
                }
            }

            public static String Servizio_Regionale_Prenotazione
            {
                get
                {
                    return settingsParticolari.ContainsKey("Servizio_Regionale_Prenotazione") ? (String)settingsParticolari["Servizio_Regionale_Prenotazione"] : String.Empty;
                }
            }

            public static String CampiMetadati
            {
                get
                {
                    return settingsParticolari.ContainsKey("CampiMetadati") ? (String)settingsParticolari["CampiMetadati"] : String.Empty;
                }
            }

            public static String CampiRifCatastali
            {
                get
                {
                    return settingsParticolari.ContainsKey("CampiRifCatastali") ? (String)settingsParticolari["CampiRifCatastali"] : String.Empty;
                }
            }

            public static String CampiACI
            {
                get
                {
                    return settingsParticolari.ContainsKey("CampiACI") ? (String)settingsParticolari["CampiACI"] : String.Empty;
                }
            }

            public static String CampiReadOnly
            {
                get
                {
                    return settingsParticolari.ContainsKey("CampiReadOnly") ? (String)settingsParticolari["CampiReadOnly"] : String.Empty;
                }
            }

            public static String EntePredefinito
            {
                get
                {
                    return settingsParticolari.ContainsKey("EntePredefinito") ? (String)settingsParticolari["EntePredefinito"] : String.Empty;
                }
            }

            /// <summary>
            /// Parses the tolerance text with the current culture. It returns 0 when the key is
            /// missing or the text does not parse.
            /// </summary>
            public static Double TolleranzaConfrontoGeometrie
            {
                get
                {
                    Double tolleranza = 0;

                    if (settingsParticolari.ContainsKey("TolleranzaConfrontoGeometrie"))
                    {
                        var valoreTolleranza = (string)settingsParticolari["TolleranzaConfrontoGeometrie"];

                        // Both '.' and ',' are rewritten to the culture's decimal separator, so
                        // either form parses. Under a culture using ',' as the separator, "0.005"
                        // becomes "0,005" and parses as 0.005. A value containing both characters,
                        // such as "1,000.5", ends up with two separators and fails to parse.
                        valoreTolleranza = valoreTolleranza.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                        valoreTolleranza = valoreTolleranza.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                        // On failure TryParse sets tolleranza to 0, so no exception reaches the
                        // caller.
                        Double.TryParse(valoreTolleranza, out tolleranza);
                    }

                    return tolleranza;
                }
            }

            /// <summary>
            /// Returns the class names listed in the setting, separated by semicolons.
            /// </summary>
            public static IEnumerable<String> ClassiAggregateDerivate
            {
                get
                {
                    String classiDerivate = settingsParticolari.ContainsKey("ClassiAggregateDerivate") ? (String)settingsParticolari["ClassiAggregateDerivate"] : String.Empty;

                    if (String.IsNullOrEmpty(classiDerivate)) return Enumerable.Empty<String>();
                    else
                    {
                        // Empty entries are kept: "A;B;" yields "A", "B" and "".
                        String[] splittedString = classiDerivate.Split(new Char[] { ';' } );

                        return splittedString.ToList<String>();
                    }
                }
            }

            /// <summary>
            /// When the key is absent it returns a new empty list each time, so items added to that
            /// result are not stored anywhere.
            /// </summary>
            public static List<TipoProposta> TipiProposta
            {
                get
                {
                    return settingsParticolari.ContainsKey("TipiProposta") ? (List<TipoProposta>)settingsParticolari["TipiProposta"] : new List<TipoProposta>();
                }
            }
        }

        public AddInExtension_EditorDBTopo()
        {
        }

        /// <summary>
        /// The order matters. CaricaValoriDiDefault and CaricaRelazioni must run before
        /// CaricaParenteleClassi, which reads their lists. CaricaRegoleEditing runs before
        /// CaricaACI and CaricaServiziDBTR, so on a duplicate key the EditingRules.xml value is the
        /// one kept.
        /// </summary>
        protected override void OnStartup()
        {
            // A fresh dictionary on each startup, so keys from an earlier run cannot block the
            // first-wins insertions below.
            Settings.settingsParticolari = new Dictionary<string, object>();

            // This check only shows warnings. Startup goes on whatever the version is.
            VerificaVersioneRepository();
            CaricaValoriDiDefault();
            CaricaRegoleEditing();
            CaricaRelazioni();
            CaricaTopologie();
            CaricaNetworks();
            CaricaACI();
            CaricaServiziDBTR();
            CaricaTipiProposta();
            CaricaParenteleClassi();

            // The framework window is found through its UID string, while the add-in object is
            // found through the same ID. Both must resolve for selection changes to refresh the
            // editor.
            UID dockWinID = new UIDClass();
            dockWinID.Value = ThisAddIn.IDs.AddInDock_AttributeEditor;
            _DockWindow = ArcMap.DockableWindowManager.GetDockableWindow(dockWinID);
            dockableWindow = AddIn.FromID<AddInDock_AttributeEditor.AddinImpl>(ThisAddIn.IDs.AddInDock_AttributeEditor);

            SetUpDocumentEvent(ArcMap.Application.Document);
        }

        /// <summary>
        /// A main class comes from a default value with "[NEWGUID]" whose Tipo is "classe" (that
        /// includes classes with no type attribute). Its children are the destinations of
        /// relationships starting at that class, except many-to-many ones (cardinality "3") and
        /// destinations that are main classes themselves. Two "[NEWGUID]" fields on the same class
        /// produce two entries.
        /// </summary>
        private void CaricaParenteleClassi()
        {
            classiPrincipali = new List<ClassePrincipale>();

            try
            {
                // The query is deferred and runs only at ToList. A null valoriDefault or relazioni
                // throws inside the try, and classiPrincipali then stays as the empty list created
                // above.
                var principali = valoriDefault.Where(v => v.Valore == "[NEWGUID]" && v.Tipo == "classe").Select(v => new ClassePrincipale
                {
                    Nome = v.Classe,
                    DaVerificare = true,
                    ClassiFiglie = relazioni.Where(r => r.Cardinalita != "3" && r.Origine == v.Classe
                                                                              && !valoriDefault.Any(c => c.Classe == r.Destinazione && c.Valore == "[NEWGUID]"))
                                            .Select(r => new Classe
                                            {
                                                Nome = r.Destinazione,
                                                DaVerificare = true
                                            }).ToList()
                });

                // Materializing here means the ClassiFiglie lists are built once, inside the try,
                // and not on each later enumeration.
                classiPrincipali = principali.ToList();
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore caricamento classi principali",exc);
            }
        }

        /// <summary>
        /// Reads one code and description pair per ProposalType element and stores the whole list
        /// under "TipiProposta".
        /// </summary>
        private void CaricaTipiProposta()
        {
            try
            {
                String xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "ProposalTypes.xml");

                XDocument xDoc = XDocument.Load(xmlFileName);
                var nodifigli = xDoc.Descendants("ProposalType");

                List<TipoProposta> tipiProposta = new List<TipoProposta>();

                foreach (var server in nodifigli)
                {
                    var attr = server.Attribute("desc").Value;
                    // A missing attribute or a non-integer code throws and abandons the entire
                    // list, so TipiProposta then falls back to an empty list.
                    int cod = Int32.Parse(server.Attribute("code").Value);

                    tipiProposta.Add(new TipoProposta{ Codice = cod, Nome = attr });
                }

                // Stored as a List<TipoProposta> object, not text, which is what the cast in
                // Settings.TipiProposta expects.
                if (!Settings.settingsParticolari.ContainsKey("TipiProposta")) Settings.settingsParticolari.Add("TipiProposta", tipiProposta);
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di caricamento tipi proposta", exc);
            }
        }

        /// <summary>
        /// Copies every servizio name and value pair from DBTRServices.xml into the settings
        /// dictionary as strings. An element missing name or value stops the loop, and the entries
        /// already added are kept.
        /// </summary>
        private void CaricaServiziDBTR()
        {
            try
            {
                String xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "DBTRServices.xml");

                XDocument xDoc = XDocument.Load(xmlFileName);
                var nodifigli = xDoc.Descendants("servizio");

                foreach (var server in nodifigli)
                {
                    var attr = server.Attribute("name").Value;
                    var value = server.Attribute("value").Value;

                    if (!Settings.settingsParticolari.ContainsKey(attr))
                        Settings.settingsParticolari.Add(attr, value);
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di caricamento servizi DBTR", exc);
            }

        }

        /// <summary>
        /// Loads the ACI switch and the ACI service URLs from ACI.xml. Only the first AbilitaACI
        /// element is used.
        /// </summary>
        private void CaricaACI()
        {
            try
            {
                String xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "ACI.xml");

                XDocument xDoc = XDocument.Load(xmlFileName);

                XElement abilita = xDoc.Descendants("AbilitaACI").FirstOrDefault();

                if (abilita != null)
                {
                    // Int16.Parse throws on non-numeric or out-of-range text, for example "40000".
                    // Because the loop below follows in the same try, the servizio entries are
                    // then skipped as well.
                    if (!Settings.settingsParticolari.ContainsKey("AbilitaACI")) Settings.settingsParticolari.Add("AbilitaACI", Int16.Parse(abilita.Value));
                }

                var nodifigli = xDoc.Descendants("servizio");

                foreach (var server in nodifigli)
                {
                    var attr = server.Attribute("name").Value;
                    var value = server.Attribute("value").Value;

                    if (!Settings.settingsParticolari.ContainsKey(attr))
                        Settings.settingsParticolari.Add(attr, value);
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di caricamento dati ACI", exc);
            }
        }

        /// <summary>
        /// Compares the Version element of the local repository file with the required version. It
        /// warns through a message box when the file, the element or a matching value is missing.
        /// </summary>
        private void VerificaVersioneRepository()
        {
            try
            {
                var xmlFileName = Path.Combine(Properties.Settings.Default.PathRepositoryLocale, Resources.NOME_FILE_REPOSITORY);

                if (!File.Exists(xmlFileName))
                {
                    MessageBox.Show("ATTENZIONE: impossibile trovare il file " + xmlFileName, "Verifica Versione Repository",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                
                XDocument xDoc = XDocument.Load(xmlFileName);
                var nodifigli = xDoc.Descendants("Version");
                XElement versioneRepository = nodifigli.FirstOrDefault();

                if (versioneRepository == null)
                {
                    MessageBox.Show("ATTENZIONE: impossibile trovare la versione del repository nel file " + xmlFileName, "Verifica Versione Repository",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // An exact string comparison, so "1.0" and "1.0.0" count as different versions.
                if (versioneRepository.Value != Resources.VERSIONE_REPOSITORY_RICHIESTA)
                {
                    var messaggioErrore = String.Format(
                                    "ATTENZIONE: la versione del repository locale presente nella cartella {0} è nella versione {1};\n" +
                                    " la versione attesa è la {2}.\n" +
                                    " Il programma potrebbe presentare malfunzionamenti, si consiglia di contattare l'assistenza tecnica.",
                                    Properties.Settings.Default.PathRepositoryLocale, versioneRepository.Value, Resources.VERSIONE_REPOSITORY_RICHIESTA);

                    MessageBox.Show(messaggioErrore, "Verifica Versione Repository",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di verifica versione repository", exc);
            }
        }

        /// <summary>
        /// Walks every field under fieldProperties/class in EditingRules.xml. It records the fields
        /// that have a default attribute and loads the domain for the fields that have a domain
        /// attribute.
        /// </summary>
        private void CaricaValoriDiDefault()
        {
            try
            {
                var xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "EditingRules.xml");

                XDocument xDoc = XDocument.Load(xmlFileName);

                // Both lists are created only after the file has loaded, so a load failure leaves
                // them null, not empty.
                valoriDefault = new List<DefaultValue>();
                domini = new List<Domain>();

                var classi = xDoc.Descendants("fieldProperties").Descendants("class");

                foreach (var classe in classi)
                {
                    var attNomeC = classe.Attribute("name");
                    var attTipoC = classe.Attribute("type");

                    foreach (var field in classe.Descendants("field"))
                    {
                        var attNomeF = field.Attribute("name");
                        var attValoreF = field.Attribute("default");
                        var attDominio = field.Attribute("domain");

                        if (attValoreF != null)
                        {
                            // Tipo falls back to "classe" when the class has no type attribute.
                            // CaricaParenteleClassi depends on that value.
                            valoriDefault.Add(new DefaultValue
                            {
                                Classe = attNomeC.Value,
                                Campo = attNomeF.Value,
                                Valore = attValoreF.Value,
                                Tipo = attTipoC != null ? attTipoC.Value : "classe"
                            });
                        }

                        // Called once per field naming a domain. Each call reloads Schema.xml, and
                        // a failure in one domain is logged without stopping the other fields.
                        if (attDominio != null)
                        {
                            CaricaDominio(attDominio.Value, attNomeC.Value, attNomeF.Value);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore imprevisto caricamento valori di default", exc);
            }
        }

        /// <summary>
        /// Finds the Domain element named nomeDominio under the geodatabaseDesigner root of
        /// Schema.xml and maps each CodedValue Code to its Name. The result is tied to the given
        /// class and field.
        /// </summary>
        private void CaricaDominio(String nomeDominio, String classe, String campo)
        {
            try
            {
                var xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "Schema.xml");
                var xDoc = XDocument.Load(xmlFileName);

                // First throws when no domain has this name. The domain is then logged and not
                // added.
                var ele = xDoc.Element("geodatabaseDesigner").Elements("Domain").Where(el => el.Element("DomainName").Value == nomeDominio).First().Descendants("CodedValue");

                var dom = new Domain();
                dom.Nome = nomeDominio;
                dom.Valori = new Dictionary<Int32, String>();
                dom.Classe = classe;
                dom.Campo = campo;

                foreach (var el in ele)
                {
                    var nome = el.Element("Name").Value;
                    var cod = Int32.Parse(el.Element("Code").Value);

                    // A repeated Code makes Dictionary.Add throw, so that domain is dropped
                    // completely, not partly loaded.
                    dom.Valori.Add(cod, nome);
                }

                domini.Add(dom);
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore imprevisto caricamento domini", exc);
            }
        }

        protected override void OnShutdown()
        {
        }

        /// <summary>
        /// Exposes the extension state publicly, reading and writing straight through to
        /// base.State.
        /// </summary>
        public ExtensionState State
        {
            get
            {
                return base.State;
            }
            set
            {
                base.State = value;
            }
        }

        /// <summary>
        /// Loads five sections of EditingRules.xml in sequence: settings, onCreating, onDeleting,
        /// aggregating and logFieldsMapping. An exception stops the sequence, and the lists of
        /// later sections stay null.
        /// </summary>
        private void CaricaRegoleEditing()
        {
            try
            {
                var xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "EditingRules.xml");

                var xDoc = XDocument.Load(xmlFileName);
                // When the file has no settings element, radice is null and the next line throws,
                // so none of the rule lists are built.
                var radice = xDoc.Descendants("settings").FirstOrDefault();
                var settings = radice.Descendants("setting");

                foreach (var setting in settings)
                {
                    var attNome = setting.Attribute("name").Value;
                    var attValor = setting.Attribute("value").Value;

                    // First-wins: a name already in the dictionary keeps its existing value.
                    if (!Settings.settingsParticolari.ContainsKey(attNome))
                        Settings.settingsParticolari.Add(attNome, attValor);
                }

                var classiDerivate = Settings.ClassiAggregateDerivate;

                // One Create per toBeCreated child, each paired with the class and name of its
                // enclosing onCreating element.
                creazione = new List<Create>();
                var onCreating = from c in xDoc.Descendants("onCreating")
                                 select c;

                foreach (var on in onCreating)
                {
                    var attClasse = on.Attributes().FirstOrDefault(a => a.Name == "class");
                    var attNome = on.Attributes().FirstOrDefault(a => a.Name == "name");

                    foreach (var oncr in on.Descendants("toBeCreated"))
                    {
                        var attClasseCr = oncr.Attributes().FirstOrDefault(a => a.Name == "class");
                        var attNomeCr = oncr.Attributes().FirstOrDefault(a => a.Name == "name");
                        var attOpzionale = oncr.Attributes().FirstOrDefault(a => a.Name == "optional");
                        Boolean opzionale = false;

                        // Only the exact lowercase text "true" makes the rule optional. "True" or
                        // a missing attribute leaves it mandatory.
                        if (attOpzionale != null ) opzionale = attOpzionale.Value == "true";

                        creazione.Add(new Create
                        {
                            ClasseCreata = attClasse.Value,
                            NomeCreata = attNome.Value,
                            ClasseDaCreare = attClasseCr.Value,
                            NomeDaCreare = attNomeCr.Value,
                            Opzionale = opzionale
                        });
                    }
                }


                cancellazione = new List<Delete>();
                var onDeleting = from d in xDoc.Descendants("onDeleting")
                                 select d;

                foreach (var on in onDeleting)
                {
                    var attClasse = on.Attributes().FirstOrDefault(a => a.Name == "class");
                    var attNome = on.Attributes().FirstOrDefault(a => a.Name == "name");

                    foreach (var ondl in on.Descendants("toBeDeleted"))
                    {
                        var attClasseDl = ondl.Attributes().FirstOrDefault(a => a.Name == "class");
                        var attNomeDl = ondl.Attributes().FirstOrDefault(a => a.Name == "name");

                        cancellazione.Add(new Delete
                        {
                            ClasseCancellata = attClasse.Value,
                            NomeCancellata = attNome.Value,
                            ClasseDaCancellare = attClasseDl.Value,
                            NomeDaCancellare = attNomeDl.Value
                        });
                    }
                }

                aggregazione = new List<Aggregate>();
                var aggregating = from g in xDoc.Descendants("aggregating")
                                select g;

                foreach (var on in aggregating)
                {
                    var attClasse = on.Attributes().FirstOrDefault(a => a.Name == "class");
                    var attNome = on.Attributes().FirstOrDefault(a => a.Name == "name");
                    var attAggiornamento = on.Attributes().FirstOrDefault(a => a.Name == "UpdateAggregations");

                    foreach (var onag in on.Descendants("aggregated"))
                    {
                        var attClasseAg = onag.Attributes().FirstOrDefault(a => a.Name == "class");
                        var attNomeAg = onag.Attributes().FirstOrDefault(a => a.Name == "name");

                        // The explicit int conversion of XAttribute parses the text as an integer
                        // and throws on non-numeric text. The number is then cast to the enum
                        // without a range check, so for example "7" yields
                        // (AggiornaAggregazioni)7.
                        aggregazione.Add(new Aggregate
                        {
                            ClasseAggregata = attClasseAg.Value,
                            NomeAggregata = attNomeAg.Value,
                            ClasseAggregante = attClasse.Value,
                            NomeAggregante = attNome.Value,
                            AggiornaAggregazioni = attAggiornamento != null ? (AggiornaAggregazioni)(int)attAggiornamento : AggiornaAggregazioni.Default
                        });
                    }
                }

                // Each logFieldsMapping element must carry table, idE and idE2. A missing one
                // throws here and ends the method.
                logFieldsMapping = new List<LogFieldsMapping>();

                var logFieldsMappingNodes = from g in xDoc.Descendants("logFieldsMapping")
                                            select g;

                foreach (var logFieldsMp in logFieldsMappingNodes)
                {
                    var attTable = logFieldsMp.Attributes().FirstOrDefault(a => a.Name == "table");
                    var attIdE = logFieldsMp.Attributes().FirstOrDefault(a => a.Name == "idE");
                    var attIdE2 = logFieldsMp.Attributes().FirstOrDefault(a => a.Name == "idE2");

                    LogFieldsMapping logFieldMap = new LogFieldsMapping
                        {
                            IdE = attIdE.Value,
                            IdE2 = attIdE2.Value,
                            Table = attTable.Value
                        };

                    logFieldsMapping.Add(logFieldMap);
                }


            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore imprevisto caricamento regole di editing", exc);
            }
        }

        /// <summary>
        /// Flattens each geometricNetwork into one Network per edgeClass. A network with three
        /// edgeClass elements yields three entries that share the same Nome and JunctionClass.
        /// </summary>
        private void CaricaNetworks()
        {
            networks = new List<Utils.Network>();

            try
            {
                var xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "EditingRules.xml");

                var xDoc = XDocument.Load(xmlFileName);

                var ndes = from t in xDoc.Descendants("geometricNetwork")
                           select t;

                foreach (var nde in ndes)
                {
                    var attNome = nde.Descendants("name").FirstOrDefault();
                    // Only the first junctionClass of a network is used. A network without one, or
                    // without a name element, throws when an edge is added.
                    var attJunctionClasses = nde.Descendants("junctionClass").FirstOrDefault();

                    foreach (var edge in nde.Descendants("edgeClass"))
                    {
                        var from = edge.Attributes().FirstOrDefault(a => a.Name == "from");
                        var to = edge.Attributes().FirstOrDefault(a => a.Name == "to");

                        // from and to are optional and become empty strings when absent, while a
                        // missing id attribute makes First throw.
                        networks.Add(
                            new Utils.Network
                            {
                                Nome = attNome.Value,
                                EdgeClass = edge.Attributes().First(a => a.Name == "id").Value,
                                JunctionClass = attJunctionClasses.Attributes().First(a => a.Name == "id").Value,
                                From = from != null ? from.Value : string.Empty,
                                To = to != null ? to.Value : string.Empty
                            }
                            );
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore caricando le network", exc);
            }
        }

        /// <summary>
        /// Records each mapTopology by its name attribute, together with the text of the elements
        /// inside it.
        /// </summary>
        private void CaricaTopologie()
        {
            topologie = new List<Topologia>();

            try
            {
                var xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "EditingRules.xml");

                var xDoc = XDocument.Load(xmlFileName);

                var ndes = from t in xDoc.Descendants("mapTopology")
                           select t;

                foreach (var nde in ndes)
                {
                    var attNome = nde.Attributes().FirstOrDefault(a => a.Name == "name");
                    // The query is deferred and stored as-is, so it is evaluated again on each
                    // enumeration of Classi. Descendants covers every nesting level, so a nested
                    // element's text also appears inside its parent's Value.
                    var values = from d in nde.Descendants() select d.Value;

                    topologie.Add(new Topologia { Nome = attNome.Value, Classi = values });
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore caricamento topologie", exc);
            }
        }

        /// <summary>
        /// Turns each relationshipClass in Schema.xml into Relazione entries. Elements missing a
        /// key, the cardinality, the table or an origin or destination table are skipped silently.
        /// </summary>
        private void CaricaRelazioni()
        {
            relazioni = new List<Relazione>();

            try
            {
                var xmlFileName = Path.Combine(Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "Schema.xml");

                var xDoc = XDocument.Load(xmlFileName);

                // Matches relationshipClass elements at any depth in Schema.xml.
                var relscls = from d in xDoc.Descendants()
                              where d.Name == "relationshipClass"
                              select d;

                foreach (var relscl in relscls)
                {
                    var attNome = relscl.Attributes().FirstOrDefault(a => a.Name == "name");
                    var allowAddRemove = relscl.Attributes().FirstOrDefault(a => a.Name == "allowAddRemove");

                    var attOrPK = relscl.Attributes().FirstOrDefault(a => a.Name == "originPrimaryKey");
                    var attOrFK = relscl.Attributes().FirstOrDefault(a => a.Name == "originForeignKey");
                    var attDePK = relscl.Attributes().FirstOrDefault(a => a.Name == "destinationPrimaryKey");
                    var attDeFK = relscl.Attributes().FirstOrDefault(a => a.Name == "destinationForeignKey");
                    var attCard = relscl.Attributes().FirstOrDefault(a => a.Name == "esriRelCardinality");
                    var attTable = relscl.Attributes().FirstOrDefault(a => a.Name == "table");

                    var eleOr = relscl.Descendants("origin").FirstOrDefault();
                    var eleDe = relscl.Descendants("destination").FirstOrDefault();
                    // Only direct field children are read, unlike origin and destination, which
                    // are searched at any depth.
                    var fields = relscl.Elements("field");

                    if (attOrPK != null && attOrFK != null && attDePK != null && attDeFK != null && eleOr != null
                        && eleDe != null && attCard != null && attTable != null)
                    {
                        var attOr = eleOr.Attributes().FirstOrDefault(a => a.Name == "table");
                        var attDe = eleDe.Attributes().FirstOrDefault(a => a.Name == "table");

                        Boolean allowAR = true;
                        // Add and remove is allowed unless the attribute is present and differs
                        // from "true", ignoring case.
                        if (allowAddRemove != null)
                        {
                            allowAR = allowAddRemove.Value.ToLower() == "true";

                        }

                        if (attOr != null && attDe != null)
                        {
                            // Two entries are added per relationship: this one as read, and a
                            // second one whose name, table, origin and destination carry
                            // SUFFISSO_CLASSI_RINOMINATE while the key fields stay as read.
                            // CaricaCampi runs separately for each, so the two field lists are
                            // distinct instances.
                            relazioni.Add(new Relazione()
                            {
                                Nome = attNome != null ? attNome.Value : attTable.Value,
                                Cardinalita = attCard.Value,
                                Tabella = attTable.Value,
                                AllowAddRemove = allowAR,
                                Origine = attOr.Value,
                                PKOrigine = attOrPK.Value,
                                FKOrigine = attOrFK.Value,
                                Destinazione = attDe.Value,
                                PKDestinazione = attDePK.Value,
                                FKDestinazione = attDeFK.Value,
                                Campi = CaricaCampi(fields)
                            });

                            //Alcune classi in alcuni casi sono state rinominate
                            //Questo crea problemi con le relazioni che non riescono a trovare la classe
                            //E i loro campi
                            relazioni.Add(new Relazione()
                            {
                                Nome = (attNome != null ? attNome.Value : attTable.Value) + Resources.SUFFISSO_CLASSI_RINOMINATE,
                                Cardinalita = attCard.Value,
                                Tabella = attTable.Value + Resources.SUFFISSO_CLASSI_RINOMINATE,
                                AllowAddRemove = allowAR,
                                Origine = attOr.Value + Resources.SUFFISSO_CLASSI_RINOMINATE,
                                PKOrigine = attOrPK.Value,
                                FKOrigine = attOrFK.Value,
                                Destinazione = attDe.Value  + Resources.SUFFISSO_CLASSI_RINOMINATE,
                                PKDestinazione = attDePK.Value,
                                FKDestinazione = attDeFK.Value,
                                Campi = CaricaCampi(fields)
                            });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore caricamento relazioni", exc);
            }
        }

        /// <summary>
        /// Collects the name attribute of each field element and skips the elements without one.
        /// </summary>
        private List<String> CaricaCampi(IEnumerable<XElement> campi)
        {
            List<string> lista = new List<string>();

            foreach (var cp in campi)
            {
                var attNome = cp.Attributes().FirstOrDefault(a => a.Name == "name");

                if (attNome != null)
                {
                    lista.Add(attNome.Value);
                }
            }

            // OBJECTID is prepended only when at least one name was found. Fields "A" and "B" give
            // ["OBJECTID", "A", "B"], while no named fields give an empty list.
            if (lista.Count > 0) lista.Insert(0, "OBJECTID");

            return lista;
        }

        /// <summary>
        /// Refreshes the attribute editor from the current selection, but only while both window
        /// references are set and the window is visible, so a hidden editor is not reloaded.
        /// </summary>
        private void m_avEvents_SelectionChanged()
        {
            if (dockableWindow != null && _DockWindow != null && _DockWindow.IsVisible())
            {
                dockableWindow.CaricaSelezione();
            }
        }


        /// <summary>
        /// A new document drops the current proposal.
        /// </summary>
        private void OnNewDocument()
        {
            PropostaCorrente = null;
        }

        /// <summary>
        /// Opening a document drops the current proposal, just as a new document does.
        /// </summary>
        private void OnOpenDocument()
        {
            PropostaCorrente = null;
        }

        /// <summary>
        /// Returns the field of the first "[NEWGUID]" default value for the class, or String.Empty.
        /// Unlike CaricaParenteleClassi, it does not filter on Tipo, and it throws if ValoriDefault
        /// is null.
        /// </summary>
        public string GetIdentificativoClassePrincipale(string nomeClasse)
        {
            DefaultValue dv = ValoriDefault.FirstOrDefault(v => v.Classe == nomeClasse && v.Valore == "[NEWGUID]");

            if (dv != null) return dv.Campo;

            return string.Empty;
        }

        /// <summary>
        /// True when the class has any "[NEWGUID]" default value, whatever its Tipo. It uses the
        /// same condition as GetIdentificativoClassePrincipale.
        /// </summary>
        public bool IsClassePrincipale(string nomeClasse)
        {
            int count = ValoriDefault.Count(v => v.Classe == nomeClasse && v.Valore == "[NEWGUID]");

            return count > 0;
        }

        /// <summary>
        /// The topology object must also implement IMapTopology2. Otherwise the as-cast yields null
        /// and the call throws.
        /// </summary>
        public static void AddLayer(IMapTopology mapTopo, IFeatureLayer featureLayer)
        {
            IMapTopology2 mapTopo2 = mapTopo as IMapTopology2;
            mapTopo2.AddLayer(featureLayer);
        }

        /// <summary>
        /// Removes every layer from the map topology, with the same IMapTopology2 requirement as
        /// AddLayer.
        /// </summary>
        public static void ClearLayers(IMapTopology mapTopo)
        {
            IMapTopology2 mapTopo2 = mapTopo as IMapTopology2;
            mapTopo2.ClearLayers();
        }
    }
}
