using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using ESRI.ArcGIS.Geodatabase;
using System.Collections.Generic;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Desktop.AddIns;
using System.Linq;
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Catalog;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class frmSostituzione : Form
    {
        private const string OperazioniProposteRidNomeTabella = "OPERAZIONI_PROPOSTE_RID";
        private const string OperazioniProposteNomeTabella = "OPERAZIONI_PROPOSTE";
        private const string IstanzaFonteAsNomeTabella = "ISTANZA_FONTE_AS";

        public frmSostituzione()
        {
            InitializeComponent();
            estensione = (AddInExtension_EditorDBTopo)AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }


        private AddInExtension_EditorDBTopo estensione = null;
        private List<ClasseImportata> elencoClassi = null;
        private List<RelazioneImportata> elencoRelazioni = null;
        private IFeatureClass operazioniProposteRidTabella = null;

        /// <summary>
        /// The parameter hides the field of the same name. The field is filled only by CaricaClassi
        /// at run time.
        /// </summary>
        public void CaricaElementi(List<ClasseImportata> elencoClassi)
        {
            this.lbElementi.Items.Clear();
            this.lbElementi.Items.AddRange(elencoClassi.ToArray());
        }
		
		public void CaricaElementi(List<IFeatureLayer> elencoLayer)
        {
            this.lbElementi.Items.Clear();
			
			// Each class is followed in the list by the relations it reaches that were not already
			// listed.
			foreach (IFeatureLayer layer in elencoLayer)
			{
				this.lbElementi.Items.Add(new ClasseImportata() { Classe = layer.FeatureClass , Nome = layer.Name});
                AggiungiRelazioni(layer, elencoLayer);
            }
		}

        private void AggiungiRelazioni(IFeatureLayer pLayer, List<IFeatureLayer> elencoLayer)
        {
            IFeatureClass featureClass = pLayer.FeatureClass;
            IQueryFilter query = new QueryFilterClass();
            query.WhereClause = "TP_MODIF >= 100";

            // A layer with no feature having TP_MODIF >= 100 adds no relations.
            int featureCount = featureClass.FeatureCount(query);
            if (!(featureCount > 0))return;
            
            //1. Relazioni di tipo 3
            //   Se una delle classi origine/destinazione è editabile l'altra diventa editabile
            string nome = UiUtils.GetNome(featureClass);
            var relazioniTipoTreConInNome = estensione.Relazioni.Where(r => r.Cardinalita == "3" && (r.Origine == nome || r.Destinazione == nome));
            foreach (var relazione in relazioniTipoTreConInNome)
            {
                var opposto = relazione.Origine == nome ? relazione.Destinazione : relazione.Origine;
                // SingleOrDefault throws if two layers share the dataset name of the opposite
                // class.
                var oppostoFeatureLayer = elencoLayer.SingleOrDefault(l => ((IDataset)l.FeatureClass).Name == opposto);
                if (oppostoFeatureLayer == null) continue;
                // A relation is listed only if both ends have modified features and its table
                // exists in the modified class's workspace.
                int oppostoFeatureCount = oppostoFeatureLayer.FeatureClass.FeatureCount(query);
                if (!(oppostoFeatureCount > 0)) continue;
                ITable tabellaRelazione = UiUtils.get_standalone_table(((IDataset)featureClass).Workspace, relazione.Tabella);
                if (tabellaRelazione == null) continue;
                // Skips a relation table already in the list, so a relation reached from both of
                // its classes appears only once.
                if (this.lbElementi.Items.OfType<RelazioneImportata>().Count(sr => ((IDataset)sr.Tabella).Name == relazione.Tabella) > 0) continue;
                this.lbElementi.Items.Add(new RelazioneImportata()
                {
                    Tabella = tabellaRelazione,
                    Nome = string.Format("Rel. {0} <-> {1} ({2})", pLayer.Name, oppostoFeatureLayer.Name, relazione.Tabella)
                });
            }


            //2. Relazioni di tipo 2 con origine nella classe modificata
            var relazioniTipoDueConDestinazioneInNome = estensione.Relazioni.Where(r => r.Cardinalita == "2" && r.Origine == nome);
            foreach (var relazione in relazioniTipoDueConDestinazioneInNome)
            {
                var tabellaNome = relazione.Destinazione;
                ITable tabellaRelazione = UiUtils.get_standalone_table(((IDataset)featureClass).Workspace, tabellaNome);
                if (tabellaRelazione == null) continue;
                if (this.lbElementi.Items.OfType<RelazioneImportata>().Count(sr => ((IDataset)sr.Tabella).Name == tabellaNome) > 0) continue;
                this.lbElementi.Items.Add(new RelazioneImportata()
                {
                    Tabella = tabellaRelazione,
                    Nome = string.Format("Rel. {0} <- {1}" , pLayer.Name, tabellaNome)
                });
            }
            query = null;
        }

        private void cmdSostituisci_Click(object sender, EventArgs e)
        {
            Sostituisci();
        }

        /// <summary>
        /// The steps must run in this order. The backup comes first because step 3 empties the
        /// original classes and cannot be undone. The checked items are read before anything is
        /// deleted. Deletion comes before append so the reduced rows replace the originals instead
        /// of sitting next to them. Codes are only reset once the appended rows exist.
        /// </summary>
        private void Sostituisci()
        {
            frmElaborazioni form = null;
            try
            {
                // Every later step opens its own edit session, either through ArcMap.Editor or
                // IWorkspaceEdit, on the edit workspace.
                if (ArcMap.Editor.EditState == esriEditState.esriStateEditing)
                {
                    MessageBox.Show("E' necessaria terminare la sessione di editing", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                DialogResult dr = MessageBox.Show("ATTENZIONE: La Sostituzione Classi/Relazioni può impiegare\ndiversi minuti, una volta avviata non è interrompibile.\nQualora si verificasse un problema durante l'elaborazione\nsarà necessario effettuare il ripristino delle classi dal\nbackup creato automaticamente dalla procedura.\n\nAvviare le elaborazioni ?", "Avviso",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr != DialogResult.OK) return;

                // The flag is cleared in the finally block together with the map freeze and the
                // cursor, so it is reset on every early return or exception.
                estensione.PropostaCorrente.ImportRidottaAvviata = true;
                this.Cursor = Cursors.WaitCursor;
                UiUtils.clear_selection(ArcMap.Document);
                UiUtils.refresh_view(ArcMap.Document);
                UiUtils.freeze_map(true);
                this.Focus();




                form = new frmElaborazioni("Sostituzione classi/relazioni");
                UiUtils.SettaFinestra(form, ArcMap.Application);
                form.AggiungiOperazioni(new string[]
                {
                    "Creazione backup",
                    "Caricamento classi selezionate",
                    "Eliminazione features sulla PdA originale",
                    "Accodamento da PdA ridotta a PdA originale",
                    "Aggiornamento features importate",
                    "Aggiornamento Fonti",
                    "Aggiornamento tabella delle Operazioni"
                });
                form.Show();
                // Lets the progress form paint before the long blocking steps start on this same
                // thread.
                System.Windows.Forms.Application.DoEvents();
                #region Creazione backup

                int step = 0;

                form.SetStepElaborazione(step, Stato.InCorso);
                //1. Creazione backup
                try
                {
                    AddInButton_CreaBackup buttonCreaBackup = (AddInButton_CreaBackup)AddIn.FromID<AddInButton_CreaBackup>(ThisAddIn.IDs.AddInButton_CreaBackup);
                    if (buttonCreaBackup == null) throw new Exception("Impossibile trovare il pulsante per la creazione dei backup");
                    // The backup name is stamped to the second, so two runs within the same second
                    // would ask for the same name.
                    buttonCreaBackup.CreaBackup(string.Format("backup_sostituzione_{0:yyyyMMdd_HHmmss}", DateTime.Now),true,true);
                }
                catch(Exception ex)
                {
                    UiUtils.log_error("Errore creazione backup", ex);
                    form.SetStepElaborazione(step, Stato.Errore);
                    return; //errore
                }
                form.SetStepElaborazione(step, Stato.Passato);

                // A cancel request is honoured only between steps, never inside one. After the
                // fifth step nothing checks it, so fonti and operations always run once the
                // features are updated.
                if (form.Annulla)
                {
                    form.Annullata();
                    return;
                }
                #endregion

                #region Caricamento elementi selezionati

                form.SetStepElaborazione(++step, Stato.InCorso);
                try
                {
                    CaricaClassi();
                    // Needs elencoClassi filled by the line above, because the table is taken from
                    // the first selected class's workspace. With no class selected, the field
                    // keeps its previous value.
                    CaricaTabellaOperazioniProposteRid();
                }
                catch(Exception ex)
                {
                    UiUtils.log_error("Errore caricamento classi selezionate",ex);
                    form.SetStepElaborazione(step, Stato.Errore);
                    return; //errore
                }

                form.SetStepElaborazione(step, Stato.Passato);

                if (form.Annulla)
                {
                    form.Annullata();
                    return;
                }

                #endregion

                #region Eliminazione originali
                form.SetStepElaborazione(++step, Stato.InCorso);
                try
                {
                    DeleteOriginali();
                }
                catch(Exception ex)
                {
                    UiUtils.log_error ( "Errore cancellazione feature originali", ex);
                    form.SetStepElaborazione(step, Stato.Errore);
                    return; //errore
                }

                form.SetStepElaborazione(step, Stato.Passato);
                if (form.Annulla)
                {
                    form.Annullata();
                    return;
                }


                #endregion

                #region Append

                form.SetStepElaborazione(++step, Stato.InCorso);
                try
                {
                    AppendRidotte();
                }
                catch(Exception ex)
                {
                    UiUtils.log_error("Errore append feature proposta ridotta", ex );
                    form.SetStepElaborazione(step, Stato.Errore);
                    return; //errore
                }

                form.SetStepElaborazione(step, Stato.Passato);
                if (form.Annulla)
                {
                    form.Annullata();
                    return;
                }


                #endregion

                #region Aggiornamento elementi importati
                form.SetStepElaborazione(++step, Stato.InCorso);
                try
                {
                    AggiornaFeature();
                }
                catch(Exception ex)
                {
                    UiUtils.log_error("Errore aggiornamento feature importate", ex);
                    form.SetStepElaborazione(step, Stato.Errore);
                    return; //errore
                }

                form.SetStepElaborazione(step, Stato.Passato);
                if (form.Annulla)
                {
                    form.Annullata();
                    return;
                }


                #endregion

                #region Aggiornamento fonti
                form.SetStepElaborazione(++step, Stato.InCorso);
                try
                {
                    AggiornamentoFonti();
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore aggiornamento fonti", ex);
                    form.SetStepElaborazione(step, Stato.Errore);
                    return; //errore
                }

                form.SetStepElaborazione(step, Stato.Passato);

                #endregion

                #region Aggiornamento Tabella Operazioni
                form.SetStepElaborazione(++step, Stato.InCorso);
                try
                {
                    AggiornaTabellaOperazioni();
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore aggiornamento tabella operazioni", ex);
                    form.SetStepElaborazione(step, Stato.Errore);
                    return; //errore
                }

                form.SetStepElaborazione(step, Stato.Passato);
                #endregion
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore inaspettato sostituzione", ex);
            }
            finally
            {
                UiUtils.freeze_map(false);
                this.Cursor = Cursors.Arrow;
                estensione.PropostaCorrente.ImportRidottaAvviata = false;
            }

            if (form != null) form.Close();
                        
            MessageBox.Show("Sostituzione completata correttamente", "Sostituzione Classi/Tabelle", MessageBoxButtons.OK, MessageBoxIcon.Information);

        }

        private void AggiornamentoFonti()
        {
            IMap map = ArcMap.Document.FocusMap;
            IWorkspace w = GetWorkspaceClassi();
            
            ITable istanzaFonte = UiUtils.get_standalone_table(w, IstanzaFonteAsNomeTabella);
            IWorkspaceEdit wse = w as IWorkspaceEdit;
            Dictionary<int, IWorkspace> workspaceFonti = new Dictionary<int, IWorkspace>();
            // The edit session is started without undo. It is saved only if every class and fonte
            // went through, and discarded on any exception, which is then rethrown to the caller.
            wse.StartEditing(false);
            try
            {

                foreach (ClasseImportata ci in elencoClassi)
                {
                    IWorkspace workspaceClasse = ((ci.Classe as IDataset).Workspace);
                    //cerca nella classi delle istanze fonti da scaricare
                    ITable tableIstanzaFonte = UiUtils.get_standalone_table(workspaceClasse, IstanzaFonteAsNomeTabella + Properties.Resources.SUFFISSO_CLASSI_RINOMINATE);

                    string nomeClasse = UiUtils.GetNome(ci.Classe).Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, "");
                    // Classes with no TY_E default value are skipped. SingleOrDefault throws if
                    // the defaults hold more than one TY_E entry for the same class.
                    var elemento = estensione.ValoriDefault.SingleOrDefault(v => v.Classe == nomeClasse && v.Campo == "TY_E");
                    if (elemento == null) continue;
                    string tyE = elemento.Valore;
                    IQueryFilter query = new QueryFilterClass();
                    // Single quotes are doubled so the value stays a valid SQL string literal.
                    query.WhereClause = string.Format("TY_E = '{0}'", (tyE ?? string.Empty).Replace("'", "''"));

                    // Existing rows for this TY_E are removed before copying, so running it again
                    // replaces them rather than duplicating them.
                    istanzaFonte.DeleteSearchedRows(query);
                    ICursor cr = tableIstanzaFonte.Search(query, false);
                    IRow r = cr.NextRow();
                    while (r != null)
                    {
                        try
                        {
                            // The first class workspace seen for an ID_FONTE is the one its fonte
                            // is copied from. A row whose ID_FONTE is missing or not an int is
                            // still copied, but it queues no fonte.
                            var idFonteIndex = r.Fields.FindField("ID_FONTE");
                            var idFonte = (int)r.Value[idFonteIndex];
                            if (!workspaceFonti.ContainsKey(idFonte)) workspaceFonti.Add(idFonte, workspaceClasse);
                        }
                        catch { } //skip

                        IRow newRow = istanzaFonte.CreateRow();
                        UiUtils.copia_valori_2(r, newRow);
                        newRow.Store();
                        // next
                        r = cr.NextRow();
                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cr);
                    cr = null;
                    tableIstanzaFonte = null;
                    workspaceClasse = null;
     
                }

                istanzaFonte = null;

                //scarica le fonti
                IFeatureClass fonte = UiUtils.get_feature_class(w, "FONTE");
                foreach (int idFonte in workspaceFonti.Keys)
                {

                    IWorkspace fonteWorkspace = workspaceFonti[idFonte];

                    IFeatureClass fonteRid = UiUtils.get_feature_class(fonteWorkspace, "FONTE_RID");
                    IQueryFilter query = new QueryFilterClass();
                    query.WhereClause = string.Format("ID_FONTE = {0}", idFonte);

                    // A fonte is copied from FONTE_RID only when FONTE has no row with that
                    // ID_FONTE, so fonti already present are kept as they are.
                    if (!(fonte.FeatureCount(query) > 0))
                    {
                        IFeatureCursor fcr = fonteRid.Search(query, false);
                        IFeature f = fcr.NextFeature();
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(fcr);
                        fcr = null;

                        if (f == null) 
                            UiUtils.log_error(string.Format("Errore aggiornamento fonti: fonte con ID_FONTE = {0} non trovata", idFonte));
                        else
                        {

                            IFeature nuova = fonte.CreateFeature();
                            UiUtils.copia_valori_2(f, nuova);
                            nuova.Store();
                        }
                    }
                    query = null;
                    fonteRid = null;
                    fonteWorkspace = null;
                }
                // Fonti are only rewritten here, never deleted. With doCancella false, a FONTE
                // code ending in 5 goes on to the iVal >= 10 branch like any other code.
                CancellaEFixaModif(fonte, false);

                wse.StopEditing(true);
            }
            catch
            {
                wse.StopEditing(false);
                throw;
            }

            wse = null;
            w = null;

        }

        private void CaricaClassi()
        {
            this.elencoClassi = new List<ClasseImportata>();
            this.elencoRelazioni = new List<RelazioneImportata>();
            // Only checked items take part. A class and a relation go into separate lists because
            // they are deleted, appended and logged differently.
            foreach (var item in this.lbElementi.CheckedItems)
            {
                if (item is ClasseImportata) this.elencoClassi.Add(item as ClasseImportata);
                if (item is RelazioneImportata) this.elencoRelazioni.Add(item as RelazioneImportata);
            }
        }

        private void DeleteOriginali()
        {
            IWorkspace workspaceClassi = GetWorkspaceClassi();
            Geoprocessor gp = new Geoprocessor();
            gp.AddOutputsToMap = false;
            foreach (ClasseImportata ci in this.elencoClassi)
            {
                var nome = UiUtils.GetNome(ci.Classe);
                // Replace drops every occurrence of the suffix, not only a trailing one. The
                // result must be the name of the original class in the edit workspace.
                IFeatureClass inputFeatureClass = UiUtils.get_feature_class(workspaceClassi, nome.Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, ""));
                // The tool is given the class itself, not a layer, so all of its features are
                // deleted.
                DeleteFeatures deleteFeatures = new DeleteFeatures(inputFeatureClass);
                // A null result means the tool failed. Its messages become the exception text,
                // which ends the step.
                object result = gp.Execute(deleteFeatures, null);
                object messages = null;
                if (result == null)throw new Exception(gp.GetMessages(ref messages));
            }
            foreach (RelazioneImportata ri in this.elencoRelazioni)
            {
                var nome = UiUtils.GetNome(ri.Tabella);
                ITable inputTabella = UiUtils.get_standalone_table(workspaceClassi, nome.Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, ""));
                DeleteRows deleteRows = new DeleteRows(inputTabella);
                object result = gp.Execute(deleteRows, null);
                object messages = null;
                if (result == null)throw new Exception(gp.GetMessages(ref messages));
            }
            gp = null;
            workspaceClassi = null;
        }

        private void AppendRidotte()
        {
            IWorkspace workspaceClassi = GetWorkspaceClassi();

            Geoprocessor gp = new Geoprocessor();
            gp.AddOutputsToMap = false;
            foreach (ClasseImportata ci in this.elencoClassi)
            {
                var nome = UiUtils.GetNome(ci.Classe);
                IFeatureClass targetFeatureClass = UiUtils.get_feature_class(workspaceClassi, nome.Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, ""));
                // Appends into the original class found by stripping the suffix from the reduced
                // class's name.
                Append a = new Append(ci.Classe, targetFeatureClass);
                object result = gp.Execute(a, null);
                object messages = null;
                if (result == null)throw new Exception(gp.GetMessages(ref messages));
            }
            foreach (RelazioneImportata ri in this.elencoRelazioni)
            {
                var nome = UiUtils.GetNome(ri.Tabella);
                ITable targetTabella = UiUtils.get_standalone_table(workspaceClassi, nome.Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, ""));
                Append a = new Append(ri.Tabella, targetTabella);
                object result = gp.Execute(a, null);
                object messages = null;
                if (result == null)throw new Exception(gp.GetMessages(ref messages));
            }
            gp = null;
            workspaceClassi = null;
        }

        private void AggiornaFeature()
        {
            IWorkspace workspaceClassi = GetWorkspaceClassi();

            ///Loop sulle classi importate
            bool errore = false;
            // All code updates form one edit operation. On any error the operation is aborted and
            // the session is stopped without saving, so no class is left half-updated.
            ArcMap.Editor.StartEditing(workspaceClassi);
            ArcMap.Editor.StartOperation();
            try
            {
                foreach (ClasseImportata ci in this.elencoClassi)
                {
                    var nome = UiUtils.GetNome(ci.Classe);
                    var nomePda = nome.Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, "");
                    IFeatureClass classe = UiUtils.get_feature_class(workspaceClassi, nomePda);
                    CancellaEFixaModif(classe);

                }
                ArcMap.Editor.StopOperation("fix");
            }
            catch(Exception ex)
            {
                UiUtils.log_error("Errore cancellazione", ex);
                errore = true;
                ArcMap.Editor.AbortOperation();
            }

            ArcMap.Editor.StopEditing(!errore);
            workspaceClassi = null;
            if (errore) throw new Exception("Si è verificato un errore di cancellazione");
        }



        private void CaricaTabellaOperazioniProposteRid()
        {
            if (this.elencoClassi != null && this.elencoClassi.Any())
            {
                IFeatureClass firstLayer = this.elencoClassi.First().Classe as IFeatureClass;
                IDataset ds = (IDataset)firstLayer;
                operazioniProposteRidTabella = UiUtils.get_feature_class(ds.Workspace, OperazioniProposteRidNomeTabella);
            }
        }

        private void AggiornaTabellaOperazioniByNomeClasse(IFeatureClass operazioniProposteOriginali, string nomeClasse)
        {
            // With no reduced operations table, or one lacking a RIDOTTA field, nothing is copied
            // and no error is raised.
            if (operazioniProposteRidTabella == null) return;
            var indexRidotta = operazioniProposteRidTabella.FindField("RIDOTTA");
            if (indexRidotta == -1) return;
            var elemento = this.estensione.ValoriDefault.SingleOrDefault(v => v.Classe == nomeClasse && v.Campo == "TY_E");
            var q = new QueryFilterClass();
            if (elemento == null)
            {
                q.WhereClause = string.Format("CLASSE = '{0}' AND RIDOTTA = 1", nomeClasse.Replace("'", "''"));
            }
            else
            {
                // When the class has a TY_E default, operations recorded on ISTANZA_FONTE_AS for
                // that TY_E are copied too. They match the fonte instances copied in the previous
                // step.
                q.WhereClause = string.Format("(CLASSE = '{0}' OR (TY_E = '{1}' and CLASSE = 'ISTANZA_FONTE_AS')) AND RIDOTTA = 1", nomeClasse.Replace("'", "''"), (elemento.Valore ?? string.Empty).Replace("'", "''"));
            }
            var val = operazioniProposteRidTabella.SearchIter(q, false);
            foreach (IFeature feature in val)
            {
                IFeature newFeature = operazioniProposteOriginali.CreateFeature();
                UiUtils.copia_valori_2(feature, newFeature);
                newFeature.Store();
                newFeature = null;
            }
            q = null;
        }

        private void AggiornaTabellaOperazioni()
        {
            IWorkspace workspaceClassi = GetWorkspaceClassi();

            ///Loop sulle classi importate
            bool errore = false;
            // As in AggiornaFeature, all copied operations are saved together or discarded
            // together.
            ArcMap.Editor.StartEditing(workspaceClassi);
            ArcMap.Editor.StartOperation();
            try
            {
                IFeatureClass operazioniProposteOriginali = UiUtils.get_feature_class(workspaceClassi, OperazioniProposteNomeTabella);
                foreach (ClasseImportata ci in this.elencoClassi)
                {
                    var nome = UiUtils.GetNome(ci.Classe);
                    var nomePda = nome.Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, "");
                    AggiornaTabellaOperazioniByNomeClasse(operazioniProposteOriginali, nomePda);
                }
                foreach (RelazioneImportata ri in this.elencoRelazioni)
                {
                    var nome = UiUtils.GetNome(ri.Tabella);
                    var nomePda = nome.Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, "");
                    AggiornaTabellaOperazioniByNomeClasse(operazioniProposteOriginali, nomePda);
                }

                ArcMap.Editor.StopOperation("Aggiorna Tabella Operazioni");
                operazioniProposteOriginali = null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore cancellazione", ex);
                errore = true;
                ArcMap.Editor.AbortOperation();
            }

            ArcMap.Editor.StopEditing(!errore);
            workspaceClassi = null;
            if (errore) throw new Exception("Si è verificato un errore di cancellazione");
        }



        /// <summary>
        /// Rewrites TP_MODIF codes and deletes features whose code ends in 5, but only when
        /// doCancella is true. Rows with a null code are never read. The value is left-padded to
        /// three digits and only the last three are kept. So 125 becomes "125" and is deleted, 123
        /// is stored as 3, 120 is stored as null, 7 is left alone, and 1000 reads as "000" and is
        /// skipped. A single-digit 5 ("005") also ends in 5, so it is deleted too.
        /// </summary>
        private void CancellaEFixaModif(IFeatureClass classe, bool doCancella = true)
        {
            int fieldIndex = classe.Fields.FindField("TP_MODIF");
            if (fieldIndex < 0) return;
            IQueryFilter query = new QueryFilterClass();
            query.WhereClause = "TP_MODIF IS NOT NULL";

            IFeatureCursor fc = classe.Search(query, false);
            IFeature f = fc.NextFeature();
            while (f != null)
            {
                string str = string.Format("000{0}", f.Value[fieldIndex]);
                str = str.Substring(str.Length - 3);
                // int.Parse throws if the stored value is not an integer, for example text with a
                // decimal point. The exception ends the enclosing step.
                var iVal = int.Parse(str);
                if (str != "000")
                {
                    if (str[2] == '5' & doCancella)
                    {
                        f.Delete();
                    }
                    else if (iVal >= 10)
                    {
                        var newVal = int.Parse(str.Substring(str.Length - 1));
                        if (newVal != 0) f.Value[fieldIndex] = newVal;
                        else f.Value[fieldIndex] = DBNull.Value;
                        f.Store();
                    }
                }

                f = fc.NextFeature();
            }

            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(fc);
            fc = null;
            query = null;

        }

        /// <summary>
        /// Picks the map workspace that is a personal geodatabase (.mdb) under the local repository
        /// path and equals the current proposal's edit workspace. All comparisons ignore case. It
        /// returns null when none matches.
        /// </summary>
        private IWorkspace GetWorkspaceClassi()
        {
            List<IWorkspace> workspaces = UiUtils.cerca_workspace(ArcMap.Document.FocusMap);

            foreach (IWorkspace workspace in workspaces)
            {
                if (workspace.Type == esriWorkspaceType.esriLocalDatabaseWorkspace)
                {
                    if (workspace.PathName != string.Empty)
                    {
						string path = workspace.PathName.ToLower();
                        if (path.Contains(Settings.Default.PathRepositoryLocale.ToLower()))
                        {
                            if(path.EndsWith(".mdb"))
                            {
								if (path == this.estensione.PropostaCorrente.WorkspaceClassiEdit.ToLower())
                                {
                                    return workspace;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        private void cmdAnnulla_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmSostituzione_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult = this.DialogResult;
        }

        private bool autocheck = false;

        private void lbElementi_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                // SetItemChecked raises ItemCheck again. This flag keeps those nested calls from
                // re-running the loop.
                if (autocheck) return;
                // Holding any modifier key while checking an item applies the same state to every
                // item in the list.
                if (ModifierKeys != Keys.None)
                {
                    autocheck = true;
                    for (int i = 0; i < this.lbElementi.Items.Count; i++) this.lbElementi.SetItemChecked(i, e.NewValue == CheckState.Checked);
                    autocheck = false;
                }
            }
            catch { }

        }
    }
}
