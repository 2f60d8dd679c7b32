using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Imposta alle feature selezionate di un layer la resa grafica scelta in frmSelezionaResaGrafica
    /// (simbolo, scala, angolo), nella tabella di resa grafica del layer: la destinazione "_RG" della
    /// sua relazione, con le righe legate per ID_F, come la trova AddInTool_CopiaResaGrafica.
    /// </summary>
    public class AddInButton_ImpostaResaGrafica : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        /// <summary>
        /// Field names in the symbology table. ID_F links each row to its feature, and ID_CV is
        /// copied from the feature when a row is created.
        /// </summary>
        private const string IDFNomeCampo = "ID_F";
        private const string IDCVNomeCampo = "ID_CV";
        private const string ResaGraficaNomeCampo = "ID_SY";
        private const string ScalaNomeCampo = "SCALA";
        private const string NomeCampoAngle = "ANGLE";
        private const string TipoSYNomeCampo = "TIPO_SY";

        private AddInExtension_EditorDBTopo estensione = null;
        private IEditor editor = null;

        public AddInButton_ImpostaResaGrafica()
        {
            try
            {
                estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                editor = (IEditor)ArcMap.Application.FindExtensionByName("ESRI Object Editor");
            }
            catch (Exception exc)
            {
                UiUtils.log_error("AddInButton_ImpostaResaGrafica.AddInButton_ImpostaResaGrafica: Errore di inizializzazione bottone", exc);
            }
        }

        protected override void OnClick()
        {
            try
            {
                // Le feature selezionate devono stare in un solo layer visibile.
                List<IFeatureLayer> layers = UiUtils.get_all_visible_feature_layer(ArcMap.Document.FocusMap, "").Where(l => ((IFeatureSelection)l).SelectionSet.Count > 0).ToList();
                // Exactly one visible layer may have a selection. Zero layers, or selections
                // spread over several layers, stop here with a message.
                if (layers.Count != 1)
                {
                    MessageBox.Show("Selezionare uno o più elementi appartenenti allo stesso layer.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                IFeatureClass featureClass = layers[0].FeatureClass;
                string featureClassName = featureClass.GetNome();
                // Takes the first relation whose origin is this feature class and whose
                // destination name contains "_RG". With no such relation, or no table of that
                // name, nothing is written.
                Relazione relazione = estensione.Relazioni.FirstOrDefault(r => r.Origine == featureClassName && r.Destinazione.Contains("_RG"));
                ITable tabellaResaGrafica = relazione == null ? null : UiUtils.get_standalone_table(((IDataset)featureClass).Workspace, relazione.Destinazione);
                if (tabellaResaGrafica == null)
                {
                    MessageBox.Show("Non è stato possibile rilevare la tabella di resa grafica delle feature selezionate, impossibile continuare.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                ResaGrafica resaGrafica;
                using (frmSelezionaResaGrafica frm = new frmSelezionaResaGrafica(new InfoRelazioneResaGrafica() { FeatureLayer = layers[0], RelazioneRG = relazione }))
                {
                    UiUtils.SettaFinestra(frm, ArcMap.Application);
                    // Cancelling the dialog leaves the table untouched. The choice is read before
                    // the form is disposed.
                    if (frm.ShowDialog() != DialogResult.OK)
                        return;
                    resaGrafica = frm.ResaGraficaSelezionata;
                }

                int elementiAggiornati = ImpostaSimbologia(layers[0], tabellaResaGrafica, resaGrafica);
                UiUtils.refresh_view(ArcMap.Document);
                MessageBox.Show($"La resa grafica per le feature selezionate è stata impostata correttamente.\nNumero di feature aggiornate: {elementiAggiornati}", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("AddInButton_ImpostaResaGrafica.OnClick: Errore durante la procedura di impostazione della resa grafica per le feature selezionate", ex);
                MessageBox.Show("Errore durante la procedura di impostazione della resa grafica per le feature selezionate, la simbologia non è stata applicata", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Una riga per feature selezionata con ID_F: la riga che c'è è riscritta solo se si è scelto di
        /// sovrascrivere, quella che manca è creata (ID_F e ID_CV della feature). TIPO_SY = 1 segna la
        /// resa grafica impostata a mano. Tutto in un'operazione dell'editor; restituisce le righe scritte.
        /// </summary>
        private int ImpostaSimbologia(IFeatureLayer layer, ITable tabella, ResaGrafica resaGrafica)
        {
            int indexCampoRG = tabella.FindField(ResaGraficaNomeCampo);
            int indexCampoScala = tabella.FindField(ScalaNomeCampo);
            int indexAngolo = tabella.FindField(NomeCampoAngle);
            int indexTipoSY = tabella.FindField(TipoSYNomeCampo);
            // Built once, before the edit operation, from every row of the table. Rows without
            // ID_F go under the empty key, which never matches because features with an empty ID_F
            // are skipped. A missing key yields an empty sequence, not an exception.
            ILookup<string, IRow> righe = tabella.SearchIter(null, false).ToLookup(r => r.getValue<string>(IDFNomeCampo) ?? string.Empty);
            int elementiAggiornati = 0;

            editor.StartOperation();
            try
            {
                IEnumIDs enumIDs = ((IFeatureSelection)layer).SelectionSet.IDs;
                // IEnumIDs returns -1 after the last selected ObjectID.
                for (int featId = enumIDs.Next(); featId != -1; featId = enumIDs.Next())
                {
                    IFeature feature = layer.FeatureClass.GetFeature(featId);
                    string idf = feature.getValue<string>(IDFNomeCampo);
                    if (string.IsNullOrEmpty(idf))
                        continue;
                    // Every row sharing this ID_F is rewritten, not only the first.
                    List<IRow> daScrivere = righe[idf].ToList();
                    // Existing symbology is kept unless overwriting was chosen. Such features are
                    // not counted.
                    if (daScrivere.Any() && !resaGrafica.Sovrascrivi)
                        continue;
                    if (!daScrivere.Any())
                    {
                        IRow nuova = tabella.CreateRow();
                        nuova.set_Value(tabella.FindField(IDFNomeCampo), idf);
                        nuova.set_Value(tabella.FindField(IDCVNomeCampo), feature.getValue<string>(IDCVNomeCampo));
                        daScrivere.Add(nuova);
                    }
                    foreach (IRow row in daScrivere)
                    {
                        row.set_Value(indexCampoRG, resaGrafica.SimboloResaGrafica);
                        row.set_Value(indexCampoScala, resaGrafica.Scala);
                        // ANGLE and TIPO_SY are optional columns. ID_SY and SCALA are written
                        // without that check.
                        if (indexAngolo != -1)
                            row.set_Value(indexAngolo, resaGrafica.Angolo);
                        if (indexTipoSY != -1)
                            row.set_Value(indexTipoSY, 1);
                        row.Store();
                    }
                    // Counts features, not rows. A feature with three rows adds 1.
                    elementiAggiornati++;
                }
                editor.StopOperation("Imposta resa grafica");
            }
            catch
            {
                // Undoes every row stored so far, then rethrows so OnClick logs the error and
                // warns the user.
                editor.AbortOperation();
                throw;
            }
            return elementiAggiornati;
        }

        protected override void OnUpdate()
        {
            // Enabled only with the extension on, an edit session open, and a current proposal
            // that is neither reduced nor closed.
            bool enabled = estensione.State == ExtensionState.Enabled;

            // Come AddInTool_CopiaResaGrafica: la tabella di resa grafica si scrive in editing.
            if (enabled)
                enabled = editor.EditState == esriEditState.esriStateEditing;

            if (enabled)
                enabled = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta
                            && !(estensione.PropostaCorrente.Stato == StatoProposta.Chiusa);

            Enabled = enabled;
        }
    }
}
