/*
 * Flags features in which more than one field of a chosen set holds a non-blank string, as a
 * geoprocessing tool run through the IGPFunction interface. Validate caches the parameter
 * definitions that Execute later revalidates against. Execute checks that every chosen field
 * exists, walks the features selected by the where clause and records a FeatureError for each
 * feature with two or more filled fields. All errors are written to the error feature class in one
 * call, and the error count is reported as a message.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using System;
using System.Collections.Generic;

namespace LANRATEC.DBTopo.GPTools
{
    public class VerificaRelazioniEsclusive : IGPFunction
    {
        /// <summary>
        /// Set only by Validate; Execute passes it to InternalValidate, so Validate must have run
        /// on this instance first.
        /// </summary>
        private IArray m_Parameters = null;
        private IGPUtilities m_GPUtilities = null;
        private string m_ToolName = "VerificaRelazioniEsclusive";
        private string m_metadatafile = "verifica_relazioni_esclusive.xml";
        /// <summary>
        /// Error code prefix; every error from this tool carries "0901".
        /// </summary>
        private string codeTool = "09";

        public VerificaRelazioniEsclusive()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }
        #region IGPFunction Members
        public string Name
        {
            get { return m_ToolName; }
        }

        public string DisplayName
        {
            get { return "Verifica Relazioni Mutuamente Esclusive"; }
        }

        /// <summary>
        /// Execute reads values by position: 0 the feature layer, 1 the field names, 2 the where
        /// clause, 3 the error layer, 4 the error level and 5 the derived output. Changing the
        /// order means changing the get_Element indices in Execute.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray paramArray = new ArrayClass();

                IGPFeatureLayerType typeFL = new GPFeatureLayerTypeClass();
                IGPParameterEdit paramEdit = new GPParameterClass();
                paramEdit.DataType = typeFL;
                paramEdit.Value = new GPFeatureLayerClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Input Features Class";
                paramEdit.Name = "input_features";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                // Declared as a multi-value of strings so that Execute can cast the unpacked value
                // to IGPMultiValue and read one field name per entry.
                paramEdit = new GPParameterClass();
                IGPMultiValueType multivalueType = new GPMultiValueTypeClass();
                IGPDataType stringType = new GPStringTypeClass();
                multivalueType.MemberDataType = stringType;
                IGPMultiValue multivalueBack = new GPMultiValueClass();
                multivalueBack.MemberDataType = stringType;
                paramEdit.Name = "input_campi";
                paramEdit.DisplayName = "Input Campi";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DataType = multivalueType;
                paramEdit.Value = multivalueBack;
                paramArray.Add(paramEdit);

                IGPDataType typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Clausola Where";
                paramEdit.Name = "clausola_where";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                paramArray.Add(paramEdit);

                typeFL = new GPFeatureLayerTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typeFL;
                paramEdit.Value = new GPFeatureLayerClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Input Features Error";
                paramEdit.Name = "input_features_error";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Livello errore ";
                paramEdit.Name = "clausola_error";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                paramArray.Add(paramEdit);

                IGPFeatureLayerType fc = new GPFeatureLayerTypeClass();
                IGPParameterEdit outpar = new GPParameterClass();
                outpar.DataType = fc;
                outpar.Value = new GPFeatureLayerClass();
                outpar.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outpar.DisplayName = "Output FeatureClassErrori";
                outpar.Name = "out_featureclasserrori";
                outpar.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                paramArray.Add(outpar);

                return paramArray;
            }
        }

        public int HelpContext
        {
            get { return 7; }
        }

        public string HelpFile
        {
            get { return ""; }
        }

        public bool IsLicensed()
        {
            return true;
        }

        public string MetadataFile
        {
            get { return m_metadatafile; }
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public UID DialogCLSID
        {
            get { return null; }
        }

        public IName FullName
        {
            // We need a Fullly Qualified class name for this tool to be called using the Toolbox			
            get
            {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        /// <summary>
        /// Runs the standard geoprocessing validation against the cached definitions and returns
        /// its messages whether or not they hold an error.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // Initialize parameters only on first call (not for each chained tool).
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            // Validations GEOprocessing
            IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage gpmessage = (IGPMessage)validateMsgs;

            if (gpmessage.IsError())
                return validateMsgs;

            return validateMsgs;
        }

        /// <summary>
        /// When validation fails nothing is checked, but the closing messages still report 0. A
        /// missing dataset stops with an error and no count, and a missing field throws to the
        /// outer catch.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                int error = 0;
                // Validations GEOprocessing
                List<string> listaCampi = new List<string>();
                IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage gPMessage = (IGPMessage)validateMsgs;
                if (!gPMessage.IsError())
                {
                    List<FeatureError> listaErroriTrovati = new List<FeatureError>();
                    IGPParameter gpParam = ((IGPParameter)paramvalues.get_Element(0));
                    IGPValue gpValue = m_GPUtilities.UnpackGPValue(gpParam);
                    ESRI.ArcGIS.Geodatabase.IFeatureClass featureClass;
                    ESRI.ArcGIS.Geodatabase.IQueryFilter queryFilter;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureClass, out queryFilter);
                    if (featureClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    gpParam = ((IGPParameter)paramvalues.get_Element(1));
                    gpValue = m_GPUtilities.UnpackGPValue(gpParam);
                    IGPMultiValue multiValue = (IGPMultiValue)gpValue;

                    string campi = string.Empty;
                    // Every listed name must be a field of the input class; one unknown name
                    // aborts the run before any feature is read.
                    for (int i = 0; i < multiValue.Count; i++)
                    {
                        int indexField = featureClass.Fields.FindField(multiValue.get_Value(i).GetAsText());
                        if (indexField == -1)
                            throw new Exception("I campi chiave non sono corretti");

                        listaCampi.Add(multiValue.get_Value(i).GetAsText());
                        // Builds the field list for the message, with each name followed by a
                        // space: fields X and Y give "X Y ".
                        campi += multiValue.get_Value(i).GetAsText() + " ";
                    }

                    gpParam = ((IGPParameter)paramvalues.get_Element(2));
                    string condizione = gpParam.Value.GetAsText();


                    gpParam = ((IGPParameter)paramvalues.get_Element(3));
                    gpValue = m_GPUtilities.UnpackGPValue(gpParam);
                    ESRI.ArcGIS.Geodatabase.IFeatureClass featureClass_errori;
                    ESRI.ArcGIS.Geodatabase.IQueryFilter queryFilter_errori;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureClass_errori, out queryFilter_errori);
                    if (featureClass_errori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    gpParam = ((IGPParameter)paramvalues.get_Element(4));
                    string clausola = gpParam.Value.GetAsText();

                    // Only the where clause parameter filters the features; the layer's own
                    // queryFilter is not applied.
                    ESRI.ArcGIS.Geodatabase.IQueryFilter filtrofeature = new ESRI.ArcGIS.Geodatabase.QueryFilterClass();
                    filtrofeature.WhereClause = condizione;
                    // Declared outside the feature loop but reset to false after each flagged
                    // feature, so every feature starts its field scan with it false.
                    bool errore = false;

                    foreach (ESRI.ArcGIS.Geodatabase.IFeature feature in featureClass.SearchIter(filtrofeature, false))
                    {
                        // Marks that one filled field has already been seen in this feature.
                        bool primo = false;
                        foreach (string campo in listaCampi)
                        {
                            // Values are read with "as string", so null and non-string fields,
                            // numbers for example, never count as filled.
                            string value = feature.get_Value(feature.Fields.FindField(campo)) as string;
                                if (value != null)
                                {
                                    // The first non-blank value sets primo, and any later one sets
                                    // errore. Across three fields holding "a", "  " and "b", "a"
                                    // sets primo, the blank is skipped and "b" sets errore, so the
                                    // feature is flagged; "a", null and "  " is not flagged.
                                    if (!value.Trim().Equals(string.Empty) && !primo)
                                        primo = true;
                                    else if (!value.Trim().Equals(string.Empty) & primo)
                                        errore = true;
                                }           
                        }

                        if (errore)
                        {
                            string id = string.Empty;
                            string ty = string.Empty;

                            // A missing ID_E or TY_E field, or a value that is not a string,
                            // throws here and the catch leaves that identifier empty. An id read
                            // before a failing TY_E keeps its value.
                            try
                            {
                                id = (string)feature.get_Value(feature.Fields.FindField("ID_E"));
                                ty = (string)feature.get_Value(feature.Fields.FindField("TY_E"));
                            }
                            catch (Exception)
                            {
                            }
                            string msgError = "I campi " + campi + " devono essere mutuamente esclusivi";
                            string codiceErrore = codeTool + "01";

                            // One error is added per feature, however many of its fields are
                            // filled; the stored shape is a copy of the feature's geometry.
                            listaErroriTrovati.Add(new FeatureError(id, ty, msgError, codiceErrore, feature.ShapeCopy));

                            error++;
                            errore = false;
                        }
                    }


                    // The error class is written only when at least one feature was flagged.
                    if (listaErroriTrovati.Count > 0)
                    {
                        UiUtils.InserisciFeatureErroreClassi(listaErroriTrovati, clausola, featureClass_errori);
                    }
                }
                // The first message is the text "false" and the second the number of flagged
                // features.
                message.AddMessage("false");
                message.AddMessage(error.ToString());
            }
            catch (Exception ex)
            {
                // Exceptions, including the one for an unknown field name, are reported here with
                // error code 1, and the count messages are not added.
                message.AddError(1, "Impossibile avviare il tool\n" + ex.Message);
            }
        }
        #endregion
    }
}
