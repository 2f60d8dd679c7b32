// Stand-in of ArcObjects' personal (.mdb) and file (.gdb) geodatabase workspace factories: the
// geodatabase is kept in one XML document of the stand-in's own.
using System;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    public abstract class FabbricaGeodatabase : IWorkspaceFactory
    {
        protected abstract string Estensione { get; }

        public IWorkspace OpenFromFile(string fileName, int hWnd) => Catalogo.ApriGeodatabase(fileName);

        public IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd)
        {
            if (!name.EndsWith(Estensione, StringComparison.OrdinalIgnoreCase)) name += Estensione;
            string percorso = Path.Combine(parentDirectory.Replace('\\', '/'), name);
            if (File.Exists(percorso) || Directory.Exists(percorso)) throw new IOException("Il geodatabase esiste già: " + percorso);
            Catalogo.Apri(percorso, p => new WorkspaceXml(p), true).Conferma();
            return new NomeWorkspace(Catalogo.Normalizza(percorso), this);
        }
    }

    public class FileGDBWorkspaceFactoryClass : FabbricaGeodatabase
    {
        protected override string Estensione => ".gdb";
    }

    public class AccessWorkspaceFactoryClass : FabbricaGeodatabase
    {
        protected override string Estensione => ".mdb";
    }

    internal class NomeWorkspace : IWorkspaceName, IName
    {
        readonly IWorkspaceFactory fabbrica;
        internal NomeWorkspace(string percorso, IWorkspaceFactory fabbrica) { PathName = percorso; this.fabbrica = fabbrica; }
        public string PathName { get; }
        public object Open() => fabbrica.OpenFromFile(PathName, 0);
    }
}
