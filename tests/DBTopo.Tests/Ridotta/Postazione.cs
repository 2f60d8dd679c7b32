using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcMap;
using DBTopo.Tests.Avvio;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.SystemUI;

namespace DBTopo.Tests.Ridotta
{
    /// <summary>
    /// An operator's workstation in the tests' one ArcMap session (Avvio.ArcMapConAddIn): the add-in's setting
    /// of the local repository points at a repository of its own, laid as the installer lays it, and the work
    /// starts on a new empty document, as when ArcMap opens. The full proposal and its reduced one live on two.
    /// </summary>
    sealed class Postazione : IDisposable
    {
        const string Id = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_";

        public readonly Ospite ArcMap;
        public readonly string Repository;
        readonly long inizioLog;
        readonly SettingsBase impostazioni;
        readonly object repositoryInstallato;

        public Postazione(ArcMapConAddIn sessione, string repository)
        {
            ArcMap = sessione.ArcMap;
            Repository = repository;
            impostazioni = (SettingsBase)Estensione.GetType().Assembly.GetType("LANRATEC.DBTopo.EditorArcGIS.Properties.Settings").GetProperty("Default").GetValue(null);
            repositoryInstallato = impostazioni["PathRepositoryLocale"];
            impostazioni["PathRepositoryLocale"] = repository;
            NuovoDocumento();
            inizioLog = ArcMapConAddIn.InizioLog();
        }

        void NuovoDocumento() => ArcMap.Applicazione.NewDocument(false, ArcMap.Applicazione.Templates[0]);

        /// <summary>A local repository as the installer lays it, from the setup package's files.</summary>
        public static string NuovoRepository()
        {
            string repository = Ambiente.NuovaCartella("LocalRepository");
            string setup = Path.Combine(Ambiente.CartellaTest, "Setup", "LocalRepository");
            foreach (string file in Directory.GetFiles(setup).Where(f => !f.EndsWith(".zip")))
                File.Copy(file, Path.Combine(repository, Path.GetFileName(file)));
            File.Copy(Path.Combine(setup, "Appoggio", "Repository.mdb"), Path.Combine(repository, "Repository.mdb"));
            return repository;
        }

        public object Estensione => ArcMap.Componente(ArcMapConAddIn.Estensione);
        public object PropostaCorrente => Valore(Estensione, "PropostaCorrente");
        public IEditor Editor => (IEditor)ArcMap.Applicazione.FindExtensionByName("ESRI Object Editor");
        public IMap Mappa => ((IMxDocument)ArcMap.Applicazione.Document).FocusMap;

        /// <summary>Whether a button of the add-in's toolbars (by the suffix of its id) is enabled, as ArcMap's timer finds it.</summary>
        public bool Abilitato(string nome) => ((ICommand)ArcMap.Comando(Id + nome)).Enabled;

        /// <summary>The user clicks a button of the toolbars; false if it was disabled.</summary>
        public bool Premi(string nome)
        {
            if (!Abilitato(nome)) return false;
            ArcMap.Comando(Id + nome).Execute();
            return true;
        }

        /// <summary>The user loads a proposal of the repository (Caricamento proposta, the proposal chosen in its list).</summary>
        public void CaricaProposta(string nome)
        {
            if (!Premi("AddInButton_LoadProposta")) throw new InvalidOperationException("caricamento proposta disabilitato");
            Form elenco = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmSelectProposta");
            var griglia = Dialoghi.Controllo<DataGridView>(elenco, "dgvProposte");
            griglia.CurrentCell = griglia.Rows.Cast<DataGridViewRow>().Single(r => (string)Valore(r.DataBoundItem, "Nome") == nome).Cells[0];
            Dialoghi.Controllo<Button>(elenco, "btnCarica").PerformClick();
        }

        /// <summary>The map's contents: each layer (a group with its layers) and table as "name=dataset".</summary>
        public string[] Contenuti()
        {
            var contenuti = new List<string>();
            for (int i = 0; i < Mappa.LayerCount; i++)
            {
                ILayer strato = Mappa.get_Layer(i);
                var gruppo = strato as ICompositeLayer;
                contenuti.Add(gruppo == null ? Nome(strato) : strato.Name + "[" + string.Join(",", Enumerable.Range(0, gruppo.Count).Select(j => Nome(gruppo.get_Layer(j)))) + "]");
            }
            var tabelle = (IStandaloneTableCollection)Mappa;
            for (int i = 0; i < tabelle.StandaloneTableCount; i++) contenuti.Add(((IDataset)tabelle.get_StandaloneTable(i).Table).Name);
            return contenuti.ToArray();
        }

        static string Nome(ILayer strato) => strato.Name + "=" + ((strato as IFeatureLayer)?.FeatureClass as IDataset)?.Name;

        /// <summary>The lines the add-in logged as errors since this ArcMap started.</summary>
        public string[] ErroriLog => ArcMapConAddIn.ErroriLog(inizioLog);

        /// <summary>The session is left as it was found: the add-in's windows closed, editing stopped, an empty document, the installed repository.</summary>
        public void Dispose()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == Estensione.GetType().Assembly).ToList()) f.Dispose();
            if (Editor.EditState == esriEditState.esriStateEditing) Editor.StopEditing(false);
            NuovoDocumento();
            impostazioni["PathRepositoryLocale"] = repositoryInstallato;
        }

        public static object Valore(object oggetto, string proprieta) => oggetto.GetType().GetProperty(proprieta).GetValue(oggetto);
    }
}
