using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Editor;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Sostituisce le classi della proposta con quelle importate da una PdA ridotta: i layer della
    /// mappa con il suffisso delle classi rinominate, caricati da AddInButton_CaricamentoDatiImport.
    /// </summary>
    public class AddInButton_Sostituzione : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        AddInExtension_EditorDBTopo estensione = null;
        public AddInButton_Sostituzione()
        {
            estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        protected override void OnClick()
        {
            try
            {
                List<IFeatureLayer> importati = UiUtils.get_all_feature_layer(ArcMap.Document.FocusMap, Properties.Resources.SUFFISSO_CLASSI_RINOMINATE);
                using (frmSostituzione frm = new frmSostituzione())
                {
                    // l'elenco propone le classi importate e le relazioni che raggiungono
                    frm.CaricaElementi(importati);
                    UiUtils.SettaFinestra(frm, ArcMap.Application);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore imprevisto sostituzione classi", ex);
            }
        }

        protected override void OnUpdate()
        {
            bool enabilitato = estensione.State == ExtensionState.Enabled;
            bool notEditing = ArcMap.Editor.EditState == esriEditState.esriStateNotEditing;
            bool propostaInCorso = estensione.PropostaCorrente != null && !(estensione.PropostaCorrente.Stato == Utils.StatoProposta.Chiusa);
            // Come il caricamento dei dati di import: solo sulla proposta completa, aperta, fuori
            // dall'editing.
            bool propostaRidotta = estensione.PropostaCorrente != null ? estensione.PropostaCorrente.Ridotta : false;

            Enabled = enabilitato && notEditing && propostaInCorso && !propostaRidotta;
        }
    }
}
