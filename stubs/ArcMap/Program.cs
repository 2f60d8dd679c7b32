// Stand-in of the ArcMap program (ArcGIS Desktop is not on this machine).
//   ArcMap /tool <ToolName> <value> <value> ...   runs one geoprocessing tool, as ArcToolbox does
using System;

namespace ArcMap
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0].Equals("/tool", StringComparison.OrdinalIgnoreCase))
                return ModalitaStrumento.Esegui(args);
            Console.Error.WriteLine("uso: ArcMap /tool <NomeStrumento> <valore> <valore> ...");
            return 2;
        }
    }
}
