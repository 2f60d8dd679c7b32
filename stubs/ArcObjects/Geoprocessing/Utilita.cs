// Stand-in of ArcObjects' geoprocessing utilities, function names and data element utilities.
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GPUtilitiesClass : IGPUtilities3
    {
        /// <summary>The dataset or layer a value stands for: a layer of the session, a catalog path, the object itself.</summary>
        internal static object Risolvi(object valore)
        {
            if (valore is GPValore gp) valore = gp.Oggetto ?? gp.Testo;
            else if (valore is IDataElement elemento) valore = elemento.CatalogPath;
            else if (valore is IGPValue altro) valore = altro.GetAsText();
            if (!(valore is string testo)) return valore;
            if (testo.Trim().Length == 0) return null;
            return Sessione.Layer(testo) ?? (object)Catalogo.Dataset(testo);
        }

        public IGPMessages InternalValidate(IArray paramInfo, IArray paramvalues, bool updateValues, bool useControl, IGPEnvironmentManager envMgr)
        {
            var messaggi = new GPMessagesClass();
            // Only required values and dataset existence are checked, and updateValues is ignored;
            // ArcObjects also checks each value against its parameter's data type.
            for (int i = 0; i < paramInfo.Count; i++)
            {
                var info = (IGPParameter)paramInfo.get_Element(i);
                if (info.Direction != esriGPParameterDirection.esriGPParameterDirectionInput) continue;
                IGPValue valore = i < paramvalues.Count ? UnpackGPValue(paramvalues.get_Element(i)) : null;
                if (valore == null || valore.IsEmpty())
                {
                    if (info.ParameterType == esriGPParameterType.esriGPParameterTypeRequired)
                        messaggi.AddError(735, info.DisplayName + ": è richiesto un valore");
                    continue;
                }
                var membri = new List<IGPValue>();
                if (valore is IGPMultiValue multi) for (int m = 0; m < multi.Count; m++) membri.Add(multi.get_Value(m));
                else membri.Add(valore);
                foreach (IGPValue membro in membri)
                    if (membro is GPValore && Risolvi(membro) == null)
                        messaggi.AddError(732, info.DisplayName + ": il dataset " + membro.GetAsText() + " non esiste o non è supportato");
            }
            return messaggi;
        }

        public IGPValue UnpackGPValue(object pParam) => pParam is IGPParameter parametro ? parametro.Value : pParam as IGPValue;

        public void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter)
        {
            object dati = Risolvi(value);
            featureClass = (dati as IFeatureLayer)?.FeatureClass ?? dati as IFeatureClass;
            // The filter is always null here, so a layer's definition query or selection never
            // reaches the caller, unlike ArcObjects.
            queryFilter = null;
        }

        public void DecodeTableView(IGPValue value, out ITable table, out IQueryFilter queryFilter)
        {
            object dati = Risolvi(value);
            table = (dati as IFeatureLayer)?.FeatureClass as ITable ?? dati as ITable;
            queryFilter = null;
        }

        public ILayer DecodeLayer(IGPValue value)
        {
            object dati = Risolvi(value);
            return dati as ILayer ?? (dati is IFeatureClass classe ? new FeatureLayerClass { FeatureClass = classe, Name = ((IDataset)classe).Name } : null);
        }
    }

    /// <summary>The layers made by the tools of this process (MakeFeatureLayer), by name.</summary>
    internal static class Sessione
    {
        static readonly Dictionary<string, ILayer> layer = new Dictionary<string, ILayer>();
        internal static ILayer Layer(string nome) { lock (layer) return layer.TryGetValue(nome, out ILayer l) ? l : null; }
        internal static void Aggiungi(ILayer l) { lock (layer) layer[l.Name] = l; }
    }

    public class GPFunctionNameClass : IGPFunctionName, IGPName, IName
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public IGPFunctionFactory Factory { get; set; }
        public object Open() => Factory.GetFunction(Name);
    }

    public class EnumGPNameClass : ArrayClass, IEnumGPName
    {
        int prossimo;
        public void Reset() => prossimo = 0;
        public IGPName Next() => prossimo < Count ? (IGPName)get_Element(prossimo++) : null;
    }

    public class DEUtilitiesClass : IDEUtilities
    {
        public IDataset OpenDataset(IDataElement dataElement) => Catalogo.Dataset(dataElement.CatalogPath);
    }
}
