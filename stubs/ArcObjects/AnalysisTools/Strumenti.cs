// Stand-in of ArcObjects' Analysis tools (Select, Intersect) for the managed Geoprocessor, doing
// their work on stand-in data through NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;
using Dati = ESRI.ArcGIS.Geoprocessor.Dati;

namespace ESRI.ArcGIS.AnalysisTools
{
    /// <summary>Copies the features that match a where clause into a new feature class.</summary>
    public class Select : IGPProcess, IStrumentoDiSistema
    {
        public object in_features { get; set; }
        public object out_feature_class { get; set; }
        public object where_clause { get; set; }
        public string ToolName => "Select_analysis";

        IGPValue IStrumentoDiSistema.Esegui(Geoprocessor.Geoprocessor gp)
        {
            IFeatureClass ingresso = Dati.Classe(in_features);
            var campi = new FieldsClass();
            for (int i = 0; i < ingresso.Fields.FieldCount; i++) campi.AddField(Dati.Copia(ingresso.Fields.get_Field(i)));
            IFeatureClass uscita = Dati.Crea(gp, out_feature_class, campi);
            int[] mappa = Dati.Mappa(ingresso.Fields, uscita.Fields);
            var filtro = new QueryFilterClass { WhereClause = Convert.ToString(where_clause) };
            var feature = new List<IFeature>();
            for (IFeatureCursor c = ingresso.Search(filtro, false); c.NextFeature() is IFeature f;) feature.Add(f);
            Dati.Inserisci(uscita, feature.Select(f => Dati.Aggiungi(uscita, f.ShapeCopy, new[] { f }, new[] { mappa })));
            return Dati.Uscita(uscita);
        }
    }

    /// <summary>
    /// The pieces common to one feature of every input (with one input: the pieces each feature shares
    /// with another), of the lowest dimension of the inputs (output_type INPUT), with the attributes
    /// of the features they come from (join_attributes ALL: FID_name and every field; a name already
    /// taken gets _1, _2...).
    /// </summary>
    public class Intersect : IGPProcess, IStrumentoDiSistema
    {
        public object in_features { get; set; }
        public object out_feature_class { get; set; }
        public object join_attributes { get; set; }
        public object output_type { get; set; }
        public string ToolName => "Intersect_analysis";

        IGPValue IStrumentoDiSistema.Esegui(Geoprocessor.Geoprocessor gp)
        {
            string attributi = Convert.ToString(join_attributes ?? "ALL"), tipo = Convert.ToString(output_type ?? "INPUT");
            // Only join_attributes ALL and output_type INPUT are handled, and any other value
            // throws here. The ArcGIS Intersect tool also accepts NO_FID and ONLY_FID for
            // join_attributes, and LINE and POINT for output_type.
            if (attributi != "ALL" || tipo != "INPUT") throw new NotSupportedException("Intersect with join_attributes " + attributi + ", output_type " + tipo);
            List<IFeatureClass> ingressi = Dati.Classi(in_features);
            esriGeometryType forma = ingressi.Select(c => c.ShapeType).OrderBy(Geometria.DimensioneDi).First();
            int dimensione = Geometria.DimensioneDi(forma);

            var campi = new FieldsClass();
            campi.AddField(new FieldClass { Name_2 = "OBJECTID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
            campi.AddField(new FieldClass { Name_2 = "Shape", Type_2 = esriFieldType.esriFieldTypeGeometry, GeometryDef_2 = new GeometryDefClass { GeometryType_2 = forma, SpatialReference_2 = ((IGeoDataset)ingressi[0]).SpatialReference } });
            var mappe = new List<int[]>();
            foreach (IFeatureClass ingresso in ingressi)
            {
                var mappa = new int[ingresso.Fields.FieldCount + 1];
                mappa[0] = Aggiungi(campi, new FieldClass { Name_2 = "FID_" + ((IDataset)ingresso).Name, Type_2 = esriFieldType.esriFieldTypeInteger });
                for (int i = 0; i < ingresso.Fields.FieldCount; i++)
                {
                    IField campo = ingresso.Fields.get_Field(i);
                    bool dati = campo.Type != esriFieldType.esriFieldTypeOID && campo.Type != esriFieldType.esriFieldTypeGeometry;
                    mappa[i + 1] = dati ? Aggiungi(campi, Dati.Copia(campo)) : -1;
                }
                mappe.Add(mappa);
            }
            IFeatureClass uscita = Dati.Crea(gp, out_feature_class, campi);

            var elenchi = ingressi.Select(c => { var l = new List<IFeature>(); for (IFeatureCursor cur = c.Search(null, false); cur.NextFeature() is IFeature f;) l.Add(f); return l; }).ToList();
            var pezzi = new List<KeyValuePair<NetTopologySuite.Geometries.Geometry, List<IFeature>>>();
            if (elenchi.Count == 1)
            {
                foreach (IFeature a in elenchi[0])
                    foreach (IFeature b in elenchi[0])
                        if (a != b) Pezzo(pezzi, Geometria.N(a.Shape).Intersection(Geometria.N(b.Shape)), dimensione, new List<IFeature> { a });
            }
            else
            {
                foreach (IFeature f in elenchi[0]) pezzi.Add(new KeyValuePair<NetTopologySuite.Geometries.Geometry, List<IFeature>>(Geometria.N(f.Shape), new List<IFeature> { f }));
                foreach (List<IFeature> elenco in elenchi.Skip(1))
                {
                    var precedenti = pezzi;
                    pezzi = new List<KeyValuePair<NetTopologySuite.Geometries.Geometry, List<IFeature>>>();
                    foreach (var pezzo in precedenti)
                        foreach (IFeature f in elenco)
                            Pezzo(pezzi, pezzo.Key.Intersection(Geometria.N(f.Shape)), dimensione, pezzo.Value.Concat(new[] { f }).ToList());
                }
            }
            Dati.Inserisci(uscita, pezzi.Select(p =>
            {
                IFeatureBuffer buffer = uscita.CreateFeatureBuffer();
                for (int k = 0; k < p.Value.Count; k++)
                {
                    buffer.set_Value(mappe[k][0], ((IRow)p.Value[k]).OID);
                    for (int i = 0; i < p.Value[k].Fields.FieldCount; i++)
                        if (mappe[k][i + 1] >= 0) buffer.set_Value(mappe[k][i + 1], p.Value[k].get_Value(i));
                }
                buffer.Shape = Geometria.Da(p.Key, dimensione, ((IGeoDataset)uscita).SpatialReference);
                return buffer;
            }));
            return Dati.Uscita(uscita);
        }

        static void Pezzo(List<KeyValuePair<NetTopologySuite.Geometries.Geometry, List<IFeature>>> pezzi, NetTopologySuite.Geometries.Geometry g, int dimensione, List<IFeature> origini)
        {
            g = Geometria.DiDimensione(g, dimensione);
            if (!g.IsEmpty) pezzi.Add(new KeyValuePair<NetTopologySuite.Geometries.Geometry, List<IFeature>>(g, origini));
        }

        static int Aggiungi(FieldsClass campi, FieldClass campo)
        {
            string nome = campo.Name;
            for (int n = 1; campi.FindField(nome) >= 0; n++) nome = campo.Name + "_" + n;
            campo.Name_2 = nome;
            campi.AddField(campo);
            return campi.FieldCount - 1;
        }
    }
}
