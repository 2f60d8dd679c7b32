using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Xunit;
using static DBTopo.Tests.ACI.RicercaAttiTest;

namespace DBTopo.Tests.ACI
{
    /// <summary>
    /// The ACI jobs in ArcMap's stand-in with the add-in's package: search and load an act, import its
    /// buildings into the proposal, send the proposal's geometries to ACI.
    /// </summary>
    public class LavoriAciTest
    {
        const string Id = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_";

        static LavoriAciTest() { AddInDeiTest.Registra(); }

        /// <summary>ArcMap with the add-in, the services on their port, a local repository of its own.</summary>
        sealed class Banco : IDisposable
        {
            public readonly ServiziAci Servizi = new ServiziAci();
            public readonly ArcMap.Ospite Host = new ArcMap.Ospite();

            public Banco()
            {
                NuovoProcesso();
                Host.CaricaPacchetto(Path.Combine(ServiziAci.Installazione, "bin", "LANRATEC.DBTopo.EditorArcGIS.esriAddIn"));
                Assert.DoesNotContain(Host.Errori, e => e.Contains("ACI"));
                Servizi.PuntaServizi();
            }

            public IMap Mappa => ((IMxDocument)Host.Applicazione.Document).FocusMap;
            public IEditor Editor => (IEditor)Host.Applicazione.FindExtensionByName("ESRI Object Editor");

            /// <summary>A proposal of the model's classes, current in the extension, its classes in the map.</summary>
            public IFeatureWorkspace Proposta()
            {
                var proposta = new PropostaAggiornamento { Id = "PROP-1", Nome = "Prova" };
                Directory.CreateDirectory(Path.GetDirectoryName(proposta.PathMdbClassiEdit));
                File.Copy(Path.Combine(ServiziAci.Installazione, "LocalRepository", "Template_Classi.mdb"), proposta.PathMdbClassiEdit);
                var classi = (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(proposta.PathMdbClassiEdit, 0);
                foreach (string nome in new[] { "NCV_GPT", "EDI", "FAB" })
                    Mappa.AddLayer(new FeatureLayerClass { FeatureClass = classi.OpenFeatureClass(nome), Name = nome });
                AddIn.FromID<AddInExtension_EditorDBTopo>(Id + "AddInExtension_EditorDBTopo").PropostaCorrente = proposta;
                return classi;
            }

            /// <summary>
            /// Each ArcMap is a process of its own, the add-in's assembly one for the tests' process: what
            /// the add-in keeps for its process starts anew (the application it found, the ACI buttons'
            /// configuration), for this ArcMap and for the next.
            /// </summary>
            static void NuovoProcesso()
            {
                const BindingFlags statico = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                typeof(AddInExtension_EditorDBTopo).Assembly.GetType("LANRATEC.DBTopo.EditorArcGIS.ArcMap").GetField("s_app", statico).SetValue(null, null);
                foreach (Type bottone in new[] { typeof(AddInButton_RicercaAtti), typeof(AddInButton_ImportACI), typeof(AddInButton_ExportGeometrieACI) })
                    bottone.GetField("configACI", statico).SetValue(null, new ConfigurazioneACI());
            }

            public void Dispose()
            {
                Host.Dispose();
                NuovoProcesso();
                Servizi.Dispose();
            }
        }

        static ICommandItem Abilitato(Banco banco, string bottone)
        {
            ICommandItem comando = banco.Host.Comando(Id + bottone);
            Assert.True(((ICommand)comando).Enabled, bottone + " disabilitato");
            return comando;
        }

        static string Wkt(IFeature feature) => UiUtils.ConvertGeometryToWKT(feature.ShapeCopy);

        static List<IFeature> Features(IFeatureClass classe)
        {
            var features = new List<IFeature>();
            IFeatureCursor cursor = classe.Search(null, false);
            for (IFeature f = cursor.NextFeature(); f != null; f = cursor.NextFeature()) features.Add(f);
            return features;
        }

        static object Valore(IFeature feature, string campo) => feature.get_Value(feature.Fields.FindField(campo));

        [Fact]
        public void RicercaAtti_CaricaLAttoSceltoInMappa()
        {
            using (var banco = new Banco())
            {
                Abilitato(banco, "AddInButton_RicercaAttiACI").Execute();
                frmRicercaAtti form = Application.OpenForms.OfType<frmRicercaAtti>().Single();
                try
                {
                    Assert.Empty(Cerca(form, new DateTime(2015, 1, 1)));
                    Campo<DataGridView>(form, "viewAtto").Rows[0].Cells[0].Value = true;
                    using (var risposte = new Risposte())
                    {
                        Campo<System.Windows.Forms.Button>(form, "caricaBtn").PerformClick();
                        Assert.Equal(new[] { "Info Caricamento" }, risposte.Titoli);
                    }
                }
                finally
                {
                    form.Close();
                }

                var gruppo = (ICompositeLayer)banco.Mappa.get_Layer(0);
                Assert.Equal("ACI", ((ILayer)gruppo).Name);
                var atto = (ICompositeLayer)gruppo.get_Layer(0);
                Assert.Equal("Atto 2015/42", ((ILayer)atto).Name);
                Assert.Equal(new[] { "Civico", "Edificio", "Lotto" }, Enumerable.Range(0, atto.Count).Select(i => atto.get_Layer(i).Name));
                IFeature civico = Features(((IFeatureLayer)atto.get_Layer(0)).FeatureClass).Single();
                Assert.Equal(new object[] { "5001", "12", "A", "7001", "Creazione", "false", "POINT (514010 5034010)" },
                    new[] { "IdImmobile", "Numero", "Esponente", "IdVia", "Azione", "Import" }.Select(c => Valore(civico, c)).Concat(new[] { Wkt(civico) }));
                IFeature lotto = Features(((IFeatureLayer)atto.get_Layer(2)).FeatureClass).Single();
                Assert.Equal(new object[] { "Cancellazione", new DateTime(2015, 3, 7) }, new[] { Valore(lotto, "Azione"), Valore(lotto, "DataCessazione") });
                Assert.True(Directory.Exists(Path.Combine(banco.Servizi.Repository, "DatiACI", "Atto_42_2015.gdb")));
            }
        }

        static IFeature Nuova(IFeatureClass classe, string wkt, params object[] campiValori)
        {
            IFeature feature = classe.CreateFeature();
            feature.Shape = UiUtils.ConvertWKTToGeometry(wkt);
            for (int i = 0; i < campiValori.Length; i += 2) feature.set_Value(classe.FindField((string)campiValori[i]), campiValori[i + 1]);
            feature.Store();
            return feature;
        }

        const string Quadrato = "POLYGON ((514000 5034000, 514020 5034000, 514020 5034020, 514000 5034020, 514000 5034000))";

        [Fact]
        public void ImportACI_CreaModificaECancellaNellaPropostaGliOggettiDegliImmobiliDellAtto()
        {
            using (var banco = new Banco())
            {
                // the act as the search loads it: a civic number made, a building changed (to join by
                // the search around it), a lot ceased whose object ACI knows
                var categorie = new Dictionary<string, List<EntitaAci>>
                {
                    { "Civico", new List<EntitaAci> { new Civico { idEntita = 5001, Azione = 1, UUID = "", Numero = "12", Esponente = "A", GeometriaWKT = "POINT (514010 5034010)" } } },
                    { "Edificio", new List<EntitaAci> { new Edificio { idEntita = 6001, Azione = 0, UUID = "", TipoEdificio = "Residenziale", GeometriaWKT = Quadrato } } },
                    { "Lotto", new List<EntitaAci> { new Lotto { idEntita = 8001, Azione = -1, UUID = "FAB-1", GeometriaWKT = Quadrato } } },
                };
                foreach (EntitaAci e in categorie.Values.SelectMany(l => l)) { e.idEnte = "000001"; e.idAtto = "2015/42"; e.Immobile = e.GetType().Name; e.SistemaRiferimento = "EPSG:32632"; }
                string datiAci = Path.Combine(banco.Servizi.Repository, "DatiACI");
                Directory.CreateDirectory(datiAci);
                AddInButton_RicercaAtti.CaricaEntita(categorie, new Atto { Numero = "42", Anno = "2015", IdEnte = "000001" }, false, datiAci, "Atto_42_2015.gdb");

                IFeatureWorkspace classi = banco.Proposta();
                Nuova(classi.OpenFeatureClass("EDI"), "POLYGON ((514001 5034001, 514019 5034001, 514019 5034019, 514001 5034019, 514001 5034001))", "ID_E", "EDI-1", "EDI_TY", (short)0);
                Nuova(classi.OpenFeatureClass("FAB"), Quadrato, "ID_E", "FAB-1");
                banco.Editor.StartEditing((IWorkspace)classi);

                Abilitato(banco, "AddInButton_ImportACI").Execute();
                Assert.True(banco.Host.FinestraAncorabile(Id + "AddInDock_ImportACI").IsVisible());
                var dock = Campo<AddInDock_ImportACI>(AddIn.FromID<AddInDock_ImportACI.AddinImpl>(Id + "AddInDock_ImportACI"), "m_windowUI");
                DataGridView griglia = Campo<DataGridView>(dock, "viewElementi");
                Assert.Equal(new[] { "Civico Creazione", "Edificio Modifica", "Lotto Cancellazione" },
                    griglia.Rows.Cast<DataGridViewRow>().Select(r => (ElementoImportACI)r.DataBoundItem).Select(e => e.TipoImmobile + " " + e.Azione));

                // the building joined to the proposal's building found within 5 metres
                griglia.Rows[1].Selected = true;
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    frmBuffer buffer = Application.OpenForms.OfType<frmBuffer>().FirstOrDefault(f => f.Visible);
                    if (buffer == null) return;
                    timer.Stop();
                    Campo<TextBox>(buffer, "distanzaTxt").Text = "5";
                    Campo<System.Windows.Forms.Button>(buffer, "ricercaBtn").PerformClick();
                    Campo<DataGridView>(buffer, "viewRicerca").Rows[0].Selected = true;
                    Campo<System.Windows.Forms.Button>(buffer, "associaBtn").PerformClick();
                };
                timer.Start();
                Campo<System.Windows.Forms.Button>(dock, "associaBtn").PerformClick();
                timer.Dispose();
                Assert.Equal("EDI-1", ((ElementoImportACI)griglia.Rows[1].DataBoundItem).UUID);

                griglia.SelectAll();
                using (var risposte = new Risposte())
                {
                    Campo<System.Windows.Forms.Button>(dock, "importaBtn").PerformClick();
                    Assert.Equal(new[] { "Importazione ACI" }, risposte.Titoli);
                }
                banco.Editor.StopEditing(true);

                IFeature civico = Features(classi.OpenFeatureClass("NCV_GPT")).Single();
                Assert.Equal(new object[] { 12, "A", 5001, "POINT (514010 5034010)" },
                    new[] { Valore(civico, "NUMERO"), Valore(civico, "ESPONENTE"), Valore(civico, "ACI_ID"), Wkt(civico) });
                IFeature edificio = Features(classi.OpenFeatureClass("EDI")).Single();
                Assert.Equal(new object[] { 6001, Quadrato }, new[] { Valore(edificio, "ACI_ID"), Wkt(edificio) });
                Assert.Empty(Features(classi.OpenFeatureClass("FAB")));
                // the act's buildings imported into the proposal, each with its object
                var atto = (IFeatureWorkspace)new FileGDBWorkspaceFactoryClass().OpenFromFile(Path.Combine(datiAci, "Atto_42_2015.gdb"), 0);
                Assert.Equal(new[] { "true PROP-1 " + Valore(civico, "ID_E"), "true PROP-1 EDI-1", "true PROP-1 FAB-1" },
                    new[] { "Civico", "Edificio", "Lotto" }.Select(c => Features(atto.OpenFeatureClass(c)).Single())
                        .Select(f => Valore(f, "Import") + " " + Valore(f, "IDProposta") + " " + Valore(f, "UUID")));
            }
        }

        [Fact]
        public void ExportGeometrieACI_InviaAdACILaGeometriaDellOggettoCollegato()
        {
            using (var banco = new Banco())
            {
                IFeatureWorkspace classi = banco.Proposta();
                const string ampliato = "POLYGON ((514000 5034000, 514030 5034000, 514030 5034020, 514000 5034020, 514000 5034000))";
                Nuova(classi.OpenFeatureClass("EDI"), ampliato, "ID_E", "EDI-1", "ACI_ID", 6001);
                Nuova(classi.OpenFeatureClass("EDI"), Quadrato, "ID_E", "EDI-2");

                Abilitato(banco, "AddInButton_ExportGeometrieACI").Execute();
                var dock = Campo<AddInDock_ExportACI>(AddIn.FromID<AddInDock_ExportACI.AddinImpl>(Id + "AddInDock_ExportACI"), "m_windowUI");
                DataGridView griglia = Campo<DataGridView>(dock, "viewElementi");
                ElementoExportACI elemento = (ElementoExportACI)griglia.Rows.Cast<DataGridViewRow>().Single().DataBoundItem;
                Assert.Equal("Edificio 6001 EDI-1", elemento.TipoImmobile + " " + elemento.IdImmobile + " " + elemento.UUID);

                griglia.SelectAll();
                using (var risposte = new Risposte())
                {
                    Campo<System.Windows.Forms.Button>(dock, "inviaBtn").PerformClick();
                    Assert.Equal(new[] { "Aggiornamento geometrie ACI" }, risposte.Titoli);
                }
                XElement edificio = banco.Servizi.Atti.Elements("Edificio").Single(e => (string)e.Attribute("id") == "6001");
                Assert.Equal(new[] { ampliato, "EPSG:32632", Environment.UserName }, new[] { "wkt", "srs", "utente" }.Select(a => (string)edificio.Attribute(a)));
            }
        }
    }
}
