using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geometry;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Tool di mappa che segue il mouse con l'aggancio (snapping) dell'editor: in Position c'è
    /// il punto della mappa agganciato sotto il cursore
    /// </summary>
    public abstract class SnappedTool : Tool
    {
        private AddInExtension_EditorDBTopo estensione = null;

        /// <summary>
        /// Punto della mappa sotto il cursore, agganciato secondo l'ambiente di snapping dell'editor
        /// </summary>
        protected IPoint Position { get; private set; }

        protected AddInExtension_EditorDBTopo Estensione
        {
            get
            {
                if (estensione == null)
                    estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
                return estensione;
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            Position = null;
        }

        protected override void OnMouseMove(MouseEventArgs arg)
        {
            IDisplayTransformation dt = ArcMap.Document.ActiveView.ScreenDisplay.DisplayTransformation;
            IPoint punto = dt.ToMapPoint(arg.X, arg.Y);
            // l'editor sposta il punto sull'elemento agganciato, se ce n'è uno entro la tolleranza
            ISnapEnvironment snapping = ArcMap.Editor as ISnapEnvironment;
            if (snapping != null)
                snapping.SnapPoint(punto);
            Position = punto;
        }
    }
}
