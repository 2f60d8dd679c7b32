/*
 * Checks a key relationship between a parent feature layer and a child table or feature layer, and
 * records each violation in an error feature layer. Execute reads the parameters by the positions
 * ParameterInfo gives them and loads the parent keys into a dictionary. It then tests each child
 * row that matches the optional where clause through ValutaRelazioneFiglio, which applies the rule
 * picked by the cardinality code. For some codes it also counts children per key and flags parents
 * with no child or with more than one. Found errors are collected as FeatureError objects, written
 * in one call at the end, and the count is returned as a message after "false".
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataManagementTools;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Keeps no run data in fields: each Execute call builds its own error list and dictionaries,
    /// while m_Parameters and m_GPUtilities are shared across calls on the same instance.
    /// </summary>
    public class VerificaRelazioniSemplici : IGPFunction
    {
        #region private members
        /// <summary>
        /// Set on the first Validate call and reused by the validation that Execute runs.
        /// </summary>
        private IArray m_Parameters;
        private IGPUtilities m_GPUtilities;
        /// <summary>
        /// Returned by Name and also used by FullName to look up the tool's name object, so both
        /// stay tied to this one value.
        /// </summary>
        private string m_ToolName = "VerificaRelazioniSemplici";
        private string m_metadatafile = "Verifica_Relazioni_Semplici.xml";
        /// <summary>
        /// Two-digit prefix of every error code this tool emits; each error appends a two-digit
        /// suffix, giving codes "0701" to "0706".
        /// </summary>
        private string codeTool = "07";
        #endregion

        public VerificaRelazioniSemplici()
        {
            // Created once per instance and used by Validate and Execute to validate, unpack and
            // decode the layer and table parameters.
            m_GPUtilities = new GPUtilitiesClass();
        }

        #region IGPFunction Members

        public string Name
        {
            get { return m_ToolName; }
        }

        public string DisplayName
        {
            get { return "Controlla relazioni 1-M"; }
        }

        public IArray ParameterInfo
        {
            #region get parameterinfo

            // Builds a new array on each read. The order of the Add calls fixes the indexes that
            // Execute reads with get_Element: 0 for the parent layer through 7 for the error
            // level, with the derived output at 8. Inserting or reordering a parameter means
            // changing those indexes too.
            get
            {
                IArray paramarray = new ArrayClass();

                IGPParameterEdit gpParameter = new GPParameterClass();

                gpParameter.DataType = new GPFeatureLayerTypeClass();
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Input Features Entita Padre";
                gpParameter.Name = "input_features_padre";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramarray.Add(gpParameter);

                // The child accepts either a table view or a feature layer; Execute tries
                // feature-layer decoding first and falls back to the table view.
                IGPCompositeDataType compositeDT = new GPCompositeDataTypeClass();
                IGPDataType dataTV = new GPTableViewTypeClass();
                IGPDataType dataFL = new GPFeatureLayerTypeClass();
                compositeDT.AddDataType(dataTV);
                compositeDT.AddDataType(dataFL);

                gpParameter = new GPParameterClass();
                gpParameter.DataType = compositeDT;
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Input Features Entita Figlio";
                gpParameter.Name = "input_features_figlio";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramarray.Add(gpParameter);

                // Optional where clause applied to the child rows in every child scan, including
                // the count used for the parent-side checks.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Clausola Where feature class Figlio ";
                gpParameter.Name = "clausola_where";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                paramarray.Add(gpParameter);

                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Campo chiave entita padre ";
                gpParameter.Name = "chiave_ricerca_padre";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramarray.Add(gpParameter);

                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Campo chiave Entita figlio ";
                gpParameter.Name = "chiave_ricerca_figlio";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramarray.Add(gpParameter);

                // Taken as text and parsed to an int in Execute, which rejects text that is not a
                // number and values above 7.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Cardinalità relazione";
                gpParameter.Name = "relazione_cardinalita";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramarray.Add(gpParameter);

                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPFeatureLayerTypeClass();
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Input Features Error";
                gpParameter.Name = "input_features_error";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                paramarray.Add(gpParameter);

                // Optional level, passed on together with the whole error list to
                // UiUtils.InserisciFeatureErroreClassi.
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPStringTypeClass();
                gpParameter.Value = new GPStringClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Livello errore ";
                gpParameter.Name = "clausola_error";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                paramarray.Add(gpParameter);

                // Derived output; Execute reads indexes 0 to 7 only and takes no value from this
                // one.
                IGPParameterEdit3 outFeatureClass = new GPParameterClass() as IGPParameterEdit3;
                outFeatureClass.DataType = new GPFeatureLayerTypeClass();
                outFeatureClass.Value = new GPFeatureLayerClass();
                outFeatureClass.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outFeatureClass.DisplayName = "Output FeatureClassErrori";
                outFeatureClass.Name = "out_featureclasserrori";
                outFeatureClass.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                paramarray.Add(outFeatureClass);


                return paramarray;
            }

            #endregion get parameterinfo
            }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get { return 4; }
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
                // Resolves the name object for m_ToolName through the function factory.
                IGPFunctionFactory pGPFunctionFactory = new ValidateFunctionFactory();
                return (IName)pGPFunctionFactory.GetFunctionName(m_ToolName);
            }
        }

        /// <summary>
        /// Delegates to InternalValidate against the cached parameter definitions; the error test
        /// changes nothing, since both branches return the same messages.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // ParameterInfo builds a fresh array on every read, so caching it here keeps one
            // definition set for this instance.
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            IGPMessage msg = (IGPMessage)validateMessages;
            if (msg.IsError())
                return validateMessages;

            return validateMessages;
        }

        /// <summary>
        /// Runs in fixed steps: decode and check the inputs, index the parents, check the children
        /// against them, optionally check the parents against child counts, then write the errors.
        /// Any exception thrown along the way, including the key-field and cardinality checks, ends
        /// as a single error message with code 1.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                // Counts every FeatureError added, so it equals errorList.Count; it is reported
                // even when validation fails, and then it stays 0.
                int errors = 0;
                //Check that the parameters are valid
                IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage msg = (IGPMessage)validateMessages;

                // When validation reports an error nothing is checked, yet the "false" and count
                // messages below are still added.
                if (!msg.IsError())
                {
                    List<FeatureError> errorList = new List<FeatureError>();
                    // Maps each parent key text to its type: the parent's TY_E value, or the first
                    // three characters of the parent dataset name when that field is missing.
                    Dictionary<string, string> _entitaPadre = new Dictionary<string, string>();
                    #region get parameters
                    IGPParameter parameter = (IGPParameter)paramvalues.get_Element(0);
                    IGPValue gpValue = m_GPUtilities.UnpackGPValue(parameter);

                    IFeatureClass padreFC = null;
                    IQueryFilter padreFilter;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out padreFC, out padreFilter);
                    // A missing parent class stops the run with error code 2, before the count
                    // messages are added.
                    if (padreFC == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset padre.");
                        return;
                    }
                    string padreName = ((IDataset)padreFC).Name;
                    parameter = (IGPParameter)paramvalues.get_Element(1);
                    gpValue = m_GPUtilities.UnpackGPValue(parameter);
                    IFeatureClass figliFC = null;
                    ITable figliTable = null;
                    IQueryFilter figliFilter;
                    string figliName = string.Empty;
                    // Any exception from decoding as a feature layer is swallowed, which leaves
                    // figliFC null so that the table-view decoding below is tried.
                    try
                    {
                        m_GPUtilities.DecodeFeatureLayer(gpValue, out figliFC, out figliFilter);
                    }
                    catch { }

                    if (figliFC != null)
                    {
                        // A feature class is also a table, so figliTable is set on both paths and
                        // the counting step below can scan it either way.
                        figliTable = figliFC as ITable;
                        figliName = ((IDataset)figliFC).Name;
                    }
                    else
                    {
                        m_GPUtilities.DecodeTableView(gpValue, out figliTable, out figliFilter);
                        if (figliTable == null)
                        {
                            message.AddError(2, "Impossibile aprire il dataset figlio.");
                            return;
                        }
                        figliName = ((IDataset)figliTable).Name;
                    }
                    parameter = (IGPParameter)paramvalues.get_Element(2);
                    string clausola_where = parameter.Value.GetAsText();

                    parameter = (IGPParameter)paramvalues.get_Element(3);
                    string chiave_ricerca_padre = parameter.Value.GetAsText();

                    parameter = (IGPParameter)paramvalues.get_Element(4);
                    string chiave_ricerca_figlio = parameter.Value.GetAsText();

                    int indexPadreKey = padreFC.FindField(chiave_ricerca_padre);
                    int indexFiglioKey = figliTable.FindField(chiave_ricerca_figlio);
                    // Missing key fields are raised as an exception and reported by the outer
                    // catch with code 1.
                    if (indexPadreKey == -1 || indexFiglioKey == -1) throw new Exception("Campi di ricerca non presenti");

                    parameter = (IGPParameter)paramvalues.get_Element(5);

                    int cardinalita;
                    // Example: "4" parses to 4 and passes. "abc" fails to parse and "8" is above
                    // 7, so both throw to the outer catch.
                    bool isValidInput = int.TryParse(parameter.Value.GetAsText(), out cardinalita);

                    if (cardinalita > 7 || !isValidInput) throw new Exception("Valore cardinalità non corretto, inserire un valore compreso tra 0 e 6");
                    parameter = (IGPParameter)paramvalues.get_Element(6);

                    gpValue = m_GPUtilities.UnpackGPValue(parameter);
                    IFeatureClass featureClassErrori;
                    IQueryFilter qFilter;
                    m_GPUtilities.DecodeFeatureLayer(gpValue, out featureClassErrori, out qFilter);
                    if (featureClassErrori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    parameter = (IGPParameter)paramvalues.get_Element(7);
                    // Optional; read as text and only passed on with the error list.
                    string livelloErrore = parameter.Value.GetAsText();

                    #endregion get parameters
                    string svalPadre = string.Empty;
                    string tyEPadre = string.Empty;
                    // Same index as indexPadreKey; the variable is reused later to hold the child
                    // key index as well.
                    int padreFieldIdx = padreFC.FindField(chiave_ricerca_padre);
                    int tyEPadreIdx = padreFC.FindField("TY_E");
                    // Without a TY_E field every parent gets the same type, taken from the dataset
                    // name. A name shorter than three characters makes Substring throw, and the
                    // run ends through the outer catch.
                    if (tyEPadreIdx == -1)
                        tyEPadre = padreName.Substring(0, 3);

                    //creo elenco entità padre
                    foreach (IFeature f in padreFC.SearchIter(null, false))
                    {
                        try
                        {
                            // A DBNull value becomes an empty-string key. Add throws on a key
                            // already present, so a duplicate key keeps the type of the first
                            // feature read, and the catch skips the later ones.
                            svalPadre = f.Value[padreFieldIdx].ToString();
                            if (tyEPadreIdx >= 0)
                                tyEPadre = f.Value[tyEPadreIdx].ToString();
                            _entitaPadre.Add(svalPadre, tyEPadre);

                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }

                    //itera entita figli, cerca il valore del campo chiave ricerca nell'elenco entita padre
                    qFilter = new QueryFilterClass() { WhereClause = clausola_where };
                    // The child scan splits by kind. Table rows give errors without geometry and
                    // code suffix 01; features give errors with a copy of their shape and suffix
                    // 02.
                    if (figliFC == null)
                    {
                        // ID_E identifies the faulty child when present; otherwise the child key
                        // index is used, so the key value itself becomes the error's identifier.
                        padreFieldIdx = figliTable.FindField(chiave_ricerca_figlio);
                        int idEFiglioIdx = figliTable.FindField("ID_E");
                        if (idEFiglioIdx == -1) idEFiglioIdx = padreFieldIdx;
                        int tyEFiglioIdx = figliTable.Fields.FindField("TY_E");


                        foreach (IRow row in figliTable.SearchIter(qFilter, false))
                        {
                            ///entità figlie
                            svalPadre = row.Value[padreFieldIdx].ToString();
                            // A false result means the child's key breaks the chosen rule. For
                            // example, with cardinality 0, a child keyed "12" and no parent keyed
                            // "12" gives error "0701".
                            if (!ValutaRelazioneFiglio(cardinalita, _entitaPadre, svalPadre))
                            {
                                //errore
                                string idErrFiglio = string.Empty;
                                string tyErrFiglio = string.Empty;
                                try
                                {
                                    // With no TY_E in the child, the type falls back to tyEPadre,
                                    // which holds the type of the last parent read above, or the
                                    // name prefix. An exception here leaves the id or type empty,
                                    // and the error is still recorded.
                                    idErrFiglio = row.Value[idEFiglioIdx].ToString();

                                    if (tyEFiglioIdx == -1)
                                        tyErrFiglio = tyEPadre;
                                    else
                                        tyErrFiglio = row.Value[tyEFiglioIdx].ToString();
                                }
                                catch (Exception)
                                {

                                }

                                string errore = string.Format("L'entità '{0}' riferita in {1}.{2} non è stata trovata in {3}", svalPadre, figliName, chiave_ricerca_figlio, padreName);
                                // "07" + "01" gives "0701".
                                string codErrore = this.codeTool + "01";
                                errors++;
                                errorList.Add(new FeatureError(idErrFiglio, tyErrFiglio, errore, codErrore));
                                continue;
                            }
                        }
                    }
                    else
                    {
                        padreFieldIdx = figliFC.FindField(chiave_ricerca_figlio);
                        int idEFiglioIdx = figliFC.FindField("ID_E");
                        if (idEFiglioIdx == -1) idEFiglioIdx = padreFieldIdx;
                        int tyEFiglioIdx = figliFC.Fields.FindField("TY_E");

                        // iterazione fc
                        foreach (IFeature f in figliFC.SearchIter(qFilter, false))
                        {
                            // Same test as the table branch; a failing feature is recorded under
                            // code "0702".
                            svalPadre = f.Value[padreFieldIdx].ToString();
                            if (!ValutaRelazioneFiglio(cardinalita, _entitaPadre, svalPadre))
                            {
                                //errore
                                string idErrFiglio = string.Empty;
                                string tyErrFiglio = string.Empty;
                                try
                                {
                                    idErrFiglio = f.Value[idEFiglioIdx].ToString();
                                    if (tyEFiglioIdx == -1)
                                        tyErrFiglio = tyEPadre;
                                    else
                                        tyErrFiglio = f.Value[tyEFiglioIdx].ToString();
                                }
                                catch (Exception)
                                {

                                }
                                string errore = string.Format("L'entità '{0}' riferita in {1}.{2} non è stata trovata in {3}", svalPadre, figliName, chiave_ricerca_figlio, padreName);
                                string codErrore = this.codeTool + "02";
                                errors++;
                                // ShapeCopy gives the error its own geometry instance rather than
                                // the child feature's shape object.
                                errorList.Add(new FeatureError(idErrFiglio, tyErrFiglio, errore, codErrore, f.ShapeCopy));
                                continue;
                            }
                        }
                    }
                    ///cardinalita 0,2,4,7 verifica che ciascuna entità padre sia presente almeno una volta nelle entità figlie
                    ///cardinalita 1,4,6,7: verifica che ciascuna entità padre sia presente una sola volta nelle entità figlie
                    if (cardinalita == 0 || cardinalita == 2 || cardinalita == 4 || cardinalita == 7
                        || cardinalita == 1 || cardinalita == 6)
                    {
                        // Counts child rows per key, with the same where clause, for cardinalities
                        // 0, 1, 2, 4, 6 and 7; codes 3 and 5 skip the parent-side checks. Blank
                        // keys are not counted, and rows whose key cannot be read are skipped.
                        Dictionary<string, int> _figliCount = new Dictionary<string, int>();
                        padreFieldIdx = figliTable.FindField(chiave_ricerca_figlio);
                        foreach (IRow figlioRow in figliTable.SearchIter(qFilter, false))
                        {
                            try
                            {
                                svalPadre = figlioRow.Value[padreFieldIdx].ToString();
                                if (!string.IsNullOrEmpty(svalPadre.Trim()))
                                {
                                    int i = 0;
                                    // TryGetValue leaves i at 0 for a new key, so the first row
                                    // stores 1 and each later row with the same key adds one.
                                    _figliCount.TryGetValue(svalPadre, out i);
                                    _figliCount[svalPadre] = ++i;
                                }
                            }
                            catch (Exception)
                            {

                                continue;
                            }
                        }

                        // Recomputed because padreFieldIdx was reused for the child key; tyEPadre
                        // is reset to the name prefix when the parent has no TY_E.
                        padreFieldIdx = padreFC.FindField(chiave_ricerca_padre);
                        tyEPadreIdx = padreFC.FindField("TY_E");
                        if (tyEPadreIdx == -1)
                            tyEPadre = padreName.Substring(0, 3);

                        // Unlike the first parent scan, this loop has no try, so a failure reading
                        // a key ends the run through the outer catch. Parents with duplicate keys
                        // are each checked against the same count.
                        foreach (IFeature feat in padreFC.SearchIter(null, false))
                        {
                            svalPadre = feat.Value[padreFieldIdx].ToString();
                            if (tyEPadreIdx >= 0)
                                tyEPadre = feat.Value[tyEPadreIdx].ToString();

                            //ci deve essere almeno un figlio per M=0,2,4,7
                            int figlioCount = 0;
                            _figliCount.TryGetValue(svalPadre, out figlioCount);
                            string errore = string.Empty;
                            string codErrore = string.Empty;

                            // Example: with cardinality 2, a parent keyed "A" with no matching
                            // child gives a missing-child error with suffix 03 for a table child,
                            // or 04 for a feature-class child.
                            if (figlioCount == 0 && (cardinalita == 0 || cardinalita == 2 || cardinalita == 4 || cardinalita == 7))
                            {
                                errore = string.Format("L'entità in {0} deve avere almeno un elemento dipendente in {1}", padreName, figliName);
                                if (figliFC == null)
                                    codErrore = this.codeTool + "03";
                                else codErrore = this.codeTool + "04";
                                errors++;
                                // Severity "E" is given only when the child dataset is named
                                // ISTANZA_FONTE_AS, otherwise "W". The error's id is the parent
                                // key, with the parent's shape.
                                string eType = figliName == "ISTANZA_FONTE_AS" ? "E" : "W";
                                errorList.Add(new FeatureError(svalPadre, tyEPadre, errore, codErrore, eType, feat.ShapeCopy));
                                continue;
                            }
                            //verifica cardinalità 1,4,6,7: verifica che ciascuna entità padre sia presente una sola volta nelle entità figlie
                            if (figlioCount > 1 && (cardinalita == 4 || cardinalita == 7 || cardinalita == 1 || cardinalita == 6))
                            {
                                // Reached only when the parent has at least one child. For
                                // cardinalities 1, 4, 6 and 7, a count above one, such as three
                                // children keyed "A" with cardinality 6, gives suffix 05 for a
                                // table child or 06 for a feature-class child. For 4 and 7 a
                                // parent gets at most one of the two errors, because a match skips
                                // to the next parent.
                                errore = string.Format("L'entità in {0} deve avere un solo elemento dipendente in {1}", padreName, figliName);
                                if (figliFC == null)
                                    codErrore = this.codeTool + "05";
                                else codErrore = this.codeTool + "06";
                                errors++;
                                errorList.Add(new FeatureError(svalPadre, tyEPadre, errore, codErrore, feat.ShapeCopy));
                                continue;
                            }



                        }

                    }
                    // Errors are written only when something was found, into featureClassErrori,
                    // with livelloErrore as the level of each error that has none of its own.
                    if (errorList.Count > 0)
                    {
                        UiUtils.InserisciFeatureErroreClassi(errorList, livelloErrore, featureClassErrori);
                    }

                }
                // The run ends with these two messages, "false" and the error count, unless an
                // early return or an exception came first.
                message.AddMessage("false");
                message.AddMessage(errors.ToString());
            }
            catch (Exception ex)
            {
                // Error code 1 with the exception text covers bad key fields, a bad cardinality
                // and any failure while reading or writing.
                message.AddError(1, "Impossibile avviare il tool\n" + ex.Message);
            }
        }

        /// <summary>
        /// Returns whether a child's key satisfies the cardinality rule against the parent keys.
        /// Cardinality 7 accepts everything; 0, 1, 4 and 5 require the key in the dictionary; 2, 3
        /// and 6 accept a blank key and otherwise require it. Any other value, such as a negative
        /// one, returns false.
        /// </summary>
        private bool ValutaRelazioneFiglio(int cardinalita, Dictionary<string, string> _entitaPadre, string idInFiglio)
        {
            /// Cardinalità
            /// 0 (X..1) tutti gli id del fc figlio devono essere contenuti nel fc padre
            /// 7 (X..X) nessun vincolo
            /// 1 (X..M) tutti gli id del fc figlio devono essere contenuti nel fc padre e gli id padre non contenuti nel fc figlio non generano errore
            /// 2 (1..1) tutti gli id del fc figlio devono essere contenuti nel fc padre
            /// 3 (1..X) tutti gli id del fc figlio devono essere contenuti nel fc padre
            /// 4 (1..M) tutti gli id del fc figlio devono essere contenuti nel fc padre
            /// 5 (M..X) tutti gli id del fc figlio devono essere contenuti nel fc padre
            /// 6 (M..M) tutti gli id del fc figlio devono essere contenuti nel fc padre

            ///cardinalita 0,1,4,5 verifica che il valore sia contenuto
            ///cardinalita 2,3,6 verifica che il valore sia contenuto, il valore vuoto è ammesso

            if (cardinalita == 7) return true;
            bool isIdFound = false;
            string _eType = string.Empty;
            // A null key is treated as empty. For 0, 1, 4 and 5 an empty key passes only if some
            // parent had an empty key. The lookup uses the untrimmed text, so "12 " does not match
            // a parent keyed "12".
            if (idInFiglio == null) idInFiglio = string.Empty;
            if (cardinalita == 0 || cardinalita == 1 || cardinalita == 4 || cardinalita == 5)
                isIdFound = _entitaPadre.TryGetValue(idInFiglio, out _eType);

            if (cardinalita == 2 || cardinalita == 3 || cardinalita == 6)
            {
                // Example: with cardinality 3, a key of "  " trims to empty and passes, while "12"
                // passes only if a parent keyed "12" exists. The two blocks share a condition but
                // split on blankness, so just one of them decides the result.
                if (idInFiglio.Trim().Equals(string.Empty)) isIdFound = true;
            }
            if (cardinalita == 2 || cardinalita == 3 || cardinalita == 6)
            {
                if (!idInFiglio.Trim().Equals(string.Empty))
                    isIdFound = _entitaPadre.TryGetValue(idInFiglio, out _eType);
            }

            return isIdFound;
        }
        #endregion


    }
}
