// Stand-in of ArcMap: its own tools on the map panel that the add-in needs. Selecting features,
// drawing the graphics that the add-in finds by the command ids its code gives (a rectangle, a
// polygon: left clicks add points, a right click closes it), and creating a feature with the editor's
// current template. Nothing is drawn on the panel.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ArcMap
{
    internal static class StrumentiInterni
    {
        internal const string Seleziona = "ArcMap_SelezionaElementi", Rettangolo = "{3A9767C3-F253-11D0-83A4-080009B996CC}", Poligono = "{12957C21-F327-11D0-83A5-080009B996CC}",
                              Crea = "ArcMap_CreaElemento";

        internal static void Registra(Applicazione app)
        {
            foreach (var s in new[] { Tuple.Create(Seleziona, "Seleziona elementi", (Tool)new Selezione(app)),
                                      Tuple.Create(Rettangolo, "Disegna rettangolo", (Tool)new Disegno(app, false)),
                                      Tuple.Create(Poligono, "Disegna poligono", (Tool)new Disegno(app, true)),
                                      Tuple.Create(Crea, "Crea elemento", (Tool)new Creazione(app)) })
                app.Barre.Voci.Add(new VoceComando(s.Item1, s.Item2, s.Item3) { Attiva = v => app.CurrentTool = v });
        }

        static IPoint Punto(Applicazione app, Tool.MouseEventArgs e) => ((Mappa)app.Doc.FocusMap).ScreenDisplay.DisplayTransformation.ToMapPoint(e.X, e.Y);

        static IPolygon Poligonale(IEnumerable<IPoint> punti, ISpatialReference sr) => Spezzata(new PolygonClass { SpatialReference = sr }, punti);

        static T Spezzata<T>(T forma, IEnumerable<IPoint> punti) where T : IPointCollection
        {
            object m = Type.Missing;
            foreach (IPoint p in punti) forma.AddPoint(p, ref m, ref m);
            return forma;
        }

        static IPolygon Rettangolare(IPoint a, IPoint b, ISpatialReference sr)
        {
            return Poligonale(new[] { a, Nuovo(b.X, a.Y), b, Nuovo(a.X, b.Y) }, sr);
        }

        static IPoint Nuovo(double x, double y)
        {
            var p = new PointClass();
            p.PutCoords(x, y);
            return p;
        }

        /// <summary>A click selects what lies within the search tolerance, a drag what the box touches; with Shift it adds.</summary>
        sealed class Selezione : Tool
        {
            readonly Applicazione app;
            Tool.MouseEventArgs inizio;
            internal Selezione(Applicazione app) { this.app = app; }

            protected override void OnMouseDown(MouseEventArgs arg) => inizio = arg;

            protected override void OnMouseUp(MouseEventArgs arg)
            {
                if (inizio == null) return;
                var mappa = (Mappa)app.Doc.FocusMap;
                IGeometry forma = Math.Abs(arg.X - inizio.X) + Math.Abs(arg.Y - inizio.Y) > 4
                    ? Rettangolare(Punto(app, inizio), Punto(app, arg), mappa.SpatialReference)
                    : ((ITopologicalOperator)Punto(app, arg)).Buffer(app.Doc.SearchTolerance);
                mappa.SelezionaConForma(forma, (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0);
                inizio = null;
            }
        }

        /// <summary>Draws a polygon graphic in the focus map.</summary>
        sealed class Disegno : Tool
        {
            readonly Applicazione app;
            readonly bool poligono;
            readonly List<IPoint> punti = new List<IPoint>();
            internal Disegno(Applicazione app, bool poligono) { this.app = app; this.poligono = poligono; }

            protected override void OnActivate() => punti.Clear();

            protected override void OnMouseDown(MouseEventArgs arg)
            {
                if (arg.Button == System.Windows.Forms.MouseButtons.Right && poligono) Chiudi();
                else if (arg.Button == System.Windows.Forms.MouseButtons.Left) punti.Add(Punto(app, arg));
            }

            protected override void OnMouseUp(MouseEventArgs arg)
            {
                if (poligono || punti.Count == 0) return;
                punti.Add(Punto(app, arg));
                Chiudi();
            }

            void Chiudi()
            {
                var mappa = (Mappa)app.Doc.FocusMap;
                IPolygon forma = poligono ? Poligonale(punti, mappa.SpatialReference) : Rettangolare(punti.First(), punti.Last(), mappa.SpatialReference);
                punti.Clear();
                if (!forma.IsEmpty) mappa.AddElement(new Elemento { Geometry = forma }, 0);
            }
        }

        /// <summary>
        /// Creates a feature of the current template's layer from what is drawn, in one edit operation of the
        /// editor: a point with a click, a line with clicks ended by a double click, a polygon as Disegno's
        /// (left clicks add points, a right click closes it). The new feature is the selection.
        /// </summary>
        sealed class Creazione : Tool
        {
            readonly Applicazione app;
            readonly List<IPoint> punti = new List<IPoint>();
            Tool.MouseEventArgs ultimo;
            DateTime quando;
            internal Creazione(Applicazione app) { this.app = app; }

            IFeatureLayer Strato => app.Editor.Modello?.Layer is IFeatureLayer s && ((IDataset)s.FeatureClass).Workspace == app.Editor.EditWorkspace ? s : null;

            protected override void OnUpdate() => Enabled = Strato != null;

            protected override void OnActivate() => punti.Clear();

            protected override void OnMouseDown(MouseEventArgs arg)
            {
                if (Strato == null) return;
                esriGeometryType tipo = Strato.FeatureClass.ShapeType;
                bool doppio = ultimo != null && (DateTime.Now - quando).TotalMilliseconds <= System.Windows.Forms.SystemInformation.DoubleClickTime
                              && Math.Abs(arg.X - ultimo.X) + Math.Abs(arg.Y - ultimo.Y) <= 4;
                ultimo = arg;
                quando = DateTime.Now;
                var sr = ((Mappa)app.Doc.FocusMap).SpatialReference;
                if (arg.Button == System.Windows.Forms.MouseButtons.Right && tipo == esriGeometryType.esriGeometryPolygon) Crea(Poligonale(punti, sr));
                else if (arg.Button != System.Windows.Forms.MouseButtons.Left) return;
                else if (doppio && tipo == esriGeometryType.esriGeometryPolyline) Crea(Spezzata(new PolylineClass { SpatialReference = sr }, punti));
                else
                {
                    punti.Add(Punto(app, arg));
                    if (tipo == esriGeometryType.esriGeometryPoint) Crea(punti[0]);
                }
            }

            void Crea(IGeometry forma)
            {
                punti.Clear();
                ultimo = null;
                if (forma.IsEmpty) return;
                IFeatureLayer strato = Strato;
                var mappa = (Mappa)app.Doc.FocusMap;
                app.Editor.Operazione("Crea elemento", () =>
                {
                    IFeature elemento = strato.FeatureClass.CreateFeature();
                    elemento.Shape = forma;
                    elemento.Store();
                    mappa.ClearSelection();
                    ((IFeatureSelection)strato).Add(elemento);
                });
            }
        }
    }
}
