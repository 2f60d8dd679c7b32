/*
 * Runs each geoprocessing tool against a data case built for it and checks what the tool reports
 * and writes. Most tests go through Esegui. Esegui builds the case from the Casi method named
 * after the tool, then runs the tool through Strumento with the case's values. It reads the
 * blocking flag and the error count through Chiusura, and the test compares the error rows left in
 * the case's geodatabase. Tools that emit no closing pair, or whose case needs arguments, build
 * their case directly and check the whole message list and the fields they edit. Valore picks a
 * single field of a single row by its ID_E.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using Xunit;

namespace DBTopo.Tests.GPTools
{
    /// <summary>Each of the 24 tools, run as the host runs it on data made for it.</summary>
    public class StrumentiTest
    {
        /// <summary>The tool's two closing messages: the blocking flag and the error count.</summary>
        static string Chiusura(IGPMessages messaggi)
        {
            // Fails first if the message set as a whole is flagged as an error, putting every
            // message text into the failure so the cause shows; the closing pair is read only
            // after that.
            Assert.False(((IGPMessage)messaggi).IsError(), string.Join("\n", Strumento.Testi(messaggi)));
            // Needs at least two messages: Count - 2 holds the blocking flag and Count - 1 the
            // error count, joined by one space, so three errors give a string such as "false 3"
            // below.
            return messaggi.GetMessage(messaggi.Count - 2).Description + " " + messaggi.GetMessage(messaggi.Count - 1).Description;
        }

        static Caso Esegui(string strumento, out string chiusura, Caso caso = null)
        {
            // With no case given, finds the public Casi method whose name equals the tool's and
            // invokes it statically, passing each parameter's declared default. A builder with
            // optional parameters therefore runs as if called with none, and the name must match
            // exactly one such method.
            caso = caso ?? (Caso)typeof(Casi).GetMethod(strumento).Invoke(null, typeof(Casi).GetMethod(strumento).GetParameters().Select(p => p.DefaultValue).ToArray());
            chiusura = Chiusura(Strumento.Esegui(strumento, caso.Valori));
            // The case is returned so the caller can read the rows the tool wrote into its
            // geodatabase.
            return caso;
        }

        static object Valore(Caso caso, string dataset, string idE, string campo)
        {
            // Single throws unless exactly one row of the dataset has that ID_E, and the cast
            // needs ID_E to hold a string, so a duplicate or missing id fails the test here.
            return caso.Gdb.Righe(dataset).Single(r => (string)r["ID_E"] == idE)[campo];
        }

        [Fact]
        public void ConvalidaCampi_TrovaIValoriObbligatoriMancantiEGliUUIDErrati()
        {
            Caso caso = Esegui("ConvalidaCampi", out string chiusura);
            Assert.Equal("True 3", chiusura);
            // Each entry joins error code, class code and ID_E with spaces, so E2 and E3 share one
            // code and E4 gets another.
            Assert.Equal(new[] { "0101 EDI E2", "0101 EDI E3", "0102 EDI E4" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void CoerenzaCivici_TrovaCiviciSenzaAccesso_ConPiuAccessi_FuoriPosto()
        {
            Caso caso = Esegui("CoerenzaCivici", out string chiusura);
            Assert.Equal("false 3", chiusura);
            Assert.Equal(new[] { "0201 NCV C2", "0202 NCV C3", "0203 NCV C4" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void CoerenzaArea_TrovaAreeDiverseDalleSottoaree_SenzaSottoaree_SottoareeOrfane()
        {
            Caso caso = Esegui("CoerenzaArea", out string chiusura);
            Assert.Equal("false 3", chiusura);
            Assert.Equal(new[] { "0401 ARE A2", "0402 ARE A3", "0403 SAR S4" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void CoerenzaLinea_TrovaLineeDiverseDaiTratti_SenzaTratti_TrattiOrfani()
        {
            Caso caso = Esegui("CoerenzaLinea", out string chiusura);
            Assert.Equal("false 3", chiusura);
            Assert.Equal(new[] { "0501 LIN L2", "0502 LIN L3", "0503 TRA T4" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void VerificaRelazioniSemplici_TrovaFigliSenzaPadre_PadriSenzaFigli_PadriConPiuFigli()
        {
            Caso caso = Esegui("VerificaRelazioniSemplici", out string chiusura);
            Assert.Equal("false 4", chiusura);
            Assert.Equal(new[] { "0701 PAD F3", "0701 PAD F4", "0703 PAD P2", "0705 PAD P1" }, caso.Gdb.ErroriScritti());
            // Three error rows and one warning row, yet the closing count of 4 covers both kinds.
            Assert.Equal(new[] { "E", "E", "E", "W" }, caso.Gdb.Righe("ERRORI").Select(r => r["TIPO_ERR"]));
        }

        [Fact]
        public void CoerenzaBordi_TrovaPoligoniDiversiDaiBordi_SenzaBordi_BordiOrfani()
        {
            Caso caso = Esegui("CoerenzaBordi", out string chiusura);
            Assert.Equal("false 3", chiusura);
            Assert.Equal(new[] { "0601 POL P2", "0602 POL P3", "0603 BOR B4" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void VerificaRelazioniComplesse_TrovaElementiSenzaRelazioneNM()
        {
            Caso caso = Esegui("VerificaRelazioniComplesse", out string chiusura);
            Assert.Equal("false 2", chiusura);
            Assert.Equal(new[] { "0801 CLA A2", "0801 CLB B2" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void VerificaRelazioniEsclusive_TrovaPiuCampiEsclusiviValorizzati()
        {
            Caso caso = Esegui("VerificaRelazioniEsclusive", out string chiusura);
            Assert.Equal("false 1", chiusura);
            Assert.Equal(new[] { "0901 ELE E2" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void ControllaSovrapposizioniInterne_TrovaGliElementiSovrapposti()
        {
            Caso caso = Esegui("ControllaSovrapposizioniInterne", out string chiusura);
            Assert.Equal("false 2", chiusura);
            Assert.Equal(new[] { "1001 EDI E1", "1001 EDI E2" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void ControllaSovrapposizioniEsterne_TrovaLeSovrapposizioniTraClassi()
        {
            Caso caso = Esegui("ControllaSovrapposizioniEsterne", out string chiusura);
            Assert.Equal("false 1", chiusura);
            Assert.Equal(new[] { "1101 EDI E1" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void ControllaRetiAlfanumeriche_TrovaArchiEVerticiIncoerenti()
        {
            Caso caso = Esegui("ControllaRetiAlfanumeriche", out string chiusura);
            Assert.Equal("false 4", chiusura);
            // Four different codes in one run, on arcs R3 and R2 and vertices V3 and V9.
            Assert.Equal(new[] { "1201 ARC R3", "1204 ARC R2", "1206 VER V3", "1208 VER V9" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void ControllaRetiTopologiche_TrovaEstremiSenzaVerticeEVerticiIsolati()
        {
            Caso caso = Esegui("ControllaRetiTopologiche", out string chiusura);
            Assert.Equal("false 2", chiusura);
            Assert.Equal(new[] { "1301 ARC R2", "1302 VER V9" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void CoerenzaProiezioniAccessi_TrovaProiezioniFuoriStradaESenzaAccesso()
        {
            Caso caso = Esegui("CoerenzaProiezioniAccessi", out string chiusura);
            Assert.Equal("false 2", chiusura);
            Assert.Equal(new[] { "0301 ACC A2", "0302 APR AX" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void CoerenzaAggregazioni_TrovaAggregatiDiversiDagliElementiBase()
        {
            Caso caso = Esegui("CoerenzaAggregazioni", out string chiusura);
            Assert.Equal("false 1", chiusura);
            Assert.Equal(new[] { "1601 AGG D2" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void CoerenzaFabbricatiEdifici_TrovaLeAreeNonCoperteDaEntrambi()
        {
            Caso caso = Esegui("CoerenzaFabbricatiEdifici", out string chiusura);
            Assert.Equal("false 1", chiusura);
            Assert.Equal(new[] { "1401 FAB F2" }, caso.Gdb.ErroriScritti());
        }

        [Theory]
        [InlineData("int")]
        [InlineData("short")]   // a short integer code field is read as the integer it holds
        public void CalcolaAgval_ScriveAGVALDallaTabellaDiDecodifica(string tipoCampi)
        {
            // The case is built directly because its builder takes the field type, and the tool
            // runs through Strumento.Esegui directly because its messages are checked whole, with
            // no closing pair.
            Caso caso = Casi.CalcolaAgval(tipoCampi);
            IGPMessages messaggi = Strumento.Esegui("CalcolaAgval", caso.Valori);
            // The only message is the warning for S3, whose value has no match in the decoding
            // table.
            Assert.Equal(new[] { "AVVISO: Valore AGVAL non trovato nella tabella DECODIFICA_AGVAL per la feature S3 nella feature class SCARPATE" }, Strumento.Testi(messaggi));
            // S1 and S2 get their decoded AGVAL, while S3, not found, is left as an empty string
            // rather than null.
            Assert.Equal(new[] { "A12", "A1", "" }, new[] { "S1", "S2", "S3" }.Select(id => Valore(caso, "SCARPATE", id, "AGVAL")));
        }

        [Fact]
        public void CalcolaPseudonodi_CreaIPseudonodiAgliEstremiSenzaNodo()
        {
            Caso caso = Casi.CalcolaPseudonodi();
            Assert.Empty(Strumento.Testi(Strumento.Esegui("CalcolaPseudonodi", caso.Valori)));
            // Each node becomes X, ID_F, ID_CV and CODCS joined by spaces, in the table's row
            // order; empty ID_CV and CODCS give the two trailing spaces of the first node.
            var nodi = caso.Gdb.Righe("NODI").Select(r => ((ESRI.ArcGIS.Geometry.IPoint)r["SHAPE"]).X + " " + r["ID_F"] + " " + r["ID_CV"] + " " + r["CODCS"]).ToList();
            Assert.Equal(3, nodi.Count);
            Assert.Equal("0 F-N1  ", nodi[0]);
            Assert.Equal("10 F-VECCHIO NOD 11", nodi[1]);
            // The node created at X 20 gets an ID_F of 36 hexadecimal digits and hyphens, with the
            // same NOD and 11 values as the node already at X 10.
            Assert.Matches("^20 [0-9a-f-]{36} NOD 11$", nodi[2]);
        }

        [Fact]
        public void ImpostaCampoMetodo_CalcolaMETODODaPadreEFigli()
        {
            Caso caso = Casi.ImpostaCampoMetodo();
            Assert.Empty(Strumento.Testi(Strumento.Esegui("ImpostaCampoMetodo", caso.Valori)));
            // Values are read per id in order P0 to P3, so with the case's own parameters P0 and
            // P2 get 4, P1 gets 1 and P3 gets 3.
            Assert.Equal(new object[] { 4, 1, 4, 3 }, new[] { "P0", "P1", "P2", "P3" }.Select(id => Valore(caso, "PADRI", id, "METODO")));
            // with no attribute class METODO is copied from TP_MODIF, and a blank flag is no virtual geometry there too
            Assert.Empty(Strumento.Testi(Strumento.Esegui("ImpostaCampoMetodo", caso.Valori[0], "", "", "")));
            // The second run on the same geodatabase overwrites the first run's values instead of
            // keeping them.
            Assert.Equal(new object[] { 0, 1, 2, 3 }, new[] { "P0", "P1", "P2", "P3" }.Select(id => Valore(caso, "PADRI", id, "METODO")));
        }

        [Fact]
        public void ValutaDataModifica_PortaDT_MODIFAllUltimaDataDegliAttributi()
        {
            Caso caso = Casi.ValutaDataModifica();
            Assert.Empty(Strumento.Testi(Strumento.Esegui("ValutaDataModifica", caso.Valori)));
            // E1 and E2 are checked separately because each takes the latest date of its own
            // attributes, so they come out different.
            Assert.Equal(new DateTime(2021, 3, 1), Valore(caso, "ELEMENTI", "E1", "DT_MODIF"));
            Assert.Equal(new DateTime(2022, 1, 1), Valore(caso, "ELEMENTI", "E2", "DT_MODIF"));
        }

        [Fact]
        public void ImpostaMetadati_ScriveSezioneEProposta()
        {
            Caso caso = Casi.ImpostaMetadati();
            Assert.Empty(Strumento.Testi(Strumento.Esegui("ImpostaMetadati", caso.Valori)));
            // SelectMany yields SEZ_ID_E then ID_AGG for E1, then the same pair for E2, so E1 gets
            // both values and E2 keeps DBNull in both fields.
            Assert.Equal(new object[] { "SEZ-7", "PROPOSTA-12", DBNull.Value, DBNull.Value },
                         new[] { "E1", "E2" }.SelectMany(id => new[] { Valore(caso, "ELEMENTI", id, "SEZ_ID_E"), Valore(caso, "ELEMENTI", id, "ID_AGG") }));
        }

        [Fact]
        public void VerificaPosrel_TrovaPOSRELRipetuti()
        {
            Caso caso = Esegui("VerificaPosrel", out string chiusura);
            Assert.Equal("false 1", chiusura);
            // This tool writes to ERRORI_STRATI, so the rows are read and joined here as code,
            // ID_CV and ID_F instead of through ErroriScritti.
            Assert.Equal(new[] { "1401 STR F2" }, caso.Gdb.Righe("ERRORI_STRATI").Select(r => r["COD_ERR"] + " " + r["ID_CV"] + " " + r["ID_F"]));
        }

        [Fact]
        public void VerificaZonaAggiornamento_TrovaModificheECancellazioniFuoriZona()
        {
            Caso caso = Esegui("VerificaZonaAggiornamento", out string chiusura);
            Assert.Equal("false 2", chiusura);
            // E2 and E9 get different codes, one for each kind of change outside the zone.
            Assert.Equal(new[] { "1501 EDI E2", "1502 EDI E9" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void VerificaElementiSottostanti_TrovaElementiSenzaSottostante()
        {
            Caso caso = Esegui("VerificaElementiSottostanti", out string chiusura);
            Assert.Equal("false 1", chiusura);
            Assert.Equal(new[] { "1701 PON S2" }, caso.Gdb.ErroriScritti());
        }

        [Fact]
        public void ControllaRetiLineariDisconnesse_TrovaLineeInPiuPezzi()
        {
            Caso caso = Esegui("ControllaRetiLineariDisconnesse", out string chiusura);
            Assert.Equal("false 1", chiusura);
            Assert.Equal(new[] { "1801 LIN L2" }, caso.Gdb.ErroriScritti());
        }
    }
}
