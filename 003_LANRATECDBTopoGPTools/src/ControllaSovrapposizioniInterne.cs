/*
 * Finds overlaps between features of a single feature class, optionally limited by a where clause,
 * and records each overlap as an error feature. Execute first copies the matching features into an
 * in-memory class with the Select tool. It then runs Intersect on that copy alone to get the
 * places where its features overlap one another, and builds one FeatureError with code 1001 per
 * intersection feature. The list goes to UiUtils.InserisciFeatureErroreClassi with the error class
 * and level, and afterwards both temporary classes are deleted. A run ends with the messages
 * "false" and the error count.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.AnalysisTools;
using System.Reflection;
using ESRI.ArcGIS.Carto;
using LANRATEC.DBTopo.GPTools;


namespace LANRATEC.DBTopo.GPTools
{
    public class ControllaSovrapposizioniInterne : IGPFunction
    {
        /// <summary>
        /// Returned by Name and passed by FullName to the function factory, so both lookups depend
        /// on this string.
        /// </summary>
        private string m_ToolName = "ControllaSovrapposizioniInterne";
        private string m_metadatafile = "Controlla_sovrapposizioni_interne.xml";
        /// <summary>
        /// Prefix of the error code; Execute appends "01", so every overlap here gets "1001".
        /// </summary>
        private string codeTool = "10";

        /// <summary>
        /// Definitions from ParameterInfo, stored on the first Validate call and reused by Execute.
        /// </summary>
        private IArray m_Parameters;
        private IGPUtilities m_GPUtilities;


        public ControllaSovrapposizioniInterne ()
        {
            m_GPUtilities = new GPUtilitiesClass ();
        }


        #region IGPFunction Members

        public string Name {
            get {
                return m_ToolName;
            }
        }

        public string DisplayName {
            get {
                return "Controlla elementi sovrapposti";
            }
        }


        /// <summary>
        /// Builds a new array on each read. Execute reads by position, so the order here (input
        /// class, where clause, error class, level, derived output) fixes indices 0 to 4.
        /// </summary>
        public IArray ParameterInfo {
            get {

                // Create the array that will hold the tool's parameters.
                IArray parameters = new ArrayClass ();

                // Create a parameter variable and a parameter edit variable. The parameter variable is used to define
                // the characteristics of the parameter that will be added to the tool's parameter array. Use the  
                // parameter edit variable to set additional characteristics of the parameter and to add it to the 
                // tool's parameter array. 
                IGPParameterEdit3 paramEdit4 = new GPParameterClass ();

                paramEdit4.DataType = new GPFeatureLayerTypeClass ();
                paramEdit4.Value = new GPFeatureLayerClass ();
                paramEdit4.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit4.DisplayName = "Input Features";
                paramEdit4.Name = "input_features";
                paramEdit4.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add (paramEdit4);

                // second parameter
                paramEdit4 = new GPParameterClass ();
                paramEdit4.DataType = new GPStringTypeClass ();
                paramEdit4.Value = new GPStringClass ();
                paramEdit4.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit4.DisplayName = "Clausola Where";
                paramEdit4.Name = "clausola_where";
                // Optional: the text is handed to the Select tool below as its where clause.
                paramEdit4.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add (paramEdit4);

                // third input parameter
                paramEdit4 = new GPParameterClass ();
                paramEdit4.DataType = new GPFeatureLayerTypeClass ();
                paramEdit4.Value = new GPFeatureLayerClass ();
                paramEdit4.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit4.DisplayName = "Input Features Error";
                paramEdit4.Name = "input_features_error";
                paramEdit4.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add (paramEdit4);

                paramEdit4 = new GPParameterClass ();
                paramEdit4.DataType = new GPStringTypeClass ();
                paramEdit4.Value = new GPStringClass ();
                paramEdit4.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit4.DisplayName = "Livello errore ";
                paramEdit4.Name = "clausola_error";
                // Optional level text, passed unchanged to the error writer.
                paramEdit4.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add (paramEdit4);


                // Create output parameter Features 
                IGPParameterEdit3 outputParam = new GPParameterClass ();
                outputParam.DataType = new GPFeatureLayerTypeClass ();
                outputParam.Value = new GPFeatureLayerClass ();
                outputParam.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outputParam.DisplayName = "Output FeatureClassErrori";
                outputParam.Name = "out_featureclasserrori";
                // Derived: the framework shows it as an output but the user does not enter it.
                outputParam.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add (outputParam);

                return parameters;
            }
        }

        public int HelpContext {
            get {
                return 8;
            }
        }

        public string HelpFile {
            get {
                return "";
            }
        }

        public bool IsLicensed ()
        {
            return true;
        }
        public string MetadataFile {
            get {
                return m_metadatafile;
            }
        }

        public object GetRenderer (IGPParameter pParam)
        {
            return null;
        }

        public UID DialogCLSID {
            get { return null; }
        }

        public IName FullName {
            get {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory ();
                return (IName) functionFactory.GetFunctionName (m_ToolName);
            }
        }

        /// <summary>
        /// Checks the values with InternalValidate against the cached definitions and returns its
        /// messages as they are, errors included.
        /// </summary>
        public IGPMessages Validate (IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            IGPMessages validateMsgs = m_GPUtilities.InternalValidate (m_Parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage msg = (IGPMessage) validateMsgs;
            if (msg.IsError ())
                return validateMsgs;

            return validateMsgs;
        }

        /// <summary>
        /// Runs the check only when validation passes; otherwise it skips to the closing messages
        /// with a count of 0. Any exception is reported as error 1 with its text.
        /// </summary>
        public void Execute (IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try {

                int conta_output = 0;
                // read the input parameters
                IGPMessages validateMsgs = m_GPUtilities.InternalValidate (m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage msg = (IGPMessage) validateMsgs;
                if (!msg.IsError ()) {

                    List<FeatureError> listaFeatureError = new List<FeatureError> ();
                    {
                        IGPParameter pInParam;
                        IGPValue gpvalue;

                        IFeatureClass inFeatureClass = null;
                        IQueryFilter inFilter;

                        // Get the input feature class to be validated 
                        pInParam = (IGPParameter) paramvalues.get_Element (0);
                        gpvalue = m_GPUtilities.UnpackGPValue (pInParam);
                        m_GPUtilities.DecodeFeatureLayer (gpvalue, out inFeatureClass, out inFilter);


                        // Stops with error 2 before anything temporary is created.
                        if (inFeatureClass == null) {
                            message.AddError (2, "Impossibile aprire il dataset.");
                            return;
                        }

                        // sql input expression
                        pInParam = (IGPParameter) paramvalues.get_Element (1);
                        // The where clause from parameter 1 takes effect through the Select tool
                        // below.
                        string sql = pInParam.Value.GetAsText ();

                        IGPParameter pInOutputParam;

                        // Get the input ERROR feature class to be updated 
                        pInOutputParam = (IGPParameter) paramvalues.get_Element (2);
                        IFeatureClass outFeatureClass;
                        IQueryFilter outFilter;
                        gpvalue = m_GPUtilities.UnpackGPValue (pInOutputParam);
                        m_GPUtilities.DecodeFeatureLayer (gpvalue, out outFeatureClass, out outFilter);

                        // The error class must also open; otherwise the run stops with error 2
                        // before any geoprocessing.
                        if (outFeatureClass == null) {
                            message.AddError (2, "Impossibile aprire il dataset.");
                            return;
                        }
                        pInOutputParam = (IGPParameter) paramvalues.get_Element (3);
                        string level = pInOutputParam.Value.GetAsText ();

                        // 1. seleziono la feature
                        inFilter = new QueryFilterClass { WhereClause = sql };

                        Geoprocessor gp = new Geoprocessor ();

                        // Results stay out of the map, and OverwriteOutput lets a run replace
                        // temporary classes with the same names left by an earlier one.
                        gp.AddOutputsToMap = false;
                        gp.OverwriteOutput = true;

                        // Seleziono le feature
                        ESRI.ArcGIS.AnalysisTools.Select selectFeature = new ESRI.ArcGIS.AnalysisTools.Select ();

                        selectFeature.in_features = inFeatureClass;
                        selectFeature.where_clause = sql;
                        // The temporary name carries the input class name, so a class named Strade
                        // is copied to in_memory\TMP_Strade.
                        selectFeature.out_feature_class = @"in_memory\TMP_" + ((IDataset) inFeatureClass).Name;

                        IGeoProcessorResult resultSelect = (IGeoProcessorResult) gp.Execute (selectFeature, null);
                        IFeatureClass fcResultSelect;
                        IQueryFilter qfResultSelect;
                        // Decodes the Select output into a feature class so it can feed Intersect
                        // and be deleted at the end.
                        m_GPUtilities.DecodeFeatureLayer (resultSelect.GetOutput (0), out fcResultSelect, out qfResultSelect);


                        // 2. Interseco le feature derivate della selezione indipendentenemte dall session
                        // escludento le feature di errore
                        Intersect inter = new Intersect ();
                        // With this single input, Intersect returns the places where features of
                        // the selection overlap one another.
                        inter.in_features = fcResultSelect;
                        // The name is built from the selection's own dataset name, so checks on
                        // different classes use different temporary names.
                        inter.out_feature_class = @"in_memory\TMP_Intersezione_" + ((IDataset) fcResultSelect).Name;
                        inter.join_attributes = "ALL";// indico di conservarlo tutto per poter identificare le feature
                        // INPUT keeps the input geometry type, so a polygon class gives polygon
                        // overlap areas.
                        inter.output_type = "INPUT";
                        IGeoProcessorResult resultIntersect = (IGeoProcessorResult) gp.Execute (inter, null);
                        IFeatureClass fcIntersect;
                        IQueryFilter qfIntersect;
                        m_GPUtilities.DecodeFeatureLayer (resultIntersect.GetOutput (0), out fcIntersect, out qfIntersect);


                        //verifica se ci sono sovrapposizioni
                        if (fcIntersect.FeatureCount (null) > 0) {

                            // Each intersection feature becomes one error, so conta_output ends
                            // equal to the number of intersection features.
                            foreach (IFeature intF in fcIntersect.SearchIter (null, false)) {
                                string id_E = string.Empty;
                                string ty_E = string.Empty;

                                // A missing field (FindField gives -1) or a null or non-string
                                // value makes the read throw. The empty catch keeps whatever was
                                // already assigned, so a failure on ID_E leaves both empty, while
                                // a failure on TY_E keeps ID_E.
                                try {
                                    id_E = (string) intF.get_Value (intF.Fields.FindField ("ID_E"));
                                    ty_E = (string) intF.get_Value (intF.Fields.FindField ("TY_E"));
                                } catch (Exception) {
                                }

                                // The description names the checked class, so errors from
                                // different classes can be told apart in the shared error class.
                                string descrizione = "Sovrapposizione non permessa nella feature class " + ((IDataset) inFeatureClass).Name;
                                // "10" plus "01" gives "1001".
                                string code_error = codeTool+"01";
                                // ShapeCopy gives the error its own geometry, independent of the
                                // temporary class deleted below.
                                listaFeatureError.Add (new FeatureError (id_E, ty_E, descrizione,code_error, intF.ShapeCopy));
                                conta_output++;

                            }
                            if (listaFeatureError.Count > 0) {
                                // Writes all collected errors in one call to the error class from
                                // parameter 2, with the level from parameter 3.
                                UiUtils.InserisciFeatureErroreClassi (listaFeatureError, level, outFeatureClass);
                            }
                        }

                        ((IDataset) fcResultSelect).Delete ();
                        ((IDataset) fcIntersect).Delete ();

                    }


                }

                // The closing messages are "false" and the error count, for example "0" when
                // nothing overlaps or validation failed.
                message.AddMessage("false");
                message.AddMessage(conta_output.ToString ());
            } catch (Exception e) {
                // Any exception, including Select or Intersect failures, is reported here as error
                // 1 with its text.
                message.AddError (1, "Impossibile avviare il tool\n" + e.Message);
            }





        }

        #endregion
    }



}
