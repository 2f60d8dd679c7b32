using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geoprocessing;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using ESRI.ArcGIS.esriSystem;
using LANRATEC.DBTopo.EditorArcGIS.Custom;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using LANRATEC.DBTopo.EditorArcGIS.Proxy;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Desktop.AddIns;
using LANRATEC.DBTopo.EditorArcGIS.Internal;
using ESRI.ArcGIS.Framework;


namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// These signatures pair a sender with the geoprocessing event argument types, so toolbox,
    /// pre-execute, post-execute and message events can be forwarded.
    /// </summary>
    public delegate void ToolboxChangedEventHandler(object sender, EventArgs e);
    public delegate void PreToolExecuteEventHandler(object sender, GPPreToolExecuteEventArgs e);
    public delegate void PostToolExecuteEventHandler(object sender, GPPostToolExecuteEventArgs e);
    public delegate void MessageEventHandler(object sender, GPMessageEventArgs e);


}
