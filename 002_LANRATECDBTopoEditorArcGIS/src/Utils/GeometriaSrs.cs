namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// Una geometria con il suo sistema di riferimento (frmRicercaAtti.SetGeometriaImmobile)
    /// </summary>
    public class GeometriaSrs<T1, T2>
    {
        public T1 geometria { get; set; }
        public T2 sistemaRif { get; set; }

        public GeometriaSrs(T1 geometria, T2 sistemaRif)
        {
            this.geometria = geometria;
            this.sistemaRif = sistemaRif;
        }
    }
}
