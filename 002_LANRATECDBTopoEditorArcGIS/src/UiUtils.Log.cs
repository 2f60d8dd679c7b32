using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Log dell'add-in (log4net): un file a rotazione nella cartella dati dell'utente, aperto dal pulsante degli errori
    /// </summary>
    public static partial class UiUtils
    {
        private const string NomeRepositoryLog = "LANRATEC.DBTopo.EditorArcGIS";

        private static readonly string fileLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LANRATEC", "DBTopo", "Log", "EditorArcGIS.log");

        private static readonly ILog log = ConfiguraLog();

        private static int errori = 0;

        /// <summary>
        /// Percorso del file di log
        /// </summary>
        public static string log_file_name
        {
            get { return fileLog; }
        }

        /// <summary>
        /// Numero di errori registrati dall'avvio
        /// </summary>
        public static int error_count
        {
            get { return errori; }
        }

        public static bool has_errors
        {
            get { return errori > 0; }
        }

        public static void log_error(string messaggio)
        {
            System.Threading.Interlocked.Increment(ref errori);
            log.Error(messaggio);
        }

        public static void log_error(string messaggio, Exception ex)
        {
            System.Threading.Interlocked.Increment(ref errori);
            log.Error(messaggio, ex);
        }

        public static void log_info(string messaggio)
        {
            log.Info(messaggio);
        }

        /// <summary>
        /// Scrive solo in modalità debug (impostazione DebugMode)
        /// </summary>
        public static void log_debug(string messaggio)
        {
            log.Debug(messaggio);
        }

        private static ILog ConfiguraLog()
        {
            // repository proprio, per non toccare la configurazione log4net di ArcMap o di altri add-in
            if (!LogManager.GetAllRepositories().Any(r => r.Name == NomeRepositoryLog))
            {
                Hierarchy gerarchia = (Hierarchy)LogManager.CreateRepository(NomeRepositoryLog);
                Directory.CreateDirectory(Path.GetDirectoryName(fileLog));
                PatternLayout layout = new PatternLayout("%date [%thread] %-5level - %message%newline%exception");
                layout.ActivateOptions();
                RollingFileAppender appender = new RollingFileAppender()
                {
                    File = fileLog,
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxSizeRollBackups = 5,
                    MaximumFileSize = "5MB",
                    StaticLogFileName = true,
                    // il file resta apribile (blocco notes) mentre ArcMap scrive
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout
                };
                appender.ActivateOptions();
                gerarchia.Root.AddAppender(appender);
                gerarchia.Root.Level = Properties.Settings.Default.DebugMode ? Level.Debug : Level.Info;
                gerarchia.Configured = true;
            }
            return LogManager.GetLogger(NomeRepositoryLog, "EditorArcGIS");
        }
    }
}
