using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.ACI;

namespace DBTopo.Tests.ACI
{
    /// <summary>
    /// The add-in's assembly for the tests' code: the one ArcMap's stand-in loaded from the package or,
    /// before any ArcMap, the package's own. The tests carry no copy of it: a process has one, and
    /// ArcMap would take a copy beside the tests in place of the installed one with its settings.
    /// A test class that names the add-in's types registers this in its static constructor, and names
    /// them in its methods' bodies only: xunit reads the signatures when it looks for the tests, before.
    /// </summary>
    static class AddInDeiTest
    {
        const string Nome = "LANRATEC.DBTopo.EditorArcGIS";
        static bool registrato;

        public static void Registra()
        {
            if (registrato) return;
            registrato = true;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                if (new AssemblyName(e.Name).Name != Nome) return null;
                Assembly caricato = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == Nome);
                if (caricato != null) return caricato;
                // unpacked where ArcMap unpacks it (<LocalApplicationData>/ESRI/Desktop<release>/AssemblyCache/<AddInID>),
                // so that an ArcMap started later finds it there with the settings of the package it unpacks
                string pacchetto = Path.Combine(ServiziAci.Installazione, "bin", Nome + ".esriAddIn");
                string id;
                using (ZipArchive zip = ZipFile.OpenRead(pacchetto))
                using (Stream config = zip.GetEntry("Config.xml").Open())
                    id = XDocument.Load(config).Root.Elements().First(x => x.Name.LocalName == "AddInID").Value;
                string cartella = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ESRI", "Desktop" + ArcMap.Ospite.Release(), "AssemblyCache", id);
                if (Directory.Exists(cartella)) Directory.Delete(cartella, true);
                ZipFile.ExtractToDirectory(pacchetto, cartella);
                return Assembly.LoadFrom(Path.Combine(cartella, "Install", Nome + ".dll"));
            };
        }
    }

    /// <summary>
    /// The services' stand-in started on a free loopback port with a copy of its data, and the ACI.xml
    /// of the installation the add-in reads (PathInstallazione) pointed at it as a user points it, read
    /// again by the add-in's own loader as at ArcMap's start; at the end the file is as installed, read again.
    /// </summary>
    sealed class ServiziAci : IDisposable
    {
        public readonly int Porta;
        public readonly string Dati = Ambiente.DatiServizi();
        readonly Process processo;
        readonly string aci, installato;

        public ServiziAci()
        {
            processo = Ambiente.AvviaServizi(Dati, out Porta);

            aci = Path.Combine((string)Impostazioni["PathInstallazione"], "Configurazione", "ACI.xml");
            installato = Ambiente.PuntaServizi(aci, Porta);
            RileggiAci();
        }

        /// <summary>The files of the setup package as the setup lays them (bin, Configurazione, LocalRepository).</summary>
        public static readonly string Installazione = Path.Combine(Ambiente.CartellaTest, "Setup");

        /// <summary>The ACI configuration the buttons load, from the configuration of the setup package.</summary>
        public static ConfigurazioneACI Configurazione()
        {
            Impostazioni["PathInstallazione"] = Installazione;
            var config = new ConfigurazioneACI();
            UtilsACI.CaricaConfigurazione(config);
            return config;
        }

        /// <summary>The add-in's Properties.Settings.Default (an internal class).</summary>
        public static ApplicationSettingsBase Impostazioni => (ApplicationSettingsBase)typeof(AddInExtension_EditorDBTopo).Assembly
            .GetType("LANRATEC.DBTopo.EditorArcGIS.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>The loader of the extension's start reads ACI.xml (its keys are first-wins: the services' go first).</summary>
        void RileggiAci()
        {
            if (AddInExtension_EditorDBTopo.Settings.settingsParticolari == null)
                AddInExtension_EditorDBTopo.Settings.settingsParticolari = new Dictionary<string, object>();
            foreach (XElement servizio in XDocument.Parse(installato).Descendants("servizio"))
                AddInExtension_EditorDBTopo.Settings.settingsParticolari.Remove((string)servizio.Attribute("name"));
            typeof(AddInExtension_EditorDBTopo).GetMethod("CaricaACI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AddInExtension_EditorDBTopo(), null);
        }

        /// <summary>The acts and buildings the services keep now.</summary>
        public XElement Atti => XDocument.Load(Path.Combine(Dati, "aci", "atti.xml")).Root;

        /// <summary>The services stop (the configuration still points at their port).</summary>
        public void Ferma()
        {
            if (!processo.HasExited) processo.Kill();
            processo.WaitForExit();
        }

        /// <summary>The services stop and the add-in's settings and ACI.xml are as installed again.</summary>
        public void Dispose()
        {
            Ferma();
            processo.Dispose();
            File.WriteAllText(aci, installato);
            Impostazioni.Reload();
            RileggiAci();
        }
    }
}
