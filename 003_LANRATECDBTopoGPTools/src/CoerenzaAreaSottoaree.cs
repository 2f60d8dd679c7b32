/*
 * Checks an area feature class against a sub-area feature class linked by a text key. Each
 * selected area must have sub-areas whose merged polygon equals its shape, and each sub-area with
 * a key must have an area carrying that key. ParameterInfo defines eight positional parameters;
 * Validate caches that list in m_Parameters, and Execute validates against the cache and reads the
 * same positions back. Execute first collects the keys that match the where clause, then compares
 * each matching area with the union of its sub-areas, then rejects duplicate area keys and finds
 * orphaned sub-areas. Each problem becomes a FeatureError whose code starts with codeTool, and all
 * errors are written to the error feature class in one call.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// COM-visible class, so the geoprocessing framework can create it through the fixed Guid and
    /// ProgId; it supplies no custom dialog, renderer or help file.
    /// </summary>
    [Guid("E69074ED-FD48-44B5-8C0C-05DEDA41E1F8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("LANRATEC.DBTopo.GPTools.CoerenzaAreaSottoaree")]
    public class CoerenzaAreaSottoaree : IGPFunction
    {
        //variable used to cache the parameter array
        private IArray m_Parameters = null;
        //variable used to issue 'Internal Validate' messages when required
        private IGPUtilities m_GPUtilities = null;
        //variable to store the tool name used in the tool and the Factory class

        private string m_ToolName = "CoerenzaArea";
        /// <summary>
        /// Metadata file name handed out by MetadataFile; only the name is held here.
        /// </summary>
        private string m_metadatafile = "Coerenza_area.xml";
        /// <summary>
        /// Two-digit tool prefix; each error code appends a two-digit check number, e.g. "04" +
        /// "01" gives "0401" for a geometry mismatch.
        /// </summary>
        private string codeTool = "04";
        public CoerenzaAreaSottoaree()
        {
            //Constructor
            //initialize the Internal Validate class
            m_GPUtilities = new GPUtilitiesClass();
        }

        #region IGPFunction Members

        /// <summary>
        /// Returns m_ToolName, which FullName also passes to the factory, so both refer to the same
        /// tool name.
        /// </summary>
        public string Name
        {
            get
            {
                return m_ToolName;
            }
        }

        /// <summary>
        /// Label shown to users; Name is the internal identifier.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "Coerenza Area con sottoaree";
            }
        }

        public IArray ParameterInfo
        {
            //define the input and output parameters for the tool
            get
            {
                // A new array is built on each read; Validate keeps the first one in m_Parameters.
                // Execute reads values by position, so this order is binding: 0 area layer, 1
                // sub-area layer, 2 where clause, 3 area key field, 4 sub-area key field, 5 error
                // layer, 6 error level, 7 derived output.
                IArray parameters = new ArrayClass();

                IGPParameterEdit3 parFeatureArea = new GPParameterClass();
                parFeatureArea.DataType = new GPFeatureLayerTypeClass();
                parFeatureArea.Value = new GPFeatureLayerClass();
                parFeatureArea.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parFeatureArea.DisplayName = "Input Features Area";
                parFeatureArea.Name = "input_features_area";
                parFeatureArea.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parFeatureArea);

                IGPParameterEdit3 parFeatureSottoarea = new GPParameterClass();
                parFeatureSottoarea.DataType = new GPFeatureLayerTypeClass();
                parFeatureSottoarea.Value = new GPFeatureLayerClass();
                parFeatureSottoarea.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parFeatureSottoarea.DisplayName = "Input Features Sottoarea";
                parFeatureSottoarea.Name = "input_features_sottoarea";
                parFeatureSottoarea.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parFeatureSottoarea);

                // Optional; its text becomes the WhereClause run on both the area and the sub-area
                // class, so it can only name fields that both classes have.
                IGPParameterEdit3 parWhere = new GPParameterClass();
                parWhere.DataType = new GPStringTypeClass();
                parWhere.Value = new GPStringClass();
                parWhere.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parWhere.DisplayName = "Clausola Where";
                parWhere.Name = "clausola_where";
                parWhere.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(parWhere);

                // Must name a text field; the key is read with "as string", so a non-text value
                // reads as null and the feature is skipped.
                IGPParameterEdit3 parChiaveArea = new GPParameterClass();
                parChiaveArea.DataType = new GPStringTypeClass();
                parChiaveArea.Value = new GPStringClass();
                parChiaveArea.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parChiaveArea.DisplayName = "Campo chiave feature class Area ";
                parChiaveArea.Name = "chiave_ricerca_area";
                parChiaveArea.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parChiaveArea);               

                IGPParameterEdit3 parChiaveSottoarea = new GPParameterClass();
                parChiaveSottoarea.DataType = new GPStringTypeClass();
                parChiaveSottoarea.Value = new GPStringClass();
                parChiaveSottoarea.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parChiaveSottoarea.DisplayName = "Campo chiave feature class Sottoarea ";
                parChiaveSottoarea.Name = "chiave_ricerca_sottoarea";
                parChiaveSottoarea.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parChiaveSottoarea);


                // Error features are written into this existing class, so it is an input rather
                // than an output.
                IGPParameterEdit3 parFeatureerror = new GPParameterClass();
                parFeatureerror.DataType = new GPFeatureLayerTypeClass();
                parFeatureerror.Value = new GPFeatureLayerClass();
                parFeatureerror.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parFeatureerror.DisplayName = "Input Features Error";
                parFeatureerror.Name = "input_features_error";
                parFeatureerror.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(parFeatureerror);

                // Passed unchanged to the error-insert helper together with the collected errors.
                IGPParameterEdit3 parLivelloerrore = new GPParameterClass();
                parLivelloerrore.DataType = new GPStringTypeClass();
                parLivelloerrore.Value = new GPStringClass();
                parLivelloerrore.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parLivelloerrore.DisplayName = "Livello errore ";
                parLivelloerrore.Name = "clausola_error";
                parLivelloerrore.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(parLivelloerrore);


                // Derived output; Execute never reads or sets it.
                IGPParameterEdit3 parOutput = new GPParameterClass();
                parOutput.DataType = new GPFeatureLayerTypeClass();
                parOutput.Value = new GPFeatureLayerClass();
                parOutput.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                parOutput.DisplayName = "Output FeatureClassErrori";
                parOutput.Name = "out_featureclasserrori";
                parOutput.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(parOutput);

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
                return 2;
            }
        }

        public string HelpFile
        {
            get
            {
                //no help available
                return "";
            }
        }

        public bool IsLicensed()
        {
            //all tools are licensed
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
                //no custom dialog
                return null;
            }
        }

        /// <summary>
        /// Asks the tool's function factory for the name object that belongs to m_ToolName.
        /// </summary>
        public IName FullName
        {
            get
            {
                //create a name object corresponding to this tool
                IGPFunctionFactory aFactory = new ValidateFunctionFactory();
                return (IName)aFactory.GetFunctionName(m_ToolName);
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            //use the Internal Validate routine to validate that the ParameterInfo string matches the paramvalues array
            if (m_Parameters == null)
                m_Parameters = ParameterInfo;

            // updateValues is passed through from the framework here, while Execute passes false;
            // both branches below return the same messages.
            IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);

            IGPMessage message = (IGPMessage)validateMessages;
            //conditional check to see if there has been a validation error
            if (message.IsError())
                return validateMessages; //return the error

            return validateMessages;
        }


        /// <summary>
        /// Any exception in the body, including the missing-key-field throw, is caught at the end
        /// and reported as error 1. The dataset and duplicate-key checks instead add error 2 and
        /// return early, which skips the two closing messages and writes no error features.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
            // Incremented once for each FeatureError added, so it ends equal to
            // featureErrors.Count and is reported as the second closing message.
            int countErrori = 0;

            // Validates against the m_Parameters array that Validate cached. If validation fails,
            // the body is skipped but the closing messages still report zero errors.
            IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);

            IGPMessage valmessage = (IGPMessage)validateMessages;
            //conditional check to see if there has been a validation error
            if (!valmessage.IsError())
            {
                List<FeatureError> featureErrors = new List<FeatureError>();
                IGPParameter param = paramvalues.get_Element(0) as IGPParameter;
                IGPValue inputValue = m_GPUtilities.UnpackGPValue(param);
                IFeatureClass inFeatureClass;
                IQueryFilter inQueryFilter;
                // Resolves the layer to its feature class; a null class stops the run with error
                // 2.
                m_GPUtilities.DecodeFeatureLayer(inputValue, out inFeatureClass, out inQueryFilter);

                if (inFeatureClass == null)
                {
                    message.AddError(2, "Impossibile aprire il dataset.");
                    return;
                 }

                // Same decoding for the sub-area layer, with the same error 2 on failure.
                param = paramvalues.get_Element(1) as IGPParameter;
                inputValue = m_GPUtilities.UnpackGPValue(param);
                IFeatureClass subAreaFeatureClass;
                IQueryFilter subAreaQueryFilter;
                m_GPUtilities.DecodeFeatureLayer(inputValue, out subAreaFeatureClass, out subAreaQueryFilter);

                if (subAreaFeatureClass == null)
                {
                    message.AddError(2, "Impossibile aprire il dataset.");
                    return;
                }

                param = paramvalues.get_Element(2) as IGPParameter;
                string where = param.Value.GetAsText();

                param = paramvalues.get_Element(3) as IGPParameter;
                string chiave_area = param.Value.GetAsText();

                param = paramvalues.get_Element(4) as IGPParameter;
                string chiave_sottoarea = param.Value.GetAsText();

                // Both indexes stay fixed for every feature read below.
                int FCAreaIdx = inFeatureClass.Fields.FindField(chiave_area);
                int sottoareaIdx = subAreaFeatureClass.Fields.FindField(chiave_sottoarea);

                // A key field missing from either class throws, and the outer catch turns that
                // into error 1.
                if (FCAreaIdx == -1 || sottoareaIdx == -1)
                    throw new Exception("Campi di ricerca non presenti");


                param = paramvalues.get_Element(5) as IGPParameter;
                inputValue = m_GPUtilities.UnpackGPValue(param);
                IFeatureClass errorFeatureClass;
                IQueryFilter errorQueryFilter;
                m_GPUtilities.DecodeFeatureLayer(inputValue, out errorFeatureClass, out errorQueryFilter);

                if (errorFeatureClass == null)
                {
                    message.AddError(2, "Impossibile aprire il dataset.");
                    return;
                }

                param = paramvalues.get_Element(6) as IGPParameter;
                string clausolaError = param.Value.GetAsText();


                // One filter serves both classes in the two loops below.
                IQueryFilter qfArea = new QueryFilterClass()
                {
                    WhereClause = where
                };

                // Get keys of the filtered features
                var chiaviId = new List<string>();
                // Keys may repeat in this list; it is only used for membership tests.
                foreach (IFeature inFeature in inFeatureClass.SearchIter(qfArea))
                {
                    string chiave = inFeature.Value[FCAreaIdx] as string;
                    if (chiave != null)
                        chiaviId.Add(chiave);
                }

                // Sub-area keys that match the where clause join the same list. An area is
                // therefore checked when either it or one of its sub-areas passes the filter, even
                // if the area itself does not.
                foreach (IFeature subAreaFeature in subAreaFeatureClass.SearchIter(qfArea))
                {
                    string chiave = subAreaFeature.Value[sottoareaIdx] as string;
                    if (chiave != null)
                        chiaviId.Add(chiave);
                }

                // Check parent features against their children
                foreach (IFeature inFeature in inFeatureClass.SearchIter())
                {
                    // A null key field comes back as DBNull, which reads as null here. Null keys
                    // are never in the list, so those areas are skipped.
                    string chiaveFeature = inFeature.Value[FCAreaIdx] as string;
                    // List.Contains is a linear scan, so this pass costs the number of areas times
                    // the number of collected keys.
                    if (chiaviId.Contains(chiaveFeature))
                    {
                        // Single quotes in the key are doubled to form a valid SQL string literal,
                        // e.g. key A'1 yields KEY = 'A''1', where KEY is the sub-area key field
                        // name.
                        IQueryFilter subAreaQuery = new QueryFilterClass()
                        {
                            WhereClause = chiave_sottoarea + " = '" + chiaveFeature.Replace("'", "''") + "'"
                        };
                        // Select children features
                        if (subAreaFeatureClass.SearchIter(subAreaQuery).Count() != 0)
                        {
                            // Create child union polygons
                            IGeometry childUnion = new GeometryBagClass();

                            ((IGeometryBag)childUnion).SpatialReference = ((IGeoDataset)subAreaFeatureClass).SpatialReference;
                            // The bag takes the sub-area class's spatial reference, so the union
                            // is built in that reference. The sub-area query runs once to count
                            // matches and again here to collect shapes.
                            IGeometryCollection geometryCollection = childUnion as IGeometryCollection;
                            foreach (IFeature subAreaFeature in subAreaFeatureClass.SearchIter(subAreaQuery))
                            {
                                object missing = Type.Missing;
                                // Type.Missing for the before and after arguments appends each
                                // shape at the end of the bag.
                                geometryCollection.AddGeometry(subAreaFeature.Shape, ref missing, ref missing);
                            }

                            ITopologicalOperator childTopoOperator = new PolygonClass();
                            // Replaces the empty polygon's content with the union of every shape
                            // in the bag, e.g. two half-squares merge into one full square.
                            childTopoOperator.ConstructUnion(childUnion as IEnumGeometry);
                            

                            // ShapeCopy leaves the area's stored shape untouched. Called through
                            // IRelationalOperator, Equals tests spatial equality, not object
                            // identity.
                            IRelationalOperator boundRelation = (IRelationalOperator)inFeature.ShapeCopy;
                            // Example: a square area split into two sub-area halves passes. If one
                            // half is missing, or a half extends past the edge, the union differs
                            // and error 0401 is recorded with the area's shape.
                            if (!boundRelation.Equals((IGeometry)childTopoOperator))
                            {

                                string idErrore = String.Empty;
                                string tipoErrore = String.Empty;
                                try
                                {
                                    // ID_E and TY_E are optional. A missing field or a null value
                                    // makes the read throw, e.g. casting DBNull to string, and the
                                    // catch leaves whatever wasn't read as empty.
                                    idErrore = (string)inFeature.Value[inFeature.Fields.FindField("ID_E")];
                                    tipoErrore = (string)inFeature.Value[inFeature.Fields.FindField("TY_E")];
                                }
                                catch (System.Exception)
                                {
                                }
                                string messaggio = "Mancata coerenza geometrica nella feature class " + ((IDataset)subAreaFeatureClass).Name;
                                string codErrore = codeTool + "01";
                                countErrori++;
                                featureErrors.Add(new FeatureError(idErrore, tipoErrore, messaggio, codErrore, inFeature.ShapeCopy));

                                continue;
                            }
                        }
                        else
                        {    //non presenti figli
                            string idErrore = String.Empty;
                            string tipoErrore = String.Empty;
                            try
                            {
                                idErrore = (string)inFeature.Value[inFeature.Fields.FindField("ID_E")];
                                tipoErrore = (string)inFeature.Value[inFeature.Fields.FindField("TY_E")];
                            }
                            catch (System.Exception)
                            {
                            }
                            // An area in the key list that has no sub-area carrying its key gets
                            // error 0402 with the area's shape.
                            string messaggio = "La feature deve avere almeno un elemento dipendente nella feature class " + ((IDataset)subAreaFeatureClass).Name ;
                            string codErrore = codeTool + "02";
                            countErrori++;
                            featureErrors.Add(new FeatureError(idErrore, tipoErrore, messaggio, codErrore, inFeature.ShapeCopy));

                        }


                    }
                }


                // Look for orphaned child features
                Dictionary<string, int> parentKeys = new Dictionary<string, int>();
                string tipoEntita = String.Empty;
                // -1 when the area class has no TY_E field, in which case the fallback type below
                // stays empty.
                int tipoEntitaIdx = inFeatureClass.Fields.FindField("TY_E");

                // This pass runs over every area, ignoring the where clause, and uses parentKeys
                // as a set; the stored 1 is never read.
                foreach (IFeature parentFeature in inFeatureClass.SearchIter())
                {
                    string pKeyId = parentFeature.Value[FCAreaIdx] as string;
                    // After the loop this holds the last area's TY_E. It is the fallback type for
                    // orphan sub-areas that have no TY_E field. If the area class has no TY_E, it
                    // stays empty.
                    if (tipoEntitaIdx != -1)
                        tipoEntita = parentFeature.Value[tipoEntitaIdx] as string ?? String.Empty;
                    if (pKeyId == null) continue;
                    if (parentKeys.ContainsKey(pKeyId))
                    {
                        // A duplicate area key aborts the whole run before the error-insert call,
                        // so nothing already collected reaches the error class.
                        message.AddError(2, "La chiave '" + pKeyId + "' risulta duplicata all'interno della classe principale " + ((IDataset)inFeatureClass).Name);
                        return;
                    }
                    parentKeys.Add(pKeyId, 1);
                }

                // Every sub-area is checked here, filtered or not; a non-null key absent from the
                // area keys gives error 0403 with the sub-area's own shape.
                foreach (IFeature childFeature in subAreaFeatureClass.SearchIter())
                {
                    string cKeyId = childFeature.Value[sottoareaIdx] as string;
                    if (cKeyId == null) continue;

                    if (!parentKeys.ContainsKey(cKeyId))
                    {
                        string idErrore = String.Empty;
                        string tipoErrore = String.Empty;

                        try
                        {
                            // Same optional ID_E read as above; only TY_E falls back, to the last
                            // area's type, when the sub-area class lacks that field.
                            idErrore = (string)childFeature.Value[childFeature.Fields.FindField("ID_E")];
                            int idx_ty_e = childFeature.Fields.FindField("TY_E");
                            if (idx_ty_e == -1)
                                tipoErrore = tipoEntita;
                            else
                                tipoErrore = (string)childFeature.Value[idx_ty_e];
                        }
                        catch (System.Exception)
                        { 
                        }
                        string messaggio = "Entita padre non trovata nella feature class " + ((IDataset)inFeatureClass).Name;
                        string codErrore = codeTool + "03";
                        featureErrors.Add(new FeatureError(idErrore, tipoErrore, messaggio, codErrore, childFeature.ShapeCopy));
                        countErrori++;

                    }
                }

                //Inserisco nella classe di errore
                if (featureErrors.Count > 0)
                {
                    // All errors go in one call together with the error-level text; nothing is
                    // written when every check passed.
                    UiUtils.InserisciFeatureErroreClassi(featureErrors, clausolaError, errorFeatureClass);
                }
            }

            // Two plain messages close a completed run: the literal false, then the error count,
            // e.g. "3" after three failed checks.
            message.AddMessage("false");
            message.AddMessage(countErrori.ToString());

            }
            catch (Exception ex)
            {

                // Error 1 with a fixed prefix plus the exception text; errors collected before the
                // exception are not written.
                message.AddError(1, "Impossibile avviare il tool\n"+ex.Message);
                return;
            }
        }




        #endregion
    }
}
