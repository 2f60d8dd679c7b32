/*
 * Adds a toolbar button that, after an OK/Cancel confirmation, marks the current update proposal
 * as closed and saves it through UtilsDBTR.updatePropostaCorrente. The button is enabled only for
 * a full, non-reduced proposal that has been formally sent.
 */
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_ChiusuraProposta : Button
    {
        /// <summary>
        /// Editor extension whose PropostaCorrente is the proposal this button reads and changes.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione = null;
        public AddInButton_ChiusuraProposta()
        {
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        protected override void OnClick()
        {
            System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("Confermi di voler chiudere la proposta di aggiornamento ?", "Avviso", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question);

            // Cancel leaves both the proposal state and its saved file untouched.
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                //********************** OPERAZIONE DI CHIUSURA DELLA PROPOSTA DI AGGIORNAMENTO ********************** 
                //impostazione dello stato della proposta
                estensione.PropostaCorrente.Stato = StatoProposta.Chiusa;
                //aggiornamento del file XML della proposta
                UtilsDBTR.updatePropostaCorrente(estensione.PropostaCorrente);

                System.Windows.Forms.MessageBox.Show("La proposta di aggiornamento è stata chiusa!\n\nSi consiglia di non effettuare più nessuna operazione su essa", "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        protected override void OnUpdate()
        {

            bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;

            // Runs only when the extension is enabled. OnClick uses PropostaCorrente without a
            // null check, so it relies on this gate keeping the button disabled while no proposal
            // is loaded.
            if(enabled)
                enabled = estensione.PropostaCorrente != null && !estensione.PropostaCorrente.Ridotta 
                            && estensione.PropostaCorrente.Stato == StatoProposta.Inviata_Formalmente;

            base.Enabled = enabled;

        }

    }

}
