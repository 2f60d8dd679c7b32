using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace DBTopo.Tests.Pezzi
{
    /// <summary>
    /// Shapefile folders and classes made through the ArcObjects stand-in's API, for the editor's tools.
    /// A field is "NOME" (text) or "NOME:int|double".
    /// </summary>
    static class Dati
    {
        public static IFeatureWorkspace Shapefile(string cartella, string nome)
        {
            // Creates the shapefile workspace nome inside cartella and opens it.
            IWorkspaceName ws = new ShapefileWorkspaceFactoryClass().Create(cartella, nome, null, 0);
            return (IFeatureWorkspace)((IName)ws).Open();
        }

        public static IFields Campi(params string[] campi)
        {
            var elenco = new FieldsClass();
            elenco.AddField(new FieldClass { Name_2 = "OBJECTID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
            // After ':', only "int" gives an integer field. Any other word gives a double, so
            // there are no date or short fields here.
            foreach (string[] parti in campi.Select(c => c.Split(':')))
                elenco.AddField(new FieldClass { Name_2 = parti[0], Type_2 = parti.Length == 1 ? esriFieldType.esriFieldTypeString
                                                 : parti[1] == "int" ? esriFieldType.esriFieldTypeInteger : esriFieldType.esriFieldTypeDouble });
            return elenco;
        }

        public static IFields Campi(esriGeometryType tipo, params string[] campi)
        {
            IFields elenco = Campi(campi);
            ((IFieldsEdit)elenco).AddField(new FieldClass { Name_2 = "SHAPE", Type_2 = esriFieldType.esriFieldTypeGeometry, GeometryDef_2 = new GeometryDefClass { GeometryType_2 = tipo } });
            return elenco;
        }

        public static IFeatureClass Classe(IFeatureWorkspace ws, string nome, esriGeometryType tipo, params string[] campi)
        {
            return ws.CreateFeatureClass(nome, Campi(tipo, campi), null, null, esriFeatureType.esriFTSimple, "SHAPE", "");
        }

        /// <summary>The rows of a table, read back through the stand-in: the values of the fields named, joined by a space.</summary>
        public static string[] Righe(ITable tabella, params string[] campi)
        {
            var righe = new List<string>();
            ICursor cursore = tabella.Search(null, false);
            for (IRow riga = cursore.NextRow(); riga != null; riga = cursore.NextRow())
                righe.Add(string.Join(" ", campi.Select(c => riga.get_Value(riga.Fields.FindField(c)))));
            // The rows are sorted by their joined text with the default culture comparison, so
            // storage order never matters. Null values print as empty.
            return righe.OrderBy(r => r).ToArray();
        }
    }
}
