// Stand-in dei servizi (regionale e ACI): i sistemi di riferimento che conoscono, letti da sistemi.xml
// (<sistema codice="EPSG:32632">WKT</sistema>), e la riproiezione delle geometrie tra di essi con ProjNET.
using System;
using System.Linq;
using System.Xml.Linq;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Services
{
    public class Sistemi
    {
        private readonly string file;

        public Sistemi(string file)
        {
            this.file = file;
        }

        /// <summary>Il WKT del sistema (codice "EPSG:n"), null se non è tra quelli noti</summary>
        public string Wkt(string codice)
        {
            XElement sistema = XDocument.Load(file).Root.Elements("sistema")
                .FirstOrDefault(s => string.Equals((string)s.Attribute("codice"), codice, StringComparison.OrdinalIgnoreCase));
            return sistema == null ? null : sistema.Value.Trim();
        }

        public Geometry Proietta(Geometry geometria, string da, string a)
        {
            if (string.Equals(da, a, StringComparison.OrdinalIgnoreCase))
                return geometria;
            string wktDa = Wkt(da), wktA = Wkt(a);
            if (wktDa == null || wktA == null)
                throw new ErroreServizio("Sistema di riferimento non gestito: " + (wktDa == null ? da : a));
            var fabbrica = new CoordinateSystemFactory();
            var trasformazione = new CoordinateTransformationFactory().CreateFromCoordinateSystems(
                fabbrica.CreateFromWkt(wktDa), fabbrica.CreateFromWkt(wktA));
            Geometry proiettata = geometria.Copy();
            proiettata.Apply(new Filtro(trasformazione.MathTransform));
            return proiettata;
        }

        private class Filtro : ICoordinateSequenceFilter
        {
            private readonly MathTransform trasformazione;

            public Filtro(MathTransform trasformazione)
            {
                this.trasformazione = trasformazione;
            }

            public void Filter(CoordinateSequence seq, int i)
            {
                var xy = trasformazione.Transform(seq.GetX(i), seq.GetY(i));
                seq.SetX(i, xy.x);
                seq.SetY(i, xy.y);
            }

            public bool Done { get { return false; } }
            public bool GeometryChanged { get { return true; } }
        }
    }
}
