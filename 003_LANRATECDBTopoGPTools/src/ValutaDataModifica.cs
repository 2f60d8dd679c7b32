/*
 * Raises the DT_MODIF date of each feature in one feature class to the latest update date found
 * among rows of a second class that share its ID_E value. Execute validates the parameters and
 * opens both classes from their layer values. Inside one edit operation on the first class's
 * workspace it walks every feature, building on the first feature a dictionary from ID_E to the
 * creation and modification dates of the second class. A date is written only when it is later
 * than the one the feature holds. Execute reuses the parameter list that Validate fills on its
 * first call.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Holds no per-run data besides the cached parameter list. The factory creates a new instance
    /// on each GetFunction call.
    /// </summary>
    class ValutaDataModifica : IGPFunction
    {
        #region Class Members

        /// <summary>
        /// Must equal the tool name string the factory switches on, because FullName looks the tool
        /// up by this value.
        /// </summary>
        string m_ToolName = "ValutaDataModifica";
        /// <summary>
        /// Stays null until the first Validate call fills it from ParameterInfo.
        /// </summary>
        IArray m_Parameters = null;
        string m_metadatafile = "Valuta_Data_Modifica.xml";
        IGPUtilities m_GPUtilities = null;
        #endregion Class Members

        #region Constructor
        /// <summary>
        /// Inizializza un nuovo oggetto
        /// </summary>
        public ValutaDataModifica()
        {
            m_GPUtilities = new GPUtilitiesClass(); ;
        }
        #endregion Constructor
        /// <summary>
        /// Restituisce il nome del tool
        /// </summary>
        public string Name
        {
            get
            {
                return m_ToolName;
            }
        }

        /// <summary>
        /// Restituisce nome visualizzato del tool
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "Valuta data modifica elemento";
            }
        }

        /// <summary>
        /// Restituisce l'array dei parametri del tool
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                // The order of the Add calls fixes the parameter positions. Index 0 holds the
                // features whose DT_MODIF is updated, index 1 the class the dates are read from,
                // and index 2 the derived output; Execute reads indexes 0 and 1 by position.
                IArray parameters = new ArrayClass();

                IGPParameterEdit3 param = new GPParameterClass();

                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();

                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Input Feature Class";
                param.Name = "input_feature_class";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param);

                // The variable is reused for a new parameter object. The first object is already
                // in the array, so it is not lost.
                param = new GPParameterClass();

                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();

                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Input Feature Class Attributi";
                param.Name = "input_features_attributi";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param);


                IGPParameterEdit3 outputClass = new GPParameterClass();
                outputClass.DataType = new GPFeatureLayerTypeClass();
                outputClass.Value = new GPFeatureLayerClass();
                outputClass.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outputClass.DisplayName = "Output feature class";
                outputClass.Name = "out_feature_class";
                // Derived, so the user does not enter this parameter.
                outputClass.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(outputClass);
                return parameters;
            }
        }


        /// <summary>
        /// Restituisce un oggetto di rendering del parametro di output.
        /// Restituisce vuoto percui' il parametro verra' caricato normalmente nel TOC
        /// </summary>
        /// <param name="pParam"></param>
        /// <returns></returns>
        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }


        /// <summary>
        /// Non utilizzato
        /// </summary>
        public int HelpContext
        {
            get { return 18; }
        }

        /// <summary>
        /// Non utilizzato
        /// </summary>
        public string HelpFile
        {
            get { return ""; }
        }

        /// <summary>
        /// Informa geoprocessing se il tool e' abilitato
        /// </summary>
        /// <returns></returns>
        public bool IsLicensed()
        {
            return true;
        }

        /// <summary>
        /// Metadati del tool
        /// </summary>
        public string MetadataFile
        {
            get { return m_metadatafile; }
        }

        /// <summary>
        /// Il nome univoco dell'oggetto (?)
        /// </summary>
        public UID DialogCLSID
        {
            get { return null; }
        }

        /// <summary>
        /// Nome completo del tool
        /// </summary>
        public IName FullName
        {
            get
            {
                // A new factory object is created on each read. Because m_ToolName is
                // "ValutaDataModifica", the name object returned is the one the factory builds for
                // index 18.
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // ParameterInfo builds a new array on every read, so the array is read once and cached
            // here for this call, later calls and Execute.
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            // Call the superclass to perform the difault validation
            IGPMessages errorLog = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);

            IGPMessage msg = errorLog as IGPMessage; // Cast the error messages to a GP message
            if (msg.IsError())
                return errorLog; // If there are error just return them    
            else
                return errorLog;
        }

        /// <summary>
        /// Logica principale del tool
        /// </summary>
        /// <param name="paramvalues">parametri</param>
        /// <param name="trackcancel">oggetto per annullamento</param>
        /// <param name="envMgr">Environment manager</param>
        /// <param name="message">messaggi di esecuzione</param>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                // Verify that the user passed in valid stuff. 
                IGPMessages errorLog = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);

                // The log is read as a single message to learn whether any error was found. On
                // error, Execute does nothing and adds no message of its own.
                IGPMessage msg = errorLog as IGPMessage; // Cast the error messages to a GP message

                if (!msg.IsError()) // Check if we need to process
                {
                    //Sbusto vari layer/tabelle passati come parametri
                    IGPParameter pInputFC = paramvalues.get_Element(0) as IGPParameter;
                    // UnpackGPValue turns the parameter into its value, and DecodeFeatureLayer
                    // splits a layer into its feature class and query filter. The filter is not
                    // used below, so the loop searches the whole class.
                    IGPValue input = m_GPUtilities.UnpackGPValue(pInputFC);
                    IFeatureClass fcInputFC;
                    IQueryFilter qfInputFC;
                    m_GPUtilities.DecodeFeatureLayer(input, out fcInputFC, out qfInputFC);
                    // A null class means the layer could not be decoded. Error code 2 is added and
                    // the tool returns before any edit operation starts.
                    if (fcInputFC == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                
                    IGPParameter pInputAttr = paramvalues.get_Element(1) as IGPParameter;
                    input = m_GPUtilities.UnpackGPValue(pInputAttr);
                    IFeatureClass fcInputAttr;
                    IQueryFilter qfInputAttr;
                    m_GPUtilities.DecodeFeatureLayer(input, out fcInputAttr, out qfInputAttr);
                    if (fcInputAttr == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    // Taken from the workspace of the features being updated. Stores below are
                    // wrapped in an edit operation.
                    IWorkspaceEdit workspaceEdit = (IWorkspaceEdit)((IDataset)fcInputFC).Workspace;
                    // The flag from AvviaOperazione is passed to ChiudiOperazione in the finally
                    // block, so the close runs even when a cast or a store throws.
                    bool avviaEdit = UiUtils.AvviaOperazione(workspaceEdit);
                    try
                    {
                        // Built lazily on the first feature, so an empty input class never causes
                        // the attribute class to be read.
                        Dictionary<String, List<DateAggiornamento>> dictDate = null;
                        int idxIdEFisicoFc = fcInputFC.Fields.FindField("ID_E");
                        int idxDataModificaFc = fcInputFC.Fields.FindField("DT_MODIF");

                        // Every feature of the input class is visited, with no filter.
                        foreach (IFeature feature in fcInputFC.SearchIter(null, false))
                        {
                            //controllo se il dizionario e' stato creato, altrimenti lo creo e lo riempio
                            if (dictDate == null)
                                dictDate = CreaDizionarioDate(fcInputAttr);

                            // A non-string or null ID_E gives null here, and such features are
                            // skipped.
                            string strId = feature.get_Value(idxIdEFisicoFc) as string;
                            object datamodifica = feature.get_Value(idxDataModificaFc);
                            // new DateTime() equals DateTime.MinValue, so a null DT_MODIF counts
                            // as earlier than any real date and is replaced by any later match.
                            DateTime dtModificaFc = new DateTime();
                            // The explicit cast throws if the field holds something other than a
                            // DateTime. The exception passes through the finally block and ends in
                            // the outer catch.
                            if (datamodifica != (System.DBNull.Value))
                                dtModificaFc = (DateTime)datamodifica;
                            // Starts at DateTime.MinValue. If no row in the list gives a later
                            // date, it stays there and the feature is left untouched.
                            DateTime dtMaxAggiornamento = new DateTime();
                            if (strId != null && dictDate.ContainsKey(strId) )
                            {
                                List<DateAggiornamento> listDateAggiornamento = dictDate[strId];
                                foreach (DateAggiornamento dateAggiornamento in listDateAggiornamento)
                                {
                                    DateTime dtModifica = new DateTime();
                                    DateTime dtCreazione = new DateTime();
                                    if (dateAggiornamento.dataModifica != (System.DBNull.Value))
                                        dtModifica = (DateTime)dateAggiornamento.dataModifica;
                                    if (dateAggiornamento.dataCreazione != (System.DBNull.Value))
                                        dtCreazione = (DateTime)dateAggiornamento.dataCreazione;
                                    // Each row counts with the later of its two dates. Example: a
                                    // row with creation day 5 and null modification yields day 5,
                                    // and a row with creation day 1 and modification day 10 yields
                                    // day 10, so the maximum is day 10. Equal dates change
                                    // nothing.
                                    if (dtModifica.CompareTo(dtCreazione) == -1)
                                        dtModifica = dtCreazione;
                                    if (dtModifica.CompareTo(dtMaxAggiornamento) == 1)
                                        dtMaxAggiornamento = dtModifica;
                                }
                                // Only a strictly later date is written. With the example above, a
                                // feature holding day 8 gets day 10, while one holding day 10 or
                                // day 12 is not stored.
                                if (dtMaxAggiornamento.CompareTo(dtModificaFc) == 1)
                                {
                                    feature.set_Value(idxDataModificaFc, dtMaxAggiornamento);
                                    // Store is called only for features that change, so unchanged
                                    // features cause no writes.
                                    feature.Store();
                                }
                            }
                        }
                    }
                    finally
                    {
                        UiUtils.ChiudiOperazione(workspaceEdit, avviaEdit);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from opening either dataset and from the edit loop, and reports
                // them as error code 1 with the exception text.
                message.AddError(1, "Impossibile avviare il tool\n" + ex.Message);
            }
        }

        /// <summary>
        /// Groups the attribute rows by ID_E. Each key maps to its rows in the order the search
        /// returns them.
        /// </summary>
        private Dictionary<String, List<DateAggiornamento>> CreaDizionarioDate(IFeatureClass fcFiglio)
        {
            Dictionary<String, List<DateAggiornamento>> dictDate = new Dictionary<string, List<DateAggiornamento>>();
            int idxIdEFisicoTabellaAttr = fcFiglio.FindField("ID_E");
            int idxDataCreazioneTabellaAttr = fcFiglio.FindField("DT_CREAZ");
            int idxDataModificaTabellaAttr = fcFiglio.FindField("DT_MODIF");
            // Rows with both dates null are left out by the query, since they could never raise a
            // date.
            IQueryFilter qf = new QueryFilterClass { WhereClause = "DT_CREAZ IS NOT NULL OR DT_MODIF IS NOT NULL" };
            foreach (IFeature feature in fcFiglio.SearchIter(qf, false))
            {
                List<DateAggiornamento> listDateAggiornamento = null;
                // Rows whose ID_E is not a string give a null key, and such rows are skipped.
                string strId = feature.get_Value(idxIdEFisicoTabellaAttr) as string;
                if (strId == null)
                    continue;
                DateAggiornamento dateAgg = new DateAggiornamento();
                dateAgg.dataCreazione = feature.get_Value(idxDataCreazioneTabellaAttr);
                dateAgg.dataModifica = feature.get_Value(idxDataModificaTabellaAttr);
                // Removing and re-adding keeps the same list object under the key, so the net
                // effect is to append dateAgg to that list. A key seen for the first time gets a
                // new one-element list.
                if (dictDate.ContainsKey(strId) )
                {
                    listDateAggiornamento = dictDate[strId];
                    dictDate.Remove(strId);
                }
                else
                {
                    listDateAggiornamento = new List<DateAggiornamento>();
                }
                listDateAggiornamento.Add(dateAgg);
                dictDate.Add(strId, listDateAggiornamento);                
            }
            return dictDate;
        }
        /// <summary>
        /// Keeps the raw field values as object so Execute can test each one for DBNull before
        /// casting it to DateTime.
        /// </summary>
        struct DateAggiornamento
        {
            public object dataModifica;
            public object dataCreazione;
        }
    }
}
