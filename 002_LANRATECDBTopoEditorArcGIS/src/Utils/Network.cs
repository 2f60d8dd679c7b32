namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// Plain string holder for a network's name, edge and junction classes, and From/To values.
    /// </summary>
    public class Network
    {
        public string Nome { get; set; }
        public string EdgeClass { get; set; }
        public string JunctionClass { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
