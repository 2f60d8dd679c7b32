using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Geoprocessing tool that computes the graphic rendering of the layers (strati) in the map of
    /// the running ArcMap: for every layer whose workspace holds its rendering table (the layer's
    /// name followed by "_RG"), each feature gets its row by ID_F with the symbol ID_SY from the
    /// feature's CODCS, the default scale and no angle, marked as computed (TIPO_SY 0). A rendering
    /// set by hand (TIPO_SY 1) is kept. The caller gives one value only ("Start"): the layers are
    /// the map's.
    /// </summary>
    [Guid("8b51e2d7-4c3a-4f06-a1e9-27c5d0b9f413")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("LANRATEC.DBTopo.GPTools.CalcoloRG")]
    class CalcoloRG : IGPFunction
    {
        IArray m_Parameters;
        IGPUtilities m_GPUtilities;
        string m_ToolName = "CalcoloRG";
        string m_metadatafile = "Calcolo_RG.xml";

        const string SuffissoRG = "_RG";
        const int ScalaPredefinita = 3;
        // segnala nei messaggi un'avvertenza sui dati prodotti, che non ferma l'elaborazione
        const string TagWarning = "[W]";

        public CalcoloRG()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        #region IGPFunction Members

        /// <summary>
        /// Nome del tool
        /// </summary>
        public string Name
        {
            get
            {
                return m_ToolName;
            }
        }

        /// <summary>
        /// Nome da mostrare nella tool
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "Calcolo resa grafica";
            }
        }

        public IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ArrayClass();
                IGPParameterEdit paramInput = new GPParameterClass();
                paramInput.DataType = new GPStringTypeClass() as IGPDataType;
                paramInput.Value = new GPStringClass() as IGPValue;
                paramInput.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramInput.DisplayName = "Avvio";
                paramInput.Name = "avvio";
                paramInput.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramInput);
                return parameters;
            }
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get
            {
                return 25;
            }
        }

        public string HelpFile
        {
            get
            {
                return "";
            }
        }

        public bool IsLicensed()
        {
            return true;
        }

        public string MetadataFile
        {
            get
            {
                return m_metadatafile;
            }
        }

        public UID DialogCLSID
        {
            get
            {
                return null;
            }
        }

        public IName FullName
        {
            get
            {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory() as IGPFunctionFactory;
                return functionFactory.GetFunctionName(m_ToolName) as IName;
            }
        }

        /// <summary>
        /// Valida le caratteristiche inserite nei parametri
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            if (m_Parameters == null) m_Parameters = ParameterInfo;

            return m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
        }

        /// <summary>
        /// One message a layer with the features computed; a map with no layer to compute is a
        /// warning, which the caller takes as a failed run.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel,
                            IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                IGPMessages envMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                if (((IGPMessage)envMessages).IsError())
                    return;

                IMap mappa = ((IMxDocument)new AppRefClass().Document).FocusMap;
                HashSet<string> visti = new HashSet<string>();
                int strati = 0;
                IEnumLayer layers = mappa.get_Layers(null, true);
                for (ILayer layer = layers.Next(); layer != null; layer = layers.Next())
                {
                    IFeatureClass strato = layer is IFeatureLayer ? ((IFeatureLayer)layer).FeatureClass : null;
                    if (strato == null || !visti.Add(((IDataset)strato).Workspace.PathName + "|" + ((IDataset)strato).Name))
                        continue;
                    ITable tabellaRG;
                    try
                    {
                        tabellaRG = ((IFeatureWorkspace)((IDataset)strato).Workspace).OpenTable(((IDataset)strato).Name + SuffissoRG);
                    }
                    catch (COMException)
                    {
                        continue;
                    }
                    CalcolaStrato(strato, tabellaRG, message);
                    strati++;
                }
                if (strati == 0)
                    message.AddWarning("Nessuno strato della mappa ha la tabella di resa grafica.");
            }
            catch (Exception e)
            {
                message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// The rows of one layer, in one edit session of its workspace. A feature with no ID_F or no
        /// CODCS is reported with the [W] tag and left as it is.
        /// </summary>
        static void CalcolaStrato(IFeatureClass strato, ITable tabellaRG, IGPMessages message)
        {
            string nome = ((IDataset)strato).Name;
            int indexIDF = strato.FindField("ID_F");
            int indexIDCV = strato.FindField("ID_CV");
            int indexCodice = strato.FindField("CODCS");
            int indexRGIDF = tabellaRG.FindField("ID_F");
            int indexRGIDCV = tabellaRG.FindField("ID_CV");
            int indexSimbolo = tabellaRG.FindField("ID_SY");
            int indexScala = tabellaRG.FindField("SCALA");
            int indexAngolo = tabellaRG.FindField("ANGLE");
            int indexTipoSY = tabellaRG.FindField("TIPO_SY");

            ILookup<string, IRow> righe = tabellaRG.SearchIter(null, false).ToLookup(r => Convert.ToString(r.get_Value(indexRGIDF)));

            IWorkspaceEdit workspaceEdit = (IWorkspaceEdit)((IDataset)strato).Workspace;
            workspaceEdit.StartEditing(false);
            workspaceEdit.StartEditOperation();
            int calcolati = 0;
            try
            {
                foreach (IFeature feature in strato.SearchIter(null, false))
                {
                    string idf = Convert.ToString(feature.get_Value(indexIDF));
                    object codice = indexCodice == -1 ? null : feature.get_Value(indexCodice);
                    if (idf == string.Empty || codice == null || codice is DBNull)
                    {
                        message.AddMessage(string.Format("{0} {1}: l'elemento {2} non ha ID_F o CODCS, resa grafica non calcolata", TagWarning, nome, feature.OID));
                        continue;
                    }
                    List<IRow> daScrivere = righe[idf].ToList();
                    if (indexTipoSY != -1 && daScrivere.Any(r => Convert.ToString(r.get_Value(indexTipoSY)) == "1"))
                        continue;
                    if (!daScrivere.Any())
                    {
                        IRow nuova = tabellaRG.CreateRow();
                        nuova.set_Value(indexRGIDF, idf);
                        nuova.set_Value(indexRGIDCV, feature.get_Value(indexIDCV));
                        daScrivere.Add(nuova);
                    }
                    foreach (IRow riga in daScrivere)
                    {
                        riga.set_Value(indexSimbolo, codice);
                        riga.set_Value(indexScala, ScalaPredefinita);
                        if (indexAngolo != -1)
                            riga.set_Value(indexAngolo, 0);
                        if (indexTipoSY != -1)
                            riga.set_Value(indexTipoSY, 0);
                        riga.Store();
                    }
                    calcolati++;
                }
                workspaceEdit.StopEditOperation();
                workspaceEdit.StopEditing(true);
            }
            catch
            {
                workspaceEdit.AbortEditOperation();
                workspaceEdit.StopEditing(false);
                throw;
            }
            message.AddMessage(string.Format("{0}: resa grafica calcolata per {1} elementi", nome, calcolati));
        }
    }
}
