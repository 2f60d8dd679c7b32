using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.CartoUI;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Screens;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Utils.Db;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.Desktop.AddIns;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class frmElaborazioniAutoma : Form
    {

        private SortableBindingList<Utils.Elaborazione> listaRegole = new SortableBindingList<Elaborazione>();
        private const string TagWarningAutoma = "[W]";

        // riferimento estensione
        private AddInExtension_EditorDBTopo estensione = null;

        /// <summary>
        /// Builds one grid row per ProcessingRule in ConversionRules.xml, in file order, which is
        /// also the execution order. On any load error the grid stays empty, because DataSource is
        /// assigned only after the whole file is read.
        /// </summary>
        public frmElaborazioniAutoma()        
        {
            InitializeComponent();
            controlliAutomaGrd.AutoGenerateColumns = false;
            // With no null image, rows not yet processed show an empty cell rather than the
            // default image.
            controlliAutomaGrd.DefaultCellStyle.NullValue = null;

            // The skip option is offered only in debug mode. It affects only rules whose Workspace
            // is "Classi".
            chkSkipPre.Visible = Settings.Default.DebugMode; 
           
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

            try
            {
                string pathConfigurazione = Settings.Default.PathInstallazione;
                pathConfigurazione = Path.Combine(Path.Combine(Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE), "ConversionRules.xml");
                XDocument configurazione = XDocument.Load(pathConfigurazione);
                foreach (XElement elaborazioneXML in configurazione.Descendants("ProcessingRule"))
                {
                    // A missing Name, Description, Info or Workspace attribute throws here and
                    // ends up in the configuration-error message.
                    Elaborazione elaborazioneBean = new Elaborazione(elaborazioneXML.Attribute("Name").Value, elaborazioneXML.Attribute("Description").Value, elaborazioneXML.Attribute("Info").Value, elaborazioneXML.Attribute("Workspace").Value);

                    foreach (XElement regolaXML in elaborazioneXML.Descendants("ProcessingItem"))
                    {
                        ControlloElaborazione controlloElaborazione = new ControlloElaborazione();
                        List<Parametro> listaParametri = new List<Parametro>();
                        // Every attribute of the item becomes a parameter, in document order, with
                        // the attribute name as Tipo.
                        foreach (XAttribute parametroXML in regolaXML.Attributes())
                        {                           
                            Parametro parametro = new Parametro() { Valore = parametroXML.Value, Tipo = parametroXML.Name.LocalName };
                            listaParametri.Add(parametro);
                        }
                        // All items of a rule run the same tool, the rule's Name, and differ only
                        // in their parameters.
                        controlloElaborazione.NomeRegola = elaborazioneBean.NomeTool;
                        controlloElaborazione.ParametriInput = listaParametri;
                        controlloElaborazione.Workspace = elaborazioneBean.Workspace;
                        elaborazioneBean.Controlli.Add(controlloElaborazione);
                    }

                    listaRegole.Add(elaborazioneBean);
                }
                controlliAutomaGrd.DataSource = listaRegole;
                controlliAutomaGrd.Refresh();
                this.Refresh();

            }
            catch (Exception e)
            {
                UiUtils.log_error("File di configurazione mancante o corrotto", e);
                MessageBox.Show("File di configurazione mancante o corrotto", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }                  
        }

        /// <summary>
        /// The bar wraps back to 0 after reaching Maximum. With Maximum 100 and the 30 ms interval,
        /// one sweep takes about 3 s. Ticks are handled only while the message loop runs, which is
        /// during the DoEvents calls.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (avanzamentoControlliPrb.Value < avanzamentoControlliPrb.Maximum)
                avanzamentoControlliPrb.Value++;
            else
                avanzamentoControlliPrb.Value = 0;
        }

        private void controlliAutomaGrd_SelectionChanged(object sender, EventArgs e)
        {
            if (controlliAutomaGrd.SelectedRows.Count > 0)
            {
                Utils.Elaborazione elaborazione = (Utils.Elaborazione)controlliAutomaGrd.SelectedRows[0].DataBoundItem;
                // Info holds the two characters backslash and n as a line-break marker. They are
                // turned into real line breaks here.
                infoAreaTxt.Text = elaborazione.Info.Replace("\\n", "\n");
                infoAreaTxt.Refresh();
            }            
        }

        private void avviaBtn_Click(object sender, EventArgs e)
        {
            DialogResult risultato = MessageBox.Show("ATTENZIONE: Le elaborazioni per la conversione dal modello\na classi al modello a strati possono impiegare diversi minuti\nin base al numero di elementi editati.\nUna volta avviata, non sarà possibile interrompere l'operazione.\n\nGli eventuali strati precedentemente creati, anche se editati,\nsaranno eliminati.\n\nAvviare le elaborazioni ?", "Avviso", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

            if (risultato == DialogResult.OK)
            {
                // A single geoprocessor serves the whole run. AddToResults false keeps tool runs
                // out of the ArcMap results.
                IGeoProcessor2 gp = new GeoProcessorClass();
                gp.LogHistory = Settings.Default.GPLogMode;
                gp.AddToResults = false;

                Utils.UtilsDBTR.AddEditorToolbox(gp);

                // Once set, every later row is marked skipped and the map is not reloaded. The
                // attachments are still processed and the form still closes.
                bool stop = false;
                bool warningAutoma = false;

                StringBuilder infoRilasciate = new StringBuilder();
                try
                {
                    avviaBtn.Enabled = false;
                    this.Cursor = Cursors.WaitCursor;
                    UiUtils.clear_selection(ArcMap.Document);
                    // RemoveStrati throws if any previous file cannot be deleted. That ends the
                    // run in the general catch before any rule has started.
                    RemoveStrati();
                    UiUtils.refresh_view(ArcMap.Document);
                    UiUtils.freeze_map(true);
                    this.Focus();
                    // Selecting each row raises SelectionChanged, so the info pane follows the
                    // running rule. DoEvents cannot restart the run because avviaBtn was disabled
                    // first.
                    foreach (DataGridViewRow riga in controlliAutomaGrd.Rows)
                    {
                        riga.Selected = true;
                        Elaborazione elaborazione = (Elaborazione)riga.DataBoundItem;
                        Application.DoEvents();
                        if (!stop)
                        {
                            string path_input = string.Empty;
                            // Workspace maps "Classi" and "Strati" to the two edit workspaces, and
                            // empty to the main folder. Any other value leaves path_input empty.
                            if (elaborazione.Workspace.Equals("Classi"))
                                path_input = estensione.PropostaCorrente.WorkspaceClassiEdit;
                            if (elaborazione.Workspace.Equals("Strati"))
                                path_input = estensione.PropostaCorrente.WorkspaceStratiEdit;
                            if (elaborazione.Workspace.Equals(String.Empty))
                                path_input = estensione.PropostaCorrente.CartellaPrincipale;

                            bool errori = false;
                            avanzamentoControlliPrb.Value = 0;
                            // Non-AUTOMA rules advance the bar by one per item, so it ends full
                            // after the last item.
                            avanzamentoControlliPrb.Maximum = elaborazione.Controlli.Count;

                            if (this.chkSkipPre.Checked && elaborazione.Workspace.Equals("Classi"))
                            {
                                controlliAutomaGrd.Refresh();
                                riga.Cells[0].Value = Resources.validazione_salta;
                                controlliAutomaGrd.Refresh();
                            }
                            else
                            {
                                //visualizzazione di un'icona durante l'esecuzione del controllo
                                controlliAutomaGrd.Refresh();
                                riga.Cells[0].Value = Resources.validazione_running;
                                controlliAutomaGrd.Refresh();
                                
                                infoRilasciate.AppendLine("------------" + elaborazione.Descrizione + "------------");
                                
                                // esecuzione del controllo
                                foreach (ControlloElaborazione el in elaborazione.Controlli)
                                {
                                    Application.DoEvents();
                                    // For AUTOMA the bar no longer counts items. It is reset to
                                    // 0..100 and animated by timer1, then filled at the end of
                                    // each item.
                                    if (elaborazione.NomeTool.ToUpper() == "AUTOMA")
                                    {
                                        avanzamentoControlliPrb.Maximum = 100;
                                        timer1.Enabled = true;
                                    }

                                    // A null parameter array aborts the whole run through the
                                    // general catch, not just this rule.
                                    IVariantArray arrayControllo = el.CreaParametriTool(path_input, elaborazione.Workspace);
                                    if (arrayControllo != null)
                                        gp.Execute(elaborazione.NomeTool, arrayControllo, null);
                                    else
                                        throw new Exception("Errore nei parametri di input\nVerificare l'integrità del database");

                                    // A warning marks the whole rule as failed, but the remaining
                                    // items of the same rule still run. The stop takes effect only
                                    // from the next row.
                                    for (int j = 0; j < gp.MessageCount; j++)
                                    {
                                        IGPMessage gpMessage = gp.GetReturnMessages().GetMessage(j);
                                        string txt = gpMessage.Description;
                                        infoRilasciate.AppendLine(txt);
                                        // un'avvertenza ferma le elaborazioni successive
                                        if (gpMessage.IsWarning())
                                            errori = true;

                                        // The "[W]" tag from the AUTOMA tool does not stop
                                        // anything by itself. It only switches the final dialog to
                                        // the warning text.
                                        if (elaborazione.NomeTool.ToUpper() == "AUTOMA" && txt.Contains(TagWarningAutoma))
                                            warningAutoma = true;
                                    }

                                    // Lets unreachable COM wrappers from the last tool run be
                                    // collected before the next item.
                                    GC.Collect();

                                    if (elaborazione.NomeTool.ToUpper() == "AUTOMA")
                                    {
                                        avanzamentoControlliPrb.Value = avanzamentoControlliPrb.Maximum;
                                        timer1.Enabled = false;
                                    }
                                    else
                                        avanzamentoControlliPrb.Value++;

                                    Application.DoEvents();
                                }
                            }

                            if (!errori)
                                riga.Cells[0].Value = Resources.validazione_ok;
                            else
                            {
                                riga.Cells[0].Value = Resources.validazione_error;
                                stop = true;
                                MessageBox.Show("Sono stati rilevati degli errori che impediscono il proseguimento delle elaborazioni\nCorreggere gli errori e riavviare l'elaborazioni\n\nElaborazioni su cui sono stati trovati gli errori:\n - " + elaborazione.NomeTool, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                            controlliAutomaGrd.Refresh();
                            this.Refresh();
                        }
                        else
                        {
                            riga.Cells[0].Value = Resources.validazione_salta;
                            controlliAutomaGrd.Refresh();
                            this.Refresh();
                        }
                    }
                    
                    // Every file in the folder counts, including .lock files that RemoveStrati
                    // leaves in place.
                    string[] shpList = Directory.GetFiles(estensione.PropostaCorrente.WorkspaceStratiEdit);
                    if (shpList.Count() > 0)
                    {
                        if (!stop)
                            createAndLoadNewMxd();

                        // gestione allegati pregeo 
                        string pathAllegati = estensione.PropostaCorrente.CartellaAllegati;
                        // Attachments are built from the layers in the focus map. When stop is
                        // set, the map was not reloaded, so they come from whatever the map
                        // already holds.
                        AllegaPregeo(pathAllegati);

                        // allegati ACI
                        AllegaAtti(pathAllegati);
                        Application.DoEvents();
                    }
                    else
                        MessageBox.Show("Non è stato trovato nessun file nella cartella contenente gli strati editati", "Impossibile caricare gli strati", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    string messaggioErroreGP = String.Empty;
                    for (int i = 0; i < gp.MessageCount - 1; i++)
                    {
                        messaggioErroreGP = messaggioErroreGP + gp.GetMessage(i) + "\n";
                        infoRilasciate.AppendLine(gp.GetMessage(i));
                    }
                    UiUtils.log_error(ex.Message + "\n" + messaggioErroreGP);
                    MessageBox.Show("Si sono verificati degli errori durante l'elaborazione", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
                catch (Exception ex)
                {
                    UiUtils.log_error("Problemi nell'elaborazioni della proposta di aggionamento", ex);
                    MessageBox.Show("Problemi nell'elaborazioni della proposta di aggionamento\n" + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    UiUtils.freeze_map(false);
                    if (!stop)
                        avviaBtn.Enabled = true;

                    // The log lives in the strati edit folder. It is overwritten by each run, and
                    // the next RemoveStrati deletes it along with the other files.
                    string pathFile = System.IO.Path.Combine(estensione.PropostaCorrente.WorkspaceStratiEdit, "LogFile.txt");
                    System.IO.StreamWriter file = new System.IO.StreamWriter(pathFile);
                    file.WriteLine(infoRilasciate);
                    file.Close();

                    this.Cursor = Cursors.Arrow;
                    DialogResult risultatoVisualizza = MessageBox.Show(warningAutoma ? "Elaborazione terminata.\n\nATTENZIONE! Sono state rilevate avvertenze nei controlli sui dati prodotti, si consiglia di controllare il log di elaborazione ed eventualmente correggere i dati manualmente.\n\nVuoi consultare il file di log per maggiori informazioni sulla procedura di elaborazione ?" : "Elaborazione terminata.\n\nVuoi consultare il file di log per maggiori informazioni sulla procedura di elaborazione ?",
                                                                        "Informazione",
                                                                        MessageBoxButtons.YesNo,
                                                                        warningAutoma ? MessageBoxIcon.Warning : MessageBoxIcon.Question);
                    if (risultatoVisualizza == DialogResult.Yes)
                    {
                        Process file_importante = new Process();
                        file_importante.EnableRaisingEvents = false;
                        file_importante.StartInfo.FileName = "notepad.exe";
                        file_importante.StartInfo.Arguments = pathFile;
                        file_importante.Start();
                        // Blocks the UI until Notepad is closed. The form closes only afterwards.
                        file_importante.WaitForExit();
                    }
                    
                    this.Close();
                }
            }
        }

        /// <summary>
        /// For each .dbf, a rename round trip is tried. If it fails, that base name is skipped
        /// entirely. Otherwise all files sharing the base name are deleted, except .lock files.
        /// </summary>
        private void CancellazioneManualeStrati(string pathStratiEdit)
        {
            string[] dbfList = Directory.GetFiles(pathStratiEdit, "*.dbf");
            foreach (string shp in dbfList)
            {
                string nomeFile = Path.GetFileNameWithoutExtension(shp);
                // Example: "C:\s\strade.dbf" becomes "C:\s\strade_rename.dbf" and is then moved
                // back.
                string pathRename = nomeFile + "_rename";
                pathRename = shp.Replace(nomeFile, pathRename);
                try
                {
                    //rinominare e rinominare indietro il file forza ArcMap a riconsiderare il file come libero
                    File.Move(shp, pathRename);
                    File.Move(pathRename, shp);
                }
                catch
                {
                    //forzatura fallita, ignorare e procedere a prossimo file
                    continue;
                }
                // Matches every file with the same base name and any extension. The first delete
                // that fails ends the deletions for that base name and is only logged.
                string[] files = Directory.GetFiles(pathStratiEdit, nomeFile + ".*");
                try
                {
                    foreach (string file in files)
                    {
                        if (!file.EndsWith(".lock"))
                            File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    UiUtils.log_error("Errore di cancellazione file", e);
                }
            }
        }

        /// <summary>
        /// Verifica un layer e ne stabilisce il destino (eliminazione o conservazione)
        /// </summary>
        /// <param name="layer">Layer da verificare</param>
        /// <returns>TRUE: da eliminare - FALSE: da conservare</returns>
        public bool ManagedRemoveSimpleLayer(ESRI.ArcGIS.Carto.ILayer layer)
        {
            // A layer is removed only when it is valid and its workspace path equals the strati
            // edit folder exactly, compared as a plain string. Layers with a broken source are
            // kept.
            if (layer.Valid)
            {
                string layerPath = estensione.PropostaCorrente.WorkspaceStratiEdit;

                IDataset dataLayer = layer as IDataset;
                if (dataLayer != null && dataLayer.Workspace.PathName.Equals(layerPath))
                    return true;                   
            }
            return false;
        }

        /// <summary>
        /// Verifica un gruppo di layers e determina il destino (eliminazione o conservazione)
        /// Elimina il Gruppo se al termine risulta vuoto
        /// </summary>
        /// <param name="groupLayer">Layer da verificare</param>
        /// <returns>TRUE: gruppo eliminato - FALSE: gruppo mantenuto</returns>
        public bool ManagedRemoveGroupLayer(ESRI.ArcGIS.Carto.ILayer groupLayer)
        {
            ESRI.ArcGIS.Carto.ICompositeLayer pGroupLayer = groupLayer as ESRI.ArcGIS.Carto.ICompositeLayer;

            List<ESRI.ArcGIS.Carto.ILayer> redundantLayerList = new List<ESRI.ArcGIS.Carto.ILayer>();
            List<ESRI.ArcGIS.Carto.ILayer> redundantGroupLayerList = new List<ESRI.ArcGIS.Carto.ILayer>();
            // Deletion happens only after the loop, because deleting while indexing by i would
            // shift the later layers.
            for (int j = pGroupLayer.Count, i = 0; i < j; i++)
            {
                ESRI.ArcGIS.Carto.ILayer pLayer = pGroupLayer.get_Layer(i);
                
                if (pLayer is ESRI.ArcGIS.Carto.ICompositeLayer)
                {
                    // Nel caso di gruppo di Layer
                    if (ManagedRemoveGroupLayer(pLayer))
                        redundantGroupLayerList.Add(pLayer);
                }
                else
                {
                    // Nel caso di Simple Layer
                    if (ManagedRemoveSimpleLayer(pLayer))
                        redundantLayerList.Add(pLayer);
                }
            }
            // Eliminazione dei Layer contenuti nel Gruppo e dei Sottogruppi
            foreach (ESRI.ArcGIS.Carto.ILayer layer in redundantLayerList)
                ((ESRI.ArcGIS.Carto.IGroupLayer)pGroupLayer).Delete(layer);
            foreach (ESRI.ArcGIS.Carto.ILayer layer in redundantGroupLayerList)
                ((ESRI.ArcGIS.Carto.IGroupLayer)pGroupLayer).Delete(layer);
            // Also true for a group that was empty to start with.
            return pGroupLayer.Count == 0 ? true : false;
        }
        #region metodi di comparazione

        /// <summary>
        /// Points the template layer at the dataset of the same name in the layers workspace; throws
        /// when the workspace has no such dataset.
        /// </summary>
        private void manageSimpleLayer(ESRI.ArcGIS.Carto.ILayer pLayer, IFeatureWorkspace mdbClassi)
        {
            ESRI.ArcGIS.Carto.IFeatureLayer featureLayer = (ESRI.ArcGIS.Carto.IFeatureLayer)pLayer;
            featureLayer.FeatureClass = mdbClassi.OpenFeatureClass(((IDataset)featureLayer.FeatureClass).Name);
        }

        private ESRI.ArcGIS.Carto.IGroupLayer manageCompositeLayer(ESRI.ArcGIS.Carto.ILayer pLayer, IFeatureWorkspace mdbClassi)
        {
            ESRI.ArcGIS.Carto.ICompositeLayer pGroupLayer = pLayer as ESRI.ArcGIS.Carto.ICompositeLayer;

            List<ESRI.ArcGIS.Carto.ILayer> redundantLayerList = new List<ESRI.ArcGIS.Carto.ILayer>();
            List<ESRI.ArcGIS.Carto.IGroupLayer> redundantGroupLayerList = new List<ESRI.ArcGIS.Carto.IGroupLayer>();
            for (int j = pGroupLayer.Count, i = 0; i < j; i++)
            {
                ESRI.ArcGIS.Carto.ILayer l = pGroupLayer.get_Layer(i);
                if (l is ESRI.ArcGIS.Carto.ICompositeLayer)
                {
                    ESRI.ArcGIS.Carto.IGroupLayer subGroup = manageCompositeLayer(l, mdbClassi);
                    // A subgroup emptied by the recursion is removed from its parent. Removal is
                    // deferred until after the loop so the indexes used by get_Layer stay valid.
                    if (((ESRI.ArcGIS.Carto.ICompositeLayer)subGroup).Count == 0)
                    {
                        redundantGroupLayerList.Add(subGroup);
                    }
                }
                else
                {
                    try
                    {
                        manageSimpleLayer(l, mdbClassi);
                    }
                    catch (Exception)
                    {
                        // A simple layer is removed when manageSimpleLayer throws on it.
                        redundantLayerList.Add(l);
                    }
                }
            }
            // Eliminazione dei Layer contenuti nel Gruppo e dei Sottogruppi
            foreach (ESRI.ArcGIS.Carto.IGroupLayer layer in redundantGroupLayerList)
                ((ESRI.ArcGIS.Carto.IGroupLayer)pGroupLayer).Delete((ESRI.ArcGIS.Carto.ILayer)layer);
            foreach (ESRI.ArcGIS.Carto.ILayer layer in redundantLayerList)
                ((ESRI.ArcGIS.Carto.IGroupLayer)pGroupLayer).Delete(layer);
            // Requires pLayer to be an IGroupLayer; a composite layer of another kind makes this
            // cast throw.
            return (ESRI.ArcGIS.Carto.IGroupLayer)pGroupLayer;
        }

        private void RelationCompositeLayer(ESRI.ArcGIS.Carto.ILayer pLayer)
        {
            ESRI.ArcGIS.Carto.ICompositeLayer pGroupLayer = pLayer as ESRI.ArcGIS.Carto.ICompositeLayer;

            for (int j = pGroupLayer.Count, i = 0; i < j; i++)
            {
                ESRI.ArcGIS.Carto.ILayer l = pGroupLayer.get_Layer(i);

                if (l is ESRI.ArcGIS.Carto.ICompositeLayer)
                {
                    RelationCompositeLayer(l);
                }
                else
                {
                    RelationSimpleLayer(l);
                }
            }
        }

        private void RelationSimpleLayer(ESRI.ArcGIS.Carto.ILayer pLayer)
        {
            // These casts sit outside the try. A layer that lacks relationship support throws here
            // and aborts the caller, instead of being skipped like a single failing relationship
            // is.
            ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit relationEdit = (ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit)pLayer;
            ESRI.ArcGIS.Carto.IRelationshipClassCollection relationDev = (ESRI.ArcGIS.Carto.IRelationshipClassCollection)pLayer;

            IEnumRelationshipClass enumRelationshipClass = relationDev.RelationshipClasses;
            IRelationshipClass relationshipClass = enumRelationshipClass.Next();
            while (relationshipClass != null)
            {
                try
                {
                    IMap map = ArcMap.Document.FocusMap;
                    // The stored relationship class is replaced by an in-memory one. It joins the
                    // layer's own feature class to the same-named class in the map and keeps keys,
                    // labels and cardinality. Its name is the forward label followed by the
                    // backward label.
                    relationEdit.RemoveRelationshipClass(relationshipClass);

                    IObjectClass oClass1 = ((IFeatureLayer)pLayer).FeatureClass;
                    IObjectClass oClass2 = null;

                    // A feature class also implements ITable, so for a feature-class destination
                    // both tests pass and the lookup at 460 replaces this one. The name is
                    // resolved in the focus map, so the target must already be loaded there.
                    if (relationshipClass.DestinationClass is ITable)
                        oClass2 = (IObjectClass)UiUtils.get_standalone_table(ref map, ((IDataset)relationshipClass.DestinationClass).Name);
                    if (relationshipClass.DestinationClass is IFeatureClass)
                        oClass2 = UiUtils.get_feature_class(map, ((IDataset)relationshipClass.DestinationClass).Name);

                    IMemoryRelationshipClassFactory relFactory = new MemoryRelationshipClassFactoryClass();
                    IRelationshipClass relClass = relFactory.Open(relationshipClass.ForwardPathLabel + relationshipClass.BackwardPathLabel,
                                                                  oClass1,
                                                                  relationshipClass.OriginPrimaryKey,
                                                                  oClass2,
                                                                  relationshipClass.OriginForeignKey,
                                                                  relationshipClass.ForwardPathLabel,
                                                                  relationshipClass.BackwardPathLabel,
                                                                  relationshipClass.Cardinality);

                    relationEdit.AddRelationshipClass(relClass);

                    relationshipClass = enumRelationshipClass.Next();
                }
                catch (Exception)
                {
                    relationshipClass = enumRelationshipClass.Next();
                }
            }
        }

        private void CopyRelationTable(ESRI.ArcGIS.Carto.IStandaloneTable oldTable, ESRI.ArcGIS.Carto.IStandaloneTable newTable)
        {
            ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit relationEdit = (ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit)oldTable;
            ESRI.ArcGIS.Carto.IRelationshipClassCollection relationDev = (ESRI.ArcGIS.Carto.IRelationshipClassCollection)oldTable;

            IEnumRelationshipClass enumRelationshipClass = relationDev.RelationshipClasses;
            IRelationshipClass relationshipClass = enumRelationshipClass.Next();
            while (relationshipClass != null)
            {
                try
                {
                    ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit relationEdit2 = (ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit)newTable;
                    relationEdit2.AddRelationshipClass(relationshipClass);

                    relationshipClass = enumRelationshipClass.Next();
                }
                catch (Exception)
                {
                    relationshipClass = enumRelationshipClass.Next();
                }
            }
        }

        private void RelationTable(ESRI.ArcGIS.Carto.IStandaloneTable table)
        {
            ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit relationEdit = (ESRI.ArcGIS.Carto.IRelationshipClassCollectionEdit)table;
            ESRI.ArcGIS.Carto.IRelationshipClassCollection relationDev = (ESRI.ArcGIS.Carto.IRelationshipClassCollection)table;

            IEnumRelationshipClass enumRelationshipClass = relationDev.RelationshipClasses;
            IRelationshipClass relationshipClass = enumRelationshipClass.Next();
            while (relationshipClass != null)
            {
                try
                {
                    IMap map = ArcMap.Document.FocusMap;
                    relationEdit.RemoveRelationshipClass(relationshipClass);

                    IObjectClass oClass1 = (IObjectClass)table.Table;
                    IObjectClass oClass2 = null;

                    if (relationshipClass.DestinationClass is ITable)
                        oClass2 = (IObjectClass)UiUtils.get_standalone_table(ref map, ((IDataset)relationshipClass.DestinationClass).Name);
                    if (relationshipClass.DestinationClass is IFeatureClass)
                        oClass2 = UiUtils.get_feature_class(map, ((IDataset)relationshipClass.DestinationClass).Name);

                    IMemoryRelationshipClassFactory relFactory = new MemoryRelationshipClassFactoryClass();
                    IRelationshipClass relClass = relFactory.Open(relationshipClass.ForwardPathLabel + relationshipClass.BackwardPathLabel,
                                                                  oClass1,
                                                                  relationshipClass.OriginPrimaryKey,
                                                                  oClass2,
                                                                  relationshipClass.OriginForeignKey,
                                                                  relationshipClass.ForwardPathLabel,
                                                                  relationshipClass.BackwardPathLabel,
                                                                  relationshipClass.Cardinality);

                    relationEdit.AddRelationshipClass(relClass);

                    relationshipClass = enumRelationshipClass.Next();
                }
                catch (Exception)
                {
                    relationshipClass = enumRelationshipClass.Next();
                }
            }
        }
        #endregion


        #region metodi privati

        /// <summary>
        /// Rimozione degli strati precedentemente creati
        /// </summary>
        private void RemoveStrati()
        {
            string pathStratiEdit = estensione.PropostaCorrente.WorkspaceStratiEdit;

            // Cleanup runs only when a .dbf is present. A folder holding only .shp files is left
            // as it is.
            if (Directory.GetFiles(pathStratiEdit, "*.dbf").Count() > 0)
            {
                ESRI.ArcGIS.ArcMapUI.IContentsView displayContentsView = UiUtils.GetDisplayContentsViewFromArcMap(ArcMap.Document);

                ArcMap.Document.CurrentContentsView = displayContentsView;
                
                UiUtils.DisplayStatusBarMessage(ArcMap.Application, "Rimozione dalla mappa degli strati precedenti ....");
                Utils.UtilsDBTR.RemoveDatasetByPathFromTOC(pathStratiEdit);

                // metodo di cancellazione manuale
                UiUtils.DisplayStatusBarMessage(ArcMap.Application, "Rimozione degli strati precedenti ....");
                this.CancellazioneManualeStrati(pathStratiEdit);

                IGeoProcessor2 toolbox = new GeoProcessorClass();
                toolbox.LogHistory = Settings.Default.GPLogMode;
                toolbox.AddToResults = false;

                string errori = string.Empty;
                int counter_errori = 0;
                string[] shpList = Directory.GetFiles(pathStratiEdit, "*.shp");
                foreach (string fileName in shpList)
                {
                    IVariantArray array = new VarArrayClass();
                    array.Add(fileName);
                    try
                    {
                        toolbox.Execute("Delete_management", array, null);
                    }
                    catch (Exception e)
                    {
                        counter_errori++;

                        // The counter is shared by all three phases. Only the first four failures
                        // are described and the fifth adds "....". With 7 failures the text has 4
                        // entries plus "....", and any failure makes the method throw.
                        if(counter_errori < 5)
                            errori += string.Format("Impossibile cancellare {0}: {1}\n", fileName, e.ToString());
                        else if(counter_errori == 5)
                            errori += "....";
                    }
                }

                string[] dbfList = Directory.GetFiles(pathStratiEdit, "*.dbf");
                foreach (string fileName in dbfList)
                {
                    IVariantArray array = new VarArrayClass();
                    array.Add(fileName);
                    try
                    {
                        toolbox.Execute("Delete_management", array, null);
                    }
                    catch (Exception e)
                    {
                        counter_errori++;

                        if (counter_errori < 5)
                            errori += string.Format("Impossibile cancellare {0}: {1}\n", fileName, e.ToString());
                        else if (counter_errori == 5)
                            errori += "....";
                    }
                }
                // The geoprocessor is released and a collection forced before the plain
                // File.Delete pass below, so its references are not kept alive during it.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(toolbox);

                GC.Collect();

                // Final sweep of whatever is left, except .lock files.
                foreach (string fileResiduo in Directory.GetFiles(pathStratiEdit))
                {
                    if (Path.GetExtension(fileResiduo).ToLower() != ".lock")
                    {
                        try
                        {
                            File.Delete(fileResiduo);
                        }
                        catch (Exception e)
                        {
                            counter_errori++;

                            if (counter_errori < 5)
                                errori += string.Format("Impossibile cancellare {0}: {1}\n", fileResiduo, e.ToString());
                            else if (counter_errori == 5)
                                errori += "....";
                        }
                    }
                }

                UiUtils.DisplayStatusBarMessage(ArcMap.Application, string.Empty);

                if(!string.IsNullOrEmpty(errori))
                    throw new Exception("ERRORE: Impossibile effettuare la cancellazione degli strati precedenti.\nChiudere e riaprire ArcMap per riprovare.\n\n" + errori);
            }
        }

        /// <summary>
        /// caricamento in mappa degli strati a partire dal template mxd
        /// </summary>
        private bool createAndLoadNewMxd()
        {
            IMapDocument doc = null;
            try
            {
                doc = new MapDocumentClass();
                doc.Open(System.IO.Path.Combine(Settings.Default.PathRepositoryLocale, Resources.TEMPLATE_MXD_STRATI_NAME), null);

                Type shapefileWorkspaceFactoryType = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
                IWorkspaceFactory shapefileWorkspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(shapefileWorkspaceFactoryType);

                IWorkspace2 workspace = shapefileWorkspaceFactory.OpenFromFile(estensione.PropostaCorrente.WorkspaceStratiEdit, 0) as IWorkspace2;
                IFeatureWorkspace mdbClassi = (IFeatureWorkspace)workspace;

                IMap map = doc.get_Map(0);
                int numLayers = map.LayerCount;
                ILayer[] layerList = new ILayer[numLayers];

                // Passing false enumerates only the top-level layers. Nested layers are reached
                // through manageCompositeLayer.
                IEnumLayer enumLayer = map.get_Layers(null, false);
                enumLayer.Reset();
                ILayer layer = enumLayer.Next();
                int j = 0;
                while (layer != null)
                {
                    // Group layers are always kept, even if processing empties them, because only
                    // their empty subgroups are removed. A simple layer whose processing throws is
                    // dropped from the list.
                    if (layer is ICompositeLayer)
                        manageCompositeLayer(layer, mdbClassi);
                    else
                        try
                        {
                            manageSimpleLayer(layer, mdbClassi);
                        }
                        catch (Exception)
                        {
                            layer = null;
                        }

                    if (layer != null)
                    {
                        layerList[j] = layer;
                        j++; 
                    }
                    layer = enumLayer.Next();
                }

                // Layers are added last-to-first so that, with each addition placed above the
                // previous one, the focus map keeps the template's top-to-bottom order. Take(j)
                // drops the unused slots left by discarded layers.
                IEnumerable<ILayer> reverselayerList = layerList.Take(j).Reverse();
                IEnumerator enumregolaTabs = reverselayerList.GetEnumerator();
                while (enumregolaTabs.MoveNext())
                {
                    ILayer layer2 = enumregolaTabs.Current as ILayer;
                    ArcMap.Document.FocusMap.AddLayer(layer2);
                }
                // Each template table is re-pointed at the same-named table in the shapefile
                // workspace. Its display expression and relationship classes are copied over. A
                // table that cannot be opened is silently left out.
                IStandaloneTableCollection standAloneTableCollectionClassi = ArcMap.Document.FocusMap as IStandaloneTableCollection;
                IStandaloneTableCollection standaloneTableCollection = map as IStandaloneTableCollection;
                int i = 0;
                while (i < standaloneTableCollection.StandaloneTableCount)
                {
                    try
                    {
                        // acquisizione tabella dalla struttura strati
                        IStandaloneTable tableMXD = standaloneTableCollection.get_StandaloneTable(i);
                        ITable tableClassi = mdbClassi.OpenTable(tableMXD.Name);
                        // creazione tabella clonata
                        IStandaloneTable nuova = new StandaloneTableClass();
                        nuova.Name = tableMXD.Name;
                        nuova.Table = tableClassi;
                        IDisplayString nuovaTabs = (IDisplayString)nuova;
                        nuovaTabs.ExpressionProperties.Expression = ((IDisplayString)tableMXD).ExpressionProperties.Expression;
                        nuovaTabs.ExpressionProperties.IsExpressionSimple = ((IDisplayString)tableMXD).ExpressionProperties.IsExpressionSimple;
                        //copia relazioni sulla tabella clonata
                        CopyRelationTable(tableMXD, nuova);
                        //inserimento nuova table in vecchio doc
                        standAloneTableCollectionClassi.AddStandaloneTable(nuova);
                    }
                    catch (Exception)
                    {
                    }
                    i++;
                }
                // Relationships are rebuilt only after the layers and tables are in the focus map,
                // because the destinations are looked up there by name.
                enumregolaTabs = reverselayerList.GetEnumerator();
                while (enumregolaTabs.MoveNext())
                {
                    ILayer layer2 = enumregolaTabs.Current as ILayer;
                    if (layer2 is ICompositeLayer)
                        RelationCompositeLayer(layer2);
                    else
                        RelationSimpleLayer(layer2);
                }

                //ricostruzione delle relazioni sulle tabelle in mappa
                IStandaloneTableCollection allStandAloneTableCollectionClassi = ArcMap.Document.FocusMap as IStandaloneTableCollection;
                for (int tableCount = 0; tableCount < allStandAloneTableCollectionClassi.StandaloneTableCount; tableCount++)
                {
                    IStandaloneTable ta = allStandAloneTableCollectionClassi.get_StandaloneTable(tableCount);
                    RelationTable(ta);
                }

                UiUtils.refresh_view(ArcMap.Document);
                ArcMap.Application.SaveDocument(null);
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nel caricamento dei layer in mappa", ex);
                MessageBox.Show("Attenzione: errore durante il caricamento del template.\nConsultare i log per maggiori dettagli.", "Download dati proposta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                if (doc != null)
                    doc.Close();
            }
        }

        #endregion


        // gestione allegati pregeo 

        #region allegati Pregeo

        private void AllegaPregeo(string pathAllegati)
        {
            IMap map = ArcMap.Document.FocusMap;
            ILayer pLayer = null;
            ICompositeLayer pGroupLayer = null;
            ICompositeLayer pSubGroup = null;
            IDatasetName pDatasetName = null;
            try
            {
                IEnumLayer enumLayer = map.get_Layers(null, true);
                ILayer layerr = enumLayer.Next();
                ILayer singleLayer = null;

                while (layerr != null)
                {
                    if (layerr is IGroupLayer)
                    {
                        // Only the first group whose name matches the setting is used, ignoring
                        // case, because of the break below. Its direct children whose names start
                        // with the setting must be group layers, or the cast fails and the whole
                        // method ends in the catch.
                        if (layerr.Name.ToUpper() == Settings.Default.LayerGroupPregeo.ToString().ToUpper())
                        {
                            pGroupLayer = (ICompositeLayer)layerr;
                            for (int j = 0; j < pGroupLayer.Count; j++)
                            {
                                singleLayer = pGroupLayer.get_Layer(j);
                                if (singleLayer.Name.StartsWith(Settings.Default.LayerGroupPregeo))
                                {
                                    pSubGroup = (ICompositeLayer)singleLayer;
                                    if (pSubGroup.Count > 0)
                                    {
                                        pLayer = pSubGroup.get_Layer(0);
                                        pDatasetName = (IDatasetName)((IDataLayer)pLayer).DataSourceName;
                                        string pathWorkspace = pDatasetName.WorkspaceName.PathName;
                                        // Example: with setting "G", subgroup "G - 12" reads
                                        // "12.dat" from the workspace of its first layer. It is
                                        // copied to pathAllegati as "G - 12.dat", overwriting any
                                        // existing file.
                                        string cartellaPregeo = singleLayer.Name.Replace(Settings.Default.LayerGroupPregeo + " -", "").Trim();
                                        string nomeFileDBPregeo = cartellaPregeo + ".dat";
                                        string pathFilePregeoDBCompletoSorgente = System.IO.Path.Combine(pathWorkspace, nomeFileDBPregeo);
                                        if (System.IO.File.Exists(pathFilePregeoDBCompletoSorgente))
                                        {
                                            string pathFilePregeoCompletoDestinazione = System.IO.Path.Combine(pathAllegati, singleLayer.Name + ".dat");
                                            System.IO.File.Copy(pathFilePregeoDBCompletoSorgente, pathFilePregeoCompletoDestinazione, true);
                                        }
                                        else
                                            MessageBox.Show("Impossibile trovare il file " + pathFilePregeoDBCompletoSorgente, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);


                                    }
                                }
                            }

                            break;
                        }
                    }
                    layerr = enumLayer.Next();
                }
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumLayer);
                enumLayer = null;
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore nell'aggiunta degli allegati Pregeo", e);
                MessageBox.Show("Attenzione: errore durante l'aggiunta degli allegati Pregeo.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        // aggiunta allegati atti ACI alle proposte di aggiornamento
        #region allegati ACI

        private void AllegaAtti(string pathAllegati)
        {
            IFeatureClass pFC = null;
            IFeature pFeature = null;
            IFeatureCursor pFCursor = null;
            string subAttribute1 = "IMPORT";
            string subAttribute2 = "IDProposta";
            string idProposta = String.Empty;
            bool exist = false;

            try
            {
                string pathAtti = Path.Combine(Settings.Default.PathRepositoryLocale, Resources.PATH_DATI_ACI);
                // Without the local ACI folder, no deed attachments are produced and nothing is
                // reported.
                if (!Directory.Exists(pathAtti))
                    return;

                string[] attoGDBList = Directory.GetDirectories(pathAtti, "Atto_*.gdb");
                foreach(string dir in attoGDBList)
                {
                    exist = false;
                    idProposta = String.Empty;
                    IWorkspaceFactory attoWSF = new FileGDBWorkspaceFactoryClass();
                    IWorkspace attoGdbWorkspace = null;
                    try
                    {
                        attoGdbWorkspace = (IWorkspace)attoWSF.OpenFromFile(dir, 0);
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Impossibile aprire il file geodatabase per ACI:" + dir, ex);
                        MessageBox.Show(string.Concat("ERRORE: Impossibile aprire il file geodatabase per ACI:\n",dir, "\nper aggiungere i dati agli allegati"), "Aggiunta allegati", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    attoWSF = null;
                    if (attoGdbWorkspace != null)
                    {
                        //verifica se il dato ACI è tra quelli da importare
                        IEnumDataset en = attoGdbWorkspace.get_Datasets(esriDatasetType.esriDTFeatureClass);
                        en.Reset();
                        IDataset ds = en.Next();
                        while(ds != null)
                        {
                            pFC = (IFeatureClass)ds;
                            pFCursor = pFC.Search(null, false);
                            pFeature = pFCursor.NextFeature();
                            while(pFeature != null)
                            {
                                // A gdb is exported only when some feature has IMPORT equal to
                                // "TRUE", ignoring case, and IDProposta exactly equal to the
                                // current proposal id. The first such feature ends the scan.
                                if (pFeature.get_Value(pFeature.Fields.FindField(subAttribute1)).ToString().ToUpper() == "TRUE" && pFeature.get_Value(pFeature.Fields.FindField(subAttribute2)).ToString() == estensione.PropostaCorrente.Id)
                                {
                                    exist = true;
                                    break;
                                }
                                pFeature = pFCursor.NextFeature();
                            }
                            // The cursor is released before the break, so a matching class does
                            // not leave it open.
                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pFCursor);
                            pFCursor = null;
                            if(exist)
                            {
                                break;
                            }
                            ds = en.Next();
                        }

                        if (exist)
                            EsportaAttoACI(pathAllegati, attoGdbWorkspace);
                        attoGdbWorkspace = null;
                    }
                }
                
                
            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore nell'aggiunta degli allegati sugli atti", e);
                MessageBox.Show("ATTENZIONE: errore durante l'aggiunta degli allegati sugli atti ACI.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void EsportaAttoACI(string pathAllegati, IWorkspace attoGdbWorkspace)
        {
            string wsPath = attoGdbWorkspace.PathName;
            // Example: "...\Atto_7.gdb" gives a temporary folder "ACI_Atto_7" under pathAllegati
            // and the archive "ACI_Atto_7.zip".
            string zipName = "ACI_" + wsPath.Substring(wsPath.LastIndexOf("\\") + 1).Replace(".gdb", "");
            string pathZipName = Path.Combine(pathAllegati, zipName);
            // The folder is recreated empty so the archive holds only this export. An export
            // failure propagates to AllegaAtti and leaves the folder, which the next export of the
            // same gdb removes here.
            if (Directory.Exists(pathZipName)) Directory.Delete(pathZipName, true);
            Directory.CreateDirectory(pathZipName);

            IDataset pFClassDataset = null;
            //esporto tutte le feature class
            IEnumDataset enFC = attoGdbWorkspace.get_Datasets(esriDatasetType.esriDTFeatureClass);
            if (enFC != null)
            {
                enFC.Reset();
                try
                {
                    pFClassDataset = enFC.Next();
                    while (pFClassDataset != null)
                    {
                        IFeatureClass pFClass = (IFeatureClass)pFClassDataset;
                        IGeometryDef geometryDef = UiUtils.getGeometryDefinition(pFClass);
                        UiUtils.ExportFeatureClass(pFClass, pathZipName, pFClassDataset.Name, geometryDef);
                        geometryDef = null;
                        pFClass = null;
                        pFClassDataset = enFC.Next();
                    }

                    if (enFC != null)
                    {
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enFC);
                        enFC = null;
                    }

                    pFClassDataset = null;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            //esporto tutte le tabelle
            enFC = attoGdbWorkspace.get_Datasets(esriDatasetType.esriDTTable);
            if (enFC != null)
            {
                enFC.Reset();
                try
                {
                    pFClassDataset = enFC.Next();
                    while (pFClassDataset != null)
                    {
                        UiUtils.ExportTable((ITable)pFClassDataset, pathZipName, pFClassDataset.Name);
                        pFClassDataset = enFC.Next();
                    }

                    if (enFC != null)
                    {
                        ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enFC);
                        enFC = null;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            //creo zip shp file
            CreaZipAtti(pathZipName, pathZipName + ".zip");
            Directory.Delete(pathZipName, true);
        }

        private string CreaZipAtti(string pathShp, string pathDestinazione)
        {
            // Any previous archive is deleted, so the result never mixes old entries with new
            // ones.
            if (File.Exists(pathDestinazione))
                File.Delete(pathDestinazione);

            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                // Only the top-level files are added, placed at the root of the archive with no
                // folder path.
                zip.AddFiles(Directory.GetFiles(pathShp), string.Empty);
                zip.Save(pathDestinazione);
                return pathDestinazione;
            }
        }
        
        #endregion
    }
}
