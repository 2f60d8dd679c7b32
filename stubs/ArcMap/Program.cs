// Stand-in of the ArcMap program (ArcGIS Desktop is not on this machine).
//   ArcMap [<document.mxd>]                     opens ArcMap with the add-ins of this machine (and the document)
//   ArcMap /tool <ToolName> <value> <value> ...   runs one geoprocessing tool, as ArcToolbox does
using System;
using System.Windows.Forms;

namespace ArcMap
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0].Equals("/tool", StringComparison.OrdinalIgnoreCase))
                return ModalitaStrumento.Esegui(args);
            Application.EnableVisualStyles();
            using (var ospite = new Ospite())
            {
                ospite.Carica();
                if (args.Length > 0)
                {
                    try { ospite.ApriDocumento(args[0]); }
                    catch (Exception e) { ospite.Errori.Add(args[0] + ": " + e.Message); }
                }
                Application.Run(new FinestraArcMap(ospite));
            }
            return 0;
        }
    }
}
