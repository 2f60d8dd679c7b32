// Stand-in of ArcObjects' reference to the running ArcMap (AppRef), for code that runs inside ArcMap
// with no hook of its own (a geoprocessing tool): the application of this process's host. Outside
// ArcMap there is none.
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
    public class AppRefClass : IApplication
    {
        readonly IApplication app = Desktop.AddIns.Componenti.Hook as IApplication
                                    ?? throw new NotSupportedException("AppRefClass: nessun ArcMap in esecuzione in questo processo");

        public IDocument Document => app.Document;
        public int hWnd => app.hWnd;
        public ICommandItem CurrentTool { get { return app.CurrentTool; } set { app.CurrentTool = value; } }
        public ITemplates Templates => app.Templates;
        public IStatusBar StatusBar => app.StatusBar;
        public IExtension FindExtensionByCLSID(UID extensionCLSID) => app.FindExtensionByCLSID(extensionCLSID);
        public IExtension FindExtensionByName(string extensionName) => app.FindExtensionByName(extensionName);
        public void NewDocument(bool selectTemplate, string templatePath) => app.NewDocument(selectTemplate, templatePath);
        public void OpenDocument(string path) => app.OpenDocument(path);
        public void SaveDocument(string saveAsPath) => app.SaveDocument(saveAsPath);
        public void SaveAsDocument(string saveAsPath, bool saveAsCopy) => app.SaveAsDocument(saveAsPath, saveAsCopy);
    }
}
