// Stand-in of the managed Geoprocessor's environment, messages and opening of its values.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.Geoprocessor
{
    public partial class Geoprocessor
    {
        readonly Dictionary<string, object> ambiente = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Holds an environment setting (the tools of the stand-in take their data as given).</summary>
        public void SetEnvironmentValue(string environmentName, object value) => ambiente[environmentName] = value;

        // severity 0: every message, 1: warnings and errors, 2: errors
        public string GetMessages(ref object severity)
        {
            int livello = Convert.ToInt32(severity ?? 0);
            return string.Join("\n", messaggi.Elenco.Where(m => livello == 0 || m.IsError() || (livello == 1 && m.IsWarning())).Select(m => m.Description));
        }

        /// <summary>What a geoprocessing value stands for: a layer of the session, a table or feature class.</summary>
        public object Open(object value) => GPUtilitiesClass.Risolvi(value);
    }
}

namespace ESRI.ArcGIS.Geoprocessing
{
    public abstract partial class GPValore
    {
        public void SetAsText(string text)
        {
            Testo = text ?? "";
            Oggetto = null;
        }
    }
}
