// Stand-in of ArcMap's editor (ESRI.ArcGIS.Editor): the edit session on one workspace, its edit
// operations, and the edit events, raised from the workspace's one hook point (Workspace.RigaModificata)
// and from starting, stopping and saving: a row created empty is heard as created when first stored,
// a row of an insert cursor when the workspace requires store events.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Editor
{
    /// <summary>
    /// Stands in for ArcMap's editor on one Workspace: StartEditing hooks Modificata to the
    /// workspace's RigaModificata, which turns created, inserted, modified and deleted rows into
    /// the edit events, while Operazione wraps the host's own edits and SnapPoint moves a point
    /// onto nearby geometry. The edit state here has only these two values, without the unfocused
    /// editing state ArcObjects also has.
    /// </summary>
    public enum esriEditState { esriStateNotEditing = 0, esriStateEditing = 1 }

    public interface IEditor : IExtension
    {
        IApplication Parent { get; }
        esriEditState EditState { get; }
        IWorkspace EditWorkspace { get; }
        int SelectionCount { get; }
        void StartEditing(IWorkspace workspace);
        void StopEditing(bool saveChanges);
        void StartOperation();
        void StopOperation(string menuText);
        void AbortOperation();
    }

    public interface ISnapEnvironment
    {
        bool SnapPoint(IPoint point);
    }

    public delegate void IEditEvents_OnStartEditingEventHandler();
    public delegate void IEditEvents_OnStopEditingEventHandler(bool save);
    public delegate void IEditEvents_OnCreateFeatureEventHandler(IObject obj);
    public delegate void IEditEvents_OnChangeFeatureEventHandler(IObject obj);
    public delegate void IEditEvents_OnDeleteFeatureEventHandler(IObject obj);
    public delegate void IEditEvents2_OnSaveEditsEventHandler();
    public delegate void IEditEvents5_OnCurrentTemplateChangedEventHandler(IEditTemplate editTemplate);

    public interface IEditEvents_Event
    {
        event IEditEvents_OnStartEditingEventHandler OnStartEditing;
        event IEditEvents_OnStopEditingEventHandler OnStopEditing;
        event IEditEvents_OnCreateFeatureEventHandler OnCreateFeature;
        event IEditEvents_OnChangeFeatureEventHandler OnChangeFeature;
        event IEditEvents_OnDeleteFeatureEventHandler OnDeleteFeature;
    }

    public interface IEditEvents2_Event
    {
        event IEditEvents2_OnSaveEditsEventHandler OnSaveEdits;
    }

    public interface IEditEvents3_Event { }
    public interface IEditEvents4_Event { }

    public interface IEditEvents5_Event
    {
        event IEditEvents5_OnCurrentTemplateChangedEventHandler OnCurrentTemplateChanged;
    }

    internal class ModelloModifica : IEditTemplate
    {
        internal ModelloModifica(ILayer strato) { Layer = strato; }
        public string Name => Layer.Name;
        public ILayer Layer { get; }
    }

    internal class Editor : IEditor, ISnapEnvironment, IEditEvents_Event, IEditEvents2_Event, IEditEvents3_Event, IEditEvents4_Event, IEditEvents5_Event
    {
        readonly Applicazione app;
        Workspace ws;
        bool inOperazione;
        readonly HashSet<DataRow> nuove = new HashSet<DataRow>(), inEvento = new HashSet<DataRow>();

        public event IEditEvents_OnStartEditingEventHandler OnStartEditing;
        public event IEditEvents_OnStopEditingEventHandler OnStopEditing;
        public event IEditEvents_OnCreateFeatureEventHandler OnCreateFeature;
        public event IEditEvents_OnChangeFeatureEventHandler OnChangeFeature;
        public event IEditEvents_OnDeleteFeatureEventHandler OnDeleteFeature;
        public event IEditEvents2_OnSaveEditsEventHandler OnSaveEdits;
        public event IEditEvents5_OnCurrentTemplateChangedEventHandler OnCurrentTemplateChanged;

        internal Editor(Applicazione app) { this.app = app; }

        public string Name => Estensioni.NomeEditor;
        public IApplication Parent => app;
        public esriEditState EditState => ws == null ? esriEditState.esriStateNotEditing : esriEditState.esriStateEditing;
        public IWorkspace EditWorkspace => ws;
        internal IEditTemplate Modello { get; private set; }

        /// <summary>The selected features of the focus map's layers over the edited workspace.</summary>
        public int SelectionCount => ws == null ? 0 : ((Mappa)app.Doc.FocusMap).StratiFeature
            .Where(s => ((IDataset)s.FeatureClass).Workspace == ws).Sum(s => ((IFeatureSelection)s).SelectionSet.Count);

        public void StartEditing(IWorkspace workspace)
        {
            if (ws != null) throw new COMException("Sessione di modifica già avviata", unchecked((int)0x80040354));
            var nuovo = (Workspace)workspace;
            nuovo.StartEditing(true);
            ws = nuovo;
            ws.RigaModificata += Modificata;
            app.Avvisa();
            OnStartEditing?.Invoke();
        }

        public void StopEditing(bool saveChanges)
        {
            if (ws == null) throw new COMException("Nessuna sessione di modifica avviata", unchecked((int)0x80040353));
            ws.StopEditing(saveChanges);
            if (saveChanges) OnSaveEdits?.Invoke();
            ws.RigaModificata -= Modificata;
            ws = null;
            inOperazione = false;
            nuove.Clear();
            app.Avvisa();
            OnStopEditing?.Invoke(saveChanges);
        }

        /// <summary>Saves the edits and goes on editing (the Editor menu's Save Edits).</summary>
        internal void SalvaModifiche()
        {
            if (ws == null) throw new COMException("Nessuna sessione di modifica avviata", unchecked((int)0x80040353));
            ws.StopEditing(true);
            ws.StartEditing(true);
            nuove.Clear();
            OnSaveEdits?.Invoke();
        }

        public void StartOperation()
        {
            if (ws == null) throw new COMException("Nessuna sessione di modifica avviata", unchecked((int)0x80040353));
            if (inOperazione) throw new COMException("Un'operazione di modifica è già aperta", unchecked((int)0x80040355));
            ws.StartEditOperation();
            inOperazione = true;
        }

        public void StopOperation(string menuText)
        {
            // menuText is ignored in this stub, whereas ArcMap shows it as the name of the
            // operation on its Undo and Redo menus.
            if (!inOperazione) throw new COMException("Nessuna operazione di modifica aperta", unchecked((int)0x80040353));
            ws.StopEditOperation();
            inOperazione = false;
            app.Doc.UpdateContents();
        }

        public void AbortOperation()
        {
            if (!inOperazione) throw new COMException("Nessuna operazione di modifica aperta", unchecked((int)0x80040353));
            ws.AbortEditOperation();
            nuove.RemoveWhere(r => r.RowState == DataRowState.Detached);
            inOperazione = false;
        }

        /// <summary>
        /// Deletes the selected features of the edited workspace's layers in one edit operation (the host's
        /// Editor menu, Delete); each deleted feature leaves the selection, as the map tells.
        /// </summary>
        internal void EliminaSelezionati()
        {
            var elementi = new List<IRow>();
            foreach (IFeatureSelection strato in ((Mappa)app.Doc.FocusMap).StratiFeature.Where(s => ((IDataset)s.FeatureClass).Workspace == ws))
            {
                strato.SelectionSet.Search(null, false, out ICursor cursore);
                for (IRow r = cursore.NextRow(); r != null; r = cursore.NextRow()) elementi.Add(r);
            }
            Operazione("Elimina", () =>
            {
                // one the listeners deleted with another (a dependent) is gone already
                foreach (IRow r in elementi.Where(r => (((Riga)r).R.RowState & (DataRowState.Deleted | DataRowState.Detached)) == 0)) r.Delete();
            });
        }

        /// <summary>An edit of the host's own (its tools, its Delete) in one edit operation, aborted if it fails.</summary>
        internal void Operazione(string menuText, Action modifica)
        {
            StartOperation();
            try { modifica(); }
            catch
            {
                AbortOperation();
                throw;
            }
            StopOperation(menuText);
        }

        /// <summary>The current template: the layer features are created in (the host's Editor menu chooses it).</summary>
        internal void ImpostaModello(ILayer strato)
        {
            Modello = strato == null ? null : new ModelloModifica(strato);
            OnCurrentTemplateChanged?.Invoke(Modello);
        }

        void Modificata(IRow riga, Modifica modifica)
        {
            DataRow r = ((Riga)riga).R;
            var oggetto = (IObject)riga;
            switch (modifica)
            {
                case Modifica.Creata: nuove.Add(r); break;
                case Modifica.Inserita: if (ws.EventiStore) Evento(r, () => OnCreateFeature?.Invoke(oggetto)); break;
                case Modifica.Modificata:
                    if (nuove.Remove(r)) Evento(r, () => OnCreateFeature?.Invoke(oggetto));
                    else Evento(r, () => OnChangeFeature?.Invoke(oggetto));
                    break;
                case Modifica.Cancellata:
                    nuove.Remove(r);
                    Evento(r, () => OnDeleteFeature?.Invoke(oggetto));
                    break;
            }
        }

        /// <summary>Raises an event for a row; what the listeners store of that same row raises nothing more.</summary>
        void Evento(DataRow riga, Action evento)
        {
            if (!inEvento.Add(riga)) return;
            try { evento(); }
            finally { inEvento.Remove(riga); }
        }
    
        /// <summary>
        /// Snaps the point to the nearest vertex, else to the nearest point of an edge, of the features of
        /// the edited workspace's layers within the document's search tolerance; false if none is in reach.
        /// </summary>
        public bool SnapPoint(IPoint point)
        {
            // Unlike ArcMap, where snapping follows the snap agents and snapping settings, this
            // stub always tries vertices first and then edges, only of the edited workspace's
            // layers, within the document's search tolerance.
            if (ws == null || point == null || point.IsEmpty) return false;
            double tolleranza = app.Doc.SearchTolerance;
            var punto = (NetTopologySuite.Geometries.Point)Geometria.N(point);
            ISpatialFilter filtro = new SpatialFilterClass { Geometry = ((ITopologicalOperator)point).Buffer(tolleranza), SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects };
            NetTopologySuite.Geometries.Coordinate scelto = null;
            double distanza = double.MaxValue;
            bool vertice = false;
            foreach (var strato in ((Mappa)app.Doc.FocusMap).StratiFeature.Where(s => ((IDataset)s.FeatureClass).Workspace == ws))
            {
                IFeatureCursor cursore = strato.FeatureClass.Search(filtro, false);
                for (IFeature f = cursore.NextFeature(); f != null; f = cursore.NextFeature())
                {
                    if (f.Shape == null || f.Shape.IsEmpty) continue;
                    var g = Geometria.N(f.Shape);
                    foreach (var c in g.Coordinates)
                        if (c.Distance(punto.Coordinate) <= tolleranza && (!vertice || c.Distance(punto.Coordinate) < distanza))
                        { scelto = c; distanza = c.Distance(punto.Coordinate); vertice = true; }
                    if (vertice) continue;
                    var vicino = NetTopologySuite.Operation.Distance.DistanceOp.NearestPoints(g is NetTopologySuite.Geometries.IPolygonal ? g.Boundary : g, punto)[0];   // a polygon's edges are its boundary
                    if (vicino.Distance(punto.Coordinate) <= tolleranza && vicino.Distance(punto.Coordinate) < distanza)
                    { scelto = vicino; distanza = vicino.Distance(punto.Coordinate); }
                }
            }
            if (scelto == null) return false;
            point.PutCoords(scelto.X, scelto.Y);
            return true;
        }
    }
}
