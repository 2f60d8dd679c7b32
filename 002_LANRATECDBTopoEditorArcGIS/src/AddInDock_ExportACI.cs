using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.ACI.Service.AggiornaGeometrie;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Invio ad ACI (AggiornaGeometrie) delle geometrie degli oggetti della proposta collegati ad un
    /// immobile ACI: quelli delle classi dei tipi di immobile con il campo ACI (CampiACI) valorizzato.
    /// </summary>
    public partial class AddInDock_ExportACI : UserControl
    {
        private ConfigurazioneACI configACI = null;
        private SortableBindingList<ElementoExportACI> elementi = new SortableBindingList<ElementoExportACI>();

        public AddInDock_ExportACI(object hook)
        {
            InitializeComponent();
            Hook = hook;

            // Only the designer columns are shown, bound through their DataPropertyName.
            viewElementi.AutoGenerateColumns = false;
            viewElementi.DataSource = elementi;
        }

        private object Hook
        {
            get;
            set;
        }

        private void Popola(ConfigurazioneACI _configACI)
        {
            configACI = _configACI;
            // Each call replaces the list, so calling Popola again does not add duplicate rows.
            elementi.Clear();
            try
            {
                enteCmb.DataSource = configACI.Enti;
                enteCmb.DisplayMember = "NomeEnte";
                enteCmb.ValueMember = "IdEnte";

                IMap mappa = ArcMap.Document.FocusMap;
                // Types equal to TIPO_ACI_VIA are never exported. Types without a mapping are
                // skipped.
                foreach (string tipo in configACI.TipiImmobile.Where(t => t != Resources.TIPO_ACI_VIA && configACI.Mapping.ContainsKey(t)))
                {
                    MappingEntitaACI mapping = configACI.Mapping[tipo];
                    // A mapped class not found in the focus map is skipped.
                    IFeatureClass classe = UiUtils.get_feature_class(mappa, mapping.FeatureClass);
                    if (classe == null)
                        continue;
                    // il collegamento ad ACI: il primo dei campi ACI che la classe ha
                    int indiceCollegamento = -1;
                    // CampiACI is a ';'-separated list, and the first field the class has wins.
                    // With "A;B" and a class that has only B, B's index is used.
                    foreach (string campo in AddInExtension_EditorDBTopo.Settings.CampiACI.Split(';'))
                        if (indiceCollegamento < 0)
                            indiceCollegamento = classe.FindField(campo);
                    if (indiceCollegamento < 0)
                        continue;
                    int indiceUUID = classe.FindField(mapping.GetCampo("UUID"));

                    IFeatureCursor cursor = classe.Search(null, false);
                    for (IFeature feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
                    {
                        object collegamento = feature.get_Value(indiceCollegamento);
                        // oggetto non collegato ad un immobile ACI
                        if (collegamento == null || collegamento is DBNull)
                            continue;
                        elementi.Add(new ElementoExportACI
                        {
                            TipoImmobile = tipo,
                            IdImmobile = Convert.ToInt32(collegamento),
                            UUID = string.Format("{0}", feature.get_Value(indiceUUID)),
                            GeometriaWKT = UiUtils.ConvertGeometryToWKT(feature.ShapeCopy)
                        });
                    }
                    // Releases each class's cursor before moving to the next class.
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nel caricamento degli oggetti collegati ad ACI", ex);
                MessageBox.Show("Problemi nel caricamento degli oggetti della proposta collegati ad ACI", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Outside the try, so the grid refreshes even after a failed load.
            elementi.ResetBindings();
        }

        private void Pulisci()
        {
            elementi.Clear();
            elementi.ResetBindings();
        }

        /// <summary>
        /// Invia le geometrie selezionate con l'atto di aggiornamento dell'ente scelto
        /// </summary>
        private void inviaBtn_Click(object sender, EventArgs e)
        {
            // Only fully selected rows are sent, and at least one is required.
            List<ElementoExportACI> selezionati = viewElementi.SelectedRows.Cast<DataGridViewRow>().Select(r => (ElementoExportACI)r.DataBoundItem).ToList();
            if (selezionati.Count == 0)
            {
                MessageBox.Show("Selezionare le geometrie da inviare ad ACI", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            EnteAci ente = (EnteAci)enteCmb.SelectedItem;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                AggiornaGeometrieServiceImplService aggiornaGeometrie = new AggiornaGeometrieServiceImplService();
                update req = new update();
                // The request carries the chosen body's id and update-act type, the Windows user
                // name, and the coordinate system from the configuration loaded by Popola.
                req.arg0 = UtilsACI.BuildRequestAggiornaGeometrie(ente.IdEnte, ente.TipoAttoAggiornamento, Environment.UserName, selezionati, configACI.SistemaDiRiferimento);
                // The proxy is applied before the call, since the call is the only request made.
                UiUtils.setServiceProxy(aggiornaGeometrie);
                updateResponse resp = aggiornaGeometrie.update(req);
                XNamespace ns = "http://elisa.it/aci";
                XDocument xdoc = XDocument.Parse(resp.@return);
                Cursor.Current = Cursors.Arrow;
                // Success only when the first Esito element reads "OK". A reply with no Esito is
                // treated as a refusal, and its Errore texts are listed.
                if (xdoc.Descendants(ns + "Esito").Select(c => c.Value).FirstOrDefault() == "OK")
                    MessageBox.Show(String.Format("Geometrie aggiornate in ACI: {0}", selezionati.Count), "Aggiornamento geometrie ACI", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show("ACI non ha aggiornato le geometrie:\n" + String.Join("\n", xdoc.Descendants(ns + "Errore").Select(c => c.Value)), "Aggiornamento geometrie ACI", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (TimeoutException excTimeout)
            {
                // Timeouts, web errors and InvalidOperationException all get the same "cannot
                // reach the service" message.
                MessageBox.Show("Impossibile contattare i servizi ACI di aggiornamento geometrie", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di aggiornamento geometrie", excTimeout);
            }
            catch (System.Net.WebException excWebErr)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di aggiornamento geometrie", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di aggiornamento geometrie", excWebErr);
            }
            catch (InvalidOperationException excOp)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di aggiornamento geometrie", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di aggiornamento geometrie", excOp);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problemi nell'invio delle geometrie ad ACI", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Problemi nell'invio delle geometrie ad ACI", ex);
            }
            // Restores the cursor on every path, including after a handled exception.
            Cursor.Current = Cursors.Arrow;
        }

        #region Add-in Dockable Window Class
        /// <summary>
        /// Add-in Dockable Window. All of the dockable window functionality can be found here, and 
        /// UI-related functionality is encapsulated in the parent window.
        /// </summary>
        public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
        {
            private AddInDock_ExportACI m_windowUI;

            public AddinImpl()
            {
            }

            protected override IntPtr OnCreateChild()
            {
                m_windowUI = new AddInDock_ExportACI(this.Hook);
                return m_windowUI.Handle;
            }

            protected override void Dispose(bool disposing)
            {
                if (m_windowUI != null)
                    m_windowUI.Dispose(disposing);

                base.Dispose(disposing);
            }

            public void populateWindow(ConfigurazioneACI configACI)
            {
                // Valid only after OnCreateChild has created the control.
                m_windowUI.Popola(configACI);
            }

            public void cleanWindow()
            {
                m_windowUI.Pulisci();
            }
        }
        #endregion
    }
}
