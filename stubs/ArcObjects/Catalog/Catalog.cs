// Stand-in of ArcObjects' Catalog: a layer file opened from the disk (the stand-in's own layer file
// format, see Carto/DocumentoMappa.cs).
using System.IO;
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.Catalog
{
    public interface IGxFile
    {
        string Path { get; set; }
        void Open();
    }

    public interface IGxLayer
    {
        ILayer Layer { get; }
    }

    public class GxLayerClass : IGxFile, IGxLayer
    {
        public string Path { get; set; }
        public ILayer Layer { get; private set; }

        public void Open()
        {
            if (!File.Exists(Path.Replace('\\', '/'))) throw new FileNotFoundException("Layer file non trovato", Path);
            Layer = FormatoDocumento.LeggiStrato(Path);
        }
    }
}
