using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;
using DBTopo.Tests.Avvio;
using static DBTopo.Tests.Pezzi.Dati;
using static DBTopo.Tests.Ridotta.Dialoghi;

namespace DBTopo.Tests.Ridotta
{
    /// <summary>
    /// The reduced proposal (PdA ridotta) in ArcMap with the installed add-in: the operator of a full proposal
    /// hands a part of the work to another workstation and takes the edits back into the proposal.
    /// </summary>
    [Collection("ArcMap")]
    public class RidottaTest
    {
        readonly ArcMapConAddIn sessione;

        public RidottaTest(ArcMapConAddIn sessione)
        {
            this.sessione = sessione;
        }

        [Fact]
        public void LaPropostaRidottaVaSuUnAltraPostazioneETornaConLeModificheNellaPropostaCompleta()
        {
            string scambio = Ambiente.NuovaCartella("scambio");
            string pacchetto = Path.Combine(scambio, "Prova (Ridotta).zip");
            // This file's name without ".zip" becomes the folder under Import on the full
            // workstation: "Prova ridotta (Ridotta Esportata)".
            string modifiche = Path.Combine(scambio, "Prova ridotta (Ridotta Esportata).zip");
            string completa = Postazione.NuovoRepository(), ridotta = Postazione.NuovoRepository();
            Proposte.Crea(completa, "Prova", "P1");
            // the rows read back, the new building's ID_E as E4
            string nuovo = null;
            // The closure reads nuovo only when it is called, so it may run only after the edits
            // set it, since string.Replace throws on a null old value. Sorting lets the expected
            // rows be written in a fixed order whatever order the table returns.
            Func<string[], string[]> conE4 = righe => righe.Select(r => r.Replace(nuovo, "E4")).OrderBy(r => r).ToArray();

            using (var a = new Postazione(sessione, completa))
            {
                a.CaricaProposta("Prova");
                // The steps answer the dialogs in the order they appear: confirm, choose where to
                // save, acknowledge the end. The file choice adds no title.
                using (var d = new Dialoghi(Premi("Yes"), File(pacchetto), Premi("OK")))
                {
                    Assert.True(a.Premi("AddInButton_CreaPropostaRidotta"));
                    Assert.Equal(new[] { "Conferma creazione", "Esportazione per PdA Ridotta" }, Titoli(d));
                }
                // the proposal's classes, original classes, zone, project and attachments, with its properties as a reduced proposal's
                var voci = new[] { "Classi/DBTR_Classi.mdb", "ClassiOrig/EDI.shp", "Strati/zona/dt_zona_aggiornamento.shp", "Prova.mxd", "Allegati/", "Prova_properties.xml" };
                // Assert.Subset takes the superset first: every listed entry must be in the
                // package, and other entries are allowed. "Allegati/" is the folder entry itself.
                Assert.Subset(Voci(pacchetto).ToHashSet(), voci.ToHashSet());
                XDocument proprieta = XDocument.Parse(Testo(pacchetto, "Prova_properties.xml"));
                // The package is marked as reduced while the full proposal it came from stays
                // non-reduced in its own record.
                Assert.Equal(new[] { "P1", "true" }, new[] { "Id", "Ridotta" }.Select(e => proprieta.Root.Element(e).Value));
                Assert.False((bool)Postazione.Valore(a.PropostaCorrente, "Ridotta"));
                Assert.Empty(a.ErroriLog);
            }

            using (var b = new Postazione(sessione, ridotta))
            {
                using (var d = new Dialoghi(Importazione(pacchetto, "Prova ridotta", Premi("OK"), Premi("OK"))))
                {
                    Assert.True(b.Premi("AddInButton_ImportaPropostaRidotta"));
                    Assert.Equal(new[] { "Avviso", "Creazione Backup", "Importazion PdA Ridotta" }, Titoli(d));
                }
                // a reduced proposal of this repository, with the full one's id and zone, its data in its folder
                Assert.Null(b.PropostaCorrente);
                // The id stays P1, the full proposal's, under the name typed in the import window;
                // the loading test rejects a package whose id differs from the loaded proposal's.
                Assert.Equal(new[] { "P1 Prova ridotta 1 1" }, Righe((ITable)Proposte.Elenco(ridotta), "ID", "Nome", "Stato", "Ridotta"));
                // This is spatial equality, so any geometry with the same shape as the zone
                // passes.
                Assert.True(((IRelationalOperator)Proposte.Elenco(ridotta).GetFeature(1).Shape).Equals(Proposte.Zona));
                string cartella = Path.Combine(ridotta, "PdA_Prova ridotta");
                Assert.True(System.IO.File.Exists(Path.Combine(cartella, "Prova ridotta.mxd")));
                Assert.True(System.IO.File.Exists(Path.Combine(cartella, "Backup", "backup_iniziale_proposta_ridotta.zip")));
                Assert.True(Proposte.Classi(ridotta, "Prova ridotta").OpenFeatureClass("OPERAZIONI_PROPOSTE").FindField("RIDOTTA") >= 0);

                b.CaricaProposta("Prova ridotta");
                Assert.True((bool)Postazione.Valore(b.PropostaCorrente, "Ridotta"));
                // From here on conE4 can run.
                nuovo = Proposte.ModificheRidotta(b, "Prova ridotta");
                using (var d = new Dialoghi(Premi("Yes"), File(modifiche), Premi("OK")))
                {
                    Assert.True(b.Premi("AddInButton_EsportaPropostaRidotta"));
                    Assert.Equal(new[] { "Conferma esportazione", "Esportazione PdA Ridotta" }, Titoli(d));
                }
                // the classes renamed, the deleted buildings back among the buildings, the edited classes listed
                IFeatureWorkspace esportate = Proposte.Mdb(Estrai(modifiche, "Classi/DBTR_Classi.mdb"));
                // E4 is the building added on the reduced workstation. E2, deleted there, comes
                // back in EDI_RID with TP_MODIF 15 rather than in a class of its own.
                Assert.Equal(new[] { "E1 2 13", "E2 1 15", "E3 1 ", "E4 3 11" }, conE4(Righe((ITable)esportate.OpenFeatureClass("EDI_RID"), "ID_E", "EDI_USO", "TP_MODIF")));
                // OpenFeatureClass raises a COMException for a class the workspace lacks, which is
                // how its absence is asserted.
                Assert.Throws<COMException>(() => esportate.OpenFeatureClass("EDI_CANC_RID"));
                // The file name is the reduced proposal's name with the space turned into an
                // underscore: "Prova ridotta" gives "Prova_ridotta_classi_editate.xml".
                Assert.Equal(new[] { "EDI_RID" }, XDocument.Parse(Testo(modifiche, "Prova_ridotta_classi_editate.xml")).Root.Elements().Select(e => e.Value));
                Assert.Equal("true", XDocument.Parse(Testo(modifiche, "Prova_ridotta_properties.xml")).Root.Element("Ridotta").Value);
                Assert.Empty(b.ErroriLog);
            }

            using (var a = new Postazione(sessione, completa))
            {
                a.CaricaProposta("Prova");
                // This is taken after loading and before the import, so both the import's
                // additions and the removal at the end are measured against it.
                string[] prima = a.Contenuti();
                // Here the file is asked for first and the confirmation follows, the reverse of
                // creation and export.
                using (var d = new Dialoghi(File(modifiche), Premi("Yes"), Premi("OK")))
                {
                    Assert.True(a.Premi("AddInButton_CaricamentoDatiImport"));
                    Assert.Equal(new[] { "Conferma caricamento dati di import", "Caricamento dati di import" }, Titoli(d));
                }
                // the edited classes in a group of the reduced proposal's name, the tables beside, from the import folder, in the saved project
                var tabelle = new[] { "NCV_ACC_RID", "STR_EST_RID", "ISTANZA_FONTE_AS_RID", "AGGIORNAMENTO_RID", "DECOD_AGVAL_RID" };
                // The group goes on top of the map and the tables after what was already there,
                // all keeping the _RID suffix.
                Assert.Equal(new[] { "Prova ridotta[Edifici (IMPORT)=EDI_RID]" }.Concat(prima).Concat(tabelle), a.Contenuti());
                var importato = (IFeatureLayer)((ICompositeLayer)a.Mappa.get_Layer(0)).get_Layer(0);
                string importate = Path.Combine(completa, "PdA_Prova", "Import", "Prova ridotta (Ridotta Esportata)", "Classi", "DBTR_Classi.mdb");
                // The layer reads the extracted copy inside the full proposal's Import folder, not
                // the package in the exchange folder.
                Assert.Equal(Path.GetFullPath(importate), ((IDataset)importato.FeatureClass).Workspace.PathName);
                // The check reads the project file on disk, so the import must also have saved it.
                Assert.Contains("EDI_RID", System.IO.File.ReadAllText(Path.Combine(completa, "PdA_Prova", "Prova.mxd")));

                string[] elementi = null;
                // The substitution form is shown twice: the first time every element is checked
                // and substituted, the second time it is cancelled, and the two OKs answer the
                // messages in between.
                using (var d = new Dialoghi(In("frmSostituzione", f =>
                                            {
                                                var elenco = Controllo<CheckedListBox>(f, "lbElementi");
                                                elementi = elenco.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                                                for (int i = 0; i < elenco.Items.Count; i++) elenco.SetItemChecked(i, true);
                                                Controllo<Button>(f, "cmdSostituisci").PerformClick();
                                            }),
                                            Premi("OK"), Premi("OK"), In("frmSostituzione", f => Controllo<Button>(f, "cmdAnnulla").PerformClick())))
                {
                    Assert.True(a.Premi("AddInButton_Sostituzione"));
                    Assert.Equal(new[] { "Avviso", "Sostituzione Classi/Tabelle" }, Titoli(d));
                }
                // the buildings are the reduced proposal's, codes of a full proposal, the deleted one gone; its sources and log rows with them
                Assert.Equal(new[] { "Edifici (IMPORT)" }, elementi);
                IFeatureWorkspace classi = Proposte.Classi(completa, "Prova");
                // TP_MODIF 13 and 11 from the reduced proposal arrive as 3 and 1, E2 with 15 is
                // gone, and E3 keeps its empty value.
                Assert.Equal(new[] { "E1 2 3", "E3 1 ", "E4 3 1" }, conE4(Righe((ITable)classi.OpenFeatureClass("EDI"), "ID_E", "EDI_USO", "TP_MODIF")));
                // The source links follow the buildings, and E4 brings its link to source 7.
                Assert.Equal(new[] { "E3 1", "E4 7" }, conE4(Righe(classi.OpenTable("ISTANZA_FONTE_AS"), "ID_E", "ID_FONTE")));
                Assert.Equal(new[] { "1 Rilievo", "7 Sopralluogo" }, Righe((ITable)classi.OpenFeatureClass("FONTE"), "ID_FONTE", "TIPO_FONTE"));
                // There is one operations row for each building touched, E2 included though it is
                // gone from EDI.
                Assert.Equal(new[] { "C E2", "I E4", "M E1" }, conE4(Righe((ITable)classi.OpenFeatureClass("OPERAZIONI_PROPOSTE"), "AZIONE", "ID_E")));
                // The cancelled second pass of the form leaves no extra backup.
                Assert.Single(Directory.GetFiles(Path.Combine(completa, "PdA_Prova", "Backup"), "backup_sostituzione_*.zip"));

                using (var d = new Dialoghi(Premi("Yes")))
                {
                    Assert.True(a.Premi("AddInButton_RimuoviDatiImport"));
                    Assert.Equal(new[] { "Conferma rimozione" }, Titoli(d));
                }
                // Removal brings the map back to its contents before the import, tables included.
                Assert.Equal(prima, a.Contenuti());
                Assert.Empty(a.ErroriLog);
            }
        }

        [Fact]
        public void IPulsantiSiAbilitanoSecondoLaPropostaCaricataEFuoriDallEditing()
        {
            string repository = Postazione.NuovoRepository();
            Proposte.Crea(repository, "Completa", "P1");
            Proposte.Crea(repository, "Ridotta", "P2", ridotta: true);
            Proposte.Crea(repository, "Inviata", "P3", stato: 6);
            string[] pulsanti = { "CreaPropostaRidotta", "ImportaPropostaRidotta", "EsportaPropostaRidotta", "CaricamentoDatiImport", "Sostituzione", "RimuoviDatiImport" };
            using (var p = new Postazione(sessione, repository))
            {
                Func<string[]> abilitati = () => pulsanti.Where(n => p.Abilitato("AddInButton_" + n)).ToArray();
                // With no proposal loaded, importing a reduced one is the only action offered.
                Assert.Equal(new[] { "ImportaPropostaRidotta" }, abilitati());
                p.CaricaProposta("Completa");
                Assert.Equal(new[] { "CreaPropostaRidotta", "CaricamentoDatiImport", "Sostituzione", "RimuoviDatiImport" }, abilitati());
                // Any open edit session disables all six buttons, whatever proposal is loaded.
                p.Editor.StartEditing((IWorkspace)Proposte.Classi(repository, "Completa"));
                Assert.Empty(abilitati());
                p.Editor.StopEditing(false);
                p.CaricaProposta("Ridotta");
                // A reduced proposal can only be exported.
                Assert.Equal(new[] { "EsportaPropostaRidotta" }, abilitati());
                // a closed proposal takes no more data in: only the removal of what is in the map is left
                p.CaricaProposta("Inviata");
                using (new Dialoghi(Premi("OK"), Premi("OK"))) Assert.True(p.Premi("AddInButton_ChiusuraProposta"));
                Assert.Equal(new[] { "RimuoviDatiImport" }, abilitati());
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void LImportazioneRifiutaUnPacchettoCheNonEDiUnaPropostaRidottaNuova()
        {
            string repository = Postazione.NuovoRepository();
            Proposte.Crea(repository, "Prova", "P1");
            string scambio = Ambiente.NuovaCartella("scambio");
            var casi = new[]
            {
                // the zone's package of the regional server, a full proposal's properties, the reduced package of a proposal this repository holds
                (Proposte.Zip(scambio, "zona.zip", "zona/dt_zona_aggiornamento.shp", ""), "Importazione PdA Ridotta: Il file selezionato non contiene il file delle proprietà"),
                (Proposte.Zip(scambio, "completa.zip", "Altra_properties.xml", Proposte.Proprieta("P2", false)), "Caricamento Dati di Import: Il file selezionato non contiene una Proposta di Aggiornamento ridotta"),
                (Proposte.Zip(scambio, "presente.zip", "Prova_properties.xml", Proposte.Proprieta("P1", true)), "Caricamento Dati di Import: Esiste già una PdA con lo stesso id"),
            };
            using (var p = new Postazione(sessione, repository))
            {
                // All cases share one repository and one session, so each must leave it as it
                // found it or the next case's assertions fail.
                foreach (var (zip, messaggio) in casi)
                {
                    // After the rejection the import window is still open and is closed here, so
                    // the next case starts without it.
                    using (var d = new Dialoghi(Importazione(zip, "Nuova", Premi("OK"), In("frmImportaPropostaRidotta", f => f.Close()))))
                    {
                        Assert.True(p.Premi("AddInButton_ImportaPropostaRidotta"));
                        // The first message is the one acknowledged by the import steps' OK, and
                        // the second is the rejection.
                        Assert.Equal(2, d.Messaggi.Count);
                        Assert.StartsWith(messaggio, d.Messaggi[1]);
                        Assert.True(d.Finiti);
                    }
                    // nothing registered, nothing extracted
                    Assert.Null(p.PropostaCorrente);
                    Assert.Equal(new[] { "P1" }, Righe((ITable)Proposte.Elenco(repository), "ID"));
                    // Directory.GetFiles throws if PdA_Nuova is missing, so the folder must exist
                    // but hold no file, even in subfolders.
                    Assert.Empty(Directory.GetFiles(Path.Combine(repository, "PdA_Nuova"), "*", SearchOption.AllDirectories));
                }
            }
        }

        [Fact]
        public void IlCaricamentoDatiImportRifiutaUnPacchettoCheNonPortaLeModificheDiQuestaProposta()
        {
            string repository = Postazione.NuovoRepository();
            Proposte.Crea(repository, "Prova", "P1");
            string scambio = Ambiente.NuovaCartella("scambio");
            var casi = new[]
            {
                // the package sent for the reduced proposal instead of the edits it returned; the edits of another proposal
                (Proposte.Zip(scambio, "Prova (Ridotta).zip", "Prova_properties.xml", Proposte.Proprieta("P1", true)),
                 "Caricamento Dati di Import: Il file selezionato non contiene la lista delle classi modificate"),
                (Proposte.Zip(scambio, "Altra (Ridotta Esportata).zip", "Altra_classi_editate.xml", "<ArrayOfString><string>EDI_RID</string></ArrayOfString>", "Altra_properties.xml", Proposte.Proprieta("P2", true)),
                 "Caricamento Dati di Import: ATTENZIONE: l'ID della proposta corrente non corrisponde con quello del file zip selezionato"),
            };
            using (var p = new Postazione(sessione, repository))
            {
                p.CaricaProposta("Prova");
                string[] prima = p.Contenuti();
                foreach (var (zip, messaggio) in casi)
                {
                    using (var d = new Dialoghi(File(zip), Premi("Yes"), Premi("OK")))
                    {
                        Assert.True(p.Premi("AddInButton_CaricamentoDatiImport"));
                        Assert.Equal(2, d.Messaggi.Count);
                        Assert.StartsWith(messaggio, d.Messaggi[1]);
                    }
                    // nothing extracted, nothing in the map
                    Assert.False(Directory.Exists(Path.Combine(repository, "PdA_Prova", "Import")));
                    Assert.Equal(prima, p.Contenuti());
                }
            }
        }

        /// <summary>
        /// The import window as the user goes through it: the package chosen with its button, the proposal's
        /// name typed, the import started and confirmed; then the steps given.
        /// </summary>
        static Passo[] Importazione(string zip, string nome, params Passo[] poi) => new[]
        {
            In("frmImportaPropostaRidotta", f => Controllo<Button>(f, "btnPathStrati").PerformClick()),
            File(zip),
            In("frmImportaPropostaRidotta", f => { Controllo<TextBox>(f, "txtNome").Text = nome; Controllo<Button>(f, "btnDownload").PerformClick(); }),
            Premi("OK")
        }.Concat(poi).ToArray();

        /// <summary>
        /// Only the text before the first ':' is the title, and a message without ':' is kept
        /// whole.
        /// </summary>
        static string[] Titoli(Dialoghi d) => d.Messaggi.Select(m => m.Split(':')[0]).ToArray();

        static string[] Voci(string zip)
        {
            // FullName keeps the archive's folder path with '/' separators, the form the expected
            // entries use.
            using (ZipArchive archivio = ZipFile.OpenRead(zip)) return archivio.Entries.Select(e => e.FullName).ToArray();
        }

        static string Testo(string zip, string voce)
        {
            using (ZipArchive archivio = ZipFile.OpenRead(zip))
            using (var lettore = new StreamReader(archivio.GetEntry(voce).Open())) return lettore.ReadToEnd();
        }

        static string Estrai(string zip, string voce)
        {
            // Every call gets a new folder because ExtractToFile without overwrite throws when the
            // file already exists.
            string file = Path.Combine(Ambiente.NuovaCartella("estratto"), Path.GetFileName(voce));
            using (ZipArchive archivio = ZipFile.OpenRead(zip)) archivio.GetEntry(voce).ExtractToFile(file);
            return file;
        }
    }
}
