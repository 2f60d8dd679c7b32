// Stand-in of the add-in framework of ArcGIS Desktop (ESRI.ArcGIS.Desktop.AddIns): the base classes of
// an add-in's components and AddIn.FromID. The host (stubs/ArcMap) declares each component by the id
// and class its Config.xml gives; FromID creates it once, when first asked, and hands it out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ESRI.ArcGIS.Desktop.AddIns
{
    public enum ExtensionState { Enabled = 1, Disabled = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute { }

    /// <summary>What every component of an add-in is: FromID hands out the others.</summary>
    public abstract class AddIn
    {
        public static T FromID<T>(string id) where T : class => (T)Componenti.Dai(id);
    }

    /// <summary>The components the host declared, by id; each is created once.</summary>
    internal static class Componenti
    {
        static readonly Dictionary<string, Type> dichiarati = new Dictionary<string, Type>();
        static readonly Dictionary<string, object> creati = new Dictionary<string, object>();
        /// <summary>The application the components are hooked to.</summary>
        internal static object Hook;

        internal static void Dichiara(string id, Type tipo)
        {
            if (dichiarati.ContainsKey(id)) throw new InvalidOperationException("Componente dichiarato due volte: " + id);
            dichiarati[id] = tipo;
        }

        internal static bool Dichiarato(string id) => dichiarati.ContainsKey(id);

        internal static object Dai(string id)
        {
            object componente;
            if (creati.TryGetValue(id, out componente)) return componente;
            Type tipo;
            if (!dichiarati.TryGetValue(id, out tipo)) return null;
            componente = Activator.CreateInstance(tipo);
            if (creati.ContainsKey(id)) return creati[id];   // created meanwhile by its own constructor's requests
            creati[id] = componente;
            (componente as Extension)?.Avvia();
            return componente;
        }

        /// <summary>Shuts the extensions down and forgets every component (the host closes).</summary>
        internal static void Chiudi()
        {
            foreach (Extension estensione in creati.Values.OfType<Extension>().Reverse().ToList()) estensione.Ferma();
            foreach (DockableWindow finestra in creati.Values.OfType<DockableWindow>()) finestra.Dispose();
            creati.Clear();
            dichiarati.Clear();
            Hook = null;
        }
    }

    public abstract class AddInEntryPoint
    {
        protected virtual bool Initialize(object hook) => true;
        protected virtual void Shutdown() { }
        internal bool Inizializza(object hook) => Initialize(hook);
        internal void Termina() => Shutdown();
    }

    public abstract class Extension : AddIn
    {
        protected ExtensionState State { get; set; } = ExtensionState.Enabled;
        protected virtual void OnStartup() { }
        protected virtual void OnShutdown() { }
        internal void Avvia() => OnStartup();
        internal void Ferma() => OnShutdown();
    }

    /// <summary>What buttons, tools and combo boxes share: the host asks OnUpdate for Enabled and Checked.</summary>
    public abstract class Comando : AddIn
    {
        public bool Enabled { get; protected set; } = true;
        public bool Checked { get; protected set; }
        protected virtual void OnUpdate() { }
        internal void Aggiorna() => OnUpdate();
    }

    public abstract class Button : Comando
    {
        protected virtual void OnClick() { }
        internal void Clicca() => OnClick();
    }

    public abstract class Tool : Comando
    {
        public class MouseEventArgs : EventArgs
        {
            internal MouseEventArgs(MouseButtons button, int x, int y) { Button = button; X = x; Y = y; }
            public MouseButtons Button { get; }
            public int X { get; }
            public int Y { get; }
        }

        protected virtual void OnActivate() { }
        protected virtual bool OnDeactivate() => true;
        protected virtual void OnMouseDown(MouseEventArgs arg) { }
        protected virtual void OnMouseMove(MouseEventArgs arg) { }
        protected virtual void OnMouseUp(MouseEventArgs arg) { }
        internal void Attiva() => OnActivate();
        internal bool Disattiva() => OnDeactivate();
        internal void Premuto(MouseEventArgs e) => OnMouseDown(e);
        internal void Mosso(MouseEventArgs e) => OnMouseMove(e);
        internal void Rilasciato(MouseEventArgs e) => OnMouseUp(e);
    }

    public abstract class ComboBox : Comando
    {
        public class Item
        {
            internal Item(int cookie, string caption, object tag) { Cookie = cookie; Caption = caption; Tag = tag; }
            public int Cookie { get; }
            public string Caption { get; }
            public object Tag { get; }
        }

        protected readonly List<Item> items = new List<Item>();
        int prossimo, selezionato = -1;
        internal event Action Cambiato;

        protected int Add(string caption) => Add(caption, null);

        protected int Add(string caption, object tag)
        {
            items.Add(new Item(++prossimo, caption, tag));
            Cambiato?.Invoke();
            return prossimo;
        }

        protected void Clear()
        {
            items.Clear();
            selezionato = -1;
            Cambiato?.Invoke();
        }

        /// <summary>Selects an item as a user would: OnSelChange follows.</summary>
        protected void Select(int cookie)
        {
            if (items.All(i => i.Cookie != cookie)) throw new ArgumentException("Nessun elemento con cookie " + cookie);
            selezionato = cookie;
            Cambiato?.Invoke();
            OnSelChange(cookie);
        }

        protected virtual void OnSelChange(int cookie) { }
        internal IReadOnlyList<Item> Elementi => items;
        internal int Selezionato => selezionato;
        internal void Scegli(int cookie) => Select(cookie);
    }

    public abstract class DockableWindow : AddIn, IDisposable
    {
        Control figlio;
        public object Hook { get; } = Componenti.Hook;
        protected virtual IntPtr OnCreateChild() => IntPtr.Zero;
        protected virtual void Dispose(bool disposing) { }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        /// <summary>The window's content: the control whose handle OnCreateChild gives, made once.</summary>
        internal Control Figlio => figlio ?? (figlio = Control.FromHandle(OnCreateChild()));
    }
}
