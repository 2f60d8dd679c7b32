using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;

using SGSortableBindingList = LANRATEC.DBTopo.EditorArcGIS.SGSortableBindingList<LANRATEC.DBTopo.EditorArcGIS.ValoriDefaultProposta>;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Designer class of the dockable window add-in. It contains user interfaces that
    /// make up the dockable window.
    /// </summary>
    public class AddInDock_ModificaProposta : UserControl
    {
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.TabControl tcProposta;
        private System.Windows.Forms.TabPage tpMetadati;
        private System.Windows.Forms.GroupBox gbSezione;
        private System.Windows.Forms.GroupBox gbAggiornamento;
        private System.Windows.Forms.Label lblTpProcAm;
        private System.Windows.Forms.Label lblScalaAgg;
        private System.Windows.Forms.Label lblDataFine;
        private System.Windows.Forms.Label lblDataIni;
        private System.Windows.Forms.Label lblEnte;
        private System.Windows.Forms.Label lblTipo;
        private System.Windows.Forms.ComboBox cbTipoAggiornamento;
        private System.Windows.Forms.ComboBox cbScalaAgg;
        private System.Windows.Forms.DateTimePicker dpFine;
        private System.Windows.Forms.DateTimePicker dpInizio;
        private System.Windows.Forms.TextBox txtTpProcAm;
        private System.Windows.Forms.TextBox txtTipoSez;
        private System.Windows.Forms.Label lblTipoSez;
        private System.Windows.Forms.TextBox txtNomeSez;
        private System.Windows.Forms.Label lblNomeSez;
        private System.Windows.Forms.Button btnDelSez;
        private System.Windows.Forms.Button btnCreaSez;
        private System.Windows.Forms.TextBox txtScalaSezHidden;
        private System.Windows.Forms.TextBox txtDtFine;
        private System.Windows.Forms.TextBox txtDtInizio;
        private System.Windows.Forms.TabPage tpDettagli;
        private System.Windows.Forms.GroupBox gbInvioFormale;
        private System.Windows.Forms.CheckBox chkErrori;
        private System.Windows.Forms.Button btnInvioFormale;
        private System.Windows.Forms.CheckBox chkAllegati;
        private System.Windows.Forms.GroupBox gbAllegati;
        private System.Windows.Forms.DataGridView dgvAllegati;
        private System.Windows.Forms.DataGridViewCheckBoxColumn selColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pathColumn;
        private System.Windows.Forms.DataGridViewImageColumn viewColumn;
        private System.Windows.Forms.DataGridViewImageColumn delColumn;
        private System.Windows.Forms.Button btnAllega;
        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtTipo;
        private System.Windows.Forms.TextBox txtStato;
        private System.Windows.Forms.Label lblStato;
        private System.Windows.Forms.TextBox txtId;
        private System.Windows.Forms.Label lblId;
        private System.Windows.Forms.TextBox txtNote;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.TextBox txtDescrizione;
        private System.Windows.Forms.Label lblDescrizione;
        private System.Windows.Forms.TextBox txtNome;
        private System.Windows.Forms.Label lblNome;
        private System.Windows.Forms.CheckBox chbRidotta;
        private System.Windows.Forms.TextBox txtEnte;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDescriz;
        private System.Windows.Forms.TabPage tpValoriDefault;
        private System.Windows.Forms.DataGridView valoriDefaultGrd;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.Button rimuoviValoreBtn;
        private System.Windows.Forms.Button aggiungiValoreBtn;
        private System.Windows.Forms.ToolTip tooltipManager;
        private System.Windows.Forms.GroupBox groupBoxValoriDefault;
        private System.Windows.Forms.Panel pannelloValoriDefault;
        private System.Windows.Forms.GroupBox gbFontePredef;
        private System.Windows.Forms.Button btnClearFonte;
        private System.Windows.Forms.TextBox txtFontePred;
        private System.Windows.Forms.Button btnSelectFonte;
        private System.Windows.Forms.CheckBox selezionaTuttiChk;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClasseClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn CampoClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn DefaultClm;

        private AddInExtension_EditorDBTopo estensione = null;
        private DateTimePicker dateTimePickerCell = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Fetches the editor extension, from which every handler reads PropostaCorrente.
        /// </summary>
        public AddInDock_ModificaProposta(object hook)
        {
            InitializeComponent();
            this.Hook = hook;
            this.estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        /// <summary>
        /// Host object of the dockable window
        /// </summary>
        private object Hook
        {
            get;
            set;
        }

        #region "Metadati"

        private void btnAllega_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofDialog = new OpenFileDialog();
            ofDialog.Filter = "Tutti i files (*.*)|*.*";
            // ArcMap owns the dialog, so it is modal over the ArcMap window.
            if (ofDialog.ShowDialog(UiUtils.ArcMapWindow) == DialogResult.OK
                && !String.IsNullOrEmpty(ofDialog.FileName))
            {
                // Aggiunta di un nuovo allegato all'elemento alla cartella allegati
                if (this.estensione.PropostaCorrente.Ridotta && !Directory.Exists(this.estensione.PropostaCorrente.CartellaAllegatiPdARidotta))
                    Directory.CreateDirectory(this.estensione.PropostaCorrente.CartellaAllegatiPdARidotta);
                
                // A reduced proposal keeps user attachments in its own folder, created above if
                // missing; otherwise they go to the main attachments folder. SafeFileName has no
                // directory part, so every file lands flat in the target folder.
                string copyPath = Path.Combine(this.estensione.PropostaCorrente.Ridotta ?
                                                                        this.estensione.PropostaCorrente.CartellaAllegatiPdARidotta :
                                                                        this.estensione.PropostaCorrente.CartellaAllegati,
                                      ofDialog.SafeFileName);
                // Se il file esiste già, lo sovrascrive.
                File.Copy(ofDialog.FileName, copyPath, true);

                // Values follow column order: hidden selection flag, name, full path. The view and
                // delete columns show a fixed image and need no value.
                dgvAllegati.Rows.Add(false, ofDialog.SafeFileName, copyPath);

                // Memorizzazione dell'allegato nella repository
                this.estensione.PropostaCorrente.Allegati.Add(ofDialog.SafeFileName);
            }
            ofDialog.Dispose();
            ofDialog = null;
        }

        private void dgvAllegati_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Controlli preliminari
            if (e.RowIndex < 0) return;

            // Cases follow the designer column order: 0 selection, 1 name, 2 path, 3 view, 4
            // delete. Reordering the columns means changing these numbers.
            switch (e.ColumnIndex)
            {
                case 3:     //View
                    this.showFile(dgvAllegati.Rows[e.RowIndex].Cells["pathColumn"].Value as string);
                    break;
                case 4:     //Del
                    this.deleteFile(this.dgvAllegati.Rows[e.RowIndex]);
                    break;
                default:
                    return;
            }
        }

        private void txtDescrizione_Leave(object sender, EventArgs e)
        {
            // Memorizzazione su disco
            if (!this.updatePropostaCorrente())
            {
                MessageBox.Show("ATTENZIONE: errore durante il salvataggio delle modifiche apportate.\n" +
                                "Consultare i log per maggiori dettagli.",
                        "Modifica proposta corrente",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void txtNote_Leave(object sender, EventArgs e)
        {
            // Memorizzazione su disco
            if (!this.updatePropostaCorrente())
            {
                MessageBox.Show("ATTENZIONE: errore durante il salvataggio delle modifiche apportate.\n" +
                                "Consultare i log per maggiori dettagli.",
                        "Modifica proposta corrente",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnSelectFonte_Click(object sender, EventArgs e)
        {
            // Istanzio il form di selezione delle fonti
            Type factoryType = typeof(AccessWorkspaceFactoryClass);
            IWorkspaceFactory wsFact = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
            // Sources are read from the proposal's edit-classes Access workspace.
            IWorkspace workspace = wsFact.OpenFromFile(this.estensione.PropostaCorrente.WorkspaceClassiEdit, 0);
            frmFonti f = new frmFonti(workspace);
            
            // Carico i dati delle fonti con una finestra di attesa
            using (frmCaricamento frmWait = new frmCaricamento("Caricamento fonti..."))
            {
                UiUtils.SettaFinestra(frmWait, ArcMap.Application);
                frmWait.Show();
                Application.DoEvents();
                f.CaricaDati();
            }

            f.ShowDialog(UiUtils.ArcMapWindow);
            // Ho selezionato una fonte nel dettaglio ?
            if (f.fonteSelezionata == null) return;
            if (f.DialogResult != DialogResult.OK) return;

            this.txtFontePred.Text = f.fonteSelezionata.TIPO_FONTE;
            // Tag holds the whole Fonte object. updatePropostaCorrente takes ID_FONTE from it,
            // while Text only shows TIPO_FONTE.
            this.txtFontePred.Tag = f.fonteSelezionata;

            // Memorizzazione su disco
            if (!this.updatePropostaCorrente())
            {
                MessageBox.Show("ATTENZIONE: errore durante il salvataggio delle modifiche apportate.\n" +
                                "Consultare i log per maggiori dettagli.",
                        "Modifica proposta corrente",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnClearFonte_Click(object sender, EventArgs e)
        {
            // Empty text is what updatePropostaCorrente reads as no source, and it then writes
            // null to ID_FONTE.
            this.txtFontePred.Text = string.Empty;
            this.txtFontePred.Tag  = null;
            // Memorizzazione su disco
            if (!this.updatePropostaCorrente())
            {
                MessageBox.Show("ATTENZIONE: errore durante il salvataggio delle modifiche apportate.\n" +
                                "Consultare i log per maggiori dettagli.",
                        "Modifica proposta corrente",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

        #region "Aggiornamento"
        /// <summary>
        /// Gestione eventi delle combo box del tab metadati --> aggiornamento
        /// </summary>
        private void cbTipoAggiornamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Guards events that fire while no proposal is loaded.
            if (this.estensione.PropostaCorrente == null) return;

            // UPDATE
            ComboItem ci = (ComboItem)this.cbTipoAggiornamento.SelectedItem;
            this.ModificaTabAggiornamento("TIPO_AGG", ci.Value, "int");
        }

        private void cbScalaAgg_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;

            // UPDATE
            ComboItem ci = (ComboItem)this.cbScalaAgg.SelectedItem;
            this.ModificaTabAggiornamento("SCALA", ci.Value, "int");
            // Writing the hidden text box raises txtScalaSezHidden_TextChanged, which copies the
            // same scale code to the SEZIONE feature. This keeps the update record and the section
            // on one scale.
            this.txtScalaSezHidden.Text = ci.Value;
        }

        /// <summary>
        /// Gestione eventi delle TEXT box del tab metadati --> aggiornamento
        /// </summary>
        private void txtEnte_Leave(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;
            // UPDATE
            this.ModificaTabAggiornamento("ENTE", this.txtEnte.Text, "string");
        }
        private void txtDescriz_Leave(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;

            // UPDATE
            this.ModificaTabAggiornamento("DESCRIZ", this.txtDescriz.Text, "string");
        }

        /// <summary>
        /// Gestione eventi delle date picker del tab metadati --> aggiornamento
        /// </summary>
        private void dpInizio_ValueChanged(object sender, EventArgs e)
        {
        }
        private void dpFine_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gestione eventi delle TEXT box del tab metadati --> aggiornamento
        /// </summary>
        private void txtTpProcAm_Leave(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;
            // UPDATE
            this.ModificaTabAggiornamento("TP_PROC_AM", this.txtTpProcAm.Text, "string");
        }
        #endregion

        #region "Sezione"
        private void btnDelSez_Click(object sender, EventArgs e)
        {
        }

        private void btnCreaSez_Click(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;

            IFeatureClass fClass = this.get_feature_class_from_Mdb("SEZIONE");
            if (fClass == null)
            {
                MessageBox.Show("ATTENZIONE: non è stato possibile creare la SEZIONE per la proposta corrente.\n" +
                                "Consultare i log per maggiori dettagli.",
                        "Modifica proposta corrente",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;

            }

            IWorkspaceEdit wsEdit = (fClass as IDataset).Workspace as IWorkspaceEdit;
            // The session is started only if none is open. The finally block stops the operation,
            // or aborts it after an exception, and saves the session on every path.
            if (!wsEdit.IsBeingEdited()) wsEdit.StartEditing(false);
            bool creata = false;
            try
            {
                wsEdit.StartEditOperation();
                
                IFeature fSez = fClass.CreateFeature();
                // The section takes the proposal's update zone as its geometry.
                IGeometry gSez = this.estensione.PropostaCorrente.ZonaAggiornamento;
                fSez.Shape = gSez;
                fSez.set_Value(fSez.Fields.FindField("TY_E"),    "SEZ");
                // Each created section gets a fresh GUID as ID_E.
                fSez.set_Value(fSez.Fields.FindField("ID_E"),    System.Guid.NewGuid().ToString());
                // ID_AGG ties the section to the proposal. getSezioneRow and popolaCampiSezione
                // find it again by this value.
                fSez.set_Value(fSez.Fields.FindField("ID_AGG"),  this.estensione.PropostaCorrente.Id);
                // This needs a scale chosen in cbScalaAgg. With none, the cast gives null, the
                // property access throws, and the catch logs it.
                fSez.set_Value(fSez.Fields.FindField("SCALA"),   ((ComboItem)this.cbScalaAgg.SelectedItem).Value);
                fSez.Store();
                creata = true;
                
                // After creation the section fields become editable, and a second click cannot
                // create another feature.
                this.gbSezione.Enabled = true;
                this.btnCreaSez.Enabled = false;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("ERRORE creazione della SEZIONE per la proposta " + this.estensione.PropostaCorrente.Nome, ex);
                MessageBox.Show("ATTENZIONE: errore durante la creazione della SEZIONE della proposta di aggiornamento.\n Consultare i log per maggiori dettagli.",
                                "Modifica proposta di aggiornamento",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (wsEdit != null)
                {
                    if (creata) wsEdit.StopEditOperation();
                    else wsEdit.AbortEditOperation();
                    wsEdit.StopEditing(true);
                }
            }
        }

        /// <summary>
        /// Gestione eventi delle TEXT box del tab metadati --> sezione
        /// </summary>
        private void txtNomeSez_Leave(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;

            // UPDATE
            this.ModificaLayerSezione("NOME", this.txtNomeSez.Text, "string");
        }
        private void txtTipoSez_Leave(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;

            // UPDATE
            this.ModificaLayerSezione("TY_SEZ", this.txtTipoSez.Text, "string");
        }

        /// <summary>
        /// Gestione eventi delle combo box del tab metadati --> sezione
        /// </summary>
        private void txtScalaSezHidden_TextChanged(object sender, EventArgs e)
        {
            if (this.estensione.PropostaCorrente == null) return;
            // UPDATE
            this.ModificaLayerSezione("SCALA", txtScalaSezHidden.Text, "int");
        }
        #endregion

        #region "Routines riusabili"

        /// <summary>
        /// Metodo riusabile di modifica di un campo della conservazione
        /// </summary>
        /// <param name="campo"></param>
        /// <param name="valore"></param>
        /// <param name="tipo"></param>
        private void ModificaTabAggiornamento(string campo, object valore, string tipo)
        {
            // Recupero la riga dell'aggiornamento da aprire in modifica
            IRow rAgg = getAggiornamentoRow();
            if (rAgg == null)
            {
                UiUtils.log_error("ERRORE: non è stato trovato il record nella tabella AGGIORNAMENTO per la proposta di aggiornamento corrente " +
                                  this.estensione.PropostaCorrente.Nome);
                MessageBox.Show("ATTENZIONE: dati inconsistenti per la proposta corrente.\nConsultare i log per maggiori dettagli.",
                                "Modifica proposta corrente",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The stored value is compared first so that an unchanged field opens no edit session.
            // Any failure while comparing counts as a change, such as casting a null field or
            // parsing an empty code. Example: stored SCALA 5 with code "5" skips the write; code
            // "" makes int.Parse throw, and the field is written as null.
            bool apriModifica = false;
            int idx = rAgg.Fields.FindField(campo);
            try
            {
                if (tipo == "int")
                {
                    int val = (int)(rAgg.get_Value(idx));
                    if (val != int.Parse(valore as string)) apriModifica = true;
                }
                else if (tipo == "string")
                {
                    string val = (string)rAgg.get_Value(idx);
                    if (val != valore as string) apriModifica = true;
                }
                else if (tipo == "date")
                {
                    DateTime val = (System.DateTime)rAgg.get_Value(idx);
                    if (val != (DateTime)valore) apriModifica = true;
                }
            }
            catch (Exception)
            {
                apriModifica = true;
            }
            if (apriModifica)
            {
                // AGGANCIO LA WORKSPACE ai DATI MODIFICATI
                IDataset dset = rAgg.Table as IDataset;
                IWorkspaceEdit wsEdit = dset.Workspace as IWorkspaceEdit;
                try
                {
                    this.UseWaitCursor = true;
                    if (!wsEdit.IsBeingEdited()) wsEdit.StartEditing(false);

                    wsEdit.StartEditOperation();

                    // ESEGUO LE MODIFICHE
                    if (string.IsNullOrEmpty(valore as string)) rAgg.set_Value(idx, null);
                    else rAgg.set_Value(idx, valore);
                    rAgg.Store();

                }
                catch (Exception ex)
                {
                    UiUtils.log_error("ERRORE in modifica dell'attributo " + campo + 
                                      " nella tabella Aggiornamento per la proposta " + 
                                      this.estensione.PropostaCorrente.Nome, ex);
                    MessageBox.Show("ATTENZIONE: errore durante la modifica dell'attributo " + campo +
                                    " nella tabella Aggiornamento della proposta di aggiornamento.\n Consultare i log per maggiori dettagli.",
                                    "Modifica proposta di aggiornamento",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    if (wsEdit != null)
                    {
                        wsEdit.StopEditOperation();
                        wsEdit.StopEditing(true);
                        this.UseWaitCursor = false;
                    }
                }
            }
        }

        /// <summary>
        /// Metodo riusabile di modifica di un campo della conservazione
        /// </summary>
        /// <param name="campo"></param>
        /// <param name="valore"></param>
        /// <param name="tipo"></param>
        private void ModificaLayerSezione(string campo, object valore, string tipo)
        {
            // Recupero la riga dell'aggiornamento da aprire in modifica
            IFeature fSez = getSezioneRow();
            if (fSez == null)
            {
                UiUtils.log_error("ERRORE: non è stata trovata la feature nel layer SEZIONE per la proposta di aggiornamento corrente " +
                                  this.estensione.PropostaCorrente.Nome);
                MessageBox.Show("ATTENZIONE: dati inconsistenti per la proposta corrente.\nConsultare i log per maggiori dettagli.",
                                "Modifica proposta corrente",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Same rule as ModificaTabAggiornamento: skip the edit when the stored value already
            // matches, and treat any comparison failure as a change.
            bool apriModifica = false;
            int idx = fSez.Fields.FindField(campo);
            try
            {
                if (tipo == "int")
                {
                    int val = (int)(fSez.get_Value(idx));
                    if (val != int.Parse(valore as string)) apriModifica = true;
                }
                else if (tipo == "string")
                {
                    string val = (string)fSez.get_Value(idx);
                    if (val != valore as string) apriModifica = true;
                }
                else if (tipo == "date")
                {
                    DateTime val = (System.DateTime)fSez.get_Value(idx);
                    if (val != (DateTime)valore) apriModifica = true;
                }
            }
            catch (Exception)
            {
                apriModifica = true;
            }
            if (apriModifica)
            {
                // AGGANCIO LA WORKSPACE ai DATI MODIFICATI
                IDataset dset = fSez.Table as IDataset;
                IWorkspaceEdit wsEdit = dset.Workspace as IWorkspaceEdit;
                try
                {
                    this.UseWaitCursor = true;
                    if (!wsEdit.IsBeingEdited()) wsEdit.StartEditing(false);

                    wsEdit.StartEditOperation();

                    // ESEGUO LE MODIFICHE
                    if (string.IsNullOrEmpty(valore as string)) fSez.set_Value(idx, null);
                    else fSez.set_Value(idx, valore);
                    fSez.Store();
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("ERRORE in modifica dell'attributo " + campo + 
                                      " nel layer SEZIONE per la proposta " + 
                                      this.estensione.PropostaCorrente.Nome, ex);
                    MessageBox.Show("ATTENZIONE: errore durante la modifica dell'attributo " + campo +
                                    " nel layer SEZIONE della proposta di aggiornamento.\n Consultare i log per maggiori dettagli.",
                                    "Modifica proposta di aggiornamento",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    if (wsEdit != null)
                    {
                        wsEdit.StopEditOperation();
                        wsEdit.StopEditing(true);
                        this.UseWaitCursor = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the SEZIONE feature whose ID_AGG equals the proposal Id. Returns null when none
        /// exists or the search fails. Only the first match is used.
        /// </summary>
        private IFeature getSezioneRow()
        {
            IFeatureCursor cursor = null;
            IFeature row = null;
            IFeatureClass pFC = this.get_feature_class_from_Mdb("SEZIONE");
            if (pFC == null)
            {
                return null;
            }

            try
            {
                IQueryFilter pQueryFilter = new QueryFilterClass();
                // Id is placed without quotes, so ID_AGG is compared as a number and Id must be
                // numeric text.
                pQueryFilter.WhereClause = string.Format("ID_AGG = {0}", this.estensione.PropostaCorrente.Id);
                // The search is non-recycling, so the feature returned outlives the cursor
                // released below and can later be edited and stored by ModificaLayerSezione.
                cursor = pFC.Search(pQueryFilter, false);
                row = cursor.NextFeature();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore", ex);
            }
            finally
            {
                if (cursor != null)
                {
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                    cursor = null;
                }
            }

            return row;
        }

        /// <summary>
        /// Opens the proposal's edit workspace and returns the first AGGIORNAMENTO row with no
        /// filter, so the table is taken to hold this proposal's record. Returns null when the
        /// table or the row is missing.
        /// </summary>
        private IRow getAggiornamentoRow()
        {
            // Accesso con workspace ESRI ACCESS al file classi SEMPRE in mdb
            ICursor cursor = null;
            IRow row= null;
            Type factoryType = typeof(AccessWorkspaceFactoryClass);
            IWorkspaceFactory wsFact = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
            IWorkspace ws = wsFact.OpenFromFile(this.estensione.PropostaCorrente.WorkspaceClassiEdit, 0);

            //Recupero informazioni relative all'aggiornamento corrente.
            //Recupero tabella aggiornamento 
            ITable tableAgg = UiUtils.get_standalone_table(ws, "AGGIORNAMENTO");
            if (tableAgg == null) return null;

            try
            {
                // The search is non-recycling, so the row returned stays valid after the cursor is
                // released and can later be edited and stored by ModificaTabAggiornamento.
                cursor = tableAgg.Search(null, false);
                row = cursor.NextRow(); // C'è il caso in cui restituisce null
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore", ex);
            }
            finally
            {
                if (cursor != null)
                {
                    // The COM cursor is released now rather than at garbage collection.
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
                    cursor = null;
                }
            }

            return row;
        }

        /// <summary>
        /// The group is enabled before reading, so when the record is missing the controls stay
        /// enabled but unfilled.
        /// </summary>
        private void popolaCampiAggiornamento()
        {
            this.gbAggiornamento.Enabled = true;
            // Recupero la riga dell'aggiornamento da aprire in modifica
            IRow rAgg = getAggiornamentoRow();
            if (rAgg == null)
            {
                UiUtils.log_error("ERRORE: non è stato trovato il record nella tabella AGGIORNAMENTO per la proposta di aggiornamento corrente " +
                                  this.estensione.PropostaCorrente.Nome);
                MessageBox.Show("ATTENZIONE: dati inconsistenti per la proposta corrente.\nConsultare i log per maggiori dettagli.",
                                "Modifica proposta corrente",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            //SCALA
            popolaElencoScaleAgg(rAgg);

            //TIPO AGGIORNAMENTO
            popolaElencoTipoAggiornamento(rAgg);

            // DT_INI is cast with no null check, so a null value throws here and popolateFields
            // reports the error.
            this.txtDtInizio.Text = ((System.DateTime)rAgg.get_Value(rAgg.Fields.FindField("DT_INI"))).ToShortDateString();
            // A null field converts to "", so an empty string here means no end date; casting it
            // to DateTime would throw.
            if (!rAgg.get_Value(rAgg.Fields.FindField("DT_FIN")).ToString().Equals(""))
            {
                this.txtDtFine.Text = ((System.DateTime)rAgg.get_Value(rAgg.Fields.FindField("DT_FIN"))).ToShortDateString();
            }
            else
            {
                this.txtDtFine.Text = string.Empty;
            }
            
            // as string turns a null field into null, which the text box shows as empty.
            this.txtEnte.Text       = rAgg.get_Value(rAgg.Fields.FindField("ENTE"))     as string;
            this.txtDescriz.Text    = rAgg.get_Value(rAgg.Fields.FindField("DESCRIZ"))  as string;
            this.txtTpProcAm.Text   = rAgg.get_Value(rAgg.Fields.FindField("TP_PROC_AM")) as string;
            rAgg = null;
        }

        private void popolaCampiSezione()
        {
            IFeatureCursor fCur = null;
            IFeatureClass fClass = this.get_feature_class_from_Mdb("SEZIONE");
            
            // The group is disabled by default. It is enabled below only when a section exists and
            // the proposal is not reduced.
            this.gbSezione.Enabled = false;

            if (fClass == null)
            {
                MessageBox.Show("ATTENZIONE: non èstato possibile accedere alla feature class SEZIONE per la proposta corrente.\n" +
                                "Consultare i log per i dettagli",
                                "Modifica proposta corrente",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                try
                {
                    IQueryFilter pQF = new QueryFilterClass();
                    pQF.WhereClause = string.Format("ID_AGG = {0}", this.estensione.PropostaCorrente.Id);
                    fCur = fClass.Search(pQF, false);
                    IFeature f = fCur.NextFeature();
                    if (f != null)
                    {
                        this.gbSezione.Enabled = !this.estensione.PropostaCorrente.Ridotta;
                        this.btnCreaSez.Visible = false;

                        this.txtNomeSez.Text = f.get_Value(f.Fields.FindField("NOME"))  as string;
                        this.txtTipoSez.Text = f.get_Value(f.Fields.FindField("TY_SEZ")) as string;
                    }
                    else
                    {
                        // Creation is offered only when no section exists and the proposal is not
                        // reduced.
                        this.btnCreaSez.Visible = !this.estensione.PropostaCorrente.Ridotta;

                        this.txtNomeSez.Text = string.Empty;
                        this.txtTipoSez.Text = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Errore", ex);
                    MessageBox.Show("ATTENZIONE: errore durante l'accesso alla sezione della proposta corrente.\n Consultare i log per i dettagli.",
                                    "Modifica proposta",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    if (fCur != null)
                    {
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(fCur);
                        fCur = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// The edit workspace is opened anew on each call. Any failure is logged and returns null,
        /// and callers show their own message.
        /// </summary>
        private IFeatureClass get_feature_class_from_Mdb(string nome)
        {
            try
            {
                Type factoryType = typeof(AccessWorkspaceFactoryClass);
                IWorkspaceFactory wsFact = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                IWorkspace2 workspace2 = wsFact.OpenFromFile(this.estensione.PropostaCorrente.WorkspaceClassiEdit, 0) as IWorkspace2;
                return ((IFeatureWorkspace)workspace2).OpenFeatureClass(nome);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore apertura feature class " + nome, ex);
                return null;
            }
        }

        private void popolaElencoScaleAgg(IRow row)
        {
            //LISTA SCALE
            EventHandler listener = new EventHandler(this.cbScalaAgg_SelectedIndexChanged);
            // The handler is detached while the list is refilled and preselected, so loading does
            // not write the stored scale back to the table. A new delegate for the same method and
            // target compares equal to the attached one, so -= removes it.
            this.cbScalaAgg.SelectedIndexChanged -= listener;
            this.cbScalaAgg.Items.Clear();
            int idxTIPO_AGG = row.Fields.FindField("SCALA");
            IField tipoAggField = row.Fields.get_Field(idxTIPO_AGG);
            ICodedValueDomain pCVD = (ICodedValueDomain)tipoAggField.Domain;
            int selIndex = -1;
            for (int i = 0; i < pCVD.CodeCount; i++)
            {
                this.cbScalaAgg.Items.Add(new ComboItem(pCVD.get_Name(i), "" + pCVD.get_Value(i)));
                try
                {
                    // Reading through string.Format turns a null field into "", which fails
                    // TryParse and leaves nothing selected. int.Equals(object) matches only when
                    // the domain code is boxed as an int.
                    string val = string.Format("{0}", row.get_Value(idxTIPO_AGG));
                    int value = 0;
                    if (!int.TryParse(val, out value)) continue;
                    if (value.Equals(pCVD.get_Value(i)))
                    {
                        selIndex = i;
                    }
                }
                catch (Exception)
                {
                }
            }
            // The trailing empty item lets the user clear the scale. Its index equals CodeCount,
            // so the loop indices still match domain order, and checkFields rejects it at
            // submission.
            this.cbScalaAgg.Items.Add(new ComboItem("", ""));
            pCVD = null;
            // The index is -1 when the stored value is null or not in the domain, and the combo
            // then shows no choice.
            this.cbScalaAgg.SelectedIndex = selIndex;
            this.cbScalaAgg.SelectedIndexChanged += listener;
        }

        private void popolaElencoTipoAggiornamento(IRow row)
        {
            //LISTA TIPO AGGIORNAMENTO
            EventHandler listener = new EventHandler(this.cbTipoAggiornamento_SelectedIndexChanged);
            this.cbTipoAggiornamento.SelectedIndexChanged -= listener;
            this.cbTipoAggiornamento.Items.Clear();
            int idxTIPO_AGG = row.Fields.FindField("TIPO_AGG");
            IField tipoAggField = row.Fields.get_Field(idxTIPO_AGG);
            ICodedValueDomain pCVD = (ICodedValueDomain)tipoAggField.Domain;
            int selIndex = -1;
            for (int i = 0; i < pCVD.CodeCount; i++)
            {
                this.cbTipoAggiornamento.Items.Add(new ComboItem(pCVD.get_Name(i), "" + pCVD.get_Value(i)));
                try
                {
                    // A null TIPO_AGG fails the int cast, and the catch leaves selIndex at -1.
                    if (((int)row.get_Value(idxTIPO_AGG)).Equals(pCVD.get_Value(i)))
                    {
                        selIndex = i;
                    }
                }
                catch (Exception)
                {
                }
            }
            this.cbTipoAggiornamento.Items.Add(new ComboItem("", ""));
            pCVD = null;
            this.cbTipoAggiornamento.SelectedIndex = selIndex;
            this.cbTipoAggiornamento.SelectedIndexChanged += listener;
        }

        private void deleteFile(DataGridViewRow row)
        {
            // Verifica se cancellare un allegato in una proposta Ridotta
            string path = row.Cells["pathColumn"].Value as string;
            string nome = row.Cells["nameColumn"].Value as string;

            if (this.estensione.PropostaCorrente.Ridotta)
            {
                // Verifica se si tratta dell'allegato principale della proposta Ridotta 
                // (documento di sintesi)
                string pathAllegatoPrincipale = System.IO.Path.GetDirectoryName(path);
                // In a reduced proposal, only files whose folder ends with the reduced-proposal
                // subfolder name may be deleted; the check ignores case.
                if (!pathAllegatoPrincipale.ToLower().EndsWith(Properties.Resources.PATH_ALLEGATI_SOTTOCARTELLA_PDA_RIDOTTA.ToLower()))
                {
                    // L'utente non può cancellare gli allegati originali
                    System.Windows.Forms.MessageBox.Show("Attenzione: impossibile cancellare i documenti originali di una proposta ridotta",
                        "Gestione Documenti", 
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }

            if (MessageBox.Show("L'allegato \"" + nome + "\" verrà eliminato dalla proposta di aggiornamento.\n\n" +
                                "Continuare?",
                        "Modifica proposta di aggiornamento",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The file is deleted from disk before the list and grid are updated. Remove drops
                // the first entry with that name.
                File.Delete(path);
                this.estensione.PropostaCorrente.Allegati.Remove(nome);
                dgvAllegati.Rows.Remove(row);
                dgvAllegati.Refresh();
            }
        }

        private void showFile(string filePath)
        {
            try
            {
                // The file opens with the application Windows associates with it. A missing
                // association or file surfaces as Win32Exception.
                Process.Start(filePath);
            }
            catch (Win32Exception w32e)
            {
                MessageBox.Show(w32e.Message, "Modifica proposta di aggiornamento",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("Il file " + filePath +
                                " non è esiste.",
                        "Modifica proposta di aggiornamento",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Routines che aggiorna i campi Descriz e Note di una proposta di aggiornamento
        /// dopo una loro modifica
        /// </summary>
        /// <returns></returns>
        private bool updatePropostaCorrente()
        {
            // This writes to the local repository mdb, not to the proposal's edit workspace. Every
            // call saves Descrizione, Nota, DataUltimaModifica and ID_FONTE together from the
            // current controls, whichever one changed.
            IWorkspaceEdit wsEdit = null;
            try
            {
                // Apertura dei dati nel database locale di gestione delle proposte
                Type factoryType = typeof(AccessWorkspaceFactoryClass);
                IWorkspaceFactory wsFact = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
                string newAccessWorkspace = System.IO.Path.Combine(Properties.Settings.Default.PathRepositoryLocale,
                                                                   Properties.Resources.REPOSITORY_MDB);
                
                //Utilizzo class ESRI access
                IWorkspace2 workspace2 = wsFact.OpenFromFile(newAccessWorkspace, 0) as IWorkspace2;
                wsEdit = workspace2 as IWorkspaceEdit;

                if (!wsEdit.IsBeingEdited()) wsEdit.StartEditing(false);
                IFeatureClass featClass;

                IFeatureWorkspace featWs = (IFeatureWorkspace)workspace2;
                featClass = featWs.OpenFeatureClass(Properties.Resources.FEATURE_CLASS_PROPOSTE);
                try
                {
                    wsEdit.StartEditOperation();

                    // The feature is looked up by ObjectID, and a missing feature throws into the
                    // inner catch. The in-memory proposal is updated field by field before Store,
                    // so a failed Store leaves it ahead of the saved record.
                    IFeature fProposta = featClass.GetFeature(this.estensione.PropostaCorrente.ObjectID);
                    
                    // Aggiornamento dell'attributo "Descrizione"
                    this.estensione.PropostaCorrente.Descrizione = this.txtDescrizione.Text;
                    fProposta.set_Value(fProposta.Fields.FindField("Descrizione"), 
                        this.estensione.PropostaCorrente.Descrizione);
                    
                    // Aggiornamento dell'attributo "Note"
                    this.estensione.PropostaCorrente.Note = this.txtNote.Text;
                    fProposta.set_Value(fProposta.Fields.FindField("Nota"), 
                        this.estensione.PropostaCorrente.Note);

                    // Aggiornamento dell'attributo DataUltimaModifica
                    this.estensione.PropostaCorrente.DataUltimaModifica = DateTime.Now;
                    fProposta.set_Value(fProposta.Fields.FindField("DataUltimaModifica"),
                       this.estensione.PropostaCorrente.DataUltimaModifica);

                    // Aggiornamento dell'attributo ID_FONTE
                    if (String.IsNullOrEmpty(this.txtFontePred.Text))
                    {
                        this.txtFontePred.Tag = null;
                        this.estensione.PropostaCorrente.FontePredefinita = null;
                        fProposta.set_Value(fProposta.Fields.FindField("ID_FONTE"), null);
                    }
                    else
                    {
                        // Non-empty text implies Tag holds a Fonte, because btnSelectFonte_Click
                        // and popolateFields always set the two together.
                        frmFonti.Fonte f = this.txtFontePred.Tag as frmFonti.Fonte;
                        this.estensione.PropostaCorrente.FontePredefinita = f;
                        fProposta.set_Value(fProposta.Fields.FindField("ID_FONTE"),
                           this.estensione.PropostaCorrente.FontePredefinita.ID_FONTE);
                    }
                    fProposta.Store();

                    return true;
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("ERRORE creazione feature di una proposta di aggiornamento", ex);
                    MessageBox.Show("ATTENZIONE: errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.",
                                    "Modifica proposta di aggiornamento",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                finally
                {
                    // The inner finally closes the operation even after return true. The outer
                    // finally then saves the session on every path.
                    wsEdit.StopEditOperation();
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("ERRORE creazione proposta di aggiornamento", ex);
                MessageBox.Show("ATTENZIONE: errore durante la memorizzazione della proposta di aggiornamento nel database locale.\n Consultare i log per maggiori dettagli.",
                                "Modifica proposta di aggiornamento",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (wsEdit != null) wsEdit.StopEditing(true);
            }
        }

        /// <summary>
        /// Funzione che popola i valori di default di default della scheda proposta corrente
        /// </summary>
        private void PopolaSchedaValoriDefault()
        {
            // Per-class defaults are flattened into one grid row per field. Example: a class with
            // three field defaults gives three rows sharing Classe and DisplayName. DisplayName
            // falls back to the raw class name when the class is not among ClassiPrincipali.
            List<ValoriDefaultProposta> valoriDefaultProposta = new List<ValoriDefaultProposta>();
            var valoriDefaultPropostaCorrente = this.estensione.PropostaCorrente.GetValoriDefaultProposta();
            var classiPrincipali = this.estensione.ClassiPrincipali;

            foreach (var valoreDefaultClasse in valoriDefaultPropostaCorrente)
            {
                string nomeClasse = valoreDefaultClasse.Classe;
                ClassePrincipale classeCorrispondenteNomeClasse = classiPrincipali.FirstOrDefault((elem) => elem.Nome == nomeClasse);
                string dettaglioNomeClasse = classeCorrispondenteNomeClasse != null ? classeCorrispondenteNomeClasse.DisplayName : nomeClasse;
                // Classes with no ValoriDefault array add no rows.
                if (valoreDefaultClasse.ValoriDefault != null)
                    valoreDefaultClasse.ValoriDefault.ToList().ForEach((elem) => valoriDefaultProposta.Add(
                    new LANRATEC.DBTopo.EditorArcGIS.ValoriDefaultProposta()
                    {
                        Campo = elem.NomeCampo,
                        Classe = nomeClasse,
                        DisplayName = dettaglioNomeClasse,
                        Valore = elem.Valore
                    }));
            }

            // Only the designer columns are shown, bound through DataPropertyName to DisplayName,
            // Campo and Valore.
            valoriDefaultGrd.AutoGenerateColumns = false;
            valoriDefaultGrd.DataSource = new SGSortableBindingList(valoriDefaultProposta);

            // Handlers are removed before adding so that loading several proposals leaves exactly
            // one subscription of each. Removing a handler that is not attached does nothing.
            valoriDefaultGrd.CellValidating -= new DataGridViewCellValidatingEventHandler(ValoriDefaultGrdCellValidatingHandler);
            valoriDefaultGrd.CellValueChanged -= new DataGridViewCellEventHandler(ValoriDefaultGrdCellValueChangedHandler);
            valoriDefaultGrd.CellValidating += new DataGridViewCellValidatingEventHandler(ValoriDefaultGrdCellValidatingHandler);
            valoriDefaultGrd.CellValueChanged += new DataGridViewCellEventHandler(ValoriDefaultGrdCellValueChangedHandler);
        }

        internal void popolateFields()
        {
            try
            {
                // This runs first, but later lines here re-enable txtFontePred and
                // popolaCampiSezione sets gbSezione again, so those later settings win.
                this.ReadOnlyMetadati(this.estensione.PropostaCorrente.Ridotta);
                this.txtId.Text = this.estensione.PropostaCorrente.Id;
                this.txtNome.Text = this.estensione.PropostaCorrente.Nome;
                this.txtStato.Text = this.estensione.PropostaCorrente.Stato.ToString();
                this.txtTipo.Text = this.estensione.PropostaCorrente.Tipo.ToString();
                this.chbRidotta.Checked = this.estensione.PropostaCorrente.Ridotta;
                // Attenzione:
                // per la fonte predefinita metto nel TAG del textbox una classe Fonte, 
                // non la stringa TIPO_FONTE)
                if (this.estensione.PropostaCorrente.FontePredefinita != null)
                {
                    this.txtFontePred.Text = this.estensione.PropostaCorrente.FontePredefinita.TIPO_FONTE;
                    this.txtFontePred.Tag = this.estensione.PropostaCorrente.FontePredefinita;
                }
                else
                {
                    this.txtFontePred.Text = string.Empty;
                    this.txtFontePred.Tag = null;
                }

                this.txtFontePred.Enabled = true;
                this.btnSelectFonte.Enabled = true;
                this.btnClearFonte.Enabled = true;

                this.txtDescrizione.Text = this.estensione.PropostaCorrente.Descrizione;
                this.txtDescrizione.Enabled = true;
                this.txtNote.Text = this.estensione.PropostaCorrente.Note;
                this.txtNote.Enabled = true;
                
                if (this.dgvAllegati != null && this.dgvAllegati.Rows != null)
                    this.dgvAllegati.Rows.Clear();
                // Every file under CartellaAllegati is listed, including subfolders. The full path
                // is kept for viewing and deletion.
                DirectoryInfo dInfo = new DirectoryInfo(this.estensione.PropostaCorrente.CartellaAllegati);
                System.IO.FileInfo[] info = dInfo.GetFiles("*.*", SearchOption.AllDirectories);
                foreach (System.IO.FileInfo fInfo in info)
                {
                    this.dgvAllegati.Rows.Add(false, fInfo.Name, fInfo.FullName);
                }

                this.popolaCampiAggiornamento();
                this.popolaCampiSezione();

                this.PopolaSchedaValoriDefault();

                this.btnAllega.Enabled = true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore", ex);
                MessageBox.Show("ATTENZIONE: errore durante il caricamento dei dati della proposta corrente.\n Consultare i log per i dettagli.",
                                "Modifica proposta",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        internal void cleanFields()
        {
            this.txtId.Text = string.Empty;
            this.txtNome.Text = string.Empty;
            this.txtStato.Text = string.Empty;
            this.txtTipo.Text = string.Empty;
            this.txtFontePred.Tag = null;
            this.txtFontePred.Enabled = false;
            this.btnSelectFonte.Enabled = false;
            this.btnClearFonte.Enabled = false;
            this.txtDescrizione.Text = string.Empty;
            this.txtDescrizione.Enabled = false;
            this.txtNote.Text = string.Empty;
            this.txtNote.Enabled = false;
            if (this.dgvAllegati != null && this.dgvAllegati.Rows != null)
                this.dgvAllegati.Rows.Clear();
            this.btnAllega.Enabled = false;
            
            this.gbAggiornamento.Enabled = false;
            this.cbTipoAggiornamento.Items.Clear();
            this.cbScalaAgg.Items.Clear();
            this.txtDtInizio.Text = string.Empty;
            this.txtDtFine.Text = string.Empty;
            this.txtEnte.Text = string.Empty;
            this.txtDescriz.Text = string.Empty;
            this.txtTpProcAm.Text = string.Empty;

            this.gbSezione.Enabled = false;
            this.txtNomeSez.Text = string.Empty;
            this.txtTipoSez.Text = string.Empty;
        }

        /// <summary>
        /// Both combos must hold a non-empty code, and the empty trailing item counts as missing.
        /// Type is checked before scale, and only the first gap is reported.
        /// </summary>
        internal bool checkFields()
        {
            // Controllo tipo aggiornamento e scala di aggiornamento
            if (this.cbTipoAggiornamento.SelectedItem == null ||
                string.IsNullOrEmpty(((ComboItem)this.cbTipoAggiornamento.SelectedItem).Value))
            {
                MessageBox.Show("Non è stato indicato il TIPO DI AGGIORNAMENTO\n" +
                                "nei metadati della Proposta di Aggiornamento.\n\n" +
                                "Controllare i valori nella finestra Proprietà della Proposta.",
                                "Avviso",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else if (this.cbScalaAgg.SelectedItem == null ||
                     string.IsNullOrEmpty(((ComboItem)this.cbScalaAgg.SelectedItem).Value))
            {
                MessageBox.Show("Non è stata indicata la SCALA nei metadati della\n" +
                                "Proposta di Aggiornamento.\n\n" +
                                "Controllare i valori nella finestra Proprietà della Proposta.",
                                "Avviso",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        private void ReadOnlyMetadati(bool ridotta)
        {
            this.txtFontePred.Enabled = !ridotta;
            this.cbTipoAggiornamento.Enabled = !ridotta;
            this.txtDtInizio.Enabled = !ridotta;
            this.cbScalaAgg.Enabled = !ridotta;
            this.txtEnte.Enabled = !ridotta;
            this.txtDescriz.Enabled = !ridotta;
            this.txtTpProcAm.Enabled = !ridotta;
            this.btnCreaSez.Enabled = !ridotta;
            this.gbSezione.Enabled = !ridotta;
            this.txtScalaSezHidden.Enabled = !ridotta;
        }
        #endregion

        private void btnInvioFormale_Click(object sender, EventArgs e)
        {
            try
            {
                PropostaAggiornamento pda = this.estensione.PropostaCorrente;
                // Only files directly in CartellaAllegati are counted; files in subfolders alone
                // do not satisfy this check.
                if(Directory.GetFiles(pda.CartellaAllegati).Length==0)
                {
                    MessageBox.Show("La proposta di aggiornamento non è certificata da nessun documento\n" +
                                    "Allegare un documento e riprovare",
                                    "Avviso",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;    
                }
                string msgErr=string.Empty;
                string sessionId = InterfacciaSdG.LoginSdG(out msgErr);
                // A null session means login failed; msgErr is not shown here.
                if (sessionId == null) return;

                string xmlPath = string.Empty;
                // A null response ends the method here, before the XML file is deleted.
                string respMsg = InterfacciaSdG.InvioFormaleProposta(pda, sessionId, out xmlPath);
                // Invio formale non riuscito
                if (respMsg == null) return;
                
                MessageBox.Show("Il servizio per l'invio formale ha restituito il seguente esito:\n\n" + respMsg,
                    "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // The state moves to Inviata_Formalmente only when the reply contains no "ERROR"
                // in any letter case. Example: a reply starting "Error:" leaves the state
                // unchanged.
                if (!respMsg.ToUpper().Contains("ERROR"))
                {
                    pda.Stato = StatoProposta.Inviata_Formalmente;
                    UtilsDBTR.updatePropostaCorrente(pda);
                }

                // The file is deleted whatever the reply says, once a reply has been received.
                System.IO.File.Delete(xmlPath);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Problemi nel conferimento della proposta di aggiornamento", ex);
                MessageBox.Show("Problemi nel conferimento della proposta di aggiornamento",
                   "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void chkErrori_CheckedChanged(object sender, EventArgs e)
        {
            // Submission is enabled only while both confirmations are checked. The designer starts
            // the button disabled.
            if (this.chkErrori.Checked && this.chkAllegati.Checked)
                this.btnInvioFormale.Enabled = true;
            else
                this.btnInvioFormale.Enabled = false;
        }

        private void chkAllegati_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkErrori.Checked && this.chkAllegati.Checked)
                this.btnInvioFormale.Enabled = true;
            else
                this.btnInvioFormale.Enabled = false;

        }




        /// <summary>
        /// Gestore click su bottone di aggiunta valore default alla proposta corrente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAggiungiValoreBtnClickHandler(object sender, EventArgs e)
        {
            
            SGSortableBindingList valoriDefaultAttuali = (SGSortableBindingList)valoriDefaultGrd.DataSource;
            
            // Only classes with no default yet are offered; a class with any default is left out
            // entirely. Example: with defaults for class A only, the dialog lists every main class
            // except A.
            List<ClassePrincipale> classiPrincipaliDaElaborare = this.estensione.ClassiPrincipali.Where(elem => 
                    !valoriDefaultAttuali.Any(val => val.Classe == elem.Nome)
                ).ToList();

            using (frmImpostaValoriPredefiniti finestraDialogo = new frmImpostaValoriPredefiniti(classiPrincipaliDaElaborare))
            {
                // Forzo italiano
                UiUtils.SettaFinestra(finestraDialogo, ArcMap.Application);
                DialogResult risultato = finestraDialogo.ShowDialog();
                if (risultato == DialogResult.OK)
                {
                    //get imported data
                    List<ValoriDefaultProposta> valoriDefaultSelezionati = finestraDialogo.ValoriDefaultSelezionati.ToList() ;
                    //replace the rows of the table
                    SGSortableBindingList valoriDefault = (SGSortableBindingList)valoriDefaultGrd.DataSource;
                    valoriDefaultSelezionati.ForEach(elem => valoriDefault.Add(elem));
                    //refresh the visual presentation
                    valoriDefaultGrd.DataSource = null;
                    valoriDefaultGrd.DataSource = new SGSortableBindingList(valoriDefault.OrderBy(elem => elem.Classe).ToList());
                    //salvo su cache i nuovi valori
                    List<ValoriDefaultClasse> valoriDefaultClassi = new List<ValoriDefaultClasse>();
                    // Each chosen value becomes its own ValoriDefaultClasse with a single field,
                    // so two fields of one class give two entries.
                    valoriDefaultSelezionati.ForEach(elem =>
                        {
                            ValoriDefaultClasse valoriClasse = new ValoriDefaultClasse();
                            valoriClasse.Classe = elem.Classe;
                            List<ValoreDefaultCampo> elenco = new List<ValoreDefaultCampo>() { new ValoreDefaultCampo() { NomeCampo = elem.Campo, Valore = elem.Valore } };
                            valoriClasse.ValoriDefault = elenco.ToArray();
                            valoriDefaultClassi.Add(valoriClasse);
                        }
                        );
                    this.estensione.PropostaCorrente.AggiungiValoriDefaultProposta(valoriDefaultClassi);
                }
            }
        }

        /// <summary>
        /// Gestore click su bottone di rimoszione valore default alla proposta corrente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRimuoviValoreBtnClickHandler(object sender, EventArgs e)
        {
            if (valoriDefaultGrd.SelectedRows.Count == 0)
            {
                MessageBox.Show("Nessun elemento selezionato", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            DialogResult risultato = MessageBox.Show("Rimuovere i valori predefiniti selezionati per la proposta corrente ?", "Info", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (risultato == DialogResult.Yes)
            {
                var righeSelezionate = valoriDefaultGrd.SelectedRows.Cast<DataGridViewRow>().Select(elem => (ValoriDefaultProposta)elem.DataBoundItem);
                if (!righeSelezionate.Any()) return;
                List<ValoriDefaultClasse> valoriDefaultDaRimuovere = new List<ValoriDefaultClasse>();
                //salvo su cache i nuovi valori
                righeSelezionate.ToList().ForEach(elem =>
                {
                    ValoriDefaultClasse valoriClasse = new ValoriDefaultClasse() { Classe = elem.Classe };
                    List<ValoreDefaultCampo> elenco = new List<ValoreDefaultCampo>() { new ValoreDefaultCampo() { NomeCampo = elem.Campo, Valore = elem.Valore } };
                    valoriClasse.ValoriDefault = elenco.ToArray();
                    valoriDefaultDaRimuovere.Add(valoriClasse);
                }
                );
                
                this.estensione.PropostaCorrente.RimuoviValoriDefaultProposta(valoriDefaultDaRimuovere);
                SGSortableBindingList valoriDefaultAttuali = (SGSortableBindingList)valoriDefaultGrd.DataSource;
                var valoriDefaultDaMantenere = valoriDefaultAttuali.Where(elem => !valoriDefaultDaRimuovere.Any(val => val.Classe.ToLower() == elem.Classe.ToLower()));

                //refresh the visual presentation
                valoriDefaultGrd.DataSource = null;
                valoriDefaultGrd.DataSource = new SGSortableBindingList(valoriDefaultDaMantenere.OrderBy(elem => elem.Classe).ToList());
            }
        }



        /// <summary>
        /// Gestore evento cambio valore attraverso il data picker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDateTimePickerOnTextChangeHandler(Object sender, EventArgs e)
        {
            //put the text in the cell
            valoriDefaultGrd.CurrentCell.Value = dateTimePickerCell.Text.ToString();
            //conclude your editing
            ValoriDefaultProposta rigaCorrente = (valoriDefaultGrd.Rows[valoriDefaultGrd.CurrentCell.RowIndex].DataBoundItem as ValoriDefaultProposta);
            if (rigaCorrente != null)
            {
                ValoreDefaultCampo valoreDefaultCampo = new ValoreDefaultCampo() { NomeCampo = rigaCorrente.Campo, Valore = rigaCorrente.Valore };
                estensione.PropostaCorrente.AggiornaSingoloValoreDefaultProposta(rigaCorrente.Classe, valoreDefaultCampo);
            }
        }

        /// <summary>
        /// Gestisce inserimento manuale del valore di validazione, controllandone l'aderenza al formato
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValoriDefaultGrdCellValidatingHandler(object sender, DataGridViewCellValidatingEventArgs e)
        {
            
            // Controllo di che colonna sto validando
            if (e.ColumnIndex != 2)
                return;

            // Try parsing into a DateTime object
            CultureInfo culture = new CultureInfo("it-IT"); // this is the culture of your data
            // Only column 2 reaches here, which is DefaultClm bound to Valore. The text must match
            // the it-IT short date pattern selected by format "d".
            string str = e.FormattedValue.ToString();
            DateTime resultDateTime;
            if (!DateTime.TryParseExact(str,
                 "d", // This format string is culture-sensitive
                 culture,
                 DateTimeStyles.None,
                 out resultDateTime))
            {
                // e.Cancel keeps focus in the cell, and CancelEdit restores the value held before
                // editing.
                e.Cancel = true; // for anything else: disallow the user to leave the cell

                valoriDefaultGrd.CancelEdit();
                MessageBox.Show("La data inserita deve essere nel formato dd/mm/yyyy.", "Errore formato", MessageBoxButtons.OK, MessageBoxIcon.Error);            
            }
        }

        private void ValoriDefaultGrdCellValueChangedHandler(object sender, DataGridViewCellEventArgs e)
        {
            //conclude your editing
            ValoriDefaultProposta rigaCorrente = (valoriDefaultGrd.Rows[valoriDefaultGrd.CurrentCell.RowIndex].DataBoundItem as ValoriDefaultProposta);
            // Every committed cell change pushes the row's field and value to the proposal under
            // the row's class.
            if (rigaCorrente != null)
            {
                ValoreDefaultCampo valoreDefaultCampo = new ValoreDefaultCampo() { NomeCampo = rigaCorrente.Campo, Valore = rigaCorrente.Valore };
                estensione.PropostaCorrente.AggiornaSingoloValoreDefaultProposta(rigaCorrente.Classe, valoreDefaultCampo);
            }
        }

        private void OnSelezionaTuttiChkCheckedChangedHandler(object sender, EventArgs e)
        {
            for (int i = 0; i < valoriDefaultGrd.Rows.Count; i++)
            {
                // With FullRowSelect, rows selected here are what the removal button reads from
                // SelectedRows.
                valoriDefaultGrd.Rows[i].Selected = selezionaTuttiChk.Checked;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            this.tcProposta = new System.Windows.Forms.TabControl();
            this.tpDettagli = new System.Windows.Forms.TabPage();
            this.gbInvioFormale = new System.Windows.Forms.GroupBox();
            this.chkErrori = new System.Windows.Forms.CheckBox();
            this.btnInvioFormale = new System.Windows.Forms.Button();
            this.chkAllegati = new System.Windows.Forms.CheckBox();
            this.gbAllegati = new System.Windows.Forms.GroupBox();
            this.dgvAllegati = new System.Windows.Forms.DataGridView();
            this.selColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.viewColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.delColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.btnAllega = new System.Windows.Forms.Button();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.chbRidotta = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtTipo = new System.Windows.Forms.TextBox();
            this.txtStato = new System.Windows.Forms.TextBox();
            this.lblStato = new System.Windows.Forms.Label();
            this.txtId = new System.Windows.Forms.TextBox();
            this.lblId = new System.Windows.Forms.Label();
            this.txtNote = new System.Windows.Forms.TextBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.txtDescrizione = new System.Windows.Forms.TextBox();
            this.lblDescrizione = new System.Windows.Forms.Label();
            this.txtNome = new System.Windows.Forms.TextBox();
            this.lblNome = new System.Windows.Forms.Label();
            this.tpMetadati = new System.Windows.Forms.TabPage();
            this.gbSezione = new System.Windows.Forms.GroupBox();
            this.txtScalaSezHidden = new System.Windows.Forms.TextBox();
            this.btnDelSez = new System.Windows.Forms.Button();
            this.txtTipoSez = new System.Windows.Forms.TextBox();
            this.lblTipoSez = new System.Windows.Forms.Label();
            this.txtNomeSez = new System.Windows.Forms.TextBox();
            this.lblNomeSez = new System.Windows.Forms.Label();
            this.btnCreaSez = new System.Windows.Forms.Button();
            this.gbAggiornamento = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDescriz = new System.Windows.Forms.TextBox();
            this.txtEnte = new System.Windows.Forms.TextBox();
            this.txtDtFine = new System.Windows.Forms.TextBox();
            this.txtDtInizio = new System.Windows.Forms.TextBox();
            this.txtTpProcAm = new System.Windows.Forms.TextBox();
            this.dpFine = new System.Windows.Forms.DateTimePicker();
            this.dpInizio = new System.Windows.Forms.DateTimePicker();
            this.cbScalaAgg = new System.Windows.Forms.ComboBox();
            this.cbTipoAggiornamento = new System.Windows.Forms.ComboBox();
            this.lblTpProcAm = new System.Windows.Forms.Label();
            this.lblScalaAgg = new System.Windows.Forms.Label();
            this.lblDataFine = new System.Windows.Forms.Label();
            this.lblDataIni = new System.Windows.Forms.Label();
            this.lblEnte = new System.Windows.Forms.Label();
            this.lblTipo = new System.Windows.Forms.Label();
            this.tpValoriDefault = new System.Windows.Forms.TabPage();
            this.groupBoxValoriDefault = new System.Windows.Forms.GroupBox();
            this.selezionaTuttiChk = new System.Windows.Forms.CheckBox();
            this.valoriDefaultGrd = new System.Windows.Forms.DataGridView();
            this.rimuoviValoreBtn = new System.Windows.Forms.Button();
            this.aggiungiValoreBtn = new System.Windows.Forms.Button();
            this.pannelloValoriDefault = new System.Windows.Forms.Panel();
            this.gbFontePredef = new System.Windows.Forms.GroupBox();
            this.btnClearFonte = new System.Windows.Forms.Button();
            this.txtFontePred = new System.Windows.Forms.TextBox();
            this.btnSelectFonte = new System.Windows.Forms.Button();
            this.tooltipManager = new System.Windows.Forms.ToolTip(this.components);
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClasseClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CampoClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DefaultClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tcProposta.SuspendLayout();
            this.tpDettagli.SuspendLayout();
            this.gbInvioFormale.SuspendLayout();
            this.gbAllegati.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAllegati)).BeginInit();
            this.pnlInfo.SuspendLayout();
            this.tpMetadati.SuspendLayout();
            this.gbSezione.SuspendLayout();
            this.gbAggiornamento.SuspendLayout();
            this.tpValoriDefault.SuspendLayout();
            this.groupBoxValoriDefault.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.valoriDefaultGrd)).BeginInit();
            this.pannelloValoriDefault.SuspendLayout();
            this.gbFontePredef.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcProposta
            // 
            this.tcProposta.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tcProposta.Controls.Add(this.tpDettagli);
            this.tcProposta.Controls.Add(this.tpMetadati);
            this.tcProposta.Controls.Add(this.tpValoriDefault);
            this.tcProposta.Location = new System.Drawing.Point(0, 0);
            this.tcProposta.Name = "tcProposta";
            this.tcProposta.SelectedIndex = 0;
            this.tcProposta.Size = new System.Drawing.Size(335, 561);
            this.tcProposta.TabIndex = 0;
            // 
            // tpDettagli
            // 
            this.tpDettagli.Controls.Add(this.gbInvioFormale);
            this.tpDettagli.Controls.Add(this.gbAllegati);
            this.tpDettagli.Controls.Add(this.pnlInfo);
            this.tpDettagli.Location = new System.Drawing.Point(4, 25);
            this.tpDettagli.Name = "tpDettagli";
            this.tpDettagli.Padding = new System.Windows.Forms.Padding(3);
            this.tpDettagli.Size = new System.Drawing.Size(327, 532);
            this.tpDettagli.TabIndex = 0;
            this.tpDettagli.Text = "Dettagli";
            this.tpDettagli.UseVisualStyleBackColor = true;
            // 
            // gbInvioFormale
            // 
            this.gbInvioFormale.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbInvioFormale.Controls.Add(this.chkErrori);
            this.gbInvioFormale.Controls.Add(this.btnInvioFormale);
            this.gbInvioFormale.Controls.Add(this.chkAllegati);
            this.gbInvioFormale.Location = new System.Drawing.Point(3, 440);
            this.gbInvioFormale.Name = "gbInvioFormale";
            this.gbInvioFormale.Size = new System.Drawing.Size(321, 89);
            this.gbInvioFormale.TabIndex = 5;
            this.gbInvioFormale.TabStop = false;
            this.gbInvioFormale.Text = "Invio Formale";
            // 
            // chkErrori
            // 
            this.chkErrori.AutoSize = true;
            this.chkErrori.Location = new System.Drawing.Point(12, 25);
            this.chkErrori.Name = "chkErrori";
            this.chkErrori.Size = new System.Drawing.Size(254, 21);
            this.chkErrori.TabIndex = 0;
            this.chkErrori.Text = "E\' stata verificata l\'assenza di errori";
            this.chkErrori.UseVisualStyleBackColor = true;
            this.chkErrori.CheckedChanged += new System.EventHandler(this.chkErrori_CheckedChanged);
            // 
            // btnInvioFormale
            // 
            this.btnInvioFormale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInvioFormale.Enabled = false;
            this.btnInvioFormale.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.tick;
            this.btnInvioFormale.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInvioFormale.Location = new System.Drawing.Point(212, 47);
            this.btnInvioFormale.Name = "btnInvioFormale";
            this.btnInvioFormale.Size = new System.Drawing.Size(103, 36);
            this.btnInvioFormale.TabIndex = 2;
            this.btnInvioFormale.Text = "Invio formale della proposta";
            this.btnInvioFormale.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInvioFormale.UseVisualStyleBackColor = true;
            this.btnInvioFormale.Click += new System.EventHandler(this.btnInvioFormale_Click);
            // 
            // chkAllegati
            // 
            this.chkAllegati.AutoSize = true;
            this.chkAllegati.Location = new System.Drawing.Point(12, 49);
            this.chkAllegati.Name = "chkAllegati";
            this.chkAllegati.Size = new System.Drawing.Size(216, 21);
            this.chkAllegati.TabIndex = 1;
            this.chkAllegati.Text = "Sono stati verificati gli allegati";
            this.chkAllegati.UseVisualStyleBackColor = true;
            this.chkAllegati.CheckedChanged += new System.EventHandler(this.chkAllegati_CheckedChanged);
            // 
            // gbAllegati
            // 
            this.gbAllegati.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAllegati.Controls.Add(this.dgvAllegati);
            this.gbAllegati.Controls.Add(this.btnAllega);
            this.gbAllegati.Location = new System.Drawing.Point(3, 239);
            this.gbAllegati.Name = "gbAllegati";
            this.gbAllegati.Size = new System.Drawing.Size(321, 195);
            this.gbAllegati.TabIndex = 4;
            this.gbAllegati.TabStop = false;
            this.gbAllegati.Text = "Allegati";
            // 
            // dgvAllegati
            // 
            this.dgvAllegati.AllowUserToAddRows = false;
            this.dgvAllegati.AllowUserToDeleteRows = false;
            this.dgvAllegati.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvAllegati.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAllegati.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.selColumn,
            this.nameColumn,
            this.pathColumn,
            this.viewColumn,
            this.delColumn});
            this.dgvAllegati.Location = new System.Drawing.Point(12, 19);
            this.dgvAllegati.Name = "dgvAllegati";
            this.dgvAllegati.RowHeadersVisible = false;
            this.dgvAllegati.Size = new System.Drawing.Size(274, 170);
            this.dgvAllegati.TabIndex = 0;
            this.dgvAllegati.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAllegati_CellClick);
            // 
            // selColumn
            // 
            this.selColumn.FillWeight = 20F;
            this.selColumn.HeaderText = "";
            this.selColumn.MinimumWidth = 20;
            this.selColumn.Name = "selColumn";
            this.selColumn.Visible = false;
            this.selColumn.Width = 20;
            // 
            // viewColumn
            // 
            this.viewColumn.FillWeight = 20F;
            this.viewColumn.HeaderText = "";
            this.viewColumn.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.magnifier;
            this.viewColumn.MinimumWidth = 20;
            this.viewColumn.Name = "viewColumn";
            this.viewColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.viewColumn.ToolTipText = "Visualizza il file";
            this.viewColumn.Width = 20;
            // 
            // delColumn
            // 
            this.delColumn.FillWeight = 20F;
            this.delColumn.HeaderText = "";
            this.delColumn.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.cross;
            this.delColumn.MinimumWidth = 20;
            this.delColumn.Name = "delColumn";
            this.delColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.delColumn.ToolTipText = "Cancella il file";
            this.delColumn.Width = 20;
            // 
            // btnAllega
            // 
            this.btnAllega.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAllega.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.attach;
            this.btnAllega.Location = new System.Drawing.Point(292, 19);
            this.btnAllega.Name = "btnAllega";
            this.btnAllega.Size = new System.Drawing.Size(24, 23);
            this.btnAllega.TabIndex = 1;
            this.btnAllega.UseVisualStyleBackColor = true;
            this.btnAllega.Click += new System.EventHandler(this.btnAllega_Click);
            // 
            // pnlInfo
            // 
            this.pnlInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlInfo.Controls.Add(this.chbRidotta);
            this.pnlInfo.Controls.Add(this.label1);
            this.pnlInfo.Controls.Add(this.txtTipo);
            this.pnlInfo.Controls.Add(this.txtStato);
            this.pnlInfo.Controls.Add(this.lblStato);
            this.pnlInfo.Controls.Add(this.txtId);
            this.pnlInfo.Controls.Add(this.lblId);
            this.pnlInfo.Controls.Add(this.txtNote);
            this.pnlInfo.Controls.Add(this.lblNote);
            this.pnlInfo.Controls.Add(this.txtDescrizione);
            this.pnlInfo.Controls.Add(this.lblDescrizione);
            this.pnlInfo.Controls.Add(this.txtNome);
            this.pnlInfo.Controls.Add(this.lblNome);
            this.pnlInfo.Location = new System.Drawing.Point(3, 8);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(321, 225);
            this.pnlInfo.TabIndex = 0;
            // 
            // chbRidotta
            // 
            this.chbRidotta.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chbRidotta.AutoSize = true;
            this.chbRidotta.Enabled = false;
            this.chbRidotta.Location = new System.Drawing.Point(240, 11);
            this.chbRidotta.Name = "chbRidotta";
            this.chbRidotta.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chbRidotta.Size = new System.Drawing.Size(75, 21);
            this.chbRidotta.TabIndex = 16;
            this.chbRidotta.Text = "Ridotta";
            this.chbRidotta.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 121);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 17);
            this.label1.TabIndex = 15;
            this.label1.Text = "Tipo";
            // 
            // txtTipo
            // 
            this.txtTipo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTipo.Location = new System.Drawing.Point(105, 117);
            this.txtTipo.Name = "txtTipo";
            this.txtTipo.ReadOnly = true;
            this.txtTipo.Size = new System.Drawing.Size(155, 22);
            this.txtTipo.TabIndex = 3;
            // 
            // txtStato
            // 
            this.txtStato.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.txtStato.Location = new System.Drawing.Point(105, 143);
            this.txtStato.Name = "txtStato";
            this.txtStato.ReadOnly = true;
            this.txtStato.Size = new System.Drawing.Size(210, 22);
            this.txtStato.TabIndex = 2;
            // 
            // lblStato
            // 
            this.lblStato.AutoSize = true;
            this.lblStato.Location = new System.Drawing.Point(8, 146);
            this.lblStato.Name = "lblStato";
            this.lblStato.Size = new System.Drawing.Size(41, 17);
            this.lblStato.TabIndex = 8;
            this.lblStato.Text = "Stato";
            // 
            // txtId
            // 
            this.txtId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtId.Location = new System.Drawing.Point(105, 9);
            this.txtId.Name = "txtId";
            this.txtId.ReadOnly = true;
            this.txtId.Size = new System.Drawing.Size(87, 22);
            this.txtId.TabIndex = 0;
            // 
            // lblId
            // 
            this.lblId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblId.AutoSize = true;
            this.lblId.Location = new System.Drawing.Point(8, 12);
            this.lblId.Name = "lblId";
            this.lblId.Size = new System.Drawing.Size(82, 17);
            this.lblId.TabIndex = 6;
            this.lblId.Text = "ID Proposta";
            // 
            // txtNote
            // 
            this.txtNote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNote.Location = new System.Drawing.Point(105, 168);
            this.txtNote.Multiline = true;
            this.txtNote.Name = "txtNote";
            this.txtNote.ReadOnly = true;
            this.txtNote.Size = new System.Drawing.Size(210, 50);
            this.txtNote.TabIndex = 8;
            this.txtNote.Leave += new System.EventHandler(this.txtNote_Leave);
            // 
            // lblNote
            // 
            this.lblNote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(8, 172);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(119, 17);
            this.lblNote.TabIndex = 4;
            this.lblNote.Text = "Note di consegna";
            // 
            // txtDescrizione
            // 
            this.txtDescrizione.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDescrizione.Location = new System.Drawing.Point(105, 60);
            this.txtDescrizione.Multiline = true;
            this.txtDescrizione.Name = "txtDescrizione";
            this.txtDescrizione.ReadOnly = true;
            this.txtDescrizione.Size = new System.Drawing.Size(210, 51);
            this.txtDescrizione.TabIndex = 7;
            this.txtDescrizione.Leave += new System.EventHandler(this.txtDescrizione_Leave);
            // 
            // lblDescrizione
            // 
            this.lblDescrizione.AutoSize = true;
            this.lblDescrizione.Location = new System.Drawing.Point(8, 64);
            this.lblDescrizione.Name = "lblDescrizione";
            this.lblDescrizione.Size = new System.Drawing.Size(82, 17);
            this.lblDescrizione.TabIndex = 2;
            this.lblDescrizione.Text = "Descrizione";
            // 
            // txtNome
            // 
            this.txtNome.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNome.Location = new System.Drawing.Point(105, 34);
            this.txtNome.Name = "txtNome";
            this.txtNome.ReadOnly = true;
            this.txtNome.Size = new System.Drawing.Size(210, 22);
            this.txtNome.TabIndex = 1;
            // 
            // lblNome
            // 
            this.lblNome.AutoSize = true;
            this.lblNome.Location = new System.Drawing.Point(8, 37);
            this.lblNome.Name = "lblNome";
            this.lblNome.Size = new System.Drawing.Size(62, 17);
            this.lblNome.TabIndex = 0;
            this.lblNome.Text = "Progetto";
            // 
            // tpMetadati
            // 
            this.tpMetadati.Controls.Add(this.gbSezione);
            this.tpMetadati.Controls.Add(this.btnCreaSez);
            this.tpMetadati.Controls.Add(this.gbAggiornamento);
            this.tpMetadati.Location = new System.Drawing.Point(4, 25);
            this.tpMetadati.Name = "tpMetadati";
            this.tpMetadati.Padding = new System.Windows.Forms.Padding(3);
            this.tpMetadati.Size = new System.Drawing.Size(327, 532);
            this.tpMetadati.TabIndex = 1;
            this.tpMetadati.Text = "Metadati";
            this.tpMetadati.UseVisualStyleBackColor = true;
            // 
            // gbSezione
            // 
            this.gbSezione.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbSezione.Controls.Add(this.txtScalaSezHidden);
            this.gbSezione.Controls.Add(this.btnDelSez);
            this.gbSezione.Controls.Add(this.txtTipoSez);
            this.gbSezione.Controls.Add(this.lblTipoSez);
            this.gbSezione.Controls.Add(this.txtNomeSez);
            this.gbSezione.Controls.Add(this.lblNomeSez);
            this.gbSezione.Enabled = false;
            this.gbSezione.Location = new System.Drawing.Point(3, 275);
            this.gbSezione.Name = "gbSezione";
            this.gbSezione.Size = new System.Drawing.Size(321, 92);
            this.gbSezione.TabIndex = 0;
            this.gbSezione.TabStop = false;
            this.gbSezione.Text = "Sezione di aggiornamento";
            // 
            // txtScalaSezHidden
            // 
            this.txtScalaSezHidden.Location = new System.Drawing.Point(215, 69);
            this.txtScalaSezHidden.Name = "txtScalaSezHidden";
            this.txtScalaSezHidden.Size = new System.Drawing.Size(100, 22);
            this.txtScalaSezHidden.TabIndex = 5;
            this.txtScalaSezHidden.Visible = false;
            this.txtScalaSezHidden.TextChanged += new System.EventHandler(this.txtScalaSezHidden_TextChanged);
            // 
            // btnDelSez
            // 
            this.btnDelSez.Location = new System.Drawing.Point(184, 57);
            this.btnDelSez.Name = "btnDelSez";
            this.btnDelSez.Size = new System.Drawing.Size(104, 23);
            this.btnDelSez.TabIndex = 4;
            this.btnDelSez.Text = "Elimina sezione";
            this.btnDelSez.UseVisualStyleBackColor = true;
            this.btnDelSez.Visible = false;
            this.btnDelSez.Click += new System.EventHandler(this.btnDelSez_Click);
            // 
            // txtTipoSez
            // 
            this.txtTipoSez.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTipoSez.Location = new System.Drawing.Point(113, 52);
            this.txtTipoSez.MaxLength = 255;
            this.txtTipoSez.Name = "txtTipoSez";
            this.txtTipoSez.Size = new System.Drawing.Size(196, 22);
            this.txtTipoSez.TabIndex = 3;
            this.txtTipoSez.Leave += new System.EventHandler(this.txtTipoSez_Leave);
            // 
            // lblTipoSez
            // 
            this.lblTipoSez.AutoSize = true;
            this.lblTipoSez.Location = new System.Drawing.Point(6, 55);
            this.lblTipoSez.Name = "lblTipoSez";
            this.lblTipoSez.Size = new System.Drawing.Size(36, 17);
            this.lblTipoSez.TabIndex = 2;
            this.lblTipoSez.Text = "Tipo";
            // 
            // txtNomeSez
            // 
            this.txtNomeSez.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNomeSez.Location = new System.Drawing.Point(113, 26);
            this.txtNomeSez.MaxLength = 255;
            this.txtNomeSez.Name = "txtNomeSez";
            this.txtNomeSez.Size = new System.Drawing.Size(196, 22);
            this.txtNomeSez.TabIndex = 1;
            this.txtNomeSez.Leave += new System.EventHandler(this.txtNomeSez_Leave);
            // 
            // lblNomeSez
            // 
            this.lblNomeSez.AutoSize = true;
            this.lblNomeSez.Location = new System.Drawing.Point(6, 29);
            this.lblNomeSez.Name = "lblNomeSez";
            this.lblNomeSez.Size = new System.Drawing.Size(45, 17);
            this.lblNomeSez.TabIndex = 0;
            this.lblNomeSez.Text = "Nome";
            // 
            // btnCreaSez
            // 
            this.btnCreaSez.Location = new System.Drawing.Point(13, 254);
            this.btnCreaSez.Name = "btnCreaSez";
            this.btnCreaSez.Size = new System.Drawing.Size(104, 19);
            this.btnCreaSez.TabIndex = 14;
            this.btnCreaSez.Text = "Crea Sezione";
            this.btnCreaSez.UseVisualStyleBackColor = true;
            this.btnCreaSez.Click += new System.EventHandler(this.btnCreaSez_Click);
            // 
            // gbAggiornamento
            // 
            this.gbAggiornamento.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAggiornamento.Controls.Add(this.label2);
            this.gbAggiornamento.Controls.Add(this.txtDescriz);
            this.gbAggiornamento.Controls.Add(this.txtEnte);
            this.gbAggiornamento.Controls.Add(this.txtDtFine);
            this.gbAggiornamento.Controls.Add(this.txtDtInizio);
            this.gbAggiornamento.Controls.Add(this.txtTpProcAm);
            this.gbAggiornamento.Controls.Add(this.dpFine);
            this.gbAggiornamento.Controls.Add(this.dpInizio);
            this.gbAggiornamento.Controls.Add(this.cbScalaAgg);
            this.gbAggiornamento.Controls.Add(this.cbTipoAggiornamento);
            this.gbAggiornamento.Controls.Add(this.lblTpProcAm);
            this.gbAggiornamento.Controls.Add(this.lblScalaAgg);
            this.gbAggiornamento.Controls.Add(this.lblDataFine);
            this.gbAggiornamento.Controls.Add(this.lblDataIni);
            this.gbAggiornamento.Controls.Add(this.lblEnte);
            this.gbAggiornamento.Controls.Add(this.lblTipo);
            this.gbAggiornamento.Location = new System.Drawing.Point(3, 2);
            this.gbAggiornamento.Name = "gbAggiornamento";
            this.gbAggiornamento.Size = new System.Drawing.Size(321, 246);
            this.gbAggiornamento.TabIndex = 0;
            this.gbAggiornamento.TabStop = false;
            this.gbAggiornamento.Text = "Aggiornamento";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Descrizione";
            // 
            // txtDescriz
            // 
            this.txtDescriz.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDescriz.Location = new System.Drawing.Point(113, 60);
            this.txtDescriz.MaxLength = 255;
            this.txtDescriz.Name = "txtDescriz";
            this.txtDescriz.Size = new System.Drawing.Size(196, 22);
            this.txtDescriz.TabIndex = 3;
            this.txtDescriz.Leave += new System.EventHandler(this.txtDescriz_Leave);
            // 
            // txtEnte
            // 
            this.txtEnte.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtEnte.Location = new System.Drawing.Point(113, 88);
            this.txtEnte.MaxLength = 255;
            this.txtEnte.Name = "txtEnte";
            this.txtEnte.Size = new System.Drawing.Size(196, 22);
            this.txtEnte.TabIndex = 5;
            this.txtEnte.Leave += new System.EventHandler(this.txtEnte_Leave);
            // 
            // txtDtFine
            // 
            this.txtDtFine.Location = new System.Drawing.Point(113, 144);
            this.txtDtFine.Name = "txtDtFine";
            this.txtDtFine.ReadOnly = true;
            this.txtDtFine.Size = new System.Drawing.Size(83, 22);
            this.txtDtFine.TabIndex = 10;
            // 
            // txtDtInizio
            // 
            this.txtDtInizio.Location = new System.Drawing.Point(113, 116);
            this.txtDtInizio.Name = "txtDtInizio";
            this.txtDtInizio.ReadOnly = true;
            this.txtDtInizio.Size = new System.Drawing.Size(83, 22);
            this.txtDtInizio.TabIndex = 7;
            // 
            // txtTpProcAm
            // 
            this.txtTpProcAm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTpProcAm.Location = new System.Drawing.Point(113, 202);
            this.txtTpProcAm.MaxLength = 255;
            this.txtTpProcAm.Name = "txtTpProcAm";
            this.txtTpProcAm.Size = new System.Drawing.Size(196, 22);
            this.txtTpProcAm.TabIndex = 15;
            this.txtTpProcAm.Leave += new System.EventHandler(this.txtTpProcAm_Leave);
            // 
            // dpFine
            // 
            this.dpFine.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dpFine.Location = new System.Drawing.Point(205, 144);
            this.dpFine.Name = "dpFine";
            this.dpFine.Size = new System.Drawing.Size(83, 22);
            this.dpFine.TabIndex = 11;
            this.dpFine.Visible = false;
            this.dpFine.ValueChanged += new System.EventHandler(this.dpFine_ValueChanged);
            // 
            // dpInizio
            // 
            this.dpInizio.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dpInizio.Location = new System.Drawing.Point(205, 116);
            this.dpInizio.Name = "dpInizio";
            this.dpInizio.Size = new System.Drawing.Size(83, 22);
            this.dpInizio.TabIndex = 8;
            this.dpInizio.Visible = false;
            this.dpInizio.ValueChanged += new System.EventHandler(this.dpInizio_ValueChanged);
            // 
            // cbScalaAgg
            // 
            this.cbScalaAgg.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbScalaAgg.FormattingEnabled = true;
            this.cbScalaAgg.Location = new System.Drawing.Point(113, 172);
            this.cbScalaAgg.Name = "cbScalaAgg";
            this.cbScalaAgg.Size = new System.Drawing.Size(100, 24);
            this.cbScalaAgg.TabIndex = 13;
            this.cbScalaAgg.SelectedIndexChanged += new System.EventHandler(this.cbScalaAgg_SelectedIndexChanged);
            // 
            // cbTipoAggiornamento
            // 
            this.cbTipoAggiornamento.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTipoAggiornamento.FormattingEnabled = true;
            this.cbTipoAggiornamento.Location = new System.Drawing.Point(113, 30);
            this.cbTipoAggiornamento.Name = "cbTipoAggiornamento";
            this.cbTipoAggiornamento.Size = new System.Drawing.Size(196, 24);
            this.cbTipoAggiornamento.TabIndex = 1;
            this.cbTipoAggiornamento.SelectedIndexChanged += new System.EventHandler(this.cbTipoAggiornamento_SelectedIndexChanged);
            // 
            // lblTpProcAm
            // 
            this.lblTpProcAm.Location = new System.Drawing.Point(6, 202);
            this.lblTpProcAm.Name = "lblTpProcAm";
            this.lblTpProcAm.Size = new System.Drawing.Size(101, 37);
            this.lblTpProcAm.TabIndex = 14;
            this.lblTpProcAm.Text = "Tipo proced. amministrativo";
            // 
            // lblScalaAgg
            // 
            this.lblScalaAgg.AutoSize = true;
            this.lblScalaAgg.Location = new System.Drawing.Point(6, 175);
            this.lblScalaAgg.Name = "lblScalaAgg";
            this.lblScalaAgg.Size = new System.Drawing.Size(43, 17);
            this.lblScalaAgg.TabIndex = 12;
            this.lblScalaAgg.Text = "Scala";
            // 
            // lblDataFine
            // 
            this.lblDataFine.AutoSize = true;
            this.lblDataFine.Location = new System.Drawing.Point(6, 147);
            this.lblDataFine.Name = "lblDataFine";
            this.lblDataFine.Size = new System.Drawing.Size(65, 17);
            this.lblDataFine.TabIndex = 9;
            this.lblDataFine.Text = "Data fine";
            // 
            // lblDataIni
            // 
            this.lblDataIni.AutoSize = true;
            this.lblDataIni.Location = new System.Drawing.Point(6, 119);
            this.lblDataIni.Name = "lblDataIni";
            this.lblDataIni.Size = new System.Drawing.Size(74, 17);
            this.lblDataIni.TabIndex = 6;
            this.lblDataIni.Text = "Data inizio";
            // 
            // lblEnte
            // 
            this.lblEnte.AutoSize = true;
            this.lblEnte.Location = new System.Drawing.Point(7, 91);
            this.lblEnte.Name = "lblEnte";
            this.lblEnte.Size = new System.Drawing.Size(37, 17);
            this.lblEnte.TabIndex = 4;
            this.lblEnte.Text = "Ente";
            // 
            // lblTipo
            // 
            this.lblTipo.AutoSize = true;
            this.lblTipo.Location = new System.Drawing.Point(6, 33);
            this.lblTipo.Name = "lblTipo";
            this.lblTipo.Size = new System.Drawing.Size(135, 17);
            this.lblTipo.TabIndex = 0;
            this.lblTipo.Text = "Tipo aggiornamento";
            // 
            // tpValoriDefault
            // 
            this.tpValoriDefault.Controls.Add(this.groupBoxValoriDefault);
            this.tpValoriDefault.Controls.Add(this.pannelloValoriDefault);
            this.tpValoriDefault.Location = new System.Drawing.Point(4, 25);
            this.tpValoriDefault.Name = "tpValoriDefault";
            this.tpValoriDefault.Size = new System.Drawing.Size(327, 532);
            this.tpValoriDefault.TabIndex = 2;
            this.tpValoriDefault.Text = "Valori predefiniti";
            this.tpValoriDefault.UseVisualStyleBackColor = true;
            // 
            // groupBoxValoriDefault
            // 
            this.groupBoxValoriDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxValoriDefault.Controls.Add(this.selezionaTuttiChk);
            this.groupBoxValoriDefault.Controls.Add(this.valoriDefaultGrd);
            this.groupBoxValoriDefault.Controls.Add(this.rimuoviValoreBtn);
            this.groupBoxValoriDefault.Controls.Add(this.aggiungiValoreBtn);
            this.groupBoxValoriDefault.Location = new System.Drawing.Point(3, 64);
            this.groupBoxValoriDefault.Name = "groupBoxValoriDefault";
            this.groupBoxValoriDefault.Size = new System.Drawing.Size(321, 465);
            this.groupBoxValoriDefault.TabIndex = 12;
            this.groupBoxValoriDefault.TabStop = false;
            this.groupBoxValoriDefault.Text = "Data di fine validità";
            // 
            // selezionaTuttiChk
            // 
            this.selezionaTuttiChk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.selezionaTuttiChk.AutoSize = true;
            this.selezionaTuttiChk.CheckAlign = System.Drawing.ContentAlignment.TopRight;
            this.selezionaTuttiChk.Location = new System.Drawing.Point(196, 21);
            this.selezionaTuttiChk.Name = "selezionaTuttiChk";
            this.selezionaTuttiChk.Size = new System.Drawing.Size(119, 21);
            this.selezionaTuttiChk.TabIndex = 12;
            this.selezionaTuttiChk.Text = "Seleziona tutti";
            this.selezionaTuttiChk.UseVisualStyleBackColor = true;
            this.selezionaTuttiChk.CheckedChanged += new System.EventHandler(this.OnSelezionaTuttiChkCheckedChangedHandler);
            // 
            // valoriDefaultGrd
            // 
            this.valoriDefaultGrd.AllowUserToAddRows = false;
            this.valoriDefaultGrd.AllowUserToDeleteRows = false;
            this.valoriDefaultGrd.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.valoriDefaultGrd.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.valoriDefaultGrd.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.valoriDefaultGrd.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClasseClm,
            this.CampoClm,
            this.DefaultClm});
            this.valoriDefaultGrd.Location = new System.Drawing.Point(5, 48);
            this.valoriDefaultGrd.Name = "valoriDefaultGrd";
            this.valoriDefaultGrd.RowHeadersVisible = false;
            this.valoriDefaultGrd.RowTemplate.Height = 24;
            this.valoriDefaultGrd.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.valoriDefaultGrd.Size = new System.Drawing.Size(310, 411);
            this.valoriDefaultGrd.TabIndex = 0;
            // 
            // rimuoviValoreBtn
            // 
            this.rimuoviValoreBtn.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.delete;
            this.rimuoviValoreBtn.Location = new System.Drawing.Point(33, 19);
            this.rimuoviValoreBtn.Name = "rimuoviValoreBtn";
            this.rimuoviValoreBtn.Size = new System.Drawing.Size(22, 22);
            this.rimuoviValoreBtn.TabIndex = 11;
            this.tooltipManager.SetToolTip(this.rimuoviValoreBtn, "Rimuovi un valore di default dalla proposta corrente.");
            this.rimuoviValoreBtn.UseVisualStyleBackColor = true;
            this.rimuoviValoreBtn.Click += new System.EventHandler(this.OnRimuoviValoreBtnClickHandler);
            // 
            // aggiungiValoreBtn
            // 
            this.aggiungiValoreBtn.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.add;
            this.aggiungiValoreBtn.Location = new System.Drawing.Point(5, 19);
            this.aggiungiValoreBtn.Name = "aggiungiValoreBtn";
            this.aggiungiValoreBtn.Size = new System.Drawing.Size(22, 22);
            this.aggiungiValoreBtn.TabIndex = 10;
            this.tooltipManager.SetToolTip(this.aggiungiValoreBtn, "Aggiungi un valore di default alla proposta corrente.");
            this.aggiungiValoreBtn.UseVisualStyleBackColor = true;
            this.aggiungiValoreBtn.Click += new System.EventHandler(this.OnAggiungiValoreBtnClickHandler);
            // 
            // pannelloValoriDefault
            // 
            this.pannelloValoriDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pannelloValoriDefault.Controls.Add(this.gbFontePredef);
            this.pannelloValoriDefault.Location = new System.Drawing.Point(-1, 3);
            this.pannelloValoriDefault.Name = "pannelloValoriDefault";
            this.pannelloValoriDefault.Size = new System.Drawing.Size(332, 529);
            this.pannelloValoriDefault.TabIndex = 13;
            // 
            // gbFontePredef
            // 
            this.gbFontePredef.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbFontePredef.Controls.Add(this.btnClearFonte);
            this.gbFontePredef.Controls.Add(this.txtFontePred);
            this.gbFontePredef.Controls.Add(this.btnSelectFonte);
            this.gbFontePredef.Location = new System.Drawing.Point(5, 5);
            this.gbFontePredef.Name = "gbFontePredef";
            this.gbFontePredef.Size = new System.Drawing.Size(320, 50);
            this.gbFontePredef.TabIndex = 2;
            this.gbFontePredef.TabStop = false;
            this.gbFontePredef.Text = "Fonte predefinita";
            // 
            // btnClearFonte
            // 
            this.btnClearFonte.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearFonte.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.delete;
            this.btnClearFonte.Location = new System.Drawing.Point(286, 19);
            this.btnClearFonte.Name = "btnClearFonte";
            this.btnClearFonte.Size = new System.Drawing.Size(22, 22);
            this.btnClearFonte.TabIndex = 9;
            this.tooltipManager.SetToolTip(this.btnClearFonte, "Rimuovi la fonte predefinita dalla proposta corrente.");
            this.btnClearFonte.UseVisualStyleBackColor = true;
            this.btnClearFonte.Click += new System.EventHandler(this.btnClearFonte_Click);
            // 
            // txtFontePred
            // 
            this.txtFontePred.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFontePred.BackColor = System.Drawing.SystemColors.Window;
            this.txtFontePred.Cursor = System.Windows.Forms.Cursors.No;
            this.txtFontePred.Location = new System.Drawing.Point(9, 20);
            this.txtFontePred.Name = "txtFontePred";
            this.txtFontePred.ReadOnly = true;
            this.txtFontePred.Size = new System.Drawing.Size(243, 22);
            this.txtFontePred.TabIndex = 7;
            this.txtFontePred.TabStop = false;
            // 
            // btnSelectFonte
            // 
            this.btnSelectFonte.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectFonte.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.add;
            this.btnSelectFonte.Location = new System.Drawing.Point(258, 19);
            this.btnSelectFonte.Name = "btnSelectFonte";
            this.btnSelectFonte.Size = new System.Drawing.Size(22, 22);
            this.btnSelectFonte.TabIndex = 8;
            this.tooltipManager.SetToolTip(this.btnSelectFonte, "Aggiungi una fonte predefinita alla proposta corrente.");
            this.btnSelectFonte.UseVisualStyleBackColor = true;
            this.btnSelectFonte.Click += new System.EventHandler(this.btnSelectFonte_Click);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn1.HeaderText = "Nome";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn2.HeaderText = "Percorso";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Visible = false;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn3.DataPropertyName = "Classe";
            this.dataGridViewTextBoxColumn3.HeaderText = "Classe";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 102;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn4.DataPropertyName = "NomeCampo";
            this.dataGridViewTextBoxColumn4.HeaderText = "Campo";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Width = 103;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn5.DataPropertyName = "Valore";
            dataGridViewCellStyle6.Format = "dd/MM/yyyy";
            this.dataGridViewTextBoxColumn5.DefaultCellStyle = dataGridViewCellStyle6;
            this.dataGridViewTextBoxColumn5.HeaderText = "Valore";
            this.dataGridViewTextBoxColumn5.MinimumWidth = 100;
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            this.dataGridViewTextBoxColumn5.Width = 102;
            // 
            // nameColumn
            // 
            this.nameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.nameColumn.HeaderText = "Nome";
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.ReadOnly = true;
            // 
            // pathColumn
            // 
            this.pathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.pathColumn.HeaderText = "Percorso";
            this.pathColumn.Name = "pathColumn";
            this.pathColumn.ReadOnly = true;
            this.pathColumn.Visible = false;
            // 
            // ClasseClm
            // 
            this.ClasseClm.DataPropertyName = "DisplayName";
            this.ClasseClm.HeaderText = "Classe";
            this.ClasseClm.MinimumWidth = 100;
            this.ClasseClm.Name = "ClasseClm";
            this.ClasseClm.ReadOnly = true;
            // 
            // CampoClm
            // 
            this.CampoClm.DataPropertyName = "Campo";
            this.CampoClm.HeaderText = "Attributo";
            this.CampoClm.MinimumWidth = 100;
            this.CampoClm.Name = "CampoClm";
            this.CampoClm.ReadOnly = true;
            // 
            // DefaultClm
            // 
            this.DefaultClm.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.DefaultClm.DataPropertyName = "Valore";
            dataGridViewCellStyle7.Format = "dd/MM/yyyy";
            this.DefaultClm.DefaultCellStyle = dataGridViewCellStyle7;
            this.DefaultClm.HeaderText = "Valore";
            this.DefaultClm.MinimumWidth = 50;
            this.DefaultClm.Name = "DefaultClm";
            // 
            // AddInDock_ModificaProposta
            // 
            this.AutoScroll = true;
            this.AutoSize = true;
            this.Controls.Add(this.tcProposta);
            this.MinimumSize = new System.Drawing.Size(200, 300);
            this.Name = "AddInDock_ModificaProposta";
            this.Size = new System.Drawing.Size(338, 564);
            this.tcProposta.ResumeLayout(false);
            this.tpDettagli.ResumeLayout(false);
            this.gbInvioFormale.ResumeLayout(false);
            this.gbInvioFormale.PerformLayout();
            this.gbAllegati.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAllegati)).EndInit();
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            this.tpMetadati.ResumeLayout(false);
            this.gbSezione.ResumeLayout(false);
            this.gbSezione.PerformLayout();
            this.gbAggiornamento.ResumeLayout(false);
            this.gbAggiornamento.PerformLayout();
            this.tpValoriDefault.ResumeLayout(false);
            this.groupBoxValoriDefault.ResumeLayout(false);
            this.groupBoxValoriDefault.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.valoriDefaultGrd)).EndInit();
            this.pannelloValoriDefault.ResumeLayout(false);
            this.gbFontePredef.ResumeLayout(false);
            this.gbFontePredef.PerformLayout();
            this.ResumeLayout(false);

        }



        #endregion
        /// <summary>
        /// Implementation class of the dockable window add-in. It is responsible for 
        /// creating and disposing the user interface class of the dockable window.
        /// </summary>
        public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
        {
            private AddInDock_ModificaProposta m_windowUI;

            public AddinImpl()
            {
            }

            /// <summary>
            /// The UI control exists only after ArcMap creates the window's child; until then
            /// m_windowUI is null.
            /// </summary>
            protected override IntPtr OnCreateChild()
            {
                m_windowUI = new AddInDock_ModificaProposta(this.Hook);
                return m_windowUI.Handle;
            }

            protected override void Dispose(bool disposing)
            {
                if (m_windowUI != null)
                    m_windowUI.Dispose(disposing);

                base.Dispose(disposing);
            }

            /// <summary>
            /// Loads the proposal, then shows the submission group only when invioFormale is true.
            /// </summary>
            public void popolateFields(bool invioFormale)
            {
                this.m_windowUI.popolateFields();

                if (!invioFormale)
                {
                    this.m_windowUI.gbInvioFormale.Visible = false;
                }
                else
                {
                    this.m_windowUI.gbInvioFormale.Visible = true;
                }
            }

            public void cleanFields()
            {
                this.m_windowUI.cleanFields();
            }

            public bool checkFields()
            {
                return this.m_windowUI.checkFields();
            }
        }
    }
}
