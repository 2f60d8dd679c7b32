// Fa la parte di Windows Installer e niente di più, dove Windows Installer non c'è:
// posa nella cartella di destinazione i file del pacchetto di setup (la cartella Setup accanto a
// questo programma, preparata dalla build) ed esegue l'azione personalizzata ActionInstall con i
// parametri del setup: Install e poi il commit (OnCommitted); uninstall esegue Uninstall con lo
// stato salvato e rimuove i file posati.
//
//   InstallHost install DP_TargetDir=<cartella> [allusers=1] [versione64=64]
//   InstallHost uninstall DP_TargetDir=<cartella>
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace InstallHost
{
    public static class Program
    {
        const string FileStato = "ActionInstall.InstallState";

        static string CartellaHost => Path.GetDirectoryName(typeof(Program).Assembly.Location);

        public static int Main(string[] args)
        {
            var parametri = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2))
                                .ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "", StringComparer.OrdinalIgnoreCase);
            string targetDir;
            if (args.Length == 0 || !parametri.TryGetValue("DP_TargetDir", out targetDir))
            {
                Console.Error.WriteLine("uso: InstallHost install DP_TargetDir=<cartella> [allusers=1] [versione64=64]\n     InstallHost uninstall DP_TargetDir=<cartella>");
                return 2;
            }
            try
            {
                if (args[0] == "install")
                    Installa(targetDir, parametri.ContainsKey("allusers") ? parametri["allusers"] : "",
                             parametri.ContainsKey("versione64") ? parametri["versione64"] : "");
                else if (args[0] == "uninstall")
                    Disinstalla(targetDir);
                else
                    throw new ArgumentException("comando sconosciuto: " + args[0]);
                return 0;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("Installazione non riuscita: " + exc.Message);
                return 1;
            }
        }

        public static void Installa(string targetDir, string allUsers, string versione64)
        {
            string setup = Path.Combine(CartellaHost, "Setup");
            foreach (string file in Directory.GetFiles(setup, "*", SearchOption.AllDirectories))
            {
                string destinazione = Path.Combine(targetDir, file.Substring(setup.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(destinazione));
                File.Copy(file, destinazione, true);
            }

            var azione = new AzionePersonalizzata();
            azione.Context = new InstallContext();
            azione.Context.Parameters["DP_TargetDir"] = targetDir;
            azione.Context.Parameters["allusers"] = allUsers;
            azione.Context.Parameters["versione64"] = versione64;
            var stato = new Hashtable();
            EseguiDaCommonFiles(() => azione.Install(stato));
            new XElement("Stato", stato.Keys.Cast<string>().Select(k => new XElement("Valore", new XAttribute("Nome", k), stato[k])))
                .Save(Path.Combine(targetDir, FileStato));
            EseguiDaCommonFiles(() => azione.Commit(stato));
        }

        public static void Disinstalla(string targetDir)
        {
            string fileStato = Path.Combine(targetDir, FileStato);
            var stato = new Hashtable();
            foreach (XElement valore in XElement.Load(fileStato).Elements("Valore"))
                stato[(string)valore.Attribute("Nome")] = valore.Value;
            var azione = new AzionePersonalizzata();
            azione.Context = new InstallContext();
            EseguiDaCommonFiles(() => azione.Uninstall(stato));

            // Windows Installer rimuove poi i file che ha posato e le cartelle rimaste vuote, compresa quella di destinazione
            string setup = Path.Combine(CartellaHost, "Setup");
            foreach (string file in Directory.GetFiles(setup, "*", SearchOption.AllDirectories))
                File.Delete(Path.Combine(targetDir, file.Substring(setup.Length + 1)));
            File.Delete(fileStato);
            foreach (string cartella in Directory.GetDirectories(setup, "*", SearchOption.AllDirectories).OrderByDescending(c => c.Length))
            {
                string posata = Path.Combine(targetDir, cartella.Substring(setup.Length + 1));
                if (Directory.Exists(posata) && !Directory.EnumerateFileSystemEntries(posata).Any()) Directory.Delete(posata);
            }
            if (!Directory.EnumerateFileSystemEntries(targetDir).Any()) Directory.Delete(targetDir);
        }

        // Sotto Mono la cartella CommonProgramFiles è vuota: l'azione trova ArcGIS\bin a partire dalla
        // cartella corrente, che qui è CommonFiles accanto al programma.
        static void EseguiDaCommonFiles(Action azione)
        {
            string corrente = Environment.CurrentDirectory;
            if (Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) == "")
                Environment.CurrentDirectory = Path.Combine(CartellaHost, "CommonFiles");
            try { azione(); }
            finally { Environment.CurrentDirectory = corrente; }
        }

        // Commit di Windows Installer: chiama OnCommitted con lo stato salvato da Install
        class AzionePersonalizzata : ActionInstall.ActionInstall
        {
            public override void Commit(IDictionary savedState)
            {
                OnCommitted(savedState);
            }
        }
    }
}
