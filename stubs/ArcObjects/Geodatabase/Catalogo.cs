// Stand-in of ArcGIS's catalog: opens workspaces and datasets by path, one workspace object per path
// (read again when its files were changed from outside).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.Geodatabase
{
    internal static class Catalogo
    {
        static readonly Dictionary<string, Workspace> aperti = new Dictionary<string, Workspace>();
        internal static readonly Workspace InMemory = new Workspace("in_memory");

        internal static string Normalizza(string percorso) => Path.GetFullPath(percorso.Trim().Replace('\\', '/')).TrimEnd('/');

        /// <summary>The workspace at a path: the one already open, or a new one (which must exist unless it is being created).</summary>
        internal static Workspace Apri(string percorso, Func<string, Workspace> crea, bool nuovo = false)
        {
            string chiave = Normalizza(percorso);
            lock (aperti)
            {
                Workspace ws;
                if (aperti.TryGetValue(chiave, out ws) && !ws.Cambiato) return ws;
                if (!nuovo && !File.Exists(chiave) && !Directory.Exists(chiave))
                    throw new COMException("Workspace non trovato: " + percorso, unchecked((int)0x80040228));
                return aperti[chiave] = crea(chiave);
            }
        }

        internal static Workspace ApriGeodatabase(string percorso) => Apri(percorso, p => new WorkspaceXml(p));

        /// <summary>The table or feature class at a catalog path (workspace path, optional feature dataset, name), or null.</summary>
        internal static Tabella Dataset(string percorso)
        {
            string p = percorso.Trim().Replace('\\', '/');
            if (p.StartsWith("in_memory/", StringComparison.OrdinalIgnoreCase)) return InMemory.Trova(p.Substring(10));
            string[] parti = p.Split('/');
            int gdb = Array.FindLastIndex(parti, s => s.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase));
            try
            {
                if (gdb >= 0 && gdb < parti.Length - 1)
                    return ApriGeodatabase(string.Join("/", parti.Take(gdb + 1))).Trova(parti.Last());
                string file = p.EndsWith(".shp", StringComparison.OrdinalIgnoreCase) || p.EndsWith(".dbf", StringComparison.OrdinalIgnoreCase) ? p
                            : File.Exists(p + ".shp") ? p + ".shp" : p + ".dbf";   // a shapefile, or a dBASE table of a folder
                if (File.Exists(file))
                    return Apri(Path.GetDirectoryName(Path.GetFullPath(file)), c => new DataSourcesFile.WorkspaceShapefile(c)).Trova(Path.GetFileNameWithoutExtension(file));
            }
            catch (COMException) { }
            return null;
        }
    }
}
