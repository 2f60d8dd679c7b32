// Stand-in of ArcObjects' Controls: the hook helper of the ArcMap application and its actions on
// geometries (zoom to them; a flash draws nothing, as nothing is drawn).
using System;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Controls
{
    public enum esriHookActions { esriHookActionsFlash = 0, esriHookActionsZoom = 1, esriHookActionsPan = 2 }

    public interface IHookHelper
    {
        object Hook { get; set; }
        IActiveView ActiveView { get; }
    }

    public interface IHookActions
    {
        void DoAction(IGeometry geometry, esriHookActions action);
        void DoActionOnMultiple(IArray geometryArray, esriHookActions action);
    }

    public class HookHelperClass : IHookHelper, IHookActions
    {
        public object Hook { get; set; }
        public IActiveView ActiveView => ((Hook as Framework.IApplication)?.Document as IMxDocument)?.ActiveView
                                         ?? throw new NotSupportedException("IHookHelper.ActiveView of a hook that is not ArcMap");

        public void DoAction(IGeometry geometry, esriHookActions action)
        {
            var bag = new GeometryBagClass();
            bag.Geometrie.Add(geometry);
            Agisci(bag, action);
        }

        public void DoActionOnMultiple(IArray geometryArray, esriHookActions action)
        {
            var bag = new GeometryBagClass();
            for (int i = 0; i < geometryArray.Count; i++) bag.Geometrie.Add((IGeometry)geometryArray.get_Element(i));
            Agisci(bag, action);
        }

        /// <summary>Zoom: the view shows the geometries; pan: it is centred on them; flash: nothing is drawn.</summary>
        void Agisci(GeometryBagClass geometrie, esriHookActions action)
        {
            // A flash does nothing here, unlike ArcObjects, which flashes the geometries on the
            // screen.
            if (action == esriHookActions.esriHookActionsFlash || geometrie.GeometryCount == 0) return;
            var totale = new NetTopologySuite.Geometries.Envelope();
            foreach (IGeometry g in geometrie.Geometrie) totale.ExpandToInclude(Geometria.N(g).EnvelopeInternal);
            IEnvelope vista = ActiveView.Extent;
            var nuova = new EnvelopeClass { SpatialReference = vista.SpatialReference };
            if (action == esriHookActions.esriHookActionsZoom) nuova.PutCoords(totale.MinX, totale.MinY, totale.MaxX, totale.MaxY);
            else
            {
                NetTopologySuite.Geometries.Coordinate c = totale.Centre;
                nuova.PutCoords(c.X - vista.Width / 2, c.Y - vista.Height / 2, c.X + vista.Width / 2, c.Y + vista.Height / 2);
            }
            ActiveView.Extent = nuova;
        }
    }
}
