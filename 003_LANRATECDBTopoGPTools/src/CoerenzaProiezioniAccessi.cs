/*
 * Implements a geoprocessing tool that checks access projections against the accesses and the road
 * elements, and records each mismatch as an error feature. Execute reads six parameters by
 * position. It then runs two checks on the projections that pass the optional where clause. The
 * spatial check builds a temporary layer, selects the projections that intersect a road element
 * and inverts that selection. The attribute check looks up each projection's ID_E in a dictionary
 * built from the accesses. Both checks add to one FeatureError list, which is written to the error
 * feature class at the end, and only if it has entries.
 */
using System;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

using System.Collections.Generic;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.Carto;


namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Geoprocessing function exposed under the name in m_ToolName; its parameter array defines the
    /// positions that Execute reads.
    /// </summary>
    public class CoerenzaProiezioniAccessi : IGPFunction
    {
        #region Private Data
        /// <summary>
        /// Parameter definitions, filled lazily by Validate and then passed by Execute to
        /// InternalValidate, so Execute depends on Validate having run first.
        /// </summary>
        private IArray m_Parameters;
        private IGPUtilities m_GPUtilities;
        private string m_ToolName = "CoerenzaProiezioniAccessi";
        private string m_metadatafile = "Coerenza_proiezioni.xml";
        /// <summary>
        /// Prefix for the error codes built in Execute: "03" + "01" gives "0301" for the spatial
        /// check, and "03" + "02" gives "0302" for the missing-parent check.
        /// </summary>
        private string codeTool = "03";
        #endregion

        #region Public Methods
        public CoerenzaProiezioniAccessi()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }
        #endregion

        #region IGPFunction Members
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
                return "Coerenza Accessi con proiezioni";
            }
        }

        public IArray ParameterInfo
        {
            get
            {
                IGPParameterEdit pAcc = new GPParameterClass() as IGPParameterEdit;
                IGPParameterEdit pAccPro = new GPParameterClass() as IGPParameterEdit;
                IGPParameterEdit pClassiFunzionali = new GPParameterClass() as IGPParameterEdit;
                IGPParameterEdit pQueryClausePro = new GPParameterClass() as IGPParameterEdit;
                IGPParameterEdit pQueryClauseError = new GPParameterClass() as IGPParameterEdit;
                IGPParameterEdit pFeatErrori = new GPParameterClass() as IGPParameterEdit;

                pAcc.DataType = new GPFeatureLayerTypeClass();
                pAcc.Value = new GPFeatureLayerClass();
                pAcc.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pAcc.DisplayName = "Input Features Accessi";
                pAcc.Name = "input_features_acc";
                pAcc.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                pAccPro.DataType = new GPFeatureLayerTypeClass();
                pAccPro.Value = new GPFeatureLayerClass();
                pAccPro.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pAccPro.DisplayName = "Input Features Priezioni Accessi";
                pAccPro.Name = "input_features_acc_pro";
                pAccPro.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                pClassiFunzionali.DataType = new GPFeatureLayerTypeClass();
                pClassiFunzionali.Value = new GPFeatureLayerClass();
                pClassiFunzionali.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pClassiFunzionali.DisplayName = "Input Features Elementi Stradali ";
                pClassiFunzionali.Name = "input_features_est";
                pClassiFunzionali.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;


               
                pQueryClausePro.DataType = new GPStringTypeClass();
                pQueryClausePro.Value = new GPStringClass();
                pQueryClausePro.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pQueryClausePro.DisplayName = "Clausola Where feature class proiezione accessi ";
                pQueryClausePro.Name = "clausola_where";
                pQueryClausePro.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;

                pFeatErrori.DataType = new GPFeatureLayerTypeClass();
                pFeatErrori.Value = new GPFeatureLayerClass();
                pFeatErrori.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pFeatErrori.DisplayName = "Input Features Error";
                pFeatErrori.Name = "input_features_error";
                pFeatErrori.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                

                pQueryClauseError.DataType = new GPStringTypeClass();
                pQueryClauseError.Value = new GPStringClass();
                pQueryClauseError.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pQueryClauseError.DisplayName = "Livello errore ";
                pQueryClauseError.Name = "clausola_error";
                pQueryClauseError.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;

                IGPParameterEdit pFeatOut = new GPParameterClass() as IGPParameterEdit;
                pFeatOut.DataType = new GPFeatureLayerTypeClass();
                pFeatOut.Value = new GPFeatureLayerClass();
                pFeatOut.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                pFeatOut.DisplayName = "Output FeatureClassErrori";
                pFeatOut.Name = "out_featureclasserrori";
                pFeatOut.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                

                // The order of the Add calls fixes the indices used in Execute: 0 accesses, 1
                // projections, 2 road elements, 3 where clause, 4 error feature class, 5 error
                // level, 6 derived output.
                IArray parameters = new ArrayClass();
                parameters.Add(pAcc);
                parameters.Add(pAccPro);
                parameters.Add(pClassiFunzionali);
                parameters.Add(pQueryClausePro);
                parameters.Add(pFeatErrori);
                parameters.Add(pQueryClauseError);
              
                parameters.Add(pFeatOut);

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
                return 12;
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
                //set it to the given FunctionName
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                // The factory resolves the function by m_ToolName, so that name and the one the
                // factory knows must match.
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }



        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // Built only on the first call; later calls reuse the same array.
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            IGPMessages gpMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage pmessage = gpMessages as IGPMessage;
            if (pmessage.IsError()) return gpMessages;

            return gpMessages;
        }

        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            //confronta feature con classe proiezioni

            try
            {
                int queryCount = 0;
                // Validates without updating values; if this reports an error, both checks are
                // skipped and only "false" and a count of 0 are reported.
                IGPMessages gpMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage pmessage = gpMessages as IGPMessage;
                if (!pmessage.IsError())
                {
                    List<FeatureError> errori = new List<FeatureError>();

                    #region Input1
                    IGPParameter param = (IGPParameter)paramvalues.get_Element(0);
                    IGPValue gpvalue = m_GPUtilities.UnpackGPValue(param);

                    IFeatureClass iFeatureClass = null;
                    IQueryFilter qryFilterInput1;
                    // DecodeFeatureLayer returns the underlying feature class plus the layer's
                    // filter; a null class means the layer could not be opened, and the tool stops
                    // before any check runs.
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out iFeatureClass, out qryFilterInput1);
                    if (iFeatureClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    #endregion

                    #region Input2
                    param = (IGPParameter)paramvalues.get_Element(1);
                    gpvalue = m_GPUtilities.UnpackGPValue(param);

                    IFeatureClass iFeatureClass2 = null;
                    IQueryFilter qryFilterInput2;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out iFeatureClass2, out qryFilterInput2);
                    if (iFeatureClass2 == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    #endregion

                    #region Input3
                    param = (IGPParameter)paramvalues.get_Element(2);
                    gpvalue = m_GPUtilities.UnpackGPValue(param);

                    IFeatureClass iFeatureClass3 = null;
                    IQueryFilter qryFilterInput3;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out iFeatureClass3, out qryFilterInput3);
                    if (iFeatureClass3 == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    #endregion

                    #region Clausola where 1
                    param = (IGPParameter)paramvalues.get_Element(3);
                    // Optional parameter, so the text can be empty; it is applied both to the
                    // temporary layer and to the attribute-check cursor.
                    string strWhereP2= param.Value.GetAsText();
                    #endregion

                    #region Vettoriale error 
                    param = (IGPParameter)paramvalues.get_Element(4);
                    gpvalue = m_GPUtilities.UnpackGPValue(param);


                    IFeatureClass iFeatureClassFeatureError;
                    IQueryFilter qryFilterError;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out iFeatureClassFeatureError, out qryFilterError);
                    if (iFeatureClassFeatureError == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    #endregion

                    #region Clausola header error
                    param = (IGPParameter)paramvalues.get_Element(5);
                    // Passed unchanged to the insert routine as the level written with each error.
                    string headerError = param.Value.GetAsText();
                    #endregion


                    #region Where 3 

                    // Replaces the filter decoded from the projections layer, so only strWhereP2
                    // restricts the projections in the attribute check. An empty clause lets every
                    // projection through.
                    qryFilterInput2 = new QueryFilterClass { WhereClause = strWhereP2 };


               

                    #endregion

                    #region Errati se hanno fuori 
                    //not intersect non posso usare condizione spaziale
                    
                    string inputLayerName = "LayerProiezioni";
                    // OverwriteOutput lets the fixed layer name "LayerProiezioni" be reused on
                    // each run without a name clash.
                    Geoprocessor gp = new Geoprocessor();
                    gp.LogHistory = false;
                    gp.OverwriteOutput = true;
                    gp.AddOutputsToMap = false;
                    
                    //MakeFeatureLayer
                    MakeFeatureLayer sourceLayer = new MakeFeatureLayer(iFeatureClass2, inputLayerName);
                    // With no clause the temporary layer holds every projection in the class.
                    if (!string.IsNullOrEmpty(strWhereP2))
                        sourceLayer.where_clause = strWhereP2;
                    // A null result means the layer was not made; the spatial check is then
                    // skipped, while the attribute check below still runs.
                    if (gp.Execute(sourceLayer, null) != null)
                    {
                        //SelectLayerByLocation
                        SelectLayerByLocation sourceIntersect = new SelectLayerByLocation(sourceLayer.out_layer.ToString());
                        sourceIntersect.overlap_type = "INTERSECT";
                        // The road-element class is passed directly, so all of its features are
                        // used, not just those in the layer's filter or selection.
                        sourceIntersect.select_features = iFeatureClass3;
                        sourceIntersect.selection_type = "NEW_SELECTION";
                        var intResult = gp.Execute(sourceIntersect, null) as IGeoProcessorResult;
                        if (intResult != null)
                        {
                            //SelectLayerByAttribute
                            SelectLayerByAttribute selLayByAttCua1 = new SelectLayerByAttribute(sourceLayer.out_layer.ToString());
                            // Inverting the intersect selection leaves selected exactly the
                            // projections in the layer that touch no road element. Each of these
                            // is an error.
                            selLayByAttCua1.selection_type = "SWITCH_SELECTION";
                            intResult = gp.Execute(selLayByAttCua1, null) as IGeoProcessorResult;
                            if (intResult != null)
                            {
                                string codiceErrore = "ACC";
                                IGPUtilities3 pGpUtilities3 = new GPUtilitiesClass();
                                // Output 0 of the switch step is the temporary layer, whose
                                // selection set holds the ObjectIDs of the non-intersecting
                                // projections.
                                IFeatureLayer pfeatureLayer = pGpUtilities3.DecodeLayer(intResult.GetOutput(0)) as IFeatureLayer;
                                IFeatureSelection pSelectionSet = pfeatureLayer as IFeatureSelection;
                                IEnumIDs enumIdsSelect = pSelectionSet.SelectionSet.IDs;
                                int id = enumIdsSelect.Next();
                                // The loop ends when Next returns a value that is not positive,
                                // which is how the enumerator signals it has no more IDs.
                                while ( id> 0)
                                {
                                    // The feature is fetched from the whole projections class by
                                    // ObjectID, without the where clause.
                                    IFeature iFeatureErrore = iFeatureClass2.GetFeature(id);
                                    string idError=string.Empty;
                                    try
                                    {
                                        // If reading ID_E fails, idError stays empty and the error
                                        // is still recorded.
                                        idError = (string)iFeatureErrore.get_Value(iFeatureErrore.Fields.FindField("ID_E"));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // The description names the road-element dataset, so each
                                    // error says which class the projection failed to touch.
                                    string desc = "Errata proiezione accesso sulla feature class "+ ((IDataset)iFeatureClass3).Name;
                                    string codice = codeTool + "01";
                                    // ShapeCopy gives the error its own geometry rather than the
                                    // feature's shape instance.
                                    errori.Add(new FeatureError(idError, codiceErrore, desc, codice, iFeatureErrore.ShapeCopy));
                                    queryCount++;
                                    id = enumIdsSelect.Next();
                                }
                                pfeatureLayer = null;
                                pSelectionSet = null;
                                enumIdsSelect = null;
                                   
                               
                            }
                            selLayByAttCua1 = null;
                        }
                        sourceLayer = null;
                        sourceIntersect = null;
                        intResult = null;

                    }
                   

                    #endregion

                    //inizializza dizionari
                    Dictionary<string, string> diChiaviFeatClassI1 = new Dictionary<string, string>();
                    string tipoP = string.Empty;

                    #region dizioari per controlli
                    //dizionario 1
                    foreach (IFeature iFeatinput1 in iFeatureClass.SearchIter(null, false))
                    {
                        // A null ID_E gives a null key, and such an access is not added to the
                        // dictionary.
                        string strIdesternoP1 = iFeatinput1.get_Value(iFeatinput1.Fields.FindField("ID_E")) as string;
                       // Read for every access, including those with a null ID_E, so tipoP tracks
                       // the last feature in cursor order.
                       tipoP = (string)iFeatinput1.get_Value(iFeatinput1.Fields.FindField("TY_E"));
                        // A duplicate ID_E keeps the type of the last access read with that ID_E.
                        if (strIdesternoP1 != null)
                            diChiaviFeatClassI1[strIdesternoP1] = tipoP;
                    }

                    #endregion

                    #region Errati se non presenti proiezioni corrispondenti
                    // Only the projections that satisfy the where clause are checked.
                    foreach (IFeature iFeatinput2 in iFeatureClass2.SearchIter(qryFilterInput2, false))
                    {
                        // A projection is in error when its ID_E is null or does not match any
                        // access ID_E. For example, a projection with ID_E "X" is reported unless
                        // some access also has ID_E "X".
                        int pos = iFeatinput2.Fields.FindField("ID_E");
                        // A null ID_E gives a null key, and such a projection has no parent.
                        string strIDP = iFeatinput2.get_Value(pos) as string;
                        string valore = string.Empty;

                        if (strIDP == null || !diChiaviFeatClassI1.TryGetValue(strIDP, out valore))
                        {

                            string idError = string.Empty;
                            string codiceErrore=string.Empty;
                            try
                            {
                                // A null ID_E makes the cast yield null, so such an error gets a
                                // null id instead of the empty default.
                                idError = (string)iFeatinput2.get_Value(iFeatinput2.Fields.FindField("ID_E"));
                                 pos = iFeatinput2.Fields.FindField("TY_E");
                                codiceErrore = string.Empty;
                                // When the projections class has no TY_E field, the code falls
                                // back to the last access type read above; otherwise the
                                // projection's own TY_E is used.
                                if (pos == -1)
                                    codiceErrore = tipoP;
                                else
                                    codiceErrore = (string)iFeatinput2.get_Value(pos);

                            }
                            catch (Exception)
                            {
                            }
                            // The description names the accesses dataset in which the parent was
                            // searched for.
                            string desc = "Entita padre non trovata nella feature class " + ((IDataset)iFeatureClass).Name;
                            string codice = codeTool + "02";
                            errori.Add(new FeatureError(idError, codiceErrore, desc, codice, iFeatinput2.ShapeCopy));
                            queryCount++;
                        }
                       
                    }

                    #endregion


                    // Nothing is written when both checks pass. When errors exist, the spatial and
                    // attribute errors are inserted together in one call.
                    if (errori.Count > 0)
                    {
                        // Writes every collected error into the error feature class, tagging each
                        // with headerError.
                        UiUtils.InserisciFeatureErroreClassi(errori,headerError,iFeatureClassFeatureError);
                    }
                }
                    




                // The messages always come in the same order: first "false", then the number of
                // errors found. This is also true when validation failed and the count is 0.
                message.AddMessage("false");
                // queryCount rises once per error added to the list, so it equals errori.Count
                // when the checks complete.
                message.AddMessage(queryCount.ToString());
            }
            catch (Exception ex)
            {
                // Any exception ends here. Nothing is
                // inserted, because the insert happens only after both checks finish.
                message.AddError(1, "Impossibile avviare il tool\n"+ ex.Message);
            }
        }


    }
        #endregion
}
