namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    public class TipoProposta
    {
        public string Nome { get; set; }
        public int Codice { get; set; }

        /// <summary>
        /// Returns Nome so that list controls showing this object display the name rather than the
        /// type.
        /// </summary>
        public override string ToString()
        {
            return Nome;
        }
    }
}
