/*
 * Checks that the features of two feature classes appear in an N-M relation table, as a
 * geoprocessing tool run through the IGPFunction interface. Validate caches the parameter
 * definitions from ParameterInfo, and Execute relies on that cache when it revalidates and then
 * reads the parameters by position. Execute scans the whole relation table once and gathers the
 * distinct string values of the two key columns into two dictionaries. ControllaRelazione then
 * walks each selected feature class and records a FeatureError for every feature whose ID_E is
 * absent from the matching dictionary. The collected errors go to the error feature class in one
 * call, and the error count is reported as a message.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using System;
using System.Collections.Generic;

namespace LANRATEC.DBTopo.GPTools
{
    public class VerificaRelazioniComplesse : IGPFunction
    {
        /// <summary>
        /// Parameter definitions cached by the first Validate call. Execute passes this field to
        /// InternalValidate and never sets it, so Validate must have run on this instance before
        /// Execute.
        /// </summary>
        private IArray m_Parameters = null;
        private IGPUtilities m_GPUtilities = null;
        private string m_ToolName = "VerificaRelazioniComplesse";
        private string m_metadatafile = "Verifica_Relazioni_Complesse.xml";
        /// <summary>
        /// Prefix of the error code: ControllaRelazione appends "01", giving "0801" for every error
        /// this tool records.
        /// </summary>
        private string codeTool = "08";

        public VerificaRelazioniComplesse()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        #region IGPFunction Members
        public string Name
        {
            get { return m_ToolName; }
        }

        public string DisplayName
        {
            get { return "Controlla relazioni N-M"; }
        }

        /// <summary>
        /// Builds a fresh array on each read. Execute reads values by position, so this order is a
        /// contract: 0 and 1 are the two feature layers, 2 the relation table, 3 and 4 their where
        /// clauses, 5 and 6 the key column names, 7 the cardinality, 8 the error layer, 9 the error
        /// level and 10 the derived output. Reordering or inserting a parameter means changing
        /// every get_Element index in Execute.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray paramArray = new ArrayClass();

                IGPFeatureLayerType typeFL = new GPFeatureLayerTypeClass();
                IGPParameterEdit paramEdit = new GPParameterClass();
                paramEdit.DataType = typeFL;
                paramEdit.Value = new GPFeatureLayerClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Input Features Entita A";
                paramEdit.Name = "input_features_a";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                typeFL = new GPFeatureLayerTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typeFL;
                paramEdit.Value = new GPFeatureLayerClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Input Features Entita B";
                paramEdit.Name = "input_features_B";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                IGPTableViewType tableview = new GPTableViewTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = tableview;
                paramEdit.Value = new GPTableViewClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Input Tabella relazioni";
                paramEdit.Name = "input_table_relazionic";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                IGPDataType typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Clausola Where feature class A ";
                paramEdit.Name = "clausola_where_A";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                paramArray.Add(paramEdit);

                typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Clausola Where feature class B ";
                paramEdit.Name = "clausola_where_B";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                paramArray.Add(paramEdit);

                // Names a column of the relation table, not of feature class A: Execute checks it
                // with tableView.Fields.FindField and reads its values from the table rows.
                typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Campo chiave entita A ";
                paramEdit.Name = "chiave_ricerca_A";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Campo chiave Entita B ";
                paramEdit.Name = "chiave_ricerca_B";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                // Taken as text and parsed in Execute: 0 checks both sides, 2 only A, 1 only B and
                // 3 neither.
                typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Cardinalità relazione";
                paramEdit.Name = "relazione_cardinalita";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                typeFL = new GPFeatureLayerTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typeFL;
                paramEdit.Value = new GPFeatureLayerClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Input Features Error";
                paramEdit.Name = "input_features_error";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramArray.Add(paramEdit);

                typString = new GPStringTypeClass();
                paramEdit = new GPParameterClass();
                paramEdit.DataType = typString;
                paramEdit.Value = new GPStringClass();
                paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramEdit.DisplayName = "Livello errore ";
                paramEdit.Name = "clausola_error";
                paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                paramArray.Add(paramEdit);

                // Derived output at position 10; Execute does not read this position.
                IGPFeatureLayerType fc = new GPFeatureLayerTypeClass();
                IGPParameterEdit outpar = new GPParameterClass();
                outpar.DataType = fc;
                outpar.Value = new GPFeatureLayerClass();
                outpar.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outpar.DisplayName = "Output FeatureClassErrori";
                outpar.Name = "out_featureclasserrori";
                outpar.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                paramArray.Add(outpar);

                return paramArray;
            }
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get { return 6; }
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
            // We need a Fullly Qualified class name for this tool to be called using the Toolbox			
            get
            {
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        /// <summary>
        /// Runs the standard geoprocessing validation against the cached definitions and returns
        /// its messages whether or not they contain an error.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // Initialize parameters only on first call (not for each chained tool).
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            // Validations GEOprocessing
            IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage gpmessage = (IGPMessage)validateMsgs;

            if(gpmessage.IsError())
                return validateMsgs;

            return validateMsgs;
        }

        /// <summary>
        /// Stops with an error message and no count when any of the four datasets cannot be
        /// decoded. Other failures, such as a missing key column or a bad cardinality, throw and
        /// are reported by the outer catch with error code 1.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                int error = 0;
                // Validations GEOprocessing
                IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage gPMessage = (IGPMessage)validateMsgs;
                // When validation reports an error nothing is checked, but the closing messages
                // still report a count of 0.
                if (!gPMessage.IsError())
                {
                    // lettura parametri
                    Dictionary<string, string> relazionia = new Dictionary<string, string>();
                    // These hold the distinct key values found in the relation table, one set per
                    // side. Each value duplicates its key, and later code only calls ContainsKey.
                    Dictionary<string, string> relazionib = new Dictionary<string, string>();

                    // featureclass a
                    IGPParameter gpParam = ((IGPParameter)paramvalues.get_Element(0));
                    IGPValue gpValue = m_GPUtilities.UnpackGPValue(gpParam);
                    ESRI.ArcGIS.Geodatabase.IFeatureClass featureClassA;
                    ESRI.ArcGIS.Geodatabase.IQueryFilter queryFilterA;
                    // The layer's own filter in queryFilterA is not applied; ControllaRelazione
                    // queries the class with only the where_a parameter.
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureClassA, out queryFilterA);
                    if (featureClassA == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    // featureclass b
                    gpParam = ((IGPParameter)paramvalues.get_Element(1));
                    gpValue = m_GPUtilities.UnpackGPValue(gpParam);
                    ESRI.ArcGIS.Geodatabase.IFeatureClass featureClassB;
                    ESRI.ArcGIS.Geodatabase.IQueryFilter queryFilterB;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureClassB, out queryFilterB);
                    if (featureClassB == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    // tabella di relazione
                    gpParam = ((IGPParameter)paramvalues.get_Element(2));
                    gpValue = m_GPUtilities.UnpackGPValue(gpParam);
                    ESRI.ArcGIS.Geodatabase.ITable tableView;
                    ESRI.ArcGIS.Geodatabase.IQueryFilter queryFilterC;
                    // queryFilterC is not applied either: the scan below passes a null filter and
                    // reads every row of the table.
                    m_GPUtilities.DecodeTableView(gpValue, out tableView, out queryFilterC);
                    if (tableView == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    // clausola featureclass a
                    gpParam = ((IGPParameter)paramvalues.get_Element(3));
                    string where_a = gpParam.Value.GetAsText();
                    // clausola featureclass b
                    gpParam = ((IGPParameter)paramvalues.get_Element(4));
                    string where_b = gpParam.Value.GetAsText();
                    // campo chiave featureclass a
                    gpParam = ((IGPParameter)paramvalues.get_Element(5));
                    string chiave_rel_a = gpParam.Value.GetAsText();
                    // campo chiave featureclass b
                    gpParam = ((IGPParameter)paramvalues.get_Element(6));
                    string chiave_rel_b = gpParam.Value.GetAsText();

                    // verifico i campi 
                    int fieldIndexA = tableView.Fields.FindField(chiave_rel_a);
                    int fieldIndexB = tableView.Fields.FindField(chiave_rel_b);
                    if (fieldIndexA == -1 || fieldIndexB == -1)
                        throw new Exception("Campi di ricerca non presenti");

                    // cardinalità
                    gpParam = ((IGPParameter)paramvalues.get_Element(7));
                    int cardinalita;
                    // A non-numeric value or one above 3 aborts the run. For example, "2" parses
                    // to 2 and passes, while "x" fails TryParse.
                    bool cardinalitaValida = int.TryParse(gpParam.Value.GetAsText(), out cardinalita);
                    if (cardinalita > 3 || !cardinalitaValida)
                        throw new Exception("Valore cardinalità non corretto, inserire un valore compreso tra 0 e 3");

                    // feature di errore obbligatoria
                    gpParam = ((IGPParameter)paramvalues.get_Element(8));
                    gpValue = m_GPUtilities.UnpackGPValue(gpParam);
                    ESRI.ArcGIS.Geodatabase.IFeatureClass featureClass_errori;
                    ESRI.ArcGIS.Geodatabase.IQueryFilter queryFilter_errori;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureClass_errori, out queryFilter_errori);
                    if (featureClass_errori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    // clausola di errore
                    gpParam = ((IGPParameter)paramvalues.get_Element(9));
                    // Passed unchanged to UiUtils.InserisciFeatureErroreClassi together with the
                    // errors.
                    string clausola = gpParam.Value.GetAsText();

                    ICursor icu;
                    // A single pass over the relation table fills both dictionaries, so the later
                    // per-feature checks are dictionary lookups instead of table queries.
                    icu = tableView.Search(null, false);
                    try
                    {
                        IRow irow = icu.NextRow();
                        while(irow != null)
                        {
                            // Key values are read with "as string", so non-string key fields give
                            // null, and null keys are skipped.
                            string chiave_a = (irow.get_Value(irow.Fields.FindField(chiave_rel_a))) as string;
                            string chiave_b = (irow.get_Value(irow.Fields.FindField(chiave_rel_b))) as string;
                            // The ContainsKey test keeps Dictionary.Add from throwing when the
                            // same key occurs in several rows, as it does in an N-M table. For
                            // example, rows (A1,B1) and (A1,B2) add A1 once.
                            if (chiave_a != null && !relazionia.ContainsKey(chiave_a))
                                relazionia.Add(chiave_a, chiave_a);
                            if (chiave_b != null && !relazionib.ContainsKey(chiave_b))
                                relazionib.Add(chiave_b, chiave_b);

                            irow = icu.NextRow();
                        }
                    }
                    catch(Exception)
                    {

                    }
                    finally
                    {
                        // If a row read throws, the empty catch ends the scan and the checks use
                        // the keys gathered so far. The cursor is released here in either case.
                        if (icu != null)
                        {
                            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(icu);
                            icu = null;
                        }
                    }
                    GC.Collect();
                    List<FeatureError> listaErrori = new List<FeatureError>();
                    // Selects which sides are checked: cardinalita 0 runs both blocks, 2 runs only
                    // A against relazionia, 1 runs only B against relazionib, and 3 runs neither,
                    // so the count stays 0. Both calls append to the same listaErrori and add
                    // their counts to error.
                    if (cardinalita == 0 || cardinalita == 2)
                        error += ControllaRelazione(featureClassA, where_a, chiave_rel_a, listaErrori, relazionia, (tableView as IDataset).Name);
                    if (cardinalita == 0 || cardinalita == 1)
                        error +=  ControllaRelazione(featureClassB, where_b, chiave_rel_b, listaErrori, relazionib, (tableView as IDataset).Name);

                    // The error class is written only when at least one feature lacks a relation.
                    if (listaErrori.Count > 0)
                    {
                        UiUtils.InserisciFeatureErroreClassi(listaErrori, clausola, featureClass_errori);
                    }
                }

                // The first message is always the text "false" and the second the number of
                // missing relations, for example "3" when three features were flagged.
                message.AddMessage("false");
                message.AddMessage(error.ToString());
            }
            catch(Exception ex)
            {
                // Thrown exceptions, including those from the key column and cardinality checks,
                // end up here and are reported with error code 1. The count messages are then not
                // added.
                message.AddError(1, "Impossibile avviare il tool\n" + ex.Message);
            }

        }
        #endregion
        /// <summary>
        /// Queries _featureClass with _where and counts each feature whose ID_E value is not a key
        /// of _relazioni, appending one FeatureError per such feature to listaErrori. The returned
        /// count equals the number appended.
        /// </summary>
        private int ControllaRelazione(ESRI.ArcGIS.Geodatabase.IFeatureClass _featureClass, string _where, string _campoRicerca, List<FeatureError> listaErrori, Dictionary<string, string> _relazioni,string _nameTable)
        {
            int error = 0;
            ESRI.ArcGIS.Geodatabase.IQueryFilter filtrofeature = new ESRI.ArcGIS.Geodatabase.QueryFilterClass();
            filtrofeature.WhereClause = _where;
            // Feature fields are found by the fixed names TY_E and ID_E, not by the key column
            // names given as parameters.
            int indiceTipoEntita = _featureClass.Fields.FindField("TY_E");
            int indiceCodiceEntita = _featureClass.Fields.FindField("ID_E");

            foreach (ESRI.ArcGIS.Geodatabase.IFeature feature in _featureClass.SearchIter(filtrofeature, false))
            {
                // Null and non-string ID_E values become the empty string, which also keeps
                // ContainsKey from throwing on a null key. A feature with an empty code is flagged
                // unless an empty key was collected from the table.
                string codiceEntita = feature.get_Value(indiceCodiceEntita) as string;

                if (codiceEntita == null)
                    codiceEntita = string.Empty;

                bool contains = _relazioni.ContainsKey(codiceEntita);
                if (!contains)
                {
                    string tipoEntita = string.Empty;

                    // Without a TY_E field, the type is the first three characters of the key
                    // column name, so a name like "ABC_ID" gives "ABC". A name shorter than three
                    // characters makes Substring throw, which the outer catch in Execute reports.
                    if(indiceTipoEntita < 0)
                        tipoEntita = _campoRicerca.Substring(0, 3);
                    else
                        tipoEntita = feature.get_Value(indiceTipoEntita) as string ?? string.Empty;

                    string msgError = "Relazione obbligatoria N:M mancante nella tabella " + _nameTable;
                    string codiceErrore = codeTool + "01";

                    error++;

                    // Records the code, type, message, error code, the "W" value and a copy of the
                    // feature's shape, so the stored geometry does not share the feature's own
                    // shape object.
                    FeatureError err = new FeatureError(
                       codiceEntita,
                        tipoEntita,
                        msgError,
                        codiceErrore,
                        "W",
                        feature.ShapeCopy);

                    listaErrori.Add(err);
                }
            }
            return error;
        }
    }
}
