using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Importazione nella proposta corrente degli immobili degli atti ACI caricati in mappa (gruppo
    /// LayerGroupACI, AddInButton_RicercaAtti.CaricaEntita). Ogni elemento si associa ad un oggetto
    /// DBTR della classe del suo tipo (frmBuffer) e si importa secondo la sua azione: la creazione crea
    /// l'oggetto, la modifica ne cambia la geometria o gli attributi, la cessazione lo cancella.
    /// </summary>
    public partial class AddInDock_ImportACI : UserControl
    {
        private ConfigurazioneACI configACI = null;
        private SortableBindingList<ElementoImportACI> elementiAci = new SortableBindingList<ElementoImportACI>();
        private IDockableWindow dockWindow = null;

        public AddInDock_ImportACI(object hook)
        {
            InitializeComponent();
            Hook = hook;

            viewElementi.AutoGenerateColumns = false;
            viewElementi.DataSource = elementiAci;
            modificaCmb.Items.AddRange(new object[] { Resources.IMPORT_ACI_MODIFICA_GEOM, Resources.IMPORT_ACI_MODIFICA_ATTRIB });
            // Index 0 makes modification of geometry the default.
            modificaCmb.SelectedIndex = 0;
        }

        private object Hook
        {
            get;
            set;
        }

        /// <summary>
        /// Elenca le feature dei layer degli atti (gruppo LayerGroupACI) dei tipi di immobile con una
        /// classe DBTR in configurazione. Un elemento è importato se l'importazione nella proposta
        /// corrente lo ha segnato (Import, IDProposta).
        /// </summary>
        private void Popola(ConfigurazioneACI _configACI)
        {
            configACI = _configACI;
            elementiAci.Clear();
            try
            {
                AddInExtension_EditorDBTopo estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                ILayer gruppo = GruppoACI(ArcMap.Document.FocusMap);
                if (gruppo != null)
                {
                    foreach (IFeatureLayer layer in UiUtils.get_all_feature_layer((ICompositeLayer)gruppo, string.Empty))
                    {
                        string tipo = UiUtils.GetNome(layer.FeatureClass);
                        // Only types with a DBTR class in the configuration are listed. Layers of
                        // other types are skipped entirely.
                        if (!configACI.Mapping.ContainsKey(tipo))
                            continue;

                        IFeatureCursor cursor = layer.FeatureClass.Search(null, false);
                        for (IFeature feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
                        {
                            // Importato needs Import equal to "true" in any case and IDProposta
                            // equal to the current proposal. An element marked in another proposal
                            // shows as not imported here and can be imported again.
                            elementiAci.Add(new ElementoImportACI
                            {
                                IdAtto = Valore(feature, "IdAtto"),
                                TipoImmobile = tipo,
                                IdImmobile = int.Parse(Valore(feature, "IdImmobile")),
                                Descrizione = Valore(feature, "Descrizione"),
                                Azione = Valore(feature, "Azione"),
                                UUID = Valore(feature, "UUID"),
                                Importato = Valore(feature, "Import").ToUpper() == "TRUE" && Valore(feature, "IDProposta") == estensione.PropostaCorrente.Id,
                                ClasseAtto = layer.FeatureClass,
                                OID = feature.OID
                            });
                        }
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nel caricamento degli elementi ACI", ex);
                MessageBox.Show("Problemi nel caricamento degli elementi ACI degli atti in mappa", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Also runs after a failure, so the grid shows the elements read before the error
            // (e.g. an IdImmobile that int.Parse rejects).
            elementiAci.ResetBindings();
        }

        private void Pulisci()
        {
            elementiAci.Clear();
            elementiAci.ResetBindings();
        }

        /// <summary>
        /// Il gruppo dei layer degli atti, il primo della mappa con il nome LayerGroupACI
        /// </summary>
        private static ILayer GruppoACI(IMap mappa)
        {
            // The search is recursive, so a group nested inside another group is also found.
            IEnumLayer enumLayer = mappa.get_Layers(null, true);
            enumLayer.Reset();
            for (ILayer layer = enumLayer.Next(); layer != null; layer = enumLayer.Next())
                if (layer.Name.Equals(Settings.Default.LayerGroupACI) && layer is ICompositeLayer)
                    return layer;
            return null;
        }

        private static string Valore(IFeature feature, string campo)
        {
            // string.Format turns null and DBNull into "", so callers compare strings without null
            // checks. A missing Import therefore reads as not imported.
            return string.Format("{0}", feature.get_Value(feature.Fields.FindField(campo)));
        }

        private void associaBtn_Click(object sender, EventArgs e)
        {
            if (viewElementi.SelectedRows.Count == 0)
            {
                MessageBox.Show("Selezionare l'elemento ACI da associare", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            ElementoImportACI elemento = (ElementoImportACI)viewElementi.SelectedRows[0].DataBoundItem;
            try
            {
                // Read again by OID so the form gets the current shape as a copy.
                IFeature feature = elemento.ClasseAtto.GetFeature(elemento.OID);
                using (frmBuffer frm = new frmBuffer(configACI.Mapping[elemento.TipoImmobile], feature.ShapeCopy, elemento.TipoImmobile, elementiAci))
                {
                    frm.ShowDialog(UiUtils.ArcMapWindow);
                    // IdSelected resta null se la finestra si chiude senza associare
                    if (frm.IdSelected != null)
                    {
                        elemento.UUID = frm.IdSelected;
                        viewElementi.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nell'associazione dell'elemento ACI", ex);
                MessageBox.Show("Problemi nell'associazione dell'elemento ACI", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void importaBtn_Click(object sender, EventArgs e)
        {
            IEditor editor = ArcMap.Editor;
            List<ElementoImportACI> selezionati = viewElementi.SelectedRows.Cast<DataGridViewRow>()
                .Select(r => (ElementoImportACI)r.DataBoundItem).Where(el => !el.Importato).ToList();
            if (selezionati.Count == 0)
            {
                MessageBox.Show("Selezionare gli elementi ACI da importare (non ancora importati)", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            int importati = 0;
            foreach (ElementoImportACI elemento in selezionati)
                if (Importa(editor, elemento))
                    importati++;

            viewElementi.Refresh();
            UiUtils.refresh_view(ArcMap.Document);
            MessageBox.Show(String.Format("Elementi ACI importati nella proposta: {0} di {1}", importati, selezionati.Count), "Importazione ACI", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Importa un elemento in un'operazione dell'editor e lo segna importato nell'atto. La modifica
        /// e la cessazione vogliono l'elemento associato ad un oggetto DBTR.
        /// </summary>
        private bool Importa(IEditor editor, ElementoImportACI elemento)
        {
            MappingEntitaACI mapping = configACI.Mapping[elemento.TipoImmobile];
            IFeatureClass classe = UiUtils.get_feature_class(ArcMap.Document.FocusMap, mapping.FeatureClass);
            // Returning here starts no edit operation, and the element stays not imported.
            if (classe == null)
            {
                MessageBox.Show(String.Format("La classe {0} non è presente nella proposta", mapping.FeatureClass), "Importazione ACI", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            bool creazione = elemento.Azione == Resources.IMPORT_ACI_CREAZIONE;
            // Only a creation can go without a UUID. A modification or cessation must first be
            // associated (Associa).
            if (!creazione && String.IsNullOrEmpty(elemento.UUID))
            {
                MessageBox.Show(String.Format("L'elemento ACI {0} ({1}) non è associato ad un oggetto DBTR: associarlo prima di importarlo", elemento.IdImmobile, elemento.TipoImmobile), "Importazione ACI", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            int indiceUUID = classe.FindField(mapping.GetCampo("UUID"));
            // Each element gets its own edit operation, so a failure aborts only that element and
            // the others go on. Any exception in the try, including "not found" and a failed
            // parse, undoes both the DBTR change and the marking of the atto.
            editor.StartOperation();
            try
            {
                IFeature aci = elemento.ClasseAtto.GetFeature(elemento.OID);
                // The object is found by comparing the formatted UUID with every feature of the
                // class, and the first match wins. None found gives null, and the exception below
                // aborts the operation.
                IFeature feature = creazione ? classe.CreateFeature() : TrovaOggetto(classe, indiceUUID, elemento.UUID);
                if (feature == null)
                    throw new Exception(String.Format("Oggetto {0} non trovato nella classe {1}", elemento.UUID, mapping.FeatureClass));

                if (elemento.Azione == Resources.IMPORT_ACI_CANCELLAZIONE)
                    feature.Delete();
                else
                {
                    // A creation always takes both geometry and attributes. A modification takes
                    // only the one picked in modificaCmb. A cessation skips this block and keeps
                    // the UUID from the association.
                    if (creazione || modificaCmb.Text == Resources.IMPORT_ACI_MODIFICA_GEOM)
                        feature.Shape = aci.ShapeCopy;
                    if (creazione || modificaCmb.Text == Resources.IMPORT_ACI_MODIFICA_ATTRIB)
                        ImpostaAttributi(feature, mapping, aci, elemento.TipoImmobile);
                    ImpostaCollegamento(feature, elemento.IdImmobile);
                    feature.Store();
                    // l'identificativo di un oggetto creato lo dà l'editor (valori di default)
                    elemento.UUID = string.Format("{0}", feature.get_Value(indiceUUID));
                }

                // segnato importato nella proposta: l'atto va negli allegati della consegna (frmElaborazioniAutoma.AllegaAtti)
                aci.set_Value(aci.Fields.FindField("UUID"), elemento.UUID);
                // Written as "true" so the case-insensitive check in Popola ("true" upper-cased to
                // "TRUE") sees it as imported.
                aci.set_Value(aci.Fields.FindField("Import"), "true");
                aci.set_Value(aci.Fields.FindField("IDProposta"), AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo).PropostaCorrente.Id);
                aci.Store();

                editor.StopOperation("Importazione elemento ACI");
                // Set only after StopOperation, so an aborted import leaves the row importable.
                elemento.Importato = true;
                return true;
            }
            catch (Exception ex)
            {
                editor.AbortOperation();
                UiUtils.log_error("Errore nell'importazione dell'elemento ACI " + elemento.IdImmobile, ex);
                MessageBox.Show(String.Format("Problemi nell'importazione dell'elemento ACI {0} ({1})", elemento.IdImmobile, elemento.TipoImmobile), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private static IFeature TrovaOggetto(IFeatureClass classe, int indiceUUID, string uuid)
        {
            IFeatureCursor cursor = classe.Search(null, false);
            try
            {
                for (IFeature feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
                    if (string.Format("{0}", feature.get_Value(indiceUUID)) == uuid)
                        return feature;
                return null;
            }
            finally
            {
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
            }
        }

        /// <summary>
        /// Gli attributi ACI nei campi DBTR della corrispondenza (i tipi e gli stati di edificio
        /// attraverso i domini della configurazione); un campo non mappato si salta
        /// </summary>
        private void ImpostaAttributi(IFeature feature, MappingEntitaACI mapping, IFeature aci, string tipo)
        {
            if (tipo == Resources.TIPO_ACI_CIVICO)
            {
                // An empty or non-numeric Numero makes int.Parse throw, which aborts the whole
                // element.
                Imposta(feature, mapping.GetCampo("Numero"), int.Parse(Valore(aci, "Numero")));
                Imposta(feature, mapping.GetCampo("Esponente"), Valore(aci, "Esponente"));
            }
            if (tipo == Resources.TIPO_ACI_EDIFICIO)
            {
                Imposta(feature, mapping.GetCampo("Tipo_Edificio"), ValoreDominio(configACI.DominioTipoEdificio, Valore(aci, "Tipo_Edificio")));
                Imposta(feature, mapping.GetCampo("Stato_Edificio"), ValoreDominio(configACI.DominioStatoEdificio, Valore(aci, "Stato_Edificio")));
            }
        }

        private static int ValoreDominio(Dictionary<string, int> dominio, string descrizione)
        {
            // A description missing from the domain falls back to the "Default" entry. If that
            // entry is missing too, the lookup throws and the import of the element is aborted.
            return dominio.ContainsKey(descrizione) ? dominio[descrizione] : dominio["Default"];
        }

        private static void Imposta(IFeature feature, string campo, object valore)
        {
            int indice = feature.Fields.FindField(campo);
            // A field the class lacks is skipped silently, so a partial mapping still imports.
            if (indice >= 0)
                feature.set_Value(indice, valore);
        }

        /// <summary>
        /// Il collegamento ad ACI: l'identificativo dell'immobile nel primo dei campi ACI (CampiACI)
        /// che la classe ha
        /// </summary>
        private static void ImpostaCollegamento(IFeature feature, int idImmobile)
        {
            // Order in CampiACI matters. With "A;B" and a class having both fields, only A is set
            // and B is left untouched.
            foreach (string campo in AddInExtension_EditorDBTopo.Settings.CampiACI.Split(';'))
            {
                int indice = feature.Fields.FindField(campo);
                if (indice >= 0)
                {
                    feature.set_Value(indice, idImmobile);
                    return;
                }
            }
        }

        private void chiudiBtn_Click(object sender, EventArgs e)
        {
            if (dockWindow != null)
                dockWindow.Show(false);
            // The list is cleared even when there is no dock window to hide.
            Pulisci();
        }

        #region Add-in Dockable Window Class
        /// <summary>
        /// Add-in Dockable Window. All of the dockable window functionality can be found here, and 
        /// UI-related functionality is encapsulated in the parent window.
        /// </summary>
        public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
        {
            private AddInDock_ImportACI m_windowUI;
            private IDockableWindow dockWindow = null;

            public AddinImpl()
            {
            }

            protected override IntPtr OnCreateChild()
            {
                m_windowUI = new AddInDock_ImportACI(this.Hook);
                // dockWindow may still be null here. setDockableWindow passes it on later, so
                // either order of the two calls works.
                m_windowUI.dockWindow = dockWindow;
                return m_windowUI.Handle;
            }

            protected override void Dispose(bool disposing)
            {
                if (m_windowUI != null)
                    m_windowUI.Dispose(disposing);

                base.Dispose(disposing);
            }

            /// <summary>
            /// La finestra ancorabile che ospita il pannello, che il pannello chiude da sé (Chiudi)
            /// </summary>
            public void setDockableWindow(IDockableWindow dockWindow)
            {
                this.dockWindow = dockWindow;
                if (m_windowUI != null)
                    m_windowUI.dockWindow = dockWindow;
            }

            public void populateWindow(ConfigurazioneACI configACI)
            {
                // m_windowUI exists only after OnCreateChild. Populating before the window is
                // created has no panel to fill.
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
