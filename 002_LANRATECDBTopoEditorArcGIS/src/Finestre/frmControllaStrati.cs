#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

#endregion

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
	/// <summary>
	/// Dialog that runs the layer validation rules from ValidationRules.xml on the edited layers of
	/// the current proposal, one geoprocessing tool call per rule item. It shows each rule's
	/// outcome and finding count, then rebuilds the findings group layer and updates the proposal
	/// status.
	/// </summary>
	public class frmControllaStrati : Form
	{
		private System.Windows.Forms.Button stopControlliBtn;
		private System.Windows.Forms.ProgressBar avanzamentoControlliPrb;
		private System.Windows.Forms.RichTextBox infoAreaTxt;
		private System.Windows.Forms.Button controllaBtn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DataGridView elencoControlli;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.DataGridViewImageColumn imageColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn descrizioneColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn numeroControlli;
		private System.Windows.Forms.DataGridViewCheckBoxColumn eseguiRegolaClm;
		private System.Windows.Forms.DataGridViewTextBoxColumn NumErrori;
		private System.Windows.Forms.Timer timerProgressBar;
		private SortableBindingList<Regola> listaRegole = new SortableBindingList<Regola>();
		private AddInExtension_EditorDBTopo estensione = null;
		private bool stopControl = false;
		private System.ComponentModel.IContainer components = null;

		public frmControllaStrati()
		{
			this.InitializeComponent();
			// Only the designer columns are used. The image and findings columns are unbound and
			// written by index (0 and 4). A null NullValue keeps the image column blank instead of
			// showing the default missing-image icon.
			this.elencoControlli.AutoGenerateColumns = false;
			this.elencoControlli.DefaultCellStyle.NullValue = null;

			this.estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
			this.CaricaControlliStrati();
		}

		private void ControllaBtnClickHandler(object sender, EventArgs e)
		{
			if (this.ControllaSelezionati()) {
				DialogResult dr = MessageBox.Show("I controlli di pre-validazione possono impiegare diversi minuti in base agli elementi editati.\n\nAvviare i controlli di pre-validazione ?", "Avviso", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if (dr == DialogResult.OK) {
					IGeoProcessor2 gp = new GeoProcessorClass();
					gp.LogHistory = LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.GPLogMode;
					gp.AddToResults = false;

					string path_strati = estensione.PropostaCorrente.WorkspaceStratiEdit;
					string path_classi = estensione.PropostaCorrente.WorkspaceClassiEdit;
					// At least one shapefile must exist in the layer workspace before anything
					// runs. An empty folder means the classes were never converted to layers.
					if (Directory.GetFiles(path_strati, "*.shp").Count() > 0) {
						this.controllaBtn.Enabled = false;
						this.stopControlliBtn.Enabled = true;
						this.ResetDataGriedView();

						UtilsDBTR.AddEditorToolbox(gp);

						try {
							this.avanzamentoControlliPrb.Maximum = 100;

							// Findings from earlier runs are deleted first, so the layers built
							// afterwards from this class show only the current run.
							this.CancellaRecordErrori(path_classi);

							bool findError = false;

							// Rules run in grid order. A blocking rule with findings ends the
							// loop, but the findings layers and the proposal status are still
							// produced below from the rules already run.
							foreach (DataGridViewRow dgvr in this.elencoControlli.Rows) {
								this.avanzamentoControlliPrb.Value = 0;
								this.timerProgressBar.Enabled = true;

								dgvr.Selected = true;
								this.elencoControlli.CurrentCell = dgvr.Cells[0];

								Regola regola = (Regola)dgvr.DataBoundItem;
								Application.DoEvents();

								// Rules that are unchecked, or reached after Stop was pressed, get
								// the skip icon.
								if (regola.EseguiRegola && !this.stopControl) {
									this.elencoControlli.Refresh();
									dgvr.Cells[0].Value = Resources.validazione_running;
									this.elencoControlli.Refresh();

									int parziale = 0;
									bool tryForce = false;
									foreach (Controllo controllo in regola.Controlli) {
										this.avanzamentoControlliPrb.Value = 0;
										Application.DoEvents();
										// Stop is only seen between tool calls, because Execute
										// blocks the UI thread. DoEvents is what lets the Stop
										// click and the timer ticks get processed at all.
										if (this.stopControl) {
											break;
										}
										IVariantArray parametri = controllo.CreaParametriToolStrati(path_strati, path_classi);
										if (parametri != null)
											gp.Execute(regola.NomeTool, parametri, null);
										else
											throw new Exception("Errore nei parametri di input\nVerificare l'integrità del database");

										// Relies on the tool's message layout: the second-last
										// message is the finding count, and the third-last is a
										// force-stop flag. A non-numeric count throws
										// FormatException, which the generic handler below
										// reports.
										parziale += int.Parse(gp.GetMessage(gp.MessageCount - 2));
										// A third-last message that is not a boolean leaves
										// tryForce as it is. The flags of the rule's items are
										// OR-ed, so one item asking to stop is enough.
										bool forza;
										if (bool.TryParse(gp.GetMessage(gp.MessageCount - 3), out forza))
											tryForce = tryForce || forza;
										Application.DoEvents();
									}
									dgvr.Cells[4].Value = parziale;

									if (parziale > 0 && !findError)
										findError = true;

									if (parziale == 0)
										dgvr.Cells[0].Value = Resources.validazione_ok;
									else
										dgvr.Cells[0].Value = Resources.validazione_error;
									this.elencoControlli.Refresh();
									this.Refresh();
									// A rule stops the run when it is marked Blocking in the
									// configuration or its tool asked for it, and only if it
									// produced findings.
									if ((regola.Blocco | tryForce) && parziale > 0) {
										this.avanzamentoControlliPrb.Value = this.avanzamentoControlliPrb.Maximum;
										MessageBox.Show("Questo controllo è propedeutico ai successivi controlli di pre-validazione.\nCorreggere gli errori segnalati e riavviare i controlli di pre-validazione", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Hand);
										break;
									}
								}
								else {
									dgvr.Cells[0].Value = Resources.validazione_salta;
									this.elencoControlli.Refresh();
									this.Refresh();
								}
								this.avanzamentoControlliPrb.Value = 100;
								Application.DoEvents();
							}
							this.CreaLayerErrori();
							if (!this.stopControl || findError)
								this.valutaStatoProposta(findError);
							this.timerProgressBar.Enabled = false;
							this.avanzamentoControlliPrb.Value = 100;
							if (this.stopControl)
								MessageBox.Show("Controlli di validazione interrotti, non tutte le regole selezionate sono state eseguite", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							else if (findError)
								MessageBox.Show("Controlli di validazione terminati, sono state rilevate delle segnalazioni", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							else
								MessageBox.Show("Controlli di validazione terminati, nessuna segnalazione rilevata", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						catch (COMException ex) {
							string text = string.Empty;
							// Collects every geoprocessing message except the last one for the log
							// and the error box.
							for (int i = 0; i < (gp.MessageCount - 1); i++) {
								text += gp.GetMessage(i) + "\n";
							}
							UiUtils.log_error(ex.Message + "\n" + text);
							text += "Errore generato da un errata configurazione";

							MessageBox.Show(text, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						catch (Exception ex) {
							UiUtils.log_error("Problemi controlli validazione", ex);
							MessageBox.Show("Problemi controlli validazione\n" + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						finally {
							this.timerProgressBar.Enabled = false;
							this.controllaBtn.Enabled = true;
							this.stopControlliBtn.Enabled = false;
							// Cleared here so a Stop from this run does not skip every rule in the
							// next one.
							this.stopControl = false;
						}
					}
					else {
						MessageBox.Show("Non è presente nessun file da controllare nella cartella\n" + path_strati + "\nProbabilmente non è stata fatta nessuna conversione da classi a strati", "Impossibile avviare i controlli", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
			else {
				MessageBox.Show("Deve essere selezionata almeno una regola per avviare i controlli di pre-validazione", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void ElencoControlliSelectionChangedHandler(object sender, EventArgs e)
		{
			if (this.elencoControlli.SelectedRows.Count > 0) {
				Regola regola = ((Regola)this.elencoControlli.SelectedRows[0].DataBoundItem);
				// The configuration stores line breaks as the literal two characters backslash-n.
				this.infoAreaTxt.Text = regola.Info.Replace("\\n", "\n");
				this.infoAreaTxt.Refresh();
			}
		}

		private void ElencoControlliCellContentClickHandler(object sender, DataGridViewCellEventArgs e)
		{
			// With a modifier key held, clicking any cell sets every row's Esegui flag to the
			// opposite of the current row's value.
			if (ModifierKeys != 0) {
				if (this.elencoControlli.Rows[this.elencoControlli.CurrentRow.Index].Cells[3].Value.ToString() == "True") {
					foreach (DataGridViewRow dgvr in this.elencoControlli.Rows) {
						dgvr.Cells[3].Value = false;
					}
				}
				else {
					foreach (DataGridViewRow dgvr in this.elencoControlli.Rows) {
						dgvr.Cells[3].Value = true;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the findings group with one sublayer per ID_CV value, then saves the map
		/// document.
		/// </summary>
		public void CreaLayerErrori() {
			IMxDocument mxdoc = ArcMap.Document;
			IMap focusmap = mxdoc.FocusMap;

			string path_classi = this.estensione.PropostaCorrente.WorkspaceClassiEdit;
			IFeatureClass featureClassErrori = UiUtils.get_feature_class_from_Mdb(path_classi, "ERRORI_VALIDAZIONE_STRATI");

			//rimuovo il gruppo se presente in mappa
			IEnumLayer enumlayer = mxdoc.FocusMap.get_Layers(null, true);
			enumlayer.Reset();
			ILayer pLayer = enumlayer.Next();

			while (pLayer != null) {
				if (pLayer.Name.Equals(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupValidazioneStrati)) {
					focusmap.DeleteLayer(pLayer);
					break;
				}
				pLayer = enumlayer.Next();
			}
			ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumlayer);
			enumlayer = null;

			pLayer = new GroupLayerClass();
			pLayer.Name = LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupValidazioneStrati;
			focusmap.AddLayer(pLayer);

			string pathSimbologia = Path.Combine(Path.Combine(Settings.Default.PathInstallazione,Resources.PATH_SIMBOLOGIA), "Validazione Strati.lyr");

			bool overrideSimbology = false;
			ILayer mxdLayerDefinition = null;
			// Without the symbology file, the sublayers keep the default renderer.
			if (File.Exists(pathSimbologia)) {
				mxdLayerDefinition = OpenLyrFile(pathSimbologia);
				overrideSimbology = true;
			}

			// An empty list, including after a query error, leaves the group empty.
			List<string> classi = GetClassiConErrori(featureClassErrori);

			foreach(string identificativoClasse in classi) {
				IFeatureLayer pFeatureLayer = new FeatureLayerClass();
				pFeatureLayer.FeatureClass = featureClassErrori;
				IFeatureLayerDefinition pFeatureLayerDefinition = (IFeatureLayerDefinition)pFeatureLayer;
				// Single quotes are doubled so the value stays a valid SQL string literal.
				pFeatureLayerDefinition.DefinitionExpression = String.Format("ID_CV = '{0}'", identificativoClasse.Replace("'", "''"));
				if(identificativoClasse.Equals(string.Empty))
					pFeatureLayer.Name = "Errori_Identificativi";
				else
					pFeatureLayer.Name = "Segnalazioni_" + identificativoClasse;
				if (overrideSimbology) {
					IGeoFeatureLayer targetGeoLyr = (IGeoFeatureLayer)pFeatureLayer;
					this.CopyRenderer((IGeoFeatureLayer)mxdLayerDefinition, ref targetGeoLyr);
				}
				((IGroupLayer)pLayer).Add(pFeatureLayer);
			}
			mxdoc.UpdateContents();
			ArcMap.Application.SaveDocument(null);

			mxdLayerDefinition = null;
			pLayer = null;
			featureClassErrori = null;
			focusmap = null;
			mxdoc = null;
		}

		private List<string> GetClassiConErrori(IFeatureClass featureClassErrori)
		{
			List<string> identificativi = new List<string>();

			try {
				IQueryFilter queryFilter = new QueryFilterClass();
				queryFilter.SubFields = "ID_CV";
				IQueryFilterDefinition2 queryFilterDef = queryFilter as IQueryFilterDefinition2;
				// DISTINCT returns one row per ID_CV. Null values are skipped below.
				queryFilterDef.PrefixClause = "DISTINCT";
				IFeatureCursor cursor = featureClassErrori.Search(queryFilter, false);
				IFeature feature;
				while ((feature = cursor.NextFeature()) != null) {
					string value = feature.getValue<string>("ID_CV");
					if (value != null)
						identificativi.Add(value);
				}
				ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
				cursor = null;
				queryFilterDef = null;
				queryFilter = null;
			}
			catch (Exception ex) {
				UiUtils.log_error("Errore ricerca errori", ex);
			}

			return identificativi;
		}
		/// <summary>
		/// Gets an ILayer from a Layer File.
		/// </summary>
		/// <param name="fileName">The layer file to use.</param>
		/// <returns>An ILayer object, or null if an error occurs.</returns>
		private ILayer OpenLyrFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName)) return null;
			if (!File.Exists(fileName)) return null;

			IGxFile gxFile;
			IGxLayer gxLayerStep1 = new GxLayerClass();
			gxFile = gxLayerStep1 as IGxFile;

			gxFile.Path = fileName;
			try {
				gxFile.Open();
			}
			catch (Exception) {
				return null;
			}
			return gxLayerStep1.Layer;
		}

		/// <summary>
		/// Returns null on success, otherwise an error message. The renderer object is shared
		/// between the layers, not cloned.
		/// </summary>
		private string CopyRenderer(IGeoFeatureLayer pFromLayer, ref IGeoFeatureLayer pToLayer)
		{
			try {
				if (pToLayer == null) return "Il tema non è valido";

				//Copy the renderer to the target layer
				IFeatureRenderer featureRenderer = pFromLayer.Renderer;
				pToLayer.Renderer = pFromLayer.Renderer;

				//Copy the annotation to the target layer
				if (!(pFromLayer.AnnotationProperties == null)) {
					pToLayer.AnnotationProperties = pFromLayer.AnnotationProperties;
					pToLayer.DisplayAnnotation = pFromLayer.DisplayAnnotation;
				}

				//Copy the scale symbols property to target layer
				pToLayer.ScaleSymbols = pFromLayer.ScaleSymbols;
			}
			catch (Exception ex) {
				return ex.Message;
			}
			return null;
		}

		private void ResetDataGriedView()
		{
			foreach(DataGridViewRow dgvr in this.elencoControlli.Rows) {
				dgvr.Cells[0].Value = null;
				dgvr.Cells[4].Value = null;
			}
		}

		/// <summary>
		/// Total tool calls for the checked rules. For example, rules with 3 and 4 items give 7.
		/// </summary>
		private int CountNumControlli()
		{
			int tot = 0;
			foreach(DataGridViewRow dgvr in this.elencoControlli.Rows) {
				Regola regola = ((Regola)dgvr.DataBoundItem);
				if (regola.EseguiRegola)
					tot += regola.Controlli.Count;
			}
			return tot;
		}

		private void stopControlliBtn_Click(object sender, EventArgs e)
		{
			if (!this.stopControl) {
				this.stopControl = true;
				this.avanzamentoControlliPrb.Value = this.avanzamentoControlliPrb.Maximum;
			}
		}

		private void valutaStatoProposta(Boolean _findError)
		{
			if (_findError)
				this.estensione.PropostaCorrente.Stato = StatoProposta.Validata_Localmente_Con_Segnalazioni;
			else
				this.estensione.PropostaCorrente.Stato = StatoProposta.Validata_Localmente;

			UtilsDBTR.updatePropostaCorrente(this.estensione.PropostaCorrente);
		}

		private bool ControllaSelezionati() {
			bool execute = false;
			foreach(DataGridViewRow dgvr in this.elencoControlli.Rows) {
				Regola regola = ((Regola)dgvr.DataBoundItem);
				if (regola.EseguiRegola) {
					execute = true;
					break;
				}
			}
			return execute;
		}

		private void CancellaRecordErrori(string path_proposta)
		{
			IFeatureClass featureClassErrori = UiUtils.get_feature_class_from_Mdb(path_proposta, "ERRORI_VALIDAZIONE_STRATI");
			// Every feature in the class is deleted one by one.
			foreach (IFeature feature in featureClassErrori.SearchIter(null, false)) {
				feature.Delete();
			}
		}

		/// <summary>
		/// Each Rule needs Name, Description, Info, Blocking, ErrorLevel and Code. A missing
		/// attribute or a non-boolean Blocking throws, and the grid is then left unbound with no
		/// rules.
		/// </summary>
		private void CaricaControlliStrati()
		{
			try {
				//carico la configurazione
				string path_file = Path.Combine(Path.Combine(Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "ValidationRules.xml");
				XDocument xdoc = XDocument.Load(path_file);
				IEnumerable<XElement> rules = xdoc.Descendants("ValidationRulesStrati").Descendants("Rule");

				foreach (XElement xel in rules) {
					Regola r = new Regola(
						xel.Attribute("Name").Value,
						xel.Attribute("Description").Value,
						xel.Attribute("Info").Value,
						bool.Parse(xel.Attribute("Blocking").Value),
						xel.Attribute("ErrorLevel").Value,
						xel.Attribute("Code").Value);

					IEnumerable<XElement> items = xel.Descendants("RuleItem");

					foreach (XElement item in items) {
						Controllo c = new Controllo();
						List<Parametro> parametri = new List<Parametro>();
						//carico parametri crea errore
						foreach (XAttribute xat in item.Attributes()) {
							Parametro p = new Parametro
							{
								Valore = xat.Value,
								Tipo = xat.Name.LocalName
							};
							parametri.Add(p);
						}
						//aggiungo parametro livello errore
						Parametro pp = new Parametro
						{
							Valore = r.LivelloErrore,
							Tipo = "LivelloErrore"
						};
						parametri.Add(pp);

						c.NomeRegola = r.NomeTool;
						c.ParametriInput = parametri;
						r.Controlli.Add(c);
					}
					listaRegole.Add(r);
				}
				this.elencoControlli.DataSource = listaRegole;

				this.elencoControlli.Refresh();
				this.Refresh();
			}
			catch (Exception ex) {
				UiUtils.log_error("frmControllaStrati.CaricaControlliStrati: File di configurazione mancante o corrotto", ex);
				MessageBox.Show("File di configurazione mancante o corrotto", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Loops the bar at 30 ms per step as busy feedback, not real progress. With Maximum 100,
		/// one cycle takes about 3 s.
		/// </summary>
		private void OnTimerProgressBarTickHandler(object sender, EventArgs e)
		{
			if (this.avanzamentoControlliPrb.Value < this.avanzamentoControlliPrb.Maximum)
				this.avanzamentoControlliPrb.Value++;
			else
				this.avanzamentoControlliPrb.Value = 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			this.stopControlliBtn = new System.Windows.Forms.Button();
			this.avanzamentoControlliPrb = new System.Windows.Forms.ProgressBar();
			this.infoAreaTxt = new System.Windows.Forms.RichTextBox();
			this.controllaBtn = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.elencoControlli = new System.Windows.Forms.DataGridView();
			this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
			this.descrizioneColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.numeroControlli = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.eseguiRegolaClm = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.NumErrori = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.timerProgressBar = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).BeginInit();
			this.SuspendLayout();
			// 
			// stopControlliBtn
			// 
			this.stopControlliBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.stopControlliBtn.Location = new System.Drawing.Point(759, 338);
			this.stopControlliBtn.Margin = new System.Windows.Forms.Padding(4);
			this.stopControlliBtn.Name = "stopControlliBtn";
			this.stopControlliBtn.Size = new System.Drawing.Size(116, 28);
			this.stopControlliBtn.TabIndex = 13;
			this.stopControlliBtn.Text = "Ferma controlli";
			this.stopControlliBtn.UseVisualStyleBackColor = true;
			this.stopControlliBtn.Click += new System.EventHandler(this.stopControlliBtn_Click);
			// 
			// avanzamentoControlliPrb
			// 
			this.avanzamentoControlliPrb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.avanzamentoControlliPrb.Location = new System.Drawing.Point(16, 340);
			this.avanzamentoControlliPrb.Margin = new System.Windows.Forms.Padding(4);
			this.avanzamentoControlliPrb.Name = "avanzamentoControlliPrb";
			this.avanzamentoControlliPrb.Size = new System.Drawing.Size(569, 28);
			this.avanzamentoControlliPrb.Step = 1;
			this.avanzamentoControlliPrb.TabIndex = 12;
			// 
			// infoAreaTxt
			// 
			this.infoAreaTxt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
			this.infoAreaTxt.BackColor = System.Drawing.SystemColors.Window;
			this.infoAreaTxt.Location = new System.Drawing.Point(615, 33);
			this.infoAreaTxt.Margin = new System.Windows.Forms.Padding(4);
			this.infoAreaTxt.Name = "infoAreaTxt";
			this.infoAreaTxt.ReadOnly = true;
			this.infoAreaTxt.Size = new System.Drawing.Size(260, 297);
			this.infoAreaTxt.TabIndex = 10;
			this.infoAreaTxt.Text = "";
			// 
			// controllaBtn
			// 
			this.controllaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.controllaBtn.Location = new System.Drawing.Point(615, 338);
			this.controllaBtn.Margin = new System.Windows.Forms.Padding(4);
			this.controllaBtn.Name = "controllaBtn";
			this.controllaBtn.Size = new System.Drawing.Size(116, 28);
			this.controllaBtn.TabIndex = 9;
			this.controllaBtn.Text = "Esegui controlli";
			this.controllaBtn.UseVisualStyleBackColor = true;
			this.controllaBtn.Click += new System.EventHandler(this.ControllaBtnClickHandler);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(-235, -15);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(170, 17);
			this.label1.TabIndex = 8;
			this.label1.Text = "Lista controlli da eseguire";
			// 
			// elencoControlli
			// 
			this.elencoControlli.AllowUserToAddRows = false;
			this.elencoControlli.AllowUserToDeleteRows = false;
			this.elencoControlli.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.elencoControlli.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.elencoControlli.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.elencoControlli.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.imageColumn,
			this.descrizioneColumn,
			this.numeroControlli,
			this.eseguiRegolaClm,
			this.NumErrori});
			this.elencoControlli.Location = new System.Drawing.Point(16, 33);
			this.elencoControlli.Margin = new System.Windows.Forms.Padding(4);
			this.elencoControlli.MultiSelect = false;
			this.elencoControlli.Name = "elencoControlli";
			this.elencoControlli.RowHeadersVisible = false;
			this.elencoControlli.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.elencoControlli.Size = new System.Drawing.Size(569, 298);
			this.elencoControlli.TabIndex = 7;
			this.elencoControlli.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ElencoControlliCellContentClickHandler);
			this.elencoControlli.SelectionChanged += new System.EventHandler(this.ElencoControlliSelectionChangedHandler);
			// 
			// imageColumn
			// 
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.imageColumn.DefaultCellStyle = dataGridViewCellStyle1;
			this.imageColumn.FillWeight = 31.62307F;
			this.imageColumn.HeaderText = "Esito";
			this.imageColumn.Name = "imageColumn";
			this.imageColumn.ReadOnly = true;
			// 
			// descrizioneColumn
			// 
			this.descrizioneColumn.DataPropertyName = "Descrizione";
			this.descrizioneColumn.FillWeight = 124.056F;
			this.descrizioneColumn.HeaderText = "Descrizione controllo";
			this.descrizioneColumn.Name = "descrizioneColumn";
			this.descrizioneColumn.ReadOnly = true;
			this.descrizioneColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// numeroControlli
			// 
			this.numeroControlli.DataPropertyName = "NumeroControlli";
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.numeroControlli.DefaultCellStyle = dataGridViewCellStyle2;
			this.numeroControlli.FillWeight = 29.45767F;
			this.numeroControlli.HeaderText = "Controlli";
			this.numeroControlli.Name = "numeroControlli";
			this.numeroControlli.ReadOnly = true;
			this.numeroControlli.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// eseguiRegolaClm
			// 
			this.eseguiRegolaClm.DataPropertyName = "EseguiRegola";
			this.eseguiRegolaClm.FillWeight = 25.91901F;
			this.eseguiRegolaClm.HeaderText = "Esegui";
			this.eseguiRegolaClm.MinimumWidth = 10;
			this.eseguiRegolaClm.Name = "eseguiRegolaClm";
			// 
			// NumErrori
			// 
			this.NumErrori.FillWeight = 44.24651F;
			this.NumErrori.HeaderText = "Segnalazioni";
			this.NumErrori.Name = "NumErrori";
			this.NumErrori.ReadOnly = true;
			this.NumErrori.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(16, 11);
			this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(170, 17);
			this.label3.TabIndex = 14;
			this.label3.Text = "Lista controlli da eseguire";
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(612, 11);
			this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(164, 17);
			this.label4.TabIndex = 15;
			this.label4.Text = "Informazioni sul controllo";
			// 
			// timerProgressBar
			// 
			this.timerProgressBar.Interval = 30;
			this.timerProgressBar.Tick += new System.EventHandler(this.OnTimerProgressBarTickHandler);
			// 
			// frmControllaStrati
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(904, 385);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.stopControlliBtn);
			this.Controls.Add(this.avanzamentoControlliPrb);
			this.Controls.Add(this.infoAreaTxt);
			this.Controls.Add(this.controllaBtn);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.elencoControlli);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(922, 430);
			this.Name = "frmControllaStrati";
			this.ShowInTaskbar = false;
			this.Text = "Controlli di validità Strati";
			((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
