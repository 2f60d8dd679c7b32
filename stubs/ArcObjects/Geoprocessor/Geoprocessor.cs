// Stand-in of ArcObjects' managed Geoprocessor: runs the system tools the project calls (their
// classes are in AnalysisTools and DataManagementTools) on stand-in data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.Geoprocessor
{
    public interface IGPProcess
    {
        string ToolName { get; }
    }

    internal interface IStrumentoDiSistema
    {
        /// <summary>Does the tool's work and returns its output value.</summary>
        IGPValue Esegui(Geoprocessor gp);
    }

    public partial class Geoprocessor
    {
        readonly GPMessagesClass messaggi = new GPMessagesClass();
        public bool AddOutputsToMap { get; set; }
        public bool OverwriteOutput { get; set; }
        public bool LogHistory { get; set; }
        public int MessageCount => messaggi.Count;
        public string GetMessage(int index) => messaggi.GetMessage(index).Description;

        /// <summary>
        /// trackCancel is ignored, so a run here can neither be cancelled nor report progress,
        /// unlike the ArcObjects Geoprocessor.
        /// </summary>
        public object Execute(IGPProcess process, ITrackCancel trackCancel)
        {
            messaggi.Elenco.Clear();
            messaggi.AddMessage("Esecuzione: " + process.ToolName);
            try
            {
                var risultato = new Risultato(((IStrumentoDiSistema)process).Esegui(this));
                messaggi.AddMessage("Completato: " + process.ToolName);
                return risultato;
            }
            catch (Exception e) when (!(e is NotSupportedException))
            {
                messaggi.AddError(1, e.Message);
                messaggi.AddError(1, "Esecuzione di (" + process.ToolName + ") non riuscita.");
                throw new COMException(e.Message, e);
            }
        }
    }

    /// <summary>What the system tools share: their inputs, their output feature classes.</summary>
    internal static class Dati
    {
        internal static IFeatureClass Classe(object valore)
        {
            object dati = GPUtilitiesClass.Risolvi(valore);
            return (dati as Carto.IFeatureLayer)?.FeatureClass ?? dati as IFeatureClass
                   ?? throw new ArgumentException("Il dataset " + Convert.ToString(valore is IGPValue v ? v.GetAsText() : valore) + " non esiste o non è supportato");
        }

        /// <summary>The inputs of a tool: a value table, a multivalue, a list separated by ';', one value.</summary>
        internal static List<IFeatureClass> Classi(object valore)
        {
            IEnumerable<object> elenco;
            if (valore is GpValueTableObjectClass tabella) elenco = tabella.Righe;
            else if (valore is IGPMultiValue multi) elenco = Enumerable.Range(0, multi.Count).Select(i => (object)multi.get_Value(i));
            else if (valore is string testo) elenco = testo.Split(';').Select(t => t.Trim().Trim('\'', '"')).Where(t => t.Length > 0);
            else elenco = new[] { valore };
            return elenco.Select(Classe).ToList();
        }

        internal static FieldClass Copia(IField campo, string nome = null)
        {
            return new FieldClass
            {
                Name_2 = nome ?? campo.Name, Type_2 = campo.Type, Length_2 = campo.Length, AliasName_2 = campo.AliasName,
                IsNullable_2 = campo.Type != esriFieldType.esriFieldTypeOID, Domain_2 = campo.Domain, GeometryDef_2 = campo.GeometryDef
            };
        }

        /// <summary>A new feature class at a catalog path (in_memory\NAME or a geodatabase path).</summary>
        internal static IFeatureClass Crea(Geoprocessor gp, object percorso, IFields campi)
        {
            string testo = Convert.ToString(percorso).Replace('\\', '/');
            int barra = testo.LastIndexOf('/');
            Workspace ws = testo.StartsWith("in_memory/", StringComparison.OrdinalIgnoreCase) ? Catalogo.InMemory : Catalogo.ApriGeodatabase(testo.Substring(0, barra));
            string nome = testo.Substring(barra + 1);
            Tabella esistente = ws.Trova(nome);
            if (esistente != null)
            {
                if (!gp.OverwriteOutput) throw new ArgumentException("Il dataset " + testo + " esiste già");
                esistente.Delete();
            }
            return (IFeatureClass)ws.Crea(nome, campi, null, null);
        }

        internal static IGPValue Uscita(IFeatureClass classe)
        {
            var dataset = (IDataset)classe;
            string ws = dataset.Workspace.PathName;
            return new ElementoDati((ws == "in_memory" ? "in_memory" : ws) + "/" + dataset.Name);
        }

        /// <summary>For each field of a source, the field of the same name in the destination (or -1).</summary>
        internal static int[] Mappa(IFields sorgente, IFields destinazione)
        {
            return Enumerable.Range(0, sorgente.FieldCount).Select(i =>
            {
                IField campo = sorgente.get_Field(i);
                bool dati = campo.Type != esriFieldType.esriFieldTypeOID && campo.Type != esriFieldType.esriFieldTypeGeometry;
                return dati ? destinazione.FindField(campo.Name) : -1;
            }).ToArray();
        }

        /// <summary>Adds a feature with the given shape and the values of the sources, each through its field map.</summary>
        internal static IFeatureBuffer Aggiungi(IFeatureClass destinazione, IGeometry forma, IList<IFeature> sorgenti, IList<int[]> mappe)
        {
            IFeatureBuffer buffer = destinazione.CreateFeatureBuffer();
            for (int k = 0; k < sorgenti.Count; k++)
                for (int i = 0; i < mappe[k].Length; i++)
                    if (mappe[k][i] >= 0) buffer.set_Value(mappe[k][i], sorgenti[k].get_Value(i));
            buffer.Shape = forma;
            return buffer;
        }

        internal static void Inserisci(IFeatureClass destinazione, IEnumerable<IFeatureBuffer> buffer)
        {
            IFeatureCursor cursore = destinazione.Insert(true);
            foreach (IFeatureBuffer b in buffer) cursore.InsertFeature(b);
            cursore.Flush();
        }
    }
}
