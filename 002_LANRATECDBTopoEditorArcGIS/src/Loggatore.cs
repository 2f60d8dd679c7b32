using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Log di un'operazione in un file suo (es. nella cartella della proposta): ogni riga con data e ora, in aggiunta
    /// </summary>
    public class Loggatore
    {
        private const string NomeRepository = "LANRATEC.DBTopo.EditorArcGIS.Loggatore";

        private readonly ILog log;

        public Loggatore(string filePath)
        {
            string percorso = Path.GetFullPath(filePath);
            lock (typeof(Loggatore))
            {
                if (!LogManager.GetAllRepositories().Any(r => r.Name == NomeRepository))
                    ((Hierarchy)LogManager.CreateRepository(NomeRepository)).Configured = true;
                // un logger per file, con il suo appender: creato una volta sola per percorso
                Logger logger = (Logger)LogManager.GetLogger(NomeRepository, percorso).Logger;
                if (logger.Appenders.Count == 0)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(percorso));
                    PatternLayout layout = new PatternLayout("%date{dd/MM/yyyy HH:mm:ss} %message%newline");
                    layout.ActivateOptions();
                    FileAppender appender = new FileAppender()
                    {
                        File = percorso,
                        AppendToFile = true,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = layout
                    };
                    appender.ActivateOptions();
                    logger.AddAppender(appender);
                    logger.Additivity = false;
                    logger.Level = log4net.Core.Level.All;
                }
                log = LogManager.GetLogger(NomeRepository, percorso);
            }
        }

        /// <summary>
        /// Aggiunge una riga al file
        /// </summary>
        public void Logga(string messaggio)
        {
            log.Info(messaggio);
        }
    }
}
