// Stand-in of ArcObjects' shapefile workspace: a folder of real shapefiles, read and written
// through NetTopologySuite.IO.Esri.Shapefile; read again when opened after its files were changed
// from outside.
using System;
using System.Data;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace ESRI.ArcGIS.DataSourcesFile
{
    public class ShapefileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            if (!Directory.Exists(fileName.Replace('\\', '/'))) throw new global::System.Runtime.InteropServices.COMException("Cartella non trovata: " + fileName, unchecked((int)0x80040228));
            return Catalogo.Apri(fileName, p => new WorkspaceShapefile(p));
        }

        public IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd)
        {
            string percorso = Path.Combine(parentDirectory.Replace('\\', '/'), name);
            Directory.CreateDirectory(percorso);
            return new DataSourcesGDB.NomeWorkspace(Catalogo.Normalizza(percorso), this);
        }
    }

    /// <summary>
    /// Each shapefile of the folder is a feature class (FID from 0, the shape, the dBASE fields); a
    /// dBASE file with no shapefile of its name is a table (OID from 0, its fields).
    /// </summary>
    internal class WorkspaceShapefile : Workspace
    {
        internal WorkspaceShapefile(string cartella) : base(cartella)
        {
            foreach (string file in Directory.GetFiles(cartella, "*.shp")) Leggi(file);
            foreach (string file in Directory.GetFiles(cartella, "*.dbf").Where(f => !File.Exists(Path.ChangeExtension(f, ".shp")))) LeggiTabella(file);
            Dati.AcceptChanges();
            firma = Firma();
        }

        string firma;

        /// <summary>The folder's data files as they are now (names, sizes, times).</summary>
        string Firma()
        {
            if (!Directory.Exists(PathName)) return null;
            return string.Join("|", Directory.GetFiles(PathName).Where(f => new[] { ".shp", ".dbf" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                                             .OrderBy(f => f).Select(f => f + " " + new FileInfo(f).Length + " " + File.GetLastWriteTimeUtc(f).Ticks));
        }

        internal override bool Cambiato => !IsBeingEdited() && Firma() != firma;

        void LeggiTabella(string file)
        {
            using (var lettore = new DbfReader(file))
            {
                var campi = new FieldsClass();
                campi.AddField(new FieldClass { Name_2 = "OID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
                foreach (DbfField campo in lettore.Fields)
                    campi.AddField(new FieldClass { Name_2 = campo.Name, Type_2 = TipoCampo(campo), Length_2 = campo.Length });
                DataTable dati = Tabella.Schema(Path.GetFileNameWithoutExtension(file), campi, null, this);
                for (int i = 1; i < dati.Columns.Count; i++)
                    if (dati.Columns[i].DataType == typeof(string)) dati.Columns[i].DefaultValue = "";
                Dati.Tables.Add(dati);
                var tabella = Trova(dati.TableName);
                while (lettore.Read(out bool cancellato))
                {
                    if (cancellato) continue;
                    DataRow riga = dati.NewRow();
                    riga[0] = tabella.NuovoOID();
                    for (int i = 0; i < lettore.Fields.Count; i++)
                        riga[i + 1] = lettore.Fields[i].Value == null ? (dati.Columns[i + 1].DataType == typeof(string) ? "" : (object)DBNull.Value)
                                                                     : Convert.ChangeType(lettore.Fields[i].Value, dati.Columns[i + 1].DataType);
                    dati.Rows.Add(riga);
                }
            }
        }

        internal override int PrimoOID => 0;

        void Leggi(string file)
        {
            using (var lettore = Shapefile.OpenRead(file))
            {
                var campi = new FieldsClass();
                campi.AddField(new FieldClass { Name_2 = "FID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
                campi.AddField(new FieldClass { Name_2 = "Shape", Type_2 = esriFieldType.esriFieldTypeGeometry, GeometryDef_2 = new GeometryDefClass { GeometryType_2 = Tipo(lettore.ShapeType) } });
                foreach (DbfField campo in lettore.Fields)
                    campi.AddField(new FieldClass { Name_2 = campo.Name, Type_2 = TipoCampo(campo), Length_2 = campo.Length });
                DataTable dati = Tabella.Schema(Path.GetFileNameWithoutExtension(file), campi, "Shape", this);
                for (int i = 2; i < dati.Columns.Count; i++)
                    if (dati.Columns[i].DataType == typeof(string)) dati.Columns[i].DefaultValue = "";   // a dbf text field holds no null
                Dati.Tables.Add(dati);
                var tabella = Trova(dati.TableName);
                while (lettore.Read(out bool cancellato))
                {
                    if (cancellato) continue;
                    DataRow riga = dati.NewRow();
                    riga[0] = tabella.NuovoOID();
                    riga[1] = lettore.Geometry == null || lettore.Geometry.IsEmpty ? (object)DBNull.Value : Geometria.Wkt(Geometria.Da(lettore.Geometry, Geometria.DimensioneDi(Tipo(lettore.ShapeType)), null));
                    for (int i = 0; i < lettore.Fields.Count; i++)
                        riga[i + 2] = lettore.Fields[i].Value == null ? (dati.Columns[i + 2].DataType == typeof(string) ? "" : (object)DBNull.Value)
                                                                     : Convert.ChangeType(lettore.Fields[i].Value, dati.Columns[i + 2].DataType);
                    dati.Rows.Add(riga);
                }
            }
        }

        /// <summary>
        /// Multipoint shapefiles throw here. ArcObjects opens them as multipoint feature classes.
        /// </summary>
        static esriGeometryType Tipo(ShapeType tipo)
        {
            string nome = tipo.ToString();
            if (nome.StartsWith("Point")) return esriGeometryType.esriGeometryPoint;
            if (nome.StartsWith("PolyLine")) return esriGeometryType.esriGeometryPolyline;
            if (nome.StartsWith("Polygon")) return esriGeometryType.esriGeometryPolygon;
            throw new NotSupportedException("Shapefile of type " + tipo);
        }

        static esriFieldType TipoCampo(DbfField campo)
        {
            switch (campo.FieldType)
            {
                // Every Numeric field with no decimals becomes an integer here, whatever its
                // width. ArcGIS reads widths up to 4 as short integers, 5 to 9 as long integers,
                // and wider ones as doubles.
                case DbfType.Numeric: return campo.NumericScale == 0 ? esriFieldType.esriFieldTypeInteger : esriFieldType.esriFieldTypeDouble;
                case DbfType.Float: return esriFieldType.esriFieldTypeDouble;
                case DbfType.Date: return esriFieldType.esriFieldTypeDate;
                default: return esriFieldType.esriFieldTypeString;
            }
        }

        protected override void Salva()
        {
            foreach (DataTable dati in Dati.Tables)
            {
                if (!(Trova(dati.TableName) is IFeatureClass)) { SalvaDbf(dati); continue; }
                var classe = (IFeatureClass)Trova(dati.TableName);
                int forma = dati.Columns[classe.ShapeFieldName].Ordinal;
                var colonne = dati.Columns.Cast<DataColumn>().Where(c => c.Ordinal != forma && (string)c.ExtendedProperties[Tabella.Tipo] != "esriFieldTypeOID").ToList();
                var campi = colonne.Select(c => DbfField.Create(c.ColumnName, c.DataType == typeof(short) ? typeof(int) : c.DataType)).ToArray();
                ShapeType tipo = classe.ShapeType == esriGeometryType.esriGeometryPoint ? ShapeType.Point
                               : classe.ShapeType == esriGeometryType.esriGeometryPolyline ? ShapeType.PolyLine : ShapeType.Polygon;
                using (var scrittore = Shapefile.OpenWrite(Path.Combine(PathName, dati.TableName + ".shp"), new ShapefileWriterOptions(tipo, campi)))
                    foreach (DataRow riga in dati.Rows)
                    {
                        int dimensione = Geometria.DimensioneDi(classe.ShapeType);
                        scrittore.Geometry = Geometria.N(riga[forma] is string wkt ? Geometria.DaWkt(wkt, dimensione, null) : Geometria.Da(null, dimensione, null));
                        for (int i = 0; i < colonne.Count; i++)
                            scrittore.Fields[i].Value = riga[colonne[i]] is DBNull ? null : riga[colonne[i]];
                        scrittore.Write();
                    }
            }
            firma = Firma();
        }

        /// <summary>A table of the folder (not a feature class) is a dBASE file of its own.</summary>
        void SalvaDbf(DataTable dati)
        {
            var colonne = dati.Columns.Cast<DataColumn>().Where(c => (string)c.ExtendedProperties[Tabella.Tipo] != "esriFieldTypeOID").ToList();
            var campi = colonne.Select(c => DbfField.Create(c.ColumnName, c.DataType == typeof(short) ? typeof(int) : c.DataType)).ToArray();
            using (var scrittore = new DbfWriter(Path.Combine(PathName, dati.TableName + ".dbf"), campi))
                foreach (DataRow riga in dati.Rows)
                {
                    for (int i = 0; i < colonne.Count; i++)
                        scrittore.Fields[i].Value = riga[colonne[i]] is DBNull ? null : riga[colonne[i]];
                    scrittore.Write();
                }
        }
    }
}
