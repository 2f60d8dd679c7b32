// Namespace importati da alcuni file dai quali non si usa nulla: dichiarati vuoti.
namespace DBTopoManagerAddin { }
namespace DBTopo_net { }
namespace DBTopo.EditorArcGIS.ACI { }
namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Exception { }
namespace LANRATEC.DBTopo.EditorArcGIS.Classi { }
namespace LANRATEC.DBTopo.EditorArcGIS.Controlli { }
namespace LANRATEC.DBTopo.EditorArcGIS.Convalida { }
namespace LANRATEC.DBTopo.EditorArcGIS.DBInterface { }
namespace LANRATEC.DBTopo.EditorArcGIS.Screens { }
namespace LANRATEC.DBTopo.EditorArcGIS.Utils.Db { }
