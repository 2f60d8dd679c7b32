/*
 * Equality comparers for Associazione and AssociazioneEseguita, plus the AssociazioneEseguita
 * type, which pairs two names with a count of associated elements.
 */
using System.Collections.Generic;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    class AssociazioneComparer : IEqualityComparer<Associazione>
    {
        public bool Equals(Associazione x, Associazione y)
        {
            // Two associations are equal whenever NomeRelazione matches, whatever else they hold.
            return x.NomeRelazione == y.NomeRelazione;
        }

        public int GetHashCode(Associazione obj)
        {
            return obj.NomeRelazione.GetHashCode();
        }
    }

    class AssociazioneEseguitaComparer : IEqualityComparer<AssociazioneEseguita>
    {
        public bool Equals(AssociazioneEseguita x, AssociazioneEseguita y)
        {
            // Equality ignores direction, so (A, B) equals (B, A); ElementiAssociati is not
            // compared.
            return (x.AssociazioneOrigine == y.AssociazioneOrigine && x.AssociazioeDestinazione == y.AssociazioeDestinazione) ||
                (x.AssociazioneOrigine == y.AssociazioeDestinazione &&  x.AssociazioeDestinazione == y.AssociazioneOrigine);
        }

        public int GetHashCode(AssociazioneEseguita obj)
        {
            // Adding the two hashes makes the result independent of order, so (A, B) and (B, A)
            // get the same hash, as Equals requires.
            return obj.AssociazioeDestinazione.GetHashCode() + obj.AssociazioneOrigine.GetHashCode();
        }
    }

    class AssociazioneEseguita
    {
        public string AssociazioneOrigine {get;set;}
        public string AssociazioeDestinazione { get; set; }
        public int ElementiAssociati { get; set; }
        
        public override string ToString()
        {
            return string.Format("{0} {1} associate con {2}", ElementiAssociati, AssociazioneOrigine, AssociazioeDestinazione);
        }
    }
}
