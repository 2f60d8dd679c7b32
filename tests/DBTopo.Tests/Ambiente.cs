using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Timer = System.Windows.Forms.Timer;

namespace DBTopo.Tests
{
    /// <summary>
    /// The machine the tests run on: a registry (Mono keeps it under MONO_REGISTRY_PATH) and a
    /// user's home of their own, set before anything in the test process reads the registry, and
    /// handed on to the programs the tests start.
    /// </summary>
    static class Ambiente
    {
        public static readonly string Radice = Path.Combine(Path.GetTempPath(), "DBTopo.Tests." + Process.GetCurrentProcess().Id);
        public static readonly string Home = Path.Combine(Radice, "home");
        public static readonly string CartellaTest = Path.GetDirectoryName(typeof(Ambiente).Assembly.Location);

        static Ambiente()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Radice, "registry"));
            Environment.SetEnvironmentVariable("HOME", Home);
            // Mono keeps this process's HOME as it started, but reads the user's data folder (LocalApplicationData:
            // ArcMap's add-in cache, the add-in's log) from XDG_DATA_HOME each time
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            // ArcGIS Desktop 10.8 is on this machine: its setup records the release
            Esegui(Path.Combine(CartellaTest, "ArcGISSetup.exe"), "10.8.1");
        }

        public static string NuovaCartella(string nome)
        {
            string cartella = Path.Combine(Radice, nome + "." + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(cartella);
            return cartella;
        }

        /// <summary>Runs a program of this machine as a user would, and returns what it printed.</summary>
        public static string Esegui(string programma, string argomenti)
        {
            var info = new ProcessStartInfo(programma, argomenti) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException(Path.GetFileName(programma) + " " + argomenti + ": " + output);
                return output;
            }
        }

        /// <summary>A copy of the services' stand-in data (the folder Dati beside the tests) in a folder of its own.</summary>
        public static string DatiServizi()
        {
            string dati = NuovaCartella("servizi");
            string origine = Path.Combine(CartellaTest, "Dati");
            foreach (string file in Directory.GetFiles(origine, "*", SearchOption.AllDirectories))
            {
                string copia = Path.Combine(dati, file.Substring(origine.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copia));
                File.Copy(file, copia);
            }
            return dati;
        }

        /// <summary>An installed service configuration (its servizio elements) pointed at a port, as a user points it; gives the file as it was.</summary>
        public static string PuntaServizi(string file, int porta)
        {
            string prima = File.ReadAllText(file);
            XDocument config = XDocument.Parse(prima);
            foreach (XElement servizio in config.Descendants("servizio"))
                servizio.SetAttributeValue("value", new UriBuilder((string)servizio.Attribute("value")) { Port = porta }.Uri.ToString());
            config.Save(file);
            return prima;
        }

        /// <summary>A loopback port that nothing listens on now.</summary>
        public static int PortaLibera()
        {
            var libera = new TcpListener(IPAddress.Loopback, 0);
            libera.Start();
            int porta = ((IPEndPoint)libera.LocalEndpoint).Port;
            libera.Stop();
            return porta;
        }

        /// <summary>The services' stand-in started on a free loopback port with the given data, once it says it listens.</summary>
        public static Process AvviaServizi(string dati, out int porta)
        {
            porta = PortaLibera();

            var pronto = new ManualResetEventSlim();
            var servizi = new Process { StartInfo = new ProcessStartInfo(Path.Combine(CartellaTest, "Services.exe"), porta + " \"" + dati + "\"") { UseShellExecute = false, RedirectStandardOutput = true } };
            servizi.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Servizi su")) pronto.Set(); };
            servizi.Start();
            servizi.BeginOutputReadLine();
            if (pronto.Wait(20000)) return servizi;
            if (!servizi.HasExited) servizi.Kill();
            servizi.Dispose();
            throw new TimeoutException("Services.exe non risponde sulla porta " + porta);
        }
    }

    /// <summary>
    /// Answers the modal message boxes that the code under test shows on this thread, in order,
    /// pressing the button with the given text; keeps the caption of each box it answered.
    /// </summary>
    sealed class Risposte : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 100 };
        readonly Queue<string> bottoni;
        public readonly List<string> Titoli = new List<string>();

        public Risposte(params string[] bottoni)
        {
            this.bottoni = new Queue<string>(bottoni);
            timer.Tick += Rispondi;
            timer.Start();
        }

        void Rispondi(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                string testo = bottoni.Count > 0 ? bottoni.Peek() : "OK";
                Button bottone = Controlli(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == testo);
                if (bottone == null) continue;
                Titoli.Add(form.Text);
                if (bottoni.Count > 0) bottoni.Dequeue();
                bottone.PerformClick();
            }
        }

        internal static IEnumerable<Control> Controlli(Control padre)
        {
            foreach (Control figlio in padre.Controls)
            {
                yield return figlio;
                foreach (Control nipote in Controlli(figlio)) yield return nipote;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
