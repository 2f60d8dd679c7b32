using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Funzioni di utilità dell'add-in: mappa e TOC, domini, selezione e vista, finestre, geometrie, esportazione
    /// </summary>
    public static partial class UiUtils
    {
        #region Mappa e TOC

        /// <summary>
        /// Tutti i layer della mappa, anche quelli dentro i gruppi
        /// </summary>
        private static IEnumerable<ILayer> Layers(IMap map)
        {
            IEnumLayer enumLayer = map.get_Layers(null, true);
            enumLayer.Reset();
            for (ILayer layer = enumLayer.Next(); layer != null; layer = enumLayer.Next())
                yield return layer;
        }

        /// <summary>
        /// Tutti i layer del gruppo, anche quelli dei sottogruppi
        /// </summary>
        private static IEnumerable<ILayer> Layers(ICompositeLayer gruppo)
        {
            for (int i = 0; i < gruppo.Count; i++)
            {
                ILayer layer = gruppo.get_Layer(i);
                yield return layer;
                if (layer is ICompositeLayer)
                    foreach (ILayer figlio in Layers((ICompositeLayer)layer))
                        yield return figlio;
            }
        }

        private static IEnumerable<IFeatureLayer> FeatureLayers(IEnumerable<ILayer> layers)
        {
            return layers.OfType<IFeatureLayer>().Where(l => l.FeatureClass != null);
        }

        private static IEnumerable<IStandaloneTable> StandaloneTables(IMap map)
        {
            IStandaloneTableCollection tabelle = (IStandaloneTableCollection)map;
            for (int i = 0; i < tabelle.StandaloneTableCount; i++)
                yield return tabelle.get_StandaloneTable(i);
        }

        /// <summary>
        /// Nome della classe (o tabella) senza l'eventuale prefisso del proprietario
        /// </summary>
        public static string GetNome(this IClass classe)
        {
            string nome = ((IDataset)classe).Name;
            return nome.Substring(nome.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Feature class della mappa con il nome indicato, null se nessun layer la mostra
        /// </summary>
        public static IFeatureClass get_feature_class(IMap map, string nome)
        {
            IFeatureLayer layer = get_feature_layer(map, nome);
            return layer != null ? layer.FeatureClass : null;
        }

        /// <summary>
        /// Feature class del workspace con il nome indicato, null se non esiste
        /// </summary>
        public static IFeatureClass get_feature_class(IWorkspace workspace, string nome)
        {
            try
            {
                return ((IFeatureWorkspace)workspace).OpenFeatureClass(nome);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Feature class di una MDB, null se non esiste
        /// </summary>
        public static IFeatureClass get_feature_class_from_Mdb(string pathMdb, string nome)
        {
            IWorkspace workspace = new AccessWorkspaceFactoryClass().OpenFromFile(pathMdb, 0);
            return get_feature_class(workspace, nome);
        }

        public static IFeature get_feature(int oid, IFeatureClass featureClass)
        {
            return featureClass.GetFeature(oid);
        }

        /// <summary>
        /// Tabella del workspace con il nome indicato, null se non esiste
        /// </summary>
        public static ITable get_standalone_table(IWorkspace workspace, string nome)
        {
            try
            {
                return ((IFeatureWorkspace)workspace).OpenTable(nome);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Tabella della mappa con il nome indicato, null se non c'è
        /// </summary>
        public static ITable get_standalone_table(ref IMap map, string nome)
        {
            IStandaloneTable tabella = StandaloneTables(map).FirstOrDefault(t => t.Table != null && GetNome(t.Table) == nome);
            return tabella != null ? tabella.Table : null;
        }

        /// <summary>
        /// Tabella della mappa con il nome indicato e appartenente al workspace indicato
        /// </summary>
        public static IStandaloneTable get_standalone_table(IMap map, IWorkspace workspace, string nome)
        {
            return StandaloneTables(map).FirstOrDefault(t => t.Table != null && GetNome(t.Table) == nome
                                                             && ((IDataset)t.Table).Workspace.PathName == workspace.PathName);
        }

        public static List<IStandaloneTable> get_all_standalone_table(IMap map)
        {
            return StandaloneTables(map).ToList();
        }

        /// <summary>
        /// Tabelle della mappa appartenenti al workspace indicato
        /// </summary>
        public static List<IStandaloneTable> get_all_standalone_table(IMap map, IWorkspace workspace)
        {
            return StandaloneTables(map).Where(t => t.Table != null && ((IDataset)t.Table).Workspace.PathName == workspace.PathName).ToList();
        }

        /// <summary>
        /// Primo layer della mappa che mostra la feature class con il nome indicato
        /// </summary>
        public static IFeatureLayer get_feature_layer(IMap map, string nome)
        {
            return FeatureLayers(Layers(map)).FirstOrDefault(l => GetNome(l.FeatureClass) == nome);
        }

        /// <summary>
        /// Primo layer del gruppo che mostra la feature class con il nome indicato (nome vuoto: il primo layer)
        /// </summary>
        public static IFeatureLayer get_feature_layer(string nome, ICompositeLayer gruppo)
        {
            return FeatureLayers(Layers(gruppo)).FirstOrDefault(l => nome == String.Empty || GetNome(l.FeatureClass) == nome);
        }

        /// <summary>
        /// Layer della mappa con il nome (di layer) indicato; con soloVisibili solo se visibile
        /// </summary>
        public static IFeatureLayer get_feature_layer_by_name(IMap map, string nomeLayer, bool soloVisibili)
        {
            return FeatureLayers(Layers(map)).FirstOrDefault(l => l.Name == nomeLayer && (!soloVisibili || l.Visible));
        }

        /// <summary>
        /// Layer della mappa la cui feature class termina con il filtro (filtro vuoto: tutti)
        /// </summary>
        public static List<IFeatureLayer> get_all_feature_layer(IMap map, string filtro)
        {
            return FeatureLayers(Layers(map)).Where(l => GetNome(l.FeatureClass).EndsWith(filtro)).ToList();
        }

        public static List<IFeatureLayer> get_all_feature_layer(ICompositeLayer gruppo, string filtro)
        {
            return FeatureLayers(Layers(gruppo)).Where(l => GetNome(l.FeatureClass).EndsWith(filtro)).ToList();
        }

        public static List<IFeatureLayer> get_all_visible_feature_layer(IMap map, string filtro)
        {
            return get_all_feature_layer(map, filtro).Where(l => l.Visible).ToList();
        }

        /// <summary>
        /// Primo layer visibile della mappa che mostra la feature class indicata, altrimenti il primo che la mostra
        /// </summary>
        public static IFeatureLayer get_visible_feature_layer(IMap map, string nome)
        {
            List<IFeatureLayer> layers = FeatureLayers(Layers(map)).Where(l => GetNome(l.FeatureClass) == nome).ToList();
            return layers.FirstOrDefault(l => l.Visible) ?? layers.FirstOrDefault();
        }

        public static IFeatureLayer get_visible_feature_layer(string nome, ICompositeLayer gruppo)
        {
            List<IFeatureLayer> layers = FeatureLayers(Layers(gruppo)).Where(l => GetNome(l.FeatureClass) == nome).ToList();
            return layers.FirstOrDefault(l => l.Visible) ?? layers.FirstOrDefault();
        }

        /// <summary>
        /// Gruppo di layer della mappa con il nome indicato, null se non c'è
        /// </summary>
        public static ICompositeLayer get_composite_layer(IMap map, string nome)
        {
            return Layers(map).OfType<ICompositeLayer>().FirstOrDefault(l => ((ILayer)l).Name == nome);
        }

        /// <summary>
        /// Workspace dei dati caricati in mappa (layer e tabelle), ciascuno una volta
        /// </summary>
        public static List<IWorkspace> cerca_workspace(IMap map)
        {
            IEnumerable<IDataset> dataset = FeatureLayers(Layers(map)).Select(l => (IDataset)l.FeatureClass)
                                            .Concat(StandaloneTables(map).Where(t => t.Table != null).Select(t => (IDataset)t.Table));
            List<IWorkspace> workspaces = new List<IWorkspace>();
            foreach (IDataset ds in dataset)
                if (!workspaces.Any(w => w.PathName == ds.Workspace.PathName))
                    workspaces.Add(ds.Workspace);
            return workspaces;
        }

        public static IContentsView GetDisplayContentsViewFromArcMap(IMxDocument documento)
        {
            return ContentsView(documento, "Display");
        }

        public static IContentsView GetSourceContentsViewFromArcMap(IMxDocument documento)
        {
            return ContentsView(documento, "Source");
        }

        private static IContentsView ContentsView(IMxDocument documento, string nome)
        {
            for (int i = 0; i < documento.ContentsViewCount; i++)
                if (documento.get_ContentsView(i).Name == nome)
                    return documento.get_ContentsView(i);
            return null;
        }

        /// <summary>
        /// Tabella selezionata nella TOC, null se l'elemento selezionato non è una tabella
        /// </summary>
        public static ITable GetSelectedTableInContentsView(IContentsView contentsView)
        {
            IStandaloneTable tabella = contentsView.SelectedItem as IStandaloneTable;
            return tabella != null ? tabella.Table : null;
        }

        #endregion

        #region Domini e campi

        /// <summary>
        /// Descrizione del codice nel dominio; senza dominio codificato, o codice assente, il codice stesso
        /// </summary>
        public static string get_domain_text(IDomain dominio, string codice)
        {
            ICodedValueDomain codificato = dominio as ICodedValueDomain;
            if (codificato != null)
                for (int i = 0; i < codificato.CodeCount; i++)
                    if (Convert.ToString(codificato.get_Value(i), CultureInfo.InvariantCulture) == codice)
                        return codificato.get_Name(i);
            return codice;
        }

        /// <summary>
        /// Codice della descrizione nel dominio; senza dominio codificato, o descrizione assente, il testo stesso
        /// </summary>
        public static string get_domain_value(IDomain dominio, string descrizione)
        {
            ICodedValueDomain codificato = dominio as ICodedValueDomain;
            if (codificato != null)
                for (int i = 0; i < codificato.CodeCount; i++)
                    if (codificato.get_Name(i) == descrizione)
                        return Convert.ToString(codificato.get_Value(i), CultureInfo.InvariantCulture);
            return descrizione;
        }

        /// <summary>
        /// Tipo .NET dei valori di un campo (per le celle delle griglie)
        /// </summary>
        public static Type get_value_type_by_field(esriFieldType tipo)
        {
            switch (tipo)
            {
                case esriFieldType.esriFieldTypeSmallInteger: return typeof(short);
                case esriFieldType.esriFieldTypeInteger:
                case esriFieldType.esriFieldTypeOID: return typeof(int);
                case esriFieldType.esriFieldTypeSingle: return typeof(float);
                case esriFieldType.esriFieldTypeDouble: return typeof(double);
                case esriFieldType.esriFieldTypeDate: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Copia nella riga di destinazione i valori dei campi con lo stesso nome (e la geometria tra feature)
        /// </summary>
        public static void copia_valori_2(IRow origine, IRow destinazione)
        {
            for (int i = 0; i < destinazione.Fields.FieldCount; i++)
            {
                IField campo = destinazione.Fields.get_Field(i);
                if (campo.Type == esriFieldType.esriFieldTypeOID) continue;
                if (campo.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    if (origine is IFeature && destinazione is IFeature && ((IFeature)origine).Shape != null)
                        ((IFeature)destinazione).Shape = ((IFeature)origine).ShapeCopy;
                    continue;
                }
                int indice = origine.Fields.FindField(campo.Name);
                if (indice >= 0)
                    destinazione.set_Value(i, origine.get_Value(indice));
            }
        }

        /// <summary>
        /// Valore del campo convertito nel tipo richiesto; null del database dà il default del tipo
        /// </summary>
        public static T getValue<T>(this IRow riga, string campo)
        {
            int indice = riga.Fields.FindField(campo);
            if (indice < 0) throw new ArgumentException("Campo " + campo + " non trovato");
            object valore = riga.get_Value(indice);
            if (valore == null || valore is DBNull) return default(T);
            if (valore is T) return (T)valore;
            Type tipo = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(valore, tipo, CultureInfo.InvariantCulture);
        }

        public static void setValue(this IRow riga, string campo, object valore)
        {
            int indice = riga.Fields.FindField(campo);
            if (indice < 0) throw new ArgumentException("Campo " + campo + " non trovato");
            riga.set_Value(indice, valore ?? DBNull.Value);
        }

        #endregion

        #region Selezione e vista

        /// <summary>
        /// Feature della classe che intersecano la geometria (es. il buffer di un clic)
        /// </summary>
        public static IEnumerable<IFeature> ListaFeatureNelPunto(this IFeatureClass featureClass, IGeometry geometria)
        {
            ISpatialFilter filtro = new SpatialFilterClass();
            filtro.Geometry = geometria;
            filtro.GeometryField = featureClass.ShapeFieldName;
            filtro.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
            return featureClass.SearchIter(filtro, false);
        }

        public static List<IFeature> list_selected_features(this IFeatureClass featureClass, IFeatureSelection selezione)
        {
            List<IFeature> features = new List<IFeature>();
            IEnumIDs ids = selezione.SelectionSet.IDs;
            ids.Reset();
            for (int id = ids.Next(); id != -1; id = ids.Next())
                features.Add(featureClass.GetFeature(id));
            return features;
        }

        public static IEnumerable<IRow> list_selected_rows(this ITable tabella, ITableSelection selezione)
        {
            List<IRow> righe = new List<IRow>();
            IEnumIDs ids = selezione.SelectionSet.IDs;
            ids.Reset();
            for (int id = ids.Next(); id != -1; id = ids.Next())
                righe.Add(tabella.GetRow(id));
            return righe;
        }

        public static List<IFeature> ToList(this IEnumFeature features)
        {
            List<IFeature> lista = new List<IFeature>();
            features.Reset();
            for (IFeature feature = features.Next(); feature != null; feature = features.Next())
                lista.Add(feature);
            return lista;
        }

        public static void clear_selection(IMxDocument documento)
        {
            clear_selection(documento.FocusMap);
        }

        /// <summary>
        /// Deseleziona le feature e le righe delle tabelle della mappa
        /// </summary>
        public static void clear_selection(IMap map)
        {
            map.ClearSelection();
            foreach (IStandaloneTable tabella in StandaloneTables(map))
                if (tabella is ITableSelection)
                    ((ITableSelection)tabella).Clear();
            refresh_selection(map);
        }

        public static void refresh_selection(IMap map)
        {
            ((IActiveView)map).PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, null);
        }

        public static void refresh_view(IMxDocument documento)
        {
            documento.ActiveView.Refresh();
        }

        /// <summary>
        /// Sospende (true) o riprende (false) il disegno della mappa durante le elaborazioni
        /// </summary>
        public static void freeze_map(bool blocca)
        {
            ArcMap.Document.FocusMap.DelayDrawing(blocca);
        }

        public static void zoom(ref IFeature feature, ref IHookActions azioni)
        {
            azioni.DoAction(feature.Shape, esriHookActions.esriHookActionsZoom);
        }

        public static void localizza(ref IFeature feature, ref IHookActions azioni)
        {
            azioni.DoAction(feature.Shape, esriHookActions.esriHookActionsFlash);
        }

        public static void FlashFeature(ref IFeature feature)
        {
            IHookHelper hookHelper = new HookHelperClass();
            hookHelper.Hook = ArcMap.Application;
            ((IHookActions)hookHelper).DoAction(feature.Shape, esriHookActions.esriHookActionsFlash);
        }

        public static void zoom_to_feature(IMxDocument documento, IFeature feature)
        {
            IHookHelper hookHelper = new HookHelperClass();
            hookHelper.Hook = documento.Parent;
            ((IHookActions)hookHelper).DoAction(feature.Shape, esriHookActions.esriHookActionsZoom);
        }

        #endregion

        #region Finestre, avanzamento e barra di stato

        /// <summary>
        /// Finestra principale di ArcMap, come proprietaria delle finestre dell'add-in
        /// </summary>
        public static IWin32Window ArcMapWindow
        {
            get { return new FinestraArcMap(ArcMap.Application.hWnd); }
        }

        private class FinestraArcMap : IWin32Window
        {
            public FinestraArcMap(int hWnd) { Handle = new IntPtr(hWnd); }
            public IntPtr Handle { get; private set; }
        }

        /// <summary>
        /// Prepara una finestra dell'add-in: centrata su ArcMap, fuori dalla barra delle applicazioni, in italiano
        /// </summary>
        public static void SettaFinestra(this Form finestra, IApplication applicazione)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
            finestra.ShowInTaskbar = false;
            Form arcMap = Control.FromHandle(new IntPtr(applicazione.hWnd)) as Form;
            if (arcMap != null)
            {
                finestra.StartPosition = FormStartPosition.Manual;
                finestra.Location = new System.Drawing.Point(arcMap.Left + Math.Max(0, (arcMap.Width - finestra.Width) / 2),
                                                             arcMap.Top + Math.Max(0, (arcMap.Height - finestra.Height) / 2));
            }
            else
                finestra.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Chiede un valore all'utente; con OK il valore è aggiornato
        /// </summary>
        public static DialogResult InputDialog(IApplication applicazione, string titolo, string messaggio, ref string valore)
        {
            using (Form finestra = new Form())
            {
                Label etichetta = new Label() { Text = messaggio, AutoSize = true, Location = new System.Drawing.Point(10, 10) };
                TextBox testo = new TextBox() { Text = valore, Location = new System.Drawing.Point(10, 40), Width = 280 };
                Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(130, 75) };
                Button annulla = new Button() { Text = "Annulla", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(215, 75) };
                finestra.Text = titolo;
                finestra.ClientSize = new System.Drawing.Size(300, 110);
                finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                finestra.MinimizeBox = false;
                finestra.MaximizeBox = false;
                finestra.Controls.AddRange(new Control[] { etichetta, testo, ok, annulla });
                finestra.AcceptButton = ok;
                finestra.CancelButton = annulla;
                finestra.SettaFinestra(applicazione);
                DialogResult risultato = finestra.ShowDialog(ArcMapWindow);
                if (risultato == DialogResult.OK)
                    valore = testo.Text;
                return risultato;
            }
        }

        /// <summary>
        /// Mostra la barra di avanzamento di ArcMap con il numero di passi e il messaggio indicati
        /// </summary>
        public static void setProgress(IApplication applicazione, int passi, string messaggio)
        {
            IStepProgressor avanzamento = applicazione.StatusBar.ProgressBar;
            avanzamento.MinRange = 0;
            avanzamento.MaxRange = passi;
            avanzamento.StepValue = 1;
            avanzamento.Position = 0;
            avanzamento.Message = messaggio;
            avanzamento.Show();
        }

        public static void stepProgress(IApplication applicazione)
        {
            applicazione.StatusBar.ProgressBar.Step();
        }

        public static void hideProgress(IApplication applicazione)
        {
            applicazione.StatusBar.ProgressBar.Hide();
        }

        public static void DisplayStatusBarMessage(IApplication applicazione, string messaggio)
        {
            applicazione.StatusBar.set_Message(0, messaggio);
        }

        #endregion

        #region Servizi web

        /// <summary>
        /// Imposta sul client del servizio il proxy di sistema, con le credenziali dell'utente
        /// </summary>
        public static void setServiceProxy(SoapHttpClientProtocol servizio)
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            servizio.Proxy = proxy;
        }

        #endregion
    }
}
