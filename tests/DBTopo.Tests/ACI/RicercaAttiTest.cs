using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Xunit;
using Visura = LANRATEC.DBTopo.EditorArcGIS.ACI.Service;

namespace DBTopo.Tests.ACI
{
    /// <summary>
    /// The act search and an act's views as the search form runs them: the requests of UtilsACI, the
    /// proxies, the parsers of frmRicercaAtti and UtilsACI, against the services' stand-in. In the session's
    /// collection: the add-in is the one its ArcMap loaded, with the installed settings.
    /// </summary>
    [Collection("ArcMap")]
    public class RicercaAttiTest
    {
        /// <summary>
        /// Private instance members only. The form's controls and parsers are reached by name, so
        /// renaming one of them breaks these tests when they run, not when they compile.
        /// </summary>
        const BindingFlags Privato = BindingFlags.NonPublic | BindingFlags.Instance;

        static RicercaAttiTest() { AddInDeiTest.Registra(); }

        /// <summary>
        /// GetField returns null for a missing or misspelled name, which ends in a
        /// NullReferenceException. A field of another type gives an InvalidCastException.
        /// </summary>
        internal static T Campo<T>(object oggetto, string nome) => (T)oggetto.GetType().GetField(nome, Privato).GetValue(oggetto);

        /// <summary>The search button of the form, with the acts executed since the given date; the messages it gave.</summary>
        internal static List<string> Cerca(Form form, DateTime dal)
        {
            Campo<DateTimePicker>(form, "dataFromBox").Value = dal;
            // Messages are collected only while risposte lives, so the click has to happen inside
            // the using.
            using (var risposte = new Risposte())
            {
                Campo<Button>(form, "cercaBtn").PerformClick();
                // Titoli is read before risposte is disposed.
                return risposte.Titoli;
            }
        }

        [Fact]
        public void RicercaEVisure_DannoLAttoEISuoiImmobiliConLeGeometrie()
        {
            var config = ServiziAci.Configurazione();
            using (new ServiziAci())
            {
                using (var form = new frmRicercaAtti(config))
                {
                    form.Show();
                    // The act dated 07/03/2015 falls after the chosen date, and no message is
                    // shown.
                    Assert.Empty(Cerca(form, new DateTime(2015, 1, 1)));
                    Atto atto = Assert.Single(Campo<SortableBindingList<Atto>>(form, "listAtti"));
                    Assert.Equal(new[] { "1001", "000001", "11", "Nuova costruzione", "Edilizia", "Approvato", "42", "2015", "07/03/2015" },
                        new[] { atto.IdAssolutoAtto, atto.IdEnte, atto.IdTipo, atto.Tipo, atto.MacroTipo, atto.Stato, atto.Numero, atto.Anno, atto.Data });

                    // the act's view, parsed for each kind of building as the form does
                    var visura = new Visura.VisuraAtto.VisuraAttoServiceImplService();
                    string risposta = visura.view(new Visura.VisuraAtto.view { arg0 = UtilsACI.BuildRequestVisura(atto.IdAssolutoAtto, atto.IdEnte) }).@return;
                    // TrovaImmobili is private and runs once for each kind, with the element name
                    // built as "SintesiStadio" plus the kind, e.g. "SintesiStadioCivico". Its
                    // results build up in the form's "categorie" dictionary, keyed by kind.
                    foreach (string tipo in new[] { "Civico", "Via", "Edificio", "Lotto" })
                        typeof(frmRicercaAtti).GetMethod("TrovaImmobili", Privato).Invoke(form, new object[] { tipo, "SintesiStadio" + tipo, risposta, atto });
                    var categorie = Campo<Dictionary<string, List<EntitaAci>>>(form, "categorie");
                    Civico civico = (Civico)Assert.Single(categorie["Civico"]);
                    Edificio edificio = (Edificio)Assert.Single(categorie["Edificio"]);
                    Lotto lotto = (Lotto)Assert.Single(categorie["Lotto"]);
                    Via via = (Via)Assert.Single(categorie["Via"]);
                    // idAtto joins the act's year and number: Anno "2015" and Numero "42" give
                    // "2015/42". The Azione values are 1, -1 and 0 across the four kinds.
                    Assert.Equal(new object[] { 5001, "000001", "2015/42", "VIA ROMA, 12/A", 1, "6b0c8e1a-5d3f-4c2b-9a71-0e2d4f6a8b10", new DateTime(2015, 3, 7) },
                        new object[] { civico.idEntita, civico.idEnte, civico.idAtto, civico.Descrizione, civico.Azione, civico.UUID, civico.Data });
                    Assert.Equal(new object[] { 6001, "Tipo Edificio: Residenziale Stato: Esistente", 1 }, new object[] { edificio.idEntita, edificio.Descrizione, edificio.Azione });
                    Assert.Equal(new object[] { 8001, "Cessato", -1 }, new object[] { lotto.idEntita, lotto.Descrizione, lotto.Azione });
                    Assert.Equal(new object[] { 7001, "VIA ROMA", 0 }, new object[] { via.idEntita, via.NomeToponimo, via.Azione });

                    // each building's view, in the configured spatial reference
                    string srs = config.SistemaDiRiferimento;
                    // The ids passed here are the idEntita values parsed above (5001, 6001, 8001).
                    // The street gets no view of its own.
                    UtilsACI.SetInfoCivico(civico, new Visura.VisuraCivico.VisuraCivicoServiceImplService().view(
                        new Visura.VisuraCivico.view { arg0 = UtilsACI.BuildRequestVisuraImmobili("5001", civico.idEnte, srs) }).@return);
                    UtilsACI.SetInfoEdificio(edificio, new Visura.VisuraEdificio.VisuraEdificioServiceImplService().view(
                        new Visura.VisuraEdificio.view { arg0 = UtilsACI.BuildRequestVisuraImmobili("6001", edificio.idEnte, srs) }).@return);
                    UtilsACI.SetInfoLotto(lotto, new Visura.VisuraLotto.VisuraLottoServiceImplService().view(
                        new Visura.VisuraLotto.view { arg0 = UtilsACI.BuildRequestVisuraImmobili("8001", lotto.idEnte, srs) }).@return);
                    Assert.Equal(new[] { "12", "A", "7001", "POINT (514010 5034010)", "EPSG:32632" },
                        new[] { civico.Numero, civico.Esponente, civico.CodiceVia, civico.GeometriaWKT, civico.SistemaRiferimento });
                    Assert.Equal(new[] { "Residenziale", "Esistente", "POLYGON ((514000 5034000, 514020 5034000, 514020 5034020, 514000 5034020, 514000 5034000))" },
                        new[] { edificio.TipoEdificio, edificio.StatoEdificio, edificio.GeometriaWKT });
                    Assert.Equal(new object[] { "Cessato", new DateTime(2015, 3, 7) }, new object[] { lotto.Stato, lotto.DataCessazione });
                }
            }
        }

        [Fact]
        public void Ricerca_SenzaAttiNelPeriodo_ChiedeAltriParametri_SenzaServizi_NonLiRaggiunge()
        {
            var config = ServiziAci.Configurazione();
            using (var servizi = new ServiziAci())
            {
                using (var form = new frmRicercaAtti(config))
                {
                    form.Show();
                    // No act from 2016 on: one "Info" message and an empty list.
                    Assert.Equal(new[] { "Info" }, Cerca(form, new DateTime(2016, 1, 1)));
                    Assert.Empty(Campo<SortableBindingList<Atto>>(form, "listAtti"));
                    // The services are stopped between the two searches. The search that found the
                    // act now gives one "Errore".
                    servizi.Ferma();
                    Assert.Equal(new[] { "Errore" }, Cerca(form, new DateTime(2015, 1, 1)));
                }
            }
        }
    }
}
