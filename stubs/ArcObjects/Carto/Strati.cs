// Stand-in of ArcObjects' layers and standalone tables for the add-in: feature layers (selection,
// definition query, field infos, display expression, relates), group layers, standalone tables, WMS
// layers. Renderers and label properties are held values (their text in a map document). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using System.Xml.Linq;

namespace ESRI.ArcGIS.Carto
{
    /// <summary>A renderer or a set of label properties: a value a layer holds, as its map document keeps it.</summary>
    internal class ValoreConservato : IFeatureRenderer, IAnnotateLayerPropertiesCollection, IClone
    {
        internal readonly string Testo;
        internal ValoreConservato(string testo) { Testo = testo; }
        public IClone Clone() => new ValoreConservato(Testo);
        public bool IsEqual(IClone other) => other is ValoreConservato v && v.Testo == Testo;
    }

    internal class EspressioneVisualizzazione : IDisplayExpressionProperties
    {
        public string Expression { get; set; }
        public bool IsExpressionSimple { get; set; } = true;
    }

    internal class ElencoStrati : IEnumLayer
    {
        readonly List<ILayer> strati;
        int prossimo;
        internal ElencoStrati(IEnumerable<ILayer> strati) { this.strati = strati.ToList(); }
        public ILayer Next() => prossimo < strati.Count ? strati[prossimo++] : null;
        public void Reset() => prossimo = 0;
    }

    internal class ElencoRelazioni : IEnumRelationshipClass
    {
        readonly List<IRelationshipClass> relazioni;
        int prossimo;
        internal ElencoRelazioni(IEnumerable<IRelationshipClass> relazioni) { this.relazioni = relazioni.ToList(); }
        public IRelationshipClass Next() => prossimo < relazioni.Count ? relazioni[prossimo++] : null;
        public void Reset() => prossimo = 0;
    }

    /// <summary>What a feature layer and a standalone table share: their table's fields as shown, display string, relates.</summary>
    internal class VistaTabella
    {
        readonly Func<ITable> tabella;
        internal readonly InfoCampi Info;
        internal readonly EspressioneVisualizzazione Espressione = new EspressioneVisualizzazione();
        internal readonly List<IRelationshipClass> Relazioni = new List<IRelationshipClass>();

        internal VistaTabella(Func<ITable> tabella)
        {
            this.tabella = tabella;
            Info = new InfoCampi(() => tabella()?.Fields);
        }

        IFields Campi => tabella()?.Fields ?? new FieldsClass();
        internal int FieldCount => Campi.FieldCount;
        internal IField Campo(int i) => Campi.get_Field(i);
        internal IFieldInfo InfoCampo(int i) => Info.Di(Campo(i));

        internal IField PerAlias(string alias)
        {
            return Enumerable.Range(0, FieldCount).Select(Campo).FirstOrDefault(c => string.Equals(Info.Di(c).Alias, alias, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The display expression: a simple one names fields in brackets; by default the first text field, else the OID.</summary>
        internal IDisplayExpressionProperties Proprieta
        {
            get
            {
                if (Espressione.Expression == null && tabella() != null)
                {
                    IField testo = Enumerable.Range(0, FieldCount).Select(Campo).FirstOrDefault(c => c.Type == esriFieldType.esriFieldTypeString);
                    Espressione.Expression = "[" + (testo?.Name ?? ((IClass)tabella()).OIDFieldName) + "]";
                }
                return Espressione;
            }
        }

        /// <summary>The display string of an object: a simple expression is one field in brackets.</summary>
        internal string Stringa(IObject oggetto)
        {
            // Only a simple expression naming one field in brackets is read here, and anything
            // else throws. ArcObjects also evaluates scripted and multi-field expressions.
            Match campo = Regex.Match(Proprieta.Expression ?? "", @"^\s*\[([^\]]+)\]\s*$");
            if (!Proprieta.IsExpressionSimple || !campo.Success) throw new NotSupportedException("IDisplayString.FindDisplayString of the expression " + Proprieta.Expression);
            int i = oggetto.Fields.FindField(campo.Groups[1].Value);
            return i < 0 ? "" : Convert.ToString(oggetto.get_Value(i), CultureInfo.CurrentCulture);
        }
    }

    public partial class FeatureLayerClass : IGeoFeatureLayer, IFeatureLayerDefinition, ILayerFields, IOrderedLayerFields, IDisplayString,
                                             IDataLayer, IDisplayTable, IRelationshipClassCollection, IRelationshipClassCollectionEdit, IMapLayerInfo
    {
        VistaTabella vista;
        VistaTabella Vista => vista ?? (vista = new VistaTabella(() => (ITable)FeatureClass));
        /// <summary>The map document element the layer was read from: its data source is kept when the data can't be opened.</summary>
        internal XElement Sorgente;

        public bool Visible { get; set; } = true;
        public bool Valid => FeatureClass != null;
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
        public bool Selectable { get; set; } = true;
        public IFeatureRenderer Renderer { get; set; }
        public IAnnotateLayerPropertiesCollection AnnotationProperties { get; set; }
        public bool DisplayAnnotation { get; set; }
        public bool ScaleSymbols { get; set; }
        public string DefinitionExpression { get; set; }

        public int FieldCount => Vista.FieldCount;
        public IField get_Field(int Index) => Vista.Campo(Index);
        public IFieldInfo get_FieldInfo(int Index) => Vista.InfoCampo(Index);
        public IField FindFieldByAlias(string Alias) => Vista.PerAlias(Alias);
        public IFieldInfoSet FieldInfos => Vista.Info;
        public IDisplayExpressionProperties ExpressionProperties => Vista.Proprieta;
        public string FindDisplayString(IObject pObject) => Vista.Stringa(pObject);
        public ITable DisplayTable => (ITable)FeatureClass;

        public IName DataSourceName
        {
            get { return ((IDataset)FeatureClass)?.FullName; }
            set { FeatureClass = (IFeatureClass)value.Open(); }
        }

        public IEnumRelationshipClass RelationshipClasses => new ElencoRelazioni(Vista.Relazioni);
        public void AddRelationshipClass(IRelationshipClass RelationshipClass) { if (!Vista.Relazioni.Contains(RelationshipClass)) Vista.Relazioni.Add(RelationshipClass); }
        public void RemoveRelationshipClass(IRelationshipClass RelationshipClass) => Vista.Relazioni.Remove(RelationshipClass);
        internal InfoCampi Info => Vista.Info;
        internal EspressioneVisualizzazione Espressione => Vista.Espressione;

        /// <summary>The layer's selection set, bound to its feature class.</summary>
        ISelectionSet IFeatureSelection.SelectionSet
        {
            get
            {
                var insieme = SelectionSet as InsiemeSelezione;
                if (insieme != null) insieme.Tabella = FeatureClass as Tabella;
                return SelectionSet;
            }
            set { SelectionSet = value; }
        }

        InsiemeSelezione Selezione => (InsiemeSelezione)((IFeatureSelection)this).SelectionSet;

        /// <summary>A filter that also applies the layer's definition query.</summary>
        internal IQueryFilter Filtro(IQueryFilter filtro)
        {
            if (string.IsNullOrWhiteSpace(DefinitionExpression)) return filtro;
            string where = string.IsNullOrWhiteSpace(filtro?.WhereClause) ? DefinitionExpression : "(" + DefinitionExpression + ") AND (" + filtro.WhereClause + ")";
            var spaziale = filtro as ISpatialFilter;
            if (spaziale != null) return new SpatialFilterClass { WhereClause = where, SubFields = spaziale.SubFields, Geometry = spaziale.Geometry, GeometryField = spaziale.GeometryField, SpatialRel = spaziale.SpatialRel };
            return new QueryFilterClass { WhereClause = where, SubFields = filtro?.SubFields ?? "*" };
        }

        /// <summary>For the document: a layer's selection changed by code (ArcMap then tells the map's SelectionChanged).</summary>
        internal static event Action<FeatureLayerClass> SelezioneModificata;

        public void Add(IFeature Feature) { Selezione.Add(Feature.OID); SelezioneModificata?.Invoke(this); }
        public void Clear() => Selezione.Oid.Clear();

        public void SelectFeatures(IQueryFilter Filter, esriSelectionResultEnum Method, bool justOne)
        {
            Seleziona(Filter, Method, justOne);
            SelezioneModificata?.Invoke(this);
        }

        /// <summary>The selection by a filter, told by whoever asks for it.</summary>
        internal void Seleziona(IQueryFilter Filter, esriSelectionResultEnum Method, bool justOne)
        {
            var trovate = new List<int>();
            IFeatureCursor cursore = FeatureClass.Search(Filtro(Filter), true);
            for (IFeature f = cursore.NextFeature(); f != null && !(justOne && trovate.Count > 0); f = cursore.NextFeature()) trovate.Add(f.OID);
            if (Method == esriSelectionResultEnum.esriSelectionResultNew) Clear();
            foreach (int oid in trovate) Selezione.Add(oid);
        }
    }

    public class GroupLayerClass : GroupLayer, ICompositeLayer
    {
        internal readonly List<ILayer> Strati = new List<ILayer>();
        public string Name { get; set; } = "Nuovo gruppo";
        public bool Visible { get; set; } = true;
        public bool Valid => true;
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
        public bool Expanded { get; set; }
        public int Count => Strati.Count;
        public ILayer get_Layer(int Index) => Strati[Index];
        public void Add(ILayer Layer) => Strati.Add(Layer);
        public void Delete(ILayer Layer) => Strati.Remove(Layer);
    }

    public class StandaloneTableClass : StandaloneTable, ITableSelection, ITableFields, IDisplayString, IDataLayer, IDisplayTable,
                                        IRelationshipClassCollection, IRelationshipClassCollectionEdit
    {
        ITable tabella;
        string nome;
        internal XElement Sorgente;
        VistaTabella vista;
        VistaTabella Vista => vista ?? (vista = new VistaTabella(() => tabella));

        public string Name { get { return nome ?? (tabella as IDataset)?.Name; } set { nome = value; } }
        public bool Valid => tabella != null;

        public ITable Table
        {
            get { return tabella; }
            set { tabella = value; SelectionSet = new InsiemeSelezione(new int[0]) { Tabella = value as Tabella }; }
        }

        public ISelectionSet SelectionSet { get; set; }
        public int FieldCount => Vista.FieldCount;
        public IField get_Field(int Index) => Vista.Campo(Index);
        public IFieldInfo get_FieldInfo(int Index) => Vista.InfoCampo(Index);
        public IField FindFieldByAlias(string Alias) => Vista.PerAlias(Alias);
        public IDisplayExpressionProperties ExpressionProperties => Vista.Proprieta;
        public string FindDisplayString(IObject pObject) => Vista.Stringa(pObject);
        public ITable DisplayTable => tabella;

        public IName DataSourceName
        {
            get { return (tabella as IDataset)?.FullName; }
            set { Table = (ITable)value.Open(); }
        }

        public IEnumRelationshipClass RelationshipClasses => new ElencoRelazioni(Vista.Relazioni);
        public void AddRelationshipClass(IRelationshipClass RelationshipClass) { if (!Vista.Relazioni.Contains(RelationshipClass)) Vista.Relazioni.Add(RelationshipClass); }
        public void RemoveRelationshipClass(IRelationshipClass RelationshipClass) => Vista.Relazioni.Remove(RelationshipClass);
        internal InfoCampi Info => Vista.Info;
        internal EspressioneVisualizzazione Espressione => Vista.Espressione;
    }

    /// <summary>A layer of a WMS service; the stand-in reaches no service, so it holds only its name.</summary>
    public class WMSMapLayerClass : ILayer
    {
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>
        /// This is always false here, as no service is reached. In ArcObjects a WMS layer reports
        /// true once its service connection works.
        /// </summary>
        public bool Valid => false;
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
    }
}
