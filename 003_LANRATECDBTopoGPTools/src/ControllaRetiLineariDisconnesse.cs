/*
 * Flags line features whose geometry splits into separate pieces and records each one as an error
 * feature. ArcGIS calls ParameterInfo and Validate to describe and check the positional
 * parameters. Execute then reads them by index, filters the input class with the where clause,
 * buffers each feature by 0.1, and treats more than one resulting polygon as a discontinuity. Each
 * flagged feature becomes a FeatureError with code "1801", and the list goes to
 * UiUtils.InserisciFeatureErroreClassi together with the error class and the error level text.
 * Execute passes m_Parameters, which only Validate assigns, so Validate must run before Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.DataManagementTools;


namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// The fixed Guid and ProgId form the COM identity through which the geoprocessing framework
    /// creates this tool, and ClassInterfaceType.None exposes it only through the interfaces it
    /// implements.
    /// </summary>
    [Guid("26484675-b744-4854-9f9b-419ea7cbe33c")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("LANRATEC.DBTopo.GPTools.ControllaRetiLineariDisconnesse")]
    public class ControllaRetiLineariDisconnesse : IGPFunction
    {
        /// <summary>
        /// Parameter schema cached on the first Validate call and reused by the InternalValidate
        /// call in Execute; it stays null until Validate has run.
        /// </summary>
        private IArray m_Parameters;
        private IGPUtilities m_GPUtilities;
        private string m_ToolName = "ControllaRetiLineariDisconnesse";
        private string m_metadatafile = "Controlla_RetiLineari_Disconesse.xml";
        /// <summary>
        /// Prefix of the error code this tool writes; Execute appends "01" to it, giving "1801".
        /// </summary>
        private string codeTool = "18";

        public ControllaRetiLineariDisconnesse()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        #region IGPFunction Membri di

        public string Name { get { return (m_ToolName); } }
        public string DisplayName { get { return "Controlla reti lineari disconesse"; } }

        /// <summary>
        /// Builds a fresh parameter array on every read. Execute reads values by position, so the
        /// order here fixes the indices: 0 input features, 1 where clause, 2 error feature class, 3
        /// error level, 4 derived output.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray parameterArray = new ESRI.ArcGIS.esriSystem.ArrayClass();
                IGPParameterEdit3 enrichedParameter = new GPParameterClass();

                #region Input Features
                //Input Features 0
                enrichedParameter = new GPParameterClass
                {
                    DataType = new GPFeatureLayerType(),
                    Value = new GPFeatureLayer(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Features",
                    Name = "input_features",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameterArray.Add(enrichedParameter);


                //clausola Where 0-1
                enrichedParameter = new GPParameterClass
                {
                    DataType = new GPStringType(),
                    Value = new GPString(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Clausola Where",
                    Name = "clausola_where",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                parameterArray.Add(enrichedParameter);

                #endregion

                #region Input Features Errori

                //Input Features Errori 1
                enrichedParameter = new GPParameterClass
                {
                    DataType = new GPFeatureLayerType(),
                    Value = new GPFeatureLayer(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Features Error",
                    Name = "input_features_error",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameterArray.Add(enrichedParameter);


                //clausola Where 1-1
                enrichedParameter = new GPParameterClass
                {
                    DataType = new GPStringType(),
                    Value = new GPString(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Livello errore ",
                    Name = "clausola_error",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                parameterArray.Add(enrichedParameter);





                #endregion

                #region Output FeatureClassErrori
                //Output FeatureClassErrori  0-2
                IGPParameterEdit3 parameterOutput = new GPParameterClass
                {
                    DataType = new GPFeatureLayerType(),
                    Value = new GPFeatureLayer(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                    DisplayName = "Output FeatureClassErrori",
                    Name = "out_featureclasserrori",                  
                    ParameterType = esriGPParameterType.esriGPParameterTypeDerived
                };
                parameterArray.Add(parameterOutput);
                #endregion

                return (parameterArray);
            }
        }
        public int HelpContext { get { return 18; } }
        public string HelpFile { get { return ""; } }
        public bool IsLicensed() { return (true); }
        public string MetadataFile { get { return m_metadatafile; } }
        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }
        public UID DialogCLSID { get { return (null); } }
        /// <summary>
        /// The function name is looked up by m_ToolName, the same string Name returns.
        /// </summary>
        public IName FullName
        {
            get
            {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory() as IGPFunctionFactory;
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }
        #endregion

        #region IGPFunction2 Membri di
        /// <summary>
        /// Fills m_Parameters from ParameterInfo on the first call and then validates the supplied
        /// values against that schema; the messages are returned whether or not they contain an
        /// error.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;
            IGPMessages validateMessage = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            if (((IGPMessage)validateMessage).IsError())
                return validateMessage;
            return validateMessage;
        }

        /// <summary>
        /// Validates the values, decodes the four input parameters, collects one FeatureError per
        /// disconnected feature, writes them through UiUtils, and reports "false" followed by the
        /// count.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                //////////////////////////
                /// Conta log errori //////
                int Contatore = 0;
                // When the re-validation reports an error, the whole check is skipped and only the
                // two closing messages are written.
                IGPMessages validateMessage = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                if (!((IGPMessage)validateMessage).IsError())
                {
                    ////////////////////////
                    //////  Lista Errori /////

                    List<FeatureError> ListaErrori = new List<FeatureError>();



                    //---------------------Inizio Parametri---------------------------//

                    //////////////////////////////Primo Parametro Input Features //////////////////////

                    IGPParameter p1 = (IGPParameter)paramvalues.get_Element(0);
                    IGPValue v1 = m_GPUtilities.UnpackGPValue(p1);


                    //// controllo consistenza input Paramtero 1 
                    IFeatureClass inFeatureClass;
                    IQueryFilter inFilter;
                    // A null class means the layer could not be resolved. The run then stops with
                    // error code 2, and the closing messages are not written.
                    m_GPUtilities.DecodeFeatureLayer(v1, out inFeatureClass, out inFilter);
                    if (inFeatureClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    //////////////////////////////Secondo Parametro Clausola Where Parameter 1  //////////////////////
                    p1 = (IGPParameter)paramvalues.get_Element(1);
                    // Text of the optional where clause, placed as is into the query filter below.
                    String clausolaWhere = p1.Value.GetAsText();

                    ///////////////////////////////Terzo Parametro Input Features Error 2 /////////////////////

                    p1 = (IGPParameter)paramvalues.get_Element(2);

                    v1 = m_GPUtilities.UnpackGPValue(p1);
                    IFeatureClass inFeatureClassErrori;
                    IQueryFilter inFilterErrori;
                    m_GPUtilities.DecodeFeatureLayer(v1, out inFeatureClassErrori, out inFilterErrori);
                    if (inFeatureClassErrori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }


                    //////////////////////////////Quarto Parametro Clausola Where Parameter 3  //////////////////////
                    p1 = (IGPParameter)paramvalues.get_Element(3);
                    // Error level text, passed unchanged to UiUtils along with the error list.
                    String livelloErrore = p1.Value.GetAsText();


                    ////////////////////////////
                    ////// Controllo discontinuità Intra feature class ///
                    ////////////////////////////

                    IQueryFilter qfGeoprocesso = new QueryFilterClass() { WhereClause = clausolaWhere };
                    // Atrray Features
                    List<IFeature> featureDisconnesse = new List<IFeature>();
                    // The filtered features are collected into a list before the buffer loop
                    // starts.
                    List<IFeature> featureFiltrate = inFeatureClass.SearchIter(qfGeoprocesso, false).ToList();

                    foreach (IFeature feat in featureFiltrate)
                    {
                        // Each feature gets its own single-geometry bag as buffer input and an
                        // empty bag that receives the buffer polygons, so counts never mix between
                        // features.
                        IGeometryCollection buffers = new GeometryBagClass();
                        IGeometryCollection outGeomBag = new GeometryBagClass();
                        IGeometryBag geomBag = outGeomBag as IGeometryBag;
                        object missing = Type.Missing;
                        outGeomBag.AddGeometry(feat.ShapeCopy, ref missing, ref missing);
                        IBufferConstruction bufferConstruction = new BufferConstructionClass();
                        IBufferConstructionProperties bufferConstructionProps = bufferConstruction as
                        IBufferConstructionProperties;
                        bufferConstructionProps.EndOption = esriBufferConstructionEndEnum.esriBufferConstructionRounded ;
                        // ExplodeBuffers splits a multipart buffer into one polygon per part, and
                        // UnionOverlappingBuffers is off, so the number of output polygons follows
                        // the number of separated pieces of the line.
                        bufferConstructionProps.ExplodeBuffers = true;
                        bufferConstructionProps.UnionOverlappingBuffers = false;
                        // With 0.1 in the data's units, pieces closer than about 0.2 get
                        // overlapping corridors that form one polygon. For example, two parts 5
                        // units apart give 2 polygons and the feature is flagged, while one
                        // continuous line gives 1 and is not.
                        bufferConstruction.ConstructBuffers(outGeomBag as IEnumGeometry, 0.1, buffers);
                        if (buffers.GeometryCount > 1)
                        {
                            featureDisconnesse.Add(feat);
                        }
                    }

                    foreach (IFeature f in featureDisconnesse)
                    {
                        string Id_Segmento = string.Empty;
                        string Tipo_Segmento = string.Empty;
                        // ID_E and TY_E are cast to string. A missing field or a non-string value
                        // throws, the catch swallows it, and the value stays empty. If only TY_E
                        // fails, Id_Segmento keeps what was already read.
                        try
                        {
                            Id_Segmento = (string)f.get_Value(f.Fields.FindField("ID_E"));
                            Tipo_Segmento = (string)f.get_Value(f.Fields.FindField("TY_E"));

                        }
                        catch (Exception)
                        {

                        }
                        // The description names the input feature class, not the individual
                        // feature.
                        String descrizione = String.Format("La feature nella feature class {0} presenta delle discontinuità ", ((IDataset)inFeatureClass).Name);                        
                        // Tool prefix plus the check number: "18" + "01" = "1801".
                        String Error_code = codeTool+"01";
                        ListaErrori.Add(new FeatureError(Id_Segmento,Tipo_Segmento, descrizione, Error_code, f.ShapeCopy));
                        Contatore++;
                    }


                    // UiUtils is called only when something was flagged, so a run with no
                    // discontinuities writes nothing to the error class.
                    if (ListaErrori.Count>0)
                    {
                        UiUtils.InserisciFeatureErroreClassi(ListaErrori, livelloErrore, inFeatureClassErrori);

                    }

                }
                // Two messages close each run that neither returned early nor threw: "false", then
                // the count. Three flagged features give "false" and "3".
                message.AddMessage("false");
                message.AddMessage(Contatore.ToString());
            }
            catch (Exception error)
            {
                // Any exception ends the run with error code 1 and the exception text, and the two
                // closing messages are not written.
                message.AddError(1, "Impossibile avviare il tool\n" + error.Message);
            }
        }
        #endregion
    }
}
