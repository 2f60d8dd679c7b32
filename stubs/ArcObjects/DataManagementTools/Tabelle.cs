// Stand-in of ArcObjects' Data Management tools on tables (Append, DeleteRows, DeleteFeatures,
// DeleteField, CalculateField) for the managed Geoprocessor, working on stand-in data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.DataManagementTools
{
    /// <summary>What the table tools share: their input, a table, feature class, layer or standalone table (a layer's selection, if any).</summary>
    public abstract class StrumentoTabella : IGPProcess, IStrumentoDiSistema
    {
        public abstract string ToolName { get; }
        internal abstract IGPValue Esegui(Geoprocessor.Geoprocessor gp);
        IGPValue IStrumentoDiSistema.Esegui(Geoprocessor.Geoprocessor gp) => Esegui(gp);

        internal static Tabella Tabella(object valore)
        {
            object dati = GPUtilitiesClass.Risolvi(valore);
            return ((dati as IFeatureLayer)?.FeatureClass ?? (dati as IStandaloneTable)?.Table ?? dati) as Tabella
                   ?? throw new ArgumentException("Il dataset " + Convert.ToString(valore is IGPValue v ? v.GetAsText() : valore) + " non esiste o non è supportato");
        }

        /// <summary>The rows a tool works on: a layer's selected ones if it has a selection, else all.</summary>
        internal static IRow[] Righe(object valore)
        {
            Tabella tabella = Tabella(valore);
            var selezione = GPUtilitiesClass.Risolvi(valore) is IFeatureSelection s && s.SelectionSet.Count > 0 ? ((InsiemeSelezione)s.SelectionSet).Oid : null;
            var righe = new List<IRow>();
            for (ICursor c = ((ITable)tabella).Search(null, false); c.NextRow() is IRow r;)
                if (selezione == null || selezione.Contains(r.OID)) righe.Add(r);
            return righe.ToArray();
        }

        internal static IGPValue Uscita(Tabella tabella) => GPValore.Nuovo(new GPTableViewClass(), tabella);
    }

    /// <summary>Adds the rows of the inputs to the target, field by field of the same name.</summary>
    public class Append : StrumentoTabella
    {
        public Append() { }
        public Append(object inputs, object target) { this.inputs = inputs; this.target = target; }
        public object inputs { get; set; }
        public object target { get; set; }
        public override string ToolName => "Append_management";

        internal override IGPValue Esegui(Geoprocessor.Geoprocessor gp)
        {
            Tabella destinazione = Tabella(target);
            var elenco = inputs is string testo ? testo.Split(';').Select(t => (object)t.Trim().Trim('\'', '"')) : new[] { inputs };
            ICursor cursore = ((ITable)destinazione).Insert(true);
            foreach (object ingresso in elenco)
            {
                Tabella sorgente = Tabella(ingresso);
                // Fields are matched by name and unmatched ones are skipped, as with schema type
                // NO_TEST. The real tool defaults to TEST, which fails when the schemas differ.
                int[] mappa = Enumerable.Range(0, sorgente.Fields.FieldCount).Select(i =>
                {
                    IField campo = sorgente.Fields.get_Field(i);
                    int j = destinazione.FindField(campo.Name);
                    return campo.Type == esriFieldType.esriFieldTypeOID || j < 0 || destinazione.Fields.get_Field(j).Type == esriFieldType.esriFieldTypeOID ? -1 : j;
                }).ToArray();
                foreach (IRow riga in Righe(ingresso))
                {
                    IRowBuffer buffer = ((ITable)destinazione).CreateRowBuffer();
                    for (int i = 0; i < mappa.Length; i++) if (mappa[i] >= 0) buffer.set_Value(mappa[i], riga.get_Value(i));
                    cursore.InsertRow(buffer);
                }
            }
            cursore.Flush();
            return Uscita(destinazione);
        }
    }

    public class DeleteRows : StrumentoTabella
    {
        public DeleteRows() { }
        public DeleteRows(object in_rows) { this.in_rows = in_rows; }
        public object in_rows { get; set; }
        public override string ToolName => "DeleteRows_management";

        internal override IGPValue Esegui(Geoprocessor.Geoprocessor gp)
        {
            foreach (IRow riga in Righe(in_rows)) riga.Delete();
            return Uscita(Tabella(in_rows));
        }
    }

    public class DeleteFeatures : StrumentoTabella
    {
        public DeleteFeatures() { }
        public DeleteFeatures(object in_features) { this.in_features = in_features; }
        public object in_features { get; set; }
        public override string ToolName => "DeleteFeatures_management";

        internal override IGPValue Esegui(Geoprocessor.Geoprocessor gp)
        {
            foreach (IRow riga in Righe(in_features)) riga.Delete();
            return Uscita(Tabella(in_features));
        }
    }

    public class DeleteField : StrumentoTabella
    {
        public DeleteField() { }
        public DeleteField(object in_table, object drop_field) { this.in_table = in_table; this.drop_field = drop_field; }
        public object in_table { get; set; }
        public object drop_field { get; set; }
        public override string ToolName => "DeleteField_management";

        internal override IGPValue Esegui(Geoprocessor.Geoprocessor gp)
        {
            Tabella tabella = Tabella(in_table);
            foreach (string campo in Convert.ToString(drop_field).Split(';').Select(c => c.Trim()).Where(c => c.Length > 0))
                tabella.RimuoviCampo(campo);
            return Uscita(tabella);
        }
    }

    /// <summary>Sets a field of every row to an expression's value: a number, a quoted text, or one field (!NAME! or [NAME]).</summary>
    public class CalculateField : StrumentoTabella
    {
        public CalculateField() { }
        public CalculateField(object in_table, object field, object expression) { this.in_table = in_table; this.field = field; this.expression = expression; }
        public object in_table { get; set; }
        public object field { get; set; }
        public object expression { get; set; }
        public object expression_type { get; set; }
        public override string ToolName => "CalculateField_management";

        internal override IGPValue Esegui(Geoprocessor.Geoprocessor gp)
        {
            Tabella tabella = Tabella(in_table);
            int indice = tabella.FindField(Convert.ToString(field));
            if (indice < 0) throw new ArgumentException("Il campo " + field + " non esiste in " + tabella.Name);
            string testo = Convert.ToString(expression, CultureInfo.InvariantCulture).Trim();
            // Only one field, a quoted text or a number is taken, and expression_type is ignored.
            // The real tool evaluates full Python or VB expressions.
            Match campo = Regex.Match(testo, @"^(?:!([^!]+)!|\[([^\]]+)\])$");
            double numero;
            Func<IRow, object> valore;
            if (campo.Success) { int sorgente = tabella.FindField(campo.Groups[1].Success ? campo.Groups[1].Value : campo.Groups[2].Value); valore = r => r.get_Value(sorgente); }
            else if (testo.Length >= 2 && (testo[0] == '"' || testo[0] == '\'') && testo[testo.Length - 1] == testo[0]) valore = r => testo.Substring(1, testo.Length - 2);
            else if (double.TryParse(testo, NumberStyles.Float, CultureInfo.InvariantCulture, out numero)) valore = r => numero;
            else throw new NotSupportedException("CalculateField of the expression " + testo);
            foreach (IRow riga in Righe(in_table))
            {
                riga.set_Value(indice, valore(riga));
                riga.Store();
            }
            return Uscita(tabella);
        }
    }
}

namespace ESRI.ArcGIS.Geodatabase
{
    internal partial class Tabella
    {
        internal void RimuoviCampo(string nome)
        {
            int indice = FindField(nome);
            if (indice < 0) throw new ArgumentException("Il campo " + nome + " non esiste in " + Name);
            if (indice == IndiceOID || indice == IndiceForma) throw new ArgumentException("Il campo " + nome + " non può essere cancellato");
            Dati.Columns.RemoveAt(indice);
            campi = null;
            Ws.Conferma();
        }
    }
}
