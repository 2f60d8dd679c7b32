using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArcMap;
using Xunit;

namespace DBTopo.Tests.Avvio
{
    /// <summary>
    /// ArcMap's stand-in (its window open) started once with the add-in installed for all users, as a user installs it with
    /// the install host: one ArcMap a process, as on a desktop (the add-in keeps state in statics: its
    /// settings, the ACI configuration its buttons load). What went wrong at the start is kept for the tests.
    /// </summary>
    public sealed class ArcMapConAddIn : IDisposable
    {
        public const string Estensione = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInExtension_EditorDBTopo";

        /// <summary>The copy-and-replace dock hosts a WPF page, which doesn't run under Mono: it and the button that asks for it can't be made here.</summary>
        public static readonly string[] ConWpf = { "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_CopiaSostituisci", "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CopiaESostituisci" };

        public readonly string Installazione = Ambiente.NuovaCartella("DBTopo");
        public readonly Ospite ArcMap;
        readonly FinestraArcMap finestra;
        /// <summary>The captions of the message boxes shown at the start, and the lines the add-in logged as errors.</summary>
        public readonly List<string> MessaggiAvvio, ErroriLogAvvio;

        public ArcMapConAddIn()
        {
            InstallHost.Program.Installa(Installazione, "1", "");
            long inizio = InizioLog();
            ArcMap = new Ospite();
            using (var risposte = new Risposte())
            {
                ArcMap.Carica();
                finestra = new FinestraArcMap(ArcMap);
                finestra.Show();
                MessaggiAvvio = risposte.Titoli;
            }
            ErroriLogAvvio = ErroriLog(inizio).ToList();
        }

        public void Dispose()
        {
            finestra.Dispose();
            ArcMap.Dispose();
        }

        static string Log => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LANRATEC", "DBTopo", "Log", "EditorArcGIS.log");

        public static long InizioLog() => File.Exists(Log) ? new FileInfo(Log).Length : 0;

        /// <summary>The lines the add-in logged as errors after the given length of its log.</summary>
        public static string[] ErroriLog(long inizio)
        {
            if (!File.Exists(Log)) return new string[0];
            using (var s = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                s.Seek(inizio, SeekOrigin.Begin);
                return new StreamReader(s).ReadToEnd().Split('\n').Where(r => r.Contains(" ERROR ")).ToArray();
            }
        }
    }

    /// <summary>The tests that run the add-in in ArcMap share its one session.</summary>
    [CollectionDefinition("ArcMap")]
    public class CollezioneArcMap : ICollectionFixture<ArcMapConAddIn> { }
}
