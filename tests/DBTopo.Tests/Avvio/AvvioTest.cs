using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using ArcMap;
using DBTopo.Tests.GPTools;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using Xunit;

namespace DBTopo.Tests.Avvio
{
    /// <summary>The add-in's start as ArcMap runs it, from the package the install host laid, and its editing rules.</summary>
    [Collection("ArcMap")]
    public class AvvioTest
    {
        const string Ns = "LANRATEC.DBTopo.EditorArcGIS.";
        readonly ArcMapConAddIn sessione;
        readonly Ospite arcMap;

        public AvvioTest(ArcMapConAddIn sessione)
        {
            this.sessione = sessione;
            arcMap = sessione.ArcMap;
        }

        [Fact]
        public void ArcMapCaricaLAddInInstallatoEAvviaLEstensioneDallaConfigurazione()
        {
            // ArcMap found the package in the folder the installer registered and loaded it
            Assert.Contains(Path.Combine(sessione.Installazione, "bin", "LANRATEC.DBTopo.EditorArcGIS.esriAddIn"), Ospite.Pacchetti());
            ConfigAddIn config = arcMap.AddIn.Single();
            Assert.Equal("{c3686638-51bd-4f45-955c-bb3460563c38}", config.Id);
            // only the components that need WPF, which Mono can't run, fail to be made or updated (an exception a window let
            // out in another test of the session is not the start's); no message, no error logged
            arcMap.AggiornaComandi();
            Assert.All(arcMap.Errori.Where(e => !e.StartsWith("Eccezione non gestita nell'interfaccia")), e => Assert.Contains(ArcMapConAddIn.ConWpf, id => e.StartsWith(id + ":")));
            Assert.Empty(sessione.MessaggiAvvio);
            Assert.Empty(sessione.ErroriLogAvvio);

            // every id of ThisAddIn.IDs that has a class is declared, and FromID hands each component out
            object estensione = arcMap.Componente(ArcMapConAddIn.Estensione);
            Assembly assembly = estensione.GetType().Assembly;
            foreach (PropertyInfo id in assembly.GetType(Ns + "ThisAddIn+IDs").GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
                if (assembly.GetType(Ns + id.Name) != null || assembly.GetType(Ns + id.Name + "+AddinImpl") != null)
                    Assert.Contains(config.Componenti, c => c.Id == (string)id.GetValue(null));
            foreach (ComponenteAddIn c in config.Componenti.Where(c => !ArcMapConAddIn.ConWpf.Contains(c.Id)))
                Assert.Equal(Ns + c.Classe, AddIn.FromID<AddIn>(c.Id).GetType().FullName);

            // the extension started enabled, its loaders filled its lists and settings from the shipped configuration
            Assert.Equal(ExtensionState.Enabled, estensione.GetType().GetProperty("State").GetValue(estensione));
            foreach (PropertyInfo elenco in estensione.GetType().GetProperties().Where(p => typeof(IList).IsAssignableFrom(p.PropertyType)))
                Assert.True(((IList)elenco.GetValue(estensione)).Count > 0, elenco.Name + " vuoto");
            var impostazioni = (IDictionary<string, object>)estensione.GetType().GetNestedType("Settings").GetField("settingsParticolari").GetValue(null);
            Assert.Subset(new HashSet<string>(impostazioni.Keys), new HashSet<string> { "CampiMetadati", "AbilitaACI", "Servizio_ACI_RicercaAtto", "Servizio_Regionale_Login", "TipiProposta" });
        }

        [Fact]
        public void UnElementoCreatoNellaSessioneDiModificaDellaPropostaPrendeIValoriDiDefault()
        {
            PropostaScaricata(Path.Combine(sessione.Installazione, "LocalRepository"), "Prova");
            long inizioLog = ArcMapConAddIn.InizioLog();

            using (var risposte = new Risposte())
            {
                // the user loads the proposal: its project opens and it becomes the current proposal
                arcMap.Comando("Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_LoadProposta").Execute();
                Form elenco = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Caricamento proposta di aggiornamento");
                Risposte.Controlli(elenco).OfType<System.Windows.Forms.Button>().Single(b => b.Text == "Carica").PerformClick();

                // then starts editing the proposal's classes and draws a road area inside the zone
                IMap mappa = ((IMxDocument)arcMap.Applicazione.Document).FocusMap;
                IEnumLayer strati = mappa.get_Layers(null, true);
                IFeatureClass aree = null;
                for (ILayer s = strati.Next(); aree == null && s != null; s = strati.Next())
                    if (s is IFeatureLayer f && ((IDataset)f.FeatureClass).Name == "ARS_GPG") aree = f.FeatureClass;
                var editor = (IEditor)arcMap.Applicazione.FindExtensionByName("ESRI Object Editor");
                editor.StartEditing(((IDataset)aree).Workspace);
                editor.StartOperation();
                IFeature area = aree.CreateFeature();
                area.Shape = Gdb.Quadrato(100, 100, 50);
                area.Store();
                editor.StopOperation("Nuova area stradale");
                editor.StopEditing(true);

                Assert.True(Guid.TryParse((string)area.get_Value(area.Fields.FindField("ID_E")), out Guid _));
                Assert.Equal("ARS", area.get_Value(area.Fields.FindField("TY_E")));
                Assert.Equal((short)1, area.get_Value(area.Fields.FindField("ARS_TY")));
                Assert.Equal(1, area.get_Value(area.Fields.FindField("TP_MODIF")));
                // and the edit is logged in the proposal's operations
                ITable operazioni = ((IFeatureWorkspace)((IDataset)aree).Workspace).OpenTable("OPERAZIONI_PROPOSTE");
                IRow log = operazioni.Search(null, false).NextRow();
                Assert.Equal("ARS_GPG I M", log.get_Value(log.Fields.FindField("CLASSE")) + " " + log.get_Value(log.Fields.FindField("AZIONE")) + " " + log.get_Value(log.Fields.FindField("TIPO")));
                Assert.Empty(risposte.Titoli);
            }
            Assert.Empty(ArcMapConAddIn.ErroriLog(inizioLog));
        }

        /// <summary>
        /// A proposal as the download leaves it in the local repository: its row in the repository's
        /// proposals, its folder with the class MDB (from the template) and its project over it.
        /// </summary>
        static void PropostaScaricata(string repository, string nome)
        {
            string cartella = Path.Combine(repository, "PdA_" + nome);
            Directory.CreateDirectory(Path.Combine(cartella, "Classi"));
            File.Copy(Path.Combine(repository, "Template_Classi.mdb"), Path.Combine(cartella, "Classi", "DBTR_Classi.mdb"));
            File.WriteAllText(Path.Combine(cartella, nome + ".mxd"),
                File.ReadAllText(Path.Combine(repository, "Template_Classi.mxd")).Replace("\"Template_Classi.mdb\"", "\"Classi/DBTR_Classi.mdb\""));
            var proposte = ((IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(Path.Combine(repository, "Repository.mdb"), 0)).OpenFeatureClass("PROPOSTE");
            Gdb.Feature(proposte, Gdb.Quadrato(0, 0, 1000), "ID", "1", "Nome", nome, "Stato", 1, "Tipo", 1, "Ridotta", (short)0, "DataCreazione", DateTime.Now);
        }
    }
}
