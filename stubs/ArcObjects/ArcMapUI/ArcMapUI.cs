// Stand-in of ArcObjects' ArcMapUI: ArcMap's application and document (their maps, contents view,
// document events, map documents opened and saved), and table windows. A host (stubs/ArcMap) makes
// one Applicazione and shows it; without a host it works all the same, nothing shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace ESRI.ArcGIS.ArcMapUI
{
    public enum esriTableSelectionActions { esriSelectionActionNone = 0, esriSelectionActionZoomToSelectedRows = 1 }

    public interface IMxApplication { }

    public interface IContentsView
    {
        string Name { get; }
        object ContextItem { get; set; }
        object SelectedItem { get; set; }
        void AddToSelectedItems(object item);
        void RemoveFromSelectedItems(object item);
    }

    public interface IMxDocument
    {
        IMap FocusMap { get; set; }
        IActiveView ActiveView { get; set; }
        IActiveView ActivatedView { get; }
        int ContentsViewCount { get; }
        IContentsView get_ContentsView(int Index);
        IContentsView CurrentContentsView { get; set; }
        ILayer SelectedLayer { get; }
        double SearchTolerance { get; }
        bool RelativePaths { get; set; }
        void UpdateContents();
    }

    public delegate void IDocumentEvents_NewDocumentEventHandler();
    public delegate void IDocumentEvents_OpenDocumentEventHandler();

    public interface IDocumentEvents_Event
    {
        event IDocumentEvents_NewDocumentEventHandler NewDocument;
        event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
    }

    public interface ITableWindow
    {
        IApplication Application { get; set; }
        ILayer Layer { get; set; }
        bool ShowSelected { get; set; }
        bool IsVisible { get; }
        void Show(bool Visible);
    }

    public interface ITableWindow2 : ITableWindow
    {
        ITableWindow FindViaLayer(ILayer Layer);
        esriTableSelectionActions TableSelectionAction { get; set; }
        bool ShowAliasNamesInColumnHeadings { get; set; }
    }

    /// <summary>A layer's attribute table window: the application lists the open ones and its host shows them.</summary>
    public class TableWindowClass : ITableWindow2
    {
        public IApplication Application { get; set; }
        public ILayer Layer { get; set; }
        public bool ShowSelected { get; set; }
        public esriTableSelectionActions TableSelectionAction { get; set; }
        public bool ShowAliasNamesInColumnHeadings { get; set; }
        public bool IsVisible { get; private set; }
        Applicazione App => Application as Applicazione ?? throw new NotSupportedException("ITableWindow with no ArcMap application");

        public ITableWindow FindViaLayer(ILayer Layer) => App.Tabelle.FirstOrDefault(t => t.Layer == Layer);

        public void Show(bool Visible)
        {
            IsVisible = Visible;
            App.MostraTabella(this);
        }
    }

    /// <summary>The table of contents: the items selected in it, and the item a context menu acts on.</summary>
    internal class VistaContenuti : IContentsView
    {
        internal readonly List<object> Selezionati = new List<object>();
        internal event Action Cambiata;
        public string Name => "Display";
        public object ContextItem { get; set; }

        public object SelectedItem
        {
            get { return Selezionati.Count == 0 ? null : Selezionati.Count == 1 ? Selezionati[0] : new ArrayClass(); }
            set { Selezionati.Clear(); if (value != null) Selezionati.Add(value); Cambiata?.Invoke(); }
        }

        public void AddToSelectedItems(object item) { if (!Selezionati.Contains(item)) Selezionati.Add(item); Cambiata?.Invoke(); }
        public void RemoveFromSelectedItems(object item) { Selezionati.Remove(item); Cambiata?.Invoke(); }
    }

    /// <summary>ArcMap's document: its maps (one, the focus map), the file it was opened from or saved to.</summary>
    internal class Documento : IMxDocument, IDocument, IDocumentEvents_Event
    {
        readonly Applicazione app;
        internal readonly List<Mappa> Mappe = new List<Mappa>();
        internal readonly VistaContenuti Contenuti = new VistaContenuti();
        internal string Percorso;
        internal const int TolleranzaPixel = 3;

        public event IDocumentEvents_NewDocumentEventHandler NewDocument;
        public event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
        /// <summary>For the host: the document's maps, contents or view changed.</summary>
        internal event Action Cambiato;

        internal Documento(Applicazione app)
        {
            this.app = app;
            Contenuti.Cambiata += () => Cambiato?.Invoke();
            // ArcMap tells a map's SelectionChanged for every change of its layers' selection, a deleted feature's too
            FeatureLayerClass.SelezioneModificata += s => Mappe.ForEach(m => m.SelezioneDi(s));
            Geodatabase.Workspace.Cancellazione += r => Mappe.ForEach(m => m.Cancellata(r));
            Sostituisci(new List<Mappa> { new Mappa() }, null, false);
        }

        Mappa focus;

        public IMap FocusMap
        {
            get { return focus; }
            set { focus = (Mappa)value; Cambiato?.Invoke(); }
        }

        public IActiveView ActiveView { get { return focus; } set { FocusMap = ((IActiveView)value).FocusMap; } }
        public IActiveView ActivatedView => focus;
        public int ContentsViewCount => 1;
        public IContentsView get_ContentsView(int Index) => Index == 0 ? Contenuti : throw new ArgumentOutOfRangeException(nameof(Index));
        public IContentsView CurrentContentsView { get { return Contenuti; } set { if (value != Contenuti) throw new NotSupportedException("IMxDocument.CurrentContentsView of another view"); } }
        public ILayer SelectedLayer => Contenuti.Selezionati.Count == 1 ? Contenuti.Selezionati[0] as ILayer : null;
        public double SearchTolerance => TolleranzaPixel * focus.Schermo.UnitaPerPixel;
        public bool RelativePaths { get; set; }
        public void UpdateContents() => Cambiato?.Invoke();
        public ICommandBars CommandBars => app.Barre;

        internal void Sostituisci(List<Mappa> mappe, string percorso, bool relativi)
        {
            if (mappe.Count == 0) mappe.Add(new Mappa());
            Mappe.Clear();
            Mappe.AddRange(mappe);
            foreach (Mappa m in mappe) m.Cambiata += () => Cambiato?.Invoke();
            focus = mappe[0];
            Percorso = percorso;
            RelativePaths = relativi;
            Contenuti.Selezionati.Clear();
            Contenuti.ContextItem = null;
            Cambiato?.Invoke();
        }

        internal void Nuovo() => NewDocument?.Invoke();
        internal void Aperto() => OpenDocument?.Invoke();
    }

    /// <summary>
    /// ArcMap's application: its document, its extensions (the editor, the topology extension), the
    /// command bars and dockable windows its host fills from the add-ins, the current tool.
    /// </summary>
    internal class Applicazione : IApplication, IMxApplication, IDockableWindowManager
    {
        internal readonly Documento Doc;
        internal readonly BarreComandi Barre = new BarreComandi();
        internal readonly BarraStato Stato = new BarraStato();
        internal readonly List<FinestraAncorabile> Finestre = new List<FinestraAncorabile>();
        internal readonly List<TableWindowClass> Tabelle = new List<TableWindowClass>();
        internal readonly Editor.Editor Editor;
        internal readonly EditorExt.EstensioneTopologia Topologia;
        VoceComando strumento;
        /// <summary>The host's main window, for the forms the add-in shows over it.</summary>
        internal IntPtr FinestraPrincipale;
        /// <summary>For the host: the current tool, a table window, a dockable window changed.</summary>
        internal event Action Cambiata;

        internal Applicazione()
        {
            Doc = new Documento(this);
            Editor = new Editor.Editor(this);
            Topologia = new EditorExt.EstensioneTopologia(this);
        }

        public IDocument Document => Doc;
        public int hWnd => FinestraPrincipale.ToInt32();
        public IStatusBar StatusBar => Stato;

        public IExtension FindExtensionByCLSID(UID extensionCLSID)
        {
            switch (Convert.ToString(extensionCLSID.Value))
            {
                case Framework.Estensioni.Editor: return Editor;
                case Framework.Estensioni.Topologia: return Topologia;
                default: return null;
            }
        }

        public IExtension FindExtensionByName(string extensionName)
        {
            return new IExtension[] { Editor, Topologia }.FirstOrDefault(e => e.Name == extensionName);
        }

        /// <summary>Setting the current tool deactivates the one before (it may refuse) and activates the new one.</summary>
        public ICommandItem CurrentTool
        {
            get { return strumento; }
            set
            {
                var nuovo = (VoceComando)value;
                if (nuovo != null && !(nuovo.Componente is Desktop.AddIns.Tool))
                    throw new NotSupportedException("IApplication.CurrentTool: " + nuovo.Name + " is not a tool of the stand-in");
                if (strumento != null && !((Desktop.AddIns.Tool)strumento.Componente).Disattiva()) return;
                strumento = nuovo;
                (nuovo?.Componente as Desktop.AddIns.Tool)?.Attiva();
                Cambiata?.Invoke();
            }
        }

        public IDockableWindow GetDockableWindow(UID dockWindowID) => Finestra(Convert.ToString(dockWindowID.Value));

        /// <summary>The dockable windows the add-ins declare, by id, with their captions: each is made when first asked for.</summary>
        internal readonly Dictionary<string, string> FinestreDichiarate = new Dictionary<string, string>();

        internal FinestraAncorabile Finestra(string id)
        {
            FinestraAncorabile finestra = Finestre.FirstOrDefault(f => f.Id == id);
            if (finestra != null || !FinestreDichiarate.ContainsKey(id)) return finestra;
            Desktop.AddIns.DockableWindow componente = null;
            Exception errore = null;
            try { componente = Desktop.AddIns.AddIn.FromID<Desktop.AddIns.DockableWindow>(id); }
            catch (Exception e) { errore = e is global::System.Reflection.TargetInvocationException t ? t.InnerException : e; }   // the window is ArcMap's: it stays, empty
            finestra = Finestre.FirstOrDefault(f => f.Id == id);   // made meanwhile by the window's own requests
            if (finestra == null) Finestre.Add(finestra = new FinestraAncorabile(id, FinestreDichiarate[id], componente, errore));
            return finestra;
        }

        // the documents
        public ITemplates Templates => new Modelli();

        public void NewDocument(bool selectTemplate, string templatePath)
        {
            if (selectTemplate) throw new NotSupportedException("IApplication.NewDocument with the template dialog");
            bool relativi = false;
            Doc.Sostituisci(templatePath != null && File.Exists(templatePath.Replace('\\', '/')) ? FormatoDocumento.Leggi(templatePath, out relativi) : new List<Mappa>(), null, relativi);
            Doc.Nuovo();
        }

        public void OpenDocument(string path)
        {
            bool relativi;
            Doc.Sostituisci(FormatoDocumento.Leggi(path, out relativi), Path.GetFullPath(path.Replace('\\', '/')), relativi);
            Doc.Aperto();
        }

        public void SaveDocument(string saveAsPath)
        {
            string percorso = saveAsPath ?? Doc.Percorso ?? throw new NotSupportedException("IApplication.SaveDocument of an untitled document (ArcMap asks for a file)");
            FormatoDocumento.Scrivi(percorso, Doc.Mappe, Doc.RelativePaths);
            Doc.Percorso = Path.GetFullPath(percorso.Replace('\\', '/'));
        }

        public void SaveAsDocument(string saveAsPath, bool saveAsCopy)
        {
            FormatoDocumento.Scrivi(saveAsPath, Doc.Mappe, Doc.RelativePaths);
            if (!saveAsCopy) Doc.Percorso = Path.GetFullPath(saveAsPath.Replace('\\', '/'));
        }

        internal void MostraTabella(TableWindowClass finestra)
        {
            Tabelle.Remove(finestra);
            if (finestra.IsVisible) Tabelle.Add(finestra);
            Cambiata?.Invoke();
        }

        internal void Avvisa() => Cambiata?.Invoke();
    }

    /// <summary>ArcMap's templates: the Normal template in the user's application data (a map document; none yet is an empty map).</summary>
    internal class Modelli : ITemplates
    {
        static string Normale => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ESRI", "ArcMap", "Templates", "Normal.mxt");
        public string this[int index] => index == 0 ? Normale : throw new ArgumentOutOfRangeException(nameof(index));
    }
}

namespace ESRI.ArcGIS.Framework
{
    /// <summary>The ids by which ArcMap's own extensions are found.</summary>
    internal static class Estensioni
    {
        internal const string Editor = "esriEditor.Editor", NomeEditor = "ESRI Object Editor";
        internal const string Topologia = "esriEditorExt.TopologyExtension", NomeTopologia = "ESRI Topology Extension";
    }
}
