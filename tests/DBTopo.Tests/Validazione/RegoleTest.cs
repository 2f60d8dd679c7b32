using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBTopo.Tests.Avvio;
using DBTopo.Tests.GPTools;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Xunit;
using static DBTopo.Tests.Validazione.Proposta;

namespace DBTopo.Tests.Validazione
{
    /// <summary>
    /// The rules of ValidationRules.xml and ConversionRules.xml as the validation and processing jobs
    /// apply them, and their error paths: findings, a blocking rule, a rule whose dataset is missing,
    /// the classes chosen for the checks, a warning in the processing chain.
    /// </summary>
    [Collection("ArcMap")]
    public class RegoleTest
    {
        readonly ArcMapConAddIn sessione;
        public RegoleTest(ArcMapConAddIn sessione) { this.sessione = sessione; }

        const string Classi = "Controlli di validità Classi";

        /// <summary>
        /// A fresh GUID each time, so the ID_E values in one class never repeat.
        /// </summary>
        static string Nuovo() => Guid.NewGuid().ToString();

        [Fact]
        public void ValidazioneClassi_LeSegnalazioniVannoNegliErroriEInUnLayerPerTipoQuelleFuoriZonaInformative()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                // a civic number with no access; a new building over another, outside the zone
                Gdb.Feature(proposta.Classi.OpenFeatureClass("NCV_GPT"), Gdb.Punto(60, 60), "ID_E", Nuovo(), "TY_E", "NCV");
                IFeatureClass edifici = proposta.Classi.OpenFeatureClass("EDI");
                Gdb.Feature(edifici, Gdb.Quadrato(110, 10, 10), "ID_E", Nuovo(), "TY_E", "EDI", "EDI_TY", 1, "EDI_USO", 1);
                Gdb.Feature(edifici, Gdb.Quadrato(115, 10, 10), "ID_E", Nuovo(), "TY_E", "EDI", "EDI_TY", 1, "EDI_USO", 1);
                proposta.Carica();

                var griglia = new List<string>();
                List<string> visti = arcMap.Clicca("AddInButton_ValidazioneClassi", "Esegui controlli", "OK", Dialoghi.Chiudi(Classi, "Esegui controlli", griglia));

                Assert.Contains("Avviso: Controlli di validazione terminati, sono state rilevate delle segnalazioni", visti);
                Assert.Contains("Coerenza civici e accessi | 1/1 | 1", griglia);
                Assert.Contains("Sovrapposizioni interne | 2/2 | 2", griglia);   // the overlap, once for each of the two buildings
                string[] errori = Righe((ITable)proposta.Classi.OpenFeatureClass("ERRORI_VALIDAZIONE_CLASSI"), "COD_ERR", "TY_E", "TIPO_ERR");
                // Subset, not Equal: the table may hold other findings besides these three. The
                // last letter is TIPO_ERR.
                Assert.Subset(new HashSet<string>(errori), new HashSet<string> { "0201 NCV E", "0801 NCV W", "1001 EDI I" });   // the overlap lies outside the zone
                Assert.Equal(StatoProposta.Validata_Localmente_Con_Segnalazioni, proposta.Stato);
                var gruppo = (ICompositeLayer)arcMap.Layer.Single(l => l.Name == "Validazione Classi");
                var segnalazioni = Enumerable.Range(0, gruppo.Count).Select(i => (IFeatureLayer)gruppo.get_Layer(i)).ToList();
                // There is one layer for each distinct TY_E in the error table. Righe joins the
                // fields with spaces in the order asked, so Split(' ')[1] is TY_E. Both sides are
                // sorted, so the layer order in the group doesn't matter.
                Assert.Equal(errori.Select(e => "Segnalazioni_" + e.Split(' ')[1]).Distinct().OrderBy(n => n), segnalazioni.Select(l => l.Name).OrderBy(n => n));
                // Each layer filters the one shared error class by TY_E.
                Assert.Equal("TY_E = 'NCV'", ((IFeatureLayerDefinition)segnalazioni.Single(l => l.Name == "Segnalazioni_NCV")).DefinitionExpression);
                Assert.All(segnalazioni, l => Assert.Equal("ERRORI_VALIDAZIONE_CLASSI", ((IDataset)l.FeatureClass).Name));
                // Findings are not errors, so the log stays empty even with the warning shown.
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void ValidazioneClassi_UnaRegolaBloccanteConSegnalazioniFermaIControlliSuccessivi()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                Gdb.Feature(proposta.Classi.OpenFeatureClass("EDI"), Gdb.Quadrato(60, 70, 5), "ID_E", "EDI-1", "TY_E", "EDI", "EDI_TY", 1, "EDI_USO", 1);
                proposta.Carica();

                var griglia = new List<string>();
                List<string> visti = arcMap.Clicca("AddInButton_ValidazioneClassi", "Esegui controlli", "OK", Dialoghi.Chiudi(Classi, "Esegui controlli", griglia));

                Assert.Contains("Avviso: Questo controllo è propedeutico ai successivi controlli di pre-validazione.\nCorreggere gli errori segnalati e riavviare i controlli di pre-validazione", visti);
                // Rows read "rule | checked/total | findings". The blocking rule always comes
                // first.
                Assert.Equal("Campi obbligatori | 8/8 | 1", griglia[0]);
                Assert.All(griglia.Skip(1), r => Assert.EndsWith(" |  | ", r));   // not run
                // Equal, not Contains: once the blocking rule finds something, no later rule adds
                // rows.
                Assert.Equal(new[] { "0102 EDI EDI-1" }, Righe((ITable)proposta.Classi.OpenFeatureClass("ERRORI_VALIDAZIONE_CLASSI"), "COD_ERR", "TY_E", "ID_E"));
                Assert.Equal(StatoProposta.Validata_Localmente_Con_Segnalazioni, proposta.Stato);
            }
        }

        [Fact]
        public void ValidazioneClassi_ControllaSoloLeClassiScelteERicordaLaScelta()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                Gdb.Feature(proposta.Classi.OpenFeatureClass("NCV_GPT"), Gdb.Punto(60, 60), "ID_E", Nuovo(), "TY_E", "NCV");   // a finding not looked for
                proposta.Carica();
                Action<Form> soloEdifici = f =>
                {
                    ((Button)f.Controls.Find("cmdDeselezionaTutto", true).Single()).PerformClick();
                    var elenco = (CheckedListBox)f.Controls.Find("lstDaControllare", true).Single();
                    // IndexOf matches the item's text, so if "EDI" is not in the list it returns
                    // -1 and SetItemChecked throws, failing the test here rather than at a later
                    // assert.
                    elenco.SetItemChecked(elenco.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("EDI"), true);
                    ((Button)f.Controls.Find("cmdSalva", true).Single()).PerformClick();
                };

                var griglia = new List<string>();
                arcMap.Clicca("AddInButton_ValidazioneClassi", "Seleziona classi", Dialoghi.In("Seleziona le classi da verificare", soloEdifici),
                              "Esegui controlli", "OK", Dialoghi.Chiudi(Classi, "Esegui controlli", griglia));

                // The middle column counts the classes checked out of the rule's classes. With
                // only EDI chosen, this rule checks 1 of its 8.
                Assert.Contains("Campi obbligatori | 1/8 | 0", griglia);
                Assert.Contains("Coerenza civici e accessi | 0/1 | 0", griglia);
                Assert.Contains("Coerenza fabbricati ed edifici | 1/1 | 0", griglia);
                Assert.Contains("Fonti degli edifici | 1/1 | 0", griglia);
                // The NCV finding was never looked for, so the proposal validates without
                // findings.
                Assert.Equal(StatoProposta.Validata_Localmente, proposta.Stato);
                Assert.Contains("<Nome>EDI</Nome>", File.ReadAllText(Path.Combine(proposta.Cartella, "ClassiDaVerificare.xml")));

                // the choice is the proposal's: the next run starts from it
                var etichette = new List<string>();
                // The dialog is only read and then closed, so nothing runs. The label shows the
                // choice saved in ClassiDaVerificare.xml.
                arcMap.Clicca("AddInButton_ValidazioneClassi", Dialoghi.In(Classi, f => { etichette.Add(f.Controls.Find("lblListaClassiSelezionate", true).Single().Text); f.Close(); }));
                Assert.Equal("EDI", etichette.Single());
            }
        }

        [Fact]
        public void ValidazioneClassi_UnaRegolaSenzaIlSuoDatasetInterrompeIControlliELoStatoResta()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                ((IDataset)proposta.Classi.OpenFeatureClass("ACC_PROIEZ_GPT")).Delete();
                proposta.Carica();

                List<string> visti = arcMap.Clicca("AddInButton_ValidazioneClassi", "Esegui controlli", "OK", Dialoghi.Chiudi(Classi, "Esegui controlli"));

                Assert.Contains("Errore: Problemi controlli validazione\nErrore nei parametri di input\nVerificare l'integrità del database", visti);
                // The state stays as Carica left it, so a failed run never counts as a validation.
                Assert.Equal(StatoProposta.Dati_Scaricati, proposta.Stato);
                // No error layer group is added when the run fails.
                Assert.DoesNotContain(arcMap.Layer, l => l.Name == "Validazione Classi");
                Assert.Contains(arcMap.ErroriLog, e => e.Contains("Problemi controlli validazione"));
            }
        }

        [Fact]
        public void ValidazioneStrati_NonParteSenzaStratiESInterrompeSeMancaUnoStratoDellaRegola()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap).Carica();
                // Carica returns the proposal, so StratiEdit is the folder being checked, and it
                // is still empty here.
                Assert.Contains("Impossibile avviare i controlli: Non è presente nessun file da controllare nella cartella\n" + proposta.StratiEdit + "\nProbabilmente non è stata fatta nessuna conversione da classi a strati",
                                arcMap.Clicca("AddInButton_ValidazioneStrati", "Esegui controlli", "OK", Dialoghi.Chiudi("Controlli di validità Strati", "Esegui controlli")));

                // only the nodes' layer: the rule's buildings and POSREL are missing
                foreach (string file in Directory.GetFiles(Path.Combine(proposta.Repository, "Template_Shapefile_DBTR"), "NOD.*"))
                    File.Copy(file, Path.Combine(proposta.StratiEdit, Path.GetFileName(file)));
                // The files are copied under their own names, so the layer is found by name as
                // NOD.
                List<string> visti = arcMap.Clicca("AddInButton_ValidazioneStrati", "Esegui controlli", "OK", Dialoghi.Chiudi("Controlli di validità Strati", "Esegui controlli"));

                Assert.Contains("Errore: Problemi controlli validazione\nErrore nei parametri di input\nVerificare l'integrità del database", visti);
                Assert.Equal(StatoProposta.Dati_Scaricati, proposta.Stato);
            }
        }

        [Fact]
        public void Automa_UnAvvisoFermaLaCatenaDelleElaborazioniUnaNotaSuiDatiNo()
        {
            using (var arcMap = new Sessione(sessione))
            {
                // a building whose type and use the AGVAL decoding table doesn't know: CalcolaAgval warns
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                // Type 9 and use 9 are the values the decoding table doesn't know.
                Gdb.Feature(proposta.Classi.OpenFeatureClass("EDI"), Gdb.Quadrato(60, 70, 5), "ID_E", Nuovo(), "TY_E", "EDI", "EDI_TY", 9, "EDI_USO", 9);
                proposta.Carica();

                List<string> visti = proposta.Converti();

                Assert.Contains("Errore: Sono stati rilevati degli errori che impediscono il proseguimento delle elaborazioni\nCorreggere gli errori e riavviare l'elaborazioni\n\nElaborazioni su cui sono stati trovati gli errori:\n - CalcolaAgval", visti);
                Assert.Contains("Impossibile caricare gli strati: Non è stato trovato nessun file nella cartella contenente gli strati editati", visti);
                // The warning stops the chain before AUTOMA, so no layer files are written; only
                // the log is there.
                Assert.Equal(new[] { "LogFile.txt" }, Directory.GetFiles(proposta.StratiEdit).Select(Path.GetFileName));   // AUTOMA didn't run
                Assert.DoesNotContain(arcMap.Layer, l => l.Name == "Strati");
                // Equal compares in order. EDI holds two rows here and only one has an AGVAL.
                Assert.Equal(new[] { "", "0101" }, Righe(proposta.Classi.OpenTable("EDI"), "AGVAL"));

                // a building with no cadastral building: AUTOMA notes it [W], the chain goes on
                var nota = new Proposta(arcMap);
                new Modello(nota.Classi);
                string senzaFabbricati = Nuovo();
                Gdb.Feature(nota.Classi.OpenFeatureClass("EDI"), Gdb.Quadrato(60, 70, 5), "ID_E", senzaFabbricati, "TY_E", "EDI", "EDI_TY", 2, "EDI_USO", 2);
                nota.Carica();

                visti = nota.Converti();

                Assert.Contains(visti, v => v.StartsWith("Informazione: Elaborazione terminata.\n\nATTENZIONE! Sono state rilevate avvertenze nei controlli sui dati prodotti"));
                Assert.Contains("[W] EDI " + senzaFabbricati + ": edificio senza fabbricati, posizione relativa non calcolata", File.ReadAllText(Path.Combine(nota.StratiEdit, "LogFile.txt")));
                // The layer has two buildings but POSREL has one row: the building with no
                // cadastral buildings gets no relative position.
                Assert.Equal(2, Righe((ITable)nota.Strati.OpenFeatureClass("EDI"), "ID_F").Length);
                Assert.Single(Righe(nota.Strati.OpenTable("POSREL"), "ID_F"));
                Assert.Contains(arcMap.Layer, l => l.Name == "Strati");
            }
        }

        [Fact]
        public void Automa_UnaNuovaConversioneToglieDallaMappaECancellaGliStratiPrecedentiPoiLiRifa()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                proposta.Carica().Converti();
                Gdb.Riga(proposta.Strati.OpenTable("POSREL"), "ID_F", "aggiunto a mano", "Posrel", 7);
                File.WriteAllText(Path.Combine(proposta.StratiEdit, "Note.txt"), "lasciato dall'utente");

                proposta.Converti();

                // Righe joins ID_F and Posrel with a space, so this is the hand-made row from
                // above. Its absence shows POSREL was rebuilt.
                Assert.DoesNotContain("aggiunto a mano 7", Righe(proposta.Strati.OpenTable("POSREL"), "ID_F", "Posrel"));
                // The whole folder is emptied, including files that aren't layers.
                Assert.False(File.Exists(Path.Combine(proposta.StratiEdit, "Note.txt")));
                // Single, not Contains: a duplicate would mean the old layers stayed in the map.
                Assert.Single(arcMap.Layer, l => l.Name == "Nodi");   // the map's earlier layers went before the new ones came
                Assert.Single(arcMap.Tabelle, t => t.Name == "POSREL");
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void ResaGrafica_SenzaStratiInMappaNonCalcolaNullaESegnalaLErrore()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                proposta.Carica().Converti();
                // "Yes" confirms removing the layers from the map; the files stay on disk.
                arcMap.Clicca("AddInButton_RimuoviStratiToc", "Yes");

                List<string> visti = arcMap.Clicca("AddInButton_CalcoloResaGrafica", "Avvia elaborazioni", "OK", "No");

                Assert.Contains("Errore: Sono stati rilevati degli errori che impediscono il proseguimento delle elaborazioni\nCorreggere gli errori e riavviare l'elaborazioni\n\nElaborazioni su cui sono stati trovati gli errori:\n - CalcoloRG", visti);
                // No layer in the map means the resa grafica table gets no rows.
                Assert.Empty(Righe(proposta.Strati.OpenTable("EDI_RG"), "ID_F"));
                Assert.Contains("Nessuno strato della mappa ha la tabella di resa grafica.", File.ReadAllText(Path.Combine(proposta.StratiEdit, "ResaGraficaLog.txt")));
            }
        }
    }
}
