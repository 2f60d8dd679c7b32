using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

// ESRIRegAsm registers the COM-visible classes of an assembly: of the tests', only the action's factory
[assembly: ComVisible(false)]

namespace DBTopo.Tests.Validazione
{
    /// <summary>
    /// The tool of an action of the editor's actions dock, as a site configures one (ActionRules.xml and
    /// the actions' toolbox): the one tool of a GP function factory registered with ESRIRegAsm as the tools
    /// are. It writes the values it was given (the proposal's name, id, type code and main folder) into
    /// Azione.txt in that folder. Only the members the geoprocessor calls do work.
    /// </summary>
    [Guid("c249ee9f-dad9-45bd-a88e-86112a1dff27")]
    [ComVisible(true)]
    public class FabbricaAzione : IGPFunctionFactory
    {
        public const string Strumento = "AzioneDiProva";

        [ComRegisterFunction]
        static void Reg(string regKey) => GPFunctionFactories.Register(regKey);

        public IGPFunction GetFunction(string Name) => Name == Strumento ? new Azione() : null;

        public IEnumGPName GetFunctionNames()
        {
            var nomi = new EnumGPNameClass();
            nomi.Add(new GPFunctionNameClass { Name = Strumento, Factory = this });
            return nomi;
        }

        public string Name => throw new NotSupportedException();
        public string Alias => throw new NotSupportedException();
        public UID CLSID => throw new NotSupportedException();
        public IGPName GetFunctionName(string Name) => throw new NotSupportedException();
        public IEnumGPEnvironment GetFunctionEnvironments() => throw new NotSupportedException();
    }

    class Azione : IGPFunction
    {
        public string Name => FabbricaAzione.Strumento;

        public IArray ParameterInfo
        {
            get
            {
                IArray elenco = new ArrayClass();
                foreach (string nome in new[] { "nome", "id", "tipo", "cartella" })
                    elenco.Add(new GPParameterClass { Name = nome, DisplayName = nome, DataType = new GPStringTypeClass(), Value = new GPStringClass(),
                                                      Direction = esriGPParameterDirection.esriGPParameterDirectionInput, ParameterType = esriGPParameterType.esriGPParameterTypeRequired });
                return elenco;
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr) => new GPMessagesClass();

        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            string[] valori = Enumerable.Range(0, paramvalues.Count).Select(i => ((IGPParameter)paramvalues.get_Element(i)).Value.GetAsText()).ToArray();
            File.WriteAllLines(Path.Combine(valori[3], "Azione.txt"), valori);
        }

        public string DisplayName => throw new NotSupportedException();
        public object GetRenderer(IGPParameter pParam) => throw new NotSupportedException();
        public int HelpContext => throw new NotSupportedException();
        public string HelpFile => throw new NotSupportedException();
        public bool IsLicensed() => throw new NotSupportedException();
        public string MetadataFile => throw new NotSupportedException();
        public UID DialogCLSID => throw new NotSupportedException();
        public IName FullName => throw new NotSupportedException();
    }
}
