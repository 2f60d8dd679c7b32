using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.AnalysisTools;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Geoprocessing tool that rebuilds pseudo-nodes. It deletes the pseudo-nodes with an empty
    /// ID_E, then creates one at each line endpoint that has no existing node. When a deleted
    /// pseudo-node sat at the same rounded coordinates, its ID_F is reused.
    /// </summary>
    [Guid("575b7340-edd2-4d41-b79c-3d4d561dbf18")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("RERDBTopoGPTools.CalcolaPseudonodi")]
	internal class CalcolaPseudonodi: IGPFunction
	{
        #region Field
        private IArray m_Parameters = null;
        private IGPUtilities m_GPUtilities = null;
        private string m_ToolName = "CalcolaPseudonodi";
        private string m_metadatafile = "Calcola_Pseudonodi.xml";
        #endregion

        #region Constructor

        public CalcolaPseudonodi()
        {
            this.m_GPUtilities = new GPUtilitiesClass();
        }

        #endregion

        #region IGPFunction Implementation

        /// <summary>
        /// Restituisce il nome della geoprocessing function
        /// </summary>
        /// <value></value>
        /// <returns>A string representing the function's internal name - no spaces or invalid line/filename characters</returns>
        public string Name
        {
            get
            {
                return m_ToolName ;
            } 
        }
        /// <summary>
        /// Restituisce la label  della geoprocessing function
        /// </summary>
        /// <value></value>
        /// <returns>A string representing the function's display name</returns>
        public string DisplayName
        {
            get
            {
                return "Calcolo pseudonodo";
            }
        }
        /// <summary>
        /// Restituisce la lista di parametri che vengono utilizzati in input e output dall'algoritmo
        /// </summary>
        /// <value></value>
        /// <returns>An IArray of IGPParameter interfaces describing the function's input and output parameters.</returns>
        public IArray ParameterInfo
        {
            get 
            {
                IArray parameter = new ArrayClass(); // Lista vuota di parametri agganciabile alla funzione

                // (Input)
                // === ==========================
                // Input tratti
                IGPParameterEdit3 inputFeatureTratti = new GPParameterClass() as IGPParameterEdit3;
                inputFeatureTratti.DataType = new GPFeatureLayerTypeClass(); //tipo di dato
                inputFeatureTratti.Value = new GPFeatureLayerClass(); //Value che per semplicità come default è una GPFeatureLayer 
                inputFeatureTratti.Direction = esriGPParameterDirection.esriGPParameterDirectionInput; //di input
                inputFeatureTratti.DisplayName = "Input Feature Tratti";
                inputFeatureTratti.Name = "input_features_tratti";
                inputFeatureTratti.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameter.Add(inputFeatureTratti);

                // Input pseudonodi
                IGPParameterEdit3 inputFeaturePseudonodi = new GPParameterClass() as IGPParameterEdit3;
                inputFeaturePseudonodi.DataType = new GPFeatureLayerTypeClass(); //tipo di dato
                inputFeaturePseudonodi.Value = new GPFeatureLayerClass(); //Value che per semplicità come default è una GPFeatureLayer 
                inputFeaturePseudonodi.Direction = esriGPParameterDirection.esriGPParameterDirectionInput; //di input
                inputFeaturePseudonodi.DisplayName = "Input Feature Pseudonodi";
                inputFeaturePseudonodi.Name = "input_features_pseudonodi";
                inputFeaturePseudonodi.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameter.Add(inputFeaturePseudonodi);

                // (Output)
                // === ============
                // Output pseudonodi
                IGPParameterEdit3 outputFeature = new GPParameterClass() as IGPParameterEdit3;
                outputFeature.DataType = new GPFeatureLayerTypeClass(); //tipo di dato
                outputFeature.Value = new GPFeatureLayerClass(); //Value che per semplicità come default è una GPFeatureLayer 
                outputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput; //di output
                outputFeature.DisplayName = "Output Feature Pseudonodi";
                outputFeature.Name = "out_feature_pseudonodi";
                outputFeature.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;             
                parameter.Add(outputFeature);

                return parameter;
            }
        }
        /// <summary>
        /// Restituisce il visualizzatore associato al parametro specificato dell'algoritmo in input
        /// </summary>
        /// <value></value>
        /// <returns>A representation of the renderer as an automation object - we do not return an IPersist'able object as the IPersist interface only exists on rendering objects for local servers.</returns>
        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }
        /// <summary>
        /// Restituisce l'ID nel file di help del topic che identifica quella specifica algoritmo.
        /// </summary>
        /// <value></value>
        /// <returns>The help topic identifier in the help file associated with this function.</returns>
        public int HelpContext
        {
            get
            {
                return 16;
            }
        }
        /// <summary>
        /// Restituisce il relativo path dell'help file associato con l'algoritmo geoprocessazione. 
        /// Se null restituisce l'help di default file windows path. 
        /// URL per le pagine html
        /// </summary>
        /// <value></value>
        /// <returns>The help file with an absolute path, or empty string if no help exists.</returns>
        public string HelpFile
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Determina se il plugin è autorizzato ad essere utilizzato
        /// </summary>
        /// <returns>Indicates if the function is licensed for execution or not. Functions which may be used inside models during execution should return False for this property.</returns>
        public bool IsLicensed()
        {
            return true;
        }
        
        /// <summary>
        /// Restituisce il relativo path del file di metadata nel formato xml ISO 19139
        /// </summary>
        /// <value></value>
        /// <returns>The file containing metadata for this object.</returns>
        public string MetadataFile
        {
            get
            {
                return m_metadatafile;
            }
        }

        /// <summary>
        /// Restituisce la finestra di dialogo durante l'esecuzione della GPFunction,
        /// Restiuisce null se non si vuole utilzziare nessuna Dlg per l'algoritmo
        /// </summary>
        /// <value></value>
        /// <returns>The COM style dialog to provide for the execution dialog of this tool.</returns>
        public UID DialogCLSID
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Restituisce il nome completo della classe dell'algoritmo di geoprocessazione
        /// </summary>
        /// <value></value>
        /// <returns>A name object containing the metadata describing this function for cataloging purposes.</returns>
        public IName FullName
        {
            get
            {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory() as IGPFunctionFactory;
                return functionFactory.GetFunctionName(m_ToolName) as IName;
            }
        }
        /// <summary>
        /// This function allows the execution of the validation related to Geoprocessing function 
        /// </summary>
        /// <param name="paramvalues">Gli array di parametri modificato come parte del tool validation o con il valore di default</param>
        /// <param name="updateValues">flags che indica la validazione dei paramevalues array dei parametri di input e output durante il ciclo di update.</param>
        /// <param name="envMgr">environment manager utilizzato durante la validazione</param>
        /// <returns>Restituisce i messaggi della validazione</returns>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // The parameter definitions are built once and cached. Execute passes this same
            // m_Parameters to InternalValidate, so it relies on Validate having run first.
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            IGPMessages messageOut = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);

            IGPMessage message = messageOut as IGPMessage;

            if (message.IsError())
                return messageOut;

            return messageOut;
        }
        /// <summary>
        /// Esegue la processazione degli algoritmi
        /// </summary>
        /// <param name="paramvalues">An IArray containing the parameters.  You can cast each
        /// of the elements to IVariableValue and use the appropriate AsString,AsDouble or AsBoolean
        /// method to unpack the parameter value. </param>
        /// <param name="trackcancel">An ITrackCancel object that can be used to track the progress and cancellation of your geoprocessing function.</param>
        /// <param name="envMgr">An IGPEnvironmentManager object that can be used to retrieve environment settings that can be used here.</param>
        /// <param name="message">An IGPMessage object to which you can report messages to the end-user of your tool. </param>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                // Validation without updating values, so the parameters are checked exactly as
                // submitted.
                IGPMessages messageOut = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);

                IGPMessage msg = messageOut as IGPMessage;
                
                if (!msg.IsError())
                {
                    // Index 0 is the lines and index 1 the pseudo-node and node class, in the
                    // order set by ParameterInfo.
                    IGPParameter parameter = paramvalues.get_Element(0) as IGPParameter;
                    IGPValue gpvalue = m_GPUtilities.UnpackGPValue(parameter);

                    IFeatureClass valuesTratti = null;
                    IQueryFilter valuesFilter;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out valuesTratti, out valuesFilter);
                    if (valuesTratti == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    parameter = paramvalues.get_Element(1) as IGPParameter;
                    gpvalue = m_GPUtilities.UnpackGPValue(parameter);

                    IFeatureClass valuesPseudonodi = null;
                    IQueryFilter queryFilter;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out valuesPseudonodi, out queryFilter);
                    if (valuesPseudonodi == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    Dictionary<string, string> dzPunti = new Dictionary<string, string>();
                    Dictionary<string, Int16> tabellaFeatureEsistenti = new Dictionary<string, short>();

                    // ricavo i primi 3 caratteri del nome della feature class degli pseudonodi
                    var prefissoIdCv = ((IDataset)valuesPseudonodi).Name.Substring(0, 3);
                    
                    // In the pseudo-node class, an empty ID_E marks a pseudo-node and a non-empty
                    // ID_E marks an existing node. Both loops below depend on this split.
                    queryFilter = new QueryFilterClass() { WhereClause = string.Format("{0} = '{1}' ", "ID_E", string.Empty) };

                    //Leggo gli indici che al momento so che sono fissi
                    int iFieldIdCv = valuesPseudonodi.FindField("ID_CV");
                    int iFieldIdF = valuesPseudonodi.FindField("ID_F");
                    int codCsFieldIndex = valuesPseudonodi.FindField("CODCS");

                    //-------------------inizio memorizzazione pseudonodi -------------------------------------------
                    foreach (IFeature valuesFeature in valuesPseudonodi.SearchIter(queryFilter, false))
                    {
                        IPoint valuesPointGeometry = valuesFeature.Shape as IPoint;
                        // Coordinates are rounded to three decimals and joined with '#'. For
                        // example, X 1000.12349 and Y 5.5 give "1000.123#5.500". Points that round
                        // to the same pair count as the same place in all three dictionaries.
                        string tempCoords = string.Format("{0:F3}#{1:F3}", valuesPointGeometry.X, valuesPointGeometry.Y);
                        // If several pseudo-nodes round to the same key, only the first ID_F read
                        // is kept for reuse.
                        if (!dzPunti.ContainsKey(tempCoords))
                            dzPunti.Add(tempCoords, valuesFeature.get_Value(iFieldIdF).ToString());

                        // cancello lo pseudonodo esistente, verrà ricreato se necessario
                        valuesFeature.Delete();
                    }

                    //-----------------inizio memorizzazione nodi esistenti-------------------------------------
                    //creo una tabella di supporto di punti di nodi esistenti
                    queryFilter.WhereClause = string.Format("{0} <> '{1}' ", "ID_E", string.Empty);
                    foreach (IFeature valuesFeature in valuesPseudonodi.SearchIter(queryFilter, false))
                    {
                        IPoint valuesPoint = valuesFeature.Shape as IPoint;

                        //la key per la tabella temporanea deve contenere tutte e 2 le coordinate
                        string valuesCoords = string.Format("{0:F3}#{1:F3}", valuesPoint.X, valuesPoint.Y);

                        // Only the keys matter. The value is a placeholder, and the dictionary
                        // works as a set of occupied coordinates.
                        if (!tabellaFeatureEsistenti.ContainsKey(valuesCoords))
                            tabellaFeatureEsistenti.Add(valuesCoords, 1);
                    }

                    //-------------inizio editor di sessione per creazione pseudonodi------------------
                    IWorkspaceEdit wkEdit = (((IDataset)valuesPseudonodi).Workspace as IWorkspaceEdit);

                    // No undo stack is kept. The finally block always calls StopEditing(true), so
                    // everything created is saved even after an exception.
                    wkEdit.StartEditing(false);
                    wkEdit.StartEditOperation();
                    
                    // incremento in sessione di editing delle feature in pseudonodi
                    try
                    {
                        // Records coordinates already given a new pseudo-node during this run. A
                        // shared endpoint of several lines therefore gets only one point.
                        Dictionary<string, Int16> pseudonodiEsistentiTemp = new Dictionary<string, short>();

                        // setto dei contatori delle operazioni
                        int contaFeatures = 0;
                        int contaPseudonodiVecchi = 0;
                        int contaPseudonodi = 0;

                        //Modifica l'effettiva nel dataset dei nodi di output
                        foreach (IFeature valuesFeature in valuesTratti.SearchIter(null, false))
                        {
                            contaFeatures++;

                            // Each ShapeCopy call returns a new copy, and the endpoints are taken
                            // from those copies. The created points therefore do not share
                            // geometry with the line feature.
                            IPoint valuesToPoint = ((IPolyline)valuesFeature.ShapeCopy).ToPoint;
                            IPoint valuesFromPoint = ((IPolyline)valuesFeature.ShapeCopy).FromPoint;

                            string nodoDaCreareTo = string.Format("{0:F3}#{1:F3}", valuesToPoint.X, valuesToPoint.Y);
                            string nodoDaCreareFrom = string.Format("{0:F3}#{1:F3}", valuesFromPoint.X, valuesFromPoint.Y);

                            // An endpoint that coincides with an existing node, after rounding,
                            // never gets a pseudo-node.
                            bool checkNodoTo = tabellaFeatureEsistenti.ContainsKey(nodoDaCreareTo);
                            bool checkNodoFrom = tabellaFeatureEsistenti.ContainsKey(nodoDaCreareFrom);

                            // Start and end points go through the same steps. The end point comes
                            // first, so for a closed line it gets the point and the start point is
                            // then skipped.
                            if (checkNodoTo == false && !pseudonodiEsistentiTemp.ContainsKey(nodoDaCreareTo))
                            {
                                string idF = string.Empty;
                                
                                //GUID pseudonodo baso la verifica sulla coppia di coordinate
                                if (dzPunti.ContainsKey(nodoDaCreareTo))
                                {
                                    //ho trovato la coppia di coordinate cerco l'IDF
                                    idF = dzPunti[nodoDaCreareTo];
                                    // Once reused, an ID_F is removed, so two new points can never
                                    // receive the same old identifier.
                                    dzPunti.Remove(nodoDaCreareTo);
                                    contaPseudonodiVecchi++;
                                }
                                else
                                {
                                    // When no deleted pseudo-node was at these coordinates, a new
                                    // GUID string becomes the ID_F.
                                    idF = Guid.NewGuid().ToString();
                                    contaPseudonodi++;
                                }

                                //Fino qua ho tutti i dati per inserire il nuovo Feature di output
                                IFeature outFeature = valuesPseudonodi.CreateFeature();
                                outFeature.set_Value(iFieldIdCv, prefissoIdCv);
                                outFeature.set_Value(iFieldIdF, idF);
                                // Every created pseudo-node gets CODCS 11.
                                outFeature.set_Value(codCsFieldIndex, 11);
                                outFeature.Shape = valuesToPoint;
                                outFeature.Store();

                                pseudonodiEsistentiTemp.Add(nodoDaCreareTo, 1);
                            }
                            if (checkNodoFrom == false && !pseudonodiEsistentiTemp.ContainsKey(nodoDaCreareFrom))
                            {
                                string idF = string.Empty;
                                
                                //GUID pseudonodo baso la verifica sulla coppia di coordinate
                                if (dzPunti.ContainsKey(nodoDaCreareFrom))
                                {
                                    //ho trovato la coppia di coordinate cerco l'IDF
                                    idF = dzPunti[nodoDaCreareFrom];
                                    dzPunti.Remove(nodoDaCreareFrom);
                                    contaPseudonodiVecchi++;
                                }
                                else
                                {
                                    idF = Guid.NewGuid().ToString();
                                    contaPseudonodi++;
                                }

                                //Fino qua ho tutti i dati per inserire il nuovo Feature di output
                                IFeature outFeature = valuesPseudonodi.CreateFeature();
                                outFeature.set_Value(iFieldIdCv, prefissoIdCv);
                                outFeature.set_Value(iFieldIdF, idF);
                                outFeature.set_Value(codCsFieldIndex, 11);
                                outFeature.Shape = valuesFromPoint;
                                outFeature.Store();

                                pseudonodiEsistentiTemp.Add(nodoDaCreareFrom, 1);
                            }
                        }

                        // The lookup tables are emptied only after the loop has finished without
                        // an exception.
                        dzPunti.Clear();
                        tabellaFeatureEsistenti.Clear();
                    }
                    catch (Exception ex)
                    {
                        // An error here leaves the points created so far in place, and the finally
                        // block still saves them.
                        message.AddError(1, "Si è verificata l'eccezione:\n" + ex.Message);
                    }
                    finally
                    {
                        wkEdit.StopEditOperation();
                        wkEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the edit session end up here. Pseudo-nodes already deleted
                // above stay deleted.
                message.AddError(1, "Impossibile avviare il tool" + "\n" + ex.Message);
            }
        }

        #endregion
    }
}
