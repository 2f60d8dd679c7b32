using System;

namespace LANRATEC.DBTopo.EditorArcGIS.ACI
{
    /// <summary>
    /// Riga della griglia degli atti trovati (frmRicercaAtti)
    /// </summary>
    public class Atto
    {
        public bool Carica { get; set; }
        public string IdAssolutoAtto { get; set; }
        public string IdEnte { get; set; }
        public string Tipo { get; set; }
        public string IdTipo { get; set; }
        public string MacroTipo { get; set; }
        public string Stato { get; set; }
        public string Numero { get; set; }
        public string Anno { get; set; }
        /// <summary>Data di esecuzione, dd/MM/yyyy</summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// Immobile di un atto ACI. Azione: 1 generazione, 0 modifica, -1 cessazione.
    /// </summary>
    public abstract class EntitaAci
    {
        public string idEnte { get; set; }
        public string idAtto { get; set; }
        public int idEntita { get; set; }
        public string Immobile { get; set; }
        public string Descrizione { get; set; }
        public string UUID { get; set; }
        public DateTime Data { get; set; }
        public DateTime? DataCessazione { get; set; }
        public int Azione { get; set; }
        public string GeometriaWKT { get; set; }
        public string SistemaRiferimento { get; set; }
    }

    public class Civico : EntitaAci
    {
        public string Numero { get; set; }
        public string Esponente { get; set; }
        public string CodiceVia { get; set; }
        public string NomeToponimo { get; set; }
    }

    public class Edificio : EntitaAci
    {
        public string StatoEdificio { get; set; }
        public string TipoEdificio { get; set; }
        public string NomeEdificio { get; set; }
    }

    public class Lotto : EntitaAci
    {
        public string Stato { get; set; }
    }

    public class Via : EntitaAci
    {
        public string NomeToponimo { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Elemento ACI dell'importazione (una feature di un atto caricato in mappa), associato a un
    /// oggetto DBTR per UUID: l'identificativo dell'oggetto, vuoto finché non è associato
    /// </summary>
    public class ElementoImportACI
    {
        public string IdAtto { get; set; }
        public string TipoImmobile { get; set; }
        public int IdImmobile { get; set; }
        public string Descrizione { get; set; }
        /// <summary>Resources.IMPORT_ACI_CREAZIONE, IMPORT_ACI_MODIFICA o IMPORT_ACI_CANCELLAZIONE</summary>
        public string Azione { get; set; }
        public string UUID { get; set; }
        public bool Importato { get; set; }
        /// <summary>La feature dell'atto: la sua classe nel geodatabase dell'atto e il suo OID</summary>
        public ESRI.ArcGIS.Geodatabase.IFeatureClass ClasseAtto { get; set; }
        public int OID { get; set; }
    }

    /// <summary>
    /// Geometria di un immobile da inviare ad ACI (UtilsACI.BuildRequestAggiornaGeometrie)
    /// </summary>
    public class ElementoExportACI
    {
        public string TipoImmobile { get; set; }
        public int IdImmobile { get; set; }
        public string UUID { get; set; }
        public string GeometriaWKT { get; set; }
        public string DataIniVal { get; set; }
    }
}

// namespace importati da UtilsACI, senza tipi propri
namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Exception { }
namespace DBTopo.EditorArcGIS.ACI { }
