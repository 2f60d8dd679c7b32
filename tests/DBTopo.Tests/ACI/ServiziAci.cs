using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using LANRATEC.DBTopo.EditorArcGIS;

namespace DBTopo.Tests.ACI
{
    /// <summary>
    /// The services' stand-in started on a free loopback port with a copy of its data, and the add-in's
    /// settings pointed at it where the code reads them: the ACI services of ACI.xml in
    /// AddInExtension_EditorDBTopo.Settings, the act search in Properties.Settings (in memory: the
    /// shipped files stay as they are). The configuration is the one beside the tests.
    /// </summary>
    sealed class ServiziAci : IDisposable
    {
        public readonly int Porta;
        public readonly string Dati = Ambiente.NuovaCartella("servizi");
        readonly Process processo;

        public ServiziAci()
        {
            var libera = new TcpListener(IPAddress.Loopback, 0);
            libera.Start();
            Porta = ((IPEndPoint)libera.LocalEndpoint).Port;
            libera.Stop();

            string origine = Path.Combine(Ambiente.CartellaTest, "Dati");
            foreach (string file in Directory.GetFiles(origine, "*", SearchOption.AllDirectories))
            {
                string copia = Path.Combine(Dati, file.Substring(origine.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copia));
                File.Copy(file, copia);
            }

            var pronto = new ManualResetEventSlim();
            processo = new Process { StartInfo = new ProcessStartInfo(Path.Combine(Ambiente.CartellaTest, "Services.exe"), Porta + " \"" + Dati + "\"") { UseShellExecute = false, RedirectStandardOutput = true } };
            processo.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Servizi su")) pronto.Set(); };
            processo.Start();
            processo.BeginOutputReadLine();
            if (!pronto.Wait(20000)) { Dispose(); throw new TimeoutException("Services.exe non risponde sulla porta " + Porta); }

            var impostazioni = (ApplicationSettingsBase)typeof(AddInExtension_EditorDBTopo).Assembly
                .GetType("LANRATEC.DBTopo.EditorArcGIS.Properties.Settings").GetProperty("Default").GetValue(null);
            impostazioni["PathInstallazione"] = Ambiente.CartellaTest;
            impostazioni["Servizio_ACI_RicercaAtto"] = SullaPorta((string)impostazioni["Servizio_ACI_RicercaAtto"]);
            if (AddInExtension_EditorDBTopo.Settings.settingsParticolari == null)
                AddInExtension_EditorDBTopo.Settings.settingsParticolari = new Dictionary<string, object>();
            foreach (XElement servizio in XDocument.Load(Path.Combine(Ambiente.CartellaTest, "Configurazione", "ACI.xml")).Descendants("servizio"))
                AddInExtension_EditorDBTopo.Settings.settingsParticolari[(string)servizio.Attribute("name")] = SullaPorta((string)servizio.Attribute("value"));
        }

        string SullaPorta(string url) => new UriBuilder(url) { Port = Porta }.Uri.ToString();

        /// <summary>The acts and buildings the services keep now.</summary>
        public XElement Atti => XDocument.Load(Path.Combine(Dati, "aci", "atti.xml")).Root;

        public void Dispose()
        {
            if (!processo.HasExited) processo.Kill();
            processo.WaitForExit();
            processo.Dispose();
        }
    }
}
