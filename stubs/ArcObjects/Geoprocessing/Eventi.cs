// Stand-in of the geoprocessor's event arguments, as far as the add-in names them (its own delegates
// take them); the stand-in's geoprocessor raises no such events.
using System;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GPPreToolExecuteEventArgs : EventArgs { }
    public class GPPostToolExecuteEventArgs : EventArgs { }
    public class GPMessageEventArgs : EventArgs { }
}
