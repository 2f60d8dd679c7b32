/*
 * Checks aggregation consistency between two feature layers. Each feature of layer A that matches
 * an optional where clause is compared with the union of the layer B features that a relation
 * table links to it, and an error record is collected when the two shapes are not spatially equal.
 * ParameterInfo defines nine parameters, and Execute reads paramvalues by those positions. Execute
 * first indexes the B features by their ID_E value. Then, for each A feature, it queries the
 * relation table by key, unions the linked B shapes and compares them. Errors are written in one
 * batch and the error count is reported through the messages.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;



namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Implements IGPFunction so the geoprocessing framework can list, validate and run this check;
    /// the parameter definitions are built on demand and cached in m_Parameters.
    /// </summary>
    class CoerenzaAggregazioni : IGPFunction
    {
        /// <summary>
        /// Filled from ParameterInfo the first time Validate runs; Execute passes this cached array
        /// to InternalValidate, so it depends on Validate having run first.
        /// </summary>
        IArray m_Parameters;
        IGPUtilities m_GPUtilities;
        /// <summary>
        /// Returned by Name and used by FullName to look this tool up in the function factory.
        /// </summary>
        string m_ToolName = "CoerenzaAggregazioni";
        string m_metadatafile = "Coerenza_Aggregazioni.xml";
        /// <summary>
        /// Prefix of the error code: Execute appends "01", so every mismatch is recorded with code
        /// "1601".
        /// </summary>
        string codeTool = "16";

        public CoerenzaAggregazioni()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        public string Name
        {
            get
            {
                return m_ToolName;
            }
        }

        public string DisplayName
        {
            get
            {
                return "Controlla coerenza aggregazioni";
            }
        }

        /// <summary>
        /// Builds a new array on every read. The position of each parameter is the index Execute
        /// passes to get_Element, so reordering entries here means changing Execute as well.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ArrayClass();
                IGPParameterEdit gpParameter = new GPParameterClass();

                gpParameter.DataType = new GPFeatureLayerTypeClass();
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Input Features Entita A";
                gpParameter.Name = "input_features_a";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);


                // Index 1: layer B of base elements whose union must match each A feature; Execute
                // searches it with a null filter.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPFeatureLayerTypeClass();
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Input Features Entita B";
                gpParameter.Name = "input_features_B";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);


                // Index 2: relation table; both key field names given below are looked up as
                // columns of this table, not of the layers.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPTableViewTypeClass();
                gpParameter.Value = new GPTableViewClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Input Tabella relazioni"; 
                gpParameter.Name = "input_table_relazionic";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);

                // Index 3: optional text used as the WhereClause when A is iterated.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Clausola Where feature class A ";
                gpParameter.Name = "clausola_where_A";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParameter);

                // Index 4: relation-table column compared with the ID_E value of each A feature.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Campo chiave entita A ";
                gpParameter.Name = "chiave_ricerca_A";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);


                // Index 5: relation-table column whose value is matched against the ID_E of B
                // features.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Campo chiave Entita B ";
                gpParameter.Name = "chiave_ricerca_B";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);

                // Index 6: existing feature class that receives the error records.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPFeatureLayerTypeClass();
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Input Features Error";
                gpParameter.Name = "input_features_error";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);

                // Index 7: read as text and passed unchanged to the error writer together with the
                // error list.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Livello errore ";
                gpParameter.Name = "clausola_error";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParameter);


                // Index 8: derived output declared for the framework; Execute neither reads nor
                // sets it.
                IGPParameterEdit outputParam = new GPParameterClass();
                outputParam.DataType = new GPFeatureLayerTypeClass();
                outputParam.Value = new GPFeatureLayerClass();
                outputParam.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outputParam.DisplayName = "Output FeatureClassErrori";
                outputParam.Name = "out_featureclasserrori";
                outputParam.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(outputParam);



                return parameters;
            }
        }
      
        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get { return 13; }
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

        public UID DialogCLSID
        {
            get { return null; }
        }

        public IName FullName
        {
            get
            {
                // Cast the GPFunctionFactory to the esriSystem.IName interface.
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                // Asks the function factory for the name registered under m_ToolName and returns
                // it as IName.
                return (IName)functionFactory.GetFunctionName(this.m_ToolName);
            }
        }

        /// <summary>
        /// Fills m_Parameters from ParameterInfo when empty and leaves all checks to
        /// InternalValidate, returning its messages as they are.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;
            IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage msg = (IGPMessage)validateMessages;
            if (msg.IsError())
                return validateMessages;
            else
                return validateMessages;
        }

        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                // Counts the error records collected; reported as the second output message at the
                // end.
                int nrecordInseriti = 0;
                //Messages syntax validate
                IGPMessages validateMessages = m_GPUtilities.InternalValidate(this.m_Parameters, paramvalues, false, false, envMgr);

                // The tool only processes features when the revalidated parameters carry no error.
                IGPMessage msg = (IGPMessage)validateMessages;
                if (!(msg.IsError()))
                {
                    // Maps the ID_E of each B feature to the feature, so each relation row is
                    // resolved by lookup instead of a query.
                    Dictionary<string, IFeature> featureBasePerIdE = new Dictionary<string, IFeature>();
                    // Errors are kept in memory and written in one batch after all A features are
                    // checked.
                    List<FeatureError> listFeatureError = new List<FeatureError>();

                    //RECUPERO PARAMETRI CONTROLLO COERENZA
                    IGPParameter param = (IGPParameter)paramvalues.get_Element(0);
                    IGPValue gpPGeodbFeatureClassSource = m_GPUtilities.UnpackGPValue(param);
                    // The query filter returned for layer A is not used; A is searched later with
                    // the where clause parameter instead.
                    m_GPUtilities.DecodeFeatureLayer(gpPGeodbFeatureClassSource, out IFeatureClass featureClassSource, out IQueryFilter queryFilter1);
                    if (featureClassSource == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }


                    param = (IGPParameter)paramvalues.get_Element(1);
                    var gpPGeodbFeatureClassTarget = m_GPUtilities.UnpackGPValue(param);
                    m_GPUtilities.DecodeFeatureLayer(gpPGeodbFeatureClassTarget, out IFeatureClass featureClassTarget, out IQueryFilter queryFilter2);
                    if (featureClassTarget == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        
                        return;
                    }

                    param = (IGPParameter)paramvalues.get_Element(2);
                    var gpPGeodbTableTargetAggregationRelation = m_GPUtilities.UnpackGPValue(param);
                    m_GPUtilities.DecodeTableView(gpPGeodbTableTargetAggregationRelation, out ITable tableTargetAggregationRelation, out IQueryFilter queryFilter3);
                    if (tableTargetAggregationRelation == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                         
                        return;
                    }


                    param = (IGPParameter)paramvalues.get_Element(3);
                    var clausolaWhereA = param.Value.GetAsText();


                    param = (IGPParameter)paramvalues.get_Element(4);
                    var InputChiaveRicercaEntitaA = param.Value.GetAsText();

                    param = (IGPParameter)paramvalues.get_Element(5);
                    var InputChiaveRicercaEntitaB = param.Value.GetAsText();

                    // FindField returns -1 for a name that is not a column of the relation table;
                    // the exception thrown then is caught at the end of Execute and reported as
                    // error 1.
                    int idEntAcol = tableTargetAggregationRelation.Fields.FindField(InputChiaveRicercaEntitaA);

                    int idEntBcol = tableTargetAggregationRelation.Fields.FindField(InputChiaveRicercaEntitaB);

                    if (idEntAcol == -1 || idEntBcol == -1)
                        throw new Exception("Campi di ricerca non presenti");

                    param = (IGPParameter)paramvalues.get_Element(6);
                    var gpPGeodbErrorFeatureClass = m_GPUtilities.UnpackGPValue(param);
                    m_GPUtilities.DecodeFeatureLayer(gpPGeodbErrorFeatureClass, out IFeatureClass errorFeatureClass, out IQueryFilter queryFilterError);
                    if (errorFeatureClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    param = (IGPParameter)paramvalues.get_Element(7);
                    var inputLivelloErrore = param.Value.GetAsText();

                    
                   
                    // Built from parameter 3 and applied only to layer A.
                    IQueryFilter queryFilter4 = new QueryFilterClass();
                    queryFilter4.WhereClause = clausolaWhereA;
                    // Every B feature is loaded. A null ID_E, or a non-string one that the as cast
                    // turns into null, makes Add throw, as does an ID_E already present. The catch
                    // skips such features, so for duplicates the first feature read wins.
                    foreach (IFeature fBase in featureClassTarget.SearchIter(null, false))
                    {
                        try
                        {
                            string idBase = fBase.Value[fBase.Fields.FindField("ID_E")] as string;
                            featureBasePerIdE.Add(idBase, fBase);
                        }
                        catch (Exception ex)
                        {
                            
                        }
                    }

                    // Each A feature matching the where clause is checked on its own; any
                    // exception inside the inner try abandons only that feature.
                    foreach (IFeature fLineDerivata in featureClassSource.SearchIter(queryFilter4, false))
                    {
                        
                        // A null or non-string ID_E becomes the empty string, so the relation
                        // query still runs for that feature.
                        string id = fLineDerivata.Value[fLineDerivata.Fields.FindField("ID_E")] as string;
                        if (id == null)
                            id = string.Empty;
                        queryFilter3 = new QueryFilterClass();
                        // Single quotes are doubled to keep the value a valid SQL string literal;
                        // e.g. id O'B with key column KEY_A gives KEY_A = 'O''B'. The value is
                        // always quoted, so the A key column is compared as text.
                        queryFilter3.WhereClause = InputChiaveRicercaEntitaA + " = '" + id.Replace("'", "''") + "'";
                        // The cursor is released in the finally block for every A feature, whether
                        // the check succeeds or throws.
                        ICursor cursorRelation = tableTargetAggregationRelation.Search(queryFilter3, false);
                        try
                        {
                            IRow rowRelation = cursorRelation.NextRow();

                            // The bag collects copies of the linked B shapes and takes B's spatial
                            // reference, so the union is built in B's reference.
                            IGeometry unionBase = new GeometryBagClass();
                            unionBase.SpatialReference = (featureClassTarget as IGeoDataset).SpatialReference;


                            IGeometryCollection unionBaseCollection = unionBase as IGeometryCollection;

                            while (rowRelation != null)
                            {
                                try
                                {
                                    // A null or non-string B key makes TryGetValue throw; the
                                    // catch below still advances the cursor, so that row is
                                    // skipped and the loop goes on.
                                    string idBase = rowRelation.get_Value(rowRelation.Fields.FindField(InputChiaveRicercaEntitaB)) as string;
                                    IFeature fBase = null;


                                    bool base_find = featureBasePerIdE.TryGetValue(idBase, out fBase);
                                    // A B key with no feature in the dictionary is skipped, so the
                                    // union holds only the linked B features that were found.
                                    if (base_find)
                                    {
                                        object missing = Type.Missing;
                                        // ShapeCopy adds a copy, leaving the stored geometry of
                                        // the B feature untouched.
                                        unionBaseCollection.AddGeometry(fBase.ShapeCopy, ref missing, ref missing);
                                    }
                                    rowRelation = cursorRelation.NextRow();
                                }
                                catch (Exception ex)
                                {
                                    // Advancing here as well keeps a failing row from being read
                                    // again, which would repeat the same row forever.
                                    rowRelation = cursorRelation.NextRow();
                                }

                            }
                            ITopologicalOperator unionTopoBase = null;
                            // Only polygon B classes produce a polygon union. Point and multipoint
                            // B classes are unioned as a multipoint, every other type as a polyline.
                            if (featureClassTarget.ShapeType == esriGeometryType.esriGeometryPolygon)
                                unionTopoBase = new PolygonClass();
                            else if (featureClassTarget.ShapeType == esriGeometryType.esriGeometryPoint || featureClassTarget.ShapeType == esriGeometryType.esriGeometryMultipoint)
                                unionTopoBase = new MultipointClass();
                            else
                                unionTopoBase = new PolylineClass();

                            // Unions every geometry in the bag into the type chosen above; when no
                            // relation row resolved to a B feature, the bag is empty.
                            unionTopoBase.ConstructUnion(unionBase as IEnumGeometry);

                            IRelationalOperator relation = fLineDerivata.ShapeCopy as IRelationalOperator;
                            // IRelationalOperator.Equals tests spatial equality of the two shapes
                            // rather than object identity; only a mismatch produces an error
                            // record.
                            if (!relation.Equals(unionTopoBase as IGeometry))
                            {
                                String idFeature = String.Empty;
                                String tipo = String.Empty;
                                try
                                {
                                    // ID_E and TY_E are read again for the error record. If a
                                    // field is missing or not a string, the cast throws and the
                                    // value stays empty; when only the TY_E read fails, ID_E is
                                    // already set.
                                    idFeature = (String)fLineDerivata.Value[fLineDerivata.Fields.FindField("ID_E")];
                                    tipo = (String)fLineDerivata.Value[fLineDerivata.Fields.FindField("TY_E")];
                                }
                                catch (Exception) { }
                                

                                // The description names B's dataset, so the error points at the
                                // layer whose union did not match.
                                String descrizione = "Mancata coerenza di aggregazione con gli elementi base della feature class " + (featureClassTarget as IDataset).Name;
                                String code = codeTool + "01";
                                nrecordInseriti++;
                                // The error keeps a copy of A's shape, so the record sits where
                                // the inconsistent A feature is.
                                listFeatureError.Add(new FeatureError(idFeature, tipo, descrizione, code, fLineDerivata.ShapeCopy));
                            }

                        }
                        catch (Exception ex) { 
                        }
                        finally
                        {
                            // Releases the relation cursor for this A feature and clears the
                            // variable before the next feature opens a new one.
                            if (cursorRelation != null)
                            {
                                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursorRelation);
                                cursorRelation = null;
                            }
                        }
                    }

                    // Runs a full garbage collection once the feature loops are finished and
                    // before the error class is written.
                    GC.Collect();

                    if (listFeatureError.Count > 0) {
                        // Writes all collected errors at once with the error level text; nothing
                        // is written when no mismatch was found.
                        UiUtils.InserisciFeatureErroreClassi(listFeatureError, inputLivelloErrore, errorFeatureClass);
                    }
                    // Two messages in fixed order: the literal "false", then the count of error
                    // records, e.g. "3" after three mismatches.
                    message.AddMessage("false");
                    message.AddMessage(nrecordInseriti.ToString());



                }
            }
            catch (Exception e)
            {
                // Any exception not caught inside the loops, such as the one for missing key
                // fields, ends the run with error code 1 and the exception text.
                message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
            }
        }
    }
}
