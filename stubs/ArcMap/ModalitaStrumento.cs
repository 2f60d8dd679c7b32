// Stand-in of ArcMap's ArcToolbox: runs one geoprocessing tool by name with its parameter values
// given as text, and prints the tool's messages.
//   ArcMap /tool <ToolName> <value> <value> ...   ("" or # leaves an optional parameter empty)
using System;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

namespace ArcMap
{
    public static class ModalitaStrumento
    {
        public static int Esegui(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("uso: ArcMap /tool <NomeStrumento> <valore> <valore> ...");
                return 2;
            }
            try
            {
                // the registered factory's tool, its parameters, the values given, Validate, Execute
                IGPFunction strumento = Strumenti.Trova(args[1]);
                IArray parametri = strumento.ParameterInfo;
                string[] valori = args.Skip(2).ToArray();
                for (int i = 0; i < parametri.Count && i < valori.Length; i++)
                    Strumenti.Imposta((IGPParameter)parametri.get_Element(i), valori[i] == "#" ? "" : valori[i]);
                var messaggi = new GPMessagesClass();
                Strumenti.Esegui(strumento, parametri, messaggi);
                for (int i = 0; i < messaggi.Count; i++)
                {
                    IGPMessage messaggio = messaggi.GetMessage(i);
                    Console.WriteLine((messaggio.IsError() ? "ERRORE " + messaggio.ErrorCode + ": " : messaggio.IsWarning() ? "AVVISO: " : "") + messaggio.Description);
                }
                return messaggi.IsError() ? 1 : 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ArcMap: " + e.Message);
                return 1;
            }
        }
    }
}
