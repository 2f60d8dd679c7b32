/*
 * Checks that a line network and a point set agree: each line's start and end must sit on a point,
 * and each point must be an end of some line. Execute merges the line layers given in parameter 0
 * into one in-memory class and applies the where clause to it. It then runs two passes, each
 * narrowing candidates with a 0.5 buffer and an intersects spatial filter (from GetBuffer and
 * GetSpatialFilter) before comparing exact endpoints. Line failures get code "1301" and point
 * failures "1302"; the errors go to UiUtils.InserisciFeatureErroreClassi and the in-memory merge
 * is then deleted. Execute passes m_Parameters, which only Validate assigns, so Validate must run
 * first.
 */
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.DataManagementTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// ClassInterfaceType.None and the ProgId expose the tool to COM only through the interfaces it
    /// implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("LANRATEC.DBTopo.GPTools.ControllaRetiTopologiche")]
    public class ControllaRetiTopologiche : IGPFunction
    {
        /// <summary>
        /// Schema cached on the first Validate call and reused by the InternalValidate call in
        /// Execute; it stays null until Validate has run.
        /// </summary>
        private IArray m_Parameters;
        private IGPUtilities m_GPUtilities;
        private string m_ToolName = "ControllaRetiTopologiche";
        private string m_metadatafile = "Controlla_reti_topologiche.xml";
        /// <summary>
        /// Error code prefix; Execute appends "01" for line errors and "02" for point errors,
        /// giving "1301" and "1302".
        /// </summary>
        private string codeTool = "13";

        public ControllaRetiTopologiche()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        #region IGPFunction Membri di

        public string Name { get { return (m_ToolName); } }
        public string DisplayName { get { return "Controlla reti topologiche"; } }

        /// <summary>
        /// Rebuilt on every read. Execute reads by position: 0 list of line layers, 1 point layer,
        /// 2 where clause for the lines, 3 error feature class, 4 error level, 5 derived output.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray parameterArray = new ESRI.ArcGIS.esriSystem.ArrayClass();
                IGPParameterEdit3 enrichedParameter = new GPParameterClass();
                // The multivalue type and its value both use feature layers as members, so
                // parameter 0 accepts a list of line layers instead of a single layer.
                IGPMultiValueType multivalueType = new GPMultiValueTypeClass();
                IGPDataType featureLayerType = new GPFeatureLayerType();
                multivalueType.MemberDataType = featureLayerType;
                IGPMultiValue multiValue = new GPMultiValueClass();
                multiValue.MemberDataType = featureLayerType;

                #region Input Features Archi
                //Input Features Archi 0
                enrichedParameter.Name = "input_feature";
                enrichedParameter.DisplayName = "Input Feature Class Archi";
                enrichedParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                enrichedParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                enrichedParameter.DataType = (IGPDataType)multivalueType;
                enrichedParameter.Value = (IGPValue)multiValue;
                parameterArray.Add(enrichedParameter);


                //Input Features 1
                enrichedParameter= new GPParameterClass
                {
                    DataType = new GPFeatureLayerType(),
                    Value = new GPFeatureLayer(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Features Vertici",
                    Name = "input_features_vertici",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameterArray.Add(enrichedParameter);


                //clausola Where 2
                enrichedParameter = new GPParameterClass
                {
                    DataType = new GPStringType(),
                    Value = new GPString(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Clausola Where feature class Archi ",
                    Name = "clausola_where",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                parameterArray.Add(enrichedParameter);

                #endregion



                #region Input Features Errori

                //Input Features Errori 3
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


                //clausola Where 4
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


                //Output FeatureClassErrori  5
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
        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }
        public int HelpContext { get { return 11; } }
        public string HelpFile { get { return ""; } }
        public bool IsLicensed() { return (true); }
        public string MetadataFile { get { return m_metadatafile; } }

        public UID DialogCLSID { get { return (null); } }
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
        /// Fills m_Parameters from ParameterInfo on the first call, validates the values against
        /// it, and returns the messages whether or not they hold an error.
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
        /// Decodes the five input parameters, merges the line layers, runs the line pass and then
        /// the point pass, writes any errors, deletes the merge, and reports "false" plus the error
        /// count.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                //////////////////////////
                /// Conta log errori //////
                int Contatore=0;
                // When re-validation reports an error, every check is skipped and only "false" and
                // "0" are written.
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
                    // Parameter 0 unpacks to a multivalue whose members are feature layers, each
                    // decoded on its own below.
                    IGPMultiValue multivalue = (IGPMultiValue)v1;
                    string inGroupLayersString = string.Empty;
                    
                    //// controllo consistenza input Paramtero 1 
                    for(int i=0;i<multivalue.Count;i++)
                    {
                        IFeatureClass inFc;
                        IQueryFilter qfi;
                        m_GPUtilities.DecodeFeatureLayer(multivalue.get_Value(i), out inFc, out qfi);
                        
                        // Builds the semicolon-separated input list that Merge takes. Two classes
                        // A and B in workspace W give "W\A;W\B;", trailing semicolon included.
                        inGroupLayersString = inGroupLayersString + System.IO.Path.Combine(((IDataset)inFc).Workspace.PathName, ((IDataset)inFc).BrowseName) + ";"; 
                        
                    }

                    
                    //////////////////////////////Secondo Parametro Input Features Vertici 1 //////////////////////
                    
                    p1 = (IGPParameter)paramvalues.get_Element(1);

                    v1 = m_GPUtilities.UnpackGPValue(p1);
                    IFeatureClass inFeatureClassVertici;
                    IQueryFilter inFilterVertici;
                    m_GPUtilities.DecodeFeatureLayer(v1, out inFeatureClassVertici, out inFilterVertici);
                    // A null point class stops the run with error code 2 before any merge is made,
                    // and the closing messages are not written.
                    if (inFeatureClassVertici == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    
                    
                    //////////////////////////////Terzo Parametro Clausola Where Parameter 2  //////////////////////
                    p1 = (IGPParameter)paramvalues.get_Element(2);
                    // The clause is applied to the merged class, not to the original layers, so
                    // its fields must exist in the merge output.
                    String clausolaWhere = p1.Value.GetAsText();

                    ///////////////////////////////Quarto Parametro Input Features Errori // /////////////////////

                    p1 = (IGPParameter)paramvalues.get_Element(3);

                    v1 = m_GPUtilities.UnpackGPValue(p1);
                    IFeatureClass inFeatureClassErrori;
                    IQueryFilter inFilterErrori;
                    m_GPUtilities.DecodeFeatureLayer(v1, out inFeatureClassErrori, out inFilterErrori);
                    if (inFeatureClassErrori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }


                    ///////////////////////////////Quinto Paramtero Clausola Where livello Errori //////

                    p1 = (IGPParameter)paramvalues.get_Element(4);
                    // Error level text, passed unchanged to UiUtils with the error list.
                    String livelloErrore = p1.Value.GetAsText();


                    ////////////////////////////
                    ////// Merge DatiInput in Memory  ///// 

                    Geoprocessor gp = new Geoprocessor();
                    gp.AddOutputsToMap = false;
                    gp.OverwriteOutput = true;

                    Merge merge = new Merge();
                    merge.inputs = inGroupLayersString;
                    // The merge lives in the in_memory workspace rather than on disk and is
                    // deleted once both passes and the error write are done.
                    merge.output = @"in_memory\TMP_Merge";
                    
                    IGeoProcessorResult result = (IGeoProcessorResult)gp.Execute(merge, null);
                    // The first output of the result is a data element. DEUtilities opens it as a
                    // dataset, which is then cast to the feature class both passes search.
                    IDEFeatureClass fc = (IDEFeatureClass)result.GetOutput(0);
                    IDEUtilities deUtil = new DEUtilitiesClass();
                    IDataset ds = deUtil.OpenDataset((IDataElement)fc);

                    IFeatureClass inputFeatures = (IFeatureClass)ds;
                    ////////////////////////////
                    ////// Controllo Intersezpioni Topologiche ///

                    IQueryFilter qfGeoprocesso = new QueryFilterClass() { WhereClause = clausolaWhere };

                    
                   
                    //// Ciclo su ogni feature della  classe Archi filtrata con clausola where passata per parametro /////////
                    foreach (IFeature feat in inputFeatures.SearchIter(qfGeoprocesso, false))
                    {

                        // Arc endpoints to match against points. Each ShapeCopy call returns its
                        // own copy of the geometry.
                        IPoint puntoTo = (feat.ShapeCopy as IPolyline).ToPoint;
                        IPoint puntoFrom = (feat.ShapeCopy as IPolyline).FromPoint;

                        // A 0.5 corridor around the whole arc picks the candidate points near it.
                        // Only those candidates are compared, and the match itself is the exact
                        // Compare test.
                        IGeometry geom = GetBuffer(feat.Shape,0.5);
                        SpatialFilter spatFilter = GetSpatialFilter(geom,esriSpatialRelEnum.esriSpatialRelIntersects, inFeatureClassVertici.ShapeFieldName);
                        // Each flag records whether its end has met a coincident point. The
                        // candidate loop stops as soon as both flags are set.
                        Boolean intervieneTo=false;
                        Boolean intervieneFrom = false;

                        //Ciclo features vertici
                        foreach(IFeature featVertici in inFeatureClassVertici.SearchIter(spatFilter,false).ToList())
                        {
                            
                            // coincidenzaTo holds the ToPoint result and coincidenzaFrom holds
                            // the FromPoint result. Compare returning 0 is the only case counted
                            // as a match.
                            int coincidenzaTo = puntoTo.Compare(featVertici.ShapeCopy as IPoint);
                            int coincidenzaFrom = puntoFrom.Compare(featVertici.ShapeCopy as IPoint);


                            // From is tested before To for each point. A closed arc whose ends
                            // coincide is satisfied by one point: both tests pass in the same
                            // iteration and the To branch breaks.
                            if (coincidenzaFrom == 0)
                            {
                                intervieneFrom = true;
                                if (intervieneTo)
                                {
                                    break;
                                }
                            }
                            if (coincidenzaTo == 0)
                            {
                                intervieneTo = true;
                                if (intervieneFrom)
                                {
                                    break;
                                }
                            }
                        }
                        spatFilter = null;

                        // One error per arc, however many ends fail. From matched with To
                        // unmatched, or both unmatched, each give a single "1301" record.
                        if (!intervieneTo || !intervieneFrom)
                        {
                            // There is no guard here, unlike the other tool. If ID_E or TY_E is
                            // missing, get_Value throws and the outer catch stops the whole run.
                            // A null value is written as empty.
                            string Id_Segmento = feat.get_Value(feat.Fields.FindField("ID_E")) as string ?? string.Empty;
                            string Tipo_Segmento = feat.get_Value(feat.Fields.FindField("TY_E")) as string ?? string.Empty;
                            // "13" + "01" = "1301".
                            string Error_code = codeTool+ "01";
                            string descrizione = "Vertici mancanti o non corrispondenti";
                            Contatore++;
                            ListaErrori.Add(new FeatureError(Id_Segmento, Tipo_Segmento,descrizione, Error_code, feat.ShapeCopy));
                        }
                    }

                    //// Ciclo su ogni feature della  feature class Vertici /////////

                    foreach (IFeature feat in inFeatureClassVertici.SearchIter(null, false))
                    {
                        // Second pass over all points, with no where clause: a point passes when
                        // at least one merged arc starts or ends exactly on it.
                        bool intervieneArco = false;
                        // The 0.5 disk around the point searches the merged class without the
                        // where clause, so arcs excluded in the first pass can still match a point
                        // here.
                        IGeometry geom = GetBuffer(feat.Shape, 0.5);
                        SpatialFilter spatFilter = GetSpatialFilter(geom, esriSpatialRelEnum.esriSpatialRelIntersects, inputFeatures.ShapeFieldName);

                        foreach (IFeature featLines in inputFeatures.SearchIter(spatFilter, false).ToList())
                        {

                            IPoint puntoTo = (featLines.ShapeCopy as IPolyline).ToPoint;
                            IPoint puntoFrom = (featLines.ShapeCopy as IPolyline).FromPoint;

                            int coincidenzaTo = puntoTo.Compare(feat.ShapeCopy as IPoint);
                            int coincidenzaFrom = puntoFrom.Compare(feat.ShapeCopy as IPoint);
                            // Either end of an arc is enough, and the first hit ends the inner
                            // loop.
                            if (coincidenzaTo == 0 || coincidenzaFrom == 0)
                            {
                                intervieneArco = true;
                                break;
                            }
                        }

                        spatFilter = null;

                        // Point records read ID_E and TY_E the same way arcs do, so the point
                        // class needs both fields. Each failing point gets code "13" + "02" =
                        // "1302".
                        if (!intervieneArco)
                        {
                            string Id_Segmento = feat.get_Value(feat.Fields.FindField("ID_E")) as string ?? string.Empty;
                            string Tipo_Segmento= feat.get_Value(feat.Fields.FindField("TY_E")) as string ?? string.Empty;
                            string Error_code = codeTool + "02";
                            string descrizione = "Nessuna corrispondenza trovata";
                           
                            Contatore++;

                            ListaErrori.Add(new FeatureError(Id_Segmento, Tipo_Segmento, descrizione, Error_code, feat.ShapeCopy));
                        }

                    }



                    // UiUtils is called only when at least one arc or point failed.
                    if (ListaErrori.Count>0)
                    {
                        UiUtils.InserisciFeatureErroreClassi(ListaErrori, livelloErrore, inFeatureClassErrori);

                    }

                    ((IDataset)inputFeatures).Delete();


                }
                // Closing messages for every run that did not return early or throw: "false", then
                // the total count of both passes.
                message.AddMessage(("false"));
                message.AddMessage(Contatore.ToString());
            }
            catch (Exception error)
            {
                // Any exception ends the run with error code 1 and its message, and the closing
                // messages are not written.
                message.AddError(1, "Impossibile avviare il tool\n" + error.Message);
            }
        }

        /// <summary>
        /// Creazione di una geometria buffer da utilizzare per la spatial selection
        /// </summary>
        /// <param name="shape">Geometria di riferimento</param>
        /// <param name="length">lunghezza del buffer</param>
        /// <returns>Oggetto IGeometry</returns>
        private IGeometry GetBuffer(IGeometry shape, double length)
        {
            // Buffers any geometry that implements ITopologicalOperator. Here a point gives a disk
            // of radius length, and a polyline gives a corridor of that half-width.
            ITopologicalOperator to = shape as ITopologicalOperator;
            IGeometry oBufferGeom = to.Buffer(length);
            to = null;

            return oBufferGeom;
        }

        /// <summary>
        /// Builds the filter both passes use: the buffer geometry as the search shape, the shape
        /// field of the class being searched, and the relation, which both callers set to
        /// intersects.
        /// </summary>
        private SpatialFilter GetSpatialFilter(IGeometry shape, esriSpatialRelEnum spatialRelationship, string shapeFieldName)
        {
            SpatialFilter oSpatFilter = new SpatialFilterClass();

            oSpatFilter.Geometry = shape;
            oSpatFilter.GeometryField = shapeFieldName;
            oSpatFilter.SpatialRel = spatialRelationship;

            return oSpatFilter;
        }

        #endregion
    }
}
