/*
 * Imports a zipped reduced update proposal into the current proposal as a group of layers plus
 * standalone tables in the focus map. CaricaDatiImport drives six steps shown in a progress
 * window. VerificaArchivio checks the zip's properties file and returns the group layer name, and
 * the map is checked for a layer of that name. EstraiArchivio then unpacks the archive,
 * CaricamentoClassi opens the packed Access database and builds the styled group layer,
 * CaricaTabelle adds the database's tables, and the document is saved. Each step must pass before
 * the next one runs; a failure marks that step as an error and stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using System.IO;
using Ionic.Zip;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using System.Xml.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesGDB;
using LANRATEC.DBTopo.EditorArcGIS.Classi;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Catalog;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.DataSourcesFile;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_CaricamentoDatiImport : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        AddInExtension_EditorDBTopo estensione = null;
        public AddInButton_CaricamentoDatiImport()
        {
            estensione = FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        protected override void OnClick()
        {
            CaricaDatiImport();
        }

        private void CaricaDatiImport()
        {
            // Declared outside the try so the code after the catch can reach it; it stays null if
            // the user stops before the progress window is created.
            frmElaborazioni frm = null;
            try
            {
                // Hides the dockable window registered as AddInDock_ModificaProposta, if open,
                // before the import begins.
                UID windowID = new UIDClass();
                windowID.Value = ThisAddIn.IDs.AddInDock_ModificaProposta;
                IDockableWindow dockWindowModifica = ArcMap.DockableWindowManager.GetDockableWindow(windowID);
                if (dockWindowModifica.IsVisible())
                    dockWindowModifica.Show(false);


                // Cancelling this file choice, or the confirmation below, returns before anything
                // is written.
                OpenFileDialog of = new OpenFileDialog();
                of.Title = "Scegli una PdA ridotta";
                of.Filter = "File compressi (*.zip)|*.zip";
                of.FilterIndex = 2;
                if (of.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                string zipPath = of.FileName;

                // The zip's file name without extension names both the confirmation and the
                // extraction folder: choosing Foo.zip extracts into a Foo folder under the current
                // proposal's CartellaImport.
                string nomeProposta = Path.GetFileNameWithoutExtension(zipPath);

                if (MessageBox.Show(string.Format("Si è sicuri di voler caricare il file\n[{0}] ?", nomeProposta), "Conferma caricamento dati di import", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                    return;

                string unzipPath = Path.Combine(estensione.PropostaCorrente.CartellaImport, nomeProposta);

                // An existing folder means this zip was imported before; replacing it deletes the
                // whole folder tree first, and declining keeps the previous import untouched.
                if (Directory.Exists(unzipPath))
                {
                    if (MessageBox.Show("Questo file zip è già stato importato, si vuol rimuovere l'import precedente e sostituirlo ?", "Conferma sostituzione dati di import", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                        return;

                    // Deletion can fail while files of the previous import are still in use, which
                    // is why the message asks the user to remove the import data from the map and
                    // restart ArcMap; the import stops there.
                    try
                    {
                        Directory.Delete(unzipPath, true);
                    }
                    catch (Exception delEx)
                    {
                        UiUtils.log_error("Errore cancellazione file di import", delEx);
                        MessageBox.Show("Si è verificato un errore cancellando i precedenti file di import, verificare di aver rimosso i dati di import dalla mappa e di aver riavviato ArcMap", "Sostituzione dati di import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                frm = new frmElaborazioni("Importazione proposta ridotta");
                UiUtils.SettaFinestra(frm, ArcMap.Application);

                // The six labels map to step indices 0 to 5 in this order; each block below marks
                // its index InCorso, then Passato or Errore.
                frm.AggiungiOperazioni(new string[] {"Verifica archivio",
                "Verifica mappa",
                "Estrazione archivio",
                "Caricamento classi modificate",
                "Caricamento tabelle importate",
                "Salvataggio progetto"
                });

                frm.Show();
                System.Windows.Forms.Application.DoEvents();



                // step advances only after a step passes and the Annulla flag has been checked, so
                // a cancellation takes effect between steps, never in the middle of one.
                int step = 0;

                frm.SetStepElaborazione(step, Stato.InCorso);

                // Verifica archivio 
                string compositeLayerName = string.Empty;
                // An empty name means the archive was rejected, and VerificaArchivio has already
                // warned the user or logged the reason.
                compositeLayerName = VerificaArchivio(zipPath);
                if (compositeLayerName != string.Empty)
                {
                    frm.SetStepElaborazione(step, Stato.Passato);
                    if (frm.Annulla)
                    {
                        frm.Annullata();
                        return;
                    }
                    step++;
                    frm.SetStepElaborazione(step, Stato.InCorso);
                }
                else
                {
                    frm.SetStepElaborazione(step, Stato.Errore);
                    return;
                }


                // Verifica mappa
                if (UiUtils.get_composite_layer(ArcMap.Document.FocusMap, compositeLayerName) == null)
                {

                    frm.SetStepElaborazione(step, Stato.Passato);
                    if (frm.Annulla)
                    {
                        frm.Annullata();
                        return;
                    }
                    step++;
                    frm.SetStepElaborazione(step, Stato.InCorso);
                }
                else
                {
                    // Reached when the map already holds a group layer with the archive's proposal
                    // name, which CaricamentoClassi would otherwise add a second time; nothing has
                    // been extracted yet.
                    frm.SetStepElaborazione(step, Stato.Errore);
                    string msg = string.Format("Esiste già in mappa un Group Layer chiamato [{0}] , impossibile continuare", compositeLayerName);

                    DialogResult resIn = MessageBox.Show(msg, "Caricamento Dati di Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                    
                // Importa dati di import

                try
                {
                    // Extraction runs only after both checks pass; an entry whose path resolves
                    // outside its destination makes VerificaPercorsoEntry throw, which lands in
                    // the catch below.
                    EstraiArchivio(unzipPath, zipPath);
                    frm.SetStepElaborazione(step, Stato.Passato);
                    if (frm.Annulla)
                    {
                        frm.Annullata();
                        return;
                    }
                    step++;
                    frm.SetStepElaborazione(step, Stato.InCorso);
                }
                catch (Exception exc)
                {
                    UiUtils.log_error("Errore unzip", exc);
                    frm.SetStepElaborazione(step, Stato.Errore);
                    return;
                }

                // Caricamento classi 
                IWorkspace wks = null;
                try
                {
                    // The returned workspace is the Access database opened for the classes, and
                    // the table step reuses it; CaricamentoClassi returns null, after its own
                    // warning, when the metadata or database file is missing.
                    wks = CaricamentoClassi(unzipPath, compositeLayerName);
                    frm.SetStepElaborazione(step, Stato.Passato);
                    if (frm.Annulla)
                    {
                        frm.Annullata();
                        return;
                    }
                    step++;
                    frm.SetStepElaborazione(step, Stato.InCorso);
                }
                catch (Exception exc)
                {
                    UiUtils.log_error("Errore caricamento classi", exc);
                    frm.SetStepElaborazione(step, Stato.Errore);
                    return;
                }
                
                // Caricamento Tabelle 
                try
                {
                    CaricaTabelle(wks);
                    frm.SetStepElaborazione(step, Stato.Passato);
                    if (frm.Annulla)
                    {
                        frm.Annullata();
                        return;
                    }
                    step++;
                    frm.SetStepElaborazione(step, Stato.InCorso);
                }
                catch (Exception exc)
                {
                    UiUtils.log_error("Errore caricamento tabelle", exc);
                    frm.SetStepElaborazione(step, Stato.Errore);
                    return;
                }

				// Salvataggio progetto 
                try
                {
                    // A null path saves the map document in place, so the new group layer and
                    // tables stay in the project.
                    ArcMap.Application.SaveDocument(null);
                    UiUtils.refresh_view(ArcMap.Document);
                    
                    frm.SetStepElaborazione(step, Stato.Passato);
                }
                catch (Exception exc)
                {
                    UiUtils.log_error("Errore salvataggio", exc);
                    frm.SetStepElaborazione(step, Stato.Errore);
                    return;
                }



            }
            catch (Exception e)
            {
                UiUtils.log_error("Errore imprevisto caricamento dati di import", e);
            }
            
            // The explicit returns above skip both this Close and the completion message, so after
            // a failed step the progress window still shows it.
            if (frm != null)
                frm.Close();

            MessageBox.Show("Caricamento dati completato correttamente", "Caricamento dati di import", MessageBoxButtons.OK, MessageBoxIcon.Information);

         }

        /// <summary>
        /// Aggiunge alla mappa le tabelle presenti nel workspace
        /// </summary>
        /// <param name="workspace"></param>
        private void CaricaTabelle(IWorkspace workspace)
        {
            // Every dataset of table type in the workspace is wrapped in a new standalone table
            // and added to the focus map in enumerator order; a workspace without tables adds
            // nothing.
            IStandaloneTableCollection tableCollection = ArcMap.Document.FocusMap as IStandaloneTableCollection;

            IEnumDataset enumDataset = workspace.get_Datasets(esriDatasetType.esriDTTable);
            IDataset dataset = enumDataset.Next();
            while (dataset != null)
            {
                IStandaloneTable tbl = new StandaloneTableClass();
                tbl.Table = dataset as ITable;

                tableCollection.AddStandaloneTable(tbl);

                dataset = enumDataset.Next();
            }

            // The dataset enumerator is a COM object and is released explicitly rather than left
            // to the garbage collector.
            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumDataset);
            enumDataset = null;
            tableCollection = null;
        }

        /// <summary>
        /// Opens the database extracted from the archive and builds one feature layer for each
        /// class listed in the _classi_editate.xml metadata. All these layers go into one group
        /// layer named nomePropostaRidotta, which is added to the focus map. Returns the opened
        /// workspace, or null after a warning when the metadata file or the .mdb is missing.
        /// </summary>
        private IWorkspace CaricamentoClassi(String unzipPath, string nomePropostaRidotta)
        {
            //Carico i metadati
            FileInfo fileMetadati = new DirectoryInfo(unzipPath).GetFiles("*_classi_editate.xml").FirstOrDefault();
            // Only the first matching file in the extraction root is used; without one there is no
            // list of classes to load.
            if (fileMetadati == null)
            {
                MessageBox.Show("Il file selezionato non contiene la lista delle classi modificate, impossibile continuare", "Caricamento Dati di Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            XDocument metadata = XDocument.Load(fileMetadati.FullName);
            // carica mdb
            string mdbFolder = Path.Combine(unzipPath, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_EDIT);
            // The database is looked for in the subfolder named by the
            // PATH_PRENOTAZIONE_CLASSI_EDIT resource, and the first .mdb there is opened.
            FileInfo fileMdb = new DirectoryInfo(mdbFolder).GetFiles("*.mdb").FirstOrDefault();
            if (fileMdb == null)
            {
                MessageBox.Show("Non è stato trovato il file .MDB delle classi importate, impossibile continuare", "Caricamento Dati di Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // From here on mdbFolder holds the full path of the .mdb file itself, which is what
            // OpenFromFile receives.
            mdbFolder = fileMdb.FullName;
            Type factoryType = typeof(AccessWorkspaceFactoryClass);
            IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
            
            IWorkspace workspace = workspaceFactory.OpenFromFile(mdbFolder, 0);
            IFeatureWorkspace featureWorkspace = workspace as IFeatureWorkspace;

            // Apre il map template
            string templateMapPath = Path.Combine(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathRepositoryLocale, Resources.TEMPLATE_MXD_IMPORT);
            // The template map document, under the local repository path, only supplies renderers
            // and is closed once all layers are built.
            IMapDocument templateDocument = new MapDocumentClass();
            templateDocument.Open(templateMapPath, null);
            IMap templateMap = templateDocument.get_Map(0);

            // All imported layers go into this one group, which is added to the map after the
            // loop, so the map gains a single new entry.
            IGroupLayer groupLayer = new GroupLayerClass();
            groupLayer.Name = nomePropostaRidotta;

            // Each <string> element in the metadata names one feature class in the database.
            foreach (XElement x in metadata.Descendants("string"))
            {
                // x element metadata del nome originale della classe ovvero :
                // <string>DBPROP_LUG_Edificato_tab_1011_MON_PROV</string>
                
                string nome = x.Value
                    .Replace(Resources.SUFFISSO_CLASSI_RINOMINATE, "")
                    .Replace(Resources.SUFFISSO_CLASSI_CANCELLAZIONE, "");
                
                // The class is opened by the raw metadata value. nome, stripped of the
                // SUFFISSO_CLASSI_RINOMINATE and SUFFISSO_CLASSI_CANCELLAZIONE texts, is used for
                // the label and to match layers already in the map. A value ending in one of those
                // suffixes therefore opens that exact class but is named without the suffix.
                IFeatureClass fc = featureWorkspace.OpenFeatureClass(x.Value);

                // carico layer del template per tipo a partire dalla FC : linee puntie aree 
                // - con i dati presenti in mdb di proposta ridotta
                IFeatureLayer templateLayer = GetLayerByType(templateMap, fc.ShapeType);

                // DA QUI PARTE LA COPIA DEL LAYER TEMPLATE A FEATURE LAYER E AGGIUGNO ALLA MAPPA
                IFeatureLayer featureLayer = new FeatureLayerClass();

                // The template renderer is copied through ObjectCopy, so the new layer has its own
                // renderer that does not depend on the template document closed after the loop.
                IObjectCopy copiaObject = new ObjectCopyClass();
                ((IGeoFeatureLayer)featureLayer).Renderer = copiaObject.Copy(((IGeoFeatureLayer)templateLayer).Renderer) as IFeatureRenderer;

                // qui mette un feature layer con nome "PROPOSTA_RIDOTTA/nome_classe (IMPORT)"
                // ovvero qui ha DBPROP_LUG_Edificato_tab_1011_MON_PROV (IMPORT)
                featureLayer.Name = nome + " (IMPORT)";
                featureLayer.FeatureClass = fc;
                
                // verifico se quello specifico layer e' anche tra i layer in editing 
                
                IFeatureLayer layerEdit = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, nome);
                // When the map already has a layer under the same class name, the import layer
                // takes that layer's display name plus " (IMPORT)" and its display expression, so
                // imported features are described like the edited ones; otherwise the name built
                // from nome stays.
                if (layerEdit != null)
                {
                    featureLayer.Name = layerEdit.Name + " (IMPORT)";

                    //Adeguo l'espressione
                    IDisplayString displayFeatureLayer = featureLayer as IDisplayString;
                    IDisplayString displayLayerEdit = layerEdit as IDisplayString;

                    displayFeatureLayer.ExpressionProperties.Expression = displayLayerEdit.ExpressionProperties.Expression;
                    displayFeatureLayer.ExpressionProperties.IsExpressionSimple = displayLayerEdit.ExpressionProperties.IsExpressionSimple;
                    

                }

                groupLayer.Add(featureLayer);
            }
            ArcMap.Document.FocusMap.AddLayer(groupLayer) ;

            templateMap = null;
            templateDocument.Close();
            templateDocument = null;

            return workspace;
        }

        /// <summary>
        /// Creates the extraction folder, then extracts every entry, overwriting existing files.
        /// Entries whose path starts with the PATH_ALLEGATI resource, compared case-insensitively,
        /// go to the current proposal's CartellaPrincipale; all others go to unzipPath.
        /// </summary>
        private void EstraiArchivio(string unzipPath, string zipPath)
        {

            Directory.CreateDirectory(unzipPath);

            using (ZipFile zipIn = ZipFile.Read(zipPath))
            {
                // gli allegati vengono estratti nella cartella principale della proposta
                foreach (ZipEntry e in zipIn)
                {
                    if (!e.FileName.ToLower().StartsWith(Resources.PATH_ALLEGATI.ToLower()))
                    {
                        // Each entry's target is checked before it is extracted, so an invalid
                        // path throws before that entry writes anything; entries already extracted
                        // stay on disk.
                        VerificaPercorsoEntry(e, unzipPath);
                        e.Extract(unzipPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                    else
                    {
                        VerificaPercorsoEntry(e, estensione.PropostaCorrente.CartellaPrincipale);
                        e.Extract(estensione.PropostaCorrente.CartellaPrincipale, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }

        }

        /// <summary>
        /// Throws if an entry's name would resolve outside cartellaDestinazione. With base C:\imp\,
        /// the entry ../x.txt becomes C:\x.txt, which lacks the base prefix and throws; the entry
        /// a/b.txt becomes C:\imp\a\b.txt and passes.
        /// </summary>
        private static void VerificaPercorsoEntry(ZipEntry entry, string cartellaDestinazione)
        {
            string cartellaBase = Path.GetFullPath(string.IsNullOrEmpty(cartellaDestinazione) ? "." : cartellaDestinazione);
            // The trailing separator stops a sibling such as C:\imp2 from passing the prefix test
            // against C:\imp.
            if (!cartellaBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                cartellaBase += Path.DirectorySeparatorChar;

            // Leading slashes are trimmed so that a rooted entry name is combined under the base,
            // because Path.Combine would otherwise return the rooted name alone.
            string destinazione = Path.GetFullPath(Path.Combine(cartellaBase, entry.FileName.TrimStart('/', '\\')));
            if (!destinazione.StartsWith(cartellaBase, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(string.Format("Percorso non valido nell'archivio: {0}", entry.FileName));
        }

        /// <summary>
        /// Returns the value of the Nome element in the archive's properties file when its Ridotta
        /// flag is true and its Id equals the current proposal's Id. Otherwise it returns an empty
        /// string, after a warning or a logged exception.
        /// </summary>
        private string VerificaArchivio(string zipPath)
        {
            string ret = string.Empty;
            try
            {
                //Verifico che il file .zip sia una proposta ridotta valida
                using (MemoryStream ms = new MemoryStream())
                {
                    using (ZipFile zipIn = ZipFile.Read(zipPath))
                    {
                        // SingleOrDefault throws if more than one entry ends with the same suffix;
                        // the catch below logs that, and the result is empty.
                        ZipEntry proposteXml = zipIn.SingleOrDefault(e => e.FileName.EndsWith("_classi_editate.xml"));
                        if (proposteXml == null)
                        {
                            MessageBox.Show("Il file selezionato non contiene la lista delle classi modificate, impossibile continuare", "Caricamento Dati di Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return string.Empty;
                        }

                        ZipEntry propertiesXml = zipIn.SingleOrDefault(e => e.FileName.EndsWith("_properties.xml"));
                        if (propertiesXml == null)
                        {
                            MessageBox.Show("Il file selezionato non contiene il file delle proprietà, impossibile continuare", "Caricamento Dati di Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return string.Empty;
                        }

                        // The properties entry is extracted into memory and parsed after the zip
                        // is closed.
                        propertiesXml.Extract(ms);
                    }

                    byte[] byteArray = ms.ToArray();

                    // rimuove l'eventuale BOM UTF-8
                    string xmlString = Encoding.UTF8.GetString(byteArray);
                    // Decoding keeps a leading byte-order mark as a character, so it is stripped
                    // by comparing against the decoded preamble before XDocument.Parse sees the
                    // text.
                    string byteOrderMarkUtf8 = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
                    if (xmlString.StartsWith(byteOrderMarkUtf8))
                    {
                        xmlString = xmlString.Remove(0, byteOrderMarkUtf8.Length);
                    }

                    XDocument propertiesXDoc = XDocument.Parse(xmlString);

                    // verifico sia una proposta ridotta
                    XElement ridotta = propertiesXDoc.Descendants("Ridotta").FirstOrDefault();
                    // The Ridotta value is compared in lower case, so True and TRUE are both
                    // accepted.
                    if (ridotta.Value.ToLower() != "true")
                    {
                        MessageBox.Show("Il file selezionato non contiene una Proposta di Aggiornamento Ridotta, impossibile continuare", "Caricamento Dati di Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return string.Empty;
                    }

                    // verifico che l'id della proposta sia lo stesso di quella corrente
                    XElement idProposta = propertiesXDoc.Descendants("Id").FirstOrDefault();
                    // The Id must match the current proposal's Id exactly, case included.
                    if (idProposta.Value != estensione.PropostaCorrente.Id)
                    {
                        MessageBox.Show("ATTENZIONE: l'ID della proposta corrente non corrisponde con quello del file zip selezionato, impossibile continuare", "Caricamento Dati di Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return string.Empty;
                    }

                    // A missing Nome element leaves ret empty, which the caller treats as a failed
                    // check.
                    XElement xProposta = propertiesXDoc.Descendants("Nome").FirstOrDefault();
                    if (xProposta != null)
                        ret = xProposta.Value;
                    

                }
            }
            catch (Exception exc)
            {
                UiUtils.log_error("Errore di verifica archivio", exc);
            }
            return ret;
        }

        /// <summary>
        /// Maps a class's geometry type to the template layer whose renderer it borrows: polyline
        /// and line to Linee, point to Punti, polygon to Aree. Any other type, such as multipoint,
        /// returns null.
        /// </summary>
        private IFeatureLayer GetLayerByType(IMap templateMap, esriGeometryType esriGeometryType)
        {
            switch (esriGeometryType)
            {
                case esriGeometryType.esriGeometryPolyline:
                case esriGeometryType.esriGeometryLine:
                    return UiUtils.get_feature_layer_by_name(templateMap, "Linee", false);
                case esriGeometryType.esriGeometryPoint:
                    return UiUtils.get_feature_layer_by_name(templateMap, "Punti", false);
                case esriGeometryType.esriGeometryPolygon:
                    return UiUtils.get_feature_layer_by_name(templateMap, "Aree", false);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Enabled only when the extension is enabled, no edit session is open, and a current
        /// proposal exists that is not Chiusa and is not itself Ridotta; with no current proposal,
        /// propostaInCorso is false and the button is disabled.
        /// </summary>
        protected override void OnUpdate()
        {
            bool enabilitato = estensione.State == ExtensionState.Enabled;
            bool notEditing = ArcMap.Editor.EditState == esriEditState.esriStateNotEditing;
            bool propostaInCorso = estensione.PropostaCorrente != null && !(estensione.PropostaCorrente.Stato == Utils.StatoProposta.Chiusa);
            bool propostaRidotta = estensione.PropostaCorrente != null ? estensione.PropostaCorrente.Ridotta : false;

            Enabled = enabilitato && notEditing && propostaInCorso && !propostaRidotta;
        }
    }
}
