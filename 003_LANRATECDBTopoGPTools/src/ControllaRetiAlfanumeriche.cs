/*
 * Checks the consistency of a network of arcs (lines) and vertices (points) held in two feature
 * classes, and writes one error feature per problem into a third. Execute reads its parameters by
 * the positions ParameterInfo declares. It indexes vertices by their ID_E value, then indexes
 * every arc under the vertex ids held in its From and To fields. Arcs passing the optional where
 * clause are checked for empty fields, missing vertices and endpoints that do not coincide with
 * their vertices. Every vertex is then checked against the arcs naming it, or reported when none
 * do, and the collected errors go to UiUtils.InserisciFeatureErroreClassi.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using System;
using System.Collections.Generic;


namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Geoprocessing function whose parameter definitions are cached by Validate and reused by
    /// Execute when it revalidates.
    /// </summary>
    public class ControllaRetiAlfanumeriche : IGPFunction
    {
        /// <summary>
        /// Filled only inside Validate, on its first call, and passed by Execute to
        /// InternalValidate.
        /// </summary>
        IArray m_Parameters;
        IGPUtilities m_GPUtilities;
        /// <summary>
        /// FullName asks the function factory for the name registered under this value.
        /// </summary>
        string m_ToolName = "ControllaRetiAlfanumeriche";
        string m_metadatafile = "Controlla_reti_alfanumeriche.xml";
       /// <summary>
       /// Prefix of every error code; two digits are appended, so codes run from 1201 to 1208.
       /// </summary>
       private string codeTool = "12";
        public ControllaRetiAlfanumeriche()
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
                return "Controlla reti alfanumeriche";
            }
        }

        /// <summary>
        /// Builds a fresh array on each read. Execute reads values by position, so this order is
        /// the contract: arcs layer, vertices layer, arcs where clause, From field name, To field
        /// name, error layer, error-level text, derived output.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {

                IArray parameterArr = new ArrayClass();
                //0
                IGPParameterEdit parameter = new GPParameterClass();
                parameter.DataType = new GPFeatureLayerTypeClass();
                parameter.Value = new GPFeatureLayerClass();
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Input Features Archi";
                parameter.Name = "input_features_archi";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameterArr.Add(parameter);

                //1
                parameter = new GPParameterClass();
                parameter.DataType = new GPFeatureLayerTypeClass();
                parameter.Value = new GPFeatureLayerClass();
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Input Features Vertici";
                parameter.Name = "input_features_vertici";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameterArr.Add(parameter);

                //2

                parameter = new GPParameterClass();
                parameter.DataType = new GPStringTypeClass();
                parameter.Value = new GPStringClass();
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Clausola Where feature class Archi ";
                parameter.Name = "clausola_where";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameterArr.Add(parameter);

                //3
                parameter = new GPParameterClass();
                parameter.DataType = new GPStringTypeClass();
                parameter.Value = new GPStringClass();
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Nome campo vertice From";
                parameter.Name = "chiave_ricerca_from";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameterArr.Add(parameter);

                //4
                parameter = new GPParameterClass();
                parameter.DataType = new GPStringTypeClass();
                parameter.Value = new GPStringClass();
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Nome campo vertice To";
                parameter.Name = "chiave_ricerca_to";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameterArr.Add(parameter);

                //5
                // features di output 
                parameter = new GPParameterClass();
                parameter.DataType = new GPFeatureLayerTypeClass();
                parameter.Value = new GPFeatureLayerClass();
                // The error layer is an input even though errors are added to it; the tool writes
                // into this existing class.
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Input Features Error";
                parameter.Name = "input_features_error";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameterArr.Add(parameter);

                //6

                parameter = new GPParameterClass();
                parameter.DataType = new GPStringTypeClass();
                parameter.Value = new GPStringClass();
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Livello errore ";
                parameter.Name = "clausola_error";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameterArr.Add(parameter);

                //7

                IGPParameterEdit parameter2 = new GPParameterClass();
                // Derived output at index 7; Execute reads only indexes 0 to 6.
                parameter2.DataType = new GPFeatureLayerTypeClass();
                parameter2.Value = new GPFeatureLayerClass();
                parameter2.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                parameter2.DisplayName = "Output FeatureClassErrori";
                parameter2.Name = "out_featureclasserrori";
                parameter2.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
             
                parameterArr.Add(parameter2);

                return parameterArr;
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
                return 10;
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
            get {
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
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                // The result depends on ValidateFunctionFactory recognising m_ToolName.
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // Cache the definitions once so later calls reuse the same array.
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            // use the GPUtiltites function that do some basic checking based on Parameter Information in toolbox
            IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
            // Both branches return the same messages, so the host sees whatever InternalValidate
            // produced.
            IGPMessage message = (IGPMessage)validateMsgs;
            if (message.IsError())
            {
                return validateMsgs;
            }
           
            return validateMsgs;
        }
        
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            
                               
            // An exception not caught inside, such as a failed shape cast in the arc check, ends
            // the run with error code 1 and the exception text.
            try {

                // Incremented once per error added to listErrori, so it equals the list's count at
                // the end; it stays 0 when validation fails.
                int nFeatureCatturati = 0;
                // Revalidates without updating values. If this reports an error, every check is
                // skipped and only the two closing messages are added.
                IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage message3 = (IGPMessage)validateMsgs;
                if (!message3.IsError())
                {


                    List<FeatureError> listErrori = new List<FeatureError>();
                    //params

                    IGPParameter param0 = (IGPParameter)paramvalues.get_Element(0);
                    IGPValue gpvalue = m_GPUtilities.UnpackGPValue(param0);
                    IFeatureClass featureArchi;
                    IQueryFilter queryArchi;
                    // DecodeFeatureLayer yields the feature class behind the layer, and every
                    // later search runs on that class.
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out featureArchi, out queryArchi);
                    if (featureArchi == null) {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    
                    param0 = (IGPParameter)paramvalues.get_Element(1);
                    gpvalue = m_GPUtilities.UnpackGPValue(param0);
                    IFeatureClass featureVertici;
                    IQueryFilter queryVertici;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out featureVertici, out queryVertici);
                    if (featureVertici == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }
                    param0 = (IGPParameter)paramvalues.get_Element(2);
                    // This where clause limits only the arc check, not the indexing of arcs.
                    string clausolaWhereArchi = param0.Value.GetAsText();
                    param0 = (IGPParameter)paramvalues.get_Element(3);
                    string chiave_ricerca_from = param0.Value.GetAsText();
                    param0 = (IGPParameter)paramvalues.get_Element(4);
                    string chiave_ricerca_to = param0.Value.GetAsText();

                    int indexCampoFrom = featureArchi.Fields.FindField(chiave_ricerca_from);
                    int indexCampoTo = featureArchi.Fields.FindField(chiave_ricerca_to);

                    // Checked once here so the FindField calls inside the loops never return -1,
                    // since they use the same names on the same class.
                    if (indexCampoFrom == -1 || indexCampoTo == -1) 
                        throw new Exception("Campi di ricerca non presenti");

                    param0 = (IGPParameter)paramvalues.get_Element(5);
                    gpvalue = m_GPUtilities.UnpackGPValue(param0);
                    IFeatureClass featureErrori;
                    IQueryFilter queryOutputFeatureClass3;
                    m_GPUtilities.DecodeFeatureLayer(gpvalue, out featureErrori, out queryOutputFeatureClass3);
                    if (featureErrori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    param0 = (IGPParameter)paramvalues.get_Element(6);
                    // Passed unchanged to UiUtils.InserisciFeatureErroreClassi together with the
                    // error list.
                    string clausola_error = param0.Value.GetAsText();

                    //fine params
                    IQueryFilter queryArchiPrm = new QueryFilterClass();
                    queryArchiPrm.WhereClause = clausolaWhereArchi;

                    // Maps a vertex id (ID_E) to its vertex feature; for a repeated id, the first
                    // vertex read is the one kept.
                    Dictionary<string, IFeature> dizionarioVertici = new Dictionary<string, IFeature>();
                    //Dizionario di vertici: id vertice, Lista(Feature Archi Associati)
                    Dictionary<string, List<IFeature>> dizionarioVerticeArchi = new Dictionary<string, List<IFeature>>();

                    /*FEATURE VERTICI*/
                    foreach (IFeature featureVertice in featureVertici.SearchIter(null, false))
                    {
                        try
                        {
                            // Add throws on a duplicate id, and the cast or Add throws on a null
                            // or non-string value. The empty catch drops that vertex, so arcs
                            // naming a dropped vertex later fall into the 1205 case.
                            dizionarioVertici.Add((string)featureVertice.get_Value(featureVertice.Fields.FindField("ID_E")), featureVertice);
                        }
                        catch (Exception ex) { 
                        }

                    }
                    
                    /*ESISTENZA VERTICI NELLA FEATURE ARCHI*/
                    foreach (IFeature featureArco in featureArchi.SearchIter(null, false))
                    {

                        try
                        {
                            // Every arc is indexed under both its From and its To id, not only
                            // arcs passing the where clause. Non-string values become null through
                            // as and are skipped by InsertDizionarioVerticeArchi.
                            int indexFrom = featureArco.Fields.FindField(chiave_ricerca_from);
                            string id_e_from = featureArco.get_Value(indexFrom) as string;

                            int indexTo = featureArco.Fields.FindField(chiave_ricerca_to);
                            string id_e_to = featureArco.get_Value(indexTo) as string;

                            // Example: arc A with From V1 and To V2 gives V1 → [A] and V2 → [A].
                            // An arc whose From and To hold the same id is listed twice under that
                            // id.
                            InsertDizionarioVerticeArchi(id_e_from, featureArco, dizionarioVerticeArchi);
                            InsertDizionarioVerticeArchi(id_e_to, featureArco, dizionarioVerticeArchi);
                        }
                        catch (Exception ex) { 
                        }
                    }

                    /* VERIFICA SOVRAPPOSIZIONE VERTICE ARCO */
                    foreach (IFeature featureArco in featureArchi.SearchIter(queryArchiPrm, false))
                    {
                        // No per-feature catch here: a failure in this loop ends the whole run
                        // through the outer catch.
                        int indexFrom = featureArco.Fields.FindField(chiave_ricerca_from);
                        string id_e_from = featureArco.get_Value(indexFrom) as string;

                        int indexTo = featureArco.Fields.FindField(chiave_ricerca_to);
                        string id_e_to = featureArco.get_Value(indexTo) as string;

                        bool aggiungi = false;
                        string message_error = String.Empty;
                        string code = String.Empty;

                        

                        // An arc keeps at most one error, tested in this order: empty From (1201),
                        // empty To (1202), then the vertex checks. An id made only of spaces
                        // counts as empty.
                        if (id_e_from == null || id_e_from.Trim().Equals(String.Empty))
                        {
                            aggiungi = true;
                            code =  codeTool + "01";
                            message_error = "Campo From non valorizzato";
                        }
                        else if (id_e_to == null || id_e_to.Trim().Equals(String.Empty))
                        {
                            aggiungi = true;
                            code = codeTool+"02";
                            message_error = "Campo To non valorizzato";
                        }
                        else
                        {
                            IFeature featureVerticeFrom;
                            IFeature featureVerticeTo;

                            // Ids are looked up exactly as stored, without trimming, so " V1" does
                            // not find vertex "V1" and yields 1205.
                            if (dizionarioVertici.TryGetValue(id_e_from, out featureVerticeFrom) && dizionarioVertici.TryGetValue(id_e_to, out featureVerticeTo))
                            {
                                // Compare returning 0 means the points coincide. Direction is not
                                // enforced: the From vertex may sit on either end of the line, and
                                // likewise the To vertex.
                                int compare = ((IPolyline)featureArco.Shape).FromPoint.Compare((IPoint)featureVerticeFrom.Shape);
                                int compare2 = ((IPolyline)featureArco.Shape).FromPoint.Compare((IPoint)featureVerticeTo.Shape);
                                int compare3 = ((IPolyline)featureArco.Shape).ToPoint.Compare((IPoint)featureVerticeTo.Shape);
                                int compare4 = ((IPolyline)featureArco.Shape).ToPoint.Compare((IPoint)featureVerticeFrom.Shape);

                                // Example: a line from (0,0) to (10,0) with its From vertex at
                                // (5,0) gets two nonzero comparisons, so it is reported as 1203.
                                if (compare != 0 && compare2 != 0)
                                {
                                    aggiungi = true;
                                    code = codeTool + "03";
                                    message_error = "Vertice From non corrispondente all'estremo dell'asta";
                                }
                                // When both tests fail, this assignment overwrites 1203 with 1204,
                                // so one arc still yields a single error.
                                if (compare3 != 0 && compare4 != 0)
                                {
                                    aggiungi = true;
                                    code = codeTool + "04";
                                    message_error = "Vertice To non corrispondente all'estremo dell'asta";
                                }
                            }
                            else
                            {
                                // Reached when either id has no entry in the vertex index,
                                // including vertices dropped there for duplicate or invalid ids.
                                aggiungi = true;
                                code = codeTool + "05";
                                message_error = "Uno dei vertici dell'arco non è presente";
                            }
                        }
                        if (aggiungi)
                        {
                            // Id and type stay empty if reading ID_E or TY_E throws. A failure on
                            // TY_E alone leaves the id filled and the type empty.
                            string idArc = String.Empty;
                            string tyArc = String.Empty;
                            try
                            {
                                idArc = (string)featureArco.get_Value(featureArco.Fields.FindField("ID_E"));
                                tyArc = (string)featureArco.get_Value(featureArco.Fields.FindField("TY_E"));

                            }
                            catch (Exception ex) { 
                            }
                            nFeatureCatturati++;
                            // ShapeCopy gives the error record its own copy of the arc geometry.
                            listErrori.Add(new FeatureError(idArc, tyArc, message_error, code, featureArco.ShapeCopy));

                            
                        }
                    }

                    /*VERIFICA PRESENZA VERTICE IN ARCHI ASSOCIATI*/
                    foreach (IFeature featureVertice in featureVertici.SearchIter(null, false))
                    {
                        // A null or non-string ID_E gives null, and such a node is named by no
                        // line.
                        string id_e_vert = featureVertice.get_Value(featureVertice.Fields.FindField("ID_E")) as string;

                        bool aggiungi = false;
                        String message_error = String.Empty;
                        string code = String.Empty;
                        

                        // A vertex with no entry here is named by no arc at all and falls through
                        // to the 1208 report.
                        if (id_e_vert != null && dizionarioVerticeArchi.ContainsKey(id_e_vert))
                        {
                            List<IFeature> archiAssociati = null;
                            dizionarioVerticeArchi.TryGetValue(id_e_vert, out archiAssociati);

                            // Each listed arc named this vertex in its From or To field, so one
                            // branch below always matches and sets aggiungi, whether or not the
                            // geometry agrees.
                            foreach (IFeature featDaCong in archiAssociati)
                            {
                                int indexFrom = featDaCong.Fields.FindField(chiave_ricerca_from);
                                string id_v_from = featDaCong.get_Value(indexFrom) as string;

                                int indexTo = featDaCong.Fields.FindField(chiave_ricerca_to);
                                string id_v_to = featDaCong.get_Value(indexTo) as string;
                                if (id_v_to != null || id_v_from != null)
                                {
                                    // An arc naming the vertex in both fields takes only this To
                                    // branch for each of its listings.
                                    if (id_e_vert.Equals(id_v_to))
                                    {
                                        aggiungi = true;
                                        // As in the arc check, either end of the line may match.
                                        // One error is added for each associated arc that fails,
                                        // so a single vertex can produce several errors.
                                        int compare = ((IPolyline)featDaCong.Shape).ToPoint.Compare((IPoint)featureVertice.Shape);
                                        int compare2 = ((IPolyline)featDaCong.Shape).FromPoint.Compare((IPoint)featureVertice.Shape);
                                        if (compare != 0 && compare2 != 0)
                                        {

                                            string idVert = String.Empty;
                                            string tyVert = String.Empty;
                                            try
                                            {
                                                idVert = (string)featureVertice.get_Value(featureVertice.Fields.FindField("ID_E"));
                                                tyVert = (string)featureVertice.get_Value(featureVertice.Fields.FindField("TY_E"));
                                            }
                                            catch (Exception ex) { 
                                            }

                                            // Code 1206 is for a vertex named as To; 1207 below is
                                            // for one named as From.
                                            string code1 = codeTool + "06";
                                            message_error = "Vertice To non coincidente con l'estremo dell'arco associato";
                                            
                                            nFeatureCatturati++;
                                            listErrori.Add(new FeatureError(idVert, tyVert, message_error, code1, featureVertice.ShapeCopy));

                                        }

                                    }
                                    else if (id_e_vert.Equals(id_v_from))
                                    {
                                        aggiungi = true;
                                        int compare = ((IPolyline)featDaCong.Shape).FromPoint.Compare((IPoint)featureVertice.Shape);
                                        int compare2 = ((IPolyline)featDaCong.Shape).ToPoint.Compare((IPoint)featureVertice.Shape);
                                        if (compare != 0 && compare2 != 0)
                                        {

                                            string idVert = String.Empty;
                                            string tyVert = String.Empty;
                                            try
                                            {
                                                idVert = (string)featureVertice.get_Value(featureVertice.Fields.FindField("ID_E"));
                                                tyVert = (string)featureVertice.get_Value(featureVertice.Fields.FindField("TY_E"));

                                            }
                                            catch (Exception ex) { 
                                            }

                                            string code1 = codeTool + "07";
                                            message_error = "Vertice From non coincidente con l'estremo dell'arco associato";
                                            nFeatureCatturati++;
                                            listErrori.Add(new FeatureError(idVert, tyVert, message_error, code1, featureVertice.ShapeCopy));
                                        }
                                    }
                                }
                            }

                        }
                        // aggiungi turns true once any arc names the vertex, even when its
                        // endpoints disagree. So 1208 goes only to vertices absent from the arc
                        // index, including those whose ID_E is null or not a string.
                        if (!aggiungi)
                        {
                            string idVert = String.Empty;
                            string tyVert = String.Empty;
                            try
                            {
                                idVert = (string)featureVertice.get_Value(featureVertice.Fields.FindField("ID_E"));
                                tyVert = (string)featureVertice.get_Value(featureVertice.Fields.FindField("TY_E"));

                            }
                            catch (Exception ex) {
                            }

                            string code1 = codeTool + "08";
                            message_error = "Il vertice non è associato a nessun arco";

                            nFeatureCatturati++;
                            listErrori.Add(new FeatureError(idVert, tyVert, message_error, code1, featureVertice.ShapeCopy));

                        }
                    }

                    // The error class is left untouched when no error was found.
                    if (listErrori.Count > 0 ) {
                        UiUtils.InserisciFeatureErroreClassi (listErrori, clausola_error, featureErrori);
                    }

                }

                

                // Every run reaching this point ends with two messages: the text false, then the
                // error count as text.
                message.AddMessage("false");
                message.AddMessage(nFeatureCatturati.ToString());



            }
            catch (Exception e)
            {
                message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
            }
        }


        #endregion

        /// <summary>
        /// Appends featureArco to the list kept under id_e, creating the list on first use. Null or
        /// blank ids are skipped. Other ids are stored untrimmed, so ids differing only in spaces
        /// get separate lists. The dictionary belongs to one Execute run and collects entries from
        /// all of its arcs.
        /// </summary>
        private void InsertDizionarioVerticeArchi (String id_e, IFeature featureArco, Dictionary<string, List<IFeature>> dizionarioVerticeArchi) {

            if (id_e != null && !id_e.Trim().Equals(String.Empty))
            {
                if (dizionarioVerticeArchi.ContainsKey(id_e))
                {
                    List<IFeature> list = null;
                    dizionarioVerticeArchi.TryGetValue(id_e, out list);
                    list.Add(featureArco);
                }
                else
                {

                    List<IFeature> list = new List<IFeature>();
                    list.Add(featureArco);

                    dizionarioVerticeArchi.Add(id_e, list);
                }
            }

        }





    }

}
