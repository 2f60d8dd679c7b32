// Stand-in of an ArcMap map (data frame): its layers and standalone tables, the selection of its
// feature layers, its extent as the active view, its graphics and the events the add-in listens to.
// Nothing is drawn: a refresh only tells the host that the map changed.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    internal class Mappa : IMap, IActiveView, IActiveViewEvents_Event, IGraphicsContainer, IGraphicsContainerSelect, IStandaloneTableCollection
    {
        internal readonly List<ILayer> Strati = new List<ILayer>();
        internal readonly List<IStandaloneTable> Tabelle = new List<IStandaloneTable>();
        readonly List<IElement> elementi = new List<IElement>();
        readonly List<IElement> selezionati = new List<IElement>();
        internal readonly Trasformazione Schermo = new Trasformazione();

        public event IActiveViewEvents_SelectionChangedEventHandler SelectionChanged;
        public event IActiveViewEvents_ItemDeletedEventHandler ItemDeleted;
        /// <summary>For the host: the map's layers, selection or view changed.</summary>
        internal event Action Cambiata;

        internal Mappa() { Schermo.Predefiniti = EstensioneCompleta; }

        public string Name { get; set; } = "Layers";
        public ISpatialReference SpatialReference { get; set; }
        public esriUnits MapUnits { get; set; }
        public esriUnits DistanceUnits { get; set; }
        /// <summary>Drawing held while true (nothing is drawn: the flag is kept).</summary>
        internal bool DisegnoSospeso;
        public void DelayDrawing(bool delay) => DisegnoSospeso = delay;
        public IMap FocusMap => this;

        internal static IEnumerable<ILayer> Tutti(IEnumerable<ILayer> strati)
        {
            foreach (ILayer strato in strati)
            {
                yield return strato;
                if (strato is ICompositeLayer gruppo)
                    foreach (ILayer interno in Tutti(Enumerable.Range(0, gruppo.Count).Select(gruppo.get_Layer))) yield return interno;
            }
        }

        internal IEnumerable<FeatureLayerClass> StratiFeature => Tutti(Strati).OfType<FeatureLayerClass>().Where(s => s.Valid);

        public int LayerCount => Strati.Count;
        public ILayer get_Layer(int Index) => Strati[Index];

        public IEnumLayer get_Layers(UID uid, bool recursive)
        {
            if (uid != null) throw new NotSupportedException("IMap.get_Layers by interface UID");
            return new ElencoStrati(recursive ? Tutti(Strati) : Strati);
        }

        /// <summary>A new layer goes on top; the first one gives the map its spatial reference.</summary>
        public void AddLayer(ILayer Layer)
        {
            Strati.Insert(0, Layer);
            if (SpatialReference == null) SpatialReference = (Layer as IFeatureLayer)?.FeatureClass is IGeoDataset g ? g.SpatialReference : null;
            Cambiata?.Invoke();
        }

        public void DeleteLayer(ILayer Layer)
        {
            if (!Strati.Remove(Layer))
                foreach (GroupLayerClass gruppo in Tutti(Strati).OfType<GroupLayerClass>().ToList()) gruppo.Strati.Remove(Layer);
            ItemDeleted?.Invoke(Layer);
            Cambiata?.Invoke();
        }

        public ISelection FeatureSelection => new SelezioneMappa(StratiFeature.SelectMany(s =>
            ((InsiemeSelezione)((IFeatureSelection)s).SelectionSet).Oid.ToList().Select(oid => s.FeatureClass.GetFeature(oid))));

        public int SelectionCount => StratiFeature.Sum(s => ((IFeatureSelection)s).SelectionSet.Count);

        public void ClearSelection()
        {
            foreach (FeatureLayerClass strato in StratiFeature) strato.Clear();
            foreach (StandaloneTableClass tabella in Tabelle.OfType<StandaloneTableClass>().Where(t => t.Valid)) ((InsiemeSelezione)tabella.SelectionSet).Oid.Clear();
            SelezioneCambiata();
        }

        /// <summary>Selects, as a user does on the map, the features of the visible selectable layers a shape touches.</summary>
        internal void SelezionaConForma(IGeometry forma, bool aggiungi)
        {
            foreach (FeatureLayerClass strato in StratiFeature.Where(s => s.Visible && s.Selectable))
                strato.Seleziona(new SpatialFilterClass { Geometry = forma, SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects },
                                      aggiungi ? esriSelectionResultEnum.esriSelectionResultAdd : esriSelectionResultEnum.esriSelectionResultNew, false);
            SelezioneCambiata();
        }

        internal void SelezioneCambiata()
        {
            SelectionChanged?.Invoke();
            Cambiata?.Invoke();
        }

        /// <summary>A layer's selection changed: the map tells it when the layer is one of its own.</summary>
        internal void SelezioneDi(FeatureLayerClass strato)
        {
            if (StratiFeature.Contains(strato)) SelezioneCambiata();
        }

        /// <summary>A deleted feature leaves the selection of the map's layers of its class.</summary>
        internal void Cancellata(IRow riga)
        {
            bool cambiata = false;
            foreach (FeatureLayerClass strato in StratiFeature.Where(s => s.FeatureClass == riga.Table))
                cambiata |= ((InsiemeSelezione)((IFeatureSelection)strato).SelectionSet).Oid.Remove(riga.OID);
            if (cambiata) SelezioneCambiata();
        }

        /// <summary>The envelope of every feature of the map's feature layers (the view's extent until one is set).</summary>
        IEnvelope EstensioneCompleta()
        {
            var totale = new NetTopologySuite.Geometries.Envelope();
            foreach (FeatureLayerClass strato in StratiFeature)
            {
                IFeatureCursor cursore = strato.FeatureClass.Search(null, false);
                for (IFeature f = cursore.NextFeature(); f != null; f = cursore.NextFeature())
                    if (f.Shape != null && !f.Shape.IsEmpty) totale.ExpandToInclude(Geometria.N(f.Shape).EnvelopeInternal);
            }
            if (totale.IsNull) return null;
            var busta = new EnvelopeClass { SpatialReference = SpatialReference };
            busta.PutCoords(totale.MinX, totale.MinY, totale.MaxX, totale.MaxY);
            return busta;
        }

        // IActiveView
        public IEnvelope Extent
        {
            get { return Schermo.VisibleBounds ?? new EnvelopeClass { SpatialReference = SpatialReference }; }
            set { Schermo.VisibleBounds = value; Cambiata?.Invoke(); }
        }

        public IScreenDisplay ScreenDisplay => Schermo;
        public void Refresh() => Cambiata?.Invoke();
        public void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope) => Cambiata?.Invoke();

        // IStandaloneTableCollection
        public int StandaloneTableCount => Tabelle.Count;
        public IStandaloneTable get_StandaloneTable(int Index) => Tabelle[Index];
        public void AddStandaloneTable(IStandaloneTable Table) { Tabelle.Add(Table); Cambiata?.Invoke(); }
        public void RemoveStandaloneTable(IStandaloneTable Table) { Tabelle.Remove(Table); ItemDeleted?.Invoke(Table); Cambiata?.Invoke(); }

        // IGraphicsContainer, IGraphicsContainerSelect
        public void AddElement(IElement Element, int zorder) { elementi.Add(Element); Cambiata?.Invoke(); }
        public void DeleteAllElements() { elementi.Clear(); selezionati.Clear(); Cambiata?.Invoke(); }
        public int ElementSelectionCount => selezionati.Count;
        public void SelectAllElements() { selezionati.Clear(); selezionati.AddRange(elementi); }
        public IElement SelectedElement(int Index) => selezionati[Index];
    }

    /// <summary>The features selected in a map when it was asked, one after the other.</summary>
    internal class SelezioneMappa : ISelection, IEnumFeature
    {
        readonly List<IFeature> elementi;
        int prossimo;
        internal SelezioneMappa(IEnumerable<IFeature> elementi) { this.elementi = elementi.ToList(); }
        public IFeature Next() => prossimo < elementi.Count ? elementi[prossimo++] : null;
        public void Reset() => prossimo = 0;
    }

    /// <summary>A graphic element of the map: a shape the user drew.</summary>
    internal class Elemento : IElement
    {
        public IGeometry Geometry { get; set; }
    }
}
