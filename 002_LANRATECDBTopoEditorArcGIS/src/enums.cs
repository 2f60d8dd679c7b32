namespace LANRATEC.DBTopo.EditorArcGIS
{
    public enum AggiornaAggregazioni { Nessuna, Modificate, Tutti, Default = Modificate };

    /// <summary>
    /// The values are explicit and start at 1, so 0 is not a defined Esito.
    /// </summary>
    public enum Esito : int
    {
        errore = 1,
        ok = 2
    }

    public enum Stato { InCorso, Idle, Errore, Passato };

    public enum TipoAssociazione : int
    {
        FeatureClass = 0,
        Tabella = 1
    }
}
