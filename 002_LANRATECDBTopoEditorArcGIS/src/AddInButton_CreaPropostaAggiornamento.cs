using System;
using System.Windows.Forms;

using LANRATEC.DBTopo.EditorArcGIS.Finestre;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;

using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Classe per la gestione del click sul pulsante di creazione di una nuova proposta di aggiornamento
    /// </summary>
    public class AddInButton_CreaPropostaAggiornamento : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        // estensione
        private AddInExtension_EditorDBTopo estensione = null;

        // frame caricamento
        private frmNuovaProposta frmNuova = null;

        /// <summary>
        /// The extension is resolved once here, so every later handler assumes the add-in extension
        /// was already loaded when the button was built.
        /// </summary>
        public AddInButton_CreaPropostaAggiornamento()
        {
            // FromID returns the single extension instance shared by all the buttons, so
            // PropostaCorrente seen here is the same one the other buttons change.
            estensione = AddInExtension_EditorDBTopo.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        /// <summary>
        /// A non-null frmNuova is the only guard against two creation windows; it is cleared only
        /// in frmNuovaProposta_FormClosed.
        /// </summary>
        protected override void OnClick()
        {
            // se c'è già un caricamento in corso esci con errore
            if (frmNuova != null)
            {
                System.Windows.Forms.MessageBox.Show("ATTENZIONE: la creazione di una nuova proposta di aggiornamento è attualmente in corso.", "Nuova proposta di aggiornamento", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // se è già presente una proposta caricata chiedi conferma
            if (estensione.PropostaCorrente != null)
            {
                // chiedi conferma
                if (System.Windows.Forms.MessageBox.Show("ATTENZIONE: tutti i dati non salvati verranno persi.\nContinuare?", "Nuova proposta di aggiornamento", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    // azzera il progetto
                    ArcMap.Application.NewDocument(false, ArcMap.Application.Templates[0]);

                    // setta il sistema di riferimento della mappa 
                    ArcMap.Document.FocusMap.SpatialReference = this.FindSpatialReference();

                    // azzera la vecchia proposta corrente
                    estensione.PropostaCorrente = null;

                    // crea un nuovo frame di caricamento della proposta
                    frmNuova = new frmNuovaProposta();

                    // aggiungi l'evento di chiusura della finestra
                    frmNuova.FormClosed += this.frmNuovaProposta_FormClosed;

                    // apri il frame
                    UiUtils.SettaFinestra(frmNuova, ArcMap.Application);
                    // The dialog is shown modeless, so OnClick returns at once and the button
                    // stays checked until the window closes.
                    frmNuova.Show();
                }
            }
            else
            {
                // setta il sistema di riferimento della mappa 
                ArcMap.Document.FocusMap.SpatialReference = this.FindSpatialReference();

                // crea un nuovo frame di caricamento della proposta
                frmNuova = new frmNuovaProposta();

                // aggiungi l'evento di chiusura della finestra
                frmNuova.FormClosed += this.frmNuovaProposta_FormClosed;

                // apri il frame
                frmNuova.Show(System.Windows.Forms.NativeWindow.FromHandle(new System.IntPtr(ArcMap.Application.hWnd)));
            }
        }

        protected override void OnUpdate()
        {
            // Creation is allowed only outside an edit session and while no creation window is
            // open; a loaded reduced proposal also disables it.
            bool enable = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled &&
                          ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing &&
                          frmNuova == null;
            if (enable)
                if (estensione.PropostaCorrente != null) enable = !estensione.PropostaCorrente.Ridotta;
            base.Enabled = enable;
            // The checked state mirrors whether the creation window is open.
            Checked = frmNuova != null;
        }

        // finestra di creazione proposta
        private void frmNuovaProposta_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Dispose then null must happen here, otherwise OnClick would keep refusing with the
            // "already in progress" warning.
            frmNuova.Dispose();
            frmNuova = null;

            // elimina gli elementi grafici visibili
            ((IGraphicsContainer)ArcMap.Document.FocusMap).DeleteAllElements();
            // Without the refresh, the removed graphic elements would stay painted until the next
            // redraw.
            ArcMap.Document.ActivatedView.Refresh();
        }

        // funzioni di supporto
        private ESRI.ArcGIS.Geometry.ISpatialReference FindSpatialReference()
        {
            ESRI.ArcGIS.Geometry.SpatialReferenceEnvironment env = new SpatialReferenceEnvironmentClass();
            ESRI.ArcGIS.Geometry.ISpatialReferenceFactory3 spRefFact = (ISpatialReferenceFactory3)env;
            ESRI.ArcGIS.Geometry.ISpatialReference spRef = null;
            try
            {
                // EPSGDefault is first tried as a projected system; an ArgumentException means the
                // code is not a projected one, so it is retried as geographic.
                spRef = (ESRI.ArcGIS.Geometry.ISpatialReference)spRefFact.CreateProjectedCoordinateSystem(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.EPSGDefault);
            }
            catch (System.ArgumentException)
            {
                try
                {
                    spRef = (ESRI.ArcGIS.Geometry.ISpatialReference)spRefFact.CreateGeographicCoordinateSystem(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.EPSGDefault);
                }
                catch (System.Exception)
                {
                    // On failure spRef stays null and null is assigned to the map's spatial
                    // reference.
                    System.Windows.Forms.MessageBox.Show("ERRORE: problemi nel caricamento del sistema di riferimento");
                }
            }
            if (spRef != null) return spRef;
            return spRef;
        }

        /// <summary>
        /// Redeclared with new so this class can set the checked state from OnUpdate.
        /// </summary>
        public new bool Checked
        {
            get { return base.Checked; }
            set { base.Checked = value; }
        }
    }
}
