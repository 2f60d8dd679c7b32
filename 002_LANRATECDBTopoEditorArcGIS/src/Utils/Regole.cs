using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// Regola di validazione (ValidationRules.xml, Rule): un tool di geoprocessing eseguito una volta per controllo
    /// </summary>
    public class Regola
    {
        public string NomeTool { get; set; }
        public string Descrizione { get; set; }
        public string Info { get; set; }
        public bool Blocco { get; set; }
        public string LivelloErrore { get; set; }
        public string Codice { get; set; }
        public bool EseguiRegola { get; set; }
        public List<Controllo> Controlli { get; set; }

        public int NumeroControlli
        {
            get { return Controlli.Count; }
        }

        public Regola(string name, string description, string info, bool blocking, string errorLevel, string code)
        {
            NomeTool = name;
            Descrizione = description;
            Info = info;
            Blocco = blocking;
            LivelloErrore = errorLevel;
            Codice = code;
            // di default tutte le regole sono da eseguire
            EseguiRegola = true;
            Controlli = new List<Controllo>();
        }
    }

    /// <summary>
    /// Parametro di un controllo: Tipo è il nome dell'attributo del RuleItem/ProcessingItem, Valore il suo valore
    /// </summary>
    public class Parametro
    {
        public string Tipo { get; set; }
        public string Valore { get; set; }
    }

    /// <summary>
    /// Singola esecuzione del tool di una regola di validazione (RuleItem)
    /// </summary>
    public class Controllo
    {
        public string NomeRegola { get; set; }
        public List<Parametro> ParametriInput { get; set; }

        /// <summary>
        /// Parametri del tool sul modello a classi: i dataset sono nella MDB delle classi della proposta.
        /// Restituisce null se un dataset non esiste.
        /// </summary>
        public IVariantArray CreaParametriToolClassi(string pathProposta)
        {
            try
            {
                // la MDB sta nella cartella delle classi, dentro la cartella della proposta
                string cartellaProposta = Path.GetDirectoryName(Path.GetDirectoryName(pathProposta));
                return ParametriTool.Crea(ParametriInput, pathProposta, pathProposta, cartellaProposta);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Controllo.CreaParametriToolClassi: errore nei parametri del controllo " + NomeRegola, ex);
                return null;
            }
        }

        /// <summary>
        /// Parametri del tool sul modello a strati: i dataset sono file della cartella degli strati,
        /// la classe degli errori è nella MDB delle classi. Restituisce null se un dataset non esiste.
        /// </summary>
        public IVariantArray CreaParametriToolStrati(string pathStrati, string pathClassi)
        {
            try
            {
                string cartellaProposta = Path.GetDirectoryName(pathStrati.TrimEnd('\\', '/'));
                return ParametriTool.Crea(ParametriInput, pathStrati, pathClassi, cartellaProposta);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Controllo.CreaParametriToolStrati: errore nei parametri del controllo " + NomeRegola, ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Elaborazione della conversione (ConversionRules.xml, ProcessingRule)
    /// </summary>
    public class Elaborazione
    {
        public string NomeTool { get; set; }
        public string Descrizione { get; set; }
        public string Info { get; set; }
        // "Classi", "Strati" o vuoto (cartella della proposta)
        public string Workspace { get; set; }
        public List<ControlloElaborazione> Controlli { get; set; }

        public Elaborazione(string name, string description, string info, string workspace)
        {
            NomeTool = name;
            Descrizione = description;
            Info = info;
            Workspace = workspace;
            Controlli = new List<ControlloElaborazione>();
        }
    }

    /// <summary>
    /// Singola esecuzione del tool di un'elaborazione (ProcessingItem)
    /// </summary>
    public class ControlloElaborazione
    {
        public string NomeRegola { get; set; }
        public List<Parametro> ParametriInput { get; set; }
        public string Workspace { get; set; }

        /// <summary>
        /// Parametri del tool: i dataset sono nel workspace indicato (MDB delle classi o cartella).
        /// Restituisce null se un dataset non esiste.
        /// </summary>
        public IVariantArray CreaParametriTool(string pathInput, string workspace)
        {
            try
            {
                PropostaAggiornamento proposta = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo).PropostaCorrente;
                return ParametriTool.Crea(ParametriInput, pathInput, pathInput, proposta.CartellaPrincipale, proposta.Id);
            }
            catch (Exception ex)
            {
                UiUtils.log_error("ControlloElaborazione.CreaParametriTool: errore nei parametri dell'elaborazione " + NomeRegola, ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Costruzione dei parametri di un tool dagli attributi della regola, nell'ordine del file:
    ///   FeatureClassError        classe degli errori nella MDB delle classi
    ///   FeatureClass*, Table*    dataset del workspace (valore vuoto: parametro opzionale non dato)
    ///   MultivalueClass*         elenco di dataset del workspace separati da ';'
    ///   Path*                    cartella relativa alla cartella della proposta
    ///   RepositoryLocale         cartella del repository locale
    ///   IdProposta               identificativo della proposta corrente
    ///   altri                    valore passato com'è
    /// </summary>
    internal static class ParametriTool
    {
        internal static IVariantArray Crea(IEnumerable<Parametro> parametri, string workspace, string workspaceErrori, string cartellaProposta, string idProposta = null)
        {
            IVariantArray array = new VarArrayClass();
            foreach (Parametro parametro in parametri)
            {
                string tipo = parametro.Tipo ?? String.Empty;
                string valore = parametro.Valore ?? String.Empty;
                if (tipo == "FeatureClassError")
                    array.Add(Dataset(workspaceErrori, valore));
                else if (tipo.StartsWith("FeatureClass") || tipo.StartsWith("Table"))
                    array.Add(valore == String.Empty ? valore : Dataset(workspace, valore));
                else if (tipo.StartsWith("MultivalueClass"))
                    array.Add(String.Join(";", valore.Split(';').Where(v => v.Trim() != String.Empty).Select(v => Dataset(workspace, v.Trim()))));
                else if (tipo.StartsWith("Path"))
                    array.Add(Path.Combine(cartellaProposta, valore));
                else if (tipo == "RepositoryLocale")
                    array.Add(Properties.Settings.Default.PathRepositoryLocale);
                else if (tipo == "IdProposta")
                    array.Add(idProposta);
                else
                    array.Add(valore);
            }
            return array;
        }

        /// <summary>
        /// Percorso del dataset nel workspace (MDB o cartella); il dataset deve esistere
        /// </summary>
        private static string Dataset(string workspace, string nome)
        {
            string percorso = Path.Combine(workspace, nome);
            if (workspace.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase))
            {
                IFeatureWorkspace fws = (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(workspace, 0);
                // OpenTable apre sia tabelle che feature class, e fallisce se il dataset non c'è
                fws.OpenTable(nome);
            }
            else if (!File.Exists(percorso) && !Directory.Exists(percorso))
                throw new FileNotFoundException("Dataset non trovato", percorso);
            return percorso;
        }
    }
}
