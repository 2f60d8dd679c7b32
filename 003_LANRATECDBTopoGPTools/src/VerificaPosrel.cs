/*
 * Runs a geoprocessing check that finds features whose linked rows in a POSREL table repeat the
 * same Posrel value. Execute reads its inputs by position: the feature layer, the table view, an
 * optional where clause for the table, an error feature layer and an optional error-level string.
 * It groups the filtered table rows by ID_F and indexes the features by ID_F. For every ID_F with
 * more than one row it compares the non-null Posrel values, and any repeat adds one FeatureError
 * with code 1401 for the matching feature, written through UiUtils.InserisciFeatureErroreStrati.
 * Validate caches the parameter definitions that Execute later validates against.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.esriSystem;
using System.Reflection;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using LANRATEC.DBTopo.Utils;
using LANRATEC.DBTopo.Utils.Error;
using LANRATEC.DBTopo.Utils.Extensions;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Declared without an access modifier, so it is internal; FullName looks the tool up by
    /// m_ToolName.
    /// </summary>
    class VerificaPosrel : IGPFunction
    {
        /// <summary>
        /// Parameter definitions, filled from ParameterInfo on the first Validate call and passed
        /// to InternalValidate by both Validate and Execute.
        /// </summary>
        IArray m_Parameters;
        IGPUtilities m_GPUtilities;
        string m_ToolName = "VerificaPosrel";
        string m_metadatafile = "Verifica_Posrel.xml";
        /// <summary>
        /// Prefix of this tool's error codes; the one error it raises carries code "1401".
        /// </summary>
        string codeTool = "14";

        public VerificaPosrel()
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
                return "Verifica POSREL";
            }
        }


        /// <summary>
        /// Builds a new array on every read. Execute reads values by index, so this order must stay
        /// fixed: 0 feature layer, 1 POSREL table, 2 where clause, 3 error layer, 4 error level, 5
        /// derived output.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ArrayClass();
                //input dataset
                IGPParameterEdit paramInput = new GPParameterClass();
                paramInput.DataType = new GPFeatureLayerTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                paramInput.Value = new GPFeatureLayerClass() as IGPValue;
                paramInput.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramInput.DisplayName = "Input Feature Class";
                paramInput.Name = "input_feature";
                paramInput.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramInput);

                //input dataset
                paramInput = new GPParameterClass();
                // A table view rather than a feature layer: Execute reads this input with
                // DecodeTableView and needs only its attributes.
                paramInput.DataType = new GPTableViewTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                paramInput.Value = new GPTableViewClass() as IGPValue;
                paramInput.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramInput.DisplayName = "Tabella POSREL";
                paramInput.Name = "input_table";
                paramInput.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramInput);

                //where clause
                paramInput = new GPParameterClass();
                paramInput.DataType = new GPStringTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                paramInput.Value = new GPStringClass() as IGPValue;
                paramInput.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramInput.DisplayName = "Clausola Where";
                // This clause filters the POSREL table rows, not the feature class.
                paramInput.Name = "where_clause";
                paramInput.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramInput);


                //input features error
                paramInput = new GPParameterClass();
                paramInput.DataType = new GPFeatureLayerTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                paramInput.Value = new GPFeatureLayerClass() as IGPValue;
                paramInput.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramInput.DisplayName = "Input Features Error";
                paramInput.Name = "input_features_error";
                paramInput.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramInput);

                // Optional text whose value Execute forwards unchanged to
                // UiUtils.InserisciFeatureErroreStrati with the error list.
                paramInput = new GPParameterClass();
                paramInput.DataType = new GPStringTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                paramInput.Value = new GPStringClass() as IGPValue;
                paramInput.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramInput.DisplayName = "Livello errore ";
                paramInput.Name = "clausola_error";
                paramInput.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramInput);

                //featureoutput
                IGPParameterEdit paramOutput = new GPParameterClass();
                paramOutput.DataType = new GPFeatureLayerTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                paramOutput.Value = new GPFeatureLayerClass() as IGPValue;
                paramOutput.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                paramOutput.DisplayName = "Output feature class";
                paramOutput.Name = "out_feature_classe";
                paramOutput.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(paramOutput);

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
                return 20;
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

        public ESRI.ArcGIS.esriSystem.UID DialogCLSID
        {
            get
            {
                return null;
            }
        }

        public ESRI.ArcGIS.esriSystem.IName FullName
        {
            get
            {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory() as IGPFunctionFactory;
                // The name is resolved through ValidateFunctionFactory using m_ToolName, so the
                // name must match the one that factory knows the tool by.
                return functionFactory.GetFunctionName(m_ToolName) as IName;
            }
        }

        /// <summary>
        /// Valida le caratteristiche inserite nei parametri
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // The definitions are built once and kept in the field; Execute reuses them for its
            // own validation.
            if (m_Parameters == null) m_Parameters = ParameterInfo;

            IGPMessages envMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage iGPMessage = envMessages as IGPMessage;
            if (iGPMessage.IsError())
                return envMessages;

            return envMessages;
        }

        public void Execute(IArray paramvalues, ITrackCancel trackcancel,
                            IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                Int32 contaErrori = 0;
                // Checks the values against the cached definitions without updating them; if this
                // reports an error, the whole check is skipped and the tool still reports zero
                // errors at the end.
                IGPMessages envMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage iGPMessage = envMessages as IGPMessage;
                if (!iGPMessage.IsError())
                {
                    //errore
                    List<FeatureError> lista_errori = new List<FeatureError>();
                    //input
                    IGPParameter gpInputParam = paramvalues.get_Element(0) as IGPParameter;
                    IGPValue inputParamVal = m_GPUtilities.UnpackGPValue(gpInputParam);
                    IFeatureClass inputFeatureClass = null;
                    IQueryFilter inputFeatureClassQueryFilter;
                    m_GPUtilities.DecodeFeatureLayer(inputParamVal, out inputFeatureClass, out inputFeatureClassQueryFilter);
                    if (inputFeatureClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    //tabella POSREL
                    gpInputParam = paramvalues.get_Element(1) as IGPParameter;
                    inputParamVal = m_GPUtilities.UnpackGPValue(gpInputParam);
                    ITable inputTable = null;
                    IQueryFilter inputFeatureClassQueryFilter1;
                    // A null table means the view could not be resolved; the tool then adds error
                    // 2 and returns before reading any data.
                    m_GPUtilities.DecodeTableView(inputParamVal, out inputTable, out inputFeatureClassQueryFilter1);
                    if (inputTable == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }  

                    

                    //prendo la clausola where
                    gpInputParam = paramvalues.get_Element(2) as IGPParameter;
                    string inputParamVal_where = gpInputParam.Value.GetAsText();
                    


                    //input_features_error
                    gpInputParam = paramvalues.get_Element(3) as IGPParameter;
                    inputParamVal = m_GPUtilities.UnpackGPValue(gpInputParam);
                    IFeatureClass in_features_error = null;
                    IQueryFilter in_features_error_Q;
                    m_GPUtilities.DecodeFeatureLayer(inputParamVal, out in_features_error, out in_features_error_Q);
                    if (in_features_error == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    // CLAUSOLA_ERROR
                    gpInputParam = paramvalues.get_Element(4) as IGPParameter;
                    string inputParamVal_where_Error = gpInputParam.Value.GetAsText();

                    // posrelDictionary maps each ID_F to every filtered table row carrying it;
                    // fidDictionary maps each ID_F to its feature.
                    var posrelDictionary = new Dictionary<string, List<IRow>>();
                    var fidDictionary = new Dictionary<string, IFeature>();
                    IQueryFilter QF = new QueryFilterClass();
                    QF.WhereClause = inputParamVal_where;
                    // A non-recycling cursor returns a separate IRow object each time, which is
                    // required here because the rows are kept in lists after the cursor moves on.
                    ICursor searchCursor = inputTable.Search(QF, false);
                    try
                    {
                        IRow row = searchCursor.NextRow();
                        while (row != null)
                        {
                            // Convert.ToString turns a text or numeric ID_F into the string used
                            // as the grouping key.
                            string fid = Convert.ToString(row.get_Value(row.Fields.FindField("ID_F")));
                            // Example: rows with ID_F X, X, Y end as X with two rows and Y with
                            // one row.
                            if (posrelDictionary.ContainsKey(fid))
                            {
                                List<IRow> list = null;
                                posrelDictionary.TryGetValue(fid, out list);
                                list.Add(row);
                            }
                            else
                            {
                                List<IRow> newList = new List<IRow>();
                                newList.Add(row);
                                posrelDictionary.Add(fid, newList);
                            }
                            row = searchCursor.NextRow();
                        }
                    }
                    finally
                    {
                        // The finally block releases the COM cursor even when reading a row
                        // throws.
                        if (searchCursor != null)
                        {
                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(searchCursor);
                            searchCursor = null;
                        }
                    }
                    GC.Collect();
                    // Features are read with the input layer's own query filter, so a definition
                    // query on that layer limits which features can be flagged.
                    foreach (IFeature feature in inputFeatureClass.SearchIter(inputFeatureClassQueryFilter, false))
                    {
                        try
                        {
                            // Dictionary.Add throws on a null or repeated key and the catch skips
                            // that feature, so the first feature read for each ID_F is the one
                            // kept.
                            string id = feature.get_Value(feature.Fields.FindField("ID_F")) as string;
                            fidDictionary.Add(id, feature);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    foreach (string k in posrelDictionary.Keys)
                    {
                        List<IRow> rows = null;
                        posrelDictionary.TryGetValue(k, out rows);
                        // Only an ID_F with two or more linked rows can hold a repeated Posrel
                        // value.
                        if (rows.Count > 1)
                        {
                            List<int> listaPosrel = new List<int>();
                            foreach (IRow row in rows)
                            {
                                object posrel = row.get_Value(row.Fields.FindField("Posrel"));
                                // Null Posrel values are left out of the comparison.
                                if (!(posrel is DBNull) && posrel != null)
                                    listaPosrel.Add(Convert.ToInt32(posrel));
                            }
                            // Example: values 1, 2, 2 give 2 distinct out of 3, so it is an error;
                            // 1, null, 1 leave 1, 1, also an error; 1, null, null leave only 1, so
                            // no error.
                            if (!(listaPosrel.Distinct().Count() == listaPosrel.Count))
                            {
                                try
                                {
                                    IFeature f = null;
                                    // If no feature has this ID_F, f stays null and the exception
                                    // thrown by f.get_Value is caught, so that group produces no
                                    // error record.
                                    fidDictionary.TryGetValue(k, out f);
                                    string id = f.get_Value(f.Fields.FindField("ID_F")) as string;
                                    string cid = f.get_Value(f.Fields.FindField("ID_CV")) as string;
                                    // One error is added per ID_F, however many values repeat; the
                                    // second argument here is the feature's ID_CV value.
                                    lista_errori.Add(new FeatureError(id, cid, "Uno o più elementi collegati hanno lo stesso POSREL", codeTool + "01", f.ShapeCopy));
                                    contaErrori++;

                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    if (lista_errori.Count > 0)
                    {
                        // Error records are written only when at least one was found, along with
                        // the error-level text and the error layer.
                        UiUtils.InserisciFeatureErroreStrati(lista_errori, inputParamVal_where_Error, in_features_error);
                    }
                    
                }

                //finished with the tool
                message.AddMessage("false");
                // The closing messages are the text "false" followed by the error count; they are
                // also added when validation failed, and then the count is 0.
                message.AddMessage(contaErrori.ToString());
            }
            catch (Exception e)
            {
                // Any exception not caught by the inner handlers ends the run with error 1 and the
                // exception text.
                message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
            }
        }

        #endregion

    }
}
