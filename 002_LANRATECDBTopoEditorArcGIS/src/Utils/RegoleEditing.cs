namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// Regola di cancellazione collegata (EditingRules.xml, onDeleting/toBeDeleted)
    /// </summary>
    public class Delete
    {
        public string ClasseCancellata { get; set; }
        public string NomeCancellata { get; set; }
        public string ClasseDaCancellare { get; set; }
        public string NomeDaCancellare { get; set; }
    }

    /// <summary>
    /// Campi del log delle operazioni per una tabella di relazione (EditingRules.xml, logFieldsMapping)
    /// </summary>
    public class LogFieldsMapping
    {
        public string Table { get; set; }
        public string IdE { get; set; }
        public string IdE2 { get; set; }
    }

    /// <summary>
    /// Azione dell'editor (ActionRules.xml, letto con XmlSerializer)
    /// </summary>
    public class Azione
    {
        public string NomeAzione { get; set; }
        public string Categoria { get; set; }
        public string Descrizione { get; set; }
        public string NomeTool { get; set; }
    }

    /// <summary>
    /// Elemento di una combo: mostra il testo, restituisce il valore
    /// </summary>
    public class ComboItem
    {
        private readonly string testo;

        public string Value { get; private set; }

        public ComboItem(string text, string value)
        {
            testo = text;
            Value = value;
        }

        public override string ToString()
        {
            return testo;
        }
    }
}
