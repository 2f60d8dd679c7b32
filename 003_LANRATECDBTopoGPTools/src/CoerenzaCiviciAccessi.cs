/*
 * Geoprocessing tool that checks each house-number point (civico) against the access points linked
 * to it through a relation table. Execute first indexes the accesses by ID_E and loads the
 * relation rows as (civico ID_E, access ID_E) pairs. It then walks the civici selected by the
 * optional where clause, counts the linked accesses whose PR_CIV equals 1, and tests whether one
 * of them lies exactly on the civico. Failures are gathered as FeatureError objects and written to
 * the error feature class in a single call. Execute reads m_Parameters, which Validate fills from
 * ParameterInfo on its first call, so Validate is expected to run before Execute.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using System.Linq;
using System.Security;
using ESRI.ArcGIS.AnalysisTools;


namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Parameter positions are fixed: Execute reads elements 0 to 5 by index, so reordering
    /// ParameterInfo means changing those reads as well.
    /// </summary>
    public class CoerenzaCiviciAccessi:IGPFunction
    {
        /// <summary>
        /// Parameter schema cached by Validate on first use and then reused as the reference list
        /// in Execute's own validation.
        /// </summary>
        IArray m_Parameters;
        IGPUtilities m_GPUtilities;
        /// <summary>
        /// Used both as Name and as the key passed to ValidateFunctionFactory in FullName.
        /// </summary>
        string m_ToolName = "CoerenzaCivici";
        string m_metadatafile = "Coerenza_civici.xml";
        /// <summary>
        /// Prefix of every error code; the suffixes "01", "02" and "03" appended in Execute give
        /// "0201", "0202" and "0203".
        /// </summary>
        string codeTool = "02";

        public CoerenzaCiviciAccessi()
		{
			m_GPUtilities = new GPUtilitiesClass();
		}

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
                return "Coerenza Civici con accessi";
            }
        }

        /// <summary>
        /// Builds a fresh array on each read with seven parameters: civici layer, accessi layer,
        /// relation table, optional civici where clause, error feature layer, optional error level,
        /// and a derived output.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ArrayClass();

                IGPParameterEdit3 param = new GPParameterClass()
                {
                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Features Civici",
                    Name = "input_features_ncv",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameters.Add(param);

                param = new GPParameterClass()
                {

                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Features Accessi",
                    Name = "input_features_acc",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired,
                };
                parameters.Add(param);

                param = new GPParameterClass()
                {
                    DataType = new GPTableViewTypeClass(),
                    Value = new GPTableViewClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Tabella relazioni Civici\\Accessi",
                    Name = "input_table_ncv_acc",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameters.Add(param);

                param = new GPParameterClass()
                {
                    DataType = new GPStringTypeClass(),
                    Value = new GPStringClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Clausola Where feature class Civici ",
                    Name = "clausola_where",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                parameters.Add(param);

                param = new GPParameterClass()
                {

                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Features Error",
                    Name = "input_features_error",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameters.Add(param);

                param = new GPParameterClass()
                {
                    DataType = new GPStringTypeClass(),
                    Value = new GPStringClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Livello errore ",
                    Name = "clausola_error",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                parameters.Add(param);

                // Execute reads no value from this derived parameter; errors are written into the
                // layer passed at index 4.
                IGPParameterEdit3 param1 = new GPParameterClass()
                {

                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                    DisplayName = "Output FeatureClassErrori",
                    Name = "out_featureclasserrori",
                    ParameterType = esriGPParameterType.esriGPParameterTypeDerived
                };
                parameters.Add(param1);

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
                return 1;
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
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        /// <summary>
        /// Caches the schema on the first call and leaves the checking to InternalValidate. Both
        /// branches return the same messages, so errors and warnings alike go back to the
        /// framework.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;
            IGPMessages msgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);

            IGPMessage msg = (IGPMessage)msgs;
            if (msg.IsError())
            {
                return msgs;
            }
            return msgs;
        }

        #endregion

        /// <summary>
        /// After a normal run or a failed validation, emits two plain messages: "false" and then
        /// the number of civici in error, which is zero when validation failed. The early returns
        /// taken when a dataset cannot be opened skip these messages. Any exception ends instead in
        /// a single error with code 1 carrying the exception text.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                int contErr = 0;

                // Il n.ro di parametri deve corrispondere
                IGPMessages msgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage msg = (IGPMessage)msgs;
                if (!msg.IsError())
                {
                    List<FeatureError> features_errore = new List<FeatureError>();

                    IGPParameter pGPParameter = (IGPParameter)paramvalues.get_Element(0);
                    IGPValue gpvalue = m_GPUtilities.UnpackGPValue(pGPParameter);

                    IFeatureClass pInputFeatureClassCiv;
                    IQueryFilter pQueryFilter0;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out pInputFeatureClassCiv, out pQueryFilter0);
                    if (pInputFeatureClassCiv == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    pGPParameter = (IGPParameter)paramvalues.get_Element(1);
                    gpvalue = m_GPUtilities.UnpackGPValue(pGPParameter);

                    IFeatureClass pInputFeatureClassAcc;
                    IQueryFilter pQueryFilter1;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out pInputFeatureClassAcc, out pQueryFilter1);
                    if (pInputFeatureClassAcc == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    // Tabella relazioni civici accessi
                    pGPParameter = (IGPParameter)paramvalues.get_Element(2);
                    gpvalue = m_GPUtilities.UnpackGPValue(pGPParameter);

                    ITable pInputRelation;
                    IQueryFilter pQueryFilter2;
                    m_GPUtilities.DecodeTableView(gpvalue, out pInputRelation, out pQueryFilter2);
                    if (pInputRelation == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }


                    //Parametro comprensivo delle eventuali caluzole where 
                    pGPParameter = (IGPParameter)paramvalues.get_Element(3);
                    string paramWhere = pGPParameter.Value.GetAsText();

                    //Output
                    pGPParameter = (IGPParameter)paramvalues.get_Element(4);
                    gpvalue = m_GPUtilities.UnpackGPValue(pGPParameter);

                    IFeatureClass pOutputFeatureClassErr;
                    IQueryFilter pQueryFilter3;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out pOutputFeatureClassErr, out pQueryFilter3);
                    if (pOutputFeatureClassErr == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    pGPParameter = (IGPParameter)paramvalues.get_Element(5);
                    string clausola_error = pGPParameter.Value.GetAsText();


                    // Replaces the filter decoded from the civici layer with one built only from
                    // the where clause parameter, so any filter carried by the layer itself is
                    // dropped; an empty clause selects every civico.
                    pQueryFilter0 = new QueryFilterClass(){WhereClause = paramWhere};

                    // Access features keyed by their ID_E, for direct lookup while the relation
                    // pairs are scanned.
                    Dictionary<string, IFeature> accessiPerIdE = new Dictionary<string, IFeature>();
                    // Relation rows stored as (civico ID_E, access ID_E) pairs; a list rather than
                    // a dictionary is used because one civico can be linked to several accesses.
                    List<KeyValuePair<string, string>> relAccessi = new List<KeyValuePair<string,string>>();


                    foreach (IFeature feature in pInputFeatureClassAcc.SearchIter(null,false))
	                {
                     //chiave: ID_E dell'accesso, valore: feature dell'accesso. n.b. Presenti delle stringhe vuote nella geodatabase!!!!
                     string id_e_accesso = feature.Value[feature.Fields.FindField("ID_E")] as string;
                     // Null or blank ID_E values are skipped. For a repeated ID_E only the first
                     // feature read is kept, so later duplicates are ignored.
                     if (id_e_accesso != null && !id_e_accesso.Trim().Equals(string.Empty) && !accessiPerIdE.ContainsKey(id_e_accesso))
                           accessiPerIdE.Add(id_e_accesso,feature);                       
	                }

                    foreach (IRow featureRel in pInputRelation.SearchIter())
                    {
                        string id_acc_e= featureRel.get_Value(featureRel.Fields.FindField("ACC_ID_E")) as string;

                        string id_ncv_e= featureRel.get_Value(featureRel.Fields.FindField("NCV_ID_E")) as string;

                        // A row is dropped only when either ID equals the empty string. A null
                        // value, which 'as string' yields for a DBNull field, passes this test and
                        // is stored as a null key or value.
                        if (id_acc_e != string.Empty && id_ncv_e != string.Empty)
                        {
                            relAccessi.Add(new KeyValuePair<string,string>(id_ncv_e,id_acc_e));                         
                        }              
                    }

                    int contaCiv=0;

                    // Filled from TY_E of the first civico read and then reused as the entity type
                    // of every error, so every error row carries the first civico's type.
                    string tipoCiv = string.Empty;
                    foreach (IFeature feature_civico in pInputFeatureClassCiv.SearchIter(pQueryFilter0,false))
                    {
                        contaCiv++;

                        int indexIDcivico = feature_civico.Fields.FindField("ID_E");
                        string id_e_civico = feature_civico.get_Value(indexIDcivico) as string;

                        if (tipoCiv == string.Empty)
                        {
                            tipoCiv = feature_civico.get_Value(feature_civico.Fields.FindField("TY_E")) as string;                            
                        }

                        //cerco tutte le coppie (ID_E civico,ID_E accesso) associati al civico
                       
                        IEnumerable<KeyValuePair<string,string>> result = from rel in relAccessi
                                                                           where rel.Key == id_e_civico
                                                                           select rel;
                        //stato validità arco
                        bool validGeomArc = false;

                        //conto quanti accessi sono collegati ad un civico avente attributo "Presenza civico" == 'S'
                        int accessi_con_pr_civ_yes = 0;                     
                        // The query above is evaluated lazily here as a linear scan of all
                        // relation pairs, so each civico costs one pass over relAccessi. Pairs
                        // whose access ID is missing from the dictionary are ignored and count
                        // toward nothing.
                        foreach (KeyValuePair<string,string> rel in result)
                        {                           
                            string id_acc_rel = rel.Value;
                           //prendo l'accesso dal dizionario delle key
                            if (accessiPerIdE.ContainsKey(id_acc_rel))
                            {
                                IFeature feature_acc = null;
                                accessiPerIdE.TryGetValue(id_acc_rel,out feature_acc);

                                // PR_CIV is read as a boxed value, and DBNull counts as 0. The
                                // unboxing cast below requires a short integer field; any other
                                // stored type throws and ends in the catch block.
                                indexIDcivico = feature_acc.Fields.FindField("PR_CIV");
                                object pr_civ = feature_acc.get_Value(indexIDcivico);
                                Int16 flag_pr_civ =0;

                                //Verifico il campo è valorizzato
                                if (pr_civ != System.DBNull.Value)
                                    flag_pr_civ = (Int16)pr_civ;

                                // Only the value 1 counts as the 'presenza civico' flag being set;
                                // any other number is treated like a missing flag.
                                if (flag_pr_civ == 1 ) 
                                {
                                    accessi_con_pr_civ_yes++;

                                    // Equals on IRelationalOperator compares geometries spatially,
                                    // so the access point must coincide with the civico point. One
                                    // matching access among those with the flag is enough to set
                                    // validGeomArc.
                                    IRelationalOperator ro = (IRelationalOperator)feature_acc.ShapeCopy;
                                    //verifico la geometria del punto associata al un civico rispetti la geom di quello associato all' accesso avente attributo "Presenza civico" == 's'
                                    if (ro.Equals(feature_civico.ShapeCopy))
                                         validGeomArc = true;
                                  
                                }

                            }

                     
                        }

                        //se trovato un accesso con attributo 'S' non processo gli altri rami
                        if (!(accessi_con_pr_civ_yes==1 && validGeomArc)) 
                        {
                            //civico senza accesso collegato avente flag presenza_civico = 'S'
                            if (accessi_con_pr_civ_yes == 0)
                            {
                                // Outcomes are checked in order. No flagged access gives code
                                // 0201, and more than one gives 0202 even if one of them matches
                                // the position. Exactly one flagged access that does not coincide
                                // gives 0203. Example: two linked accesses with PR_CIV 1 and null,
                                // the first lying on the civico, yield a count of 1 and a match,
                                // so no error is recorded.
                                string messaggio = "Non è presente alcun accesso collegato al civico avente flag 'Presenza Civico' impostato (ACC_GPT.PR_CIV = sì)";
                                string codice = this.codeTool + "01";
                                contErr++;
                                features_errore.Add(new FeatureError(id_e_civico, tipoCiv, messaggio, codice, feature_civico.ShapeCopy));
                            }
                            else if (accessi_con_pr_civ_yes > 1)
                            {
                                string messaggio = "E' presente più di un accesso collegato al civico avente flag 'Presenza Civico' impostato (ACC_GPT.PR_CIV = sì)";
                                string codice = this.codeTool + "02";
                                contErr++;
                                features_errore.Add(new FeatureError(id_e_civico, tipoCiv, messaggio, codice, feature_civico.ShapeCopy));
                            }
                            else if (!validGeomArc)
                            {
                                string messaggio = "Posizione del civico non corrispondente a quella dell'accesso con 'Presenza Civico' impostato (ACC_GPT.PR_CIV = sì)";
                                string codice = this.codeTool + "03";
                                contErr++;
                                features_errore.Add(new FeatureError(id_e_civico, tipoCiv, messaggio, codice, feature_civico.ShapeCopy));                            
                            }
                        }                      
                    }
                    GC.Collect();

                    // Writing happens once for the whole batch and only if at least one civico
                    // failed; clausola_error is handed to UiUtils as read from parameter 5.
                    if (features_errore.Count > 0)
                    {
                        UiUtils.InserisciFeatureErroreClassi(features_errore, clausola_error, pOutputFeatureClassErr);
                    }

                }
                message.AddMessage("false");
                message.AddMessage(contErr.ToString());
            }
            catch (Exception ex)
            {
                message.AddError(1, "Impossibile avviare il tool\n" + ex.Message);
            }
        }
    }


}
