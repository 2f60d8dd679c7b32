// Namespace importati da alcuni file (UiUtils, ValidaCampiObbligatori, VerificaPosrel,
// VerificaElementiSottostanti) dai quali non si usa nulla: dichiarati vuoti.
namespace Helpers { }
namespace Toolbox { }
namespace LANRATEC.DBTopo.Utils { }
namespace LANRATEC.DBTopo.Utils.Error { }
namespace LANRATEC.DBTopo.Utils.Extensions { }
