using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace LANRATEC.DBTopo.EditorArcGIS.WPF
{
    /// <summary>
    /// Riga delle classi da copiare: layer di origine e classe di destinazione scelta
    /// (l'elenco si salva in XML nella cartella della proposta; il layer si ritrova dal nome)
    /// </summary>
    public class Elemento
    {
        public string WorkspacePath { get; set; }
        public string NomeFrom { get; set; }
        [XmlIgnore]
        public IFeatureLayer LayerFrom { get; set; }
        public bool Presente { get; set; }
        public bool Copia { get; set; }
        public List<Classe> ClassiTo { get; set; }
        // nome della classe di destinazione (ClassName dell'elemento scelto in ClassiTo)
        public string ClasseSelezionata { get; set; }
        // "Attributi", "Geometria" o "Entrambi"
        public string OperazioneSelezionata { get; set; }

        public string NomeClasseFrom
        {
            get { return ((IDataset)LayerFrom.FeatureClass).Name; }
        }
    }

    /// <summary>
    /// Riga delle tabelle da copiare: tabella di origine e tabella di destinazione scelta
    /// </summary>
    public class Tabella
    {
        public string WorkspacePath { get; set; }
        public string NomeFrom { get; set; }
        [XmlIgnore]
        public IStandaloneTable TableFrom { get; set; }
        public bool Presente { get; set; }
        public bool Copia { get; set; }
        public List<string> TabelleTo { get; set; }
        public string TabellaSelezionata { get; set; }
    }

    /// <summary>
    /// Classe di destinazione proposta per un layer: nome del layer e nome della feature class
    /// </summary>
    public class Classe
    {
        public string LayerName { get; set; }
        public string ClassName { get; set; }
    }
}
