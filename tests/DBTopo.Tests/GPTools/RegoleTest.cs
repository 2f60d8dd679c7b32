using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace DBTopo.Tests.GPTools
{
    /// <summary>The rules and error paths the tools rest on.</summary>
    public class RegoleTest
    {
        /// <summary>
        /// The last two messages are the closing pair, e.g. { "false", "3" }. With fewer than two
        /// messages, Skip takes a negative count and returns them all.
        /// </summary>
        static string[] Chiusura(IGPMessages messaggi) => Strumento.Testi(messaggi).Skip(messaggi.Count - 2).ToArray();

        // P1 with two children, P2 with none, a child of no parent, a child with no key
        [Theory]
        [InlineData("0", "0701 0701 0703")]
        [InlineData("1", "0701 0701 0705")]
        [InlineData("2", "0701 0703")]
        [InlineData("3", "0701")]
        [InlineData("4", "0701 0701 0705 0703")]
        [InlineData("5", "0701 0701")]
        [InlineData("6", "0701 0705")]
        [InlineData("7", "0705 0703")]
        public void VerificaRelazioniSemplici_CardinalitaDaZeroASette(string cardinalita, string codici)
        {
            Caso caso = Casi.VerificaRelazioniSemplici(cardinalita);
            string[] attesi = codici.Split(' ');
            // The error count must equal the number of expected codes. The codes are compared in
            // ERRORI's row order, not sorted.
            Assert.Equal(new[] { "false", attesi.Length.ToString() }, Chiusura(Strumento.Esegui("VerificaRelazioniSemplici", caso.Valori)));
            Assert.Equal(attesi, caso.Gdb.Righe("ERRORI").Select(r => (string)r["COD_ERR"]));
        }

        [Fact]
        public void VerificaRelazioniSemplici_CardinalitaFuoriIntervallo_NonAvviaIlControllo()
        {
            // An out-of-range cardinality stops the tool in Validate: there is a single error
            // message and no closing pair.
            Caso caso = Casi.VerificaRelazioniSemplici("8");
            Assert.Equal(new[] { "ERRORE: Impossibile avviare il tool\nValore cardinalità non corretto, inserire un valore compreso tra 0 e 6" },
                         Strumento.Testi(Strumento.Esegui("VerificaRelazioniSemplici", caso.Valori)));
        }

        // A1 and B1 in the N:M table, A2 and B2 not: 0 checks both sides, 1 only B, 2 only A, 3 neither
        [Theory]
        [InlineData("0", "A2 B2")]
        [InlineData("1", "B2")]
        [InlineData("2", "A2")]
        [InlineData("3", "")]
        public void VerificaRelazioniComplesse_CardinalitaDecideQualiClassiControllare(string cardinalita, string elementi)
        {
            Caso caso = Casi.VerificaRelazioniComplesse(cardinalita);
            // RemoveEmptyEntries makes the empty case expect no rows and a count of "0".
            string[] attesi = elementi.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "false", attesi.Length.ToString() }, Chiusura(Strumento.Esegui("VerificaRelazioniComplesse", caso.Valori)));
            Assert.Equal(attesi, caso.Gdb.Righe("ERRORI").Select(r => (string)r["ID_E"]));
        }

        [Theory]
        [InlineData("CoerenzaArea", "La chiave 'A1' risulta duplicata all'interno della classe principale AREE")]
        [InlineData("CoerenzaLinea", "La chiave 'L1' risulta duplicata all'interno della classe principale LINEE")]
        public void ChiaveDuplicataNellaClassePrincipale_ErroreSenzaScrivere(string strumento, string errore)
        {
            // The Casi method takes one argument, given true here. ErrorCode 2 and an empty ERRORI
            // show the tool stopped before writing anything.
            Caso caso = (Caso)typeof(Casi).GetMethod(strumento).Invoke(null, new object[] { true });
            IGPMessages messaggi = Strumento.Esegui(strumento, caso.Valori);
            Assert.Equal(new[] { "ERRORE: " + errore }, Strumento.Testi(messaggi));
            Assert.Equal(2, messaggi.GetMessage(0).ErrorCode);
            Assert.Empty(caso.Gdb.Righe("ERRORI"));
        }

        // a table where a feature layer goes: the tool can't open it as one
        [Theory]
        [InlineData("CoerenzaCivici", 4, "NCV_ACC", "Impossibile aprire il dataset.")]
        [InlineData("VerificaRelazioniSemplici", 0, "FIGLI", "Impossibile aprire il dataset padre.")]
        public void UnIngressoCheNonSiApre_ErroreImpossibileAprireIlDataset(string strumento, int parametro, string tabella, string errore)
        {
            // Every Casi parameter gets its declared default. The chosen parameter is then pointed
            // at a table's path.
            Caso caso = (Caso)typeof(Casi).GetMethod(strumento).Invoke(null, typeof(Casi).GetMethod(strumento).GetParameters().Select(p => p.DefaultValue).ToArray());
            caso.Valori[parametro] = caso.Gdb[tabella];
            IGPMessages messaggi = Strumento.Esegui(strumento, caso.Valori);
            Assert.Equal(new[] { "ERRORE: " + errore }, Strumento.Testi(messaggi));
            Assert.Equal(2, messaggi.GetMessage(0).ErrorCode);
        }

        [Theory]
        [InlineData("ConvalidaCampi", 4, "ID_E <> 'E2'", "True", "0101 EDI E3;0102 EDI E4")]
        [InlineData("CoerenzaCivici", 3, "ID_E IN ('C1', 'C4')", "false", "0203 NCV C4")]
        [InlineData("ControllaSovrapposizioniInterne", 1, "ID_E <> 'E2'", "false", "")]
        [InlineData("CoerenzaProiezioniAccessi", 3, "ID_E <> 'AX'", "false", "0301 ACC A2")]
        public void LaClausolaWhereLimitaGliElementiControllati(string strumento, int parametro, string where, string blocco, string errori)
        {
            // Invoke passes no arguments, so these Casi methods must take none.
            Caso caso = (Caso)typeof(Casi).GetMethod(strumento).Invoke(null, null);
            caso.Valori[parametro] = where;
            // The expected errors are split on ';' because each one contains spaces.
            string[] attesi = errori.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            // The blocking flag is compared as the tool writes it: "True" for ConvalidaCampi,
            // "false" for the others.
            Assert.Equal(new[] { blocco, attesi.Length.ToString() }, Chiusura(Strumento.Esegui(strumento, caso.Valori)));
            Assert.Equal(attesi, caso.Gdb.ErroriScritti());
        }

        // an element of the main class with no key is left out, and the others are checked as before
        [Theory]
        [InlineData("CoerenzaArea", "AREE", "0401 ARE A2;0402 ARE A3;0403 SAR S4")]
        [InlineData("CoerenzaLinea", "LINEE", "0501 LIN L2;0502 LIN L3;0503 TRA T4")]
        [InlineData("CoerenzaBordi", "POLIGONI", "0601 POL P2;0602 POL P3;0603 BOR B4")]
        [InlineData("CoerenzaProiezioniAccessi", "ACC", "0301 ACC A2;0302 APR AX")]
        public void UnElementoSenzaChiave_NonFermaIlControllo(string strumento, string classe, string errori)
        {
            Caso caso = (Caso)typeof(Casi).GetMethod(strumento).Invoke(null, typeof(Casi).GetMethod(strumento).GetParameters().Select(p => p.DefaultValue).ToArray());
            // The geodatabase is reopened by its path, and the feature added here is what the tool
            // then reads.
            IFeatureClass principale = ((IFeatureWorkspace)new ESRI.ArcGIS.DataSourcesGDB.FileGDBWorkspaceFactoryClass().OpenFromFile(caso.Gdb.Percorso, 0)).OpenFeatureClass(classe);
            esriGeometryType tipo = principale.ShapeType;
            // The shape follows the class's geometry type and lies at (200, 200).
            IGeometry forma = tipo == esriGeometryType.esriGeometryPolygon ? Gdb.Quadrato(200, 200, 5) : tipo == esriGeometryType.esriGeometryPolyline ? Gdb.Linea(200, 200, 210, 200) : Gdb.Punto(200, 200);
            // Only TY_E is set, so the key field stays null.
            Gdb.Feature(principale, forma, "TY_E", "SNK");
            string[] attesi = errori.Split(';');
            // The count must equal the errors expected without the keyless feature, so the feature
            // adds none.
            Assert.Equal(new[] { "false", attesi.Length.ToString() }, Chiusura(Strumento.Esegui(strumento, caso.Valori)));
            Assert.Equal(attesi, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void ImpostaCampoMetodo_SenzaAttributi_CopiaTP_MODIF_SaltandoLeGeometrieVirtuali()
        {
            Caso caso = Casi.ImpostaCampoMetodo();
            // An empty value leaves parameter 2 unset in Strumento.Esegui.
            caso.Valori[2] = "";
            caso.Valori[3] = "true";
            IFeatureClass padri = ((IFeatureWorkspace)new ESRI.ArcGIS.DataSourcesGDB.FileGDBWorkspaceFactoryClass().OpenFromFile(caso.Gdb.Percorso, 0)).OpenFeatureClass("PADRI");
            // P4 has TP_MODIF 4. The rows expected for METODO run 0, 1, null, 3, 3 in cursor
            // order.
            Gdb.Feature(padri, Gdb.Quadrato(40, 0, 5), "ID_E", "P4", "TP_MODIF", 4);
            Assert.Empty(Strumento.Testi(Strumento.Esegui("ImpostaCampoMetodo", caso.Valori)));
            Assert.Equal(new object[] { 0, 1, System.DBNull.Value, 3, 3 }, caso.Gdb.Righe("PADRI").Select(r => r["METODO"]));
        }
    }
}
