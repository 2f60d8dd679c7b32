using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using LANRATEC.DBTopo.EditorArcGIS.Properties;

namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// Funzioni legate al DB topografico: stato delle proposte nel repository locale, toolbox dell'editor,
    /// campi metadati, classi padri, rimozione di dati dalla TOC
    /// </summary>
    public static class UtilsDBTR
    {
        /// <summary>
        /// Salva lo stato della proposta (stato, descrizione, note, data di ultima modifica) nella
        /// feature class delle proposte del repository locale
        /// </summary>
        public static void updatePropostaCorrente(PropostaAggiornamento proposta)
        {
            IWorkspaceEdit wsEdit = null;
            try
            {
                string pathRepository = Path.Combine(Settings.Default.PathRepositoryLocale, Resources.REPOSITORY_MDB);
                IWorkspace repository = new AccessWorkspaceFactoryClass().OpenFromFile(pathRepository, 0);
                wsEdit = (IWorkspaceEdit)repository;
                if (!wsEdit.IsBeingEdited()) wsEdit.StartEditing(false);
                wsEdit.StartEditOperation();

                IFeatureClass proposte = ((IFeatureWorkspace)repository).OpenFeatureClass(Resources.FEATURE_CLASS_PROPOSTE);
                IFeature feature = proposte.GetFeature(proposta.ObjectID);
                proposta.DataUltimaModifica = DateTime.Now;
                feature.set_Value(feature.Fields.FindField("Stato"), (int)proposta.Stato);
                feature.set_Value(feature.Fields.FindField("Descrizione"), proposta.Descrizione);
                feature.set_Value(feature.Fields.FindField("Nota"), proposta.Note);
                feature.set_Value(feature.Fields.FindField("DataUltimaModifica"), proposta.DataUltimaModifica);
                feature.Store();

                wsEdit.StopEditOperation();
                wsEdit.StopEditing(true);
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("UtilsDBTR.updatePropostaCorrente: errore nel salvataggio dello stato della proposta {0}", proposta.Nome), ex);
                if (wsEdit != null && wsEdit.IsBeingEdited()) wsEdit.StopEditing(false);
            }
        }

        /// <summary>
        /// Aggiunge al geoprocessore la toolbox dell'editor (gli strumenti di validazione ed elaborazione)
        /// </summary>
        public static void AddEditorToolbox(IGeoProcessor2 gp)
        {
            gp.AddToolbox(Path.Combine(Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE, Resources.TOOLBOX_TOOLS_FILE));
        }

        /// <summary>
        /// Aggiunge al geoprocessore la toolbox delle azioni dell'editor
        /// </summary>
        public static void AddAzioniEditorToolbox(IGeoProcessor2 gp)
        {
            gp.AddToolbox(Path.Combine(Settings.Default.PathInstallazione, Resources.PATH_CONFIGURAZIONE, Resources.TOOLBOX_ACTIONS_FILE));
        }

        /// <summary>
        /// Vero se la classe della feature ha tutti i campi metadati delle regole di editing
        /// </summary>
        public static bool HaCampiMetadati(ref IFeature feature)
        {
            string[] campiMetadati = AddInExtension_EditorDBTopo.Settings.CampiMetadati.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            IFields campi = feature.Fields;
            return campiMetadati.Length > 0 && campiMetadati.All(c => campi.FindField(c) >= 0);
        }

        /// <summary>
        /// Classe principale di cui la classe della feature è figlia (ne eredita l'identificativo), null se non è figlia
        /// </summary>
        public static IFeatureClass GetFeatureClassPadre(ref IFeature feature)
        {
            AddInExtension_EditorDBTopo estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            string nomeClasse = UiUtils.GetNome(feature.Class);
            ClassePrincipale padre = estensione.ClassiPrincipali.FirstOrDefault(c => c.ClassiFiglie.Any(f => f.Nome == nomeClasse));
            if (padre == null) return null;
            return UiUtils.get_feature_class(((IDataset)feature.Class).Workspace, padre.Nome);
        }

        /// <summary>
        /// Toglie dalla mappa i layer e le tabelle i cui dati stanno nel workspace indicato; restituisce quanti ne ha tolti
        /// </summary>
        public static int RemoveDatasetByPathFromTOC(string path)
        {
            IMap map = ArcMap.Document.FocusMap;
            string workspace = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            Func<IDataset, bool> nelWorkspace = ds => String.Equals(Path.GetFullPath(ds.Workspace.PathName).TrimEnd(Path.DirectorySeparatorChar), workspace, StringComparison.OrdinalIgnoreCase);

            List<ILayer> layers = new List<ILayer>();
            IEnumLayer enumLayer = map.get_Layers(null, true);
            enumLayer.Reset();
            for (ILayer layer = enumLayer.Next(); layer != null; layer = enumLayer.Next())
                if (layer is IFeatureLayer && ((IFeatureLayer)layer).FeatureClass != null && nelWorkspace((IDataset)((IFeatureLayer)layer).FeatureClass))
                    layers.Add(layer);
            foreach (ILayer layer in layers)
                map.DeleteLayer(layer);

            IStandaloneTableCollection tabelle = (IStandaloneTableCollection)map;
            List<IStandaloneTable> daTogliere = new List<IStandaloneTable>();
            for (int i = 0; i < tabelle.StandaloneTableCount; i++)
                if (tabelle.get_StandaloneTable(i).Table != null && nelWorkspace((IDataset)tabelle.get_StandaloneTable(i).Table))
                    daTogliere.Add(tabelle.get_StandaloneTable(i));
            foreach (IStandaloneTable tabella in daTogliere)
                tabelle.RemoveStandaloneTable(tabella);

            ArcMap.Document.UpdateContents();
            return layers.Count + daTogliere.Count;
        }
    }
}
