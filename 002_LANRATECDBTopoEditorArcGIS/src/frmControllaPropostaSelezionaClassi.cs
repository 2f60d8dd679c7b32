using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LANRATEC.DBTopo.EditorArcGIS {
    public partial class frmControllaPropostaSelezionaClassi : Form {
        private const string LogfeatureClassName = "OPERAZIONI_PROPOSTE";

        private string configPath = String.Empty;
        public AddInExtension_EditorDBTopo estensione = null;

        /// <summary>
        /// The caller fills this list before calling CaricaElenco. Only OK writes the checks back
        /// into it, so Annulla leaves it unchanged.
        /// </summary>
        public List<ClassePrincipale> ClassiDaElaborare = new List<ClassePrincipale>();

        public frmControllaPropostaSelezionaClassi() {
            InitializeComponent();
            // inizializzo l'estensione
            estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

            // The settings file belongs to the proposal that is current when the dialog is
            // created.
            configPath = Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, Resources.NOME_FILE_CLASSI_DA_VERIFICARE);
        }

        /// <summary>
        /// Static so the saved choice can be loaded without opening the dialog.
        /// </summary>
        public static List<ClassePrincipale> CaricaClassiDaFile(String configPath, AddInExtension_EditorDBTopo estensione) {
            List<ClassePrincipale> allClassesToLoad = new List<ClassePrincipale>();
            bool elenco_caricato = false;
            try {
                if (File.Exists(configPath)) {
                    var serializer = new XmlSerializer(allClassesToLoad.GetType());
                    using (var sr = new StreamReader(configPath)) {
                        allClassesToLoad = serializer.Deserialize(sr) as List<ClassePrincipale>;
                    }
                    elenco_caricato = true;
                }
            } catch (Exception ex) {
                UiUtils.log_error("Errore caricamento classi da verificare salvate", ex);
            }
            // If the file is missing or fails to deserialize, the extension's default class list
            // is used.
            if (!elenco_caricato) {
                allClassesToLoad = estensione.ClassiPrincipali;
            }
            // inserisco comunque il nuovo feature read se manca nell'elenco
            if (allClassesToLoad.Count(c => c.Nome == "ISTANZA_FONTE_AS") == 0) allClassesToLoad.Add(new ClassePrincipale() { Nome = "ISTANZA_FONTE_AS", DaVerificare = true });

            return allClassesToLoad;
        }

        public void CaricaElenco() {
            try {
                lstDaControllare.Items.Clear();
                // Items are sorted by name, so the save step maps them back by Nome rather than by
                // position.
                lstDaControllare.Items.AddRange(ClassiDaElaborare.OrderBy(c => c.Nome).ToArray());
                for (int j = 0; j < lstDaControllare.Items.Count; j++) {
                    lstDaControllare.SetItemChecked(j, (lstDaControllare.Items[j] as ClassePrincipale).DaVerificare);
                }
            } catch (Exception ex) {
                UiUtils.log_error("Errore caricamento elenco classi", ex);
            }
        }

        private void cmdSalva_Click(object sender, EventArgs e) {
            try {
                int i = 0;
                foreach (var item in lstDaControllare.Items) {
                    // Single needs exactly one class with this name. A missing or duplicate name
                    // throws, the catch logs it, and the dialog stays open without saving. The
                    // index i follows the list box order, so it must be advanced once per item.
                    ClassiDaElaborare.Single(c => c.Nome == (item as ClassePrincipale).Nome).DaVerificare = lstDaControllare.GetItemChecked(i);
                    i += 1;
                }
                // SalvaSuFile logs its own errors and returns normally, so the dialog closes even
                // if the file could not be written.
                SalvaSuFile();
                Close();
            } catch (Exception ex) {
                UiUtils.log_error("Errore salvataggio elenco classi", ex);
            }
        }

        private void SalvaSuFile() {
            try {
                var oClasses = ClassiDaElaborare; 
                var serializer = new XmlSerializer(oClasses.GetType());
                var settings = new System.Xml.XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = "\t";
                settings.NewLineChars = System.Environment.NewLine;
                settings.ConformanceLevel = System.Xml.ConformanceLevel.Document;
                // StreamWriter overwrites any existing file. When XmlWriter writes to a
                // TextWriter, the file gets the TextWriter's encoding, UTF-8 by default.
                using (TextWriter writer = new StreamWriter(configPath)) {
                    using (var xmlWriter = System.Xml.XmlWriter.Create(writer, settings)) {
                        serializer.Serialize(xmlWriter, oClasses);
                    }
                }

            } catch (Exception ex) {
                UiUtils.log_error("Errore imprevisto salvataggio configurazioni", ex);
            }

        }

        private void cmdAnnulla_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void cmdSelezionaTutto_Click(object sender, EventArgs e) {
            for (int j = 0; j < lstDaControllare.Items.Count; j++) {
                lstDaControllare.SetItemChecked(j, true);
            }
        }

        private void cmdDeselezionaTutto_Click(object sender, EventArgs e) {
            for (int j = 0; j < lstDaControllare.Items.Count; j++) {
                lstDaControllare.SetItemChecked(j, false);
            }
        }

        private void cmdSelezionaModificate_Click(object sender, EventArgs e) {
            Cursor = Cursors.WaitCursor;
            try {
                try {
                    // recupero l'elenco delle classi che hanno dati aggiornati
                    // STRATEGIA: mi baso direttamente sul controllo dei dati dell'editing
                    List<string> classiAggiornate = new List<string>();

                    foreach (var classePrincipale in ClassiDaElaborare) {
                        // controllo la classe principale
                        if (ClasseModificata(classePrincipale) || ClasseConCancellazioni(classePrincipale)) {
                            classiAggiornate.Add(classePrincipale.Nome);
                        } else {
                            // controllo le classi figlie
                            foreach (var classeFiglia in classePrincipale.ClassiFiglie) {
                                if (ClasseModificata(classeFiglia) || ClasseConCancellazioni(classeFiglia)) {
                                    classiAggiornate.Add(classePrincipale.Nome);
                                    // One changed child is enough, and it adds the parent name
                                    // once.
                                    break;// basta una figlia
                                }
                            }
                        }
                    }

                    // select/deselect
                    if (classiAggiornate.Count > 0) {
                        for (int j = 0; j < lstDaControllare.Items.Count; j++) {
                            // speciale
                            if ((lstDaControllare.Items[j] as Classe).Nome == "ISTANZA_FONTE_AS") lstDaControllare.SetItemChecked(j, true);
                            else lstDaControllare.SetItemChecked(j, classiAggiornate.Any(c => c == (lstDaControllare.Items[j] as Classe).Nome));
                        }
                    }

                } catch (Exception ex) {
                    UiUtils.log_error("Errore imprevisto selezione classi modificate", ex);
                }
            } finally {
                // The cursor is restored in finally even when the lookup throws.
                Cursor = Cursors.Arrow;
            }
        }

        private bool ClasseModificata(Classe classe) {
            bool modificata = false;
            var fc = UiUtils.get_feature_class(ArcMap.Document.FocusMap, classe.Nome);
            // A class with no layer in the focus map counts as not modified.
            if (fc == null) return modificata;

            // controllo se la classe ha edit su dt_creazione e dt_modifica
            String whcl = String.Format("DT_CREAZ IS NOT NULL OR DT_MODIF IS NOT NULL");
            IQueryFilter qf = new ESRI.ArcGIS.Geodatabase.QueryFilterClass() { WhereClause = whcl };
            modificata = (fc.FeatureCount(qf) > 0);
            return modificata;
        }

        private bool ClasseConCancellazioni(Classe classe) {
            bool haRecordCancellati = false;
            //leggo la tabella OPERAZIONI_PROPOSTE per determinare l'elenco delle classi su cui ci sono state delle cancellazioni
            Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
            IWorkspaceFactory wsFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
            IWorkspace2 wsClassi = (IWorkspace2)wsFactory.OpenFromFile(estensione.PropostaCorrente.WorkspaceClassiEdit, 0);
            // A proposal with no OPERAZIONI_PROPOSTE table reports no deletions.
            if (wsClassi != null && wsClassi.get_NameExists(esriDatasetType.esriDTFeatureClass, LogfeatureClassName)) {
                // recupero il riferimento ai log
                IFeatureWorkspace fwsClassi = (IFeatureWorkspace)wsClassi;
                IFeatureClass fcLog = fwsClassi.OpenFeatureClass(LogfeatureClassName);
                // Quotes in the class name are doubled so that a name with an apostrophe still
                // yields a valid where clause. A null name becomes an empty string, which matches
                // no log record.
                String whc = String.Format("Classe = '{0}' AND Azione = 'C'", (classe.Nome ?? String.Empty).Replace("'", "''"));
                IQueryFilter qf = new ESRI.ArcGIS.Geodatabase.QueryFilterClass() { WhereClause = whc };
                haRecordCancellati = (fcLog.FeatureCount(qf) > 0);
            }
            return haRecordCancellati;
        }

        private void cmdVisibili_Click(object sender, EventArgs e) {
            Cursor = Cursors.WaitCursor;
            try {
                try {
                    var cl = UiUtils.get_composite_layer(ArcMap.Document.FocusMap, Settings.Default.LayerGroupPrincipale);
                    // recupero l'elenco delle classi visibili
                    List<string> classiVisibili = new List<string>();

                    // scorro tutte le classi
                    foreach (var cp in ClassiDaElaborare) {
                        var ifl = UiUtils.get_visible_feature_layer(cp.Nome, cl);
                        if (ifl == null) continue;
                        // verifico se visibile
                        if (!ifl.Visible) continue;
                        classiVisibili.Add(cp.Nome);
                    }

                    // As with the edited classes, no visible layer means the checks are left
                    // untouched.
                    if (classiVisibili.Count > 0) {
                        for (int j = 0; j < lstDaControllare.Items.Count; j++) {
                            // speciale
                            if ((lstDaControllare.Items[j] as Classe).Nome == "ISTANZA_FONTE_AS") lstDaControllare.SetItemChecked(j, true);
                            else lstDaControllare.SetItemChecked(j, classiVisibili.Any(c => c == (lstDaControllare.Items[j] as Classe).Nome));
                        }
                    }

                } catch (Exception ex) {
                    UiUtils.log_error("Errore imprevisto selezione classi visibili", ex);
                }
            } finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void cmdSelezionabili_Click(object sender, EventArgs e) {
            Cursor = Cursors.WaitCursor;
            try {
                try {
                    var cl = UiUtils.get_composite_layer(ArcMap.Document.FocusMap, Settings.Default.LayerGroupPrincipale);
                    // recupero l'elenco delle classi selezionabili
                    List<string> classiVisibili = new List<string>();

                    // scorro tutte le classi
                    foreach (var cp in ClassiDaElaborare) {
                        var ifl = UiUtils.get_feature_layer(cp.Nome, cl);
                        if (ifl == null) continue;
                        // verifico se selezionabile
                        if (!ifl.Selectable) continue;
                        classiVisibili.Add(cp.Nome);
                    }

                    // As with the edited classes, no selectable layer means the checks are left
                    // untouched.
                    if (classiVisibili.Count > 0) {
                        for (int j = 0; j < lstDaControllare.Items.Count; j++) {
                            // speciale
                            if ((lstDaControllare.Items[j] as Classe).Nome == "ISTANZA_FONTE_AS") lstDaControllare.SetItemChecked(j, true);
                            else lstDaControllare.SetItemChecked(j, classiVisibili.Any(c => c == (lstDaControllare.Items[j] as Classe).Nome));
                        }
                    }

                } catch (Exception ex) {
                    UiUtils.log_error("Errore imprevisto selezione classi visibili", ex);
                }
            } finally {
                Cursor = Cursors.Arrow;
            }
        }
    }
}
