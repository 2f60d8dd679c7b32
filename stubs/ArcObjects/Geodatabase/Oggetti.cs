// Stand-in of ArcObjects' geodatabase for the add-in's callers: object classes and objects, row and
// shape changes, feature splits, deletes by query, selection sets by OID lists, query filter
// definitions (DISTINCT, ORDER BY), on the System.Data tables of the core.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriDatasetType { esriDTAny = 1, esriDTFeatureDataset = 4, esriDTFeatureClass = 5, esriDTTable = 10 }

    public interface IObjectClass : IClass
    {
        string AliasName { get; }
        int ObjectClassID { get; }
    }

    public partial interface IClass
    {
        UID CLSID { get; }
        string OIDFieldName { get; }
        void AddField(IField Field);
    }

    public partial interface ITable
    {
        void DeleteSearchedRows(IQueryFilter QueryFilter);
    }

    public partial interface IFeatureClass : IObjectClass
    {
        IField AreaField { get; }
        IField LengthField { get; }
    }

    public interface IObject : IRow
    {
        IObjectClass Class { get; }
    }

    public partial interface IFeature : IObject { }

    public interface IRowChanges
    {
        bool get_ValueChanged(int Index);
        object get_OriginalValue(int Index);
    }

    public interface IFeatureChanges
    {
        bool ShapeChanged { get; }
        IGeometry OriginalShape { get; }
    }

    public interface IFeatureEdit
    {
        ISet Split(IGeometry point);
    }

    public interface IFeatureEdit2 : IFeatureEdit
    {
        ISet SplitWithUpdate(IGeometry splitter);
    }

    public interface IEnumFeature
    {
        IFeature Next();
        void Reset();
    }

    public partial interface ICursor
    {
        IFields Fields { get; }
        int FindField(string Name);
    }

    public partial interface IFeatureCursor
    {
        IFields Fields { get; }
        int FindField(string Name);
    }

    public partial interface ISelectionSet
    {
        void Add(int OID);
        void AddList(int Count, ref int OIDList);
        void RemoveList(int Count, ref int OIDList);
        void Search(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor);
    }

    public interface IQueryFilterDefinition
    {
        string PostfixClause { get; set; }
    }

    public interface IQueryFilterDefinition2 : IQueryFilterDefinition
    {
        string PrefixClause { get; set; }
    }

    [ComImport, Guid("7e4b3c1a-2f4d-4a8e-b6a1-93c5f0e2d417"), CoClass(typeof(QueryFilterClass))]
    public interface QueryFilter : IQueryFilter { }

    public partial class QueryFilterClass : QueryFilter, IQueryFilterDefinition2
    {
        public string PostfixClause { get; set; }
        public string PrefixClause { get; set; }
    }

    internal partial class Tabella : IObjectClass
    {
        static readonly ConditionalWeakTable<DataTable, object> identificativi = new ConditionalWeakTable<DataTable, object>();
        static int ultimoId;

        public string AliasName => Dati.ExtendedProperties[Alias] as string ?? Name;
        /// <summary>
        /// IDs come from one counter per process, so a class can get a different ID on each run; a
        /// geodatabase stores a registered class's ID with the class.
        /// </summary>
        public int ObjectClassID => (int)identificativi.GetValue(Dati, d => Interlocked.Increment(ref ultimoId));
        public UID CLSID => new UIDClass { Value = this is IFeatureClass ? "esriGeoDatabase.Feature" : "esriGeoDatabase.Object" };
        public string OIDFieldName => Dati.Columns[IndiceOID].ColumnName;

        public void AddField(IField Field)
        {
            if (Dati.Columns.Contains(Field.Name)) throw new COMException("Il campo " + Field.Name + " esiste già in " + Name, unchecked((int)0x80040655));
            DataColumn modello = Schema(Name, new FieldsClass { Elenco = { Field } }, null, Ws).Columns[Field.Name];
            var colonna = new DataColumn(modello.ColumnName, modello.DataType) { DateTimeMode = modello.DateTimeMode };
            foreach (object chiave in modello.ExtendedProperties.Keys) colonna.ExtendedProperties[chiave] = modello.ExtendedProperties[chiave];
            colonna.DefaultValue = modello.DefaultValue;
            Dati.Columns.Add(colonna);
            campi = null;
            Ws.Conferma();
        }

        public void DeleteSearchedRows(IQueryFilter QueryFilter)
        {
            foreach (DataRow riga in Seleziona(QueryFilter)) Riga(riga).Delete();
        }

        /// <summary>What a query filter definition asks beyond the where clause: DISTINCT on the subfields, ORDER BY.</summary>
        List<DataRow> Definizione(IQueryFilter filtro, List<DataRow> righe)
        {
            var definizione = filtro as IQueryFilterDefinition2;
            if (definizione == null) return righe;
            if (string.Equals(definizione.PrefixClause?.Trim(), "DISTINCT", StringComparison.OrdinalIgnoreCase))
            {
                var colonne = (filtro.SubFields ?? "*").Split(',').Select(c => c.Trim()).Where(c => c != "*" && c.Length > 0).ToList();
                righe = righe.GroupBy(r => string.Join("\u0001", colonne.Select(c => Convert.ToString(r[c], CultureInfo.InvariantCulture)))).Select(g => g.First()).ToList();
            }
            else if (!string.IsNullOrWhiteSpace(definizione.PrefixClause)) throw new NotSupportedException("IQueryFilterDefinition2.PrefixClause " + definizione.PrefixClause);
            string postfisso = definizione.PostfixClause?.Trim();
            if (string.IsNullOrEmpty(postfisso)) return righe;
            // Only ORDER BY is taken as a postfix clause and only DISTINCT as a prefix; any other
            // clause throws NotSupportedException here, while ArcObjects passes it to the data
            // source.
            if (!postfisso.StartsWith("ORDER BY ", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException("IQueryFilterDefinition.PostfixClause " + postfisso);
            IOrderedEnumerable<DataRow> ordinate = null;
            foreach (string chiave in postfisso.Substring(9).Split(','))
            {
                string[] parti = chiave.Trim().Split(' ');
                string colonna = parti[0].Trim('"', '[', ']');
                bool discendente = parti.Length > 1 && parti[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                Func<DataRow, object> valore = r => r[colonna] is DBNull ? null : r[colonna];
                ordinate = ordinate == null ? (discendente ? righe.OrderByDescending(valore) : righe.OrderBy(valore))
                                            : (discendente ? ordinate.ThenByDescending(valore) : ordinate.ThenBy(valore));
            }
            return ordinate.ToList();
        }
    }

    internal partial class ClasseFeature
    {
        /// <summary>
        /// The fields are found only under these fixed names; ArcObjects gives the area and length
        /// fields the workspace keeps for the class, whatever their names.
        /// </summary>
        public IField AreaField => CampoSeEsiste("SHAPE_Area");
        public IField LengthField => CampoSeEsiste("SHAPE_Length");
        IField CampoSeEsiste(string nome) => FindField(nome) < 0 ? null : Fields.get_Field(FindField(nome));
    }

    internal partial class Riga : IObject, IRowChanges
    {
        object[] originali;

        /// <summary>The values as last stored (or read): what the row's changes are measured from.</summary>
        internal void Fotografa() => originali = R.RowState == DataRowState.Deleted || R.RowState == DataRowState.Detached ? originali : R.ItemArray;

        public IObjectClass Class => T;
        public bool get_ValueChanged(int Index) => !Equals(originali[Index], R[Index]);
        public object get_OriginalValue(int Index) => originali[Index];
    }

    internal partial class Feature : IFeatureChanges, IFeatureEdit2
    {
        public bool ShapeChanged
        {
            get { ScriviForma(); return get_ValueChanged(T.IndiceForma); }
        }

        public IGeometry OriginalShape => get_OriginalValue(T.IndiceForma) is string wkt ? T.LeggiForma(wkt) : null;

        /// <summary>The line's two parts at the point nearest the splitter.</summary>
        IGeometry[] Parti(IGeometry splitter)
        {
            // Only polylines split here and any other shape throws NotSupportedException, while
            // ArcObjects also splits polygons.
            var linea = Shape as PolylineClass ?? throw new NotSupportedException("IFeatureEdit.Split of a " + Shape?.GeometryType);
            var indicizzata = new LengthIndexedLine(linea.G);
            double punto = indicizzata.Project(Geometria.N(splitter).Coordinate);
            if (punto <= 0 || punto >= linea.G.Length) throw new COMException("Il punto di divisione è all'estremo della linea", unchecked((int)0x80040258));
            return new[] { indicizzata.ExtractLine(0, punto), indicizzata.ExtractLine(punto, linea.G.Length) }
                   .Select(g => (IGeometry)Geometria.Da(g, 1, linea.SpatialReference)).ToArray();
        }

        Feature Copia(IGeometry forma)
        {
            var nuova = (Feature)T.CreateRow();
            for (int i = 0; i < R.Table.Columns.Count; i++)
                if (i != T.IndiceOID && i != T.IndiceForma) nuova.R[i] = R[i];
            nuova.Shape = forma;
            nuova.Store();
            return nuova;
        }

        public ISet Split(IGeometry point)
        {
            IGeometry[] parti = Parti(point);
            var nuove = new SetClass();
            foreach (IGeometry parte in parti) nuove.Add(Copia(parte));
            Delete();
            return nuove;
        }

        public ISet SplitWithUpdate(IGeometry splitter)
        {
            IGeometry[] parti = Parti(splitter);
            var nuove = new SetClass();
            nuove.Add(Copia(parti[1]));
            Shape = parti[0];
            Store();
            return nuove;
        }
    }

    internal partial class Cursore
    {
        public IFields Fields => tabella.Fields;
        public int FindField(string Name) => tabella.FindField(Name);
    }

    internal partial class InsiemeSelezione
    {
        /// <summary>The table whose rows the OIDs name (set by whoever hands the set out).</summary>
        internal Tabella Tabella;

        public void Add(int OID) => Oid.Add(OID);

        public void AddList(int Count, ref int OIDList)
        {
            for (int i = 0; i < Count; i++) Oid.Add(Unsafe.Add(ref OIDList, i));
        }

        public void RemoveList(int Count, ref int OIDList)
        {
            for (int i = 0; i < Count; i++) Oid.Remove(Unsafe.Add(ref OIDList, i));
        }

        public void Search(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor)
        {
            var tabella = Tabella ?? throw new NotSupportedException("ISelectionSet.Search of a set with no table");
            Cursor = new Cursore(tabella, tabella.Seleziona(QueryFilter).Where(r => Oid.Contains((int)r[tabella.IndiceOID])).ToList(), Recycling);
        }
    }
}

namespace ESRI.ArcGIS.esriSystem
{
    public interface ISet
    {
        int Count { get; }
        void Add(object unk);
        object Next();
        void Reset();
    }

    public class SetClass : ISet
    {
        readonly List<object> elementi = new List<object>();
        int prossimo;
        public int Count => elementi.Count;
        public void Add(object unk) { if (!elementi.Contains(unk)) elementi.Add(unk); }
        public object Next() => prossimo < elementi.Count ? elementi[prossimo++] : null;
        public void Reset() => prossimo = 0;
    }
}
