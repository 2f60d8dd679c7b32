/*
 * Copies selected features and related table rows from reference layers in the ArcMap document
 * into the working classes of the main group layer, inside the current edit session. The user
 * builds two lists, one of source feature layers (Elemento) and one of source standalone tables
 * (Tabella), each with a chosen destination, and these lists are saved to and reloaded from XML
 * files in the proposal folder. A run checks its preconditions, takes a backup, then copies
 * classes by ID_E, together with their child classes and related tables, and finally the FONTE
 * sources. Only selected features lying completely inside the update zone are copied.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace LANRATEC.DBTopo.EditorArcGIS.WPF
{
	public partial class CopiaSostituzione : System.Windows.Controls.UserControl
	{
        #region "Properties"

		public System.Windows.Forms.Form FormsWindow { get; set; }
		public AddInDock_CopiaSostituisci.AddinImpl DockWindow { get; set; }
        /// <summary>
        /// Shared log writer. cmdSostituisci_Click creates a new one for each run, and every copy
        /// method logs through it, so those methods may only run after that point.
        /// </summary>
        private static Loggatore logger = null;
        #endregion

        /// <summary>
        /// Source field names that the feature attribute copy skips, checked before any alias
        /// matching.
        /// </summary>
        private System.Collections.Generic.List<string> eccezioneCampi;
        /// <summary>
        /// Source feature layers the user added, each with its destination class and operation.
        /// CaricaImpostazioni rebuilds this list and SalvaImpostazioni writes it.
        /// </summary>
        private ObservableCollection<Elemento> listaElementi;
		/// <summary>
		/// Source standalone tables the user added, each with its destination table. CopiaRelazioni
		/// copies their rows after a class has been processed.
		/// </summary>
		private ObservableCollection<Tabella> listaTabelle;
        /// <summary>
        /// Add-in extension that supplies the current proposal (folders and edit workspace), the
        /// relation list, the default values, the main classes and the busy flag.
        /// </summary>
        private AddInExtension_EditorDBTopo estensione;
        /// <summary>
        /// Per-run summary. The copy methods append one line per destination with the number of
        /// features handled, and the run shows it at the end when it is not empty.
        /// </summary>
        private System.Text.StringBuilder riepilogo;
        /// <summary>
        /// Gate for SalvaImpostazioni. It is false while CaricaImpostazioni rebuilds the lists and
        /// stays false if loading throws, so SalvaImpostazioni does not write a partly loaded list
        /// over the XML files.
        /// </summary>
        private bool salvaImpostazioni;

        #region "Eventi Editor"

        /// <summary>
        /// Feature class of the update zone, looked up again at the start of each run.
        /// </summary>
        IFeatureClass featureClassZona;
        /// <summary>
        /// First feature of the zone class. ContenutoInZonaAggiornamento tests every source feature
        /// against its polygon.
        /// </summary>
        IFeature zonaDiAggiornamento;

        /// <summary>
        /// Event sources of the active view and the document.
        /// </summary>
        private ESRI.ArcGIS.Carto.IActiveViewEvents_Event m_events;
		private ESRI.ArcGIS.ArcMapUI.IDocumentEvents_Event m_doc_events;
		/// <summary>
		/// Makes both list boxes refresh their items after the map selection changes.
		/// </summary>
		private void m_events_SelectionChanged()
		{
			lstElementi.Items.Refresh();
			lstTabelle.Items.Refresh();
		}

		#endregion

		#region "CLIC"

		// aggiunta di una tabella
		private void cmdAggiungiTabella_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Adds the table selected in the table of contents. Every check ends the handler
				// with a warning and changes nothing: a contents view must exist, a table must be
				// selected, it must not already be listed, a matching standalone table must be in
				// the map, and the main group layer must contain a feature layer.
				ESRI.ArcGIS.Carto.IMap focusMap = ArcMap.Document.FocusMap;
				ESRI.ArcGIS.ArcMapUI.IContentsView cView = UiUtils.GetSourceContentsViewFromArcMap(ArcMap.Document);
				if (cView == null)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: impossibile trovare il Contents View di ArcMap", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					return;
				}
				ESRI.ArcGIS.Geodatabase.ITable table = UiUtils.GetSelectedTableInContentsView(cView);
				if (table == null)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Non è selezionata una Tabella", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					return;
				}
				ESRI.ArcGIS.Geodatabase.IDataset ds = table as ESRI.ArcGIS.Geodatabase.IDataset;
				ESRI.ArcGIS.Geodatabase.IWorkspace pWKS = ds.Workspace;
				string nome = ds.Name;
				// A table counts as a duplicate only when both its dataset name and its workspace
				// path match. The same table name coming from another workspace can still be
				// added.
				if (this.listaTabelle.Count(t => t.NomeFrom == nome && t.WorkspacePath == pWKS.PathName) > 0)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: è già stata aggiunta la Tabella selezionata", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					return;
				}
				// ricerca standalone table
				ESRI.ArcGIS.Carto.IStandaloneTable tableFrom = UiUtils.get_standalone_table(ArcMap.Document.FocusMap, pWKS, nome);
				if (tableFrom == null)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Impossibile trovare la StandaloneTable corrispondente alla Tabella selezionata", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
				// The name of the main group layer comes from the settings. This group holds the
				// working layers that act as destinations.
				ESRI.ArcGIS.Carto.ICompositeLayer compLayer = UiUtils.get_composite_layer(focusMap, LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupPrincipale);
				if (compLayer == null)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Impossibile trovare in mappa il GroupLayer principale", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					return;
				}
				// This layer is used only to reach the working workspace through its feature
				// class.
				ESRI.ArcGIS.Carto.IFeatureLayer fLayer = UiUtils.get_feature_layer("", compLayer);
				if (fLayer == null)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Impossibile trovare un layer di lavoro", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
				ESRI.ArcGIS.Geodatabase.IWorkspace workspace = (fLayer.FeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).Workspace;
				// The destination choices are the standalone tables of the working workspace that
				// are the Destinazione of at least one relation whose Cardinalita is not "3". The
				// query is lazy and is turned into a list when the entry is built.
				IEnumerable<string> tabelle = UiUtils.get_all_standalone_table(ArcMap.Document.FocusMap, workspace)
					.Where(t => this.estensione.Relazioni.Count(r => r.Destinazione == t.Name && r.Cardinalita != "3") > 0)
					.Select(t => (t.Table as ESRI.ArcGIS.Geodatabase.IDataset).Name);
				// collego a tabella
				this.listaTabelle.Add(new Tabella()
				{
					Copia = false,
					NomeFrom = nome,
					Presente = true,
					TableFrom = tableFrom,
					WorkspacePath = pWKS.PathName,
					TabelleTo = tabelle.ToList()
				});
			}
			catch (Exception ex)
			{
				// Any exception is logged, and the entry is not added.
				UiUtils.log_error("Errore aggiunta tabella", ex);
			}
		}

		// aggiunta di un elemento
		private void cmdAggiungi_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Adds the selected feature layer to listaElementi. It must be a feature layer
				// whose spatial reference has the same factory code as the map's; equal codes
				// pass, while a difference or a missing reference fails. It must come from a
				// workspace other than the edit-class workspace. It must not already be listed
				// under the same layer name and workspace path. The main group layer must exist.
				ESRI.ArcGIS.Carto.IMap focusMap = ArcMap.Document.FocusMap;
				if (ArcMap.Document.SelectedLayer == null)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Non è stato selezionato un Feature Layer", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
				ESRI.ArcGIS.Carto.ILayer pLay = ArcMap.Document.SelectedLayer;
				if (!(pLay is ESRI.ArcGIS.Carto.IFeatureLayer))
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Non è stato selezionato un Feature Layer", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
				ESRI.ArcGIS.Carto.IFeatureLayer pFeatLay = pLay as ESRI.ArcGIS.Carto.IFeatureLayer;

				// controllo ws
				ESRI.ArcGIS.Geodatabase.IDataset dsLayer = pFeatLay.FeatureClass as ESRI.ArcGIS.Geodatabase.IDataset;
				ISpatialReference spRefLayer = UiUtils.GetSpatialReferenceFromDataset(dsLayer);
				ISpatialReference spRefMap = focusMap.SpatialReference;
				if (spRefLayer == null || spRefLayer.FactoryCode != spRefMap.FactoryCode)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Il layer selezionato non ha l'indicazione del\nsistema di riferimento, o il sistema di riferimento\nimpostato non corrisponde con quello predefinito\n(" + spRefMap.Name + ")", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					return;
				}
				// A layer whose workspace path equals the proposal's edit-class workspace is
				// refused, so sources always come from another workspace.
				ESRI.ArcGIS.Geodatabase.IWorkspace pWorkspace = dsLayer.Workspace;

				// controllo se il workspace è quello corrente
				if (pWorkspace.PathName == estensione.PropostaCorrente.WorkspaceClassiEdit)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Non è possibile importare classi di lavoro", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					return;
				}

				// controllo se il layer non è presente
				if (this.listaElementi.Count(x => x.NomeFrom == pFeatLay.Name && x.WorkspacePath == pWorkspace.PathName) > 0)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Il Feature Layer selezionato è già presente in lista", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					return;
				}

				// A new entry starts with the operation Entrambi and gets the candidate classes
				// computed below as its destination choices.
				ESRI.ArcGIS.Carto.ICompositeLayer compLayer = UiUtils.get_composite_layer(focusMap, LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupPrincipale);
				if (compLayer == null)
				{
					System.Windows.MessageBox.Show("ATTENZIONE: Impossibile trovare il Group Layer di lavoro", "Copia e Sostituisci Features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
					return;
				}
				// The candidates are working layers from a workspace other than the source's and
				// with the same shape type, so a polyline source only offers polyline classes.
				// They are sorted by layer name and each is wrapped as a Classe holding the layer
				// name and the dataset name.
				IEnumerable<Classe> classesTo = UiUtils.get_all_feature_layer(compLayer, "")
					.Where(l => (l.FeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).Workspace.PathName != pWorkspace.PathName
						&& l.FeatureClass.ShapeType == pFeatLay.FeatureClass.ShapeType)
					// ordinamento alfabetico della lista delle classi
					.OrderBy(l => l.Name)
					.Select(l =>
					{
						Classe c = new Classe();
						c.LayerName = l.Name;
						c.ClassName = (l.FeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).Name;
						return c;
					});

				// collego a classe
				this.listaElementi.Add(new Elemento()
				{
					WorkspacePath = pWorkspace.PathName,
					NomeFrom = pFeatLay.Name,
					LayerFrom = pFeatLay,
					Presente = true,
					ClassiTo = classesTo.ToList(),
					OperazioneSelezionata = "Entrambi"
				});
			}
			catch (Exception ex)
			{
				UiUtils.log_error("Errore aggiunta classe", ex);
			}
		}

		// rimozione tabella
		private void RimuoviTabella_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// The remove button sits inside a list item, so its DataContext is that row's
				// Tabella. A null item leaves the list unchanged.
				object pContesto = (sender as System.Windows.Controls.Button).DataContext;
                Tabella pPattern = pContesto as Tabella;
				this.listaTabelle.Remove(pPattern);
			}
			catch (Exception ex)
			{
				UiUtils.log_error("Errore rimozione tabella", ex);
			}
		}

		// rimozione elemento
		private void Rimuovi_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Same as for tables: the button's DataContext is the row's Elemento.
				object pContesto = (sender as System.Windows.Controls.Button).DataContext;
                Elemento pPattern = pContesto as Elemento;
				this.listaElementi.Remove(pPattern);
			}
			catch (Exception ex)
			{
				UiUtils.log_error("Errore rimozione classe", ex);
			}
		}

		// sostituzione/importazione
		private void cmdSostituisci_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Each precondition either passes or shows a message and returns before any data
			// changes. The checks run in order: user confirmation, the zone class and its first
			// feature, an active edit session, and at least one ready row as counted by
			// ContaSelezionati.
			if (System.Windows.MessageBox.Show("Confermi l'avvio della Copia e Sostituzione?", "Copia e Sostituisci Features", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { return; }

			// recupero la zona di aggiornamento
			featureClassZona = UiUtils.get_feature_class(ArcMap.Document.FocusMap, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.FC_ZONA_AGGIORNAMENTO);
			if (featureClassZona == null)
			{
				MessageBox.Show("ATTENZIONE: Impossibile trovare la zona di aggiornamento", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			// Only the first feature of the zone class is used as the update zone.
			zonaDiAggiornamento = featureClassZona.SearchIter(null, false).FirstOrDefault();
			if (zonaDiAggiornamento == null)
			{
				MessageBox.Show("ATTENZIONE: Impossibile trovare la zona di aggiornamento", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			if (ArcMap.Editor.EditState != ESRI.ArcGIS.Editor.esriEditState.esriStateEditing)
			{
				System.Windows.MessageBox.Show("E' necessaria una sessione di editing", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			// controllo che ci sia almeno un elemento da sostituire
			if (ContaSelezionati() == 0)
			{
				System.Windows.MessageBox.Show("E' necessario selezionare almeno un elemento da importare", "Copia e Sostituisci Features", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			// Each run opens a logger on a fixed file name in the proposal's main folder. Classes,
			// tables and sources all log here.
			string pPathLog = System.IO.Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, "copia_sotituisci_features.log");
            logger = new Loggatore(pPathLog);
            
            riepilogo = new StringBuilder();
            // disabilito il tasto Sostituisci e blocco le interazioni con un'altra funzionalità
            cmdSostituisci.IsEnabled = false;
            estensione.SostituzioneInCorso = true;
            using (frmCaricamento frm = new frmCaricamento("Copia e Sostituzione in corso"))
            {
                UiUtils.SettaFinestra(frm, ArcMap.Application);
                frm.Show();

                // Lets the WinForms progress window paint before the long synchronous work keeps
                // the UI thread busy.
                System.Windows.Forms.Application.DoEvents();

                // Order of work: backup, then classes (including child classes and related
                // tables), then FONTE sources. The class and source steps catch and log their own
                // errors, so a failure in one does not stop the next.
                logger.Logga("-----------------------------------------");
                logger.Logga("--------Inizio Copia e Sostituzione------");
                logger.Logga("-----------------------------------------");

                // 1) backup BD prima di iniziare la procedura di acquisizione/sostituzione
                // 2) se il backup non è riuscito, viene sospesa l'elaborazione
                if (!CreaBackup())
                {
                    // terminazione della funzione
                    logger.Logga("-----------------------------------------");
                    logger.Logga("--------Fine Copia e Sostituzione--------");
                    logger.Logga("-----------------------------------------");

                    // No data has been changed when the backup fails, so the run ends here.
                    System.Windows.MessageBox.Show("Errore creazione backup, operazione annullata", "Copia e Sostituisci features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    estensione.SostituzioneInCorso = false;
                    cmdSostituisci.IsEnabled = true;
                    return;
                }
                // errori gestiti all'interno della procedura di copia
                SostituisciClassi();
                // errori gestiti all'interno della procedura di copia
                SostituisciFonti();

                logger.Logga("-----------------------------------------");
                logger.Logga("--------Fine Copia e Sostituzione--------");
                logger.Logga("-----------------------------------------");
            }
            try
            {
                // An empty summary means that no destination reported a processed feature. Errors
                // from the message boxes are swallowed, so the button and flag below are still
                // reset.
                if (this.riepilogo.Length > 0)
                {
                    this.riepilogo.Insert(0, "Riepilogo elaborazione:\n");
                    System.Windows.MessageBox.Show(riepilogo.ToString(), "Copia e Sostituisci features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show("Nessun elemento elaborato", "Copia e Sostituisci features", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
            catch { }
            estensione.SostituzioneInCorso = false;
            cmdSostituisci.IsEnabled = true;
        }

		#endregion

		#region "Utilita ui"

		/// <summary>
		/// Counts the rows ready to run: Copia ticked, source still present, and a destination
		/// chosen, plus an operation for classes. FONTE rows are counted here too. For example, two
		/// ticked classes with targets plus one ticked table without a target give 2. On error it
		/// logs and returns 0, which stops the run.
		/// </summary>
		private int ContaSelezionati()
		{
			try
			{
				IEnumerable<Elemento> classi = listaElementi.Where(c => c.Copia
					&& c.Presente
					&& c.ClasseSelezionata != null
					&& c.ClasseSelezionata != string.Empty
					&& c.OperazioneSelezionata != null
					&& c.OperazioneSelezionata != string.Empty);
				IEnumerable<Tabella> tabelle = listaTabelle.Where(t => t.Copia && t.Presente
					&& t.TabellaSelezionata != null
					&& t.TabellaSelezionata != string.Empty);
				return classi.Count() + tabelle.Count();
			}
			catch (Exception ex)
			{
				UiUtils.log_error("Errore conteggio selezione", ex);
			}
			return 0;
		}

        #endregion

        #region "Procedura Comune"

        /// <summary>
        /// Crea backup databse prima di iniziare la procedura di acquisizione o ssotituzione
        /// </summary>
        /// <returns></returns>
        private bool CreaBackup()
        {
            // Delegates to the add-in's backup button, found by its add-in ID. The backup name
            // ends with the local time formatted yyyyMMdd_HHmmss. Any exception, including a
            // missing button, is logged and returns false, and the caller then cancels the run.
            try
            {
                AddInButton_CreaBackup btnCreaBackup = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInButton_CreaBackup>(ThisAddIn.IDs.AddInButton_CreaBackup);
                if (btnCreaBackup == null) throw new Exception("Impossibile trovare il pulsante per la creazione dei backup");

                string nomeBackup = string.Format("backup_copiaesostituisci_{0:yyyyMMdd_HHmmss}", DateTime.Now);
                logger.Logga("Creazione del backup: " + nomeBackup);
                return btnCreaBackup.CreaBackup(nomeBackup, true, false);
            }
            catch (Exception ex)
            {
                logger.Logga("Errore creazione backup: " + ex.Message);
            }
            return false;
        }
        #endregion

        #region "Sostituzione Fonti"

        /// <summary>
        /// Sostituzione delle fonti
        /// </summary>
        private void SostituisciFonti()
        {
            try
            {
                // Uses SingleOrDefault. With no ticked FONTE row the method does nothing. With
                // more than one it throws, and the outer catch logs the error without importing
                // any source.
                Elemento pFonti = this.listaElementi.SingleOrDefault(t => t.Copia && t.Presente && t.ClasseSelezionata == "FONTE");
                // caso fonti non selezionate
                if (pFonti == null) return;

                string msgStart = string.Format("Sostituzione/import di [{0}] in [{1}]", pFonti.NomeFrom, pFonti.ClasseSelezionata);
				logger.Logga(msgStart);
                // layer sorgente
                IFeatureLayer pFeatLayFrom = pFonti.LayerFrom;
                if (pFeatLayFrom == null)
                {
                    logger.Logga(String.Format("ERRORE: Impossibile trovare in mappa il layer {0}", pFonti.NomeFrom));
                    return;
                }
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassFrom = pFeatLayFrom.FeatureClass;
                // Fields are read through the layer's ILayerFields, so the layer's field aliases
                // can be used for matching.
                ILayerFields pFieldsFrom = pFeatLayFrom as ILayerFields;
                IFeatureSelection pSelFrom = pFeatLayFrom as IFeatureSelection;
                // Only features selected in the source layer at run time are imported, not those
                // selected when the row was added.
                if (pSelFrom.SelectionSet.Count == 0)
                {
                    logger.Logga("ATTENZIONE: Non è stata selezionata nessuna fonte da importare");
                    return;
                }

                // layer destinazione
                ICompositeLayer compLayer = UiUtils.get_composite_layer(ArcMap.Document.FocusMap, LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupPrincipale);
                IFeatureLayer pextFeatLayTo = UiUtils.get_feature_layer(pFonti.ClasseSelezionata, compLayer);
                if (pextFeatLayTo == null)
                {
                    logger.Logga(String.Format("ERRORE: Impossibile trovare in mappa il layer {0}", pFonti.ClasseSelezionata));
                    return;
                }
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassTo = pextFeatLayTo.FeatureClass;
                ILayerFields pFieldsTo = pextFeatLayTo as ILayerFields;

                // The source ID_FONTE is found by alias. The destination ID_FONTE and ID_F are
                // found by field name.
                int indiceIDFrom = CercaIDFonte(pFieldsFrom, pFeatClassFrom);
                int indiceIDTo = pFeatClassTo.Fields.FindField("ID_FONTE");
                int indiceIDF = pFeatClassTo.Fields.FindField("ID_F");
                if (indiceIDFrom <= 0)
                {
                    logger.Logga("ATTENZIONE: Il layer selezionato non ha l'attributo ID_FONTE configurato");
                    return;
                }

                // All sources share one edit operation. An exception aborts it and undoes every
                // insert made here. A failure on a single feature is handled instead by deleting
                // that new feature.
                ArcMap.Editor.StartOperation();
                try
                {
                    int quanteFonti = 0;
                    IEnumIDs ids = pSelFrom.SelectionSet.IDs;
                    int id = ids.Next();
                    while (id >= 0)
                    {
                        IFeature pFeatureFrom = pFeatClassFrom.GetFeature(id);
                        // The ID is read as text and must parse as a long. For example, 1024 is
                        // processed, while an empty value or A12 is skipped without a log line.
                        string ideFrom = string.Format("{0}", pFeatureFrom.get_Value(indiceIDFrom));
                        long numeroFonte;
                        if (ideFrom != string.Empty && long.TryParse(ideFrom, out numeroFonte))
                        {
                            logger.Logga(String.Format("Elaboro fonte ID [{0}]", ideFrom));
                            // cerco se è già presente
                            IQueryFilter pQFilter = new QueryFilterClass();
                            // The parsed number goes into the where clause unquoted, so ID_FONTE
                            // is compared as a number.
                            pQFilter.WhereClause = String.Format("ID_FONTE = {0}", numeroFonte);
                            // An ID that already exists in the destination is logged and left as
                            // is.
                            int countEsiste = pFeatClassTo.FeatureCount(pQFilter);
                            // se è presente non la inserisco
                            if (countEsiste > 0)
                                logger.Logga(String.Format("ATTENZIONE: La fonte con ID_FONTE = {0} è già presente!", ideFrom));
                            else
                            {
                                // The feature is created before the copies succeed; if they fail
                                // it is deleted again.
                                IFeature pFeatureTo = pFeatClassTo.CreateFeature();
                                // When the destination has ID_F, each new source gets a fresh GUID
                                // there before the attributes are copied.
                                if (indiceIDF >= 0)
                                {
                                    string idf = Guid.NewGuid().ToString();
                                    pFeatureTo.set_Value(indiceIDF, idf);
                                }
                                // Attributes are copied without Store. The shape copy that follows
                                // stores the feature once with both.
                                if (CopiaAttributi(pFeatureFrom, pFieldsFrom, pFeatureTo, pFieldsTo, false))
                                {
                                    //import shape
                                    if (CopiaShape(pFeatureFrom, pFeatureTo, true))
                                    {
                                        quanteFonti++;
                                    }
                                    else pFeatureTo.Delete();
                                }
                                else pFeatureTo.Delete();
                            }
                        }
                        id = ids.Next();
                    }
                    ArcMap.Editor.StopOperation("Importazione fonti");
                    // The summary line is added only when at least one source was inserted.
                    if (quanteFonti > 0)
                        this.riepilogo.AppendLine(string.Format("{0} nuove fonti inserite", quanteFonti));

                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(ids);
                    ids = null;
                }
                catch (Exception unaEcc)
                {
                    ArcMap.Editor.AbortOperation();
                    UiUtils.log_error("Errore sostituzione fonti", unaEcc);
                    logger.Logga("Errore sostituzione fonti");
                }

                pSelFrom = null;
                pFieldsTo = null;
                pFeatClassTo = null;
                pextFeatLayTo = null;
                pFieldsFrom = null;
                pFeatClassFrom = null;
                pFeatLayFrom = null;

            }
            catch (Exception ex) { UiUtils.log_error("Errore sostituzione fonti", ex); logger.Logga("Errore sostituzione fonti"); }
        }

        #region "Utilità"

		private int CercaIDFonte(ILayerFields pFields, ESRI.ArcGIS.Geodatabase.IFeatureClass pFc)
		{
            // ID_FONTE non viene settato nei layer dizionari (solo alias)
            IField pField = pFields.FindFieldByAlias("ID_FONTE");
			// Returns -1 when no field carries the alias. Otherwise it returns the class index of
			// the aliased field's real name.
			if (pField == null) return -1;
			return pFc.FindField(pField.Name);
		}
		#endregion

        #endregion

        #region "Sostituzione Classi"

        /// <summary>
        /// Sostituzione delle classi
        /// </summary>
        private void SostituisciClassi()
        {
            try
            {
                // FONTE rows are excluded here because SostituisciFonti handles them. The full set
                // goes to each call so a class can find its selected child classes among the other
                // rows.
                IEnumerable<Elemento> classiSelezionate = this.listaElementi.Where(c => c.Copia
                    && c.Presente
                    && c.ClasseSelezionata != null
                    && c.ClasseSelezionata != string.Empty
                    && c.ClasseSelezionata != "FONTE"
                    && c.OperazioneSelezionata != null
                    && c.OperazioneSelezionata != string.Empty);
                if (classiSelezionate.Count() == 0) return;

                foreach (Elemento classe in classiSelezionate)
                {
					// Each class is processed in list order. A child class that is itself selected
					// also goes through SostituisciClasse on its own iteration.
					SostituisciClasse(classe, classiSelezionate);
                }
            }
            catch (Exception ex) { logger.Logga("Errore inaspettato di sostituzione classi"); UiUtils.log_error("Errore inaspettato di sostituzione classi", ex); }
        }
        #endregion

        #region "Sostituzione Comune"
        /// <summary>
        /// Sostituisce la classe
        /// Da il via agli import degli attributi e della geometria
        /// </summary>
        private void SostituisciClasse(Elemento classe, IEnumerable<Elemento> classiSelezionate)
        {
            // Only classes that have a [NEWGUID] default value for ID_E are processed. Others
            // return without a log line or summary entry.
            try
            {
                // controllo se è abilitato il guid automatico
                if (this.estensione.ValoriDefault.Count(c => c.Classe == classe.ClasseSelezionata && c.Campo == "ID_E" && c.Valore == "[NEWGUID]") == 0) return;

                string msg = string.Format("Sostituzione/import di [{0}] in [{1}] su [{2}]", classe.NomeFrom, classe.ClasseSelezionata, classe.OperazioneSelezionata);
                logger.Logga(msg);

                ESRI.ArcGIS.Carto.IFeatureLayer layTo = classe.LayerFrom;
                IFeatureSelection pSelTo = layTo as IFeatureSelection;
                // A null selection set is treated as the layer no longer being in the map. An
                // empty one means there is nothing to copy.
                if (pSelTo.SelectionSet == null)
                {
                    logger.Logga("ATTENZIONE: Il layer non è più in mappa");
                    return;
                }
                if (pSelTo.SelectionSet.Count == 0)
                {
                    logger.Logga("ATTENZIONE: Non è stata selezionata nessuna feature per questo layer");
                    return;
                }
                pSelTo = null;
                layTo = null;
                // Children of the main class are split. Children that are also selected in the
                // list become present children with their own source layer. The rest are passed by
                // name as missing children, to be rebuilt from the parent's geometry.
                List<string> classiFigliMancanti = new List<string>();
                List<Elemento> classiFigliPresenti = new List<Elemento>();
                // Single throws when the chosen class is not configured as a main class, or is
                // configured twice. The catch logs the error and the class is skipped.
                ClassePrincipale classePrincipale = this.estensione.ClassiPrincipali.Single(c => c.Nome == classe.ClasseSelezionata);
                foreach (LANRATEC.DBTopo.EditorArcGIS.Classe figlio in classePrincipale.ClassiFiglie)
                {
                    Elemento classeSelezionata = classiSelezionate.FirstOrDefault(c => c.ClasseSelezionata == figlio.Nome);
                    if (classeSelezionata == null) classiFigliMancanti.Add(figlio.Nome); else classiFigliPresenti.Add(classeSelezionata);
                }
                // Attributi changes only the main class. Geometria and Entrambi also update the
                // child classes.
                switch (classe.OperazioneSelezionata)
                {
                    case "Attributi":
                        CopiaAttributi(classe);
                        break;
                    case "Geometria":
                        CopiaShape(classe, classiFigliMancanti, classiFigliPresenti);
                        break;
                    case "Entrambi":
                        CopiaEntrambi(classe, classiFigliMancanti, classiFigliPresenti);
                        break;
                    default:
                        logger.Logga("ERRORE: operazione non supportata: " + classe.OperazioneSelezionata);
                        break;
                }

                // aggiorno tabelle
                if (classe.OperazioneSelezionata != "Geometria")
                {
                    // Related tables are refreshed after every operation except a geometry-only
                    // copy.
                    CopiaRelazioni(classe);
                }
            }
            catch (Exception ex) { logger.Logga("Errore sostituzione classe"); UiUtils.log_error("Errore sostituzione classe", ex); }
        }

        #region "Relazioni"

		/// <summary>
		/// Scorre le tabelle selezionate e se c'è una relazione tra la tabella corrente e la classe selezionata allora importa le righe
		/// </summary>
		/// <param name="classe"></param>
		private void CopiaRelazioni(Elemento classe)
		{
			try
			{
				// Only ticked, still-present tables with a chosen destination are used. With none,
				// the method returns before opening an edit operation.
				IEnumerable<Tabella> tabelle = this.listaTabelle.Where(t => t.Copia
					&& t.Presente
					&& t.TabellaSelezionata != null
					&& t.TabellaSelezionata != string.Empty);
				if (tabelle.Count() == 0) return;

                // All tables for this class share one edit operation. CopiaRelazione rethrows, so
                // any failure aborts the operation and undoes the deletions and inserts already
                // made for every table of this class.
                ArcMap.Editor.StartOperation();
                {
                    foreach (var tabella in tabelle)
                    {
                        // vedo se c'è una relazione tra la tabella selezionata e la classe corrente
                        IEnumerable<Relazione> pRel = this.estensione.Relazioni.Where(r => r.Origine == classe.ClasseSelezionata && r.Destinazione == tabella.TabellaSelezionata);
                        Relazione pSingolaRelazione = pRel.SingleOrDefault();
                        if (pSingolaRelazione != null)
                        {
                            CopiaRelazione(classe, tabella);
                        }
                        else
                        {
                            // CASO ISTANZA_FONTE_AS
                            if (tabella.TabellaSelezionata.ToUpper() == "ISTANZA_FONTE_AS")
                            {
                                // cerco se è abilitato il valore default per la classe corrente
                                DefaultValue val = this.estensione.ValoriDefault.SingleOrDefault(v => v.Classe == classe.ClasseSelezionata && v.Valore == "[NEWGUID]");
                                // ISTANZA_FONTE_AS is matched case-insensitively. It is copied
                                // without a relation when the class has exactly one [NEWGUID]
                                // default value, on any field.
                                if (val != null) CopiaRelazione(classe, tabella);
                            }
                        }
                    }
                }
                ArcMap.Editor.StopOperation("Aggiornamento relazioni");
			}
			catch (Exception ex) { UiUtils.log_error("Errore di copia relazioni", ex); ArcMap.Editor.AbortOperation(); }
		}

		/// <summary>
		/// Copia le righe della tabella selezionata
		/// </summary>
		/// <param name="classe"></param>
		/// <param name="tabella"></param>
		private void CopiaRelazione(Elemento classe, Tabella tabella)
		{
			// For each selected source feature inside the zone, it reads ID_E by alias. When the
			// source table has rows for that ID, the destination rows with that ID_E are replaced
			// by copies of them. For example, ID_E abc with two source rows and three destination
			// rows leaves exactly two rows. Errors are logged and rethrown, so CopiaRelazioni can
			// abort.
			try
			{
                string msg = string.Format("Sostituzione/import di [{0}] in [{1}] tramite [{2}]", tabella.NomeFrom, tabella.TabellaSelezionata, classe.NomeFrom);
                logger.Logga(msg);

				ESRI.ArcGIS.Carto.IFeatureLayer layerSource = classe.LayerFrom;
                ILayerFields pFieldsFrom = layerSource as ILayerFields;
				IFeatureSelection pSelFrom = layerSource as IFeatureSelection;
				ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassFrom = layerSource.FeatureClass;
				IStandaloneTable pTabFrom = tabella.TableFrom;
				ESRI.ArcGIS.Geodatabase.ITable pTableFrom = pTabFrom.Table;
				// The destination table is looked up by name in the editor's current edit
				// workspace.
				IStandaloneTable pTabTo = UiUtils.get_standalone_table(ArcMap.Document.FocusMap, ArcMap.Editor.EditWorkspace, tabella.TabellaSelezionata);
                if (pTableFrom == null)
                {
                    logger.Logga(String.Format("ERRORE: Impossibile trovare in mappa la tabella {0}", tabella.NomeFrom));
                    return;
                }
                if (pTabTo == null)
                {
                    logger.Logga(String.Format("ERRORE: Impossibile trovare in mappa la tabella {0}", tabella.TabellaSelezionata));
                    return;
                }

                int indiceIDEFrom = CercaIDE(pFieldsFrom, pFeatClassFrom);
                if (indiceIDEFrom < 0)
                {
                    logger.Logga(String.Format("ERRORE: Impossibile trovare un campo con alias ID_E per la classe {0}", classe.NomeClasseFrom));
                    return;
                }

				ESRI.ArcGIS.Geodatabase.ITable pTableTo = pTabTo.Table;
                ITableFields pFldsFrom = pTabFrom as ITableFields;
                ITableFields pFldsTo = pTabTo as ITableFields;

                // This is the index of the ID_E-aliased field in the source table. Its real name
                // filters the source rows, while destination rows are filtered on the literal
                // column ID_E.
                int indiceIDETo = CercaIDE(pFldsFrom, pTableFrom);
				if (indiceIDETo < 0)
                {
                    logger.Logga(String.Format("ERRORE: Impossibile trovare un campo con alias ID_E per la tabella {0}", tabella.NomeFrom));
                    return;
                }
				string nomeIdeTo = pTableFrom.Fields.get_Field(indiceIDETo).Name;
				IEnumIDs ids = pSelFrom.SelectionSet.IDs;
				int id = ids.Next();
				while (id >= 0)
				{
                    IFeature pFeatFrom = pFeatClassFrom.GetFeature(id);
                    // Features outside the zone, or crossing its edge, are skipped with a log
                    // line.
                    if (!ContenutoInZonaAggiornamento(pFeatFrom))
                    {
                        // continuo con la prossima feature
                        logger.Logga(String.Format("La feature OID[{0}] è esterna o a cavallo della zona di aggiornamento; ignorata.", id));

                        pFeatFrom = null;
                        id = ids.Next();
                        continue;
                    }
                    ESRI.ArcGIS.Geodatabase.IRow pRowTo;
					string ideFrom = string.Format("{0}", pFeatFrom.get_Value(indiceIDEFrom));

                    logger.Logga(String.Format("Elaborazione feature ID_E [{0}]", ideFrom));
					// condizioni di selezione: ID_E per la tabella di destinazione e ID_E della classe per la tabella di origine
                    IQueryFilter pQFilter = new QueryFilterClass();
                    // The value is quoted as text, with single quotes doubled by ValoreSql.
                    pQFilter.WhereClause = string.Format("ID_E = '{0}'", ValoreSql(ideFrom));
					IQueryFilter pQFilterTabFrom = new QueryFilterClass();
                    pQFilterTabFrom.WhereClause = string.Format("{0} = '{1}'", nomeIdeTo, ValoreSql(ideFrom));
					// When the source table has no rows for this ID, the destination rows are left
					// untouched.
					int count = pTableFrom.RowCount(pQFilterTabFrom);
					if (count > 0)
					{
                        int countEsiste = pTableTo.RowCount(pQFilter);
                        if (countEsiste > 0)
                            pTableTo.DeleteSearchedRows(pQFilter);
                        // Non-recycling cursor, so each row returned is its own object while
                        // destination rows are being created.
                        ESRI.ArcGIS.Geodatabase.ICursor pcursoreFrom = pTableFrom.Search(pQFilterTabFrom, false);
                        ESRI.ArcGIS.Geodatabase.IRow pRowFrom = pcursoreFrom.NextRow();
                        while (pRowFrom != null)
                        {
                            pRowTo = pTableTo.CreateRow();
                            // A row that can't be copied aborts the class's operation, which
                            // brings back the rows deleted above and drops the created one.
                            if (!CopiaRelazione(pRowFrom, pFldsFrom, pRowTo, pFldsTo))
                                throw new Exception("Errore copia riga della tabella " + tabella.TabellaSelezionata);
                            pRowFrom = pcursoreFrom.NextRow();
                        }
						ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pcursoreFrom);
						pcursoreFrom = null;
					}
					id = ids.Next();
				}
				ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(ids);
				ids = null;

				pFeatClassFrom = null;
				pSelFrom = null;
				layerSource = null;
            }
            catch (Exception ex) { logger.Logga("Errore copia relazione"); UiUtils.log_error("Errore copia relazione", ex); throw; }
        }

        /// <summary>
        /// Importa gli attributi da pRowFrom in pNewRow
        /// </summary>
        /// <param name="pRowFrom"></param>
        /// <param name="pFieldsFrom"></param>
        /// <param name="pNewRow"></param>
        /// <param name="pFieldsTo"></param>
        /// <returns></returns>
        private bool CopiaRelazione(ESRI.ArcGIS.Geodatabase.IRow pRowFrom, ITableFields pFieldsFrom, ESRI.ArcGIS.Geodatabase.IRow pNewRow, ITableFields pFieldsTo)
        {
            try
            {
				// Copies every visible source field onto the destination field with the same
				// alias, if that field exists and is editable. There is no exclusion list and no
				// shape, length or area check here. The row is always stored. Any error is logged
				// and returns false, which the caller turns into an exception.
				ESRI.ArcGIS.Geodatabase.ITable pTable = pNewRow.Table;

                for (int i = 0; i < pFieldsFrom.FieldCount; i++)
                {
                    ESRI.ArcGIS.Geodatabase.IField pField = pFieldsFrom.get_Field(i);
                    ESRI.ArcGIS.Geodatabase.IFieldInfo pFldInfo = pFieldsFrom.get_FieldInfo(i);
                    if (!pFldInfo.Visible) continue;
                    ESRI.ArcGIS.Geodatabase.IField pToField = pFieldsTo.FindFieldByAlias(pFldInfo.Alias);
                    if (pToField == null || !pToField.Editable) continue;
                    // Alias matching gives the field objects. Their real names are then turned
                    // into indexes on each row.
                    int indexFrom = pRowFrom.Fields.FindField(pField.Name);
                    int indexTo = pNewRow.Fields.FindField(pToField.Name);
                    pNewRow.set_Value(indexTo, pRowFrom.get_Value(indexFrom));
                }
				pTable = null;

				pNewRow.Store();
                return true;
            }
			catch (Exception ex) { logger.Logga("Errore di copia attributi"); UiUtils.log_error("Errore copia attributi", ex); }
            return false;
        }
        #endregion

        #region "Attributi"
        /// <summary>
        /// Scorre i record e cerca quello con il medesimo ID
        /// Il record viene aggiornato insieme alle eventuali sottoclassi
        /// </summary>
        /// <param name="classe"></param>
        private void CopiaAttributi(Elemento classe)
        {
            try
            {
                // Updates existing destination features only. Each selected source feature inside
                // the zone is matched on ID_E, read by field name in both classes, and overwrites
                // the attributes of the first destination feature with that ID_E. Blank or
                // unmatched IDs are logged and skipped, and no feature is created.
                int quanteClassiAcquisite = 0;
                IFeatureLayer fLayerFrom = classe.LayerFrom;
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassFrom = fLayerFrom.FeatureClass;
                ILayerFields pFieldsFrom = fLayerFrom as ILayerFields;
                ICompositeLayer compLayer = UiUtils.get_composite_layer(ArcMap.Document.FocusMap, LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupPrincipale);
                IFeatureLayer pextFeatLayTo = UiUtils.get_feature_layer(classe.ClasseSelezionata, compLayer);
                if (pextFeatLayTo == null)
                {
                    logger.Logga("ERRORE: Impossibile trovare in mappa la classe " + classe.ClasseSelezionata);
                    return;
                }
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassTo = pextFeatLayTo.FeatureClass;
                ILayerFields pFieldsTo = pextFeatLayTo as ILayerFields;

                // ID_E is located by field name here. CopiaEntrambi instead finds the source ID_E
                // by alias.
                int indiceIDEFrom = pFeatClassFrom.Fields.FindField("ID_E");
                int indiceIDETo = pFeatClassTo.Fields.FindField("ID_E");
                if (indiceIDEFrom < 0 || indiceIDETo < 0)
                {
                    logger.Logga("ERRORE: Entrambe le classi devono avere il campo ID_E");
                    return;
                }
                // One edit operation covers the whole class. An exception reaches the outer catch,
                // which aborts the operation.
                ArcMap.Editor.StartOperation();
                {
                    IFeatureSelection pSelFrom = fLayerFrom as IFeatureSelection;
                    IEnumIDs ids = pSelFrom.SelectionSet.IDs;
                    int id = ids.Next();
                    while (id >= 0)
                    {
                        IFeature pFeatureFrom = pFeatClassFrom.GetFeature(id);

                        if (!ContenutoInZonaAggiornamento(pFeatureFrom))
                        {
                            // continuo con la prossima feature
                            logger.Logga(String.Format("La feature OID[{0}] è esterna o a cavallo della zona di aggiornamento; ignorata.", id));

                            pFeatureFrom = null;
                            id = ids.Next();
                            continue;
                        }
                        string ide = string.Format("{0}", pFeatureFrom.get_Value(indiceIDEFrom));
                        // Null and DBNull values both format as empty text, so both are rejected
                        // here.
                        if (ide == string.Empty)
                        {
                            logger.Logga(String.Format("ERRORE: classe from con OID [{0}] senza ID_E valorizzato", id));
                            id = ids.Next();
                            continue;
                        }
                        logger.Logga(String.Format("Elaborazione feature ID_E [{0}]", ide));
                        IQueryFilter pQFilter = new QueryFilterClass();
                        pQFilter.WhereClause = String.Format("ID_E = '{0}'", ValoreSql(ide));

                        // If several destination features share this ID_E, only the first one is
                        // updated.
                        IFeature pFeatureTo = pFeatClassTo.SearchIter(pQFilter, false).FirstOrDefault();
                        if (pFeatureTo == null)
                        {
                            logger.Logga(String.Format("ERRORE: Impossibile trovare la classe corrispondente all ID_E [{0}]", ide));
                            id = ids.Next();
                            continue;
                        }
                        // Stored at once. A failure is logged inside CopiaAttributi and leaves
                        // this feature out of the count.
                        if (CopiaAttributi(pFeatureFrom, pFieldsFrom, pFeatureTo, pFieldsTo, true))
                        {
                            quanteClassiAcquisite++;
                        }

                        pFeatureFrom = null;
                        id = ids.Next();
                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(ids);
                    ids = null;
                    ArcMap.Editor.StopOperation("Aggiornamento attributi");
                    // The summary counts only successfully updated features.
                    if (quanteClassiAcquisite > 0) this.riepilogo.AppendLine(String.Format("[{0}] attributi aggiornati per {1} features", pextFeatLayTo.Name, quanteClassiAcquisite));

                }
                pFieldsTo = null;
                pFeatClassTo = null;
                pextFeatLayTo = null;
                pFieldsFrom = null;
                pFeatClassFrom = null;
                fLayerFrom = null;
            }
            catch (Exception ex) { logger.Logga("Errore imprevisto di copia attributi"); UiUtils.log_error("Errore imprevisto di copia attributi", ex); ArcMap.Editor.AbortOperation(); }
        }

        /// <summary>
        /// Copia gli attributi da una feature all'altra
        /// </summary>
        /// <param name="pFeatureFrom"></param>
        /// <param name="pFieldsFrom"></param>
        /// <param name="pFeatureTo"></param>
        /// <param name="pFieldsTo"></param>
        /// <returns></returns>
        private bool CopiaAttributi(IFeature pFeatureFrom, ILayerFields pFieldsFrom, IFeature pFeatureTo, ILayerFields pFieldsTo, bool doStore)
        {
            // Walks the source layer's fields in order. Each visible field not in eccezioneCampi
            // is written into the destination field with the same alias. Destination fields that
            // are missing or read-only, or that are the shape, length or area field, are skipped.
            // For example, a source field NOME_1 and a destination field DEN that both have the
            // alias NOME: the value goes from NOME_1 to DEN.
            try
            {
				ESRI.ArcGIS.Geodatabase.IFeatureClass pFtrCls = pFeatureTo.Class as ESRI.ArcGIS.Geodatabase.IFeatureClass;

				for (int i = 0; i < pFieldsFrom.FieldCount; i++)
				{
					ESRI.ArcGIS.Geodatabase.IField pField = pFieldsFrom.get_Field(i);
					if (eccezioneCampi.Contains(pField.Name)) continue;
					ESRI.ArcGIS.Geodatabase.IFieldInfo pFldInfo = pFieldsFrom.get_FieldInfo(i);
					if (!pFldInfo.Visible) continue;
					ESRI.ArcGIS.Geodatabase.IField pToField = pFieldsTo.FindFieldByAlias(pFldInfo.Alias);
					if (pToField == null || !pToField.Editable) continue;
					if (pToField.Name == pFtrCls.ShapeFieldName) continue;
					if (pFtrCls.LengthField != null && pToField.Name == pFtrCls.LengthField.Name) continue;
					if (pFtrCls.AreaField != null && pToField.Name == pFtrCls.AreaField.Name) continue;
					int indexFrom = pFeatureFrom.Fields.FindField(pField.Name);
					int indexTo = pFeatureTo.Fields.FindField(pToField.Name);
					pFeatureTo.set_Value(indexTo, pFeatureFrom.get_Value(indexFrom));
				}
				pFtrCls = null;
                // With doStore false, the caller can set the geometry before a single Store.
                if (doStore) pFeatureTo.Store();
                return true;
            }
            catch (Exception ex) { logger.Logga("Errore di copia attributi"); UiUtils.log_error("Errore copia attributi", ex); }
            return false;
        }
        /// <summary>
        /// Verifico che la feature sia interna alla zona di aggiornamento
        /// </summary>
        /// <param name="pFeatureFrom"></param>
        /// <returns></returns>
        private bool ContenutoInZonaAggiornamento(IFeature pFeatureFrom)
        {
            try
            {
                // Any error, such as a missing zone or a shape that cannot be cast to a polygon,
                // counts as not contained, so the feature is skipped.
                return UiUtils.CompletelyContains((IPolygon)zonaDiAggiornamento.Shape, pFeatureFrom.Shape);
            }
            catch (Exception ex) { UiUtils.log_error("Errore di verifica topologica", ex); }
            return false;
        }
        #endregion

        #region "Shape"
        /// <summary>
        /// Import delle geometrie.
        /// Le classi da aggiornare vengono eviscerate in quanto se la classe principale non esiste si blocca l'elaborazione e non si procede con l'aggiornamento delle sottoclassi
        /// In questo caso bisognarebbe aggiornare le geometrie di tutte le features in ciclo
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="sottoClassiMancanti"></param>
        /// <param name="sottoClassiPresenti"></param>
        private void CopiaShape(Elemento classe, List<string> sottoClassiMancanti, List<Elemento> sottoClassiPresenti)
        {
            try
            {
                // Replaces the geometry of existing destination features matched on ID_E and
                // passes it on to the child classes. Nothing is created for unmatched IDs. A
                // feature counts in the summary only when its shape copy, its present children and
                // its missing children all succeed.
                int quanteClassiAcquisite = 0;
                IFeatureLayer fLayerFrom = classe.LayerFrom;
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassFrom = fLayerFrom.FeatureClass;
                ILayerFields pFieldsFrom = fLayerFrom as ILayerFields;
                ICompositeLayer compLayer = UiUtils.get_composite_layer(ArcMap.Document.FocusMap, LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupPrincipale);
                IFeatureLayer pextFeatLayTo = UiUtils.get_feature_layer(classe.ClasseSelezionata, compLayer);
                if (pextFeatLayTo == null)
                {
                    logger.Logga("ERRORE: Impossibile trovare in mappa la classe " + classe.ClasseSelezionata);
                    return;
                }
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassTo = pextFeatLayTo.FeatureClass;
                ILayerFields pFieldsTo = pextFeatLayTo as ILayerFields;

                int indiceIDEFrom = pFeatClassFrom.Fields.FindField("ID_E");
                int indiceIDETo = pFeatClassTo.Fields.FindField("ID_E");
                if (indiceIDEFrom < 0 || indiceIDETo < 0)
                {
                    logger.Logga("ERRORE: Entrambe le classi devono avere il campo ID_E");
                    return;
                }
                // Missing child names are resolved once, before the loop. Names that are
                // standalone tables in the edit workspace are dropped. Names not found in the map
                // are logged and dropped.
                List<ESRI.ArcGIS.Geodatabase.IFeatureClass> pFtrsClsSottoClassiMancanti = new List<ESRI.ArcGIS.Geodatabase.IFeatureClass>();
                foreach (string sc in sottoClassiMancanti)
                {
                    IStandaloneTable pStaTab = UiUtils.get_standalone_table(ArcMap.Document.FocusMap, ArcMap.Editor.EditWorkspace, sc);
                    if (pStaTab != null) continue;
                    ESRI.ArcGIS.Geodatabase.IFeatureClass pFtrCls = UiUtils.get_feature_class(ArcMap.Document.FocusMap, sc);
                    if (pFtrCls == null)
                    {
                        logger.Logga("ATTENZIONE: Impossibile trovare la sottoclasse [" + sc + "] in mappa");
                        continue;
                    }
                    pFtrsClsSottoClassiMancanti.Add(pFtrCls);
                }
                // One edit operation covers the main class and all child updates. An exception
                // goes to the outer catch, which aborts it.
                ArcMap.Editor.StartOperation();
                {
                    IFeatureSelection pSelFrom = fLayerFrom as IFeatureSelection;
                    IEnumIDs ids = pSelFrom.SelectionSet.IDs;
                    int id = ids.Next();
                    while (id >= 0)
                    {
                        IFeature pFeatureFrom = pFeatClassFrom.GetFeature(id);

                        if (!ContenutoInZonaAggiornamento(pFeatureFrom))
                        {
                            // continuo con la prossima feature
                            logger.Logga(String.Format("La feature OID[{0}] è esterna o a cavallo della zona di aggiornamento; ignorata.", id));

                            pFeatureFrom = null;
                            id = ids.Next();
                            continue;
                        }
                        string ide = string.Format("{0}", pFeatureFrom.get_Value(indiceIDEFrom));


                        if (ide == string.Empty)
                        {
                            logger.Logga(String.Format("ERRORE: Classe from con OID [{0}] senza ID_E valorizzato", id));
                            id = ids.Next();
                            continue;
                        }

                        logger.Logga(String.Format("Elaborazione feature ID_E [{0}]", ide));

                        IQueryFilter pQFilter = new QueryFilterClass();
                        pQFilter.WhereClause = String.Format("ID_E = '{0}'", ValoreSql(ide));

                        IFeature pFeatureTo = pFeatClassTo.SearchIter(pQFilter, false).FirstOrDefault();
                        if (pFeatureTo == null)
                        {
                            logger.Logga("ERRORE: Impossibile trovare la classe corrispondente all ID_E [" + ide + "]");
                            id = ids.Next();
                            continue;
                        }
                        // Children are updated from the destination feature after its shape is
                        // stored, so they follow the new geometry.
                        if (CopiaShape(pFeatureFrom, pFeatureTo, true))
                        {
                            if (AggiornaSottoClassiPresenti(ide, pFeatureTo, sottoClassiPresenti))
                            {
                                if (AggiornaSottoClassiMancanti(ide, pFeatureTo, pFtrsClsSottoClassiMancanti))
                                {
                                    quanteClassiAcquisite++;
                                }
                            }
                        }

                        pFeatureFrom = null;
                        id = ids.Next();
                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(ids);
                    ids = null;
                    ArcMap.Editor.StopOperation("Aggiornamento attributi");
                    if (quanteClassiAcquisite > 0) this.riepilogo.AppendLine(String.Format("[{0}] geometrie aggiornate per {1} features", pextFeatLayTo.Name, quanteClassiAcquisite));
                }

                pFieldsTo = null;
                pFeatClassTo = null;
                pextFeatLayTo = null;
                pFieldsFrom = null;
                pFeatClassFrom = null;
                fLayerFrom = null;
            }
            catch (Exception ex) { logger.Logga("Errore imprevisto di copia shape"); UiUtils.log_error("Errore imprevisto di copia shape", ex); ArcMap.Editor.AbortOperation(); }
        }

        /// <summary>
		/// Crea una geometria collegando tutto in modo da creare se necessario le boundaries relative
		/// </summary>
		/// <param name="ide"></param>
		/// <param name="pFeature"></param>
		/// <param name="classe"></param>
		/// <param name="featurePadre"></param>
		/// <returns></returns>
		private IFeature CreaGeometria(string ide, IFeature pFeature, ESRI.ArcGIS.Geodatabase.IFeatureClass classe, IFeature featurePadre)
        {
            // Builds a child from pFeature. From a polygon into a polyline class, it hands a copy
            // of the polygon to CreaBoundaries and returns null. Otherwise it creates one feature
            // with a copy of the shape, stores it and links it to the parent. The parent is
            // featurePadre when given, otherwise pFeature. Errors are logged and return null.
            ESRI.ArcGIS.Geodatabase.IFeature featNew = null;
            try
            {
                ESRI.ArcGIS.Geodatabase.IFeature featPadre = pFeature;
                if (featurePadre != null) featPadre = featurePadre;

                ESRI.ArcGIS.Geodatabase.IFeatureClass pSorgenteClass = pFeature.Class as ESRI.ArcGIS.Geodatabase.IFeatureClass;
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassTo = classe;
                bool doBoundaries = false;
                if (pSorgenteClass.ShapeType == esriGeometryType.esriGeometryPolygon && pFeatClassTo.ShapeType == esriGeometryType.esriGeometryPolyline)
                {
                    doBoundaries = true;
                }
                if (doBoundaries)
                {
                    // creo le boundaries
                    IPolygon4 pPolyCopy = pFeature.ShapeCopy as IPolygon4;
                    AddInEditorExtension.CreaBoundaries(ref featPadre, ref pFeatClassTo, ref pPolyCopy);
                }
                else
                {
                    IFeature pFeatureTo = classe.CreateFeature();
                    pFeatureTo.Shape = pFeature.ShapeCopy;
                    pFeatureTo.Store();
                    AddInEditorExtension.CreaRelazioneAlfanumerica(featPadre, pFeatureTo);
                    featNew = pFeatureTo;
                }
                pFeatClassTo = null;
                pSorgenteClass = null;
                featPadre = null;
                return featNew;
            }
            catch (Exception ex) { logger.Logga("Errore creazione geometria sottoclasse"); UiUtils.log_error("Errore creazione geometria sottoclasse", ex); }
            return null;
        }
        /// <summary>
        /// Cancella le features della classe che rispondono al filtro
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="pFilter"></param>
        /// <returns></returns>
        private bool CancellaGeometrie(ESRI.ArcGIS.Geodatabase.IFeatureClass classe, IQueryFilter pFilter)
        {
            try
            {
                // Deletes every feature that matches the filter, one at a time through a search
                // cursor. Returns true even when nothing matched, and false after a logged error.
                IFeatureCursor pFturCursor = classe.Search(pFilter, false);
                IFeature pFeature = pFturCursor.NextFeature();
                while (pFeature != null)
                {
                    pFeature.Delete();
                    pFeature = pFturCursor.NextFeature();
                }

                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pFturCursor);
				pFturCursor = null;

                return true;
            }
            catch (Exception ex) { logger.Logga("Errore in cancellazione geometria"); UiUtils.log_error("Errore in cancellazione geometria", ex); }
            return false;
        }
        /// <summary>
        /// Copio la feature padre nella sottoclasse passata
        /// </summary>
        /// <param name="pFeature"></param>
        /// <param name="pSub"></param>
        private void AggiornaGeometria(IFeature pFeature, IFeature pSub)
        {
            // Makes the child pSub follow the parent's geometry. For a polygon parent and a
            // polyline child, the child is deleted and boundaries are rebuilt from a copy of the
            // polygon. Otherwise the child's shape is replaced by a copy and stored. Exceptions
            // are not caught here, so they reach the caller's catch.
            bool doBoundaries = false;
            ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassFrom = pFeature.Class as ESRI.ArcGIS.Geodatabase.IFeatureClass;
            ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassTo = pSub.Class as ESRI.ArcGIS.Geodatabase.IFeatureClass;

            if (pFeatClassFrom.ShapeType == esriGeometryType.esriGeometryPolygon && pFeatClassTo.ShapeType == esriGeometryType.esriGeometryPolyline)
            {
                doBoundaries = true;
            }
            if (doBoundaries)
            {
                // cancello boundaries
                pSub.Delete();
                // creo le boundaries
                IFeature pFeat = pFeature;
                IPolygon4 pPolyCopy = pFeature.ShapeCopy as IPolygon4;
                AddInEditorExtension.CreaBoundaries(ref pFeat, ref pFeatClassTo, ref pPolyCopy);
            }
            else
            {
                pSub.Shape = pFeature.ShapeCopy;
                pSub.Store();
            }
            pFeatClassTo = null;
            pFeatClassFrom = null;
        }

        private bool CopiaShape(IFeature pFeatureFrom, IFeature pFeatureTo, bool doStore)
        {
            try
            {
				// ShapeCopy gives the destination its own geometry instance rather than the
				// source's. Errors are logged and return false.
				pFeatureTo.Shape = pFeatureFrom.ShapeCopy;
                if (doStore) pFeatureTo.Store();

                return true;
            }
            catch (Exception ex) { logger.Logga("Errore copia geometria"); UiUtils.log_error("Errore copia geometria", ex); }
            return false;
        }
        #endregion

        #region"EntranbiAggiorn"
        /// <summary>
        /// Import di attributi e geometria
        /// </summary>
        /// <param name="classe"></param>
        /// <param name="sottoClassiMancanti"></param>
        /// <param name="sottoClassiPresenti"></param>
        void CopiaEntrambi(Elemento classe, List<string> sottoClassiMancanti, List<Elemento> sottoClassiPresenti)
        {
            try
            {
                // Copies attributes and geometry of each selected source feature inside the zone
                // onto the destination feature with the same ID_E. It then updates present and
                // missing child classes, as CopiaShape does.
                int quanteClassiAcquisite = 0;

                IFeatureLayer fLayerFrom = classe.LayerFrom;
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassFrom = fLayerFrom.FeatureClass;
                ILayerFields pFieldsFrom = fLayerFrom as ILayerFields;
                ICompositeLayer compLayer = UiUtils.get_composite_layer(ArcMap.Document.FocusMap, LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.LayerGroupPrincipale);
                IFeatureLayer pextFeatLayTo = UiUtils.get_feature_layer(classe.ClasseSelezionata, compLayer);
                if (pextFeatLayTo == null)
                {
                    logger.Logga("ERRORE: Impossibile trovare in mappa la classe " + classe.ClasseSelezionata);
                    return;
                }
                ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassTo = pextFeatLayTo.FeatureClass;
                ILayerFields pFieldsTo = pextFeatLayTo as ILayerFields;
                // The source ID_E is found by alias through the layer. The destination ID_E is
                // found by field name.
                int indiceIDEFrom = CercaIDE(pFieldsFrom, pFeatClassFrom);
                int indiceIDETo = pFeatClassTo.Fields.FindField("ID_E");
                if (indiceIDEFrom < 0 || indiceIDETo < 0)
                {
                    logger.Logga("ERRORE: Entrambe le classi devono avere il campo ID_E");
                    return;
                }
                List<ESRI.ArcGIS.Geodatabase.IFeatureClass> pFtrsClsSottoClassiMancanti = new List<ESRI.ArcGIS.Geodatabase.IFeatureClass>();
                foreach (string sc in sottoClassiMancanti)
                {
                    IStandaloneTable pStaTab = UiUtils.get_standalone_table(ArcMap.Document.FocusMap, ArcMap.Editor.EditWorkspace, sc);
                    if (pStaTab != null) continue;
					ESRI.ArcGIS.Geodatabase.IFeatureClass pFtrCls = UiUtils.get_feature_class(ArcMap.Document.FocusMap, sc);
                    if (pFtrCls == null)
                    {
                        logger.Logga("ATTENZIONE: Impossibile trovare la sottoclasse [" + sc + "] in mappa");
                        continue;
                    }
                    pFtrsClsSottoClassiMancanti.Add(pFtrCls);
                }
                // The inner try aborts this class's operation on any exception. This undoes every
                // feature created or changed so far for this class.
                ArcMap.Editor.StartOperation();
                try
                {
                    IFeatureSelection pSelFrom = fLayerFrom as IFeatureSelection;
                    IEnumIDs ids = pSelFrom.SelectionSet.IDs;
                    int id = ids.Next();
                    while (id >= 0)
                    {
                        IFeature pFeatureFrom = pFeatClassFrom.GetFeature(id);

                        if (!ContenutoInZonaAggiornamento(pFeatureFrom))
                        {
                            // continuo con la prossima feature
                            logger.Logga(String.Format("La feature OID[{0}] è esterna o a cavallo della zona di aggiornamento; ignorata.", id));

                            pFeatureFrom = null;
                            id = ids.Next();
                            continue;
                        }
                        string ide = string.Format("{0}", pFeatureFrom.get_Value(indiceIDEFrom));

                        if (ide == string.Empty)
                        {
                            logger.Logga(String.Format("ERRORE: Classe from con OID [{0}] senza ID_E valorizzato", id));
                            id = ids.Next();
                            continue;
                        }

                        logger.Logga(String.Format("Elaborazione feature ID_E [{0}]", ide));

                        IQueryFilter pQFilter = new QueryFilterClass();
                        pQFilter.WhereClause = String.Format("ID_E = '{0}'", ValoreSql(ide));
                        IFeature pFeatureTo = pFeatClassTo.SearchIter(pQFilter, false).FirstOrDefault();

                        // An ID_E with no match is inserted as a new feature, unlike the attribute
                        // and geometry modes, which log an error and skip it. If the copies fail,
                        // the new feature is deleted again.
                        bool nuova = pFeatureTo == null;
                        if (nuova)
                        {
                            pFeatureTo = pFeatClassTo.CreateFeature();
                            // A new feature gets the source shape straight away. CopiaShape sets
                            // it again and stores attributes and geometry together.
                            pFeatureTo.Shape = pFeatureFrom.ShapeCopy;
                        }

                        if (CopiaAttributi(pFeatureFrom, pFieldsFrom, pFeatureTo, pFieldsTo, false))
                        {
                            if (CopiaShape(pFeatureFrom, pFeatureTo, true))
                            {
                                // A failed child update keeps the main feature's changes but
                                // leaves it out of the count. A newly created feature is deleted
                                // only when its attribute or shape copy fails.
                                if (AggiornaSottoClassiPresenti(ide, pFeatureTo, sottoClassiPresenti))
                                {
                                    if (AggiornaSottoClassiMancanti(ide, pFeatureTo, pFtrsClsSottoClassiMancanti))
                                    {
                                        quanteClassiAcquisite++;
                                    }
                                }
                            }
                            else if (nuova) pFeatureTo.Delete();
                        }
                        else if (nuova) pFeatureTo.Delete();
                        pFeatureFrom = null;
                        id = ids.Next();
                    }
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(ids);
                    ids = null;
                    ArcMap.Editor.StopOperation("Aggiornamento attributi e geometria");
                }
                catch (Exception ex)
                {
                    ArcMap.Editor.AbortOperation();
                    logger.Logga("Errore imprevisto, annullo la copia");
                    UiUtils.log_error("Errore imprevisto, annullo la copia", ex);
                }
                if (quanteClassiAcquisite > 0) this.riepilogo.AppendLine(string.Format("[{0}] geometrie e attributi aggiornate per {1} features", pextFeatLayTo.Name, quanteClassiAcquisite));

                pFieldsTo = null;
                pFeatClassTo = null;
                pextFeatLayTo = null;
                pFieldsFrom = null;
                pFeatClassFrom = null;
                fLayerFrom = null;
            }
            catch (Exception ex) { logger.Logga("Errore imprevisto di copia geometrie e attributi"); UiUtils.log_error("Errore imprevisto di copia geometrie e attributi", ex); ArcMap.Editor.AbortOperation(); }
        }
        #endregion

        #region "Utilità"

        /// <summary>
        /// Restituisce l indice del campo con alias ID_E
        /// </summary>
        /// <param name="pFields"></param>
        /// <param name="pFC"></param>
        /// <returns></returns>
        private int CercaIDE(ILayerFields pFields, ESRI.ArcGIS.Geodatabase.IFeatureClass pFC)
        {
            // Finds the field with alias ID_E through the layer and returns its index in the
            // feature class by real name. Returns -1 when no field has that alias.
            IField pField = pFields.FindFieldByAlias("ID_E");
            if (pField == null) return -1;
            return pFC.FindField(pField.Name);
        }
        private int CercaIDE(ITableFields pFields, ESRI.ArcGIS.Geodatabase.ITable pTable)
        {
            // Same lookup for a standalone table, using the table's field aliases.
            IField pField = pFields.FindFieldByAlias("ID_E");
            if (pField == null) return -1;
            return pTable.FindField(pField.Name);
        }

        /// <summary>
        /// Raddoppia gli apici per l'uso del valore in una clausola where
        /// </summary>
        /// <param name="valore"></param>
        /// <returns></returns>
        private static string ValoreSql(string valore)
        {
            // Doubles single quotes so a value can sit inside a quoted where-clause literal. For
            // example, O'Neil becomes O''Neil, giving ID_E = 'O''Neil'. Null is returned
            // unchanged.
            if (valore == null) return valore;
            return valore.Replace("'", "''");
        }

        /// <summary>
        /// Aggiorna le sottoclassi già presenti
        /// </summary>
        /// <param name="ideFrom"></param>
        /// <param name="pFeatureTo"></param>
        /// <param name="listaSottoClassi"></param>
        /// <returns></returns>
        private bool AggiornaSottoClassiPresenti(string ideFrom, ESRI.ArcGIS.Geodatabase.IFeature pFeatureTo, List<Elemento> listaSottoClassi)
        {
            try
            {
                // For each child class chosen in the list, deletes its destination features whose
                // ID_E equals the parent's. It then rebuilds them from the child's source features
                // with that ID_E, found by alias. Each is created via CreaGeometria, attached to
                // pFeatureTo, then gets an attribute copy. Returns false after a logged error.
                IQueryFilter pQFilter = new QueryFilterClass();
                pQFilter.WhereClause = string.Format("ID_E = '{0}'", ValoreSql(ideFrom));

                foreach (Elemento sc in listaSottoClassi)
                {
                    string msg = string.Format(" Sostituzione/import di [{0}] in [{1}] su [Entrambi]", sc.NomeFrom, sc.ClasseSelezionata);
                    logger.Logga(msg);
                    IFeatureLayer layFromSub = sc.LayerFrom;
                    // The destination child layer is looked up in the focus map by the chosen
                    // class name.
                    IFeatureLayer layToSub = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, sc.ClasseSelezionata);
                    ILayerFields pFieldsFromSub = layFromSub as ILayerFields;
                    ILayerFields pFieldsToSub = layToSub as ILayerFields;
                    ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassFromSub = layFromSub.FeatureClass;
                    ESRI.ArcGIS.Geodatabase.IFeatureClass pFeatClassToSub = layToSub.FeatureClass;
                    int indiceIDEFromSub = CercaIDE(pFieldsFromSub, pFeatClassFromSub);
                    if (indiceIDEFromSub < 0)
                    {
                        logger.Logga(" Impossibile trovare un campo con alias ID_E nella classe selezionata");
                        continue;
                    }
                    // If the deletion fails, nothing is created for this child and the loop moves
                    // on to the next.
                    if (CancellaGeometrie(pFeatClassToSub, pQFilter))
                    {
                        // cerco se c'è una feature da importare
                        IQueryFilter pQFilter2 = new QueryFilterClass();
                        pQFilter2.WhereClause = string.Format("{0} = '{1}'", pFeatClassFromSub.Fields.get_Field(indiceIDEFromSub).Name, ValoreSql(ideFrom));
                        int countShape = pFeatClassFromSub.FeatureCount(pQFilter2);
                        // For example, two source child features with ID_E abc produce two new
                        // children. With none, a single child is built from the parent's own
                        // geometry.
                        if (countShape > 0)
                        {
                            IFeatureCursor fCursorTransito = pFeatClassFromSub.Search(pQFilter2, false);
                            int contaFeatTrans = 0;
                            IFeature ftrTransito = fCursorTransito.NextFeature();
                            while (ftrTransito != null)
                            {
                                contaFeatTrans++;
                                logger.Logga(String.Format(" Elaborazione feature numero [{0}]", contaFeatTrans));
                                IFeature featNew = CreaGeometria(ideFrom, ftrTransito, pFeatClassToSub, pFeatureTo);
                                CopiaAttributi(ftrTransito, pFieldsFromSub, featNew, pFieldsToSub, true);
                                ftrTransito = fCursorTransito.NextFeature();
                            }
                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(fCursorTransito);
                            fCursorTransito = null;
                        }
                        else
                        {
                            logger.Logga(String.Format(" Creazione nuova feature"));
                            IFeature featNew = CreaGeometria(ideFrom, pFeatureTo, pFeatClassToSub, pFeatureTo);
                        }
                    }
                    pFeatClassFromSub = null;
                    pFeatClassToSub = null;
                }

                pQFilter = null;

                return true;
            }
            catch (Exception ex) { logger.Logga("Errore aggiornamento sottoclassi"); UiUtils.log_error("Errore aggiornamento sottoclassi", ex); }
            return false;
        }
        /// <summary>
        /// Aggiorna le sottoclassi mancanti in funzione dell'ide passato
        /// </summary>
        /// <param name="ide"></param>
        /// <param name="pFeature"></param>
        /// <param name="listaSottoClassi"></param>
        /// <returns></returns>
        private bool AggiornaSottoClassiMancanti(string ide, IFeature pFeature, List<ESRI.ArcGIS.Geodatabase.IFeatureClass> listaSottoClassi)
        {
            try
            {
                // Handles child classes that were not chosen in the list. The relation from the
                // parent's class to the child, found by the names from GetNome, gives the key
                // field FKOrigine. Children whose key equals ide are brought in line with the
                // parent. Returns false after a logged error.
                string nomeFrom = UiUtils.GetNome(pFeature.Class);
                foreach (ESRI.ArcGIS.Geodatabase.IFeatureClass ftrCls in listaSottoClassi)
                {
                    string nomeTo = UiUtils.GetNome(ftrCls);
                    // A child with no matching relation is skipped. A duplicated relation makes
                    // SingleOrDefault throw, which is logged and returns false.
                    Relazione rel = this.estensione.Relazioni.SingleOrDefault(t => t.Origine == nomeFrom && t.Destinazione == nomeTo);
                    // A child with no relation is skipped; children later in the list are still
                    // processed.
                    if (rel == null) continue;
                    string msg = string.Format(" Sostituzione/import di [{0}] in [{1}] su [Entrambi]", nomeFrom, nomeTo);
                    logger.Logga(msg);
                    string campoRelazioneFrom = rel.FKOrigine;
                    IQueryFilter pQFilterTable = new QueryFilterClass();
                    pQFilterTable.WhereClause = string.Format("{0}= '{1}'", campoRelazioneFrom, ValoreSql(ide));

                    int countSub = ftrCls.FeatureCount(pQFilterTable);
                    if (countSub <= 0) continue;
                    // For example, one match is updated in place by AggiornaGeometria. Three
                    // matches are all deleted and replaced by one new geometry. With no match, the
                    // child is left alone.
                    if (countSub == 1)
                    {
                        logger.Logga(" Aggiornamento geometria");
                        IFeature pSubFeature = ftrCls.SearchIter(pQFilterTable, false).FirstOrDefault();
                        AggiornaGeometria(pFeature, pSubFeature);
                    }
                    else
                    {
                        if (CancellaGeometrie(ftrCls, pQFilterTable))
                        {
                            logger.Logga(" Creazione nuova geometria");
                            CreaGeometria(ide, pFeature, ftrCls, null);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) { logger.Logga("Errore aggiornamento sottoclassi"); UiUtils.log_error("Errore aggiornamento sottoclassi", ex); }
            return false;
        }
        #endregion
        #endregion

        /// <summary>
        /// Carica le collezioni ObservableList dei campi da copiare
        /// </summary>
        public void CaricaImpostazioni()
        {
            // Rebuilds both lists from their XML files in the proposal's main folder, when the
            // files exist. Each entry is re-linked to the live map objects.
            try
            {
                this.salvaImpostazioni = false;
                if (this.listaElementi != null) this.listaElementi.Clear();
                if (this.listaTabelle != null) this.listaTabelle.Clear();

				/* CLASSI */
				string pPathClassi = System.IO.Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_FILE_COPIA_CLASSI);
                if (System.IO.File.Exists(pPathClassi))
                {
                    // The serializer is built from the list's runtime type, so the file must hold
                    // an ObservableCollection of Elemento.
                    System.Xml.Serialization.XmlSerializer pSerializer = new XmlSerializer(listaElementi.GetType());
                    using (StreamReader reader = new StreamReader(pPathClassi))
                    {
                        ObservableCollection<Elemento> lista = pSerializer.Deserialize(reader) as ObservableCollection<Elemento>;
                        foreach (Elemento ele in lista)
                        {
                            // A source layer is re-linked by name and kept only if its workspace
                            // path still matches the saved one. Otherwise LayerFrom is null and
                            // Presente is false, so the row stays listed but the run ignores it.
                            IFeatureLayer pFeatureLay = UiUtils.get_feature_layer_by_name(ArcMap.Document.FocusMap, ele.NomeFrom, true);
                            if (pFeatureLay != null)
                                if ((pFeatureLay.FeatureClass as IDataset).Workspace.PathName != ele.WorkspacePath) pFeatureLay = null;
                            ele.LayerFrom = pFeatureLay;
                            ele.Presente = pFeatureLay != null;
                            this.listaElementi.Add(ele);
                        }
                    }
                }

                /* TABELLE */
                string pPathTabelle = System.IO.Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_FILE_COPIA_TABELLE);
                if (System.IO.File.Exists(pPathTabelle))
                {
                    System.Xml.Serialization.XmlSerializer pSerializer = new XmlSerializer(this.listaTabelle.GetType());
                    using (StreamReader reader = new StreamReader(pPathTabelle))
                    {
                        ObservableCollection<Tabella> lista = pSerializer.Deserialize(reader) as ObservableCollection<Tabella>;
                        foreach (Tabella ele in lista)
                        {
                            IStandaloneTable pTableFrom = null;
                            // The saved workspace path is matched against the map's workspaces.
                            // SingleOrDefault throws if two workspaces share that path, which ends
                            // loading in the catch with saving still disabled.
                            ESRI.ArcGIS.Geodatabase.IWorkspace ws = UiUtils.cerca_workspace(ArcMap.Document.FocusMap).SingleOrDefault(w => w.PathName == ele.WorkspacePath);
                            if (ws != null)
                                pTableFrom = UiUtils.get_standalone_table(ArcMap.Document.FocusMap, ws, ele.NomeFrom);
                            ele.TableFrom = pTableFrom;
                            ele.Presente = pTableFrom != null;
                            this.listaTabelle.Add(ele);
                        }
                    }
                }

                // Saving is enabled only after both lists have loaded without error.
                this.salvaImpostazioni = true;
            }
            catch (Exception ex) { UiUtils.log_error("Errore caricamento impostazioni", ex); }
        }

        /// <summary>
        /// Salva le collezioni sui rispettivi file xml
        /// </summary>
        public void SalvaImpostazioni()
        {
            // Writes both lists as indented UTF-8 XML into the proposal folder, overwriting the
            // files that CaricaImpostazioni reads. It does nothing until a load has completed.
            try
            {
                if (!this.salvaImpostazioni) return;
                System.Xml.XmlWriterSettings pSettings = new System.Xml.XmlWriterSettings();
                pSettings.Encoding = Encoding.UTF8;
                pSettings.Indent = true;
                pSettings.IndentChars = "\t";
                pSettings.NewLineChars = Environment.NewLine;
                pSettings.ConformanceLevel = System.Xml.ConformanceLevel.Document;

                /* CLASSI */
                string pPath = System.IO.Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_FILE_COPIA_CLASSI);
                System.Xml.Serialization.XmlSerializer pSerializer = new XmlSerializer(this.listaElementi.GetType());
                // The XML is written to memory first, then decoded and written as text to the file
                // path.
                using (System.IO.MemoryStream ms = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(ms, pSettings))
                    {
                        pSerializer.Serialize(writer, this.listaElementi);
                    }
                    using (System.IO.TextWriter writer = new System.IO.StreamWriter(pPath))
                    {
                        writer.Write(Encoding.UTF8.GetString(ms.ToArray()));
                    }
                }

                /* TABELLE */
                string pPathTabelle = System.IO.Path.Combine(estensione.PropostaCorrente.CartellaPrincipale, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_FILE_COPIA_TABELLE);
                pSerializer = new XmlSerializer(this.listaTabelle.GetType());
                using (System.IO.MemoryStream ms = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(ms, pSettings))
                    {

                        pSerializer.Serialize(writer, this.listaTabelle);
                    }
                    using (System.IO.TextWriter writer = new System.IO.StreamWriter(pPathTabelle))
                    {
                        writer.Write(Encoding.UTF8.GetString(ms.ToArray()));
                    }
                }
            }
            catch (Exception ex) { UiUtils.log_error("Errore di salvataggio impostazioni", ex); }
        }


        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested, then its own descendants,
        /// before moving to the next sibling. Returns the first element of type childItem, or null
        /// if there is none.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
    }
}
