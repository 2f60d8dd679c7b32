// Stand-in of ArcObjects' Framework (ESRI.ArcGIS.Framework): the application, its command bars and
// items, its dockable windows and status bar. The application is ArcMapUI's Applicazione; these
// are the parts of it a host (stubs/ArcMap) fills from an add-in's Config.xml. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
    public interface IApplication
    {
        IDocument Document { get; }
        int hWnd { get; }
        ICommandItem CurrentTool { get; set; }
        ITemplates Templates { get; }
        IStatusBar StatusBar { get; }
        IExtension FindExtensionByCLSID(UID extensionCLSID);
        IExtension FindExtensionByName(string extensionName);
        void NewDocument(bool selectTemplate, string templatePath);
        void OpenDocument(string path);
        void SaveDocument(string saveAsPath);
        void SaveAsDocument(string saveAsPath, bool saveAsCopy);
    }

    public interface IExtension
    {
        string Name { get; }
    }

    public interface IDocument
    {
        ICommandBars CommandBars { get; }
    }

    public interface ITemplates
    {
        string this[int index] { get; }
    }

    public interface IStatusBar
    {
        void set_Message(int pane, string message);
        string get_Message(int pane);
        ESRI.ArcGIS.esriSystem.IStepProgressor ProgressBar { get; }
    }

    public interface ICommandBars
    {
        ICommandItem Find(object identifier, bool noRecurse, bool noCreate);
    }

    public interface ICommandItem
    {
        string Name { get; }
        string Caption { get; }
        object FaceID { get; set; }
        void Execute();
    }

    public interface IDockableWindowManager
    {
        IDockableWindow GetDockableWindow(UID dockWindowID);
    }

    public interface IDockableWindow
    {
        string Caption { get; set; }
        void Show(bool Show);
        bool IsVisible();
    }

    /// <summary>The application's command bars: one item for each command an add-in declares.</summary>
    internal class BarreComandi : ICommandBars
    {
        internal readonly List<VoceComando> Voci = new List<VoceComando>();

        /// <summary>The item of an add-in's command by its id; ArcMap's own commands are not in the stand-in.</summary>
        public ICommandItem Find(object identifier, bool noRecurse, bool noCreate)
        {
            var uid = identifier as IUID;
            string id = uid != null ? Convert.ToString(uid.Value) : Convert.ToString(identifier);
            VoceComando voce = Voci.FirstOrDefault(v => v.Name == id);
            if (voce != null) return voce;
            if (uid != null && uid.SubType != 0) id += ":" + uid.SubType;
            return new VoceComando(id, id, null);
        }
    }

    /// <summary>A command item: an add-in's button, tool or combo box, or one of ArcMap's own commands, which the stand-in lacks.</summary>
    internal class VoceComando : ICommandItem, SystemUI.ICommand
    {
        internal readonly Comando Componente;
        /// <summary>Sets the application's current tool (the application does it).</summary>
        internal Action<VoceComando> Attiva;

        internal VoceComando(string id, string caption, Comando componente) { Name = id; Caption = caption; Componente = componente; }

        public string Name { get; }
        public string Caption { get; }
        public object FaceID { get; set; }

        Comando Proprio => Componente ?? throw new NotSupportedException("ArcMap's command " + Name + " is not in the stand-in");

        public bool Enabled
        {
            get { Proprio.Aggiorna(); return Componente.Enabled; }
        }

        public bool Checked
        {
            get { Proprio.Aggiorna(); return Componente.Checked; }
        }

        public void Execute()
        {
            var componente = Proprio;
            if (componente is Button bottone) bottone.Clicca();
            else if (componente is Tool) Attiva(this);
        }
    }

    /// <summary>A dockable window of an add-in: the host shows its content as a panel while it is visible.</summary>
    internal class FinestraAncorabile : IDockableWindow
    {
        bool visibile;
        string titolo;
        internal readonly string Id;
        internal readonly DockableWindow Componente;
        /// <summary>Raised when Show or Caption changes what the host shows.</summary>
        internal event Action Cambiata;

        /// <summary>A window of a component that could not be made has none, and its error.</summary>
        internal FinestraAncorabile(string id, string caption, DockableWindow componente, Exception errore)
        {
            Id = id;
            titolo = caption;
            Componente = componente;
            Errore = errore;
            if (componente == null) return;
            try { var contenuto = componente.Figlio; }   // ArcMap asks the window for its content when it creates it
            catch (Exception e) { Errore = e; }
        }

        /// <summary>Why the window's component or content could not be made (it has none then; the window still shows and hides).</summary>
        internal readonly Exception Errore;

        public string Caption
        {
            get { return titolo; }
            set { titolo = value; Cambiata?.Invoke(); }
        }

        public void Show(bool Show)
        {
            visibile = Show;
            Cambiata?.Invoke();
        }

        public bool IsVisible() => visibile;
    }

    internal class BarraStato : IStatusBar
    {
        readonly Dictionary<int, string> messaggi = new Dictionary<int, string>();
        internal event Action Cambiata;

        public void set_Message(int pane, string message)
        {
            messaggi[pane] = message;
            Cambiata?.Invoke();
        }

        public string get_Message(int pane) => messaggi.TryGetValue(pane, out string m) ? m : "";

        readonly Avanzamento avanzamento = new Avanzamento();
        public ESRI.ArcGIS.esriSystem.IStepProgressor ProgressBar => avanzamento;
    }

    /// <summary>The status bar's progress bar: range, position and message (nothing is drawn).</summary>
    internal class Avanzamento : ESRI.ArcGIS.esriSystem.IStepProgressor
    {
        public int MinRange { get; set; }
        public int MaxRange { get; set; }
        public int StepValue { get; set; } = 1;
        public int Position { get; set; }
        public string Message { get; set; }
        internal bool Visibile;
        public void Show() => Visibile = true;
        public void Hide() => Visibile = false;
        public void Step() => Position = Math.Min(MaxRange, Position + StepValue);
    }
}
