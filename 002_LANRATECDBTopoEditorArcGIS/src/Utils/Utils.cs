using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using LANRATEC.DBTopo.EditorArcGIS.Custom;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Proxy;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Desktop.AddIns;
using LANRATEC.DBTopo.EditorArcGIS.Internal;


namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    internal enum DialogBoxResult { Button1, Button2, Button3 };

    /// <summary>
    /// The values are implicit, from 0 for Zona_Prenotata to 7 for Chiusa. Inserting or reordering
    /// members changes the number of every later state.
    /// </summary>
    public enum StatoProposta { Zona_Prenotata, Dati_Scaricati, Validare_Localmente, Validata_Localmente, Validata_Localmente_Con_Segnalazioni, Consegnata, Inviata_Formalmente, Chiusa };
}
