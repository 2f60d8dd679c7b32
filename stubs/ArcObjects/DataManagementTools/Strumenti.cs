// Stand-in of ArcObjects' Data Management tools (Merge, MakeFeatureLayer, SelectLayerByLocation
// (intersecting, completely within), SelectLayerByAttribute) for the managed Geoprocessor, working
// on stand-in data.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using Dati = ESRI.ArcGIS.Geoprocessor.Dati;

namespace ESRI.ArcGIS.DataManagementTools
{
    /// <summary>Copies the features of several classes into one; the fields are those of all inputs, by name.</summary>
    public class Merge : IGPProcess, IStrumentoDiSistema
    {
        public object inputs { get; set; }
        public object output { get; set; }
        public string ToolName => "Merge_management";

        IGPValue IStrumentoDiSistema.Esegui(Geoprocessor.Geoprocessor gp)
        {
            List<IFeatureClass> ingressi = Dati.Classi(inputs);
            var campi = new FieldsClass();
            foreach (IFeatureClass ingresso in ingressi)
                for (int i = 0; i < ingresso.Fields.FieldCount; i++)
                    if (campi.FindField(ingresso.Fields.get_Field(i).Name) < 0) campi.AddField(Dati.Copia(ingresso.Fields.get_Field(i)));
            IFeatureClass uscita = Dati.Crea(gp, output, campi);
            var buffer = new List<IFeatureBuffer>();
            foreach (IFeatureClass ingresso in ingressi)
            {
                int[] mappa = Dati.Mappa(ingresso.Fields, uscita.Fields);
                for (IFeatureCursor c = ingresso.Search(null, false); c.NextFeature() is IFeature f;)
                    buffer.Add(Dati.Aggiungi(uscita, f.ShapeCopy, new[] { f }, new[] { mappa }));
            }
            Dati.Inserisci(uscita, buffer);
            return Dati.Uscita(uscita);
        }
    }

    /// <summary>Makes a layer of the session over a feature class, with the where clause as its definition query.</summary>
    public class MakeFeatureLayer : IGPProcess, IStrumentoDiSistema
    {
        public MakeFeatureLayer() { }
        public MakeFeatureLayer(object in_features, object out_layer) { this.in_features = in_features; this.out_layer = out_layer; }
        public object in_features { get; set; }
        public object out_layer { get; set; }
        public object where_clause { get; set; }
        public string ToolName => "MakeFeatureLayer_management";

        IGPValue IStrumentoDiSistema.Esegui(Geoprocessor.Geoprocessor gp)
        {
            string nome = Convert.ToString(out_layer);
            if (Sessione.Layer(nome) != null && !gp.OverwriteOutput) throw new ArgumentException("Il layer " + nome + " esiste già");
            var layer = new FeatureLayerClass { FeatureClass = Dati.Classe(in_features), Name = nome, DefinitionExpression = Convert.ToString(where_clause) };
            Sessione.Aggiungi(layer);
            return GPValore.Nuovo(new GPFeatureLayerClass(), layer);
        }
    }

    /// <summary>What the two selection tools share: a layer of the session and the ways to combine a selection.</summary>
    public abstract class SelezioneLayer : IGPProcess, IStrumentoDiSistema
    {
        public object in_layer { get; set; }
        public object selection_type { get; set; }
        public abstract string ToolName { get; }
        internal abstract IEnumerable<int> Trovate(IFeatureClass classe);

        IGPValue IStrumentoDiSistema.Esegui(Geoprocessor.Geoprocessor gp)
        {
            var layer = GPUtilitiesClass.Risolvi(in_layer) as FeatureLayerClass ?? throw new ArgumentException("Il layer " + in_layer + " non esiste");
            var attuale = ((InsiemeSelezione)layer.SelectionSet).Oid;
            var tutte = new List<int>();
            for (IFeatureCursor c = layer.FeatureClass.Search(layer.Filtro(null), false); c.NextFeature() is IFeature f;) tutte.Add(f.OID);
            IEnumerable<int> nuova;
            switch (Convert.ToString(selection_type ?? "NEW_SELECTION"))
            {
                case "NEW_SELECTION": nuova = Trovate(layer.FeatureClass); break;
                case "ADD_TO_SELECTION": nuova = attuale.Union(Trovate(layer.FeatureClass)); break;
                case "REMOVE_FROM_SELECTION": nuova = attuale.Except(Trovate(layer.FeatureClass)); break;
                case "SUBSET_SELECTION": nuova = attuale.Intersect(Trovate(layer.FeatureClass)); break;
                case "SWITCH_SELECTION": nuova = tutte.Except(attuale); break;
                case "CLEAR_SELECTION": nuova = new int[0]; break;
                default: throw new ArgumentException("selection_type " + selection_type);
            }
            layer.SelectionSet = new InsiemeSelezione(nuova.Intersect(tutte).ToList());
            return GPValore.Nuovo(new GPFeatureLayerClass(), layer);
        }
    }

    public class SelectLayerByLocation : SelezioneLayer
    {
        public SelectLayerByLocation() { }
        public SelectLayerByLocation(object in_layer) { this.in_layer = in_layer; }
        public object overlap_type { get; set; }
        public object select_features { get; set; }
        public override string ToolName => "SelectLayerByLocation_management";

        internal override IEnumerable<int> Trovate(IFeatureClass classe)
        {
            string relazione = Convert.ToString(overlap_type ?? "INTERSECT");
            // Only INTERSECT and COMPLETELY_WITHIN are handled here. Other overlap types the real
            // tool accepts, such as WITHIN_A_DISTANCE or CONTAINS, throw.
            if (relazione != "INTERSECT" && relazione != "COMPLETELY_WITHIN") throw new NotSupportedException("SelectLayerByLocation with overlap_type " + relazione);
            var forme = new List<IGeometry>();
            for (IFeatureCursor c = Dati.Classe(select_features).Search(null, false); c.NextFeature() is IFeature f;) forme.Add(f.Shape);
            var trovate = new List<int>();
            foreach (IGeometry forma in forme)
                for (IFeatureCursor c = classe.Search(new SpatialFilterClass { Geometry = forma, SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects }, false); c.NextFeature() is IFeature f;)
                    if (relazione == "INTERSECT" || Geometria.N(forma).Covers(Geometria.N(f.Shape))) trovate.Add(f.OID);
            return trovate.Distinct();
        }
    }

    public class SelectLayerByAttribute : SelezioneLayer
    {
        public SelectLayerByAttribute() { }
        public SelectLayerByAttribute(object in_layer) { this.in_layer = in_layer; }
        public object where_clause { get; set; }
        public override string ToolName => "SelectLayerByAttribute_management";

        internal override IEnumerable<int> Trovate(IFeatureClass classe)
        {
            var trovate = new List<int>();
            for (IFeatureCursor c = classe.Search(new QueryFilterClass { WhereClause = Convert.ToString(where_clause) }, false); c.NextFeature() is IFeature f;) trovate.Add(f.OID);
            return trovate;
        }
    }
}
