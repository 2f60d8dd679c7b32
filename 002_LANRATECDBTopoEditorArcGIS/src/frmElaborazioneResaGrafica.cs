using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;

using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
	public partial class frmElaborazioneResaGrafica : Form
	{
		/// <summary>
		/// Tag searched for in GP message text to flag warnings raised by the tools themselves.
		/// </summary>
		private const string TagWarningAutoma = "[W]";

		private AddInExtension_EditorDBTopo estensione = null;

		private SortableBindingList<Elaborazione> listaRegole = new SortableBindingList<Elaborazione>();

		/// <summary>
		/// Costruttore
		/// </summary>
		public frmElaborazioneResaGrafica()
		{
			InitializeComponent();

			estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

			// l'autogeneerate delle colonne basta settarla sulla DataGrid
			controlliAutomaGrd.AutoGenerateColumns = false;
			//Imposto il dgv in maniera che le celle senza valori null siano vuote
			controlliAutomaGrd.DefaultCellStyle.NullValue = null;

			// carico la lista delle elaborazioni
			InizializzazioneElaborazioni();
			// Bound after the list is filled. With AutoGenerateColumns off, only the designer
			// columns appear, and Descrizione is bound by property name.
			controlliAutomaGrd.DataSource = listaRegole;
			controlliAutomaGrd.Refresh();
			this.Refresh();
		}

		/// <summary>
		/// Inizializzazione elaborazioni
		/// </summary>
		private void InizializzazioneElaborazioni()
		{
			// RESA GRAFICA
			string nome1 = "CalcoloRG";
			string info1 = "Calcola automaticamente la resa grafica per gli strati";
			string descrizione1 = "Calcola automaticamente la resa grafica per gli strati";

			// The workspace value "Strati" decides which database path is passed to the tool at
			// run time.
			Elaborazione aggiornamentoResaGrafica = new Elaborazione(nome1, info1, descrizione1, "Strati");

			ControlloElaborazione controlloResaGrafica = new ControlloElaborazione();
			controlloResaGrafica.NomeRegola = nome1;
			controlloResaGrafica.ParametriInput = new List<Parametro>();
			controlloResaGrafica.ParametriInput.Add(new Parametro { Tipo = "ResaGrafica", Valore = "Start" });
			// The control reuses the rule's workspace, so both resolve to the same database.
			controlloResaGrafica.Workspace = aggiornamentoResaGrafica.Workspace;
			aggiornamentoResaGrafica.Controlli.Add(controlloResaGrafica);

			listaRegole.Add(aggiornamentoResaGrafica);
		}

		#region Eventi


		/// <summary>
		/// Gestisce l'evento di click del pulsante per l'avvio delle elaborazioni
		/// </summary>
		private void OnAvviaBtnClickHandler(object sender, EventArgs e)
		{
			DialogResult res = MessageBox.Show("ATTENZIONE: Le elaborazioni per il calcolo della resa grafica\n" +
			                                   "possono impiegare diversi minuti\n" +
												"in base al numero di elementi editati." +
			                                   "\nUna volta avviata, non sarà possibile interrompere l'operazione." +
			                                   "\n\nLa resa grafica corrente verrà sovrascritta." +
			                                   "\n\nAvviare le elaborazioni ?", "Avviso", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

			if (res == DialogResult.OK)
			{
				StringBuilder logBuilder = new StringBuilder();
				bool foundError = false;
				bool foundWarning = false;

				// creo il gp
				IGeoProcessor2 gp = new GeoProcessorClass();
				// History logging follows the user setting rather than a fixed value.
				gp.LogHistory = Settings.Default.GPLogMode;
				// disabilito il caricamento dei dataset temporanei in ArcMap
				gp.AddToResults = false;
				// aggiungo la toolbox
				UtilsDBTR.AddEditorToolbox(gp);
				try
				{
					// Disabled before any Application.DoEvents call, so a click pumped during the
					// run cannot start a second run re-entrantly.
					avviaBtn.Enabled = false;
					this.Cursor = Cursors.WaitCursor;
					// elimino la selezione eventuale e faccio il refresh della mappa
					UiUtils.clear_selection(ArcMap.Document);
					UiUtils.refresh_view(ArcMap.Document);
					// blocco il refresh della mappa
					UiUtils.freeze_map(true);

					// devo portarmi il focus in questa finestra per evitare
					// che continui a selezionare features
					// anche portando il focus altrove nella finestra attiva
					// riesce a selezionare gli elementi...strano
					this.Focus();
					foreach (DataGridViewRow rigaElaborazione in controlliAutomaGrd.Rows)
					{
						// accendo la selezione della riga corrente
						rigaElaborazione.Selected = true;

						// recupero l'elaborazione
						Elaborazione regola = (Elaborazione)rigaElaborazione.DataBoundItem;

						// metto in esecuzione il messaggio
						Application.DoEvents();

						// After the first failing row, later rows are not executed and only get
						// the "skip" icon.
						if (!foundError)
						{
							string nomeDb = String.Empty;
							if (regola.Workspace.Equals("Classi"))
								nomeDb = estensione.PropostaCorrente.WorkspaceClassiEdit;
							// "Strati" or an empty workspace uses the main folder, and "Classi"
							// uses the edit classes workspace. Any other value leaves nomeDb empty
							// and passes it to CreaParametriTool as is.
							if (regola.Workspace.Equals("Strati") || regola.Workspace.Equals(String.Empty))
								nomeDb = estensione.PropostaCorrente.CartellaPrincipale;

							// status di validazione parziale
							bool partialValid = false;

							// setto il valore massimo
							avanzamentoControlliPrb.Maximum = 100;

							// The timer runs on the UI thread, so it only ticks while messages are
							// pumped. It advances 1 per 30 ms tick and wraps at 100, so a full
							// cycle takes about 3 s when pumping is continuous.
							timerProgressBar.Enabled = true;

							controlliAutomaGrd.Refresh();

							// imposto l'immagine dell'oggetto corrente
							// e ne faccio il refresh
							rigaElaborazione.Cells[0].Value = Resources.validazione_running;
							controlliAutomaGrd.Refresh();

							// Each row's GP messages are grouped in the log under a header with
							// its description.
							logBuilder.AppendLine("------------" + regola.Descrizione + "------------");

							// scorro ogni sottocontrollo per la regola
							foreach (ControlloElaborazione arcGIS in regola.Controlli)
							{
								// setto il valore iniziale della progressBar
								avanzamentoControlliPrb.Value = 0;

								// refresh del form per il messaggio
								Application.DoEvents();

								// recupero i parametri di input
								IVariantArray parametriInput = arcGIS.CreaParametriTool(nomeDb, regola.Workspace);

								// lancio la tool
								if (parametriInput != null)
									gp.Execute(regola.NomeTool, parametriInput, null);
								else throw new Exception("Errore nei parametri di input\nVerificare l'integrità del database");

								// le warning GP non causano eccezioni nelle chiamate per cui gestisco anche quelle
								for (int l = 0; l < gp.MessageCount; l++)
								{
									string message = gp.GetReturnMessages().GetMessage(l).Description;
									logBuilder.AppendLine(message);

									// imposto il valid parziale se messaggio warning
									if (gp.GetReturnMessages().GetMessage(l).IsWarning()) partialValid = true;

									// verifico se messaggi con tag per warning rilevate durante l'elaborazione
									if (message.Contains(TagWarningAutoma)) foundWarning = true;
								}

								// metto il massimo alla progressBar
								avanzamentoControlliPrb.Value = avanzamentoControlliPrb.Maximum;

								// mando in esecuzione di nuovo i messaggi
								Application.DoEvents();
							} // fine ciclo sulle singole elaborazioni arcgis

							// completato il controllo setto l'immagine del risultato
							if (!partialValid)
								rigaElaborazione.Cells[0].Value = Resources.validazione_ok;
							else
							{
								rigaElaborazione.Cells[0].Value = Resources.validazione_error;
								foundError = true;
								MessageBox.Show("Sono stati rilevati degli errori che impediscono il proseguimento delle elaborazioni" +
								                "\nCorreggere gli errori e riavviare l'elaborazioni" +
								                "\n\nElaborazioni su cui sono stati trovati gli errori:" +
								                "\n - " + regola.NomeTool,
								                "Errore",
								                MessageBoxButtons.OK,
								                MessageBoxIcon.Error);
							}
							controlliAutomaGrd.Refresh();
							this.Refresh();
						}
						else
						{
							rigaElaborazione.Cells[0].Value = Resources.validazione_salta;
							controlliAutomaGrd.Refresh();
							this.Refresh();
						}
					}
				}
				catch (COMException comExc)
				{
					String gpMsg = String.Empty;
					for (int i = 0; i < gp.MessageCount - 1; i++)
					{
						gpMsg = gpMsg + gp.GetMessage(i) + "\n";
						logBuilder.AppendLine(gp.GetMessage(i));
					}
					UiUtils.log_error(comExc.Message + "\n" + gpMsg);
					MessageBox.Show("Si sono verificati degli errori durante il calcolo della resa grafica.",
					                "Errore",
					                MessageBoxButtons.OK,
					                MessageBoxIcon.Error);
				}
				catch (Exception ex)
				{
					UiUtils.log_error("Problemi nell'elaborazione della resa grafica per la proposta di aggiornamento corrente", ex);
					MessageBox.Show("Problemi nell'elaborazione della resa grafica per la proposta di aggiornamento corrente",
					                "Errore",
					                MessageBoxButtons.OK,
					                MessageBoxIcon.Error);
				}
				finally // finally per forza di cose
				{
					timerProgressBar.Enabled = false;
					// The bar is stopped first and then forced full, so it ends at 100 whatever
					// the outcome.
					avanzamentoControlliPrb.Value = 100;

					// scongelo memoria
					UiUtils.freeze_map(false);

					// After a failed row the button stays disabled. The form is closed below
					// anyway.
					if (!foundError) avviaBtn.Enabled = true;

					// The log always goes to the edit layers workspace, whatever workspace the
					// rows used, and the file is overwritten on every run.
					string logPath = Path.Combine(estensione.PropostaCorrente.WorkspaceStratiEdit, "ResaGraficaLog.txt");

					// scrivo il log su file
					// dichiariamo una variabile di tipo StreamWriter e Gli passiamo come parametro il percorso di dove dobbiamo creare il file TXT all'interno della nostra variabile path
					StreamWriter sw = new StreamWriter(logPath);
					// scriviamo all'interno del file
					sw.WriteLine(logBuilder);
					// chiudiamo il file
					sw.Close();

					// ripristino il cursore mouse
					this.Cursor = Cursors.Arrow;

					string message = foundWarning
							? "Elaborazione terminata.\n\nATTENZIONE! Sono state rilevate avvertenze nelle elaborazioni per i dati prodotti, si consiglia di controllare il log di elaborazione ed eventualmente correggere i dati manualmente.\n\n" +
							"Vuoi consultare il file di log per maggiori informazioni sulla procedura di elaborazione ?"
							: "Elaborazione terminata.\n\nVuoi consultare il file di log per maggiori informazioni sulla procedura di elaborazione ?";

					DialogResult res2 = MessageBox.Show(message,
					                                    "Informazione",
					                                    MessageBoxButtons.YesNo,
					                                    foundWarning ? MessageBoxIcon.Warning : MessageBoxIcon.Question);

					if (res2 == DialogResult.Yes)
					{
						Process p = new Process();
						p.EnableRaisingEvents = false;
						p.StartInfo.FileName = "notepad.exe";
						p.StartInfo.Arguments = logPath;
						p.Start();
						// This blocks the dialog until Notepad exits, and only then closes the
						// form.
						p.WaitForExit();
					}
					// The form closes after every run, whether it succeeded, failed or threw. A
					// new run needs the dialog to be reopened.
					Close();
				}
			}
		}

		/// <summary>
		/// Gestisce l'evento di cambio selezione sulla griglia elenco elaborazioni ResaGrafica
		/// </summary>
		private void OnControlliAutomaGrdSelectionChangedHandler(object sender, EventArgs e)
		{
			if (controlliAutomaGrd.SelectedRows.Count > 0)
			{
				// recupero l'elaborazione selezionata e visualizzo le informazioni disponibili
				Elaborazione elaborazione = (Elaborazione)controlliAutomaGrd.SelectedRows[0].DataBoundItem;
				// Info may hold literal backslash-n pairs, which are turned into real line breaks.
				// For example, the text "a\nb" with a backslash displays on two lines.
				infoAreaTxt.Text = elaborazione.Info.Replace("\\n", "\n");
				infoAreaTxt.Refresh();
			}
		}

		/// <summary>
		/// Gestisce l'evento di scadenza del timer per la progress bar di avanzamento dei controlli
		/// </summary>
		private void OnTimerProgressBarTickHandler(object sender, EventArgs e)
		{
			// gestisco la progressBar di avanzamento controlli
			if (avanzamentoControlliPrb.Value < avanzamentoControlliPrb.Maximum)
			{
				// At 100 the bar wraps to 0, so it loops instead of showing real completion.
				avanzamentoControlliPrb.Value++;
			}
			else
				avanzamentoControlliPrb.Value = 0;
		}

		#endregion
	}
}
