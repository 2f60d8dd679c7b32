/*
 * Opens the copy-and-replace log kept in the current proposal's main folder with the program
 * Windows associates with .log files, after warning the user if the file does not exist; the
 * button is enabled while the extension is on and a proposal is open.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Desktop.AddIns;
using System.Windows.Interop;
using MessageBox = System.Windows.MessageBox;

namespace LANRATEC.DBTopo.EditorArcGIS {
    public class AddInButton_ApriLogCopiaSostituzione : Button {
        AddInExtension_EditorDBTopo estensione = null;

        public AddInButton_ApriLogCopiaSostituzione() {
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        protected override void OnClick() {
            ApriFileDiLog();
        }

        private void ApriFileDiLog() {
            try {
                // Any failure here, such as a missing proposal or folder, is caught and logged.
                string file = Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, "copia_sotituisci_features.log");
                if (!File.Exists(file)) {
                    MessageBox.Show("ATTENZIONE: impossibile trovare il file di log\n" + file, "Apertura file di log", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Process.Start(file);
            }
            catch (Exception ex) {
                UiUtils.log_error("Errore imprevisto apertura file di log", ex);
            }
        }

        protected override void OnUpdate() {
            bool canUse = estensione.State == ExtensionState.Enabled;
            bool canEdit = ArcMap.Editor.EditState == esriEditState.esriStateNotEditing;
            bool canEditProp = estensione.PropostaCorrente != null;
            bool propRidotta = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Ridotta;
            // Only the extension state and the presence of a proposal decide whether the button is
            // enabled.
            Enabled = canUse && canEditProp;
        }
    }
}
