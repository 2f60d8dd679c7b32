using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LANRATEC.DBTopo.EditorArcGIS.ACI
{
    /// <summary>
    /// Parametri ACI letti da ACI.xml (UtilsACI.CaricaConfigurazione). Le collezioni nascono vuote
    /// perché il caricamento le riempie direttamente.
    /// </summary>
    public class ConfigurazioneACI
    {
        public Dictionary<string, string> Stati { get; set; }
        public List<EnteAci> Enti { get; set; }
        public List<string> TipiImmobile { get; set; }
        public Dictionary<string, MappingEntitaACI> Mapping { get; set; }
        public Dictionary<string, int> DominioTipoEdificio { get; set; }
        public Dictionary<string, int> DominioStatoEdificio { get; set; }
        public string SistemaDiRiferimento { get; set; }

        // campi e non proprietà: il caricamento li passa come out a double.TryParse
        public double OffsetCoordX;
        public double OffsetCoordY;

        public int Certificazione { get; set; }
        public int Qualita { get; set; }

        public ConfigurazioneACI()
        {
            Stati = new Dictionary<string, string>();
            Enti = new List<EnteAci>();
            TipiImmobile = new List<string>();
            Mapping = new Dictionary<string, MappingEntitaACI>();
            DominioTipoEdificio = new Dictionary<string, int>();
            DominioStatoEdificio = new Dictionary<string, int>();
        }
    }

    public class EnteAci
    {
        public string NomeEnte { get; set; }
        public string IdEnte { get; set; }
        public string TipoAttoAggiornamento { get; set; }
        public List<MacrotipoAci> Macrotipi { get; set; }

        public EnteAci(string desc, string id, string tipoAttoAggiornamento)
        {
            NomeEnte = desc;
            IdEnte = id;
            TipoAttoAggiornamento = tipoAttoAggiornamento;
            Macrotipi = new List<MacrotipoAci>();
        }
    }

    public class MacrotipoAci
    {
        public string Macrotipo { get; set; }
        public string IdMacrotipo { get; set; }
        /// <summary>Tipi di atto del macrotipo: id, descrizione</summary>
        public Dictionary<string, string> Tipo { get; set; }

        public MacrotipoAci(string desc, string id)
        {
            Macrotipo = desc;
            IdMacrotipo = id;
            Tipo = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Corrispondenza tra un tipo di immobile ACI e la classe DBTR:
    /// &lt;TabellaImmobile Nome="tipo" FeatureClass="classe"&gt;&lt;Campo Nome="campo ACI"&gt;campo DBTR&lt;/Campo&gt;...
    /// </summary>
    public class MappingEntitaACI
    {
        private Dictionary<string, string> campi = new Dictionary<string, string>();

        public string FeatureClass { get; set; }

        public MappingEntitaACI(XElement parametri, string tipoImmobile)
        {
            XElement tabella = parametri.Descendants("TabellaImmobile").First(c => c.Attribute("Nome").Value.Equals(tipoImmobile));
            FeatureClass = tabella.Attribute("FeatureClass").Value;
            foreach (XElement campo in tabella.Elements("Campo"))
                campi.Add(campo.Attribute("Nome").Value, campo.Value);
        }

        /// <summary>Il campo DBTR del campo ACI, stringa vuota se non mappato</summary>
        public string GetCampo(string campoAci)
        {
            return campi.ContainsKey(campoAci) ? campi[campoAci] : String.Empty;
        }
    }
}
