using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcMap;
using DBTopo.Tests.Avvio;
using DBTopo.Tests.Editing;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using Xunit;

namespace DBTopo.Tests.Comandi
{
    /// <summary>The add-in's commands in ArcMap, as Config.esriaddinx declares them.</summary>
    [Collection("ArcMap")]
    public class ComandiTest
    {
        const string Prefisso = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_";
        /// <summary>Commands whose enabling tells the state apart: the proposal's jobs, the editing tools, the validation.</summary>
        static readonly string[] Indicativi = { "AddInButton_CreaProposta", "AddInButton_LoadProposta", "AddInButton_ModificaProposta", "AddInButton_ImportaPropostaRidotta",
                                                "AddInButton_ValidazioneClassi", "AddInTool_Split", "AddInButton_Merge", "AddInCombo_MapTopology", "AddInButton_ImportACI" };
        readonly ArcMapConAddIn sessione;

        public ComandiTest(ArcMapConAddIn sessione)
        {
            this.sessione = sessione;
        }

        [Fact]
        public void OgniComandoSiAggiornaSenzaPropostaEConLaPropostaInModifica()
        {
            long inizioLog = ArcMapConAddIn.InizioLog();
            // a new empty document: no proposal loaded
            sessione.ArcMap.Applicazione.NewDocument(false, null);
            Assert.Null(PropostaInMappa.Valore(sessione.ArcMap.Componente(ArcMapConAddIn.Estensione), "PropostaCorrente"));
            Assert.Equal("AddInButton_CreaProposta AddInButton_LoadProposta AddInButton_ImportaPropostaRidotta", Abilitati(Aggiorna()));

            using (var p = new PropostaInMappa(sessione))
            {
                p.AvviaModifiche();
                Assert.Equal("AddInButton_ModificaProposta AddInTool_Split AddInButton_Merge AddInCombo_MapTopology AddInButton_ImportACI", Abilitati(Aggiorna()));
                Assert.Empty(p.ErroriLog);
            }
            Assert.Empty(ArcMapConAddIn.ErroriLog(inizioLog));
        }

        [Fact]
        public void ServiziWms_UnLayerTolto_DallaMappaDiUnDocumentoAperto_LasciaLElenco()
        {
            ICommandItem wms = sessione.ArcMap.Comando(Prefisso + "AddInButton_CaricaWmsWfs");
            wms.Execute();
            try
            {
                // while the list shows, the user opens a document with two WMS layers (File > Apri)
                string documento = Path.Combine(Ambiente.NuovaCartella("wms"), "wms.mxd");
                File.WriteAllText(documento, "<DocumentoMappa><Mappa nome=\"Layers\"><Wms nome=\"Ortofoto\"/><Wms nome=\"Catasto\"/></Mappa></DocumentoMappa>");
                sessione.ArcMap.ApriDocumento(documento);
                var elenco = Risposte.Controlli((Control)PropostaInMappa.Campo(sessione.ArcMap.Componente(Prefisso + "AddInDock_WmsWfsList"), "m_windowUI")).OfType<ListBox>().Single();
                Assert.Equal(new[] { "Ortofoto", "Catasto" }, elenco.Items.Cast<string>());

                // and removes one from the map (the table of contents' Rimuovi)
                IMap mappa = ((IMxDocument)sessione.ArcMap.Applicazione.Document).FocusMap;
                mappa.DeleteLayer(mappa.get_Layer(0));
                Assert.Equal(new[] { "Catasto" }, elenco.Items.Cast<string>());
            }
            finally
            {
                wms.Execute();
                sessione.ArcMap.Applicazione.NewDocument(false, null);
            }
        }

        /// <summary>
        /// Every command of Config.esriaddinx, made by its id, runs its OnUpdate (an exception fails the test);
        /// those that can't be made here (their WPF content) are told by ArcMap. Gives each one's enabling by its id's suffix.
        /// </summary>
        Dictionary<string, bool> Aggiorna()
        {
            var abilitati = new Dictionary<string, bool>();
            foreach (ComponenteAddIn c in sessione.ArcMap.AddIn.Single().Componenti.Where(c => c.Tipo == "Button" || c.Tipo == "Tool" || c.Tipo == "ComboBox"))
            {
                ICommandItem voce = sessione.ArcMap.Comando(c.Id);
                if (ArcMapConAddIn.ConWpf.Contains(c.Id))
                    Assert.Contains(sessione.ArcMap.Errori, e => e.StartsWith(c.Id + ":") && e.Contains("PresentationFramework"));
                else
                {
                    Assert.True(voce != null, c.Id + " non creato");
                    abilitati[c.Id.Substring(Prefisso.Length)] = ((ICommand)voce).Enabled;
                }
            }
            return abilitati;
        }

        static string Abilitati(Dictionary<string, bool> stati) => string.Join(" ", Indicativi.Where(id => stati[id]));
    }
}
