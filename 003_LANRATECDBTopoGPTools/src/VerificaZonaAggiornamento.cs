/*
 * Checks the features of an input layer against an update-zone polygon and writes every violation
 * as an error feature. Execute reads the six input values by position in the order ParameterInfo
 * defines them, takes the update-zone feature, and flags each filtered input feature that does not
 * lie strictly inside it (code 1501). It then reads the OPERAZIONI_PROPOSTE table for deletions
 * marked external and flags each one whose feature is still found in the original shapefiles (code
 * 1502). Errors are collected in one list and handed to UiUtils in a single call. Execute
 * validates against m_Parameters, which only Validate fills in, so Validate has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataManagementTools;

using ESRI.ArcGIS.Geometry;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Geoprocessing function exposed through the IGPFunction contract, so ArcGIS drives it through
    /// Name, ParameterInfo, Validate and Execute.
    /// </summary>
    class VerificaZonaAggiornamento : IGPFunction
    {
        /// <summary>
        /// Parameter definitions cached on the first Validate call and reused by Execute for its
        /// internal validation.
        /// </summary>
        private IArray m_Parameters;
        private IGPUtilities m_GPUtilities;

        private string m_ToolName = "VerificaZonaAggiornamento";
        private string m_metadatafile = "Zona_aggiornamento.xml";

        /// <summary>
        /// Prefix of every error code this tool emits: it is concatenated with "01" or "02" to give
        /// "1501" or "1502".
        /// </summary>
        private string codeTool = "15";

        /// <summary>
        /// Name of the proposed-operations table, opened from the same workspace as the input
        /// feature class.
        /// </summary>
        private readonly string TABELLA_OPERAZIONI = "OPERAZIONI_PROPOSTE";

        public VerificaZonaAggiornamento()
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
                return "Verifica Zona di Aggiornamento";
            }
        }

        public IArray ParameterInfo
        {
            get
            {
                // A new array is built on every access, and the position of each entry matters
                // because Execute reads values by index 0 to 5.
                IArray parameters = new ArrayClass();

                // Param 0 - input_fc. Input Feature Class
                IGPParameterEdit3 param1 = new GPParameterClass();
                param1.DataType = new GPFeatureLayerTypeClass();
                param1.Value = new GPFeatureLayerClass();
                param1.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param1.DisplayName = "Input Features Class";
                param1.Name = "input_features_class";
                param1.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param1);

                // Param 1 - vat_upd. Input Feature Class
                param1 = new GPParameterClass();
                param1.DataType = new GPFeatureLayerTypeClass();
                param1.Value = new GPFeatureLayerClass();
                param1.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param1.DisplayName = "Input Features Zona Aggiornamento";
                param1.Name = "input_features_aggiornamento";
                param1.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param1);

                // Param 2 - where_clause. Optional Where Clause
                param1 = new GPParameterClass();
                param1.DataType = new GPStringTypeClass();
                param1.Value = new GPStringClass();
                param1.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param1.DisplayName = "Clausola Where";
                param1.Name = "clausola_where";
                param1.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(param1);

                // Param 3 - error_file_fc. File Geodatabase Feature Class
                param1 = new GPParameterClass();
                param1.DataType = new GPFeatureLayerTypeClass();
                param1.Value = new GPFeatureLayerClass();
                param1.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param1.DisplayName = "Input Features Error";
                param1.Name = "input_features_error";
                param1.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param1);

                // Param 4 - percorso_classi_orig. Percorso classi originali
                param1 = new GPParameterClass();
                param1.DataType = new GPStringTypeClass();
                param1.Value = new GPStringClass();
                param1.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param1.DisplayName = "Percorso classi originali";
                param1.Name = "percorso_classi_orig";
                param1.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(param1);

                // Param 5 - clausola_error. Livello errore
                param1 = new GPParameterClass();
                param1.DataType = new GPStringTypeClass();
                param1.Value = new GPStringClass();
                param1.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                param1.DisplayName = "Livello errore ";
                param1.Name = "clausola_error";
                param1.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(param1);

                // Param 6 - out_fc. Error-free Feature Class
                IGPParameterEdit3 param2 = new GPParameterClass();
                param2.DataType = new GPFeatureLayerTypeClass();
                param2.Value = new GPFeatureLayerClass();
                param2.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                param2.DisplayName = "Output FeatureClassErrori";
                param2.Name = "out_featureclasserrori";
                param2.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(param2);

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
            { return 21; }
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
                // Create a function factory and use it to return an IName. Do not change the function factory.
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        /// <summary>
        /// Lazily caches the parameter definitions, then lets GPUtilities check the supplied values
        /// against them.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            // The fourth argument is true here, while Execute passes false for both flags when it
            // repeats the check.
            IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);

            //Bail if there is a schema error
            IGPMessage valueMessage = (IGPMessage)validateMessages;
            if (valueMessage.IsError())
                return validateMessages;

            return validateMessages;
        }

        /// <summary>
        /// Failures are reported through message: bad inputs add an error and return early, and any
        /// exception is caught and turned into a single error.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr,
            IGPMessages message)
        {
            try
            {
                // Running total of both error kinds, written as the final message; it stays 0 when
                // validation fails.
                int conta = 0;

                //Internal Validation
                IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);

                IGPMessage valueMessage = (IGPMessage)validateMessages;
                // On validation errors every check is skipped, but the two closing messages are
                // still added, with a count of 0.
                if (!valueMessage.IsError())
                { 
                    List<FeatureError> listaErrori = new List<FeatureError>();
                    int index_param;
                    // Parametro FeatureClass da controllare

                    index_param = 0;
                    IGPParameter pParam = (IGPParameter)paramvalues.get_Element(index_param);
                    IGPValue gpValue = m_GPUtilities.UnpackGPValue(pParam);
                    IFeatureClass featureClass = null;
                    IQueryFilter queryFilter;
                    // The layer's own query filter comes back here but is replaced further down,
                    // so only the user's where clause limits the features loaded.
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureClass, out queryFilter);
                    if (featureClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    // Zona di aggiornamento
                    index_param = 1;
                    pParam = (IGPParameter)paramvalues.get_Element(index_param);
                    gpValue = m_GPUtilities.UnpackGPValue(pParam);
                    IFeatureClass zonaAggiornamento = null;
                    IQueryFilter queryFilterAggiornamento;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out zonaAggiornamento, out queryFilterAggiornamento);
                    if (zonaAggiornamento == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    // Clausola where
                    index_param = 2;
                    pParam = (IGPParameter)paramvalues.get_Element(index_param);
                    // An empty optional clause gives an empty WhereClause, which selects every
                    // feature.
                    string where_QF = pParam.Value.GetAsText();

                    // Feature di errore
                    index_param = 3;
                    pParam = (IGPParameter)paramvalues.get_Element(index_param);
                    gpValue = m_GPUtilities.UnpackGPValue(pParam);
                    IFeatureClass errori = null;
                    IQueryFilter errorQueryFilter;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out errori, out errorQueryFilter);
                    if (errori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    // Classi originali per test cancellazioni
                    index_param = 4;
                    pParam = (IGPParameter)paramvalues.get_Element(index_param);
                    string percorsoClassiOriginali = pParam.Value.GetAsText();
                    // Checked up front, even when no external deletion will need the folder.
                    if (!Directory.Exists(percorsoClassiOriginali))
                    {
                        message.AddError(2, "Impossibile trovare il percorso delle classi originali.");
                        return;
                    }

                    // Clausola livello errore
                    index_param = 5;
                    pParam = (IGPParameter)paramvalues.get_Element(index_param);
                    string clausola_error_level = pParam.Value.GetAsText();

                    // AREA AGGIORNAMENTO
                    IFeature areaAggiornamento = null;
                    // The loop keeps whatever feature the cursor returns last, so with several
                    // zone features only one of them is used as the area.
                    foreach (IFeature f in zonaAggiornamento.SearchIter(null, false))
                    {
                        areaAggiornamento = f;
                    }
                    // With no zone feature the method warns and returns before the closing "false"
                    // and count messages are added, as the earlier early returns also do.
                    if (areaAggiornamento == null)
                    {
                        message.AddWarning("Nessuna zona di aggiornamento presente");
                        return;
                    }

                    // CLAUSOLA WHRER DI CARICAMENTO
                    queryFilter = new QueryFilterClass()
                    {
                        WhereClause = where_QF
                    };

                    string ty_e = string.Empty;
                    // recycling is false, so each feature is a separate object and its geometry
                    // can be kept in the error list.
                    foreach (IFeature f in featureClass.SearchIter(queryFilter, false))
                    {
                        // ty_e is fixed from the first feature only: its TY_E value, or the first
                        // three characters of the class name when the field is missing, so a class
                        // named EDIFICI gives "EDI".
                        if (ty_e == string.Empty)
                        {
                            int indexTYE = f.Fields.FindField("TY_E");
                            if (indexTYE == -1)
                                ty_e = ((IDataset)featureClass).Name.Substring(0, 3);
                            else
                                ty_e = string.Format("{0}", f.get_Value(f.Fields.FindField("TY_E")));
                        }

                        // Strict containment test; a feature that touches the zone border counts
                        // as outside and becomes an error.
                        bool containsFeature = CompletelyContains(areaAggiornamento.ShapeCopy as IPolygon, f.ShapeCopy);
                        if (!containsFeature)
                        {
                            string id_e_feature = string.Empty;
                            try
                            {
                                // If ID_E is missing, null or not a string, the cast throws and
                                // the error is recorded with an empty identifier.
                                id_e_feature = (string)f.get_Value(f.Fields.FindField("ID_E"));
                            }
                            catch(Exception)
                            {
                            }

                            string error_message = String.Concat("Feature modificata in ", ((IDataset)featureClass).Name, " fuori dalla zona di aggiornamento");
                            // Yields "1501" for a modified feature outside the zone.
                            string error_code = String.Concat(codeTool, "01");
                            conta++;
                            listaErrori.Add(new FeatureError(id_e_feature, ty_e, error_message , error_code, f.ShapeCopy));
                        }
                      
                    }

                    // Fallback for when the where clause matched nothing, because the deletion
                    // query below filters on ty_e; a class name shorter than three characters
                    // makes Substring throw, and the outer catch reports it.
                    if(ty_e == string.Empty)
                        ty_e = ((IDataset)featureClass).Name.Substring(0, 3);
                    
                    // Cancellazione fuori dalla zona di aggiornamento
                    // Carico la tabella dell'operazione
                    IDataset datasetClasse = featureClass as IDataset;
                    string nomeClasse = datasetClasse.Name;
                    IWorkspace p_Workspace = datasetClasse.Workspace;
                    IFeatureWorkspace pFeatureWorkspace = p_Workspace as IFeatureWorkspace;
                    // Throws if the table is absent from the input's workspace, which ends the run
                    // through the outer catch.
                    ITable pTable = pFeatureWorkspace.OpenTable(TABELLA_OPERAZIONI);
                    pFeatureWorkspace = null;
                    p_Workspace = null;
                    // Without the ESTERNA field the deletion check is skipped with a warning, but
                    // errors already found are still written.
                    if (pTable.FindField("ESTERNA") < 0)
                        message.AddWarning("Impossibile trovare il campo [ESTERNA] nella tabella delle operazioni, verifica sulle cancellazioni esterne saltata");
                    else
                    {
                        // Verifica delle cancellazioni fuori dalla zona di aggiornamento
                        IQueryFilter qfEsterna = new QueryFilterClass();
                        // Single quotes are doubled to keep the value a valid SQL literal, so O'X
                        // becomes O''X; both cases of the deletion action are matched.
                        qfEsterna.WhereClause = string.Format("TY_E = '{0}' AND ESTERNA = 1 AND (AZIONE ='C' OR AZIONE ='c')", ty_e.Replace("'", "''"));
                        // The shapefile workspace is opened only when at least one matching
                        // external deletion exists.
                        if (pTable.RowCount(qfEsterna) > 0)
                        {
                            IFeatureWorkspace workspaceOriginaleClassi = CaricaWorkspaceShapeOriginali(percorsoClassiOriginali);
                            int iIdTYE = pTable.FindField("TY_E");
                            int iIdID_E = pTable.FindField("ID_E");
                            int iIdClasse = pTable.FindField("CLASSE");
                            ICursor pCursor = pTable.Search(qfEsterna, false);
                            IRow row = pCursor.NextRow();
                            while (row != null)
                            {
                                string id_e = string.Format("{0}", row.get_Value(iIdID_E));
                                string tyMod = string.Format("{0}", row.get_Value(iIdTYE));
                                string classe = string.Format("{0}", row.get_Value(iIdClasse));
                                // The original data for class EDIFICI is looked up as the
                                // shapefile V_EDIFICI in the given folder; OpenFeatureClass throws
                                // if that shapefile is absent.
                                string classeOrig = String.Concat("V_", classe);

                                IFeatureClass fcOriginaleClasse = workspaceOriginaleClassi.OpenFeatureClass(classeOrig);   
                                IQueryFilter qfId_e = new QueryFilterClass();
                                qfId_e.WhereClause = string.Format("ID_E = '{0}'", id_e.Replace("'", "''"));
                                IFeatureCursor pFeatureCursorClasse = fcOriginaleClasse.Search(qfId_e, false);
                                // Only the first match is used, and the cursor is released right
                                // away so each row's shapefile search does not hold a file cursor
                                // open.
                                IFeature f_Classe = pFeatureCursorClasse.NextFeature();
                                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pFeatureCursorClasse);
                                pFeatureCursorClasse = null;
                                fcOriginaleClasse = null;
                                // A deleted feature that still exists in the original data is
                                // reported with its original geometry; a row with no match
                                // produces no error.
                                if (f_Classe != null)
                                {
                                    string error_message = String.Format("Feature cancellata in {0} fuori dalla zona di aggiornamento", classe);
                                    // Yields "1502" for a deletion outside the update zone.
                                    string error_code = String.Concat(codeTool, "02");
                                    conta++;
                                    listaErrori.Add(new FeatureError(id_e, ty_e, error_message, error_code, f_Classe.ShapeCopy));
                                }
                                f_Classe = null;
                                qfId_e = null;
                                row = pCursor.NextRow();
                            }
                            // Released explicitly because the cursor is a COM object holding a
                            // table lock until finalization.
                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pCursor);
                            pCursor = null;
                        }
                    }
                    pTable = null;

                    if (listaErrori.Count > 0)
                    {
                        // Writes all collected errors into the error feature class in one call,
                        // passing the optional error-level text unchanged.
                        UiUtils.InserisciFeatureErroreClassi(listaErrori, clausola_error_level, errori);
                    }
                }
                // Added in this order after every run that gets past validation or fails it: the
                // literal "false", then the error count.
                message.AddMessage("false");
                message.AddMessage(conta.ToString());
          }
            catch (Exception e)
            {
                // Any exception, such as a missing table or shapefile, is reported as error code 1
                // with its message appended.
                message.AddError(1, string.Concat("Impossibile avviare il tool\n", e.Message));
            }
        }

        /*
         * Funzione per il caricamento del workspace delle classi originali
         */ 
        private IFeatureWorkspace CaricaWorkspaceShapeOriginali(string percorsoClassiOriginali)
        {
            //Create file workspace
            Type t = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
            // The factory is created by reflection from its .NET type rather than with new.
            IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(t);
            // The window handle argument is 0, so no dialog parent is supplied; the folder itself
            // is the workspace and each shapefile is one feature class.
            IWorkspace workspace = workspaceFactory.OpenFromFile(percorsoClassiOriginali, 0);
            return workspace as IFeatureWorkspace;
        }

        /*
         * Funzione per il test di contenimento di una geometria all'interno di una seconda 
         */
        private bool CompletelyContains(IPolygon geometryArea, IGeometry geometryToTest)
        {
            // Boundary of the zone polygon, used to detect contact with its edge.
            IGeometry borderArea = ((ITopologicalOperator)geometryArea).Boundary;
            IRelationalOperator relOp = geometryArea as IRelationalOperator;
            IRelationalOperator relOpBorderArea = borderArea as IRelationalOperator;

            bool complete = false;
            // Contains alone still accepts a geometry that touches the border, so a line inside
            // the zone with one end on the edge passes Contains, fails Disjoint against the
            // boundary and yields false.
            if (relOp.Contains(geometryToTest) && relOpBorderArea.Disjoint(geometryToTest))
                complete = true;
            borderArea = null;
            relOp = null;
            relOpBorderArea = null;

            return complete;
        }

    }
}
