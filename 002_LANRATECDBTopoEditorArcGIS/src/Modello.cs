using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Classe di relazione del modello (Schema.xml, relationshipClass)
    /// </summary>
    public class Relazione
    {
        public string Nome { get; set; }
        // esriRelCardinality: "1" uno a uno, "2" uno a molti, "3" molti a molti (con tabella di relazione)
        public string Cardinalita { get; set; }
        public string Tabella { get; set; }
        public bool AllowAddRemove { get; set; }
        public string Origine { get; set; }
        public string PKOrigine { get; set; }
        public string FKOrigine { get; set; }
        public string Destinazione { get; set; }
        public string PKDestinazione { get; set; }
        public string FKDestinazione { get; set; }
        public List<string> Campi { get; set; }
    }

    /// <summary>
    /// Regola di aggregazione (EditingRules.xml, aggregating/aggregated)
    /// </summary>
    public class Aggregate
    {
        public string ClasseAggregata { get; set; }
        public string NomeAggregata { get; set; }
        public string ClasseAggregante { get; set; }
        public string NomeAggregante { get; set; }
        public AggiornaAggregazioni AggiornaAggregazioni { get; set; }
    }

    /// <summary>
    /// Regola di creazione collegata (EditingRules.xml, onCreating/toBeCreated)
    /// </summary>
    public class Create
    {
        public string ClasseCreata { get; set; }
        public string NomeCreata { get; set; }
        public string ClasseDaCreare { get; set; }
        public string NomeDaCreare { get; set; }
        public bool Opzionale { get; set; }
    }

    /// <summary>
    /// Valore di default di un campo (EditingRules.xml, fieldProperties)
    /// </summary>
    public class DefaultValue
    {
        public string Classe { get; set; }
        public string Campo { get; set; }
        // "[NEWGUID]" indica il campo identificativo
        public string Valore { get; set; }
        // "classe" o "tabella"
        public string Tipo { get; set; }
    }

    /// <summary>
    /// Dominio a valori codificati di un campo (Schema.xml)
    /// </summary>
    public class Domain
    {
        public string Nome { get; set; }
        public string Classe { get; set; }
        public string Campo { get; set; }
        public Dictionary<int, string> Valori { get; set; }
    }

    /// <summary>
    /// Topologia di mappa (EditingRules.xml, mapTopology)
    /// </summary>
    public class Topologia
    {
        public string Nome { get; set; }
        public IEnumerable<string> Classi { get; set; }

        public override string ToString()
        {
            return Nome;
        }
    }

    /// <summary>
    /// Classe da verificare nei controlli (salvata in ClassiDaVerificare.xml)
    /// </summary>
    public class Classe
    {
        public string Nome { get; set; }
        public bool DaVerificare { get; set; }

        public override string ToString()
        {
            return Nome;
        }
    }

    /// <summary>
    /// Classe principale (con identificativo [NEWGUID]) e le sue classi figlie
    /// </summary>
    public class ClassePrincipale : Classe
    {
        public List<Classe> ClassiFiglie { get; set; }

        [XmlIgnore]
        public string DisplayName
        {
            get { return Nome; }
        }

        public ClassePrincipale()
        {
            ClassiFiglie = new List<Classe>();
        }
    }

    /// <summary>
    /// Associazione possibile tra l'elemento selezionato e gli elementi di una relazione
    /// </summary>
    public class Associazione
    {
        public Relazione Relazione { get; private set; }
        public TipoAssociazione Tipo { get; private set; }
        public IFeatureLayer LayerSelezionato { get; private set; }
        public IFeatureLayer LayerDestinazione { get; private set; }
        public string FClassElementoSelezionato { get; set; }

        public string NomeRelazione
        {
            get { return Relazione.Nome; }
        }

        public Associazione(Relazione relazione, TipoAssociazione tipo)
        {
            Relazione = relazione;
            Tipo = tipo;
        }

        public Associazione(Relazione relazione, TipoAssociazione tipo, IFeatureLayer layerSelezionato, IFeatureLayer layerDestinazione) : this(relazione, tipo)
        {
            LayerSelezionato = layerSelezionato;
            LayerDestinazione = layerDestinazione;
        }

        public override string ToString()
        {
            return String.Format("{0} ({1} - {2})", NomeRelazione, Relazione.Origine, Relazione.Destinazione);
        }
    }

    /// <summary>
    /// Layer delle feature selezionate e relazione con la tabella della resa grafica
    /// </summary>
    public class InfoRelazioneResaGrafica
    {
        public ILayer FeatureLayer { get; set; }
        public Relazione RelazioneRG { get; set; }
    }

    /// <summary>
    /// Resa grafica da copiare (campi ID_SY, SCALA, ANGLE)
    /// </summary>
    public class ResaGrafica
    {
        public int SimboloResaGrafica { get; set; }
        public int Scala { get; set; }
        public double Angolo { get; set; }
        public bool Sovrascrivi { get; set; }
    }

    /// <summary>
    /// Classe importata proposta nella finestra di sostituzione
    /// </summary>
    public class ClasseImportata
    {
        public IFeatureClass Classe { get; set; }
        public string Nome { get; set; }

        public override string ToString()
        {
            return Nome;
        }
    }

    /// <summary>
    /// Tabella di relazione importata proposta nella finestra di sostituzione
    /// </summary>
    public class RelazioneImportata
    {
        public ITable Tabella { get; set; }
        public string Nome { get; set; }

        public override string ToString()
        {
            return Nome;
        }
    }

    /// <summary>
    /// Riga della griglia dei valori di default della proposta
    /// </summary>
    public class ValoriDefaultProposta
    {
        public string Classe { get; set; }
        public string Campo { get; set; }
        public string Valore { get; set; }
        public string DisplayName { get; set; }
    }
}
