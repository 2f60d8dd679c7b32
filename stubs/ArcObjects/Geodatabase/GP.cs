// Stand-in of ArcObjects' geoprocessing value and message types of ESRI.ArcGIS.Geodatabase.
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPValue
    {
        string GetAsText();
        bool IsEmpty();
    }

    public interface IGPDataType
    {
        string Name { get; }
        IGPValue CreateValue(string text);
    }

    public enum esriGPMessageType { esriGPMessageTypeInformative = 0, esriGPMessageTypeWarning = 2, esriGPMessageTypeError = 3 }

    public interface IGPMessage
    {
        esriGPMessageType Type { get; }
        int ErrorCode { get; }
        string Description { get; }
        bool IsError();
        bool IsWarning();
        bool IsInformational();
    }

    public interface IGPMessages
    {
        int Count { get; }
        IGPMessage GetMessage(int index);
        void AddMessage(string message);
        void AddWarning(string message);
        void AddError(int errorCode, string message);
    }

    public interface IGPName
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        string Category { get; set; }
        string Description { get; set; }
        Geoprocessing.IGPFunctionFactory Factory { get; set; }
    }

    public interface IEnumGPName
    {
        void Reset();
        IGPName Next();
    }

    public interface IEnumGPEnvironment { }

    public class GPMessageClass : IGPMessage
    {
        public esriGPMessageType Type { get; set; }
        public int ErrorCode { get; set; }
        public string Description { get; set; }
        public bool IsError() => Type == esriGPMessageType.esriGPMessageTypeError;
        public bool IsWarning() => Type == esriGPMessageType.esriGPMessageTypeWarning;
        public bool IsInformational() => Type == esriGPMessageType.esriGPMessageTypeInformative;
    }

    /// <summary>A list of messages; as an IGPMessage it is an error when any of them is.</summary>
    public class GPMessagesClass : IGPMessages, IGPMessage
    {
        internal readonly List<IGPMessage> Elenco = new List<IGPMessage>();
        public int Count => Elenco.Count;
        public IGPMessage GetMessage(int index) => Elenco[index];
        public void AddMessage(string message) => Aggiungi(esriGPMessageType.esriGPMessageTypeInformative, 0, message);
        public void AddWarning(string message) => Aggiungi(esriGPMessageType.esriGPMessageTypeWarning, 0, message);
        public void AddError(int errorCode, string message) => Aggiungi(esriGPMessageType.esriGPMessageTypeError, errorCode, message);

        void Aggiungi(esriGPMessageType tipo, int codice, string testo)
        {
            Elenco.Add(new GPMessageClass { Type = tipo, ErrorCode = codice, Description = testo });
        }

        public esriGPMessageType Type => IsError() ? esriGPMessageType.esriGPMessageTypeError
                                         : IsWarning() ? esriGPMessageType.esriGPMessageTypeWarning : esriGPMessageType.esriGPMessageTypeInformative;
        public int ErrorCode => Elenco.FirstOrDefault(m => m.IsError())?.ErrorCode ?? 0;
        public string Description => string.Join("\n", Elenco.Select(m => m.Description));
        public bool IsError() => Elenco.Any(m => m.IsError());
        public bool IsWarning() => !IsError() && Elenco.Any(m => m.IsWarning());
        public bool IsInformational() => !IsError() && !IsWarning();
    }
}
