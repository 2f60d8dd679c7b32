using System;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Funzioni sulle geometrie (con la tolleranza delle regole di editing) ed esportazione in shapefile
    /// </summary>
    public static partial class UiUtils
    {
        #region Geometrie

        /// <summary>
        /// Vero se le geometrie hanno lo stesso tipo e gli stessi vertici, a meno della tolleranza
        /// TolleranzaConfrontoGeometrie delle regole di editing (0: vertici identici)
        /// </summary>
        public static bool GeometrieUguali(IGeometry geometria1, IGeometry geometria2)
        {
            // Two null geometries count as equal. A single null does not.
            if (geometria1 == null || geometria2 == null) return geometria1 == geometria2;
            if (geometria1.GeometryType != geometria2.GeometryType || geometria1.IsEmpty != geometria2.IsEmpty) return false;
            // Empty geometries of the same type are equal without looking at vertices.
            if (geometria1.IsEmpty) return true;

            double tolleranza = AddInExtension_EditorDBTopo.Settings.TolleranzaConfrontoGeometrie;
            if (geometria1 is IPoint)
                return PuntiVicini((IPoint)geometria1, (IPoint)geometria2, tolleranza);

            IPointCollection vertici1 = (IPointCollection)geometria1;
            IPointCollection vertici2 = (IPointCollection)geometria2;
            if (vertici1.PointCount != vertici2.PointCount) return false;
            // Vertices are compared by position in the sequence. The same shape with a different
            // start vertex or the opposite orientation counts as different.
            for (int i = 0; i < vertici1.PointCount; i++)
                if (!PuntiVicini(vertici1.get_Point(i), vertici2.get_Point(i), tolleranza)) return false;
            return true;
        }

        private static bool PuntiVicini(IPoint punto1, IPoint punto2, double tolleranza)
        {
            // Tolerance is checked on each axis separately, so the match area is a square. With
            // tolerance 0.01, offsets of dx 0.01 and dy 0.01 still match, even though the real
            // distance is about 0.014.
            return Math.Abs(punto1.X - punto2.X) <= tolleranza && Math.Abs(punto1.Y - punto2.Y) <= tolleranza;
        }

        /// <summary>
        /// Vero se la geometria è dentro il poligono senza toccarne il bordo
        /// </summary>
        public static bool CompletelyContains(IPolygon poligono, IGeometry geometria)
        {
            IGeometry bordo = ((ITopologicalOperator)poligono).Boundary;
            // Disjoint from the boundary rules out geometries that touch or run along the
            // polygon's edge, which Contains alone would accept.
            return ((IRelationalOperator)poligono).Contains(geometria) && ((IRelationalOperator)bordo).Disjoint(geometria);
        }

        /// <summary>
        /// Vero se la geometria ha più di una parte (anelli di un poligono, percorsi di una linea)
        /// </summary>
        public static bool IsMultiPartGeometry(IGeometry geometria)
        {
            IGeometryCollection parti = geometria as IGeometryCollection;
            // Geometries that are not collections, such as points, count as single-part.
            return parti != null && parti.GeometryCount > 1;
        }

        public static IGeometry ConvertWKTToGeometry(string wkt)
        {
            IGeometryFactory fabbrica = new GeometryEnvironmentClass();
            return fabbrica.CreateGeometryFromWkt(wkt);
        }

        /// <summary>
        /// WKT di un punto o di un poligono (MULTIPOLYGON se ha più anelli esterni), le geometrie che ACI scambia
        /// </summary>
        public static string ConvertGeometryToWKT(IGeometry geometria)
        {
            // The invariant culture keeps the decimal point as "." in every locale, so a
            // coordinate is written 12.5 and never 12,5.
            System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
            if (geometria is IPoint)
                return String.Format(c, "POINT ({0} {1})", ((IPoint)geometria).X, ((IPoint)geometria).Y);

            // Anything that is not a point is cast to IPolygon4. Lines and other types throw
            // InvalidCastException.
            IPolygon4 poligono = (IPolygon4)geometria;
            IGeometryCollection esterni = (IGeometryCollection)poligono.ExteriorRingBag;
            var parti = new System.Collections.Generic.List<string>();
            for (int i = 0; i < esterni.GeometryCount; i++)
            {
                IRing esterno = (IRing)esterni.get_Geometry(i);
                var anelli = new System.Collections.Generic.List<string> { AnelloWKT((IPointCollection)esterno, c) };
                // Each exterior ring is followed by its own interior rings, so every WKT part
                // lists its outer ring first and then its holes.
                IGeometryCollection interni = (IGeometryCollection)poligono.get_InteriorRingBag(esterno);
                for (int j = 0; j < interni.GeometryCount; j++)
                    anelli.Add(AnelloWKT((IPointCollection)interni.get_Geometry(j), c));
                parti.Add("(" + String.Join(", ", anelli) + ")");
            }
            // With one exterior ring the output is "POLYGON ((...), (...))". With two it is
            // "MULTIPOLYGON (((...)), ((...)))".
            return parti.Count == 1 ? "POLYGON " + parti[0] : "MULTIPOLYGON (" + String.Join(", ", parti) + ")";
        }

        private static string AnelloWKT(IPointCollection anello, IFormatProvider c)
        {
            var punti = new System.Collections.Generic.List<string>();
            for (int i = 0; i < anello.PointCount; i++)
                punti.Add(String.Format(c, "{0} {1}", anello.get_Point(i).X, anello.get_Point(i).Y));
            return "(" + String.Join(", ", punti) + ")";
        }

        public static ISpatialReference GetSpatialReferenceFromDataset(IDataset dataset)
        {
            return ((IGeoDataset)dataset).SpatialReference;
        }

        /// <summary>
        /// Definizione della geometria (tipo e riferimento spaziale) del campo shape della classe
        /// </summary>
        public static IGeometryDef getGeometryDefinition(IFeatureClass featureClass)
        {
            return featureClass.Fields.get_Field(featureClass.FindField(featureClass.ShapeFieldName)).GeometryDef;
        }

        #endregion

        #region Esportazione

        /// <summary>
        /// Esporta la feature class nello shapefile cartella\nome (con la definizione di geometria indicata)
        /// </summary>
        public static void ExportFeatureClass(IFeatureClass featureClass, string cartella, string nome, IGeometryDef geometryDef)
        {
            IFeatureWorkspace workspace = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(cartella, 0);
            // CampiEsportati drops the geometry field, so a new Shape field with the requested
            // definition is appended here.
            IFieldsEdit campi = (IFieldsEdit)CampiEsportati(featureClass.Fields);
            IFieldEdit forma = new FieldClass();
            forma.Name_2 = "Shape";
            forma.Type_2 = esriFieldType.esriFieldTypeGeometry;
            forma.GeometryDef_2 = geometryDef;
            campi.AddField(forma);
            IFeatureClass esportata = workspace.CreateFeatureClass(nome, campi, null, null, esriFeatureType.esriFTSimple, "Shape", "");

            // Insert(true) buffers rows, so nothing is guaranteed written until the Flush after
            // the loop.
            IFeatureCursor inserimento = esportata.Insert(true);
            IFeatureBuffer buffer = esportata.CreateFeatureBuffer();
            foreach (IFeature feature in featureClass.SearchIter(null, false))
            {
                // ShapeCopy gives the buffer its own geometry instead of the source feature's
                // instance.
                buffer.Shape = feature.ShapeCopy;
                CopiaCampi(feature, buffer);
                inserimento.InsertFeature(buffer);
            }
            inserimento.Flush();
        }

        /// <summary>
        /// Esporta la tabella nel file dBASE cartella\nome
        /// </summary>
        public static void ExportTable(ITable tabella, string cartella, string nome)
        {
            IFeatureWorkspace workspace = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(cartella, 0);
            ITable esportata = workspace.CreateTable(nome, CampiEsportati(tabella.Fields), null, null, "");

            ICursor inserimento = esportata.Insert(true);
            IRowBuffer buffer = esportata.CreateRowBuffer();
            foreach (IRow riga in tabella.SearchIter(null, false))
            {
                CopiaCampi(riga, buffer);
                inserimento.InsertRow(buffer);
            }
            inserimento.Flush();
        }

        /// <summary>
        /// I campi di attributo (senza identificativo né geometria) da ricreare nel dataset esportato
        /// </summary>
        private static IFields CampiEsportati(IFields origine)
        {
            IFieldsEdit campi = new FieldsClass();
            for (int i = 0; i < origine.FieldCount; i++)
            {
                IField campo = origine.get_Field(i);
                // OID and geometry fields are skipped because the target dataset supplies its own.
                if (campo.Type == esriFieldType.esriFieldTypeOID || campo.Type == esriFieldType.esriFieldTypeGeometry) continue;
                IFieldEdit copia = new FieldClass();
                copia.Name_2 = campo.Name;
                copia.Type_2 = campo.Type;
                // Only name, type and length are carried over. Aliases, precision and scale are
                // not.
                copia.Length_2 = campo.Length;
                campi.AddField(copia);
            }
            return campi;
        }

        private static void CopiaCampi(IRow origine, IRowBuffer destinazione)
        {
            for (int i = 0; i < destinazione.Fields.FieldCount; i++)
            {
                IField campo = destinazione.Fields.get_Field(i);
                if (campo.Type == esriFieldType.esriFieldTypeOID || campo.Type == esriFieldType.esriFieldTypeGeometry) continue;
                // Fields are matched by name. A name missing from the source leaves that value
                // unset.
                int indice = origine.Fields.FindField(campo.Name);
                if (indice >= 0)
                    destinazione.set_Value(i, origine.get_Value(indice));
            }
        }

        #endregion
    }
}
