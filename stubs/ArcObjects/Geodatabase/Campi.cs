// Stand-in of ArcObjects' fields, geometry definitions, coded-value domains and query filters.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public partial class FieldClass : IFieldEdit
    {
        public string Name { get; private set; }
        public string AliasName { get; private set; }
        public esriFieldType Type { get; private set; }
        public int Length { get; private set; }
        public bool IsNullable { get; private set; } = true;
        public IDomain Domain { get; private set; }
        public IGeometryDef GeometryDef { get; private set; }
        public string Name_2 { set { Name = value; } }
        public string AliasName_2 { set { AliasName = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public int Length_2 { set { Length = value; } }
        public bool IsNullable_2 { set { IsNullable = value; } }
        public IDomain Domain_2 { set { Domain = value; } }
        public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }
    }

    public partial class FieldsClass : IFieldsEdit
    {
        internal readonly List<IField> Elenco = new List<IField>();
        public int FieldCount => Elenco.Count;
        public IField get_Field(int index) => Elenco[index];
        public Indicizzato<IField> Field => new Indicizzato<IField>(get_Field);
        public void AddField(IField field) => Elenco.Add(field);

        public int FindField(string name)
        {
            return Elenco.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class GeometryDefClass : IGeometryDefEdit
    {
        public esriGeometryType GeometryType { get; private set; }
        public ISpatialReference SpatialReference { get; private set; }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }
    }

    public class CodedValueDomainClass : IDomain, ICodedValueDomain
    {
        internal readonly List<KeyValuePair<object, string>> Codici = new List<KeyValuePair<object, string>>();
        public string Name { get; set; }
        public esriDomainType Type => esriDomainType.esriDTCodedValue;
        public esriFieldType FieldType { get; set; }
        public int CodeCount => Codici.Count;
        public object get_Value(int index) => Codici[index].Key;
        public string get_Name(int index) => Codici[index].Value;
        public void AddCode(object value, string name) => Codici.Add(new KeyValuePair<object, string>(value, name));

        // kept by the workspace as text: the field type, then one "code<TAB>name" a line
        internal string Testo => FieldType + "\n" + string.Join("\n", Codici.Select(c => Convert.ToString(c.Key, global::System.Globalization.CultureInfo.InvariantCulture) + "\t" + c.Value));

        internal static CodedValueDomainClass DaTesto(string nome, string testo)
        {
            string[] righe = testo.Split('\n');
            var dominio = new CodedValueDomainClass { Name = nome, FieldType = (esriFieldType)Enum.Parse(typeof(esriFieldType), righe[0]) };
            foreach (string riga in righe.Skip(1))
            {
                string[] parti = riga.Split(new[] { '\t' }, 2);
                dominio.AddCode(Convert.ChangeType(parti[0], Tabella.TipoColonna(dominio.FieldType), global::System.Globalization.CultureInfo.InvariantCulture), parti[1]);
            }
            return dominio;
        }
    }

    public partial class QueryFilterClass : IQueryFilter
    {
        public string WhereClause { get; set; }
        public string SubFields { get; set; } = "*";
    }

    public class SpatialFilterClass : QueryFilterClass, SpatialFilter
    {
        public IGeometry Geometry { get; set; }
        public string GeometryField { get; set; }
        public esriSpatialRelEnum SpatialRel { get; set; }
    }
}
