using System.IO;
using System.Linq;
using System.Xml.Linq;
using DBTopo.Tests.ACI;
using DBTopo.Tests.Avvio;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS.Proxy;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Xunit;
using static DBTopo.Tests.Proposta.Operatore;

namespace DBTopo.Tests.Proposta
{
    /// <summary>
    /// The regional server's proxies through InterfacciaSdG, called as the jobs call them, against the
    /// server's stand-in: what each call gives back to the code.
    /// </summary>
    [Collection("ArcMap")]
    public class InterfacciaSdGTest : IClassFixture<ServizioRegionale>
    {
        readonly ArcMapConAddIn sessione;
        readonly ServizioRegionale server;

        static InterfacciaSdGTest() { AddInDeiTest.Registra(); }

        public InterfacciaSdGTest(ArcMapConAddIn sessione, ServizioRegionale server)
        {
            this.sessione = sessione;
            this.server = server;
        }

        [Fact]
        public void LoginPrenotazioneEConsegna_IlServerRispondeComeIlCodiceSiAspetta()
        {
            using (new ArcMapAperto(sessione, server))
            {
                // a login with a wrong password is refused; with the right one the token is the server's session
                string token = "", operatore = null;
                Utente utente = Esegui(() => token = InterfacciaSdG.LoginSdG(out operatore),
                    Utente.Login(ServizioRegionale.Utente, "sbagliata"), Utente.Premi("OK"));
                Assert.Equal(new[] { null, "" }, new[] { token, operatore });
                Assert.Equal("ATTENZIONE: Credenziali utente non valide", utente.Finestre.Last());
                Esegui(() => token = InterfacciaSdG.LoginSdG(out operatore), Login);
                Assert.Equal(ServizioRegionale.Utente, operatore);
                // The server's sessions file has one line per login, with the token and the user.
                Assert.Contains(token + " " + ServizioRegionale.Utente, File.ReadAllLines(Path.Combine(server.Dati, "sessioni.txt")));

                // the booking of a zone: the server's id, the zone with its spatial reference, type, description
                var riferimenti = (ISpatialReferenceFactory3)new SpatialReferenceEnvironmentClass();
                // The zone carries EPSG 32632, which the server must record as its srid.
                var zona = new PolygonClass { SpatialReference = (ISpatialReference)riferimenti.CreateProjectedCoordinateSystem(32632) };
                object m = System.Type.Missing;
                // The corners go around the rectangle and come back to the first point to close
                // the ring.
                foreach (var xy in new[] { new[] { Zona[0], Zona[1] }, new[] { Zona[0], Zona[3] }, new[] { Zona[2], Zona[3] }, new[] { Zona[2], Zona[1] }, new[] { Zona[0], Zona[1] } })
                {
                    var punto = new PointClass();
                    punto.PutCoords(xy[0], xy[1]);
                    zona.AddPoint(punto, ref m, ref m);
                }
                risultatoPrenotazione esito = null;
                Esegui(() => esito = InterfacciaSdG.PrenotaProposta(zona, "2", "Prenotazione diretta", token));
                Assert.True(esito.esito, esito.messaggio);
                XElement prenotazione = XElement.Load(Path.Combine(server.Dati, "proposte", esito.idProposta.ToString(), "proposta.xml"));
                Assert.Equal(new[] { ServizioRegionale.Utente, "2", "32632", "Prenotazione diretta" },
                    new[] { (string)prenotazione.Attribute("utente"), (string)prenotazione.Attribute("tipo"), (string)prenotazione.Attribute("srid"), prenotazione.Element("descrizione").Value });
                // A topological comparison accepts the ring whatever point it starts from and
                // whichever way it runs.
                Assert.True(new NetTopologySuite.IO.WKTReader().Read(prenotazione.Element("zona").Value).EqualsTopologically(
                    new NetTopologySuite.Geometries.GeometryFactory().ToGeometry(new NetTopologySuite.Geometries.Envelope(Zona[0], Zona[2], Zona[1], Zona[3]))), prenotazione.Element("zona").Value);

                // the delivery of its layers: a reply the code takes as completed, the package kept by the server
                var proposta = new PropostaAggiornamento { Nome = "Diretta", Id = esito.idProposta.ToString() };
                Directory.CreateDirectory(proposta.WorkspaceStratiEdit);
                StratiConvertiti(proposta);
                string risposta = null, pacchetto = null;
                Esegui(() => risposta = InterfacciaSdG.UploadProposta(proposta, "Note dirette", token, out pacchetto));
                Assert.Contains("UPLOAD", risposta.ToUpper());
                Assert.Contains("COMPLETATO", risposta.ToUpper());
                // The package sent is kept in the proposal's upload folder.
                Assert.Equal(Path.GetFullPath(proposta.CartellaUpload), Path.GetDirectoryName(Path.GetFullPath(pacchetto)));
                string consegne = Path.Combine(server.Dati, "proposte", proposta.Id, "consegne");
                // The server's copy must be byte for byte the package sent.
                Assert.Equal(File.ReadAllBytes(pacchetto), File.ReadAllBytes(Directory.GetFiles(consegne, "*.zip").Single()));
            }
        }
    }
}
