/*
 * Checks that each line feature matches its segment features in a second feature class, and
 * records every mismatch in an error feature class, all exposed as an ArcGIS geoprocessing tool.
 * ParameterInfo defines eight parameters by position; Validate caches them in m_Parameters, and
 * Execute reads values 0 to 6 by the same positions. Execute makes three passes: for lines whose
 * key was collected under the where clause it unions the segments sharing that key and compares
 * the union with the line's shape; it then stops the run if a line key repeats; finally it flags
 * segments whose key matches no line. Findings gather as FeatureError items, go to UiUtils in one
 * call, and the error count is reported as a message.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace LANRATEC.DBTopo.GPTools
{
    public class CoerenzaLineaTratti : ESRI.ArcGIS.Geoprocessing.IGPFunction
    {
        #region SetUp

        /// <summary>
        /// Parameter definitions, filled lazily by Validate from ParameterInfo and passed to
        /// InternalValidate again in Execute.
        /// </summary>
        private IArray m_Parameters;
        /// <summary>
        /// Shared utility Execute uses to unpack parameter values and decode feature layers.
        /// </summary>
        private IGPUtilities m_GPUtilities;
        /// <summary>
        /// Name the tool is known by; Name returns it and FullName asks the function factory for
        /// the name registered under it.
        /// </summary>
        private string m_ToolName = "CoerenzaLinea";
        private string m_metadatafile = "Coerenza_linea.xml";
        /// <summary>
        /// Prefix of every error code this tool emits: each code is this value followed by a
        /// two-digit case, so "05" + "01" gives "0501".
        /// </summary>
        private string codeTool = "05";

        public CoerenzaLineaTratti()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        #endregion

        #region IGPFunction Members

        public string Name
        {
            get { return m_ToolName; }
        }

        public string DisplayName
        {
            get { return "Coerenza Linea con tratti"; }
        }

        public IArray ParameterInfo
        {
            get
            {
                // A fresh array is built on every read. Execute reads values by index 0 to 6, so
                // this order must match; moving a parameter changes what Execute receives. Index 7
                // is a derived output that Execute never reads.
                IArray parameters = new ArrayClass();
                IGPParameterEdit3 param;

                //0
                param = new GPParameterClass();
                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Input Features Linea";
                param.Name = "input_features_linea";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param);

                //1
                param = new GPParameterClass();
                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Input Features Tratti";
                param.Name = "input_features_tratti";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param);


                //2
                param = new GPParameterClass();
                param.DataType = new GPStringTypeClass();
                param.Value = new GPStringClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Clausola Where";
                param.Name = "clausola_where";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(param);

                //3
                param = new GPParameterClass();
                param.DataType = new GPStringTypeClass();
                param.Value = new GPStringClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Campo chiave feature class Linea ";
                param.Name = "chiave_ricerca_linea";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param);
                //4
                param = new GPParameterClass();
                param.DataType = new GPStringTypeClass();
                param.Value = new GPStringClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Campo chiave feature class Tratti ";
                param.Name = "chiave_ricerca_tratti";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param);

                //5
                param = new GPParameterClass();
                // Though declared as input, this layer is where the errors are written: Execute
                // decodes it to its feature class and hands that to UiUtils.
                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Input Features Error";
                param.Name = "input_features_error";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param);

                //6
                param = new GPParameterClass();
                // The text of this optional value is passed unchanged to UiUtils along with the
                // errors.
                param.DataType = new GPStringTypeClass();
                param.Value = new GPStringClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param.DisplayName = "Livello errore ";
                param.Name = "clausola_error";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(param);

                //7
                param = new GPParameterClass();
                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                param.DisplayName = "Output FeatureClassErrori";
                param.Name = "out_featureclasserrori";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(param);

                return parameters;
            }
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get { return 3; }
        }

        public string HelpFile
        {
            get { return ""; }
        }

        public bool IsLicensed()
        {
            // Returning true means no license condition ever blocks the tool.
            return true;
        }

        public string MetadataFile
        {
            get { return m_metadatafile; }
        }


        public UID DialogCLSID
        {
            get { return null; }
        }

        public IName FullName
        {
            get
            {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory() as IGPFunctionFactory;
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // ParameterInfo builds a new array on each read, so the definitions are cached once
            // and reused by later Validate and Execute calls.
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            IGPUtilities3 gpUtilities3 = new GPUtilitiesClass();
            // InternalValidate checks paramvalues against the cached definitions; its messages are
            // returned whether or not they hold an error.
            IGPMessages validateMessages = gpUtilities3.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);

            IGPMessage message = validateMessages as IGPMessage;

            if (message.IsError())
                return validateMessages;

            return validateMessages;
        }

        #endregion

        #region IGPFunction Members

        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                int countErrori = 0;



                IGPUtilities3 gpUtilities3 = new GPUtilitiesClass();
                // Validation runs again here without updating values; if it reports an error the
                // whole check is skipped, yet the two closing messages still go out with a count
                // of 0.
                IGPMessages validateMessages = gpUtilities3.InternalValidate(this.m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage validateMessage = validateMessages as IGPMessage;
                if (!validateMessage.IsError())
                {
                    List<FeatureError> listaErrori = new List<FeatureError>();



                    //Preparazione parametri in ingresso
                    IGPParameter parameter = (IGPParameter)paramvalues.get_Element(0);
                    IGPValue gpValue = m_GPUtilities.UnpackGPValue(parameter);
                    IFeatureClass featureclassLinea;
                    IQueryFilter queryLinea;
                    // DecodeFeatureLayer splits the layer into its feature class and the layer's
                    // own filter; that filter is not used below, only the where clause parameter.
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureclassLinea, out queryLinea);
                    if (featureclassLinea == null)
                    { message.AddError(2, "Impossibile aprire il dataset."); return; }

                    parameter = (IGPParameter)paramvalues.get_Element(1);
                    gpValue = m_GPUtilities.UnpackGPValue(parameter);
                    IFeatureClass featureclassTratti;
                    IQueryFilter queryTratti;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureclassTratti, out queryTratti);
                    if (featureclassTratti == null)
                    { message.AddError(2, "Impossibile aprire il dataset."); return; }


                    parameter = (IGPParameter)paramvalues.get_Element(2);
                    string clausolaWhere = parameter.Value.GetAsText();

                    parameter = (IGPParameter)paramvalues.get_Element(3);
                    string chiaveRicercaLinea = parameter.Value.GetAsText();

                    parameter = (IGPParameter)paramvalues.get_Element(4);
                    string chiaveRicercaTratti = parameter.Value.GetAsText();


                    // FindField gives -1 for an absent name; the exception thrown then is caught
                    // by the outer handler.
                    int campoChiaveLinea = featureclassLinea.Fields.FindField(chiaveRicercaLinea);
                    int campoChiaveTratti = featureclassTratti.Fields.FindField(chiaveRicercaTratti);

                    if (campoChiaveLinea == -1 || campoChiaveTratti == -1)
                    {
                        throw new Exception("Campi di ricerca non presenti");
                    }


                    //abilitazione out param
                    parameter = (IGPParameter)paramvalues.get_Element(5);
                    gpValue = m_GPUtilities.UnpackGPValue(parameter);
                    IFeatureClass outFeatureClass;
                    IQueryFilter outQuery;
                    // The error layer is decoded the same way as the inputs; only its feature
                    // class is used.
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out outFeatureClass, out outQuery);
                    if (outFeatureClass == null)
                    { message.AddError(2, "Impossibile aprire il dataset."); return; }

                    parameter = (IGPParameter)paramvalues.get_Element(6);
                    string outClausolaError = parameter.Value.GetAsText();




                    // The same where clause is applied to both classes, so the fields it names are
                    // looked up in each. Keys passing it in either class go into listaChiavi,
                    // duplicates included; null or non-text keys are skipped.
                    IQueryFilter queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = clausolaWhere;
                    List<string> listaChiavi = new List<string>();

                    foreach (IFeature feature in featureclassLinea.SearchIter(queryFilter, false))
                    {
                        string valore = feature.Value[campoChiaveLinea] as string;
                        if (valore != null)
                            listaChiavi.Add(valore);
                    }

                    foreach (IFeature feature in featureclassTratti.SearchIter(queryFilter, false))
                    {
                        string valore = feature.Value[campoChiaveTratti] as string;
                        if (valore != null)
                            listaChiavi.Add(valore);
                    }


                    // Every line is visited, not only filtered ones; a line is checked when its
                    // key was collected above from either class. Example: if only a segment with
                    // key "A7" passes the clause, line "A7" is still checked even though it did
                    // not pass itself.
                    foreach (IFeature featLinea in featureclassLinea.SearchIter(null, false))
                    {
                        // Non-text or null key values give null, which is never in listaChiavi.
                        string chiave = featLinea.Value[campoChiaveLinea] as string;
                        if (listaChiavi.Contains(chiave))
                        {
                            IQueryFilter queryFilterTratti = new QueryFilterClass();
                            // The key becomes a quoted text literal with single quotes doubled, so
                            // key L'1 yields the condition = 'L''1'.
                            queryFilterTratti.WhereClause = chiaveRicercaTratti + " = '" + chiave.Replace("'", "''") + "'";

                            // The query runs once here to count matches and again below to collect
                            // the shapes.
                            if (featureclassTratti.SearchIter(queryFilterTratti, false).Count() > 0)
                            {
                                IGeometry geometryBag = new GeometryBag();
                                // The bag takes the segments' spatial reference so the union is
                                // built in that reference.
                                geometryBag.SpatialReference = (featureclassTratti as IGeoDataset).SpatialReference;
                                IGeometryCollection geomCollection = geometryBag as IGeometryCollection;

                                foreach (IFeature featTratto in featureclassTratti.SearchIter(queryFilterTratti, false))
                                {
                                    // Type.Missing for both the before and after positions appends
                                    // each shape at the end of the bag.
                                    object obj = Type.Missing;
                                    geomCollection.AddGeometry(featTratto.Shape, ref obj, ref obj);
                                }

                                ITopologicalOperator unioneTratti = new PolylineClass();
                                // ConstructUnion fills the new empty polyline with the union of
                                // all bag members.
                                unioneTratti.ConstructUnion(geometryBag as IEnumGeometry);

                                IRelationalOperator ro = featLinea.ShapeCopy as IRelationalOperator;

                                // Equality here is spatial, not by reference. Example: a line from
                                // (0,0) to (10,0) with segments (0,0)-(4,0) and (4,0)-(10,0)
                                // unions to the same path and passes; if the second segment ended
                                // at (9,0), the line gets error 0501.
                                if (!ro.Equals((IGeometry)unioneTratti))
                                {
                                    string id = string.Empty;
                                    string tipo = string.Empty;
                                    // If ID_E or TY_E is missing (FindField gives -1) or its value
                                    // is not a string, the exception is swallowed and whatever was
                                    // not yet read stays empty; the error is still recorded.
                                    try
                                    {
                                        id = (string)featLinea.Value[featLinea.Fields.FindField("ID_E")];
                                        tipo = (string)featLinea.Value[featLinea.Fields.FindField("TY_E")];
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    string errore = "Mancata coerenza linea con sottotratti nella feature class " + ((IDataset)featureclassTratti).Name;
                                    string cod_errore = codeTool + "01";
                                    countErrori++;
                                    listaErrori.Add(new FeatureError(id, tipo, errore, cod_errore, featLinea.ShapeCopy));
                                }
                            }
                            else // non ci sono geometrie coerenti
                            {
                                // Reached when the key was collected, for example from the line
                                // alone, but no segment carries it; the line gets error 0502.
                                string id = string.Empty;
                                string tipo = string.Empty;
                                try
                                {
                                    id = (string)featLinea.Value[featLinea.Fields.FindField("ID_E")];
                                    tipo = (string)featLinea.Value[featLinea.Fields.FindField("TY_E")];
                                }
                                catch (Exception)
                                {

                                }
                                string errore = "La feature deve avere almeno un elemento dipendente nella feature class " + ((IDataset)featureclassTratti).Name;
                                string cod_errore = codeTool + "02";
                                countErrori++;
                                listaErrori.Add(new FeatureError(id, tipo, errore, cod_errore, featLinea.ShapeCopy));
                            }

                        }
                    }



                    // Used only as a set of line keys; the stored value 1 is never read.
                    Dictionary<string, int> chiaviLinee = new Dictionary<string, int>();
                    string tipoUltimaLinea = string.Empty;
                    int campoTipoLinea = featureclassLinea.Fields.FindField("TY_E");
                    foreach (IFeature featureLinea in featureclassLinea.SearchIter(null, false))
                    {
                        string chiave = featureLinea.Value[campoChiaveLinea] as string;
                        // tipoUltimaLinea ends up holding the type of the last line read. Segments lacking
                        // TY_E receive that value, whichever line it came from.
                        tipoUltimaLinea = campoTipoLinea == -1 ? string.Empty : (featureLinea.Value[campoTipoLinea] as string ?? string.Empty);
                        // The type is taken before this check, so lines without a key still update
                        // tipoUltimaLinea.
                        if (chiave == null)
                            continue;
                        if (chiaviLinee.ContainsKey(chiave))
                        {
                            // A duplicate stops the whole run: errors already in listaErrori are
                            // never written and no count messages are sent.
                            message.AddError(2, "La chiave '" + chiave + "' risulta duplicata all'interno della classe principale " + ((IDataset)featureclassLinea).Name);
                            return;
                        }
                        chiaviLinee.Add(chiave, 1);
                    }

                    // All segments are scanned regardless of the where clause; those with a null
                    // or non-text key are ignored.
                    foreach (IFeature featTratti in featureclassTratti.SearchIter(null, false))
                    {
                        string valore = featTratti.Value[campoChiaveTratti] as string;
                        if (valore != null && !chiaviLinee.ContainsKey(valore))
                        {
                            countErrori++;
                            
                            string id = string.Empty;
                            string tipo = string.Empty;
                            try
                            {
                                id = (string)featTratti.Value[featTratti.Fields.FindField("ID_E")];
                                int index = featTratti.Fields.FindField("TY_E");
                                // With no TY_E field on the segment class, FindField gives -1 and
                                // the stored line type is used instead.
                                if (index == -1)
                                    tipo = tipoUltimaLinea;
                                else
                                    tipo = (string)featTratti.Value[index];

                            }
                            catch (Exception)
                            {

                            }

                            string errore = "Entita padre non trovata nella feature class " + ((IDataset)featureclassLinea).Name;
                            // Orphan segments get code 0503 and their own shape as the error
                            // geometry.
                            string cod_errore = codeTool + "03";


                            listaErrori.Add(new FeatureError(id,tipo, errore, cod_errore, featTratti.ShapeCopy));
                        }
                    }




                    if (listaErrori.Count > 0)
                    {
                        // Called only when at least one error exists, with the error level text
                        // and the error feature class decoded above.
                        UiUtils.InserisciFeatureErroreClassi(listaErrori, outClausolaError, outFeatureClass);
                    }
                }

                // Two plain messages close a normal run: the text "false", then the error count as
                // text; for example two 0501 errors and one 0503 give "3".
                message.AddMessage("false");
                message.AddMessage(countErrori.ToString());
            }
            catch (Exception ex)
            {
                // Any exception, including missing key fields, ends the run here with no count
                // messages.
                message.AddError(1, "Impossibile avviare il tool\n" + ex.Message);
            }
        }



        #endregion



    }
}
