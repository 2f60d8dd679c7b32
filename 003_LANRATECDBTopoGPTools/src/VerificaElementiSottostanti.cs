/*
 * Runs a geoprocessing check that flags upper features with no feature beneath them. Execute reads
 * its inputs by position: the upper and lower feature layers, an optional where clause for the
 * upper layer, an error feature layer and an optional error-level string. It copies the matching
 * upper features into an in-memory class with Select, intersects that class with the lower class,
 * and collects the ID_E values found in the intersection. Each selected upper feature whose ID_E
 * is not among them becomes a FeatureError with code 1701, written through UiUtils, and both
 * in-memory classes are then deleted. Validate caches the parameter definitions that Execute later
 * validates against.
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
using LANRATEC.DBTopo.Utils.Error;
using LANRATEC.DBTopo.Utils;
using LANRATEC.DBTopo.Utils.Extensions;




namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Fixed COM identity for the tool class; with ClassInterfaceType.None, COM clients reach it
    /// only through the IGPFunction interface it implements.
    /// </summary>
    [Guid("E2C190E2-B764-413d-A1D4-9AA07A7B8422")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VerificaElementiSottostanti : IGPFunction
    {
        //Local variables
        string toolName = "VerificaElementiSottostanti";
        /// <summary>
        /// Parameter definitions, filled from ParameterInfo on the first Validate call and passed
        /// to InternalValidate by both Validate and Execute.
        /// </summary>
        private IArray parameters;
        private IGPUtilities GPUtilities;

        /// <summary>
        /// Returned by MetadataFile; codeTool below is the prefix of this tool's error codes, so
        /// its one error carries code "1701".
        /// </summary>
        string metadatafile = "Verifica_Elementi_Sottostanti.xml";
        //Servirà per identificare l'errore
        string codeTool = "17";

        public VerificaElementiSottostanti()
        {
            GPUtilities = new GPUtilitiesClass();
        }


        //GP Function methods
        public string Name
        {
            get
            {
                return toolName;
            }
        }

        public string DisplayName
        {
            get
            {
                return "Verifica elementi sottostanti";
            }
        }

        /// <summary>
        /// Builds a new array on every read. Execute reads values by index, so this order must stay
        /// fixed: 0 upper layer, 1 lower layer, 2 where clause, 3 error layer, 4 error level, 5
        /// derived output.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ESRI.ArcGIS.esriSystem.ArrayClass();
                //input dataset
                IGPParameterEdit parameter = new GPParameterClass();
                parameter.DataType = new GPFeatureLayerTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                parameter.Value = new GPFeatureLayerClass() as IGPValue;
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Input Features Class Soprastante";
                parameter.Name = "input_features_soprastante";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parameter);

                //input dataset
                parameter = new GPParameterClass();
                parameter.DataType = new GPFeatureLayerTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                parameter.Value = new GPFeatureLayerClass() as IGPValue;
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Input Features Class Sottostante";
                parameter.Name = "input_features_sottostante";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parameter);

                //where clause feature error
                parameter = new GPParameterClass();
                parameter.DataType = new GPStringTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                parameter.Value = new GPStringClass() as IGPValue;
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Clausola Where";
                parameter.Name = "clausola_where";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(parameter);


                //input features error
                parameter = new GPParameterClass();
                parameter.DataType = new GPFeatureLayerTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                parameter.Value = new GPFeatureLayerClass() as IGPValue;
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Input Features Error";
                parameter.Name = "input_features_error";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parameter);

                // Optional text whose value Execute forwards unchanged to
                // UiUtils.InserisciFeatureErroreClassi with the error list.
                parameter = new GPParameterClass();
                parameter.DataType = new GPStringTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                parameter.Value = new GPStringClass() as IGPValue;
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Livello errore ";
                parameter.Name = "clausola_error";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(parameter);

                //featureoutput
                IGPParameterEdit paramOutput = new GPParameterClass();
                paramOutput.DataType = new GPFeatureLayerTypeClass() as ESRI.ArcGIS.Geodatabase.IGPDataType;
                paramOutput.Value = new GPFeatureLayerClass() as IGPValue;
                paramOutput.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                paramOutput.DisplayName = "Output FeatureClassErrori";
                paramOutput.Name = "out_featureclasserrori";
                paramOutput.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(paramOutput);

                return parameters;
            }
        }

        public int HelpContext
        {
            get
            {
                return 17;
            }
        }

        public string HelpFile
        {
            get
            {
                return "";
            }
        }

        public string MetadataFile
        {
            get
            {

                return metadatafile;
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
                // The name is resolved through ValidateFunctionFactory using toolName, so toolName
                // must match the name that factory knows the tool by.
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory() as IGPFunctionFactory;
                return functionFactory.GetFunctionName(toolName) as IName;
            }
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
                IGPMessages envMessages = GPUtilities.InternalValidate(parameters, paramvalues, false, false, envMgr);
                IGPMessage iGPMessage = envMessages as IGPMessage;
                if (!iGPMessage.IsError())
                {
                    //errore
                    List<FeatureError> lista_errori = new List<FeatureError>();
                    //input
                    IGPParameter gpInputParam = paramvalues.get_Element(0) as IGPParameter;
                    IGPValue inputParamVal = GPUtilities.UnpackGPValue(gpInputParam);
                    IFeatureClass inputFeatureClass_Sopra = null;
                    IQueryFilter inputFeatureClassQueryFilter;
                    // A null class means the layer could not be resolved; the tool then adds error
                    // 2 and returns before reading any data or adding the closing messages.
                    GPUtilities.DecodeFeatureLayer(inputParamVal, out inputFeatureClass_Sopra, out inputFeatureClassQueryFilter);
                    if (inputFeatureClass_Sopra == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    //input sottostante
                    gpInputParam = paramvalues.get_Element(1) as IGPParameter;
                    inputParamVal = GPUtilities.UnpackGPValue(gpInputParam);
                    IFeatureClass inputFeatureClass_Sotto = null;
                    IQueryFilter inputFeatureClassQueryFilter1;
                    GPUtilities.DecodeFeatureLayer(inputParamVal, out inputFeatureClass_Sotto, out inputFeatureClassQueryFilter1);
                    if (inputFeatureClass_Sotto == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }  

                    //prendo la clausola where del feature class soprastante
                    gpInputParam = paramvalues.get_Element(2) as IGPParameter;
                    // Raw text of the optional clause; it is used below as the Select expression
                    // that decides which upper features are checked.
                    string inputParamVal_where = gpInputParam.Value.GetAsText();

                    //input_features_error
                    gpInputParam = paramvalues.get_Element(3) as IGPParameter;
                    inputParamVal = GPUtilities.UnpackGPValue(gpInputParam);
                    IFeatureClass in_features_error = null;
                    IQueryFilter in_features_error_Q;
                    GPUtilities.DecodeFeatureLayer(inputParamVal, out in_features_error, out in_features_error_Q);
                    if (in_features_error == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }  

                    // CLAUSOLA_ERROR
                    gpInputParam = paramvalues.get_Element(4) as IGPParameter;
                    string inputParamVal_where_Error = gpInputParam.Value.GetAsText();

                    //query filter per selezionare il soprastante
                    IQueryFilter QF_soprastante = new QueryFilterClass();
                    QF_soprastante.WhereClause = inputParamVal_where;

                    //intersect tra geometrie
                    Geoprocessor gp = new Geoprocessor();
                    gp.AddOutputsToMap = false;
                    // OverwriteOutput lets a rerun replace in-memory classes with the same name
                    // from an earlier run; AddOutputsToMap false keeps the temporary results off
                    // the map.
                    gp.OverwriteOutput = true;

                    //select della classe di entita soprastanti
                    Select select = new Select();
                    select.in_features = inputFeatureClass_Sopra;
                    select.where_clause = inputParamVal_where;
                    // The output name is built from the upper dataset name, e.g. a class named
                    // EDIFC becomes in_memory\TMP_EDIFC.
                    select.out_feature_class = @"in_memory\TMP_" + ((IDataset)inputFeatureClass_Sopra).Name;
                    IGeoProcessorResult igpresultclasses = (IGeoProcessorResult)gp.Execute(select, null);    //seleziona le features soprastanti
                    IFeatureClass selectfeatureclass;
                    IQueryFilter selectqueryfilter;
                    // Decoding the first output of the Select result yields the selected features
                    // as a feature class, which feeds both the intersection and the final loop.
                    GPUtilities.DecodeFeatureLayer(igpresultclasses.GetOutput(0), out selectfeatureclass, out selectqueryfilter);

                    //esegui intersect tra le classi
                    ESRI.ArcGIS.AnalysisTools.Intersect intersect = new ESRI.ArcGIS.AnalysisTools.Intersect();
                    // Intersect takes its inputs as a value table of features and optional rank,
                    // hence two columns; only the feature column is filled in each of the two
                    // rows.
                    IGpValueTableObject obj = new GpValueTableObjectClass();
                    obj.SetColumns(2);
                    object row = selectfeatureclass;
                    obj.AddRow(ref row);
                    row = inputFeatureClass_Sotto;
                    obj.AddRow(ref row);
                    intersect.in_features = obj;
                    intersect.out_feature_class = @"in_memory\TMP_Intersezione_" + ((IDataset)selectfeatureclass).Name;
                    // ALL keeps the attributes of both inputs, which is what lets ID_E be read
                    // from each intersection feature below; INPUT gives the result the geometry
                    // type of the lowest-dimension input.
                    intersect.join_attributes = "ALL";
                    intersect.output_type = "INPUT";
                    igpresultclasses = (IGeoProcessorResult)gp.Execute(intersect, null); //interseca le geometrie
                    IFeatureClass outputfeatureclass;
                    IQueryFilter outputqueryfilter;
                    GPUtilities.DecodeFeatureLayer(igpresultclasses.GetOutput(0), out outputfeatureclass, out outputqueryfilter);
                    var idConSottostanti = new List<string>();
                    // Every intersection feature contributes its ID_E, so an upper feature
                    // overlapping three lower features adds its ID three times; repeats do not
                    // affect the Contains test below.
                    List<IFeature> elements = outputfeatureclass.SearchIter(null, false).ToList();
                    foreach (IFeature outFeature in elements)
                    {
                        int i = outFeature.Fields.FindField("ID_E");
                        idConSottostanti.Add(outFeature.get_Value(i) as string);
                    }

                    // The loop runs over the selected copy rather than the full upper class, so
                    // the where clause limits which features can be flagged.
                    foreach (IFeature feat_sopra in selectfeatureclass.SearchIter(null, false))
                    {
                        string id_oggetto = string.Empty;
                        string typename_errore = string.Empty;
                        // A feature whose ID_E or TY_E cannot be cast to string throws here and is
                        // skipped without an error record.
                        try
                        {
                            id_oggetto = (string)feat_sopra.get_Value(feat_sopra.Fields.FindField("ID_E"));
                            typename_errore = (string)feat_sopra.get_Value(feat_sopra.Fields.FindField("TY_E"));
                            // Example: selected IDs A, B, C and intersection IDs A, A, C give
                            // exactly one error, for B.
                            if (!idConSottostanti.Contains(id_oggetto))
                            {
                                string descrizione_errore = "Nessun elemento sottostante per la feature di tipo " + ((IDataset)inputFeatureClass_Sopra).Name;
                                // "17" + "01" gives the code "1701".
                                string code_error = codeTool + "01";
                                // ShapeCopy gives the error record its own copy of the geometry,
                                // separate from the feature the cursor returned.
                                lista_errori.Add(new FeatureError(id_oggetto, typename_errore, descrizione_errore, code_error, feat_sopra.ShapeCopy));
                                contaErrori++;

                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    //inserimento errori
                    if (lista_errori.Count > 0)
                    {
                        // Error records are written only when at least one was found, along with
                        // the error-level text and the error layer.
                        UiUtils.InserisciFeatureErroreClassi(lista_errori, inputParamVal_where_Error, in_features_error);
                    }

                    ((IDataset)selectfeatureclass).Delete();
                    ((IDataset)outputfeatureclass).Delete();

                }

                //finished with the tool
                message.AddMessage("false");
                // The closing messages are the text "false" followed by the error count; they are
                // also added when validation failed, and then the count is 0.
                message.AddMessage(contaErrori.ToString());
            }
            catch (Exception e)
            {
                // Any exception, including a failure inside the Select or Intersect step, ends the
                // run with error 1 and the exception text.
                message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // The definitions are built once and kept in the field; Execute reuses them for its
            // own validation.
            if (parameters == null) parameters = ParameterInfo;
            IGPMessages envMessages = GPUtilities.InternalValidate(parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage iGPMessage = envMessages as IGPMessage;
            if (iGPMessage.IsError())
                return envMessages;

            return envMessages;
        }

        public bool IsLicensed()
        {
            // The tool reports itself as always licensed, with no license check.
            return true;
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }
    }
}
