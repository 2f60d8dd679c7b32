using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcMap;
using DBTopo.Tests.ACI;
using DBTopo.Tests.Avvio;
using DBTopo.Tests.GPTools;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace DBTopo.Tests.Validazione
{
    /// <summary>
    /// The session's ArcMap for a job of validation or processing: the region's converter AUTOMA and the
    /// tool of a site's action (FabbricaAzione) registered once, as the setup registers 003's tools;
    /// visual styles on, as the ArcMap program has them; at the end editing stopped, the add-in's windows
    /// closed, a new document, the default classes to check as they were (the class selection of a
    /// proposal without its own file changes them).
    /// </summary>
    sealed class Sessione : IDisposable
    {
        public const string Id = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_";
        static bool registrati;

        public readonly Ospite Ospite;
        readonly long inizioLog = ArcMapConAddIn.InizioLog();
        readonly Dictionary<ClassePrincipale, bool> daVerificare;

        public Sessione(ArcMapConAddIn sessione)
        {
            if (!registrati)
                foreach (System.Reflection.Assembly strumenti in new[] { typeof(Automa.FabbricaAutoma).Assembly, typeof(FabbricaAzione).Assembly })
                    Ambiente.Esegui(Path.Combine(Ambiente.CartellaTest, "CommonFiles", "ArcGIS", "bin", "ESRIRegAsm.exe"), "\"" + strumenti.Location + "\" /p:desktop");
            registrati = true;
            Application.EnableVisualStyles();
            Ospite = sessione.ArcMap;
            daVerificare = Estensione.ClassiPrincipali.ToDictionary(c => c, c => c.DaVerificare);
        }

        public AddInExtension_EditorDBTopo Estensione => (AddInExtension_EditorDBTopo)Ospite.Componente(ArcMapConAddIn.Estensione);

        /// <summary>The user clicks a button of the add-in's toolbars and does the steps in the windows it opens; what they saw.</summary>
        public List<string> Clicca(string bottone, params object[] passi)
        {
            using (var dialoghi = new Dialoghi(passi))
            {
                Ospite.Comando(Id + bottone).Execute();
                return dialoghi.Visti;
            }
        }

        public bool Abilitato(string bottone) => ((ESRI.ArcGIS.SystemUI.ICommand)Ospite.Comando(Id + bottone)).Enabled;

        public IEditor Editor => (IEditor)Ospite.Applicazione.FindExtensionByName("ESRI Object Editor");
        public IMap Mappa => ((IMxDocument)Ospite.Applicazione.Document).FocusMap;

        public IEnumerable<ILayer> Layer
        {
            get
            {
                IEnumLayer elenco = Mappa.get_Layers(null, true);
                for (ILayer l = elenco.Next(); l != null; l = elenco.Next()) yield return l;
            }
        }

        public List<IStandaloneTable> Tabelle
        {
            get
            {
                var tabelle = (IStandaloneTableCollection)Mappa;
                return Enumerable.Range(0, tabelle.StandaloneTableCount).Select(tabelle.get_StandaloneTable).ToList();
            }
        }

        /// <summary>The controls of ArcMap's window (the dockable windows shown in it).</summary>
        public IEnumerable<Control> Finestra => Risposte.Controlli(Application.OpenForms.OfType<FinestraArcMap>().Single());

        /// <summary>The lines the add-in logged as errors during the test.</summary>
        public string[] ErroriLog => ArcMapConAddIn.ErroriLog(inizioLog);

        public void Dispose()
        {
            if (Editor.EditState != esriEditState.esriStateNotEditing) Editor.StopEditing(false);
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AddInExtension_EditorDBTopo).Assembly).ToList())
                f.Close();
            Ospite.FinestraAncorabile(Id + "AddInDock_AzioniEditor").Show(false);
            Ospite.Applicazione.NewDocument(false, null);
            // the classes to check that a proposal without its own choice starts from, as the session started
            foreach (var c in daVerificare) c.Key.DaVerificare = c.Value;
        }
    }

    /// <summary>
    /// A proposal laid in the add-in's local repository as the program's own data leave it after the
    /// download: its row in PROPOSTE, its folder (Classi with the template's class MDB, ClassiOrig,
    /// Strati, StratiEdit...), its project from the classes' map template over its MDB, the zone
    /// (0,0 - 100,100), the section and the update row in the MDB.
    /// </summary>
    sealed class Proposta
    {
        readonly Sessione arcMap;
        public readonly string Nome, Cartella, Repository = (string)ServiziAci.Impostazioni["PathRepositoryLocale"];
        public readonly string IdProposta = new Random().Next(100000, 999999).ToString();
        public readonly IFeatureWorkspace Classi;

        public Proposta(Sessione arcMap)
        {
            this.arcMap = arcMap;
            Nome = "Prova_" + IdProposta;
            Cartella = Path.Combine(Repository, "PdA_" + Nome);
            foreach (string c in new[] { "Classi", "ClassiOrig", "Strati", "StratiEdit", "Allegati", "Upload", "Download" })
                Directory.CreateDirectory(Path.Combine(Cartella, c));
            File.Copy(Path.Combine(Repository, "Template_Classi.mdb"), Path.Combine(Cartella, "Classi", "DBTR_Classi.mdb"));
            File.WriteAllText(Path.Combine(Cartella, Nome + ".mxd"),
                              File.ReadAllText(Path.Combine(Repository, "Template_Classi.mxd")).Replace("workspace=\"Template_Classi.mdb\"", "workspace=\"Classi/DBTR_Classi.mdb\""));
            Classi = (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(Path.Combine(Cartella, "Classi", "DBTR_Classi.mdb"), 0);

            IGeometry zona = Gdb.Quadrato(0, 0, 100);
            int id = int.Parse(IdProposta);
            Gdb.Feature(Classi.OpenFeatureClass("ZONA_AGGIORNAMENTO"), zona, "ID_AGG", IdProposta);
            Gdb.Feature(Classi.OpenFeatureClass("SEZIONE"), Gdb.Quadrato(-50, -50, 200), "ID_E", Guid.NewGuid().ToString(), "TY_E", "SEZ", "ID_AGG", id, "NOME", "Sezione di prova");
            Gdb.Riga(Classi.OpenTable("AGGIORNAMENTO"), "ID_AGG", id, "TIPO_AGG", 1, "ID_PROP_AG", id, "DESCRIZ", "Proposta di prova", "DT_INI", DateTime.Today);
            Gdb.Feature(Proposte, zona, "ID", IdProposta, "Nome", Nome, "Descrizione", "Proposta di prova", "Stato", (int)StatoProposta.Dati_Scaricati,
                        "Tipo", 1, "Ridotta", (short)0, "DataCreazione", DateTime.Today);
        }

        public string StratiEdit => Path.Combine(Cartella, "StratiEdit");
        public IFeatureWorkspace Strati => (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(StratiEdit, 0);
        IFeatureClass Proposte => ((IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(Path.Combine(Repository, "Repository.mdb"), 0)).OpenFeatureClass("PROPOSTE");

        /// <summary>The user loads the proposal: the load button, the proposal chosen in its window, Carica.</summary>
        public Proposta Carica()
        {
            arcMap.Ospite.Comando(Sessione.Id + "AddInButton_LoadProposta").Execute();
            Form scelta = Application.OpenForms.Cast<Form>().Single(f => f.Name == "frmSelectProposta");
            var griglia = (DataGridView)scelta.Controls.Find("dgvProposte", true).Single();
            griglia.CurrentCell = griglia.Rows.Cast<DataGridViewRow>().Single(r => ((PropostaAggiornamento)r.DataBoundItem).Nome == Nome).Cells[0];
            ((Button)scelta.Controls.Find("btnCarica", true).Single()).PerformClick();
            return this;
        }

        /// <summary>The conversion to layers as the user runs it (Automa: start, confirm, no log).</summary>
        public List<string> Converti() => arcMap.Clicca("AddInButton_Automa", "Avvia elaborazioni", "OK", "No");

        /// <summary>The proposal's state as the repository keeps it.</summary>
        public StatoProposta Stato
        {
            get
            {
                IFeature riga = Proposte.Search(new QueryFilterClass { WhereClause = "Nome = '" + Nome + "'" }, false).NextFeature();
                return (StatoProposta)Convert.ToInt32(riga.get_Value(riga.Fields.FindField("Stato")));
            }
        }

        /// <summary>The rows of a table of the class MDB or of the layers, "field field..." each, sorted.</summary>
        public static string[] Righe(ITable tabella, params string[] campi) => Pezzi.Dati.Righe(tabella, campi);
    }
}
