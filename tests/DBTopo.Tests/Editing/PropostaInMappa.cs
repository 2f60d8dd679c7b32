using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ArcMap;
using DBTopo.Tests.Avvio;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using static DBTopo.Tests.GPTools.Gdb;

namespace DBTopo.Tests.Editing
{
    /// <summary>
    /// A proposal loaded in the session's ArcMap as the user loads it (Caricamento proposta), as the
    /// download leaves it: its row in the repository's PROPOSTE, its folder with the class MDB copied
    /// from Template_Classi.mdb (the zone in ZONA_AGGIORNAMENTO) and its project made from
    /// Template_Classi.mxd over that MDB. The zone is the square 0,0 - 100,100, which the map shows.
    /// </summary>
    sealed class PropostaInMappa : IDisposable
    {
        const string Prefisso = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_";
        public readonly Ospite ArcMap;
        public readonly object Estensione;
        public readonly string Nome = "Prova " + Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>The proposal's id, a number as the server's booking gives it.</summary>
        public readonly string Id = System.Threading.Interlocked.Increment(ref ultimoId).ToString();
        static int ultimoId = 1000;
        public readonly IFeatureWorkspace Classi;
        readonly IFeatureClass proposte;
        readonly long inizioLog = ArcMapConAddIn.InizioLog();

        public PropostaInMappa(ArcMapConAddIn sessione)
        {
            ArcMap = sessione.ArcMap;
            Estensione = ArcMap.Componente(ArcMapConAddIn.Estensione);
            Assembly addIn = Estensione.GetType().Assembly;

            // the proposal's folder and class MDB, where the add-in's own class puts them
            object proposta = Activator.CreateInstance(addIn.GetType("LANRATEC.DBTopo.EditorArcGIS.Utils.PropostaAggiornamento"));
            proposta.GetType().GetProperty("Nome").SetValue(proposta, Nome);
            proposta.GetType().GetProperty("Id").SetValue(proposta, Id);
            object impostazioni = addIn.GetType("LANRATEC.DBTopo.EditorArcGIS.Properties.Settings").GetProperty("Default", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            string repository = (string)Valore(impostazioni, "PathRepositoryLocale");
            string mdb = (string)Valore(proposta, "PathMdbClassiEdit");
            // the folders the proposal's creation makes (frmNuovaProposta), which the download fills
            Directory.CreateDirectory(Path.GetDirectoryName(mdb));
            foreach (string cartella in new[] { "WorkspaceClassiOrig", "WorkspaceStratiOrig", "WorkspaceStratiEdit", "CartellaAllegati", "CartellaUpload", "CartellaDownload" })
                Directory.CreateDirectory((string)Valore(proposta, cartella));
            File.Copy(Path.Combine(repository, "Template_Classi.mdb"), mdb);
            Classi = (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(mdb, 0);
            IGeometry zona = Quadrato(0, 0, 100);
            Feature(Classi.OpenFeatureClass("ZONA_AGGIORNAMENTO"), zona, "ID_AGG", Id);
            Riga(Classi.OpenTable("AGGIORNAMENTO"), "ID_AGG", int.Parse(Id), "TIPO_AGG", 1, "ID_PROP_AG", int.Parse(Id), "DT_INI", DateTime.Today);   // as the creation writes it
            proposte = ((IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(Path.Combine(repository, "Repository.mdb"), 0)).OpenFeatureClass("PROPOSTE");
            Feature(proposte, zona, "ID", Id, "Nome", Nome, "Stato", 1, "Tipo", 1, "Ridotta", 0, "DataCreazione", DateTime.Today);

            // the project: the template's layers and tables over the proposal's MDB, saved with relative paths
            ArcMap.Applicazione.NewDocument(false, Path.Combine(repository, "Template_Classi.mxd"));
            foreach (IFeatureLayer strato in Strati())
                strato.FeatureClass = Classi.OpenFeatureClass(((IDataset)strato.FeatureClass).Name);
            var tabelle = (IStandaloneTableCollection)Mappa;
            for (int i = 0; i < tabelle.StandaloneTableCount; i++)
                tabelle.get_StandaloneTable(i).Table = Classi.OpenTable(tabelle.get_StandaloneTable(i).Name);
            Documento.RelativePaths = true;
            ArcMap.Applicazione.SaveAsDocument((string)Valore(proposta, "ProgettoMXD"), false);
            ArcMap.Applicazione.NewDocument(false, null);

            // Caricamento proposta: the repository's proposals listed, this one chosen and loaded
            Comando("AddInButton_LoadProposta").Execute();
            Form elenco = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmSelectProposta");
            var griglia = (DataGridView)Campo(elenco, "dgvProposte");
            griglia.CurrentCell = griglia.Rows.Cast<DataGridViewRow>().Single(r => (string)Valore(r.DataBoundItem, "Nome") == Nome).Cells[0];
            ((System.Windows.Forms.Button)Campo(elenco, "btnCarica")).PerformClick();
            if (PropostaCorrente == null) throw new InvalidOperationException("proposta non caricata");
            Documento.ActiveView.Extent = zona.Envelope;
        }

        public static object Valore(object oggetto, string proprieta) => oggetto.GetType().GetProperty(proprieta).GetValue(oggetto);

        /// <summary>A field of an object of the add-in (a form's or a dock's control, a component's state).</summary>
        public static object Campo(object oggetto, string campo) => oggetto.GetType().GetField(campo, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(oggetto);

        /// <summary>A value of the proposal's row in the repository's PROPOSTE.</summary>
        public object NelRepository(string campo)
        {
            IFeature riga = proposte.Search(new QueryFilterClass { WhereClause = "Nome = '" + Nome + "'" }, false).NextFeature();
            return riga.get_Value(riga.Fields.FindField(campo));
        }

        public object PropostaCorrente => Valore(Estensione, "PropostaCorrente");
        public IMxDocument Documento => (IMxDocument)ArcMap.Applicazione.Document;
        public IMap Mappa => Documento.FocusMap;
        public IEditor Editor => (IEditor)ArcMap.Applicazione.FindExtensionByName("ESRI Object Editor");

        public IFeatureLayer[] Strati()
        {
            IEnumLayer strati = Mappa.get_Layers(null, true);
            return Enumerable.Range(0, 100).Select(i => strati.Next()).TakeWhile(s => s != null).OfType<IFeatureLayer>().ToArray();
        }

        /// <summary>The map's layer of a class of the proposal.</summary>
        public IFeatureLayer Strato(string classe) => Strati().First(s => ((IDataset)s.FeatureClass).Name == classe && ((IDataset)s.FeatureClass).Workspace == Classi);
        public IFeatureClass Classe(string classe) => Strato(classe).FeatureClass;

        /// <summary>A feature of the proposal as downloaded (stored before editing starts: no rule runs).</summary>
        public IFeature Carica(string classe, IGeometry forma, params object[] valori) => Feature(Classi.OpenFeatureClass(classe), forma, valori);
        public IRow CaricaRiga(string tabella, params object[] valori) => Riga(Classi.OpenTable(tabella), valori);

        /// <summary>The feature of a class with this ID_E.</summary>
        public IFeature Elemento(string classe, string idE) => Classe(classe).Search(new QueryFilterClass { WhereClause = "ID_E = '" + idE + "'" }, false).NextFeature();

        /// <summary>The rows of a table of the proposal: the values of the fields named, joined by a space, sorted.</summary>
        public string[] Righe(string tabella, params string[] campi) => Pezzi.Dati.Righe(Classi.OpenTable(tabella), campi);

        /// <summary>Start Editing on the proposal's classes (the Editor menu).</summary>
        public void AvviaModifiche() => Editor.StartEditing((IWorkspace)Classi);

        /// <summary>An edit of the user's, in one edit operation, as ArcMap's edit tools make it.</summary>
        public void Modifica(Action modifica)
        {
            Editor.StartOperation();
            modifica();
            Editor.StopOperation("Modifica");
        }

        /// <summary>A command of the add-in by the suffix of its id.</summary>
        public ESRI.ArcGIS.Framework.ICommandItem Comando(string id) => ArcMap.Comando(Prefisso + id);
        public object Componente(string id) => ArcMap.Componente(Prefisso + id);

        /// <summary>The user selects these features (the selection before is cleared).</summary>
        public void Seleziona(IFeatureLayer strato, params IFeature[] elementi)
        {
            Mappa.ClearSelection();
            foreach (IFeature f in elementi) ((IFeatureSelection)strato).Add(f);
        }

        public void Seleziona(string classe, params IFeature[] elementi) => Seleziona(Strato(classe), elementi);

        public int Selezionati(string classe) => ((IFeatureSelection)Strato(classe)).SelectionSet.Count;

        /// <summary>A click of the current tool at a point of the map, in map units, the mouse moved there first.</summary>
        public void Clic(double x, double y)
        {
            ArcMap.MouseMappa(Ospite.Evento.Mosso, MouseButtons.None, Pixel(x, true), Pixel(y, false));
            ArcMap.MouseMappa(Ospite.Evento.Premuto, MouseButtons.Left, Pixel(x, true), Pixel(y, false));
            ArcMap.MouseMappa(Ospite.Evento.Rilasciato, MouseButtons.Left, Pixel(x, true), Pixel(y, false));
        }

        /// <summary>The user selects with ArcMap's selection tool what a box drawn on the map touches.</summary>
        public void SelezionaNelRiquadro(double x1, double y1, double x2, double y2)
        {
            ArcMap.Comando("ArcMap_SelezionaElementi").Execute();
            ArcMap.MouseMappa(Ospite.Evento.Premuto, MouseButtons.Left, Pixel(x1, true), Pixel(y1, false));
            ArcMap.MouseMappa(Ospite.Evento.Rilasciato, MouseButtons.Left, Pixel(x2, true), Pixel(y2, false));
        }

        /// <summary>The pixel of the map panel at a coordinate of the map.</summary>
        int Pixel(double valore, bool x)
        {
            var schermo = ((IActiveView)Mappa).ScreenDisplay.DisplayTransformation;
            IPoint origine = schermo.ToMapPoint(0, 0);
            double unita = schermo.ToMapPoint(1, 0).X - origine.X;
            return (int)Math.Round(x ? (valore - origine.X) / unita : (origine.Y - valore) / unita);
        }

        /// <summary>
        /// The proposal's layers as the conversion leaves them in its StratiEdit folder: the buildings'
        /// layer (ID_F, ID_CV, ID_E) in the map, with its rendering table EDI_RG.
        /// </summary>
        public IFeatureLayer StratoEdifici(out ITable resaGrafica)
        {
            string cartella = (string)Valore(PropostaCorrente, "WorkspaceStratiEdit");
            Directory.CreateDirectory(cartella);
            var strati = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(cartella, 0);
            IFeatureClass edifici = Pezzi.Dati.Classe(strati, "EDI", esriGeometryType.esriGeometryPolygon, "ID_F", "ID_CV", "ID_E");
            resaGrafica = strati.CreateTable("EDI_RG", Pezzi.Dati.Campi("ID_F", "ID_CV", "ID_SY:int", "SCALA:int", "ANGLE:double", "TIPO_SY:int"), null, null, "");
            var strato = new FeatureLayerClass { FeatureClass = edifici, Name = "Edifici (strati)" };
            Mappa.AddLayer(strato);
            return strato;
        }

        /// <summary>The lines the add-in logged as errors since the proposal was made.</summary>
        public string[] ErroriLog => ArcMapConAddIn.ErroriLog(inizioLog);

        /// <summary>What the test left open in the session: editing stops without saving, the tool is let go, the document closed.</summary>
        public void Dispose()
        {
            if (Editor.EditState == esriEditState.esriStateEditing) Editor.StopEditing(false);
            ArcMap.Applicazione.CurrentTool = null;
            ArcMap.Applicazione.NewDocument(false, null);
        }
    }
}
