/*
 * Drives the proposal's life cycle through a running ArcMap with the add-in. After each job it
 * checks what the regional server, the local repository, the proposal's folders and its MDB hold.
 * Each test opens its own ArcMapAperto on the shared session and the class's single server
 * fixture, and disposes it at the end. Operatore helpers such as Prepara, DaConsegnare and
 * Consegnata bring a newly named proposal to the state the job needs, so each test redoes the
 * earlier jobs. The answers to the dialogs a click raises are passed to Esegui in the order the
 * windows come up.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using DBTopo.Tests.ACI;
using DBTopo.Tests.Avvio;
using Xunit;
using static DBTopo.Tests.Proposta.Operatore;

namespace DBTopo.Tests.Proposta
{
    /// <summary>
    /// The proposal's life cycle as the operator runs it in ArcMap with the installed add-in and the
    /// regional server's stand-in: one test for each job.
    /// </summary>
    [Collection("ArcMap")]
    public class CicloDiVitaTest : IClassFixture<ServizioRegionale>
    {
        /// <summary>
        /// Injected by xUnit; ServizioRegionale, as a class fixture, is built once and shared by
        /// every test here, which is why each test gives its proposal a distinct name.
        /// </summary>
        readonly ArcMapConAddIn sessione;
        readonly ServizioRegionale server;

        /// <summary>
        /// Runs once for the class, before its first instance is built.
        /// </summary>
        static CicloDiVitaTest() { AddInDeiTest.Registra(); }

        public CicloDiVitaTest(ArcMapConAddIn sessione, ServizioRegionale server)
        {
            this.sessione = sessione;
            this.server = server;
        }

        /// <summary>
        /// A new window wrapper for each test over the shared session; callers dispose it with
        /// using.
        /// </summary>
        ArcMapAperto ArcMap() => new ArcMapAperto(sessione, server);

        /// <summary>
        /// Expected values are MinX, MinY, MaxX, MaxY in that order, and each difference must lie
        /// within half a unit; Zip checks only as many values as both sides have.
        /// </summary>
        static void EnvelopeUguale(double[] atteso, NetTopologySuite.Geometries.Envelope e) =>
            Assert.All(atteso.Zip(new[] { e.MinX, e.MinY, e.MaxX, e.MaxY }, (a, b) => a - b), d => Assert.InRange(d, -0.5, 0.5));

        /// <summary>
        /// Same check on an ArcObjects shape, through its envelope.
        /// </summary>
        static void EnvelopeUguale(double[] atteso, IGeometry forma)
        {
            // drawn on the map panel: as near as its pixels go
            IEnvelope e = forma.Envelope;
            Assert.All(atteso.Zip(new[] { e.XMin, e.YMin, e.XMax, e.YMax }, (a, b) => a - b), d => Assert.InRange(d, -0.5, 0.5));
        }

        /// <summary>The buildings' layer of the map made from the classes' template.</summary>
        static IFeatureLayer Edifici(ArcMapAperto arcMap)
        {
            // A null UID with recursion on lists every layer, including those inside group layers.
            IEnumLayer strati = arcMap.Documento.FocusMap.get_Layers(null, true);
            for (ILayer s = strati.Next(); s != null; s = strati.Next())
                if (s is IFeatureLayer f && f.FeatureClass != null && ((IDataset)f.FeatureClass).Name == "EDI" && ((IDataset)f.FeatureClass).Workspace.PathName.EndsWith(".mdb")) return f;
            return null;
        }

        [Fact]
        public void NuovaProposta_PrenotaLaZonaDisegnataEPreparaLaPropostaLocale()
        {
            using (var arcMap = ArcMap())
            {
                CreaProposta(arcMap, "Nuova");
                Assert.True(arcMap.Abilitato("AddInButton_CreaProposta"));   // the creation window closed

                // the server booked the drawn zone for the user logged in, with type and description
                IFeature riga = Repository("Nuova");
                // The repository's ID is the server's proposal id: it names the proposal's folder
                // on the server and is parsed to int for the MDB fields below.
                string id = (string)Valore(riga, "ID");
                XElement prenotazione = XElement.Load(Path.Combine(server.Dati, "proposte", id, "proposta.xml"));
                Assert.Equal(new[] { "operatore", "1", "32632", "Proposta Nuova" },
                    new[] { (string)prenotazione.Attribute("utente"), (string)prenotazione.Attribute("tipo"), (string)prenotazione.Attribute("srid"), prenotazione.Element("descrizione").Value });
                // The server keeps the zone as WKT, so it is parsed and compared by envelope.
                EnvelopeUguale(Zona, new NetTopologySuite.IO.WKTReader().Read(prenotazione.Element("zona").Value).EnvelopeInternal);

                // the local repository's row, the proposal's folders, its class MDB with its update and section
                Assert.Equal(new object[] { (int)StatoProposta.Zona_Prenotata, 1, (short)0, "Proposta Nuova" },
                    new[] { Valore(riga, "Stato"), Valore(riga, "Tipo"), Valore(riga, "Ridotta"), Valore(riga, "Descrizione") });
                // The same zone envelope is checked three times: on the server's WKT, on the
                // repository row and on the MDB's section.
                EnvelopeUguale(Zona, ((IFeature)riga).Shape);
                // A proposal object made only from the name gives the folder paths the add-in uses
                // for it; passing c as the failure message names the missing folder.
                var proposta = new PropostaAggiornamento { Nome = "Nuova" };
                Assert.All(new[] { proposta.CartellaAllegati, proposta.WorkspaceClassiOrig, proposta.WorkspaceStratiOrig, proposta.WorkspaceStratiEdit, proposta.CartellaUpload, proposta.CartellaDownload },
                    c => Assert.True(Directory.Exists(c), c));
                // Exactly one update row, whose ID_AGG and ID_PROP_AG both carry the numeric
                // proposal id.
                IRow aggiornamento = Assert.Single(Righe(Mdb(proposta), "AGGIORNAMENTO"));
                Assert.Equal(new object[] { int.Parse(id), int.Parse(id), 1, "operatore", "Regione", "Proposta Nuova" },
                    new[] { "ID_AGG", "ID_PROP_AG", "TIPO_AGG", "OPERATORE", "ENTE", "DESCRIZ" }.Select(c => Valore(aggiornamento, c)));
                // The section row is a feature whose shape is the zone itself.
                var sezione = (IFeature)Assert.Single(Righe(Mdb(proposta), "SEZIONE"));
                Assert.Equal(new object[] { int.Parse(id), "SEZ" }, new[] { Valore(sezione, "ID_AGG"), Valore(sezione, "TY_E") });
                EnvelopeUguale(Zona, sezione.Shape);
            }
        }

        [Fact]
        public void DownloadDati_CaricaLeClassiDellaZonaNellMdbEApreIlProgettoDellaProposta()
        {
            using (var arcMap = ArcMap())
            {
                // Prepara returns the proposal, whose state is checked both on the object and in
                // the repository row.
                PropostaAggiornamento proposta = Prepara(arcMap, server, "Scaricata");

                Assert.Equal(StatoProposta.Dati_Scaricati, proposta.Stato);
                // Valore returns a boxed field, so the expected state is cast to int: a boxed enum
                // never equals a boxed int, just as Ridotta had to be compared as a short in the
                // first test.
                Assert.Equal((int)StatoProposta.Dati_Scaricati, Valore(Repository("Scaricata"), "Stato"));
                // the zone's package unpacked, its classes appended to the MDB with the zone
                Assert.True(File.Exists(Path.Combine(proposta.WorkspaceStratiOrig, "zona", "dt_zona_aggiornamento.shp")));
                Assert.True(File.Exists(Path.Combine(proposta.WorkspaceClassiOrig, "EDI.shp")));
                // Single also proves the zone holds exactly one building, the server's Edificio.
                Assert.Equal(ServizioRegionale.Edificio, Valore(Assert.Single(Righe(Mdb(proposta), "EDI")), "ID_E"));
                Assert.Equal(ServizioRegionale.Edificio, Valore(Assert.Single(Righe(Mdb(proposta), "ISTANZA_FONTE_AS")), "ID_E"));   // the tables' rows of the zone's features
                EnvelopeUguale(Zona, ((IFeature)Assert.Single(Righe(Mdb(proposta), "ZONA_AGGIORNAMENTO"))).Shape);
                // the map made from the classes' template on the proposal's MDB, saved as the proposal's project
                Assert.Equal(Path.GetFullPath(proposta.PathMdbClassiEdit), Path.GetFullPath(((IDataset)Edifici(arcMap).FeatureClass).Workspace.PathName));
                // The saved project file, read as text, must contain this path fragment with
                // forward slashes.
                Assert.Contains("Classi/DBTR_Classi.mdb", File.ReadAllText(proposta.ProgettoMXD));
                // GetFiles gives no set order, so the names are sorted before comparing; exactly
                // these two backups exist after the download.
                Assert.Equal(new[] { "backup_iniziale_proposta.zip", "backup_precaricamento.zip" },
                    Directory.GetFiles(proposta.CartellaBackup).Select(Path.GetFileName).OrderBy(n => n));

                // a package sent in chunks, with no length, is loaded the same
                CreaProposta(arcMap, "APezzi");
                // The same download job is pointed at the server's chunked address for this
                // proposal's id; the state it reaches is the only check.
                Scarica(arcMap, "APezzi", server.UrlZonaAPezzi(Id("APezzi")));
                Assert.Equal((int)StatoProposta.Dati_Scaricati, Valore(Repository("APezzi"), "Stato"));
            }
        }

        [Fact]
        public void CaricaProposta_RiapreIlProgettoEFaDellaPropostaQuellaCorrente()
        {
            using (var arcMap = ArcMap())
            {
                Prepara(arcMap, server, "DaRiaprire");
                // the operator moves on (a new document: no proposal loaded), then opens it again
                arcMap.Ospite.Applicazione.NewDocument(false, arcMap.Ospite.Applicazione.Templates[0]);
                Assert.Null(arcMap.Estensione.PropostaCorrente);

                Apri(arcMap, "DaRiaprire");

                var corrente = arcMap.Estensione.PropostaCorrente;
                // Ridotta reads back as a bool here, against the short 0 stored in the repository
                // row.
                Assert.Equal(new object[] { "DaRiaprire", Id("DaRiaprire"), StatoProposta.Dati_Scaricati, 1, false },
                    new object[] { corrente.Nome, corrente.Id, corrente.Stato, corrente.Tipo.Codice, corrente.Ridotta });
                EnvelopeUguale(Zona, corrente.ZonaAggiornamento);
                // the map is the proposal's project, on its MDB
                Assert.Equal(Path.GetFullPath(corrente.PathMdbClassiEdit), Path.GetFullPath(((IDataset)Edifici(arcMap).FeatureClass).Workspace.PathName));
                // FeatureCount with a null filter counts every feature, here the single downloaded
                // building.
                Assert.Equal(1, Edifici(arcMap).FeatureClass.FeatureCount(null));
            }
        }

        [Fact]
        public void EliminaProposte_CancellaLaPropostaSceltaMaNonQuellaCaricata()
        {
            using (var arcMap = ArcMap())
            {
                Prepara(arcMap, server, "DaTenere");
                CreaProposta(arcMap, "DaEliminare");
                // DaTenere is opened last, so it is the loaded proposal while DaEliminare stays on
                // disk.
                Apri(arcMap, "DaTenere");
                // The folder path is taken before the deletion so its removal can be checked
                // afterwards.
                string cartella = new PropostaAggiornamento { Nome = "DaEliminare" }.CartellaPrincipale;
                Assert.True(Directory.Exists(cartella));

                Utente utente = Esegui(() => arcMap.Clicca("AddInButton_CancellaProposta"),
                    Utente.In<LANRATEC.DBTopo.EditorArcGIS.Finestre.frmEliminaProposte>(f =>
                    {
                        var elenco = Utente.Campo<DataGridView>(f, "dgvProposte");
                        elenco.ClearSelection();
                        // After ClearSelection, a row is selected only if its bound proposal is
                        // one of the two names, so the loaded proposal is selected too.
                        foreach (DataGridViewRow r in elenco.Rows)
                            r.Selected = new[] { "DaTenere", "DaEliminare" }.Contains(((PropostaAggiornamento)r.DataBoundItem).Nome);
                        Utente.Campo<Button>(f, "btnElimina").PerformClick();
                    }),
                    Utente.Premi("OK"),      // la proposta caricata non si elimina
                    Utente.Premi("Yes"),     // eliminare le altre?
                    Utente.Premi("Chiudi"));

                // The confirmation lists only DaEliminare, so the loaded proposal was dropped from
                // the selection before the question.
                Assert.Contains(utente.Finestre, f => f.EndsWith("Eliminare definitivamente le proposte di aggiornamento selezionate e tutti i loro dati?\n\nDaEliminare"));
                Assert.Null(Repository("DaEliminare"));
                Assert.False(Directory.Exists(cartella));
                Assert.NotNull(Repository("DaTenere"));
                // The loaded proposal's project file is still on disk.
                Assert.True(File.Exists(arcMap.Estensione.PropostaCorrente.ProgettoMXD));
            }
        }

        [Fact]
        public void ProprietaProposta_MostraIDatiESalvaLeModificheDellUtente()
        {
            using (var arcMap = ArcMap())
            {
                PropostaAggiornamento proposta = Prepara(arcMap, server, "Dettagli");
                AddInDock_ModificaProposta dock = Proprieta(arcMap);
                // The dock's window is looked up by the add-in's id prefix joined to the dock's
                // name.
                Assert.True(arcMap.Ospite.FinestraAncorabile(ArcMapAperto.Id + "AddInDock_ModificaProposta").IsVisible());
                // Five text boxes then two combo boxes, in that order; string.Format turns a null
                // SelectedItem into an empty string, so the last value shows that no scale has
                // been chosen yet.
                Assert.Equal(new[] { proposta.Id, "Dettagli", "Dati_Scaricati", "Regione", "Proposta Dettagli", "Aggiornamento", "" },
                    new[] { "txtId", "txtNome", "txtStato", "txtEnte", "txtDescriz" }.Select(c => Utente.Campo<TextBox>(dock, c).Text)
                    .Concat(new[] { "cbTipoAggiornamento", "cbScalaAgg" }.Select(c => string.Format("{0}", Utente.Campo<ComboBox>(dock, c).SelectedItem))));

                // Choosing 1:5000 writes 5000 into both the update row and the section row, as the
                // checks below show.
                Scala(arcMap, "1:5000");
                // The description reaches the repository row, while the section name reaches the
                // MDB's SEZIONE row.
                Esegui(() => Scrivi(Utente.Campo<TextBox>(dock, "txtDescrizione"), "Descrizione modificata"));
                Esegui(() => Scrivi(Utente.Campo<TextBox>(dock, "txtNomeSez"), "Sezione 1"));

                Assert.Equal(5000, Valore(Assert.Single(Righe(Mdb(proposta), "AGGIORNAMENTO")), "SCALA"));
                IRow sezione = Assert.Single(Righe(Mdb(proposta), "SEZIONE"));
                Assert.Equal(new object[] { 5000, "Sezione 1" }, new[] { Valore(sezione, "SCALA"), Valore(sezione, "NOME") });
                Assert.Equal("Descrizione modificata", Valore(Repository("Dettagli"), "Descrizione"));

                // Clicking the same button again hides the dock.
                Esegui(() => arcMap.Clicca("AddInButton_ModificaProposta"));
                Assert.False(arcMap.Ospite.FinestraAncorabile(ArcMapAperto.Id + "AddInDock_ModificaProposta").IsVisible());
            }
        }

        [Fact]
        public void Consegna_InviaGliStratiConIMetadatiELaPropostaRisultaConsegnata()
        {
            using (var arcMap = ArcMap())
            {
                PropostaAggiornamento proposta = DaConsegnare(arcMap, server, "Consegna");
                // Consegna returns the user's record, whose window texts are checked below.
                Utente utente = Consegna(arcMap, "Note di consegna");

                // The last window shown is the completion message.
                Assert.EndsWith("Upload completato", utente.Finestre.Last());
                Assert.Equal(StatoProposta.Consegnata, proposta.Stato);
                IFeature riga = Repository("Consegna");
                Assert.Equal(new object[] { (int)StatoProposta.Consegnata, "Note di consegna" }, new[] { Valore(riga, "Stato"), Valore(riga, "Nota") });
                // the update's metadata realigned into the layers, the layers zipped to the server with the notes
                var strati = new ShapefileWorkspaceFactoryClass().OpenFromFile(proposta.WorkspaceStratiEdit, 0);
                IRow aggiornamento = Assert.Single(Righe(strati, "AGGIORNAMENTO"));
                // ID_PROP_AG is the proposal's id parsed to int.
                Assert.Equal(new object[] { int.Parse(proposta.Id), 2000, "operatore" }, new[] { "ID_PROP_AG", "SCALA", "OPERATORE" }.Select(c => Valore(aggiornamento, c)));
                // The as DateTime? cast gives null for DBNull or any other type, so only a written
                // date passes.
                Assert.NotNull(Valore(aggiornamento, "DATA_AGG") as System.DateTime?);
                EnvelopeUguale(Zona, ((IFeature)Assert.Single(Righe(strati, "SEZIONE"))).Shape);
                // The server keeps each delivery under the proposal's consegne folder, here
                // exactly one notes file and one zip.
                string consegne = Path.Combine(server.Dati, "proposte", proposta.Id, "consegne");
                Assert.Equal("Note di consegna", File.ReadAllText(Directory.GetFiles(consegne, "*.txt").Single()));
                using (ZipArchive zip = ZipFile.OpenRead(Directory.GetFiles(consegne, "*.zip").Single()))
                    Assert.Subset(zip.Entries.Select(e => e.FullName).ToHashSet(), new[] { "EDI.shp", "EDI.dbf", "SEZIONE.shp", "AGGIORNAMENTO.dbf" }.ToHashSet());
                // The single upload file's name must not carry the marker of an undelivered
                // package.
                Assert.DoesNotContain("non consegnato", Path.GetFileName(Directory.GetFiles(proposta.CartellaUpload).Single()));
            }
        }

        [Fact]
        public void InvioFormale_InviaGliAllegatiELaPropostaRisultaInviata()
        {
            using (var arcMap = ArcMap())
            {
                PropostaAggiornamento proposta = Consegnata(arcMap, server, "Formale");
                // The helper leaves a delivered proposal with delibera.pdf among its attachments.
                Assert.True(File.Exists(Path.Combine(proposta.CartellaAllegati, "delibera.pdf")));

                Utente utente = InvioFormale(arcMap);

                Assert.EndsWith("Invio formale completato", utente.Finestre.Last());
                Assert.Equal((int)StatoProposta.Inviata_Formalmente, Valore(Repository("Formale"), "Stato"));
                string formale = Path.Combine(server.Dati, "proposte", proposta.Id, "formale");
                using (ZipArchive zip = ZipFile.OpenRead(Directory.GetFiles(formale, "*.zip").Single()))
                    Assert.Equal("delibera.pdf", Assert.Single(zip.Entries).FullName);
                // The package built in the temp folder must be gone after the sending.
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "pacchetto_allegati.zip")));
            }
        }

        [Fact]
        public void Chiusura_ChiudeLaPropostaInviataChePoiNonSiConsegnaNeRipristinaPiu()
        {
            using (var arcMap = ArcMap())
            {
                Consegnata(arcMap, server, "DaChiudere");
                InvioFormale(arcMap);

                // The click raises two windows, each answered with OK.
                Esegui(() => arcMap.Clicca("AddInButton_ChiusuraProposta"), Utente.Premi("OK"), Utente.Premi("OK"));

                Assert.Equal((int)StatoProposta.Chiusa, Valore(Repository("DaChiudere"), "Stato"));
                // Select applies Abilitato to each button id in order: after closing, the close,
                // upload and restore buttons are off while the backup button stays on.
                Assert.Equal(new[] { false, false, false, true }, new[] { "AddInButton_ChiusuraProposta", "AddInButton_UploadProposta", "AddInButton_RipristinaBackup", "AddInButton_CreaBackup" }.Select(arcMap.Abilitato));
            }
        }

        [Fact]
        public void BackupERipristino_IlBackupSceltoSostituisceIDatiAllaRiaperturaDellaProposta()
        {
            using (var arcMap = ArcMap())
            {
                var proposta = Prepara(arcMap, server, "Ripristinata");
                // The name typed in the input dialog becomes the zip's name with its space turned
                // into an underscore, as the path below expects.
                Esegui(() => arcMap.Clicca("AddInButton_CreaBackup"),
                    Utente.In<frmInputDialog>(f => { f.Valore = "prima modifica"; Utente.Campo<Button>(f, "btnOK").PerformClick(); }),
                    Utente.Premi("OK"));
                string backup = Path.Combine(proposta.CartellaBackup, "prima_modifica.zip");
                byte[] mdbSalvato;
                using (ZipArchive zip = ZipFile.OpenRead(backup))
                {
                    Assert.Equal(new[] { "DBTR_Classi.mdb", "Ripristinata.mxd" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                    // The saved MDB's bytes are kept in memory to compare with the restored file
                    // later.
                    using (var s = new MemoryStream()) { zip.GetEntry("DBTR_Classi.mdb").Open().CopyTo(s); mdbSalvato = s.ToArray(); }
                }

                // the building deleted after the backup
                IWorkspace mdb = Mdb(proposta);
                var edit = (IWorkspaceEdit)mdb;
                // An edit session without undo; StopEditing(true) saves, so the file on disk
                // changes and then differs from the backup's copy.
                edit.StartEditing(false);
                ((IFeatureWorkspace)mdb).OpenFeatureClass("EDI").GetFeature(1).Delete();
                edit.StopEditing(true);
                Assert.NotEqual(mdbSalvato, File.ReadAllBytes(proposta.PathMdbClassiEdit));

                Esegui(() => arcMap.Clicca("AddInButton_RipristinaBackup"),
                    Utente.In<frmElencoBackup>(f =>
                    {
                        // Single throws unless exactly one listed backup has that name.
                        Utente.Campo<ListView>(f, "lvBackup").Items.Cast<ListViewItem>().Single(i => i.Text == "prima_modifica.zip").Selected = true;
                        Utente.Campo<Button>(f, "btnRipristina").PerformClick();
                    }),
                    Utente.Premi("Yes"), Utente.Premi("OK"));
                // The restore is only booked: a marker file next to the backup names it, and the
                // data stay as they are until the proposal is loaded again.
                Assert.Equal("prima_modifica.zip", File.ReadAllText(backup + ".restore").Trim());

                // at the next load of the proposal (ArcMap restarted, the message says) the backup's files replace the proposal's
                arcMap.Ospite.Applicazione.NewDocument(false, arcMap.Ospite.Applicazione.Templates[0]);
                // Reopening the proposal applies the booked restore.
                Apri(arcMap, "Ripristinata");
                // The MDB now matches the backup's copy byte for byte, and no marker file is left.
                Assert.Equal(mdbSalvato, File.ReadAllBytes(proposta.PathMdbClassiEdit));
                Assert.Empty(Directory.GetFiles(proposta.CartellaBackup, "*.restore"));
                Assert.Equal("Ripristinata", arcMap.Estensione.PropostaCorrente.Nome);
            }
        }
    }
}
