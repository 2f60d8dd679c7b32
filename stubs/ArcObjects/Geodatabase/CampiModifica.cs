// Stand-in of ArcObjects' field editing for the add-in's callers: settable field properties,
// defaults, clones, the field checker, object and feature class descriptions, field infos.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public partial interface IField
    {
        object DefaultValue { get; }
        bool Editable { get; }
    }

    public partial interface IFieldEdit
    {
        new string Name { get; set; }
        new string AliasName { get; set; }
        new esriFieldType Type { get; set; }
        new int Length { get; set; }
        new bool IsNullable { get; set; }
        new bool Editable { get; set; }
        new object DefaultValue { get; set; }
    }

    public interface IField2 : IField { }
    public interface IFieldEdit2 : IFieldEdit, IField2 { }

    public partial interface IFieldsEdit
    {
        int FieldCount_2 { set; }
        void set_Field(int Index, IField Field);
    }

    [ComImport, Guid("0f1b7a52-6c3e-4d92-8a4f-5b2e9c1d7e83"), CoClass(typeof(FieldClass))]
    public interface Field : IFieldEdit2 { }

    [ComImport, Guid("c4a2e6d8-1b3f-4e5a-9c7d-2f8e0a6b4c19"), CoClass(typeof(FieldsClass))]
    public interface Fields : IFieldsEdit { }

    public partial class FieldClass : Field, IClone
    {
        bool? editabile;
        public object DefaultValue { get; set; } = DBNull.Value;
        public bool Editable { get { return editabile ?? Type != esriFieldType.esriFieldTypeOID; } set { editabile = value; } }
        string IFieldEdit.Name { get { return Name; } set { Name = value; } }
        string IFieldEdit.AliasName { get { return AliasName; } set { AliasName = value; } }
        esriFieldType IFieldEdit.Type { get { return Type; } set { Type = value; } }
        int IFieldEdit.Length { get { return Length; } set { Length = value; } }
        bool IFieldEdit.IsNullable { get { return IsNullable; } set { IsNullable = value; } }

        public IClone Clone() => (FieldClass)MemberwiseClone();

        public bool IsEqual(IClone other)
        {
            var f = other as FieldClass;
            return f != null && f.Name == Name && f.Type == Type && f.Length == Length && f.IsNullable == IsNullable && Equals(f.DefaultValue, DefaultValue);
        }
    }

    public partial class FieldsClass : Fields
    {
        public int FieldCount_2
        {
            set
            {
                while (Elenco.Count > value) Elenco.RemoveAt(Elenco.Count - 1);
                while (Elenco.Count < value) Elenco.Add(null);
            }
        }

        public void set_Field(int Index, IField Field) => Elenco[Index] = Field;
    }

    internal partial class Tabella
    {
        /// <summary>A field's default value as its column's default.</summary>
        static void Predefinito(DataColumn colonna, IField campo)
        {
            if (campo.DefaultValue != null && !(campo.DefaultValue is DBNull))
                colonna.DefaultValue = Convert.ChangeType(campo.DefaultValue, colonna.DataType, CultureInfo.InvariantCulture);
        }
    }

    public interface IFieldError
    {
        int FieldIndex { get; }
    }

    public interface IEnumFieldError
    {
        IFieldError Next();
        void Reset();
    }

    public interface IFieldChecker
    {
        IWorkspace ValidateWorkspace { get; set; }
        void Validate(IFields Fields, out IEnumFieldError Error, out IFields FixedFields);
        int ValidateTableName(string TableName, out string FixedName);
    }

    /// <summary>
    /// Makes names valid for a workspace: letters, digits and underscores, not starting with a digit,
    /// at most 10 characters in a folder of shapefiles and 64 in a geodatabase, unique among the fields.
    /// </summary>
    public class FieldCheckerClass : IFieldChecker
    {
        class Errore : IFieldError { public int FieldIndex { get; set; } }

        class Errori : IEnumFieldError
        {
            internal readonly List<IFieldError> Elenco = new List<IFieldError>();
            int prossimo;
            public IFieldError Next() => prossimo < Elenco.Count ? Elenco[prossimo++] : null;
            public void Reset() => prossimo = 0;
        }

        public IWorkspace ValidateWorkspace { get; set; }
        int Massimo => ValidateWorkspace is DataSourcesFile.WorkspaceShapefile ? 10 : 64;

        /// <summary>
        /// SQL reserved words pass through unchanged here. The ArcObjects field checker also
        /// reports and renames them.
        /// </summary>
        string Valido(string nome, string prefisso)
        {
            var testo = new StringBuilder();
            foreach (char c in nome ?? "") testo.Append(char.IsLetterOrDigit(c) && c < 128 || c == '_' ? c : '_');
            if (testo.Length == 0 || char.IsDigit(testo[0])) testo.Insert(0, prefisso);
            return testo.ToString().Substring(0, Math.Min(testo.Length, Massimo));
        }

        public void Validate(IFields Fields, out IEnumFieldError Error, out IFields FixedFields)
        {
            var errori = new Errori();
            var corretti = new FieldsClass();
            var nomi = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < Fields.FieldCount; i++)
            {
                var campo = (FieldClass)((FieldClass)Fields.get_Field(i)).Clone();
                string nome = Valido(campo.Name, "F");
                for (int n = 1; !nomi.Add(nome); n++)
                    nome = nome.Substring(0, Math.Min(nome.Length, Massimo - n.ToString().Length)) + n;
                if (nome != campo.Name) errori.Elenco.Add(new Errore { FieldIndex = i });
                campo.Name_2 = nome;
                corretti.AddField(campo);
            }
            Error = errori;
            FixedFields = corretti;
        }

        public int ValidateTableName(string TableName, out string FixedName)
        {
            FixedName = Valido(TableName, "T");
            return FixedName == TableName ? 0 : 1;
        }
    }

    public interface IObjectClassDescription
    {
        IFields RequiredFields { get; }
        UID InstanceCLSID { get; }
        UID ClassExtensionCLSID { get; }
    }

    public interface IFeatureClassDescription
    {
        string ShapeFieldName { get; }
    }

    /// <summary>The fields every table needs: its OBJECTID.</summary>
    public class ObjectClassDescriptionClass : IObjectClassDescription
    {
        public virtual IFields RequiredFields
        {
            get
            {
                var campi = new FieldsClass();
                campi.AddField(new FieldClass { Name_2 = "OBJECTID", AliasName_2 = "OBJECTID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
                return campi;
            }
        }

        public virtual UID InstanceCLSID => new UIDClass { Value = "esriGeoDatabase.Object" };
        public UID ClassExtensionCLSID => null;
    }

    /// <summary>The fields every feature class needs: its OBJECTID and a polygon Shape.</summary>
    public class FeatureClassDescriptionClass : ObjectClassDescriptionClass, IFeatureClassDescription
    {
        public string ShapeFieldName => "Shape";

        public override IFields RequiredFields
        {
            get
            {
                var campi = (FieldsClass)base.RequiredFields;
                campi.AddField(new FieldClass
                {
                    Name_2 = ShapeFieldName, AliasName_2 = ShapeFieldName, Type_2 = esriFieldType.esriFieldTypeGeometry,
                    GeometryDef_2 = new GeometryDefClass { GeometryType_2 = esriGeometryType.esriGeometryPolygon }
                });
                return campi;
            }
        }

        public override UID InstanceCLSID => new UIDClass { Value = "esriGeoDatabase.Feature" };
    }

    public interface IFieldInfo
    {
        string Alias { get; set; }
        bool Visible { get; set; }
    }

    public interface IFieldInfo3 : IFieldInfo
    {
        bool Readonly { get; set; }
    }

    public interface IFieldInfoSet
    {
        int Count { get; }
        string get_FieldName(int Index);
        IFieldInfo get_FieldInfo(int Index);
        IFieldInfo Find(string FieldName);
    }

    /// <summary>How a layer shows a field: its alias, whether it is visible and read-only.</summary>
    internal class InfoCampo : IFieldInfo3
    {
        public string Alias { get; set; }
        public bool Visible { get; set; } = true;
        public bool Readonly { get; set; }
    }

    /// <summary>The field infos of a layer's fields, in the fields' order (made as the fields are first asked for).</summary>
    internal class InfoCampi : IFieldInfoSet
    {
        readonly Dictionary<string, InfoCampo> info = new Dictionary<string, InfoCampo>(StringComparer.OrdinalIgnoreCase);
        readonly Func<IFields> campi;
        internal InfoCampi(Func<IFields> campi) { this.campi = campi; }

        /// <summary>The infos a map document gives, before the fields are read.</summary>
        internal void Imposta(string nome, string alias, bool visibile, bool? solaLettura)
        {
            info[nome] = new InfoCampo { Alias = alias, Visible = visibile, Readonly = solaLettura ?? false };
        }

        internal IEnumerable<KeyValuePair<string, InfoCampo>> Impostati => info;

        IField[] Campi { get { IFields f = campi(); return f == null ? new IField[0] : Enumerable.Range(0, f.FieldCount).Select(f.get_Field).ToArray(); } }

        internal InfoCampo Di(IField campo)
        {
            InfoCampo i;
            if (!info.TryGetValue(campo.Name, out i)) info[campo.Name] = i = new InfoCampo { Alias = campo.AliasName ?? campo.Name, Readonly = !campo.Editable };
            return i;
        }

        public int Count => Campi.Length;
        public string get_FieldName(int Index) => Campi[Index].Name;
        public IFieldInfo get_FieldInfo(int Index) => Di(Campi[Index]);

        public IFieldInfo Find(string FieldName)
        {
            IField campo = Campi.FirstOrDefault(c => string.Equals(c.Name, FieldName, StringComparison.OrdinalIgnoreCase));
            return campo == null ? null : Di(campo);
        }
    }
}
