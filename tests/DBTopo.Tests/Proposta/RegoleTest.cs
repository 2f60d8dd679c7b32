using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBTopo.Tests.ACI;
using DBTopo.Tests.Avvio;
using ESRI.ArcGIS.Editor;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Xunit;
using static DBTopo.Tests.Proposta.Operatore;

namespace DBTopo.Tests.Proposta
{
    /// <summary>The rules and the refusals the proposal's jobs rest on, met as the operator meets them.</summary>
    [Collection("ArcMap")]
    public class RegoleTest : IClassFixture<ServizioRegionale>
    {
        readonly ArcMapConAddIn sessione;
        readonly ServizioRegionale server;

        static RegoleTest() { AddInDeiTest.Registra(); }

        public RegoleTest(ArcMapConAddIn sessione, ServizioRegionale server)
        {
            this.sessione = sessione;
            this.server = server;
        }

        /// <summary>
        /// Counts the booking folders on the server. It is 0 before the first booking creates the
        /// folder.
        /// </summary>
        int Prenotazioni => Directory.Exists(Path.Combine(server.Dati, "proposte")) ? Directory.GetDirectories(Path.Combine(server.Dati, "proposte")).Length : 0;

        [Fact]
        public void NuovaProposta_RifiutataPrimaDellaPrenotazioneSenzaMappaNomeOZonaUnica()
        {
            using (var arcMap = new ArcMapAperto(sessione, server))
            {
                CreaProposta(arcMap, "Esistente");
                int prenotazioni = Prenotazioni;
                // A new document has no layers, which is the first refusal below.
                arcMap.Ospite.Applicazione.NewDocument(false, arcMap.Ospite.Applicazione.Templates[0]);

                // no layer to frame the zone on
                Esegui(() => arcMap.Clicca("AddInButton_CreaProposta"));
                frmNuovaProposta form = Application.OpenForms.OfType<frmNuovaProposta>().Single();
                // The button stays disabled while the window is open.
                Assert.False(arcMap.Abilitato("AddInButton_CreaProposta"));
                Utente utente = Invia(form, Utente.Premi("OK"));
                Assert.StartsWith("Nuova prenotazione: ATTENZIONE: E' necessario caricare in mappa almeno un strato", utente.Finestre.Single());
                form.Close();

                // no zone drawn, no name, the name of a proposal of the repository, two zones
                form = NuovaProposta(arcMap, "");
                ((ESRI.ArcGIS.Carto.IGraphicsContainer)arcMap.Documento.FocusMap).DeleteAllElements();
                // Each try takes a Yes to confirm, then an OK on the refusal.
                Assert.Contains("nessuna zona di aggiornamento", Invia(form, Utente.Premi("Yes"), Utente.Premi("OK")).Finestre.Last());
                form.Close();
                form = NuovaProposta(arcMap, "");
                Assert.Contains("assegnare un nome di progetto", Invia(form, Utente.Premi("Yes"), Utente.Premi("OK")).Finestre.Last());
                Utente.Campo<TextBox>(form, "txtNome").Text = "Esistente";
                // A name already in the local repository is refused before the booking is made.
                Assert.Contains("già presente nel repository locale", Invia(form, Utente.Premi("Yes"), Utente.Premi("OK")).Finestre.Last());
                form.Close();
                form = NuovaProposta(arcMap, "Doppia");
                Rettangolo(arcMap, form);   // a second rectangle while the first is still on the map
                Assert.Contains("più geometrie", Invia(form, Utente.Premi("Yes"), Utente.Premi("OK")).Finestre.Last());
                // Cancelling asks for confirmation.
                Esegui(() => Utente.Campo<ToolStripButton>(form, "tsbAnnulla").PerformClick(), Utente.Premi("Yes"));

                // None of these refusals reached the server.
                Assert.Equal(prenotazioni, Prenotazioni);
                Assert.Null(Repository("Doppia"));
                Assert.True(arcMap.Abilitato("AddInButton_CreaProposta"));
            }
        }

        [Fact]
        public void NuovaProposta_LoginErratoOPrenotazioneRifiutataNonCreanoNulla()
        {
            using (var arcMap = new ArcMapAperto(sessione, server))
            {
                int prenotazioni = Prenotazioni;
                // a zone that crosses itself: the client sends it, the server refuses it
                frmNuovaProposta form = NuovaProposta(arcMap, "Rifiutata", Zona[0], Zona[1], Zona[2], Zona[3], Zona[2], Zona[1], Zona[0], Zona[3]);

                Utente utente = Invia(form, Utente.Premi("Yes"), Utente.Login(ServizioRegionale.Utente, "sbagliata"), Utente.Premi("OK"));
                Assert.Equal("ATTENZIONE: Credenziali utente non valide", utente.Finestre.Last());
                // The same form is sent again after the wrong login. This time the refusal comes
                // from the server.
                utente = Invia(form, Utente.Premi("Yes"), Login, Utente.Premi("OK"));
                Assert.Equal("Errore: Zona di aggiornamento non valida", utente.Finestre.Last());

                Assert.Equal(prenotazioni, Prenotazioni);
                Assert.Null(Repository("Rifiutata"));
                Assert.False(Directory.Exists(new PropostaAggiornamento { Nome = "Rifiutata" }.CartellaPrincipale));
                Esegui(() => Utente.Campo<ToolStripButton>(form, "tsbAnnulla").PerformClick(), Utente.Premi("Yes"));
            }
        }

        [Fact]
        public void Download_RifiutaUnPacchettoNonDellaPropostaEUnIndirizzoSenzaDati_LaFinestraSiChiude()
        {
            using (var arcMap = new ArcMapAperto(sessione, server))
            {
                CreaProposta(arcMap, "Attesa");
                CreaProposta(arcMap, "Altrui");
                // There are two cases. In the first, the package of another proposal is given to
                // Attesa. In the second, an id with no data is given.
                foreach (var caso in new[] { new[] { "Attesa", server.UrlZona(Id("Altrui")), "Download Proposta: Impossibile completare l'operazione di download, la proposta selezionata non corrisponde a quella scaricata" },
                                             new[] { "Altrui", server.UrlZona("999"), "Download dati zona di aggiornamento: ATTENZIONE: si è verificato un errore durante il download" } })
                {
                    Utente utente = Esegui(() => arcMap.Clicca("AddInButton_DownloadProposta"), Download(caso[0], caso[1]),
                        Utente.Premi("OK"), Utente.Premi("OK"), Utente.In<frmDownloadProposta>(f => f.Close()));
                    Assert.StartsWith(caso[2], utente.Finestre.Last());
                    Assert.Equal((int)StatoProposta.Zona_Prenotata, Valore(Repository(caso[0]), "Stato"));
                    // A refused download leaves the layers' folder empty and the state unchanged.
                    Assert.Empty(Directory.GetFileSystemEntries(new PropostaAggiornamento { Nome = caso[0] }.WorkspaceStratiOrig));
                }
                // Neither case loads a proposal.
                Assert.Null(arcMap.Estensione.PropostaCorrente);
            }
        }

        [Fact]
        public void Consegna_RichiedeScalaEStratiEDaConsegnataSoloSeIlServerLaCompleta()
        {
            using (var arcMap = new ArcMapAperto(sessione, server))
            {
                PropostaAggiornamento proposta = Prepara(arcMap, server, "Incompleta");

                // The scale is checked before the layers, so each refusal needs the earlier
                // condition met first.
                Utente utente = Esegui(() => arcMap.Clicca("AddInButton_UploadProposta"), Utente.Premi("OK"));
                Assert.StartsWith("Avviso: Non è stata indicata la SCALA", utente.Finestre.Single());
                Scala(arcMap, "1:1000");
                utente = Esegui(() => arcMap.Clicca("AddInButton_UploadProposta"), Utente.Premi("OK"));
                Assert.StartsWith("Avviso: Strati editati non presenti", utente.Finestre.Single());

                // delivered by a user who didn't book it: the server's error, the proposal not delivered
                StratiConvertiti(proposta);
                // AltroUtente did not book the proposal, so the server refuses it.
                utente = Consegna(arcMap, "Note", Utente.Login(ServizioRegionale.AltroUtente, ServizioRegionale.AltraPassword), Utente.Premi("OK"));
                Assert.EndsWith("ERRORE: la proposta " + proposta.Id + " non è stata prenotata da " + ServizioRegionale.AltroUtente, utente.Finestre.Last());
                Assert.Equal(StatoProposta.Dati_Scaricati, proposta.Stato);
                Assert.Equal((int)StatoProposta.Dati_Scaricati, Valore(Repository("Incompleta"), "Stato"));
                // The package stays in the upload folder, marked as not delivered.
                Assert.EndsWith(" (non consegnato).zip", Directory.GetFiles(proposta.CartellaUpload).Single());
                Assert.False(Directory.Exists(Path.Combine(server.Dati, "proposte", proposta.Id, "consegne")));
            }
        }

        [Fact]
        public void InvioFormale_RichiedeUnAllegatoEDaInviataSoloSenzaErroriDelServer()
        {
            using (var arcMap = new ArcMapAperto(sessione, server))
            {
                PropostaAggiornamento proposta = DaConsegnare(arcMap, server, "SenzaAllegati");
                Consegna(arcMap, "Note");

                // With no attachment the send stops at the warning, before any login.
                Utente utente = InvioFormale(arcMap, Utente.Premi("OK"));
                Assert.StartsWith("Avviso: La proposta di aggiornamento non è certificata da nessun documento", utente.Finestre.Single());

                string documento = Path.Combine(Ambiente.NuovaCartella("documenti"), "relazione.txt");
                File.WriteAllText(documento, "relazione");
                Allega(arcMap, documento);
                utente = InvioFormale(arcMap, Utente.Login(ServizioRegionale.AltroUtente, ServizioRegionale.AltraPassword), Utente.Premi("OK"));
                Assert.Contains("ERRORE", utente.Finestre.Last());
                Assert.Equal((int)StatoProposta.Consegnata, Valore(Repository("SenzaAllegati"), "Stato"));
                Assert.False(Directory.Exists(Path.Combine(server.Dati, "proposte", proposta.Id, "formale")));
            }
        }

        [Fact]
        public void PulsantiDellaProposta_AbilitatiSecondoProposta_Stato_RidottaEEditing()
        {
            // The order of this list is the order of the digits in the strings below.
            string[] pulsanti = { "AddInButton_CreaProposta", "AddInButton_DownloadProposta", "AddInButton_LoadProposta", "AddInButton_CancellaProposta",
                                  "AddInButton_ModificaProposta", "AddInButton_UploadProposta", "AddInButton_InvioFormaleProposta", "AddInButton_ChiusuraProposta",
                                  "AddInButton_CreaBackup", "AddInButton_RipristinaBackup" };
            using (var arcMap = new ArcMapAperto(sessione, server))
            {
                string Abilitati() => string.Concat(pulsanti.Select(p => arcMap.Abilitato(p) ? "1" : "0"));
                // With no proposal loaded, only the first four buttons are enabled.
                Assert.Equal("1111000000", Abilitati());   // no proposal loaded

                PropostaAggiornamento proposta = Prepara(arcMap, server, "Stati");
                // Only Consegnata enables the formal send, and only Inviata_Formalmente enables
                // closing. Chiusa turns off delivery and restore but keeps CreaBackup.
                foreach (var caso in new[] { (StatoProposta.Zona_Prenotata, "1111110011"), (StatoProposta.Dati_Scaricati, "1111110011"),
                                             (StatoProposta.Validare_Localmente, "1111110011"), (StatoProposta.Validata_Localmente_Con_Segnalazioni, "1111110011"),
                                             (StatoProposta.Consegnata, "1111111011"), (StatoProposta.Inviata_Formalmente, "1111110111"),
                                             (StatoProposta.Chiusa, "1111100010") })
                {
                    proposta.Stato = caso.Item1;
                    Assert.True(caso.Item2 == Abilitati(), caso.Item1 + ": " + Abilitati());
                }

                proposta.Stato = StatoProposta.Consegnata;
                proposta.Ridotta = true;
                // A reduced proposal turns off creation, download and delivery, and keeps load,
                // delete, properties and the backups.
                Assert.Equal("0011100011", Abilitati());
                proposta.Ridotta = false;

                var editor = (IEditor)arcMap.Ospite.Applicazione.FindExtensionByName("ESRI Object Editor");
                // While editing is on, only the properties button stays enabled.
                editor.StartEditing(Mdb(proposta));
                // Editing stops without saving even when the assertion fails, so the MDB is left
                // unchanged.
                try { Assert.Equal("0000100000", Abilitati()); }
                finally { editor.StopEditing(false); }
            }
        }
    }
}
