// Stand-in of ArcObjects' geoprocessing parameters, data types and values. A value is given as
// text (a catalog path, a layer name, a string) or as the object itself (a feature class, a layer).
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GPParameterClass : IGPParameter3, IGPParameterEdit3
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public IGPDataType DataType { get; set; }
        public IGPValue Value { get; set; }
        public esriGPParameterDirection Direction { get; set; }
        public esriGPParameterType ParameterType { get; set; }
    }

    /// <summary>A data type makes its values from what a caller passes (text or object).</summary>
    public abstract class TipoDato : IGPDataType
    {
        public abstract string Name { get; }
        internal abstract IGPValue Valore(object valore);
        public IGPValue CreateValue(string text) => Valore(text);
    }

    public class GPFeatureLayerTypeClass : TipoDato, GPFeatureLayerType
    {
        public override string Name => "GPFeatureLayer";
        internal override IGPValue Valore(object valore) => valore as IGPValue ?? GPValore.Nuovo(new GPFeatureLayerClass(), valore);
    }

    public class GPTableViewTypeClass : TipoDato, IGPTableViewType
    {
        public override string Name => "GPTableView";
        internal override IGPValue Valore(object valore) => valore as IGPValue ?? GPValore.Nuovo(new GPTableViewClass(), valore);
    }

    public class GPStringTypeClass : TipoDato, GPStringType
    {
        public override string Name => "GPString";
        internal override IGPValue Valore(object valore) => valore as IGPValue ?? new GPStringClass { Value = Convert.ToString(valore, global::System.Globalization.CultureInfo.InvariantCulture) };
    }

    public class GPMultiValueTypeClass : TipoDato, IGPMultiValueType
    {
        public override string Name => "GPMultiValue";
        public IGPDataType MemberDataType { get; set; }

        // text: the members separated by ';', each possibly quoted
        internal override IGPValue Valore(object valore)
        {
            if (valore is IGPValue gp) return gp;
            var multi = new GPMultiValueClass { MemberDataType = MemberDataType };
            foreach (string membro in Convert.ToString(valore).Split(';').Select(m => m.Trim().Trim('\'', '"')).Where(m => m.Length > 0))
                multi.AddValue(((TipoDato)MemberDataType).Valore(membro));
            return multi;
        }
    }

    public class GPCompositeDataTypeClass : TipoDato, IGPCompositeDataType
    {
        readonly List<IGPDataType> tipi = new List<IGPDataType>();
        public override string Name => "GPComposite";
        public void AddDataType(IGPDataType dataType) => tipi.Add(dataType);

        /// <summary>A feature layer when the value is a feature class or layer, else the first type.</summary>
        internal override IGPValue Valore(object valore)
        {
            var layer = tipi.OfType<GPFeatureLayerTypeClass>().FirstOrDefault();
            if (layer != null && (GPUtilitiesClass.Risolvi(valore) is IFeatureClass || GPUtilitiesClass.Risolvi(valore) is IFeatureLayer)) return layer.Valore(valore);
            return ((TipoDato)tipi[0]).Valore(valore);
        }
    }

    /// <summary>A value of a dataset or layer: its text, or the object it holds.</summary>
    public abstract partial class GPValore : IGPValue
    {
        internal string Testo = "";
        internal object Oggetto;

        internal static IGPValue Nuovo(GPValore valore, object contenuto)
        {
            if (contenuto is string testo) valore.Testo = testo;
            else valore.Oggetto = contenuto;
            return valore;
        }

        public string GetAsText()
        {
            if (Oggetto is ILayer layer) return layer.Name;
            if (Oggetto is IDataset dataset) return dataset.Workspace.PathName + "/" + dataset.Name;
            return Testo;
        }

        public bool IsEmpty() => Oggetto == null && string.IsNullOrEmpty(Testo);
    }

    public class GPFeatureLayerClass : GPValore, GPFeatureLayer { }
    public class GPTableViewClass : GPValore, IGPTableView { }

    /// <summary>A feature class written by a geoprocessing tool, by its catalog path.</summary>
    internal class ElementoDati : GPValore, IDEFeatureClass, IDataElement
    {
        internal ElementoDati(string percorso) { Testo = percorso; }
        public string CatalogPath => Testo;
    }

    public class GPStringClass : GPString
    {
        public string Value { get; set; } = "";
        public string GetAsText() => Value;
        public bool IsEmpty() => string.IsNullOrEmpty(Value);
    }

    public class GPMultiValueClass : IGPMultiValue
    {
        readonly List<IGPValue> valori = new List<IGPValue>();
        public int Count => valori.Count;
        public IGPValue get_Value(int index) => valori[index];
        public void AddValue(IGPValue value) => valori.Add(value);
        public IGPDataType MemberDataType { get; set; }
        public string GetAsText() => string.Join(";", valori.Select(v => v.GetAsText()));
        public bool IsEmpty() => valori.Count == 0;
    }

    /// <summary>A value table; the tools read the first value of each row.</summary>
    public class GpValueTableObjectClass : IGpValueTableObject
    {
        internal readonly List<object> Righe = new List<object>();
        int colonne;
        public void SetColumns(int numColumns) => colonne = numColumns;

        public int AddRow(ref object row)
        {
            Righe.Add(row);
            return Righe.Count - 1;
        }
    }
}
