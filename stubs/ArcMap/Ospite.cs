// Stand-in of ArcMap: the host of the add-ins. It finds them where ArcMap does, unpacks each package
// into a cache of its own, reads its Config.xml, loads its assembly, runs its entry point with the
// application hook and creates its components, each once. One host a process (the add-in framework
// keeps its components per process, as ArcMap does); its window (FinestraArcMap) sits on top of it.
// The layout of Config.xml that it reads is at the top of Configurazione.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using Microsoft.Win32;

namespace ArcMap
{
    public sealed class Ospite : IDisposable
    {
        internal readonly Applicazione App;
        readonly List<AddInEntryPoint> ingressi = new List<AddInEntryPoint>();
        readonly HashSet<string> falliti = new HashSet<string>();
        readonly Dictionary<string, string> nonCreati = new Dictionary<string, string>();
        readonly Dictionary<Assembly, string> librerieMancanti = new Dictionary<Assembly, string>();

        /// <summary>The add-ins loaded, in the order they were found.</summary>
        public List<ConfigAddIn> AddIn { get; } = new List<ConfigAddIn>();
        /// <summary>What went wrong finding, loading or running the add-ins (ArcMap tells these in its dialogs).</summary>
        public List<string> Errori { get; } = new List<string>();
        public event Action<string> Errore;

        public Ospite()
        {
            if (Componenti.Hook != null) throw new InvalidOperationException("Un altro ArcMap è già aperto in questo processo");
            App = new Applicazione();
            Componenti.Hook = App;
            StrumentiInterni.Registra(App);
            AppDomain.CurrentDomain.AssemblyResolve += LibreriaDegliAddIn;
            System.Windows.Forms.Application.ThreadException += EccezioneInterfaccia;
        }

        /// <summary>
        /// An exception that an add-in's window lets out while it handles a message (a paint, a click):
        /// ArcMap reports it and goes on (Mono's default would close every window). Each is told once.
        /// </summary>
        void EccezioneInterfaccia(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if (falliti.Add(e.Exception.GetType() + e.Exception.Message + e.Exception.TargetSite))
                Segnala("Eccezione non gestita nell'interfaccia: " + e.Exception);
        }

        /// <summary>A library an add-in asks for (in whatever version) that the host lacks: the one in the add-in's Install folder.</summary>
        Assembly LibreriaDegliAddIn(object sender, ResolveEventArgs e)
        {
            string file = AddIn.Select(a => Path.Combine(a.Cartella, "Install", new AssemblyName(e.Name).Name + ".dll")).FirstOrDefault(File.Exists);
            return file == null ? null : Assembly.LoadFrom(file);
        }

        public IApplication Applicazione => App;

        void Segnala(string testo)
        {
            Errori.Add(testo);
            Errore?.Invoke(testo);
        }

        /// <summary>The ArcGIS Desktop release its setup recorded ("10.8.1" gives "10.8"), or null.</summary>
        public static string Release()
        {
            foreach (string chiave in new[] { @"SOFTWARE\ESRI\ArcGIS", @"SOFTWARE\Wow6432Node\ESRI\ArcGIS" })
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(chiave))
                    if (k?.GetValue("RealVersion") is string versione) return string.Join(".", versione.Split('.').Take(2));
            return null;
        }

        /// <summary>
        /// The packages where ArcMap looks: the folders registered under
        /// HKLM\SOFTWARE\[Wow6432Node\]ESRI\Desktop&lt;release&gt;\Settings\AddInFolders (the value names),
        /// and each folder of the user's &lt;Documents&gt;\ArcGIS\AddIns\Desktop&lt;release&gt;.
        /// </summary>
        public static List<string> Pacchetti()
        {
            string release = Release();
            var cartelle = new List<string>();
            if (release == null) return new List<string>();
            foreach (string chiave in new[] { @"SOFTWARE\ESRI\Desktop", @"SOFTWARE\Wow6432Node\ESRI\Desktop" })
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(chiave + release + @"\Settings\AddInFolders"))
                    cartelle.AddRange(k?.GetValueNames().Select(n => n.Replace('\\', '/')) ?? new string[0]);
            string utente = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ArcGIS", "AddIns", "Desktop" + release);
            if (Directory.Exists(utente)) cartelle.AddRange(Directory.GetDirectories(utente));
            return cartelle.Where(Directory.Exists).SelectMany(c => Directory.GetFiles(c, "*.esriAddIn")).ToList();
        }

        /// <summary>Loads every add-in of the machine; one that fails is told in Errori and skipped.</summary>
        public void Carica()
        {
            if (Release() == null) Segnala("ArcGIS Desktop non risulta installato (manca RealVersion): nessun add-in caricato");
            foreach (string pacchetto in Pacchetti())
            {
                try { CaricaPacchetto(pacchetto); }
                catch (Exception e) { Segnala(Path.GetFileName(pacchetto) + ": " + e.Message); }
            }
        }

        /// <summary>Unpacks a package, loads its assembly, runs its entry point, creates its components.</summary>
        public ConfigAddIn CaricaPacchetto(string pacchetto)
        {
            ConfigAddIn config;
            using (ZipArchive zip = ZipFile.OpenRead(pacchetto))
            {
                ZipArchiveEntry voce = zip.Entries.FirstOrDefault(e => e.FullName.Replace('\\', '/') == "Config.xml") ?? throw new FormatException("pacchetto senza Config.xml");
                using (Stream s = voce.Open()) config = ConfigAddIn.Leggi(XDocument.Load(s));
                if (AddIn.Any(a => string.Equals(a.Id, config.Id, StringComparison.OrdinalIgnoreCase))) return AddIn.First(a => string.Equals(a.Id, config.Id, StringComparison.OrdinalIgnoreCase));
                string release = Release() ?? "";
                if (config.VersioneMinima != null && Confronta(config.VersioneMinima, release) > 0)
                    throw new NotSupportedException(config.Nome + " richiede ArcGIS Desktop " + config.VersioneMinima);
                config.Cartella = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ESRI", "Desktop" + release, "AssemblyCache", config.Id);
                if (Directory.Exists(config.Cartella)) Directory.Delete(config.Cartella, true);
                foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    string file = Path.Combine(config.Cartella, e.FullName.Replace('\\', '/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    e.ExtractToFile(file, true);
                }
            }
            Assembly assembly = Assembly.LoadFrom(Path.Combine(config.Cartella, "Install", config.Libreria));
            AddIn.Add(config);

            foreach (Type tipo in Tipi(assembly).Where(t => t.IsSubclassOf(typeof(AddInEntryPoint)) && t.IsDefined(typeof(StartupObjectAttribute), false)))
            {
                var ingresso = (AddInEntryPoint)Activator.CreateInstance(tipo, true);
                ingresso.Inizializza(App);
                ingressi.Add(ingresso);
            }
            foreach (ComponenteAddIn c in config.Componenti)
            {
                Type tipo = Tipo(assembly, config.Namespace, c.Classe);
                if (tipo == null) { Segnala(config.Nome + ": la classe " + c.Classe + " di " + c.Id + " non è nell'assembly"); continue; }
                Componenti.Dichiara(c.Id, tipo);
                if (c.Tipo == "DockableWindow") App.FinestreDichiarate[c.Id] = c.Caption ?? c.Id;
            }
            foreach (string tipo in new[] { "Extension", "EditorExtension", "Button", "Tool", "ComboBox", "DockableWindow" })
                foreach (ComponenteAddIn c in config.Componenti.Where(c => c.Tipo == tipo && (tipo != "Extension" || c.AutoLoad)))
                    Crea(c, assembly);
            return config;
        }

        /// <summary>Creates a component (if nothing asked for it yet) and gives it its place: a command item, a dockable window.</summary>
        void Crea(ComponenteAddIn c, Assembly assembly)
        {
            if (!Componenti.Dichiarato(c.Id)) return;
            try
            {
                object o = Componenti.Dai(c.Id);
                bool giusto = c.Tipo == "Button" ? o is Button : c.Tipo == "Tool" ? o is Tool : c.Tipo == "ComboBox" ? o is ComboBox
                            : c.Tipo == "DockableWindow" ? o is DockableWindow : o is Extension;
                if (!giusto) throw new InvalidCastException(o.GetType().FullName + " non è un " + c.Tipo);
                if (o is Comando comando) App.Barre.Voci.Add(new VoceComando(c.Id, c.Caption ?? c.Id, comando) { Attiva = v => App.CurrentTool = v });
                if (o is DockableWindow && App.Finestra(c.Id).Errore is Exception errore) NonCreato(c, Spiega(errore, assembly));
            }
            catch (Exception e)
            {
                NonCreato(c, Spiega(e, assembly));
                if (c.Tipo == "DockableWindow") App.Finestra(c.Id);   // ArcMap's window stays, empty
            }
        }

        void NonCreato(ComponenteAddIn c, string motivo)
        {
            nonCreati[c.Id] = motivo;
            Segnala(c.Id + ": " + (c.Tipo == "DockableWindow" ? "contenuto della finestra non disponibile: " : "non creato: ") + motivo);
        }

        /// <summary>Why a component could not be made: a type the runtime can't load is told with the libraries of its add-in that this system lacks.</summary>
        string Spiega(Exception e, Assembly assembly)
        {
            e = e is TargetInvocationException t ? t.InnerException : e;
            return e is TypeLoadException ? e.Message + " (librerie dell'add-in mancanti su questo sistema: " + LibrerieMancanti(assembly) + ")" : e.ToString();
        }

        string LibrerieMancanti(Assembly assembly)
        {
            if (!librerieMancanti.TryGetValue(assembly, out string mancanti))
                librerieMancanti[assembly] = mancanti = string.Join(", ", assembly.GetReferencedAssemblies().Where(n =>
                {
                    try { Assembly.Load(n); return false; }
                    catch (FileNotFoundException) { return true; }
                }).Select(n => n.Name));
            return mancanti;
        }

        /// <summary>Why a component an add-in declares was not made, or its window has no content (null if it was made).</summary>
        public string NonCreato(string id) => nonCreati.TryGetValue(id, out string motivo) ? motivo : null;

        /// <summary>The assembly's types; those that can't be loaded here (WPF under Mono) are left out.</summary>
        static IEnumerable<Type> Tipi(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        static Type Tipo(Assembly assembly, string ns, string classe)
        {
            string nome = ns.Length == 0 ? classe : ns + "." + classe;
            Type tipo = assembly.GetType(nome);
            int punto = nome.LastIndexOf('.');
            return tipo ?? (punto > ns.Length ? assembly.GetType(nome.Substring(0, punto) + "+" + nome.Substring(punto + 1)) : null);
        }

        static int Confronta(string a, string b)
        {
            Version va, vb;
            return Version.TryParse(a, out va) && Version.TryParse(b, out vb) ? va.CompareTo(vb) : 0;
        }

        /// <summary>A component by its id, as the add-in's AddIn.FromID gives it.</summary>
        public object Componente(string id) => Componenti.Dai(id);

        public ICommandItem Comando(string id) => App.Barre.Voci.FirstOrDefault(v => v.Name == id);

        public IDockableWindow FinestraAncorabile(string id) => App.Finestre.FirstOrDefault(f => f.Id == id);

        /// <summary>What ArcMap's timer does: each command's OnUpdate sets its Enabled and Checked. One that throws is told once.</summary>
        public void AggiornaComandi()
        {
            foreach (VoceComando voce in App.Barre.Voci.Where(v => v.Componente != null))
            {
                try { voce.Componente.Aggiorna(); }
                catch (Exception e) { if (falliti.Add(voce.Name)) Segnala(voce.Name + ".OnUpdate: " + e); }
            }
        }

        public void ApriDocumento(string percorso) => App.OpenDocument(percorso);

        // What the window does, for a test to do it the same way
        /// <summary>The Editor menu's Save Edits: the edits are saved and editing goes on.</summary>
        public void SalvaModifiche() => App.Editor.SalvaModifiche();

        /// <summary>The Editor menu's Delete (the Delete key on the map): the selected features of the edited workspace are deleted.</summary>
        public void Elimina() => App.Editor.EliminaSelezionati();

        /// <summary>The layer the editor creates features in (its current template); null for none.</summary>
        public void ScegliModello(ESRI.ArcGIS.Carto.ILayer strato) => App.Editor.ImpostaModello(strato);

        /// <summary>A user's choice in a combo box of the toolbars, by the item's caption.</summary>
        public void Scegli(string idTendina, string voce)
        {
            var tendina = (ComboBox)((VoceComando)Comando(idTendina)).Componente;
            tendina.Scegli(tendina.Elementi.First(i => i.Caption == voce).Cookie);
        }

        /// <summary>The size of the map panel, in pixels: the map's display transformation fits the view into it.</summary>
        public void DimensionaMappa(int larghezza, int altezza)
        {
            foreach (ESRI.ArcGIS.Carto.Mappa m in App.Doc.Mappe) { m.Schermo.Larghezza = larghezza; m.Schermo.Altezza = altezza; }
        }

        /// <summary>A mouse event on the map panel at a pixel (x right, y down), handed to the current tool.</summary>
        public void MouseMappa(Evento evento, System.Windows.Forms.MouseButtons pulsante, int x, int y)
        {
            var strumento = (App.CurrentTool as VoceComando)?.Componente as Tool;
            if (strumento == null) return;
            var e = new Tool.MouseEventArgs(pulsante, x, y);
            if (evento == Evento.Premuto) strumento.Premuto(e);
            else if (evento == Evento.Mosso) strumento.Mosso(e);
            else strumento.Rilasciato(e);
        }

        public enum Evento { Premuto, Mosso, Rilasciato }

        /// <summary>Closes ArcMap: the extensions shut down, the entry points end.</summary>
        public void Dispose()
        {
            if (App.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateEditing) App.Editor.StopEditing(false);
            Componenti.Chiudi();
            foreach (AddInEntryPoint ingresso in ingressi) ingresso.Termina();
            ingressi.Clear();
            AppDomain.CurrentDomain.AssemblyResolve -= LibreriaDegliAddIn;
            System.Windows.Forms.Application.ThreadException -= EccezioneInterfaccia;
        }
    }
}
