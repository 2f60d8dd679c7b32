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
    /// Geoprocessing tool that fills AGVAL on the selected input features. For each feature it
    /// reads the chosen fields, builds a filter on them and copies AGVAL from the first matching
    /// row of the decoding table.
    /// </summary>
    [Guid("d7b44b6a-9d8d-4dac-8c36-c0b5432c322b")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("RERDBTopoGPTools.CalcolaAgval")]
	internal class CalcolaAgval: IGPFunction
	{
        #region Field

        private IArray m_Parameters = null;
        private IGPUtilities m_GPUtilities = null;
        private string m_ToolName = "CalcolaAgval";
        private string m_metadatafile = "Calcola_Agval.xml";
        #endregion

        #region Constructor

        public CalcolaAgval()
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
                return "Calcola AGVAL";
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
                // Input Nodo/arco/confine
                IGPParameterEdit3 inputFeature = new GPParameterClass() as IGPParameterEdit3;
                inputFeature.DataType = new GPFeatureLayerTypeClass(); //tipo di dato
                inputFeature.Value = new GPFeatureLayerClass(); //Value che per semplicità come default è una GPFeatureLayer 
                inputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionInput; //di input
                inputFeature.DisplayName = "Input Feature Class";
                inputFeature.Name = "input_feature";
                inputFeature.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameter.Add(inputFeature);

                // Input campi da validare
                inputFeature = new GPParameterClass() as IGPParameterEdit3; ;
                IGPMultiValueType typeOut = new GPMultiValueTypeClass();
                IGPDataType type = new GPStringTypeClass();
                typeOut.MemberDataType = type;

                IGPMultiValue gpValues = new GPMultiValueClass();
                gpValues.MemberDataType = type;
                inputFeature.Name = "input_campi";
                inputFeature.DisplayName = "Input Campi";
                inputFeature.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                inputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputFeature.DataType = typeOut as IGPDataType;
                inputFeature.Value = gpValues;
                parameter.Add(inputFeature);

                // Input Tabella di decodifica
                inputFeature = new GPParameterClass() as IGPParameterEdit3; ;
                inputFeature.DataType = new GPTableViewTypeClass();
                inputFeature.Value = new GPTableViewClass();
                inputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputFeature.DisplayName = "Tabella di decodifica AGVAL";
                inputFeature.Name = "input_table_";
                inputFeature.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameter.Add(inputFeature);

                // Clausola where
                inputFeature = new GPParameterClass() as IGPParameterEdit3;
                inputFeature.DataType = new GPStringTypeClass();             
                inputFeature.Value = new GPStringClass();
                inputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputFeature.DisplayName = "Clausola Where input feature class ";
                inputFeature.Name = "clausola_where";
                inputFeature.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameter.Add(inputFeature);

                // (Output)
                // === =====
                // Output Nodo/arco/confine
                IGPParameterEdit3 outputFeature = new GPParameterClass() as IGPParameterEdit3;
                outputFeature.DataType = new GPFeatureLayerTypeClass(); //tipo di dato
                outputFeature.Value = new GPFeatureLayerClass(); //Value che per semplicità come default è una GPFeatureLayer 
                outputFeature.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput; //di output
                outputFeature.DisplayName = "Output feature class";
                outputFeature.Name = "out_feature_classe";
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
                return 15;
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
            // m_Parameters to InternalValidate, so it relies on Validate having run at least once
            // on this instance.
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            // The error and non-error paths both return the same messages. The branch only
            // separates them and does not change the result.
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
                // Unlike Validate, this check does not update values (false, false), so the
                // parameters reach Execute exactly as the user submitted them.
                IGPMessages messageOut = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);

                IGPMessage msg = messageOut as IGPMessage;
                if (!msg.IsError())
                {
                    List<ValoreCampo> campi = new List<ValoreCampo>();

                    // Parameter indexes follow the order in ParameterInfo: 0 is the feature layer,
                    // 1 the field names, 2 the decoding table, 3 the optional where clause.
                    // Reordering ParameterInfo means changing these indexes too.
                    IGPParameter parameter = paramvalues.get_Element(0) as IGPParameter;
                    IGPValue gpvalue = m_GPUtilities.UnpackGPValue(parameter);

                    IFeatureClass valuesClass;
                    IQueryFilter valuesFilter;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out valuesClass, out valuesFilter);
                    if (valuesClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    parameter = paramvalues.get_Element(1) as IGPParameter;
                    gpvalue = m_GPUtilities.UnpackGPValue(parameter);
                    IGPMultiValue campiMultivalue = gpvalue as IGPMultiValue;

                    // Every chosen field must exist in the input feature class. A single wrong
                    // name throws, and the outer catch turns it into "Impossibile avviare il tool"
                    // before any feature is touched.
                    for (int i = 0; i < campiMultivalue.Count; i++)
                    {
                        int indexCampo = valuesClass.Fields.FindField(campiMultivalue.get_Value(i).GetAsText());
                        if (indexCampo == -1)
                            throw new Exception("I campi da validare non sono corretti");
                        // One ValoreCampo per chosen field, reused for every feature. Valore is
                        // overwritten on each row, so it only means something while the current
                        // feature is being processed.
                        ValoreCampo campo = new ValoreCampo() { Campo = campiMultivalue.get_Value(i).GetAsText() };
                        campi.Add(campo);
                    }

                    parameter = paramvalues.get_Element(2) as IGPParameter;
                    gpvalue = m_GPUtilities.UnpackGPValue(parameter);

                    ITable decodeTableClass;
                    IQueryFilter decodeTableFilter;
                    m_GPUtilities.DecodeTableView(gpvalue, out decodeTableClass, out decodeTableFilter);
                    if (decodeTableClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    parameter = paramvalues.get_Element(3) as IGPParameter;
                    // If the optional where clause is empty, the filter selects every feature in
                    // the class.
                    string whereClause = parameter.Value.GetAsText();

                    IQueryFilter queryFilter = new QueryFilterClass() { WhereClause = whereClause };

                    // creazione dell'editor di sessione
                    IWorkspaceEdit wkEdit = ((IDataset)valuesClass).Workspace as IWorkspaceEdit;
                    bool avviaEdit = UiUtils.AvviaOperazione(wkEdit);

                    try
                    {
                        // ciclo sulle feature filtrate dalla clausola where
                        foreach (IFeature valuesFeature in valuesClass.SearchIter(queryFilter, false))
                        {
                            // Field names from the input are used as-is against the decoding
                            // table, so the table must have columns with the same names. For
                            // example, fields A and B with values 3 and null give "A = 3 AND B IS
                            // NULL".
                            string whereClauseCampi = string.Empty;
                            int i = 0;

                            foreach (ValoreCampo campo in campi)
                            {
                                var valoreCampo = valuesFeature.get_Value(valuesFeature.Fields.FindField(campo.Campo));
                                // A null value is matched with IS NULL, because "= null" would
                                // never match a row.
                                if (valoreCampo == DBNull.Value)
                                {
                                    if (i == 0)
                                        whereClauseCampi = campo.Campo + " IS NULL";
                                    else
                                        whereClauseCampi += " AND " + campo.Campo + " IS NULL";
                                }
                                else
                                {
                                    // Short integer, integer, double and numeric text values
                                    // are all converted to the integer used in the clause.
                                    campo.Valore = Convert.ToInt32(valoreCampo);
                                    if (i == 0)
                                        whereClauseCampi = campo.Campo + " = " + campo.Valore.ToString();
                                    else
                                        whereClauseCampi += " AND " + campo.Campo + " = " + campo.Valore.ToString();
                                }
                                i++;
                            }

                            // If no fields were chosen, the clause stays empty and matches every
                            // row, so each feature gets AGVAL from the table's first row.
                            decodeTableFilter = new QueryFilterClass() { WhereClause = whereClauseCampi };
                            ICursor decodeTableCursor = decodeTableClass.Search(decodeTableFilter, false);

                            try
                            {
                                // Only the first matching row is used. If several rows match, the
                                // rest are ignored and the result follows the cursor's order.
                                IRow decodeRow = decodeTableCursor.NextRow();

                                if (decodeRow != null)
                                {
                                    // AGVAL in the decoding table is read as text and written
                                    // unchanged into the feature's AGVAL field. Both classes must
                                    // have a field with that exact name.
                                    string agval = (string)decodeRow.get_Value(decodeRow.Fields.FindField("AGVAL"));
                                    
                                    int iFieldValues = valuesFeature.Fields.FindField("AGVAL");
                                    valuesFeature.set_Value(iFieldValues, agval);
                                    valuesFeature.Store();
                                }
                                else
                                {
                                    // ID_E is only used in the warning text. A null or non-text
                                    // value is shown as an empty identifier.
                                    int iFieldIdE = valuesFeature.Fields.FindField("ID_E");
                                    var idE = (valuesFeature.get_Value(iFieldIdE) as string) ?? string.Empty;

                                    message.AddWarning("Valore AGVAL non trovato nella tabella " + ((IDataset)decodeTableClass).Name + " per la feature " + idE + " nella feature class " + ((IDataset)valuesClass).Name);
                                    int iFieldValues = valuesFeature.Fields.FindField("AGVAL");
                                    // When nothing matches, AGVAL is set to an empty string, so a
                                    // code left from an earlier run does not stay on the feature.
                                    valuesFeature.set_Value(iFieldValues, string.Empty);
                                    valuesFeature.Store();
                                }
                            }
                            finally
                            {
                                if (decodeTableCursor != null)
                                {
                                    // The cursor is released after each feature, so one table
                                    // cursor per input feature does not build up during the loop.
                                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(decodeTableCursor);
                                    decodeTableCursor = null;
                                }
                            }
                        }
                    }
                    finally
                    {
                        UiUtils.ChiudiOperazione(wkEdit, avviaEdit);

                        // Forces collection of the COM wrappers left by the feature iteration,
                        // even when the loop throws.
                        GC.Collect();
                    } //end try-finally          
                }
            } 
            catch (Exception ex)
            {
                // Every failure ends here as a single error. Features stored before the failure
                // keep their changes, because the operation is stopped and a session the tool
                // opened is saved even when the loop throws.
                message.AddError(1, "Impossibile avviare il tool" + "\n" + ex.Message);
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a field name from the input with the integer value read from the current feature. It
    /// is used to build the decoding filter.
    /// </summary>
    public class ValoreCampo
    {
        public string Campo { get; set; }

        public int Valore { get; set; }
    }
}
