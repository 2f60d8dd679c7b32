using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Accesso alle componenti di ArcMap
    /// </summary>
    internal static class ArcMap
    {
        /// <summary>
        /// Riferimento all'applicazione ArcMap
        /// </summary>
        public static IApplication Application
        {
            get
            {
                // Cached after the first lookup that returns a value; a null result is retried on
                // the next call.
                if (s_app == null)
                {
                    // Ottiene il riferimento all'istanza in esecuzione, di ArcMap
                    s_app = Internal.AddInStartupObject.GetHook<IMxApplication>() as IApplication;

                    // forse ArcMap è in modalità editing
                    // verifica che il riferimento sia accessibile tramite ARGIS engine
                    if (s_app == null)
                    {
                        // Falls back to the editor hook when the host does not hand out the
                        // application directly, and takes its parent application.
                        var edirot = Internal.AddInStartupObject.GetHook<IEditor>();
                        if (edirot != null) s_app = edirot.Parent;
                    }
                }

                return s_app;
            }
        }

        /// <summary>
        /// Riferimento al documento attivo di ArcMap
        /// </summary>
        public static IMxDocument Document
        {
            get
            {
                // Returns null instead of throwing when no application is available.
                if (Application != null)
                    return Application.Document as IMxDocument;
                return null;
            }
        }

        /// <summary>
        /// Riferimento all'applicazione di ArcMap
        /// </summary>
        public static IMxApplication ThisApplication { get { return Application as IMxApplication; } }

        /// <summary>
        /// Riferimento alla gestione dei pannelli di ArcMap
        /// </summary>
        public static IDockableWindowManager DockableWindowManager { get { return Application as IDockableWindowManager; } }

        /// <summary>
        /// Riferimento alla gestione degli eventi del documento attivo di ArcMap
        /// </summary>
        public static IDocumentEvents_Event Events
        {
            get
            {
                // Read again on every call so the events belong to the current document after
                // another one is opened.
                s_docEvent = Document as IDocumentEvents_Event;
                return s_docEvent;
            }
        }

        /// <summary>
        /// Riferimento all'editor AcrMap
        /// </summary>
        public static IEditor Editor
        {
            get
            {
                // Unlike Application, this does not check for null and throws when no application
                // is available.
                UID id = new UIDClass();
                id.Value = "esriEditor.Editor";

                return Application.FindExtensionByCLSID(id) as IEditor;
            }
        }

        private static IApplication s_app = null;
        private static IDocumentEvents_Event s_docEvent;
    }
}
