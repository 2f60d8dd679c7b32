using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DBTopo.Tests.Avvio;
using DBTopo.Tests.Editing;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using Xunit;
using static DBTopo.Tests.ACI.RicercaAttiTest;
using static DBTopo.Tests.Editing.Dialoghi;
using static DBTopo.Tests.GPTools.Gdb;

namespace DBTopo.Tests.ACI
{
    /// <summary>
    /// The ACI jobs in the session's ArcMap, as the user runs them: search and load an act, import its
    /// buildings into the proposal, send the proposal's geometries to ACI.
    /// </summary>
    [Collection("ArcMap")]
    public class LavoriAciTest
    {
        /// <summary>
        /// Add-in ids are this prefix followed by the button or dock name; every lookup below joins
        /// the two.
        /// </summary>
        const string Id = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_";
        readonly ArcMapConAddIn sessione;

        /// <summary>
        /// Runs once, before the first test of the class builds an instance, so the add-ins are
        /// registered before any lookup by Id.
        /// </summary>
        static LavoriAciTest() { AddInDeiTest.Registra(); }

        public LavoriAciTest(ArcMapConAddIn sessione)
        {
            this.sessione = sessione;
        }

        /// <summary>
        /// A disabled command fails here with its name, rather than further on at Execute.
        /// </summary>
        ICommandItem Abilitato(string bottone)
        {
            ICommandItem comando = sessione.ArcMap.Comando(Id + bottone);
            Assert.True(((ICommand)comando).Enabled, bottone + " disabilitato");
            return comando;
        }

        /// <summary>
        /// The control shown in the dock, taken from the window's field m_windowUI.
        /// </summary>
        static T Dock<T>(string id) => Campo<T>(AddIn.FromID<DockableWindow>(Id + id), "m_windowUI");

        /// <summary>
        /// A non-recycling cursor, so each feature kept in the list is its own object; the null
        /// filter reads every row.
        /// </summary>
        static List<IFeature> Features(IFeatureClass classe)
        {
            var features = new List<IFeature>();
            IFeatureCursor cursor = classe.Search(null, false);
            for (IFeature f = cursor.NextFeature(); f != null; f = cursor.NextFeature()) features.Add(f);
            return features;
        }

        static object Valore(IRow riga, string campo) => riga.get_Value(riga.Fields.FindField(campo));
        static string Wkt(IFeature feature) => UiUtils.ConvertGeometryToWKT(feature.ShapeCopy);
        /// <summary>
        /// Act geodatabases are written here, named Atto_&lt;numero&gt;_&lt;anno&gt;.gdb.
        /// </summary>
        static string DatiAci => Path.Combine((string)ServiziAci.Impostazioni["PathRepositoryLocale"], "DatiACI");

        [Fact]
        public void RicercaAtti_CaricaLAttoSceltoInMappa()
        {
            using (new ServiziAci())
            {
                Abilitato("AddInButton_RicercaAttiACI").Execute();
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
                    // Closed in finally so a failed assertion does not leave the form open in the
                    // ArcMap that the collection shares.
                    form.Close();
                }

                IMap mappa = ((ESRI.ArcGIS.ArcMapUI.IMxDocument)sessione.ArcMap.Applicazione.Document).FocusMap;
                // Single needs exactly one ACI group in the map; the new document at the end of
                // the test clears it for the next run.
                var gruppo = (ICompositeLayer)Enumerable.Range(0, mappa.LayerCount).Select(mappa.get_Layer).Single(l => l.Name == "ACI");
                var atto = (ICompositeLayer)gruppo.get_Layer(0);
                Assert.Equal("Atto 2015/42", ((ILayer)atto).Name);
                Assert.Equal(new[] { "Civico", "Edificio", "Lotto" }, Enumerable.Range(0, atto.Count).Select(i => atto.get_Layer(i).Name));
                IFeature civico = Features(((IFeatureLayer)atto.get_Layer(0)).FeatureClass).Single();
                // The act's fields come back as text, Import included ("false").
                Assert.Equal(new object[] { "5001", "12", "A", "7001", "Creazione", "false", "POINT (514010 5034010)" },
                    new[] { "IdImmobile", "Numero", "Esponente", "IdVia", "Azione", "Import" }.Select(c => Valore(civico, c)).Concat(new[] { Wkt(civico) }));
                IFeature lotto = Features(((IFeatureLayer)atto.get_Layer(2)).FeatureClass).Single();
                Assert.Equal(new object[] { "Cancellazione", new DateTime(2015, 3, 7) }, new[] { Valore(lotto, "Azione"), Valore(lotto, "DataCessazione") });
                // Act 2015/42 gives Atto_42_2015.gdb.
                Assert.True(Directory.Exists(Path.Combine(DatiAci, "Atto_42_2015.gdb")));
                sessione.ArcMap.Applicazione.NewDocument(false, null);
            }
        }

        [Fact]
        public void ImportACI_CreaModificaECancellaNellaPropostaGliOggettiDegliImmobiliDellAtto()
        {
            using (var p = new PropostaInMappa(sessione))
            {
                // the act as the search loads it: a civic number made, a building changed (to join by
                // the search around it), a lot ceased whose object ACI knows
                var categorie = new Dictionary<string, List<EntitaAci>>
                {
                    { "Civico", new List<EntitaAci> { new Civico { idEntita = 5001, Azione = 1, UUID = "", Numero = "12", Esponente = "A", GeometriaWKT = "POINT (30 30)" } } },
                    { "Edificio", new List<EntitaAci> { new Edificio { idEntita = 6001, Azione = 0, UUID = "", TipoEdificio = "Residenziale", GeometriaWKT = "POLYGON ((50 50, 70 50, 70 70, 50 70, 50 50))" } } },
                    { "Lotto", new List<EntitaAci> { new Lotto { idEntita = 8001, Azione = -1, UUID = "FAB-1", GeometriaWKT = "POLYGON ((10 10, 20 10, 20 20, 10 20, 10 10))" } } },
                };
                // Every entity gets the same ente, act and SRS, and Immobile is set to its class
                // name: Civico, Edificio or Lotto.
                foreach (EntitaAci e in categorie.Values.SelectMany(l => l)) { e.idEnte = "000001"; e.idAtto = "2015/43"; e.Immobile = e.GetType().Name; e.SistemaRiferimento = "EPSG:32632"; }
                Directory.CreateDirectory(DatiAci);
                // Builds Atto_43_2015.gdb straight from the entities, without the search service;
                // Azione 1, 0 and -1 are listed as Creazione, Modifica and Cancellazione.
                AddInButton_RicercaAtti.CaricaEntita(categorie, new Atto { Numero = "43", Anno = "2015", IdEnte = "000001" }, false, DatiAci, "Atto_43_2015.gdb");

                // Quadrato(x, y, side): this building spans 51..69, one metre inside the act's
                // 50..70 building, so the 5 metre search finds it.
                p.Carica("EDI", Quadrato(51, 51, 18), "ID_E", "EDI-1", "TY_E", "EDI");
                // Same UUID as the ceased lot, so the cancellation reaches this object.
                p.Carica("FAB", Quadrato(10, 10, 10), "ID_E", "FAB-1", "TY_E", "FAB");
                p.AvviaModifiche();

                Abilitato("AddInButton_ImportACI").Execute();
                Assert.True(sessione.ArcMap.FinestraAncorabile(Id + "AddInDock_ImportACI").IsVisible());
                var dock = Dock<AddInDock_ImportACI>("AddInDock_ImportACI");
                DataGridView griglia = Campo<DataGridView>(dock, "viewElementi");
                Assert.Equal(new[] { "Civico Creazione", "Edificio Modifica", "Lotto Cancellazione" },
                    griglia.Rows.Cast<DataGridViewRow>().Select(r => (ElementoImportACI)r.DataBoundItem).Select(e => e.TipoImmobile + " " + e.Azione));

                // the building joined to the proposal's building found within 5 metres
                griglia.Rows[1].Selected = true;
                using (var utente = new Dialoghi(Imposta("Associa", c =>
                {
                    c("distanzaTxt").Text = "5";
                    ((System.Windows.Forms.Button)c("ricercaBtn")).PerformClick();
                    ((DataGridView)c("viewRicerca")).Rows[0].Selected = true;
                })))
                {
                    Campo<System.Windows.Forms.Button>(dock, "associaBtn").PerformClick();
                    Assert.Equal(new[] { "Associazione per area di ricerca" }, utente.Titoli);
                }
                Assert.Equal("EDI-1", ((ElementoImportACI)griglia.Rows[1].DataBoundItem).UUID);

                griglia.SelectAll();
                using (var utente = new Dialoghi(Premi("OK"), Premi("OK")))
                {
                    Campo<System.Windows.Forms.Button>(dock, "importaBtn").PerformClick();
                    // the ceased lot's object asks its end of validity, as a deletion of the user's
                    Assert.Equal(new[] { "Data fine validità", "Importazione ACI" }, utente.Titoli);
                }
                // Saved before the classes are read back.
                p.ArcMap.SalvaModifiche();

                IFeature civico = Features(p.Classe("NCV_GPT")).Single();
                // The act's text number "12" lands as the integer 12, and ACI_ID carries the
                // entity's idEntita.
                Assert.Equal(new object[] { 12, "A", 5001, "POINT (30 30)" }, new[] { Valore(civico, "NUMERO"), Valore(civico, "ESPONENTE"), Valore(civico, "ACI_ID"), Wkt(civico) });
                // Single: the act's change replaced EDI-1's shape instead of adding a second
                // building.
                IFeature edificio = Features(p.Classe("EDI")).Single();
                Assert.Equal(new object[] { 6001, "POLYGON ((50 50, 70 50, 70 70, 50 70, 50 50))" }, new[] { Valore(edificio, "ACI_ID"), Wkt(edificio) });
                Assert.Empty(p.Righe("FAB", "ID_E"));
                // the act's buildings imported into the proposal, each with its object
                var atto = (IFeatureWorkspace)new FileGDBWorkspaceFactoryClass().OpenFromFile(Path.Combine(DatiAci, "Atto_43_2015.gdb"), 0);
                // Each act feature is marked imported, with the proposal's id and the UUID of the
                // object it went to; for the new civic number that UUID is its own ID_E.
                Assert.Equal(new[] { "true " + p.Id + " " + Valore(civico, "ID_E"), "true " + p.Id + " EDI-1", "true " + p.Id + " FAB-1" },
                    new[] { "Civico", "Edificio", "Lotto" }.Select(c => Features(atto.OpenFeatureClass(c)).Single())
                        .Select(f => Valore(f, "Import") + " " + Valore(f, "IDProposta") + " " + Valore(f, "UUID")));
                Assert.Empty(p.ErroriLog);
            }
        }

        [Fact]
        public void ExportGeometrieACI_InviaAdACILaGeometriaDellOggettoCollegato()
        {
            using (var servizi = new ServiziAci())
            using (var p = new PropostaInMappa(sessione))
            {
                // Only EDI-1 carries an ACI_ID, so it is the single row the export lists; EDI-2
                // stays out.
                p.Carica("EDI", Quadrato(10, 10, 30), "ID_E", "EDI-1", "TY_E", "EDI", "ACI_ID", 6001);
                p.Carica("EDI", Quadrato(50, 50, 10), "ID_E", "EDI-2", "TY_E", "EDI");

                Abilitato("AddInButton_ExportGeometrieACI").Execute();
                DataGridView griglia = Campo<DataGridView>(Dock<AddInDock_ExportACI>("AddInDock_ExportACI"), "viewElementi");
                ElementoExportACI elemento = (ElementoExportACI)griglia.Rows.Cast<DataGridViewRow>().Single().DataBoundItem;
                Assert.Equal("Edificio 6001 EDI-1", elemento.TipoImmobile + " " + elemento.IdImmobile + " " + elemento.UUID);

                griglia.SelectAll();
                using (var risposte = new Risposte())
                {
                    Campo<System.Windows.Forms.Button>(Dock<AddInDock_ExportACI>("AddInDock_ExportACI"), "inviaBtn").PerformClick();
                    Assert.Equal(new[] { "Aggiornamento geometrie ACI" }, risposte.Titoli);
                }
                XElement edificio = servizi.Atti.Elements("Edificio").Single(e => (string)e.Attribute("id") == "6001");
                // The geometry sent is the proposal's 10..40 square, with its SRS and the current
                // user name.
                Assert.Equal(new[] { "POLYGON ((10 10, 40 10, 40 40, 10 40, 10 10))", "EPSG:32632", Environment.UserName },
                    new[] { "wkt", "srs", "utente" }.Select(a => (string)edificio.Attribute(a)));
                Assert.Empty(p.ErroriLog);
            }
        }
    }
}
