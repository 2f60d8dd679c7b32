/*
 * Finds geometry shared by features of two or more chosen layers and records each shared piece as
 * an error feature. Execute copies the chosen layers into a one-column value table and runs the
 * Intersect tool on it into a temporary in-memory class. It turns every resulting feature into a
 * FeatureError with code 1101 and passes the whole list, with the error class and the level, to
 * UiUtils.InserisciFeatureErroreClassi. Validate fills m_Parameters on its first call, and Execute
 * validates against that cached array. A run ends with two messages: "false" and the number of
 * error features.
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
    public class ControllaSovrapposizioniEsterne : IGPFunction
    {
        /// <summary>
        /// Returned by Name and passed by FullName to the function factory, so both lookups depend
        /// on this one string.
        /// </summary>
        private string m_ToolName = "ControllaSovrapposizioniEsterne";
        private string m_metadatafile = "Controlla_sovrapposizioni_esterne.xml";
        /// <summary>
        /// Prefix of the error code this tool writes; Execute appends "01", so every overlap gets
        /// code "1101".
        /// </summary>
        private string codeTool = "11";

        /// <summary>
        /// Parameter definitions from ParameterInfo, stored on the first Validate call and reused
        /// by Execute's own InternalValidate call.
        /// </summary>
        private IArray m_Parameters;
        private IGPUtilities m_GPUtilities;


        public ControllaSovrapposizioniEsterne ()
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
                return "Controlla elementi sovrapposti tra feature class";
            }
        }


        /// <summary>
        /// Builds a new array on every read. Execute reads values by position, so this order
        /// (layers, error class, level, derived output) fixes indices 0 to 3.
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
                // A multi-value of feature layers lets the user pick several layers at once. The
                // empty GPMultiValue with the same member type is the starting value.
                IGPMultiValueType multi = new GPMultiValueTypeClass ();
                IGPDataType typeFeatureLayer = new GPFeatureLayerTypeClass ();
                multi.MemberDataType = typeFeatureLayer;
                IGPMultiValue defaultlayer = new GPMultiValueClass ();
                defaultlayer.MemberDataType = typeFeatureLayer;
                // Create input feature parameter 0 
                paramEdit4.Name = "input_feature";
                paramEdit4.DisplayName = "Input Feature Class";
                paramEdit4.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramEdit4.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit4.DataType = multi;
                paramEdit4.Value = defaultlayer;

                parameters.Add (paramEdit4);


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
                paramEdit4.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add (paramEdit4);


                // Create output parameter Features 
                IGPParameterEdit3 outputParam = new GPParameterClass ();
                outputParam.DataType = new GPFeatureLayerTypeClass ();
                outputParam.Value = new GPFeatureLayerClass ();
                outputParam.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outputParam.DisplayName = "Output FeatureClassErrori";
                outputParam.Name = "out_featureclasserrori";
                // Derived means the framework lists it as an output but the user does not enter
                // it.
                outputParam.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add (outputParam);

                return parameters;
            }
        }

        public int HelpContext {
            get {
                return 9;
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
        /// Runs the check only when validation passes. Otherwise it goes straight to the closing
        /// messages with a count of 0. Any exception is caught and reported as error 1 with its
        /// text.
        /// </summary>
        public void Execute (IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try {

                int conta_output = 0;
                // read the input parameters
                IGPMessages validateMsgs = m_GPUtilities.InternalValidate (m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage msg = (IGPMessage) validateMsgs;
                if (!msg.IsError ()) {


                    {
                        IGPParameter pInParam;
                        IGPValue gpValueLayers, gpvalue;

                        // input feature
                        pInParam = (IGPParameter) paramvalues.get_Element (0);
                        gpValueLayers = m_GPUtilities.UnpackGPValue (pInParam);

                        IGPMultiValue multiValue = gpValueLayers as IGPMultiValue;
                        // The selected layers are copied into a value table because Intersect
                        // takes a single input that lists all the classes. SetColumns receives the
                        // number of columns per row: each row holds one layer.
                        IGpValueTableObject tableObject = new GpValueTableObjectClass ();
                        tableObject.SetColumns (1);

                        // One row per chosen layer, so with three layers the table has three rows
                        // and Intersect receives all three as inputs.
                        for (int i = 0; i < multiValue.Count; i++) {
                            object pValue = multiValue.get_Value (i);
                            tableObject.AddRow (ref pValue);

                        }

                        IFeatureClass featureClassErrori;
                        IQueryFilter inFilter;
                        // Get the feature class the errors are written to
                        pInParam = (IGPParameter) paramvalues.get_Element (1);
                        gpvalue = m_GPUtilities.UnpackGPValue (pInParam);
                        m_GPUtilities.DecodeFeatureLayer (gpvalue, out featureClassErrori, out inFilter);


                        // Stops with error 2 before any geoprocessing runs, so no temporary class
                        // is created.
                        if (featureClassErrori == null) {
                            message.AddError (2, "Impossibile aprire il dataset.");
                            return;
                        }

                        // sql input expression
                        pInParam = (IGPParameter) paramvalues.get_Element (2);
                        // The optional level text is handed unchanged to the error writer below.
                        string level = pInParam.Value.GetAsText();

                        Geoprocessor gp = new Geoprocessor ();
                        // Results stay out of the map. OverwriteOutput lets a later run replace
                        // the fixed-name in-memory class from an earlier one.
                        gp.AddOutputsToMap = false;
                        gp.OverwriteOutput = true;


                        // 2. Interseco tutte le feature indipendentenemte dall session
                        // escludento le feature di errore
                        Intersect inter = new Intersect ();
                        inter.in_features = tableObject;
                        // A fixed name in the in_memory workspace; it is deleted once the error
                        // rows are written.
                        inter.out_feature_class = @"in_memory\TMP_Intersezione";
                        inter.join_attributes = "ALL";// indico di conservarlo tutto per poter identificare le feature
                        // INPUT makes the output take the lowest-dimension geometry type among the
                        // inputs, so polygon layers give polygon overlaps.
                        inter.output_type = "INPUT";
                        IGeoProcessorResult resultIntersect = (IGeoProcessorResult) gp.Execute (inter, null);
                        IFeatureClass fcIntersect;
                        IQueryFilter qfIntersect;
                        // Decodes the tool's output back into a feature class so it can be
                        // counted, read and later deleted.
                        m_GPUtilities.DecodeFeatureLayer (resultIntersect.GetOutput (0), out fcIntersect, out qfIntersect);

                        List<FeatureError> listaFeatureError = new List<FeatureError> ();

                        //verifica se ci sono sovrapposizioni tra le feature selezionate
                        if (fcIntersect.FeatureCount (null) > 0) {

                            // Each intersection feature becomes exactly one error, so conta_output
                            // ends equal to the number of intersection features.
                            foreach (IFeature intF in fcIntersect.SearchIter (null, false)) {

                                // These reads assume ID_E and TY_E exist. If a field is missing,
                                // get_Value throws, and the outer catch reports the whole run as
                                // failed. A null value is written as empty.
                                string id_E = intF.get_Value (intF.Fields.FindField ("ID_E")) as string ?? string.Empty;
                                string ty_E = intF.get_Value (intF.Fields.FindField ("TY_E")) as string ?? string.Empty;

                                string descrizione = "Elemento sovrapposto";
                                // "11" plus "01" gives "1101".
                                string code_error=codeTool+"01";

                                // ShapeCopy gives the error its own geometry, independent of the
                                // temporary feature class deleted below.
                                listaFeatureError.Add (new FeatureError (id_E, ty_E, descrizione, code_error,intF.ShapeCopy));
                                conta_output++;

                            }
                            if (listaFeatureError.Count > 0) {
                                // Writes all collected errors in one call, with the level and the
                                // error class taken from parameter 1.
                                UiUtils.InserisciFeatureErroreClassi (listaFeatureError, level, featureClassErrori);

                            }
                        }


                        ((IDataset) fcIntersect).Delete ();

                    }
                }

                // The two closing messages are "false" and the error count, for example "0" when
                // nothing overlaps or validation failed.
                message.AddMessage("false");
                message.AddMessage(conta_output.ToString ());
            } catch (Exception e) {
                // Any exception ends up here, including failed reads of ID_E or TY_E and failures
                // of Intersect, as error 1 with the exception text.
                message.AddError (1, "Impossibile avviare il tool\n" + e.Message);
            }


        }

        #endregion
    }



}
