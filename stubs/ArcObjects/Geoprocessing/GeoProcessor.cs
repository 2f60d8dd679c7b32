// Stand-in of ArcObjects' geoprocessor: runs a tool by name, found among the function factories
// registered in the GPFunctionFactories category, and keeps the messages of the run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GeoProcessorClass : IGeoProcessor2
    {
        GPMessagesClass messaggi = new GPMessagesClass();
        public bool LogHistory { get; set; }
        public bool AddOutputsToMap { get; set; }
        public bool OverwriteOutput { get; set; }
        public bool AddToResults { get; set; }
        public int MessageCount => messaggi.Count;
        public string GetMessage(int index) => messaggi.GetMessage(index).Description;
        public IGPMessages GetReturnMessages() => messaggi;

        // severity 0: every message, 1: warnings and errors, 2: errors
        public string GetMessages(ref object severity)
        {
            int livello = Convert.ToInt32(severity ?? 0);
            return string.Join("\n", messaggi.Elenco.Where(m => livello == 0 || m.IsError() || (livello == 1 && m.IsWarning())).Select(m => m.Description));
        }

        public IGeoProcessorResult Execute(string Name, IVariantArray ipValues, ITrackCancel pTrackCancel)
        {
            messaggi = new GPMessagesClass();
            IGPFunction strumento = Strumenti.Trova(Name);
            if (toolboxAggiunte && !toolbox.Contains(Name)) throw new COMException("Strumento non presente nelle toolbox aggiunte: " + Name, unchecked((int)0x80004005));
            IArray parametri = strumento.ParameterInfo;
            for (int i = 0; i < parametri.Count; i++)
                Strumenti.Imposta((IGPParameter)parametri.get_Element(i), i < ipValues.Count ? ipValues.get_Element(i) : null);
            IGeoProcessorResult risultato = Strumenti.Esegui(strumento, parametri, messaggi);
            if (messaggi.IsError()) throw new COMException(messaggi.GetMessage(messaggi.Count - 1).Description, unchecked((int)0x80004005));
            return risultato;
        }

        readonly HashSet<string> toolbox = new HashSet<string>();
        bool toolboxAggiunte;

        /// <summary>
        /// Adds a toolbox file (the stand-in's format: &lt;Toolbox name="..."&gt;&lt;Tool name="..."/&gt;...&lt;/Toolbox&gt;):
        /// once a toolbox is added, a factory tool runs only if an added toolbox names it.
        /// </summary>
        public void AddToolbox(string toolbox)
        {
            XElement radice;
            try { radice = XDocument.Load(toolbox).Root; }
            catch (Exception e) when (e is global::System.IO.IOException || e is global::System.Xml.XmlException) { throw new COMException("Toolbox non valida: " + toolbox + " (" + e.Message + ")", unchecked((int)0x80004005)); }
            if (radice.Name != "Toolbox") throw new COMException("Toolbox non valida: " + toolbox, unchecked((int)0x80004005));
            foreach (XElement strumento in radice.Elements("Tool")) this.toolbox.Add((string)strumento.Attribute("name"));
            toolboxAggiunte = true;
        }
    }

    /// <summary>What a host does to run a tool: find it by name, give its parameters their values, validate, execute.</summary>
    internal static class Strumenti
    {
        internal static IGPFunction Trova(string nome)
        {
            foreach (IGPFunctionFactory fabbrica in GPFunctionFactories.Registrate())
            {
                IEnumGPName nomi = fabbrica.GetFunctionNames();
                nomi.Reset();
                for (IGPName n = nomi.Next(); n != null; n = nomi.Next())
                    if (n.Name == nome) return fabbrica.GetFunction(nome);
            }
            throw new COMException("Strumento non trovato: " + nome, unchecked((int)0x80004005));
        }

        /// <summary>Sets a parameter's value from what a caller gives (text or object); nothing keeps the parameter's empty value.</summary>
        internal static void Imposta(IGPParameter parametro, object valore)
        {
            if (valore == null || valore is string testo && testo.Length == 0 || valore is DBNull) return;
            ((IGPParameterEdit)parametro).Value = ((TipoDato)parametro.DataType).Valore(valore);
        }

        /// <summary>Validates and executes a tool: an opening message, the tool's messages, a closing message.</summary>
        internal static IGeoProcessorResult Esegui(IGPFunction strumento, IArray parametri, GPMessagesClass messaggi)
        {
            DateTime inizio = DateTime.Now;
            var valori = Enumerable.Range(0, parametri.Count).Select(i => ((IGPParameter)parametri.get_Element(i)).Value?.GetAsText() ?? "");
            messaggi.AddMessage("Esecuzione: " + strumento.Name + " " + string.Join(" ", valori.Select(v => v.Contains(' ') || v.Length == 0 ? "\"" + v + "\"" : v)) + " (inizio: " + inizio.ToString("F") + ")");
            IGPMessages validazione = strumento.Validate(parametri, true, null);
            if (((IGPMessage)validazione).IsError())
                for (int i = 0; i < validazione.Count; i++)
                    if (validazione.GetMessage(i).IsError()) messaggi.AddError(validazione.GetMessage(i).ErrorCode, validazione.GetMessage(i).Description);
            // Tools here get null for both the track cancel and the environment manager, so
            // pTrackCancel is ignored and no environment setting reaches a tool; the ArcObjects
            // geoprocessor passes a tool a tracker and its environments.
            if (!messaggi.IsError()) strumento.Execute(parametri, null, null, messaggi);
            double secondi = (DateTime.Now - inizio).TotalSeconds;
            if (messaggi.IsError()) messaggi.AddError(1, "Esecuzione di (" + strumento.Name + ") non riuscita.");
            else messaggi.AddMessage("Completato alle " + DateTime.Now.ToString("F") + " (tempo trascorso: " + secondi.ToString("0.00") + " secondi)");
            return new Risultato(parametri);
        }
    }

    internal class Risultato : IGeoProcessorResult
    {
        readonly IGPValue[] uscite;
        internal Risultato(params IGPValue[] uscite) { this.uscite = uscite; }

        internal Risultato(IArray parametri)
        {
            uscite = Enumerable.Range(0, parametri.Count).Select(i => (IGPParameter)parametri.get_Element(i))
                               .Where(p => p.Direction == esriGPParameterDirection.esriGPParameterDirectionOutput).Select(p => p.Value).ToArray();
        }

        public IGPValue GetOutput(int index) => uscite[index];
    }
}
