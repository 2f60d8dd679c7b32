using System;
using System.Linq;
using System.Windows.Forms;
using DBTopo.Tests.Avvio;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;
using static DBTopo.Tests.Editing.Dialoghi;
using static DBTopo.Tests.Editing.PropostaInMappa;
using static DBTopo.Tests.GPTools.Gdb;

namespace DBTopo.Tests.Editing
{
    /// <summary>The jobs of editing the proposal's class model, each as the user runs it in ArcMap.</summary>
    [Collection("ArcMap")]
    public class LavoriTest
    {
        readonly ArcMapConAddIn sessione;

        public LavoriTest(ArcMapConAddIn sessione)
        {
            this.sessione = sessione;
        }

        /// <summary>
        /// A DBNull ID_E fails the string cast.
        /// </summary>
        internal static string Id(IRow riga) => (string)riga.get_Value(riga.Fields.FindField("ID_E"));
        /// <summary>
        /// Shape must implement IRelationalOperator for the cast to work.
        /// </summary>
        internal static bool Contiene(IFeature elemento, IGeometry forma) => ((IRelationalOperator)elemento.Shape).Contains(forma);

        /// <summary>Lets the window work (a dock fills its tree from another thread) until the condition holds.</summary>
        internal static void Attendi(Func<bool> condizione)
        {
            // Gives up after 10 seconds without failing. The assertion that follows reports the
            // timeout.
            DateTime fine = DateTime.Now.AddSeconds(10);
            while (!condizione() && DateTime.Now < fine) Application.DoEvents();
        }

        [Fact]
        public void LeRegoleDiModifica_CreanoIlCivicoDellAccessoECancellanoIFabbricatiDellEdificioConLaFineValidita()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                p.Carica("EDI", Quadrato(50, 50, 10), "ID_E", "E1", "TY_E", "EDI");
                p.Carica("FAB", Quadrato(50, 50, 10), "ID_E", "F1", "TY_E", "FAB", "EDI_ID_E", "E1");
                p.AvviaModifiche();
                var fine = new DateTime(2025, 12, 31);
                // Answers are used in dialog order: "Si" to the civic creation, the date set and
                // OK, then OK to the second end-of-validity dialog.
                using (var utente = new Dialoghi(Premi("Si"), Imposta("OK", c => ((DateTimePicker)c("dtpDataFineValidita")).Value = fine), Premi("OK")))
                {
                    IFeature accesso = null;
                    p.Modifica(() => accesso = Feature(p.Classe("ACC_GPT"), Punto(20, 20)));
                    p.Modifica(() => p.Elemento("EDI", "E1").Delete());
                    p.ArcMap.SalvaModifiche();

                    // the new access got its civic number, linked to it; the building's end of validity was asked, then proposed for its cadastral building
                    Assert.Equal(new[] { "Creazione civico", "Data fine validità", "Data fine validità" }, utente.Titoli);
                    Assert.Equal(new[] { Id(p.Classe("NCV_GPT").GetFeature(1)) + " " + Id(accesso) }, p.Righe("NCV_ACC", "NCV_ID_E", "ACC_ID_E"));
                }
                Assert.Empty(p.Righe("FAB", "ID_E"));
                // Only rows with action C are kept. EDI gets type M and FAB type A, both with the
                // date asked. The expected text comes from DateTime.ToString, so it depends on the
                // current culture.
                Assert.Equal(new[] { "EDI C M " + fine, "FAB C A " + fine }, p.Righe("OPERAZIONI_PROPOSTE", "CLASSE", "AZIONE", "TIPO", "DT_FIN_VAL").Where(r => r.Contains(" C ")));
                // saving the edits puts the proposal back to local validation, in the repository too
                Assert.Equal(2, p.NelRepository("Stato"));
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void EditorDegliAttributi_MostraLaSelezioneConLeRelazioniEScriveIlValoreCambiato()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature edificio = p.Carica("EDI", Quadrato(50, 50, 10), "ID_E", "E1", "TY_E", "EDI", "EDI_TY", (short)1, "EDI_USO", (short)1);
                p.Carica("FAB", Quadrato(70, 50, 10), "ID_E", "F1", "TY_E", "FAB", "EDI_ID_E", "E1");
                p.Carica("FONTE", Quadrato(0, 0, 100), "ID_FONTE", 7, "TIPO_FONTE", "Rilievo");
                p.CaricaRiga("ISTANZA_FONTE_AS", "ID_E", "E1", "TY_E", "EDI", "ID_FONTE", 7, "FONTE_PRIN", (short)1);
                p.AvviaModifiche();
                p.Seleziona("EDI", edificio);

                p.Comando("AddInButton_AttributeEditor").Execute();
                Assert.True(p.ArcMap.FinestraAncorabile("Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_AttributeEditor").IsVisible());
                // m_windowUI and the control fields below are private, so they are read by name.
                var dock = (Control)Campo(p.Componente("AddInDock_AttributeEditor"), "m_windowUI");
                var albero = (TreeView)Campo(dock, "twSelezione");
                Assert.Equal("Edifici (1)", albero.Nodes.Cast<TreeNode>().Single().Text);
                TreeNode nodo = albero.Nodes[0].Nodes.Cast<TreeNode>().Single();
                Assert.Equal("E1", nodo.Text);

                // the building chosen in the tree: its attributes (coded values by their names, the key read-only) and its tabs
                albero.SelectedNode = nodo;
                var griglia = (DataGridView)Campo(dock, "dgAttributi");
                // The value cell is found by the field name in column 0. Single throws if the
                // field is missing or repeated.
                Func<string, DataGridViewCell> valore = campo => griglia.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == campo).Cells[1];
                Assert.Equal("Civile", valore("EDI_TY").Value);
                Assert.True(valore("ID_E").ReadOnly);
                // Maps each tab's text to its only grid. ToDictionary throws if two tabs share a
                // text.
                var schede = ((TabControl)Campo(dock, "tcAttributi")).TabPages.Cast<TabPage>().ToDictionary(t => t.Text, t => Risposte.Controlli(t).OfType<DataGridView>().Single());
                Assert.Equal(new[] { "Attributi", "Rif. catastali", "Metadati", "Fonti", "Coll. ACI" }, schede.Keys);
                Assert.Equal("Rilievo", schede["Fonti"].Rows[0].Cells[1].Value);
                // values changed in the grids are written, and the change flagged: a coded value chosen in its combo
                griglia.CurrentCell = valore("EDI_USO");
                // BeginEdit returns false when the cell can't be edited, and the assertion catches
                // that.
                Assert.True(griglia.BeginEdit(true));
                var combo = (ComboBox)griglia.EditingControl;
                // FindStringExact returns -1 for a missing name, which leaves nothing selected.
                combo.SelectedIndex = combo.FindStringExact("Produttivo");
                griglia.EndEdit();
                schede["Rif. catastali"].Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "CT_PARTIC").Cells[1].Value = "77";
                // "2 77 3" means EDI_USO 2 (Produttivo), CT_PARTIC 77 and TP_MODIF 3, the
                // attributes-changed flag.
                Assert.Equal("2 77 3", string.Join(" ", p.Righe("EDI", "EDI_USO", "CT_PARTIC", "TP_MODIF")));

                // opened, the building shows its cadastral buildings
                nodo.Expand();
                // The dock fills child nodes on another thread and shows "Loading..." until it
                // has.
                Attendi(() => nodo.Nodes[0].Text != "Loading...");
                TreeNode fabbricati = nodo.Nodes.Cast<TreeNode>().Single();
                fabbricati.Expand();
                Attendi(() => fabbricati.Nodes[0].Text != "Loading...");
                Assert.Equal("F1", fabbricati.Nodes.Cast<TreeNode>().Single().Text);

                // while it shows, what the user selects on the map replaces it; the button hides it
                p.SelezionaNelRiquadro(72, 52, 78, 58);
                Assert.Contains("Fabbricati (1)", albero.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.DoesNotContain("Edifici (1)", albero.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // The same button that opened the dock hides it.
                p.Comando("AddInButton_AttributeEditor").Execute();
                Assert.False(p.ArcMap.FinestraAncorabile("Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_AttributeEditor").IsVisible());
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void Associa_CollegaIlCivicoSelezionatoAllAccessoCliccato()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature civico = p.Carica("NCV_GPT", Punto(20, 20), "ID_E", "N1", "TY_E", "NCV");
                p.Carica("ACC_GPT", Punto(30, 20), "ID_E", "A1", "TY_E", "ACC");
                p.AvviaModifiche();
                p.Seleziona("NCV_GPT", civico);
                using (var utente = new Dialoghi(SpuntaTuttoEPremi("OK"), Premi("OK")))
                {
                    p.Comando("AddInButton_Associa").Execute();
                    p.Clic(30, 20);
                    Assert.Equal(new[] { "Associazioni", "Associazione" }, utente.Titoli);
                }
                Assert.Equal(new[] { "N1 A1" }, p.Righe("NCV_ACC", "NCV_ID_E", "ACC_ID_E"));
                // After linking, the tool is released.
                Assert.Null(p.ArcMap.Applicazione.CurrentTool);
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void Aggregazioni_CreanoLaStradaDegliElementiLaAggiornanoQuandoCambianoESelezionanoGliElementi()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature e1 = p.Carica("EST_GLI", Linea(10, 10, 20, 10), "ID_E", "E1", "TY_E", "EST");
                IFeature e2 = p.Carica("EST_GLI", Linea(20, 10, 30, 10), "ID_E", "E2", "TY_E", "EST");
                IFeature e3 = p.Carica("EST_GLI", Linea(30, 10, 30, 20), "ID_E", "E3", "TY_E", "EST");
                p.AvviaModifiche();

                // a new road from the elements selected
                p.Seleziona("EST_GLI", e1, e2);
                using (var utente = new Dialoghi(SpuntaTuttoEPremi("OK")))
                    p.Comando("AddInButton_AggregaGeometriaNuova").Execute();
                IFeature strada = p.Classe("STR_GLI").Search(null, false).NextFeature();
                Assert.Equal(new[] { Id(strada) + " E1", Id(strada) + " E2" }, p.Righe("STR_EST", "STR_ID_E", "EST_ID_E"));
                Assert.True(Contiene(strada, e1.Shape) && Contiene(strada, e2.Shape) && !Contiene(strada, e3.Shape));

                // an element of it moved: the roads of the elements changed are computed again
                IGeometry spostato = Linea(20, 10, 25, 15, 30, 10);
                p.Modifica(() => { e2.Shape = spostato; e2.Store(); });
                using (var utente = new Dialoghi(Premi("Yes"), Premi("No")))
                {
                    p.Comando("AddInButton_AggiornaGeometrieAggregate").Execute();
                    Assert.Equal(new[] { "Info", "Info" }, utente.Titoli);
                }
                Assert.True(Contiene(p.Elemento("STR_GLI", Id(strada)), spostato));

                // the road selected, its elements are selected
                p.Seleziona("STR_GLI", strada);
                p.Comando("AddInButton_SelezionaGeometrieAggregate").Execute();
                Assert.Equal(2, p.Selezionati("EST_GLI"));
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void Split_DivideLElementoStradaleNelPuntoCliccatoConservandoLeSueRelazioni()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                p.Carica("GST_GPT", Punto(10, 10), "ID_E", "G1", "TY_E", "GST");
                p.Carica("GST_GPT", Punto(30, 10), "ID_E", "G2", "TY_E", "GST");
                IFeature linea = p.Carica("EST_GLI", Linea(10, 10, 30, 10), "ID_E", "E1", "TY_E", "EST", "EST_SEDE", (short)2, "GST_ID_E_INI", "G1", "GST_ID_E_FIN", "G2");
                p.Carica("STR_GLI", Linea(10, 10, 30, 10), "ID_E", "S1", "TY_E", "STR");
                p.CaricaRiga("STR_EST", "STR_ID_E", "S1", "EST_ID_E", "E1");
                p.CaricaRiga("ISTANZA_FONTE_AS", "ID_E", "E1", "TY_E", "EST", "ID_FONTE", 7);
                p.AvviaModifiche();
                p.Seleziona("EST_GLI", linea);
                using (var utente = new Dialoghi(Imposta("OK", c => ((ListBox)c("lstFeature")).SelectedIndex = 0)))
                {
                    p.Comando("AddInTool_Split").Execute();
                    // The split point lands at (20,10), so E1 keeps the part from 10 to 20.
                    p.Clic(20, 10.1);   // snapped onto the line
                    Assert.Equal(new[] { "Seleziona linea da conservare" }, utente.Titoli);
                }

                // the piece kept (the first) is the element, changed; the other a new element; a junction where they meet
                string nuovo = p.Righe("EST_GLI", "ID_E").Single(id => id != "E1");
                string giunzione = p.Righe("GST_GPT", "ID_E").Single(id => id != "G1" && id != "G2");
                // E1 keeps EST_SEDE 2 and its start G1, ends on the new junction, and has TP_MODIF
                // 4. The new piece runs from the junction to G2 with TP_MODIF 1. The expected rows
                // are sorted before comparing.
                Assert.Equal(new[] { $"E1 2 G1 {giunzione} 4", $"{nuovo} 2 {giunzione} G2 1" }.OrderBy(r => r), p.Righe("EST_GLI", "ID_E", "EST_SEDE", "GST_ID_E_INI", "GST_ID_E_FIN", "TP_MODIF"));
                Assert.True(Contiene(p.Elemento("EST_GLI", "E1"), Linea(10, 10, 20, 10)));
                // both pieces stay in the road and keep the element's source
                Assert.Equal(new[] { "S1 E1", "S1 " + nuovo }.OrderBy(r => r), p.Righe("STR_EST", "STR_ID_E", "EST_ID_E"));
                Assert.Equal(new[] { "E1 7", nuovo + " 7" }.OrderBy(r => r), p.Righe("ISTANZA_FONTE_AS", "ID_E", "ID_FONTE"));
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void ProiettaAccesso_ProiettaGliAccessiSelezionatiSullElementoStradale()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeature strada = p.Carica("EST_GLI", Linea(10, 10, 50, 10), "ID_E", "E1", "TY_E", "EST");
                IFeature a1 = p.Carica("ACC_GPT", Punto(20, 15), "ID_E", "A1", "TY_E", "ACC");
                IFeature a2 = p.Carica("ACC_GPT", Punto(30, 5), "ID_E", "A2", "TY_E", "ACC");
                // A2 already has a projection at (0,0). It is moved rather than added, so the
                // count stays 2.
                p.Carica("ACC_PROIEZ_GPT", Punto(0, 0), "ID_E", "A2", "TY_E", "ACC");
                p.AvviaModifiche();
                p.Seleziona("ACC_GPT", a1, a2);
                ((IFeatureSelection)p.Strato("EST_GLI")).Add(strada);

                p.Comando("AddInButton_ProiettaAccesso").Execute();

                // A1's projection is new, A2's moved: each at the road's point nearest the access
                IFeature proiezione1 = p.Elemento("ACC_PROIEZ_GPT", "A1"), proiezione2 = p.Elemento("ACC_PROIEZ_GPT", "A2");
                // Each projection is the nearest point on the line y = 10. A1 at (20,15) goes to
                // (20,10), and A2 at (30,5) goes to (30,10).
                Assert.Equal("20 10 30 10", string.Join(" ", ((IPoint)proiezione1.Shape).X, ((IPoint)proiezione1.Shape).Y, ((IPoint)proiezione2.Shape).X, ((IPoint)proiezione2.Shape).Y));
                Assert.Equal(2, p.Righe("ACC_PROIEZ_GPT", "ID_E").Length);
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void TopologiaDiMappa_CaricaLeClassiDellaTopologiaScelta()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                var topologia = (ITopologyExtension)p.ArcMap.Applicazione.FindExtensionByName("ESRI Topology Extension");
                Func<string> classi = () => string.Join(" ", ((System.Collections.IEnumerable)Campo(topologia.MapTopology, "Classi")).Cast<IDataset>().Select(d => d.Name));
                p.AvviaModifiche();

                p.ArcMap.Scegli("Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInCombo_MapTopology", "Viabilita");
                // The "Viabilita" topology has these four classes, in this order.
                Assert.Equal("EST_GLI GST_GPT ARS_GPG ARS_SUB_GPG", classi());
                Assert.Same(topologia.MapTopology, topologia.CurrentTopology);
                // the editor's template chosen: the topology of its layer, or none
                p.ArcMap.ScegliModello(p.Strato("FAB"));
                Assert.Equal("EDI FAB", classi());
                // ACC_GPT belongs to no topology, so none is current.
                p.ArcMap.ScegliModello(p.Strato("ACC_GPT"));
                Assert.Null(topologia.CurrentTopology);
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void ResaGrafica_CopiataDallElementoCliccatoEImpostataAgliElementiSelezionati()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                IFeatureLayer strato = p.StratoEdifici(out ITable resaGrafica);
                // Squares at x = 10, 20, 30, 40 for F0 to F3 (10 * i + 10). The click at (42,12)
                // below falls only within F3's.
                IFeature[] edifici = new[] { "F0", "F1", "F2", "F3" }.Select((idF, i) => Feature(strato.FeatureClass, Quadrato(10 * i + 10, 10, 5), "ID_F", idF, "ID_CV", "EDI")).ToArray();
                Riga(resaGrafica, "ID_F", "F1", "ID_CV", "EDI", "ID_SY", 101, "SCALA", 3, "ANGLE", 0.0, "TIPO_SY", 0);
                Riga(resaGrafica, "ID_F", "F3", "ID_CV", "EDI", "ID_SY", 102, "SCALA", 2, "ANGLE", 30.0, "TIPO_SY", 1);
                p.Comando("AddInButton_StartEditingStrati").Execute();

                // F3's rendering copied onto the buildings selected (the first one is the layer's feature 0); F1's kept
                p.Seleziona(strato, edifici[0], edifici[1], edifici[2]);
                // "No" leaves F1, which already has a rendering, as it is. F0 and F2, which have
                // none, take F3's.
                using (var utente = new Dialoghi(Premi("No"), Premi("OK")))
                {
                    p.Comando("AddInTool_CopiaResaGrafica").Execute();
                    p.Clic(42, 12);
                    Assert.Equal(new[] { "Info", "Info" }, utente.Titoli);
                }
                Assert.Equal(new[] { "F0 102 2 30 1", "F1 101 3 0 0", "F2 102 2 30 1", "F3 102 2 30 1" }, Pezzi.Dati.Righe(resaGrafica, "ID_F", "ID_SY", "SCALA", "ANGLE", "TIPO_SY"));

                // a rendering chosen from the symbols' list, set over the one there
                p.Seleziona(strato, edifici[3]);
                // Symbol 103 with overwrite checked. The stored row then has SCALA 3, ANGLE 0 and
                // TIPO_SY 1, not F3's previous 2 and 30.
                using (var utente = new Dialoghi(Imposta(null, c => { ((ComboBox)c("cmbSimbolo")).SelectedValue = 103; ((CheckBox)c("chkSovrascrivi")).Checked = true; ((Button)c("btnConferma")).PerformClick(); }), Premi("OK")))
                    p.Comando("AddInButton_ImpostaResaGrafica").Execute();
                Assert.Equal("F3 103 3 0 1", Pezzi.Dati.Righe(resaGrafica, "ID_F", "ID_SY", "SCALA", "ANGLE", "TIPO_SY").Last());
                Assert.Empty(p.ErroriLog);
            }
        }
    }
}
