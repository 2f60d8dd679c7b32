using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using LANRATEC.DBTopo.GPTools;

namespace DBTopo.Tests.GPTools
{
    /// <summary>
    /// A small file geodatabase made through the ArcObjects stand-in's API, for the tools' tests.
    /// A field is "NOME" (text) or "NOME:short|int|double|date", "!" after it for not nullable,
    /// "#" for a coded-value domain with the codes 0, 1, 2.
    /// </summary>
    sealed class Gdb
    {
        public readonly string Percorso;
        readonly IFeatureWorkspace ws;

        public Gdb()
        {
            // Each Gdb creates "dati.gdb" in the folder Ambiente.NuovaCartella returns. Percorso
            // is that workspace's path, which the indexer and the tests that reopen the
            // geodatabase by file rely on.
            IWorkspaceName nome = new FileGDBWorkspaceFactoryClass().Create(Ambiente.NuovaCartella("gdb"), "dati.gdb", null, 0);
            Percorso = nome.PathName;
            ws = (IFeatureWorkspace)((IName)nome).Open();
        }

        /// <summary>The catalog path of a dataset, as a tool's parameter takes it.</summary>
        public string this[string dataset] => Percorso + "/" + dataset;

        public IFeatureClass Classe(string nome, esriGeometryType tipo, params string[] campi)
        {
            IFields elenco = Campi(campi);
            // The shape field goes after OBJECTID and the given fields. Its name must match the
            // "SHAPE" passed to CreateFeatureClass.
            var forma = new FieldClass { Name_2 = "SHAPE", Type_2 = esriFieldType.esriFieldTypeGeometry, GeometryDef_2 = new GeometryDefClass { GeometryType_2 = tipo } };
            ((IFieldsEdit)elenco).AddField(forma);
            return ws.CreateFeatureClass(nome, elenco, null, null, esriFeatureType.esriFTSimple, "SHAPE", "");
        }

        public ITable Tabella(string nome, params string[] campi) => ws.CreateTable(nome, Campi(campi), null, null, "");

        /// <summary>The error class the check tools write into.</summary>
        public IFeatureClass Errori(string nome = "ERRORI") => Classe(nome, esriGeometryType.esriGeometryPolygon, "ID_E", "TY_E", "DESC_ERR", "COD_ERR", "TIPO_ERR");

        static IFields Campi(string[] campi)
        {
            var elenco = new FieldsClass();
            // Every table and class made here starts with a non-nullable OBJECTID, and Righe reads
            // it back like any other field.
            elenco.AddField(new FieldClass { Name_2 = "OBJECTID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
            foreach (string spec in campi)
            {
                // TrimEnd strips only trailing markers, so "!" and "#" must end the spec.
                // "COD:int!#" gives the name "COD" and the type "int".
                string[] parti = spec.TrimEnd('!', '#').Split(':');
                var tipo = esriFieldType.esriFieldTypeString;
                // Any type word other than short, int or double, a misspelling included, gives a
                // date field.
                if (parti.Length > 1) tipo = parti[1] == "short" ? esriFieldType.esriFieldTypeSmallInteger : parti[1] == "int" ? esriFieldType.esriFieldTypeInteger
                                           : parti[1] == "double" ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeDate;
                // A "!" anywhere in the spec makes the field not nullable.
                var campo = new FieldClass { Name_2 = parti[0], Type_2 = tipo, IsNullable_2 = !spec.Contains("!") };
                if (spec.Contains("#"))
                {
                    // The domain takes the field's name and type. The codes 0, 1 and 2 are
                    // described as "codice 0" to "codice 2".
                    var dominio = new CodedValueDomainClass { Name = parti[0], FieldType = tipo };
                    for (int codice = 0; codice < 3; codice++) dominio.AddCode(codice, "codice " + codice);
                    campo.Domain_2 = dominio;
                }
                elenco.AddField(campo);
            }
            return elenco;
        }

        /// <summary>Adds a row; the values are given as field name, value, field name, value...</summary>
        public static IRow Riga(ITable tabella, params object[] valori)
        {
            IRow riga = tabella.CreateRow();
            Imposta(riga, valori);
            riga.Store();
            return riga;
        }

        public static IFeature Feature(IFeatureClass classe, IGeometry forma, params object[] valori)
        {
            IFeature feature = classe.CreateFeature();
            feature.Shape = forma;
            Imposta(feature, valori);
            feature.Store();
            return feature;
        }

        static void Imposta(IRow riga, object[] valori)
        {
            // Values come as name/value pairs. An odd count throws IndexOutOfRangeException on the
            // last name, and each name must be a string.
            for (int i = 0; i < valori.Length; i += 2) riga.set_Value(riga.Fields.FindField((string)valori[i]), valori[i + 1]);
        }

        public static IPoint Punto(double x, double y)
        {
            IPoint punto = new PointClass();
            punto.PutCoords(x, y);
            return punto;
        }

        static IGeometry Punti(IPointCollection punti, double[] xy)
        {
            // Passing Type.Missing as both the before and the after argument appends each point at
            // the end.
            object mancante = Type.Missing;
            for (int i = 0; i < xy.Length; i += 2) punti.AddPoint(Punto(xy[i], xy[i + 1]), ref mancante, ref mancante);
            return (IGeometry)punti;
        }

        public static IGeometry Linea(params double[] xy) => Punti(new PolylineClass(), xy);
        public static IGeometry Poligono(params double[] xy) => Punti(new PolygonClass(), xy);
        /// <summary>
        /// The corners run counter-clockwise from (x, y), without repeating the first.
        /// Quadrato(200, 200, 5) gives (200,200), (205,200), (205,205), (200,205).
        /// </summary>
        public static IGeometry Quadrato(double x, double y, double lato) => Poligono(x, y, x + lato, y, x + lato, y + lato, x, y + lato);

        /// <summary>The rows of a dataset, read back through the stand-in, as field name → value.</summary>
        public List<Dictionary<string, object>> Righe(string dataset)
        {
            ITable tabella = ws.OpenTable(dataset);
            var righe = new List<Dictionary<string, object>>();
            // The search has no filter, so it reads every row in cursor order. ToDictionary runs
            // at once, so the captured riga is always the current row.
            ICursor cursore = tabella.Search(null, false);
            for (IRow riga = cursore.NextRow(); riga != null; riga = cursore.NextRow())
                righe.Add(Enumerable.Range(0, riga.Fields.FieldCount).ToDictionary(i => riga.Fields.get_Field(i).Name, riga.get_Value));
            return righe;
        }

        /// <summary>The error features written: "COD_ERR TY_E ID_E" each, sorted.</summary>
        public string[] ErroriScritti(string classe = "ERRORI")
        {
            // Ordinal sorting keeps the order independent of culture. A DBNull value prints as
            // empty, and a line reads like "0101 EDI E2".
            return Righe(classe).Select(r => r["COD_ERR"] + " " + r["TY_E"] + " " + r["ID_E"]).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>Runs a tool as the host does: GetFunction by name, ParameterInfo, the values as text, Validate, Execute.</summary>
    static class Strumento
    {
        public static IGPMessages Esegui(string nome, params string[] valori)
        {
            // The tool is looked up by its name, so the name must be one the factory knows.
            IGPFunction strumento = new ValidateFunctionFactory().GetFunction(nome);
            IArray parametri = strumento.ParameterInfo;
            for (int i = 0; i < valori.Length; i++)
            {
                var parametro = (IGPParameter)parametri.get_Element(i);
                // Values fill the parameters by position. An empty text leaves the parameter as
                // ParameterInfo made it.
                if (!string.IsNullOrEmpty(valori[i])) ((IGPParameterEdit)parametro).Value = parametro.DataType.CreateValue(valori[i]);
            }
            IGPMessages validazione = strumento.Validate(parametri, true, null);
            // When validation fails, Execute never runs and only the validation messages come
            // back, with no closing pair.
            if (((IGPMessage)validazione).IsError()) return validazione;
            // Execute writes into a new collection, so the validation messages are not part of
            // what is returned.
            var messaggi = new GPMessagesClass();
            strumento.Execute(parametri, null, null, messaggi);
            return messaggi;
        }

        /// <summary>The messages' texts, an error as "ERRORE: text".</summary>
        public static string[] Testi(IGPMessages messaggi)
        {
            // A warning shows as "AVVISO: text", and any other message as its bare text.
            return Enumerable.Range(0, messaggi.Count).Select(messaggi.GetMessage).Select(m => (m.IsError() ? "ERRORE: " : m.IsWarning() ? "AVVISO: " : "") + m.Description).ToArray();
        }
    }
}
