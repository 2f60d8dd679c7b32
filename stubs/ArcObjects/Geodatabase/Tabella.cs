// Stand-in of ArcObjects' tables and feature classes: a System.Data table with the fields' metadata
// in its extended properties and the shape as WKT; where clauses through DataTable.Select,
// spatial filters through NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    internal partial class Tabella : ITable, IDataset
    {
        internal const string Forma = "Forma", CampoForma = "CampoForma", Riferimento = "RiferimentoSpaziale", Dataset = "FeatureDataset",
                              Tipo = "TipoCampo", Obbligatorio = "NonNullable", NomeDominio = "Dominio", Alias = "Alias", Lunghezza = "Lunghezza", ProssimoOID = "ProssimoOID";
        internal readonly Workspace Ws;
        internal readonly DataTable Dati;
        FieldsClass campi;

        internal Tabella(Workspace ws, DataTable dati) { Ws = ws; Dati = dati; }

        public string Name => Dati.TableName;
        public string BrowseName => Name;
        public IWorkspace Workspace => Ws;
        public void Delete() => Ws.Rimuovi(this);

        internal static Type TipoColonna(esriFieldType tipo)
        {
            switch (tipo)
            {
                case esriFieldType.esriFieldTypeSmallInteger: return typeof(short);
                case esriFieldType.esriFieldTypeInteger: case esriFieldType.esriFieldTypeOID: return typeof(int);
                case esriFieldType.esriFieldTypeSingle: return typeof(float);
                case esriFieldType.esriFieldTypeDouble: return typeof(double);
                case esriFieldType.esriFieldTypeDate: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        /// <summary>The table of a new dataset, from its fields (an OID field is added if none is given).</summary>
        internal static DataTable Schema(string nome, IFields campi, string campoForma, Workspace ws)
        {
            var dati = new DataTable(nome);
            var elenco = Enumerable.Range(0, campi.FieldCount).Select(campi.get_Field).ToList();
            if (!elenco.Any(c => c.Type == esriFieldType.esriFieldTypeOID))
                elenco.Insert(0, new FieldClass { Name_2 = "OBJECTID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
            foreach (IField campo in elenco)
            {
                // kept, not enforced: a geodatabase may hold rows that the checks must find
                var colonna = new DataColumn(campo.Name, TipoColonna(campo.Type));
                if (!campo.IsNullable) colonna.ExtendedProperties[Obbligatorio] = "true";
                if (colonna.DataType == typeof(DateTime)) colonna.DateTimeMode = DataSetDateTime.Unspecified;
                colonna.ExtendedProperties[Tipo] = campo.Type.ToString();
                Predefinito(colonna, campo);
                if (campo.AliasName != null) colonna.ExtendedProperties[Alias] = campo.AliasName;
                if (campo.Length > 0) colonna.ExtendedProperties[Lunghezza] = campo.Length.ToString(CultureInfo.InvariantCulture);
                if (campo.Domain != null)
                {
                    colonna.ExtendedProperties[NomeDominio] = campo.Domain.Name;
                    ws.RegistraDominio(campo.Domain);
                }
                if (campo.Type == esriFieldType.esriFieldTypeGeometry && (campoForma == null || campoForma.Equals(campo.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    dati.ExtendedProperties[Forma] = campo.GeometryDef.GeometryType.ToString();
                    dati.ExtendedProperties[CampoForma] = campo.Name;
                    dati.ExtendedProperties[Riferimento] = campo.GeometryDef.SpatialReference?.Name ?? "Unknown";
                }
                dati.Columns.Add(colonna);
            }
            dati.ExtendedProperties[ProssimoOID] = ws.PrimoOID.ToString(CultureInfo.InvariantCulture);
            return dati;
        }

        int indiceOID = -1;
        internal int IndiceOID => indiceOID >= 0 ? indiceOID : (indiceOID = Dati.Columns.Cast<DataColumn>().First(c => (string)c.ExtendedProperties[Tipo] == "esriFieldTypeOID").Ordinal);
        internal virtual int IndiceForma => -1;

        public IFields Fields => campi ?? (campi = CostruisciCampi());

        FieldsClass CostruisciCampi()
        {
            var risultato = new FieldsClass();
            foreach (DataColumn colonna in Dati.Columns)
            {
                var tipo = (esriFieldType)Enum.Parse(typeof(esriFieldType), (string)colonna.ExtendedProperties[Tipo]);
                var campo = new FieldClass { Name_2 = colonna.ColumnName, Type_2 = tipo, IsNullable_2 = !colonna.ExtendedProperties.ContainsKey(Obbligatorio), AliasName_2 = colonna.ExtendedProperties[Alias] as string ?? colonna.ColumnName };
                if (colonna.ExtendedProperties[Lunghezza] is string lunghezza) campo.Length_2 = int.Parse(lunghezza, CultureInfo.InvariantCulture);
                if (colonna.ExtendedProperties[NomeDominio] is string dominio) campo.Domain_2 = Ws.Dominio(dominio);
                campo.DefaultValue = colonna.DefaultValue;
                if (colonna.Ordinal == IndiceForma)
                    campo.GeometryDef_2 = new GeometryDefClass { GeometryType_2 = ((IFeatureClass)this).ShapeType, SpatialReference_2 = ((IGeoDataset)this).SpatialReference };
                risultato.AddField(campo);
            }
            return risultato;
        }

        public int FindField(string name) => Fields.FindField(name);

        internal int NuovoOID()
        {
            int oid = int.Parse((string)Dati.ExtendedProperties[ProssimoOID], CultureInfo.InvariantCulture);
            Dati.ExtendedProperties[ProssimoOID] = (oid + 1).ToString(CultureInfo.InvariantCulture);
            return oid;
        }

        internal virtual Riga Riga(DataRow riga) => new Riga(this, riga);

        /// <summary>The rows a query filter selects, in OID order.</summary>
        internal List<DataRow> Seleziona(IQueryFilter filtro)
        {
            string ordine = "[" + Dati.Columns[IndiceOID].ColumnName + "] ASC";
            // SubFields are ignored here, so every column stays readable, and the rows come in
            // ascending OID order, which ArcObjects does not promise.
            IEnumerable<DataRow> righe = Dati.Select(string.IsNullOrWhiteSpace(filtro?.WhereClause) ? "" : Sql(filtro.WhereClause), ordine);
            var spaziale = filtro as ISpatialFilter;
            if (spaziale?.Geometry != null)
            {
                // Only intersects and contains are handled; ArcObjects also offers relations such
                // as within, touches and overlaps, which throw NotSupportedException here.
                if (spaziale.SpatialRel != esriSpatialRelEnum.esriSpatialRelIntersects && spaziale.SpatialRel != esriSpatialRelEnum.esriSpatialRelContains) throw new NotSupportedException("ISpatialFilter.SpatialRel " + spaziale.SpatialRel);
                var area = Geometria.N(spaziale.Geometry);
                bool contiene = spaziale.SpatialRel == esriSpatialRelEnum.esriSpatialRelContains;   // the filter's geometry contains the feature
                righe = righe.Where(r => r[IndiceForma] is string wkt && (contiene ? area.Contains(Geometria.N(LeggiForma(wkt))) : area.Intersects(Geometria.N(LeggiForma(wkt)))));
            }
            return Definizione(filtro, righe.ToList());
        }

        internal IGeometry LeggiForma(string wkt)
        {
            var classe = (IFeatureClass)this;
            return Geometria.DaWkt(wkt, Geometria.DimensioneDi(classe.ShapeType), ((IGeoDataset)this).SpatialReference);
        }

        /// <summary>ArcGIS's SQL as a DataTable expression: "FIELD" becomes [FIELD], date '...' becomes #...#.</summary>
        internal static string Sql(string where)
        {
            // Only quoted names, date literals and != are rewritten; functions that DataTable
            // expressions lack, such as UPPER, fail in DataTable.Select, while ArcObjects hands
            // the clause to the data source.
            var sql = new StringBuilder();
            for (int i = 0; i < where.Length; i++)
            {
                char c = where[i];
                if (c == '\'')
                {
                    int fine = i + 1;
                    while (fine < where.Length && (where[fine] != '\'' || (fine + 1 < where.Length && where[fine + 1] == '\'')))
                        fine += where[fine] == '\'' ? 2 : 1;
                    string letterale = where.Substring(i, Math.Min(fine + 1, where.Length) - i);
                    string prima = sql.ToString().TrimEnd();
                    int parola = prima.Length - prima.Reverse().TakeWhile(char.IsLetter).Count();
                    string chiave = prima.Substring(parola).ToLowerInvariant();
                    if (chiave == "date" || chiave == "timestamp")
                    {
                        sql.Length = parola;
                        letterale = "#" + letterale.Trim('\'') + "#";
                    }
                    sql.Append(letterale);
                    i = fine;
                }
                else if (c == '"')
                {
                    int fine = where.IndexOf('"', i + 1);
                    sql.Append('[').Append(where, i + 1, fine - i - 1).Append(']');
                    i = fine;
                }
                else if (c == '!' && i + 1 < where.Length && where[i + 1] == '=') { sql.Append("<>"); i++; }
                else sql.Append(c);
            }
            return sql.ToString();
        }

        ICursor ITable.Search(IQueryFilter queryFilter, bool recycling) => new Cursore(this, Seleziona(queryFilter), recycling);
        ICursor ITable.Update(IQueryFilter queryFilter, bool recycling) => new Cursore(this, Seleziona(queryFilter), recycling);
        ICursor ITable.Insert(bool useBuffering) => new Cursore(this, null, false, useBuffering);
        public IRowBuffer CreateRowBuffer() => Riga(Dati.NewRow());

        public IRow CreateRow()
        {
            return Inserisci(CreateRowBuffer(), false);
        }

        /// <summary>Adds a row with the buffer's values and a new OID.</summary>
        internal Riga Inserisci(IRowBuffer buffer, bool rinvia, Modifica modifica = Modifica.Creata)
        {
            var sorgente = (Riga)buffer;
            sorgente.ScriviForma();
            DataRow nuova = Dati.NewRow();
            foreach (DataColumn colonna in Dati.Columns)
                if (colonna.Ordinal != IndiceOID) nuova[colonna] = sorgente.R[colonna];
            nuova[IndiceOID] = NuovoOID();
            Dati.Rows.Add(nuova);
            Riga riga = Riga(nuova);
            Ws.Registra(riga, modifica, rinvia);
            return riga;
        }

        public IRow GetRow(int OID)
        {
            DataRow riga = Dati.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && (int)r[IndiceOID] == OID);
            return riga == null ? throw new COMException("Nessuna riga con OID " + OID + " in " + Name, unchecked((int)0x80040302)) : Riga(riga);
        }

        public int RowCount(IQueryFilter queryFilter) => Seleziona(queryFilter).Count;
    }

    internal partial class ClasseFeature : Tabella, IFeatureClass, IGeoDataset
    {
        internal ClasseFeature(Workspace ws, DataTable dati) : base(ws, dati) { }

        public string ShapeFieldName => (string)Dati.ExtendedProperties[CampoForma];
        public esriGeometryType ShapeType => (esriGeometryType)Enum.Parse(typeof(esriGeometryType), (string)Dati.ExtendedProperties[Forma]);
        public ISpatialReference SpatialReference => new RiferimentoSpaziale((string)Dati.ExtendedProperties[Riferimento]);
        internal override int IndiceForma => Dati.Columns[ShapeFieldName].Ordinal;
        internal override Riga Riga(DataRow riga) => new Feature(this, riga);

        public IFeatureCursor Search(IQueryFilter filter, bool recycling) => new Cursore(this, Seleziona(filter), recycling);
        public IFeatureCursor Update(IQueryFilter filter, bool recycling) => new Cursore(this, Seleziona(filter), recycling);
        public IFeatureCursor Insert(bool useBuffering) => new Cursore(this, null, false, useBuffering);
        public IFeature CreateFeature() => (IFeature)CreateRow();
        public IFeatureBuffer CreateFeatureBuffer() => (IFeatureBuffer)CreateRowBuffer();
        public IFeature GetFeature(int ID) => (IFeature)GetRow(ID);
        public int FeatureCount(IQueryFilter queryFilter) => RowCount(queryFilter);
    }

    internal partial class Riga : IRow
    {
        internal readonly Tabella T;
        internal DataRow R;

        internal Riga(Tabella tabella, DataRow riga) { T = tabella; R = riga; Fotografa(); }

        internal virtual void Lega(DataRow riga) { R = riga; Fotografa(); }
        internal virtual void ScriviForma() { }

        public IFields Fields => T.Fields;
        public bool HasOID => true;
        public int OID => (int)R[T.IndiceOID];
        public ITable Table => T;
        public Indicizzato<object> Value => new Indicizzato<object>(get_Value, set_Value);

        public virtual object get_Value(int index) => R[index];

        public virtual void set_Value(int index, object value)
        {
            if (index == T.IndiceOID) throw new COMException("Il campo OID non è modificabile", unchecked((int)0x80040655));
            Type tipo = T.Dati.Columns[index].DataType;
            R[index] = value == null || value is DBNull ? DBNull.Value : Convert.ChangeType(value, tipo, CultureInfo.InvariantCulture);
        }

        public void Store()
        {
            ScriviForma();
            T.Ws.Registra(this, Modifica.Modificata);
            Fotografa();
        }

        public void Delete()
        {
            T.Ws.Registra(this, Modifica.Cancellata, true);   // heard while the row can still be read
            R.Delete();
            T.Ws.Conferma();
        }
    }

    internal partial class Feature : Riga, IFeature, IFeatureBuffer
    {
        IGeometry forma;

        internal Feature(Tabella tabella, DataRow riga) : base(tabella, riga) { }

        internal override void Lega(DataRow riga)
        {
            base.Lega(riga);
            forma = null;
        }

        internal override void ScriviForma()
        {
            if (forma != null) R[T.IndiceForma] = forma.IsEmpty ? (object)DBNull.Value : Geometria.Wkt(forma);
        }

        public IGeometry Shape
        {
            get { return forma ?? (forma = R[T.IndiceForma] is string wkt ? T.LeggiForma(wkt) : null); }
            set { forma = value; if (value == null) R[T.IndiceForma] = DBNull.Value; else ScriviForma(); }
        }

        public IGeometry ShapeCopy => Shape == null ? null : T.LeggiForma(Geometria.Wkt(Shape));

        public override object get_Value(int index) => index == T.IndiceForma ? Shape : base.get_Value(index);

        public override void set_Value(int index, object value)
        {
            if (index == T.IndiceForma) Shape = (IGeometry)value;
            else base.set_Value(index, value);
        }
    }

    internal partial class Cursore : ICursor, IFeatureCursor
    {
        readonly Tabella tabella;
        readonly List<DataRow> righe;
        readonly bool riciclo, buffer;
        int posizione;
        Riga corrente;

        internal Cursore(Tabella tabella, List<DataRow> righe, bool riciclo, bool buffer = false)
        {
            this.tabella = tabella;
            this.righe = righe;
            this.riciclo = riciclo;
            this.buffer = buffer;
        }

        public IRow NextRow()
        {
            while (righe != null && posizione < righe.Count)
            {
                DataRow riga = righe[posizione++];
                if (riga.RowState == DataRowState.Deleted || riga.RowState == DataRowState.Detached) continue;
                if (riciclo && corrente != null) corrente.Lega(riga);
                else corrente = tabella.Riga(riga);
                return corrente;
            }
            return null;
        }

        public IFeature NextFeature() => (IFeature)NextRow();
        public void UpdateRow(IRow row) => row.Store();
        public void UpdateFeature(IFeature feature) => feature.Store();
        public void DeleteRow() => corrente.Delete();
        public void DeleteFeature() => corrente.Delete();
        public object InsertRow(IRowBuffer buffer) => tabella.Inserisci(buffer, this.buffer, Modifica.Inserita).OID;
        public object InsertFeature(IFeatureBuffer buffer) => InsertRow(buffer);
        public void Flush() => tabella.Ws.Conferma();
    }

    /// <summary>A set of selected OIDs of a table.</summary>
    internal partial class InsiemeSelezione : ISelectionSet
    {
        internal readonly SortedSet<int> Oid;
        internal InsiemeSelezione(IEnumerable<int> oid) { Oid = new SortedSet<int>(oid); }
        public int Count => Oid.Count;
        public IEnumIDs IDs => new EnumIDs(Oid.ToList());

        class EnumIDs : IEnumIDs
        {
            readonly List<int> id;
            int prossimo;
            internal EnumIDs(List<int> id) { this.id = id; }
            public int Next() => prossimo < id.Count ? id[prossimo++] : -1;
            public void Reset() => prossimo = 0;
        }
    }
}
