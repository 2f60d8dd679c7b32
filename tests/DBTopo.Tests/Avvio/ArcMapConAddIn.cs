using System;
using System.IO;
using System.Linq;

namespace DBTopo.Tests.Avvio
{
    /// <summary>What the tests of the add-in running in ArcMap's stand-in share: its ids, its log.</summary>
    static class ArcMapConAddIn
    {
        public const string Estensione = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInExtension_EditorDBTopo";

        /// <summary>The copy-and-replace dock hosts a WPF page, which doesn't run under Mono: it and the button that asks for it can't be made here.</summary>
        public static readonly string[] ConWpf = { "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_CopiaSostituisci", "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CopiaESostituisci" };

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
}
