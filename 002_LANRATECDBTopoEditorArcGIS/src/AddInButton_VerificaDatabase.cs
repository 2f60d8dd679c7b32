/*
 * Prepares the geodatabase behind the current map for editing and records the result. A click is
 * allowed only outside an edit session. It takes the first workspace found in the focus map, opens
 * or creates the LOG_CHECK_DB table, and asks for confirmation when an "OK" row already exists.
 * Verification adds DT_CREAZ and DT_MODIF date fields to each feature class that has neither. The
 * outcome is written to the log table as OK or KO with the current time and shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.esriSystem;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_VerificaDatabase : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        /// <summary>
        /// Read only by OnUpdate; if FromID throws, the error is logged and the field stays null.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione = null;

        public AddInButton_VerificaDatabase()
        {
            try
            {
                estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore di inizializzazione bottone", ex);
            }
        }

        protected override void OnClick()
        {
            // Verification changes feature class schemas by adding fields, so it is refused while
            // editing.
            if (ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateEditing)
            {
                MessageBox.Show("E' necessario terminare la sessione di editing per verificare il database", "Verifica database",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                using (frmCaricamento loadingForm = new frmCaricamento("Verifica database..."))
                {
                    UiUtils.SettaFinestra(loadingForm, ArcMap.Application);
                    loadingForm.Show();
                    Application.DoEvents();

                    try
                    {
                        // Only the first workspace is checked; with none found the click ends with
                        // no message, and with more than two it returns before any check.
                        List<IWorkspace> workspaces = UiUtils.cerca_workspace(ArcMap.Document.FocusMap);
                        if (workspaces.Count > 0)
                        {
                            if (workspaces.Count > 2) return;
                            IWorkspace2 clWorkspace = workspaces[0] as IWorkspace2;
                            IFeatureWorkspace featWork = clWorkspace as IFeatureWorkspace;
                            ITable mytable = null;
                            bool nuovaTabella = false;
                            // The log table is created on first use; a new table has no rows, so
                            // the already-verified query is skipped for it.
                            if (clWorkspace.get_NameExists(esriDatasetType.esriDTTable, "LOG_CHECK_DB"))
                            {
                                mytable = featWork.OpenTable("LOG_CHECK_DB");
                            }
                            else
                            {
                                mytable = CreaTabellaLog(ref featWork, "LOG_CHECK_DB");
                                nuovaTabella = true;
                            }
                            bool fine = false;
                            bool proseguo = true;
                            //se non ho il campo vuol dire che devo comunque procedere alla verifica
                            if (!nuovaTabella)
                            {
                                IQueryFilter queryFil = new QueryFilter();
                                queryFil.WhereClause = "Descrizione = 'OK'";
                                // Any earlier OK row counts. Declining sets fine without running
                                // the check again, so the success message is still shown.
                                if (mytable.RowCount(queryFil) > 0)
                                {
                                    if (MessageBox.Show("Il database è già verificato, verifico nuovamente?", "Conferma verifica", 
                                        MessageBoxButtons.YesNo) != DialogResult.Yes)
                                    {
                                        fine = true;
                                        proseguo = false;
                                    }
                                }
                            }

                            if (proseguo)
                            {
                                // VerificaDatabase returns false when adding a field fails for
                                // any class, as AggiungiCampi logs its error and passes it on.
                                string esito = (VerificaDatabase(workspaces[0]) ? "OK" : "KO");

                                // If CreaTabellaLog returned null or the insert throws, the error
                                // is logged here and fine stays false, so the not-verified message
                                // appears even when the check itself gave OK.
                                try
                                {
                                    //creo il recordset per popolare la tabella
                                    InserisciRiga(ref mytable, esito);
                                    fine = (esito == "OK");
                                }
                                catch (Exception ex)
                                {
                                    UiUtils.log_error("Errore creazione riga", ex);
                                }
                            }
                            if (fine)
                            {
                                MessageBox.Show("Database verificato correttamente, ora è possibile eseguire editing", "Verifica completata",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                            {
                                MessageBox.Show("Database non verificato, impossibile eseguire editing", "Verifica completata",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                            mytable = null;
                            featWork = null;
                            clWorkspace = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore verifica editing", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one log row holding the outcome text and the current time.
        /// </summary>
        private void InserisciRiga(ref ESRI.ArcGIS.Geodatabase.ITable tabella, string valore)
        {
            IRow row = tabella.CreateRow();
            row.set_Value(row.Fields.FindField("Descrizione"), valore);
            row.set_Value(row.Fields.FindField("Data"), DateTime.Now);
            row.Store();
        }

        /// <summary>
        /// Opens each feature class name the workspace lists and passes it to AggiungiCampi. The
        /// first exception stops the loop, so classes after a failing one are not processed, and
        /// the result is false.
        /// </summary>
        private bool VerificaDatabase(IWorkspace workspace)
        {
            IFeatureWorkspace featWork;
            try
            {
                featWork = workspace as IFeatureWorkspace;
                IEnumDatasetName enumNomi = workspace.get_DatasetNames(esriDatasetType.esriDTFeatureClass);
                IDatasetName dsName = enumNomi.Next();
                while (dsName != null)
                {
                    string name = dsName.Name;

                    IFeatureClass fc = featWork.OpenFeatureClass(name);
                    AggiungiCampi(ref fc);

                    fc = null;

                    dsName = enumNomi.Next();
                }


                ComReleaser.ReleaseCOMObject(enumNomi);
                enumNomi = null;
                featWork = null;
                // tutti gli strati monitorati sono stati verificati e quindi è tutto OK
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione campi data", ex);
            }

            return false;
        }

        private void AggiungiCampi(ref IFeatureClass fc)
        {
            try
            {
                // Fields are added only when neither DT_CREAZ nor DT_MODIF exists, so a second run
                // leaves the class as it is.
                if (fc.FindField("DT_CREAZ") < 0 && fc.FindField("DT_MODIF") < 0)
                {
                    // Both fields are nullable, so existing features hold no value in them until
                    // edits fill them.
                    IField f = new FieldClass();
                    IFieldEdit fe = (IFieldEdit)f;
                    fe.Name = "DT_CREAZ";
                    fe.Type = esriFieldType.esriFieldTypeDate;
                    fe.IsNullable = true;
                    fe.AliasName = "DT_CREAZ";
                    fe.Editable = true;
                    fc.AddField(f);

                    f = new FieldClass();
                    fe = (IFieldEdit)f;
                    fe.Name = "DT_MODIF";
                    fe.Type = esriFieldType.esriFieldTypeDate;
                    fe.IsNullable = true;
                    fe.AliasName = "DT_MODIF";
                    fe.Editable = true;
                    fc.AddField(f);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore aggiunta campi data", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a plain object table from the required fields of an ObjectClassDescription plus
        /// Descrizione, a 255-character string, and Data, a date. If creation fails it logs the
        /// error and returns null.
        /// </summary>
        private ITable CreaTabellaLog(ref IFeatureWorkspace featWork, string nome)
        {
            try
            {
                ESRI.ArcGIS.esriSystem.UID idTable = new ESRI.ArcGIS.esriSystem.UIDClass();
                idTable.Value = "esriGeoDatabase.Object";

                ESRI.ArcGIS.Geodatabase.IObjectClassDescription ocDesc;
                ocDesc = new ObjectClassDescriptionClass();
                IFields fields = ocDesc.RequiredFields;
                IFieldsEdit fieldsEdit = (IFieldsEdit)fields;

                IField pFld = new FieldClass();
                IFieldEdit fldEdit = (IFieldEdit)pFld;
                fldEdit.Name = "Descrizione";
                fldEdit.Type = esriFieldType.esriFieldTypeString;
                fldEdit.IsNullable = true;
                fldEdit.AliasName = "Descrizione";
                fldEdit.Editable = true;
                fldEdit.Length = 255;
                fieldsEdit.AddField(pFld);

                pFld = new FieldClass();
                fldEdit = (IFieldEdit)pFld;
                fldEdit.Name = "Data";
                fldEdit.Type = esriFieldType.esriFieldTypeDate;
                fldEdit.IsNullable = true;
                fldEdit.AliasName = "Data";
                fldEdit.Editable = true;
                fieldsEdit.AddField(pFld);

                fields = fieldsEdit;

                // The description's InstanceCLSID gives a plain object class; the null arguments
                // leave the class extension and the configuration keyword unset.
                return featWork.CreateTable(nome, fields, ocDesc.InstanceCLSID, null, null);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore creazione tabella di log", ex);
            }
            return null;
        }

        protected override void OnUpdate()
        {
            // Enabled whenever the extension is enabled, whatever the edit state; OnClick handles
            // an open edit session itself.
            bool abilitato = (estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled);
            this.Enabled = abilitato;
        }
    }
}
