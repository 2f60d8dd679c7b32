/*
 * Tests the add-in's editing rules against a shared ArcMap session, one test per rule. Each test
 * loads a proposal's features and rows into a PropostaInMappa, calls AvviaModifiche, and then
 * makes each change inside p.Modifica while a Dialoghi answers the add-in's dialogs in the order
 * they open. It then reads the tables back with p.Righe and compares the dialog captions that were
 * answered. Every test ends by asserting that the add-in's log holds no errors. The class is in
 * the ArcMap xUnit collection, so its tests never run in parallel with other tests of that
 * collection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DBTopo.Tests.Avvio;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;
using static DBTopo.Tests.Editing.Dialoghi;
using static DBTopo.Tests.Editing.LavoriTest;
using static DBTopo.Tests.GPTools.Gdb;

namespace DBTopo.Tests.Editing
{
    /// <summary>The rules the editing jobs rest on, and what they do when the user's choice or selection doesn't fit.</summary>
    [Collection("ArcMap")]
    public class RegoleTest
    {
        /// <summary>
        /// Injected by the ArcMap collection, so every test in the class works in the same session
        /// object and must leave it usable for the next.
        /// </summary>
        readonly ArcMapConAddIn sessione;

        public RegoleTest(ArcMapConAddIn sessione)
        {
            this.sessione = sessione;
        }

        /// <summary>
        /// Builds two buildings, then two accesses, then a road element, each in its own Modifica,
        /// and checks what the add-in adds around each one.
        /// </summary>
        [Fact]
        public void Creazione_ChiedeIDipendentiOpzionaliRiusaCiviciEGiunzioniCheCiSono()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                p.Carica("NCV_GPT", Punto(40, 40), "ID_E", "N1", "TY_E", "NCV");
                p.Carica("GST_GPT", Punto(10, 10), "ID_E", "G1", "TY_E", "GST");
                p.AvviaModifiche();
                IFeature edificio = null, accesso = null, accessoAlCivico = null, elemento = null;
                // The answers are used in the order the dialogs open: No to the first building's
                // confirmation, Yes to the second's, and No to Creazione civico. That is why FAB
                // ends up with a row for the second building only.
                using (var utente = new Dialoghi(Premi("No"), Premi("Yes"), Premi("No")))
                {
                    p.Modifica(() => Feature(p.Classe("EDI"), Quadrato(10, 50, 5)));
                    p.Modifica(() => edificio = Feature(p.Classe("EDI"), Quadrato(30, 50, 5)));
                    p.Modifica(() => accesso = Feature(p.Classe("ACC_GPT"), Punto(20, 20)));
                    // Placed 0.05 away from civic N1 at (40 40). The expected rows show this
                    // access linked to N1 and no new civic number made, unlike the access at (20
                    // 20).
                    p.Modifica(() => accessoAlCivico = Feature(p.Classe("ACC_GPT"), Punto(40.05, 40)));
                    // Runs from G1 at (10 10) to (30 10), where nothing was loaded, so the end
                    // junction must be one the add-in creates.
                    p.Modifica(() => elemento = Feature(p.Classe("EST_GLI"), Linea(10, 10, 30, 10)));
                    Assert.Equal(new[] { "Conferma creazione", "Conferma creazione", "Creazione civico" }, utente.Titoli);
                }
                // the optional cadastral building only when confirmed, over its building
                Assert.Equal(new[] { Id(edificio) }, p.Righe("FAB", "EDI_ID_E"));
                // FAB holds a single feature after the test, so the first feature of an unfiltered
                // search is the one made for the second building.
                Assert.True(Contiene(p.Classe("FAB").Search(null, false).NextFeature(), edificio.Shape));
                // an access without its civic number is marked so; one on a civic number is linked to it
                Assert.Equal("2", p.Righe("ACC_GPT", "ID_E", "PR_CIV").Single(r => r.StartsWith(Id(accesso))).Split(' ')[1]);
                Assert.Equal(new[] { "N1" }, p.Righe("NCV_GPT", "ID_E"));
                Assert.Equal(new[] { "N1 " + Id(accessoAlCivico) }, p.Righe("NCV_ACC", "NCV_ID_E", "ACC_ID_E"));
                // the road element starts on the junction there and ends on a new one
                string nuova = p.Righe("GST_GPT", "ID_E").Single(id => id != "G1");
                Assert.Equal(new[] { "G1 " + nuova }, p.Righe("EST_GLI", "GST_ID_E_INI", "GST_ID_E_FIN"));
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// Loads an access with its projection, link rows and source row, plus two areas with one
        /// and two sub-areas, then deletes A1, R1 and one sub-area on its own.
        /// </summary>
        [Fact]
        public void Cancellazione_CancellaDipendentiCollegamentiEFontiEAggiornaIlPadre()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                p.Carica("ACC_GPT", Punto(20, 20), "ID_E", "A1", "TY_E", "ACC");
                p.Carica("ACC_PROIEZ_GPT", Punto(20, 10), "ID_E", "A1", "TY_E", "ACC");
                p.Carica("NCV_GPT", Punto(20, 21), "ID_E", "N1", "TY_E", "NCV");
                p.CaricaRiga("NCV_ACC", "NCV_ID_E", "N1", "ACC_ID_E", "A1");
                // A9 has no feature, so this link belongs to N1 alone and must survive A1's
                // deletion, as the remaining N1 A9 row shows.
                p.CaricaRiga("NCV_ACC", "NCV_ID_E", "N1", "ACC_ID_E", "A9");
                // A source row keyed by the access's ID_E and TY_E; the check that
                // ISTANZA_FONTE_AS ends empty shows it goes with A1.
                p.CaricaRiga("ISTANZA_FONTE_AS", "ID_E", "A1", "TY_E", "ACC", "ID_FONTE", 7);
                p.Carica("ARS_GPG", Quadrato(50, 50, 10), "ID_E", "R1", "TY_E", "ARS");
                p.Carica("ARS_SUB_GPG", Quadrato(50, 50, 5), "ID_E", "R1", "TY_E", "ARS");
                p.Carica("ARS_GPG", Quadrato(70, 50, 10), "ID_E", "R2", "TY_E", "ARS");
                p.Carica("ARS_SUB_GPG", Quadrato(70, 50, 5), "ID_E", "R2", "TY_E", "ARS");
                p.Carica("ARS_SUB_GPG", Quadrato(75, 55, 5), "ID_E", "R2", "TY_E", "ARS");
                p.AvviaModifiche();
                using (var utente = new Dialoghi(Premi("OK"), Premi("OK")))
                {
                    // Only ACC_GPT and ARS_GPG deletions are answered, so the two OK answers go to
                    // these two deletions and none goes to the sub-area.
                    p.Modifica(() => p.Elemento("ACC_GPT", "A1").Delete());
                    p.Modifica(() => p.Elemento("ARS_GPG", "R1").Delete());
                    // The sub-area is taken by OID. The check that exactly one R2 row remains in
                    // ARS_SUB_GPG relies on OID 3 being one of R2's two sub-areas, while R1's
                    // sub-area goes with R1.
                    p.Modifica(() => p.Classe("ARS_SUB_GPG").GetFeature(3).Delete());
                    // the end of validity is asked for the principal classes only
                    Assert.Equal(new[] { "Data fine validità", "Data fine validità" }, utente.Titoli);
                }
                Assert.Empty(p.Righe("ACC_PROIEZ_GPT", "ID_E"));
                Assert.Equal(new[] { "N1 A9" }, p.Righe("NCV_ACC", "NCV_ID_E", "ACC_ID_E"));
                Assert.Empty(p.Righe("ISTANZA_FONTE_AS", "ID_E"));
                Assert.Equal(new[] { "R2" }, p.Righe("ARS_SUB_GPG", "ID_E"));
                // a sub-area deleted alone dates its area's change
                Assert.NotEqual(DBNull.Value, p.Elemento("ARS_GPG", "R2").get_Value(p.Classe("ARS_GPG").FindField("DT_MODIF")));
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// A building made across the zone, a road line made across it, and a loaded building moved
        /// across it. The captions show a warning for both buildings and only a creation prompt for
        /// the road.
        /// </summary>
        [Fact]
        public void ZonaDiAggiornamento_AvvisaDiCiòCheEsceESegnaLOperazione_NonPerGliAggregatiDiUnaClassePrincipale()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature dentro = p.Carica("EDI", Quadrato(50, 50, 10), "ID_E", "E1", "TY_E", "EDI");
                p.AvviaModifiche();
                // OK to the first warning, No to the road's Conferma creazione, and OK to the
                // warning for the moved building.
                using (var utente = new Dialoghi(Premi("OK"), Premi("No"), Premi("OK")))
                {
                    p.Modifica(() => Feature(p.Classe("EDI"), Quadrato(95, 95, 10)));
                    p.Modifica(() => Feature(p.Classe("STR_GLI"), Linea(90, 10, 120, 10)));
                    p.Modifica(() => { dentro.Shape = Quadrato(-5, 50, 10); dentro.Store(); });
                    Assert.Equal(new[] { "Errore di editing", "Conferma creazione", "Errore di editing" }, utente.Titoli);
                }
                Assert.Equal(new[] { "EDI I 1", "EDI M 1", "STR_GLI I 0" }, p.Righe("OPERAZIONI_PROPOSTE", "CLASSE", "AZIONE", "ESTERNA"));
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// Changes three loaded buildings and one new one, then reads TP_MODIF to show how each
        /// kind of store adds to the flag.
        /// </summary>
        [Fact]
        public void FlagDiModifica_SommaForma_EAttributiMaLasciaQuelloDiCreazione()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                p.Carica("EDI", Quadrato(10, 50, 5), "ID_E", "E1", "TY_E", "EDI");
                p.Carica("EDI", Quadrato(20, 50, 5), "ID_E", "E2", "TY_E", "EDI");
                p.Carica("EDI", Quadrato(30, 50, 5), "ID_E", "E3", "TY_E", "EDI");
                p.AvviaModifiche();
                // Sets EDI_USO and stores in one call, so each Modifica below holds exactly one
                // store.
                Action<IFeature, object> uso = (e, valore) => { e.set_Value(e.Fields.FindField("EDI_USO"), valore); e.Store(); };
                Action<IFeature, IGeometry> sposta = (e, forma) => { e.Shape = forma; e.Store(); };
                IFeature nuovo = null;
                // The only answer is No, given to the creation prompt of the new building, so no
                // optional cadastral building is added.
                using (new Dialoghi(Premi("No")))
                {
                    p.Modifica(() => uso(p.Elemento("EDI", "E1"), (short)1));
                    p.Modifica(() => sposta(p.Elemento("EDI", "E1"), Quadrato(10, 60, 5)));
                    p.Modifica(() => sposta(p.Elemento("EDI", "E2"), Quadrato(20, 60, 5)));
                    // Stores E3 without changing anything, which must leave its TP_MODIF empty.
                    p.Modifica(() => p.Elemento("EDI", "E3").Store());
                    p.Modifica(() => nuovo = Feature(p.Classe("EDI"), Quadrato(40, 50, 5)));
                    p.Modifica(() => uso(nuovo, (short)2));
                }
                // attributes 3, then shape too 4, shape 2; a store that changes nothing leaves it; a new element stays 1
                Assert.Equal(new[] { "E1 4", "E2 2", "E3 ", Id(nuovo) + " 1" }.OrderBy(r => r), p.Righe("EDI", "ID_E", "TP_MODIF"));
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// Deletes a building, a loaded FAB, a FAB made in this session and a FAB with no ID_E,
        /// with the proposal holding a default end of validity for buildings only.
        /// </summary>
        [Fact]
        public void FineValidità_DaiValoriDellaPropostaOChiestaEAnnullabile_MaiPerUnElementoNuovo()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                p.Carica("EDI", Quadrato(10, 50, 5), "ID_E", "E1", "TY_E", "EDI");
                p.Carica("FAB", Quadrato(30, 50, 5), "ID_E", "F1", "TY_E", "FAB");
                IFeature senzaId = p.Carica("FAB", Quadrato(70, 50, 5), "TY_E", "FAB");
                // the proposal's default values (as its properties dock saves them): the buildings' end of validity
                object proposta = p.PropostaCorrente;
                // The default-value type is found by reflection in the assembly of the proposal's
                // own class. An instance is set for DT_FIN_VAL with the text given below and saved
                // for EDI through SalvaSingoloValoreDefaultProposta, before editing starts.
                object valore = Activator.CreateInstance(proposta.GetType().Assembly.GetType("LANRATEC.DBTopo.EditorArcGIS.Utils.ValoreDefaultCampo"));
                valore.GetType().GetProperty("NomeCampo").SetValue(valore, "DT_FIN_VAL");
                valore.GetType().GetProperty("Valore").SetValue(valore, "30/06/2025");
                proposta.GetType().GetMethod("SalvaSingoloValoreDefaultProposta").Invoke(proposta, new[] { "EDI", valore });
                p.AvviaModifiche();
                string nuovo = null;
                // Both answers cancel. They go to the deletion of F1 and of the FAB with no ID_E.
                // The EDI deletion takes the saved default, and the new FAB is never asked about.
                using (var utente = new Dialoghi(Premi("Annulla"), Premi("Annulla")))
                {
                    p.Modifica(() => p.Elemento("EDI", "E1").Delete());
                    p.Modifica(() => p.Elemento("FAB", "F1").Delete());
                    p.Modifica(() => nuovo = Id(Feature(p.Classe("FAB"), Quadrato(50, 50, 5))));
                    p.Modifica(() => p.Elemento("FAB", nuovo).Delete());
                    // an element with no ID_E is asked for too
                    p.Modifica(() => p.Classe("FAB").GetFeature(senzaId.OID).Delete());
                    Assert.Equal(new[] { "Data fine validità", "Data fine validità" }, utente.Titoli);
                }
                // Only rows whose AZIONE is C are kept, with their last two characters cut off. E1
                // carries the default date, F1 and the element with no ID_E have an empty date
                // after Annulla, and the row for the element with no ID_E is just a space.
                Assert.Equal(new[] { "E1 " + new DateTime(2025, 6, 30), "F1 ", nuovo + " ", " " }.OrderBy(r => r),
                             p.Righe("OPERAZIONI_PROPOSTE", "ID_E", "DT_FIN_VAL", "AZIONE").Where(r => r.EndsWith(" C")).Select(r => r.Substring(0, r.Length - 2)));
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// Runs the Associa command twice from a selected feature and once with a click on empty
        /// map, checking each time which dialogs open and what rows it writes.
        /// </summary>
        [Fact]
        public void Associa_NonDuplicaIlCollegamentoEChiedeQualeRelazioneQuandoSonoPiù()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature civico = p.Carica("NCV_GPT", Punto(20, 20), "ID_E", "N1", "TY_E", "NCV");
                p.Carica("ACC_GPT", Punto(30, 20), "ID_E", "A1", "TY_E", "ACC");
                p.CaricaRiga("NCV_ACC", "NCV_ID_E", "N1", "ACC_ID_E", "A1");
                p.Carica("GST_GPT", Punto(10, 10), "ID_E", "G1", "TY_E", "GST");
                IFeature elemento = p.Carica("EST_GLI", Linea(10, 10, 30, 10), "ID_E", "E1", "TY_E", "EST");
                p.AvviaModifiche();

                // the civic number and the access already linked: nothing is added
                p.Seleziona("NCV_GPT", civico);
                // The first answer goes to the Associazioni dialog and the second to Associazione,
                // as the captions checked below show.
                using (var utente = new Dialoghi(SpuntaTuttoEPremi("OK"), Premi("OK")))
                {
                    p.Comando("AddInButton_Associa").Execute();
                    // Clicks where A1 lies. N1 and A1 are already in NCV_ACC, so the link table
                    // must still hold that single row.
                    p.Clic(30, 20);
                    Assert.Equal(new[] { "Associazioni", "Associazione" }, utente.Titoli);
                }
                Assert.Equal(new[] { "N1 A1" }, p.Righe("NCV_ACC", "NCV_ID_E", "ACC_ID_E"));

                // a junction relates to a road element as its start and as its end: the user is asked which, and can give up
                p.Seleziona("EST_GLI", elemento);
                // Annulla goes to the Relazioni dialog, which asks the user to choose between the
                // element's start and end. After that, Associazione is still shown and answered
                // OK.
                using (var utente = new Dialoghi(SpuntaTuttoEPremi("OK"), Premi("Annulla"), Premi("OK")))
                {
                    p.Comando("AddInButton_Associa").Execute();
                    p.Clic(10, 10);
                    Assert.Equal(new[] { "Associazioni", "Relazioni", "Associazione" }, utente.Titoli);
                }
                // E1 is followed by two spaces because both junction fields are still empty after
                // the user gave up.
                Assert.Equal(new[] { "E1  " }, p.Righe("EST_GLI", "ID_E", "GST_ID_E_INI", "GST_ID_E_FIN"));

                // a click on nothing related: told, and the tool stays
                using (var utente = new Dialoghi(Premi("OK")))
                {
                    p.Comando("AddInButton_Associa").Execute();
                    // Nothing was loaded at (60 60). The only dialog shown is Attenzione.
                    p.Clic(60, 60);
                    Assert.Equal(new[] { "Attenzione" }, utente.Titoli);
                }
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// Splits E1 at its middle and cancels the choice of which part to keep.
        /// </summary>
        [Fact]
        public void Split_AnnullataLaSceltaDellaLineaNonCambiaNulla()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature linea = p.Carica("EST_GLI", Linea(10, 10, 30, 10), "ID_E", "E1", "TY_E", "EST");
                p.AvviaModifiche();
                p.Seleziona("EST_GLI", linea);
                using (var utente = new Dialoghi(Premi("Annulla")))
                {
                    p.Comando("AddInTool_Split").Execute();
                    // Clicks at (20 10), halfway along E1 from (10 10) to (30 10).
                    p.Clic(20, 10);
                    Assert.Equal(new[] { "Seleziona linea da conservare" }, utente.Titoli);
                }
                // After the cancel, E1 is still a single row with its whole shape, and no junction
                // was created at the cut.
                Assert.Equal(new[] { "E1" }, p.Righe("EST_GLI", "ID_E"));
                Assert.True(Contiene(p.Elemento("EST_GLI", "E1"), Linea(10, 10, 30, 10)));
                Assert.Empty(p.Righe("GST_GPT", "ID_E"));
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// S1 starts with E1's shape and is linked to E1 and E2. E3 rises from (30 10) and is not
        /// linked.
        /// </summary>
        [Fact]
        public void AggregatoEsistente_RicalcolatoDaiSuoiElementiODaiSelezionatiSeMantenuti()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature e1 = p.Carica("EST_GLI", Linea(10, 10, 20, 10), "ID_E", "E1", "TY_E", "EST");
                IFeature e2 = p.Carica("EST_GLI", Linea(20, 10, 30, 10), "ID_E", "E2", "TY_E", "EST");
                IFeature e3 = p.Carica("EST_GLI", Linea(30, 10, 30, 20), "ID_E", "E3", "TY_E", "EST");
                IFeature strada = p.Carica("STR_GLI", Linea(10, 10, 20, 10), "ID_E", "S1", "TY_E", "STR");
                p.CaricaRiga("STR_EST", "STR_ID_E", "S1", "EST_ID_E", "E1");
                p.CaricaRiga("STR_EST", "STR_ID_E", "S1", "EST_ID_E", "E2");
                p.AvviaModifiche();

                // from the elements linked to it, once the user confirms them
                p.Seleziona("STR_GLI", strada);
                // Two answers, both checked below: the first goes to the list of linked elements
                // and Yes to the confirmation. The recomputed S1 must then contain E2's shape.
                using (var utente = new Dialoghi(SpuntaTuttoEPremi("OK"), Premi("Yes")))
                    p.Comando("AddInButton_AggregaGeometriaEsistente").Execute();
                Assert.True(Contiene(p.Elemento("STR_GLI", "S1"), e2.Shape));

                // from the elements the user selected with it, which become its elements
                p.Seleziona("STR_GLI", strada);
                ((IFeatureSelection)p.Strato("EST_GLI")).Add(e3);
                // Ticks chkMantieni and the first item of lvAggregazioni before pressing OK. The
                // link table then holds only S1 E3, and S1's shape contains E3 but no longer E1.
                using (var utente = new Dialoghi(Imposta("OK", c => { ((CheckBox)c("chkMantieni")).Checked = true; ((ListView)c("lvAggregazioni")).Items[0].Checked = true; })))
                    p.Comando("AddInButton_AggregaGeometriaEsistente").Execute();
                Assert.Equal(new[] { "S1 E3" }, p.Righe("STR_EST", "STR_ID_E", "EST_ID_E"));
                Assert.True(Contiene(p.Elemento("STR_GLI", "S1"), e3.Shape) && !Contiene(p.Elemento("STR_GLI", "S1"), e1.Shape));
                Assert.Empty(p.ErroriLog);
            }
        }

        /// <summary>
        /// Runs four commands with selections that don't fit them and checks that each one only
        /// shows a dialog.
        /// </summary>
        [Fact]
        public void SelezioneNonAdatta_AvvisaENonCambiaNulla()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature e1 = p.Carica("EST_GLI", Linea(10, 10, 20, 10), "ID_E", "E1", "TY_E", "EST");
                IFeature e2 = p.Carica("EST_GLI", Linea(20, 10, 30, 10), "ID_E", "E2", "TY_E", "EST");
                IFeature s1 = p.Carica("STR_GLI", Linea(10, 10, 20, 10), "ID_E", "S1", "TY_E", "STR");
                IFeature s2 = p.Carica("STR_GLI", Linea(20, 10, 30, 10), "ID_E", "S2", "TY_E", "STR");
                IFeature accesso = p.Carica("ACC_GPT", Punto(20, 15), "ID_E", "A1", "TY_E", "ACC");
                p.AvviaModifiche();
                // The six answers go, in order, to the six captions checked at the end of the
                // block. The last of these captions is empty.
                using (var utente = new Dialoghi(Premi("OK"), Premi("OK"), SpuntaTuttoEPremi("OK"), Premi("OK"), Premi("Yes"), Premi("OK")))
                {
                    // Associa with nothing selected lets itself go
                    p.Mappa.ClearSelection();
                    p.Comando("AddInButton_Associa").Execute();
                    // With nothing selected, Associa leaves ArcMap with no current tool.
                    Assert.Null(p.ArcMap.Applicazione.CurrentTool);
                    // an access projected onto two road elements
                    p.Seleziona("ACC_GPT", accesso);
                    foreach (IFeature e in new[] { e1, e2 }) ((IFeatureSelection)p.Strato("EST_GLI")).Add(e);
                    // One access with two road elements selected: no projection is written, as the
                    // empty ACC_PROIEZ_GPT shows.
                    p.Comando("AddInButton_ProiettaAccesso").Execute();
                    // two roads to update at once
                    p.Seleziona("STR_GLI", s1, s2);
                    // Two roads are selected at once, so the existing aggregate geometry is not
                    // recomputed.
                    p.Comando("AddInButton_AggregaGeometriaEsistente").Execute();
                    // roads updated when no element of a road was changed
                    p.Comando("AddInButton_AggiornaGeometrieAggregate").Execute();
                    Assert.Equal(new[] { "Editor DB Topografico", "Proiezione Accessi", "Aggregazioni", "Attenzione", "Info", "" }, utente.Titoli);
                }
                Assert.Empty(p.Righe("ACC_PROIEZ_GPT", "ID_E"));
                // S1 still has the shape it was loaded with after both aggregate commands.
                Assert.True(Contiene(p.Elemento("STR_GLI", "S1"), Linea(10, 10, 20, 10)));
                Assert.Empty(p.ErroriLog);
            }
        }
    }
}
