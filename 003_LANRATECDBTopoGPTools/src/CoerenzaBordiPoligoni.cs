/*
 * Implements a geoprocessing tool that checks that each selected polygon's outline matches the
 * line features sharing its key, and that every line feature has a polygon with that key.
 * ParameterInfo declares eight parameters in a fixed order, and Execute reads them back by that
 * position. Validate hands parameter checks to the geoprocessing utilities and caches the
 * parameter definitions that Execute reuses. Execute decodes the polygon, boundary and error
 * layers and collects keys from a filtered search. It then compares each matching polygon's
 * boundary with the union of its lines, and finally looks for lines whose key matches no polygon.
 * Every problem becomes a FeatureError in one list, which is written to the error layer only if
 * the run reaches its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// ArcGIS drives this class through IGPFunction: the properties describe the tool and its
    /// parameters, Validate checks parameter values, and Execute runs the checks and reports
    /// through the messages object it receives.
    /// </summary>
    public class CoerenzaBordiPoligoni : IGPFunction
    {
        #region Attributes

        /// <summary>
        /// Null until Validate first runs and caches ParameterInfo here; Execute passes this same
        /// field to InternalValidate.
        /// </summary>
        private IArray m_Parameters = null;

        /// <summary>
        /// Created in the constructor and shared by Validate and Execute for validation and for
        /// unpacking layer parameters.
        /// </summary>
        private IGPUtilities m_GPUtilities = null;

        /// <summary>
        /// Returned by Name and used by FullName to look the tool up in the function factory, so
        /// both must agree on this text.
        /// </summary>
        private string m_ToolName = "CoerenzaBordi";

        /// <summary>
        /// Returned unchanged by MetadataFile.
        /// </summary>
        private string m_metadatafile = "Coerenza_bordi.xml";

        /// <summary>
        /// Two-digit prefix of every error code; Execute appends "01", "02" or "03", giving "0601",
        /// "0602" and "0603".
        /// </summary>
        private string codeTool = "06";

        #endregion Attributes

        #region Constructors

        public CoerenzaBordiPoligoni()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        #endregion

        #region Metodi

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
                return "Coerenza Bordi con poligoni";
            }
        }

        public IArray ParameterInfo
        {
            get
            {
                // A new array is built on every read. Execute relies on the insertion order below,
                // reading indexes 0 to 6 with get_Element.
                IArray paramArray = new ESRI.ArcGIS.esriSystem.ArrayClass();

                //Input features
                IGPParameterEdit3 InputBordi = new GPParameterClass();
                InputBordi.DataType = new GPFeatureLayerTypeClass();
                InputBordi.Value = new GPFeatureLayerClass();
                InputBordi.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                InputBordi.DisplayName = "Input Features Poligoni";
                InputBordi.Name = "input_features_poligoni";
                InputBordi.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                // Index 0: the polygon layer, decoded in Execute into featurePoligoni.
                paramArray.Add(InputBordi);

                //Input features
                IGPParameterEdit3 InputError = new GPParameterClass();
                InputError.DataType = new GPFeatureLayerTypeClass();
                InputError.Value = new GPFeatureLayerClass();
                InputError.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                InputError.DisplayName = "Input Features Bordi";
                InputError.Name = "input_features_bordi";
                InputError.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                // Index 1: the boundary line layer, decoded in Execute into featureBordi despite
                // the variable name InputError.
                paramArray.Add(InputError);

                //Clausola Query
                IGPParameterEdit3 inputClausolaQueryP = new GPParameterClass();
                inputClausolaQueryP.DataType = new GPStringTypeClass();
                inputClausolaQueryP.Value = new GPStringClass();
                inputClausolaQueryP.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputClausolaQueryP.DisplayName = "Clausola Where";
                inputClausolaQueryP.Name = "clausola_where";
                inputClausolaQueryP.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                // Index 2: optional where clause; Execute applies it to both the polygon and the
                // boundary search that choose which polygons get checked.
                paramArray.Add(inputClausolaQueryP);

                //Campo chiave ricerca
                IGPParameterEdit3 inputCampoChiaveP = new GPParameterClass();
                inputCampoChiaveP.DataType = new GPStringTypeClass();
                inputCampoChiaveP.Value = new GPStringClass();
                inputCampoChiaveP.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputCampoChiaveP.DisplayName = "Campo chiave feature class Poligoni ";
                inputCampoChiaveP.Name = "chiave_ricerca_poligoni";
                inputCampoChiaveP.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                // Index 3: name of the key field in the polygon class; Execute throws if FindField
                // cannot find it.
                paramArray.Add(inputCampoChiaveP);

                //Campo chiave ricerca errori
                IGPParameterEdit3 inputCampoChiaveE = new GPParameterClass();
                inputCampoChiaveE.DataType = new GPStringTypeClass();
                inputCampoChiaveE.Value = new GPStringClass();
                inputCampoChiaveE.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputCampoChiaveE.DisplayName = "Campo chiave feature class Bordi ";
                inputCampoChiaveE.Name = "chiave_ricerca_bordi";
                inputCampoChiaveE.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                // Index 4: name of the key field in the boundary class, matched against the
                // polygon key by value.
                paramArray.Add(inputCampoChiaveE);

                //Input Features FeatureClass errori
                IGPParameterEdit3 inputErrori = new GPParameterClass();
                inputErrori.DataType = new GPFeatureLayerTypeClass();
                inputErrori.Value = new GPFeatureLayerClass();
                inputErrori.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputErrori.DisplayName = "Input Features Error";
                inputErrori.Name = "input_features_error";
                inputErrori.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                // Index 5: layer whose feature class receives the collected errors.
                paramArray.Add(inputErrori);

                //InputErroreClausola Query
                IGPParameterEdit3 inputErroreClausolaQueryP = new GPParameterClass();
                inputErroreClausolaQueryP.DataType = new GPStringTypeClass();
                inputErroreClausolaQueryP.Value = new GPStringClass();
                inputErroreClausolaQueryP.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputErroreClausolaQueryP.DisplayName = "Livello errore ";
                inputErroreClausolaQueryP.Name = "clausola_error";
                inputErroreClausolaQueryP.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                // Index 6: optional text passed unchanged, together with the error list, to
                // UiUtils.InserisciFeatureErroreClassi.
                paramArray.Add(inputErroreClausolaQueryP);

                //Output Features FeatureClass errori
                IGPParameterEdit3 outFeatureClass = new GPParameterClass();
                outFeatureClass.DataType = new GPFeatureLayerTypeClass();
                outFeatureClass.Value = new GPFeatureLayerClass();
                outFeatureClass.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outFeatureClass.DisplayName = "Output FeatureClassErrori";
                outFeatureClass.Name = "out_featureclasserrori";
                // Index 7: derived output, declared so the tool exposes an output parameter.
                outFeatureClass.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                paramArray.Add(outFeatureClass);

                return paramArray;
            }
        }

        public object GetRenderer(IGPParameter pParam)
        {
            // Null means no custom renderer is supplied for any parameter.
            return null;
        }

        public int HelpContext
        {
            get { return 5; }
        }

        public string HelpFile
        {
            get { return ""; }
        }

        public bool IsLicensed()
        {
            // Always true, so the tool never reports itself as unlicensed.
            return true;
        }

        public string MetadataFile
        {
            get { return m_metadatafile; }
        }

        public ESRI.ArcGIS.esriSystem.UID DialogCLSID
        {
            // Null means no custom dialog class is supplied.
            get { return null; }
        }

        public IName FullName
        {
            get
            {
                // Resolves the tool's name object through ValidateFunctionFactory by m_ToolName,
                // so that factory must know the same name.
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                return (IName)functionFactory.GetFunctionName(m_ToolName);
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // Caches the definitions on the first call so later calls skip rebuilding them;
            // Execute reads this field.
            if (m_Parameters == null)
                m_Parameters = this.ParameterInfo;

            // InternalValidate compares the supplied values with the declared parameters and
            // returns its findings as messages.
            IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);

            // The messages object is cast to IGPMessage to read its overall error state.
            IGPMessage message = (IGPMessage)validateMsgs;

            if (message.IsError())
                return validateMsgs;

            // Both branches return the same messages, so the caller sees errors and warnings
            // either way.
            return validateMsgs;

        }

        public void Execute(IArray paramvalues, ESRI.ArcGIS.esriSystem.ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                // Counts collected errors; it is reported as the second closing message and stays
                // 0 when validation fails.
                int counter = 0;
                // make sure internal validate passes...
                IGPMessages validateMsgs = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                IGPMessage message1 = (IGPMessage)validateMsgs;
                // When validation reports an error, all checks are skipped and only the closing
                // messages, with a count of 0, are written.
                if (!message1.IsError())
                {
                    //Lista di errori che verranno inseriti nella classe di errore finale
                    List<FeatureError> listaFeatureErrori = new List<FeatureError>();

                    IGPParameter param;
                    IGPValue value;
                    IFeatureClass featurePoligoni;
                    IQueryFilter filterPoligoni;

                    //Poligoni
                    param = (IGPParameter)paramvalues.get_Element(0);
                    value = m_GPUtilities.UnpackGPValue(param);
                    // DecodeFeatureLayer yields the layer's feature class and its filter; a null
                    // class means the layer could not be opened, and the tool stops with error 2
                    // before any search.
                    m_GPUtilities.DecodeFeatureLayer(value, out featurePoligoni, out filterPoligoni);
                    if (featurePoligoni == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    //Bordi
                    param = (IGPParameter)paramvalues.get_Element(1);
                    value = m_GPUtilities.UnpackGPValue(param);
                    IFeatureClass featureBordi;
                    IQueryFilter filterBordi;
                    m_GPUtilities.DecodeFeatureLayer(value, out featureBordi, out filterBordi);
                    if (featureBordi == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    //Clausola Query
                    param = (IGPParameter)paramvalues.get_Element(2);
                    // GetAsText reads the optional clause as text, which is then used unchanged as
                    // the where clause below.
                    string queryClause = param.Value.GetAsText();

                    //Campo chiave ricerca
                    param = (IGPParameter)paramvalues.get_Element(3);
                    string chiaveRicercaP = param.Value.GetAsText();
                    param = (IGPParameter)paramvalues.get_Element(4);
                    string chiaveRicercaE = param.Value.GetAsText();
                    int idxChiaveRicP = featurePoligoni.Fields.FindField(chiaveRicercaP);
                    int idxChiaveRicE = featureBordi.Fields.FindField(chiaveRicercaE);
                    // Both key fields are checked up front; a missing one raises an exception that
                    // the outer catch turns into error 1.
                    if (idxChiaveRicP == -1 || idxChiaveRicE == -1)
                        throw new Exception("Campi di ricerca non presenti");

                    //Errori
                    param = (IGPParameter)paramvalues.get_Element(5);
                    value = m_GPUtilities.UnpackGPValue(param);
                    IFeatureClass featureErrori;
                    IQueryFilter filterErrori;
                    m_GPUtilities.DecodeFeatureLayer(value, out featureErrori, out filterErrori);
                    if (featureErrori == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    //Clausola Query Errori
                    param = (IGPParameter)paramvalues.get_Element(6);
                    // Not used for any search here; it only travels to the writer at the end.
                    string queryClauseE = param.Value.GetAsText();

                    //Where clausole
                    IQueryFilter featureFilterP = new QueryFilterClass();
                    // The same filter serves the polygon search and the boundary search below, so
                    // the clause must name fields that exist in both classes or a search fails and
                    // the run ends with error 1.
                    featureFilterP.WhereClause = queryClause;

                    //Lista delle chiavi delle feature che soddisfano la clausola where
                    List<string> chiaviFiltrate = new List<string>();

                    // Keys are read as strings; a null or non-string key gives null through "as
                    // string" and is not collected.
                    foreach (IFeature f in featurePoligoni.SearchIter(featureFilterP, false))
                    {
                        string id = f.get_Value(f.Fields.FindField(chiaveRicercaP)) as string;
                        if (id != null)
                            chiaviFiltrate.Add(id);
                    }

                    // Boundary keys passing the clause are added as well, so a polygon is checked
                    // when it or one of its boundaries passes. Repeated keys are kept and only
                    // lengthen the Contains scan.
                    foreach (IFeature f in featureBordi.SearchIter(featureFilterP, false))
                    {
                        string id = f.get_Value(f.Fields.FindField(chiaveRicercaE)) as string;
                        if (id != null)
                            chiaviFiltrate.Add(id);
                    }

                    // Unfiltered pass over all polygons; the collected key list decides which ones
                    // are checked.
                    foreach (IFeature featurePoligono in featurePoligoni.SearchIter(null, false))
                    {

                        int index = featurePoligono.Fields.FindField(chiaveRicercaP);
                        // The "as string" cast turns DBNull and non-string values into null.
                        string id = featurePoligono.get_Value(index) as string;

                        // Only polygons whose key appeared in either filtered search are checked.
                        // Null keys are never added to chiaviFiltrate, so polygons with a
                        // null key are skipped. List.Contains is a linear scan, so this step grows
                        // as polygons times keys.
                        if (chiaviFiltrate.Contains(id))
                        {
                            // piece together our where clause
                            filterBordi = new QueryFilterClass
                            {
                                WhereClause = chiaveRicercaE + " = '" + (id ?? string.Empty).Replace("'", "''") + "'"
                            };

                            // Count() runs the search to its end only to test for any match; the
                            // loop below searches again with the same filter.
                            if (featureBordi.SearchIter(filterBordi, false).Count() > 0)
                            {
                                //creo un geometrybag con tutti i boundary che utilizza
                                IGeometry geometriabordi = new GeometryBagClass();
                                // The bag takes the boundary class's spatial reference so that the
                                // union below is built in that system.
                                geometriabordi.SpatialReference = ((IGeoDataset)featureBordi).SpatialReference;

                                IGeometryCollection bagcollection = geometriabordi as IGeometryCollection;
                                foreach (IFeature FeatureBordo in featureBordi.SearchIter(filterBordi, false))
                                {
                                    object Missing = Type.Missing;
                                    // Passing Type.Missing for the before and after positions
                                    // appends each shape at the end of the bag.
                                    bagcollection.AddGeometry(FeatureBordo.Shape, ref Missing, ref Missing);
                                }

                                ITopologicalOperator unita = new PolylineClass();
                                // ConstructUnion fills the empty polyline with the union of all
                                // bag members, merging the lines into one geometry.
                                unita.ConstructUnion(geometriabordi as IEnumGeometry);
                                // Boundary is taken from ShapeCopy, a copy of the shape, so the
                                // stored feature geometry is left untouched.
                                IGeometry boundaryEntita = ((ITopologicalOperator)featurePoligono.ShapeCopy).Boundary;
                                ITopologicalOperator operatore = (ITopologicalOperator)boundaryEntita;
                                // The symmetric difference holds outline parts not covered by any
                                // line plus line parts lying off the outline; empty means they
                                // coincide. Example: a square whose lines cover only three sides
                                // leaves the fourth side, giving error 0601.
                                IGeometry differenza = operatore.SymmetricDifference((IGeometry)unita);
                                if (!differenza.IsEmpty)
                                {
                                    string IDElementoErrato = string.Empty;
                                    string tyElementoErrato = string.Empty;
                                    try
                                    {
                                        // A read or string cast that fails jumps to the catch, so
                                        // ID_E and TY_E keep whatever was read before the failure
                                        // and empty text for the rest.
                                        IDElementoErrato = (string)featurePoligono.get_Value(featurePoligono.Fields.FindField("ID_E"));
                                        tyElementoErrato = (string)featurePoligono.get_Value(featurePoligono.Fields.FindField("TY_E"));
                                    }
                                    catch (Exception)
                                    {/*Non esiste*/}

                                    string descrizioneErrore = "Mancata coerenza poligono con boundary nella feature class " + ((IDataset)featureBordi).Name;
                                    // "06" plus "01" gives "0601".
                                    string codeError = codeTool + "01";
                                    // The error stores a copy of the whole polygon shape, not the
                                    // differing part.
                                    listaFeatureErrori.Add(new FeatureError(IDElementoErrato, tyElementoErrato, descrizioneErrore, codeError, featurePoligono.ShapeCopy));
                                    counter++;
                                }
                            }
                            else
                            {
                                //la feature in default non ha elementi dipendenti quindi segnalo errore
                                string IDElementoErrato = string.Empty;
                                string tyElementoErrato = string.Empty;
                                try
                                {
                                    // Same guarded read of ID_E and TY_E as above, taken from the
                                    // polygon.
                                    IDElementoErrato = (string)featurePoligono.get_Value(featurePoligono.Fields.FindField("ID_E"));
                                    tyElementoErrato = (string)featurePoligono.get_Value(featurePoligono.Fields.FindField("TY_E"));
                                }
                                catch (Exception)
                                {/*Non esiste*/}

                                string descrizioneErrore = "La feature deve avere almeno un elemento dipendente nella feature class " + ((IDataset)featureBordi).Name;
                                // "0602": the polygon's key matched no boundary at all.
                                string codeError = codeTool + "02";
                                counter++;
                                listaFeatureErrori.Add(new FeatureError(IDElementoErrato, tyElementoErrato, descrizioneErrore, codeError, featurePoligono.ShapeCopy));
                            }
                        }
                    }


                    /******************************* poligoni senza poligono padre ***********************************/
                    //dizionario delle entità poligono per velocizzare la ricerca
                    Dictionary<string, string> entitadict = new Dictionary<string, string>();

                    // Declared outside the loop, so after the loop it holds the TY_E of the last
                    // polygon read; the boundary check below uses it as a fallback.
                    string valore = string.Empty;
                    // Full pass over all polygons building a key-to-type map, so each boundary
                    // lookup below is a hash lookup rather than a list scan.
                    foreach (IFeature entityFeature in featurePoligoni.SearchIter(null, false))
                    {
                        string chiave = entityFeature.get_Value(entityFeature.Fields.FindField(chiaveRicercaP)) as string;
                        //append il tipo entita
                        int idxTipo = entityFeature.Fields.FindField("TY_E");
                        // A missing TY_E field or a null or non-string value stores empty text.
                        valore = idxTipo == -1 ? string.Empty : (entityFeature.get_Value(idxTipo) as string ?? string.Empty);
                        // Duplicate values of the polygon key make Dictionary.Add throw. The outer
                        // catch then ends the whole run with a single error, and nothing is
                        // written to the error layer. A polygon with a null key is left out.
                        if (chiave != null)
                            entitadict.Add(chiave, valore);
                    }
                    // Every boundary is checked here, not only those passing the where clause.
                    foreach (IFeature boundaryFeature in featureBordi.SearchIter(null, false))
                    {
                        int index = boundaryFeature.Fields.FindField(chiaveRicercaE);
                        string chiave = boundaryFeature.get_Value(index) as string;
                        string tipoEntita = string.Empty;

                        // Boundaries whose key matches no polygon at all become error "0603", with
                        // the boundary's own shape. A null key matches no polygon either.
                        if (chiave == null || !entitadict.TryGetValue(chiave, out tipoEntita))
                        {
                            string IDElementoErrato = string.Empty;
                            string tyElementoErrato = string.Empty;
                            try
                            {
                                IDElementoErrato = (string)boundaryFeature.get_Value(boundaryFeature.Fields.FindField("ID_E"));
                                // FindField returns -1 when the boundary class has no TY_E field.
                                index = boundaryFeature.Fields.FindField("TY_E");
                                tyElementoErrato = string.Empty;
                                if (index == -1)
                                    tyElementoErrato = valore;
                                else
                                    tyElementoErrato = (string)boundaryFeature.get_Value(index);
                            }
                            catch (Exception)
                            {/*Non esiste*/}

                            // The description names the polygon class, where the parent was looked
                            // for.
                            string descrizioneErrore = "Entita padre non trovata nella feature class " + ((IDataset)featurePoligoni).Name;
                            string codeError = codeTool + "03";
                            // Unlike 0601 and 0602, this error stores a copy of the boundary's own
                            // shape.
                            listaFeatureErrori.Add(new FeatureError(IDElementoErrato, tyElementoErrato, descrizioneErrore, codeError, boundaryFeature.ShapeCopy));
                            counter++;
                        }
                    }/***************************************************************************************************/

                    //Inserisco gli errori delle features nella feature class Output
                    if (listaFeatureErrori.Count > 0)
                    {
                        // The error list, the index 6 text and the error feature class go together
                        // to the writer.
                        UiUtils.InserisciFeatureErroreClassi(listaFeatureErrori, queryClauseE, featureErrori);
                    }
                }
                // The literal "false" goes first and the count second; both are written whenever
                // the try block completes, but not after the early returns with error 2.
                message.AddMessage("false");
                // For example, two 0601 errors and one 0603 error give the text "3".
                message.AddMessage(counter.ToString());
            }
            catch (Exception ex)
            {
                // Any exception, including the duplicate key case above, becomes error
                // code 1. Errors collected up to that point are not written.
                message.AddError(1, "Impossibile avviare il tool\n" + ex.Message);
            }
        }

        #endregion

        #endregion
    }
}
