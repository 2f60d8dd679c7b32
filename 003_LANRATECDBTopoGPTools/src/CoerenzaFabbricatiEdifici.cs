/*
 * Geoprocessing tool that checks that the fabbricati class covers exactly the same area as the
 * edifici class. Execute unions all polygons of each class through UnionFeature and compares the
 * two unions spatially. When they differ, it splits their symmetric difference into connected
 * pieces and writes each piece to the error feature class, labelled with the ID_E of the first
 * fabbricato it intersects. The reported error count grows by at most one per run. Execute reuses
 * m_Parameters, which Validate fills from ParameterInfo on its first call.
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

using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.Carto;
using System.Runtime.InteropServices;
using System.Security;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Without an access modifier the class is internal to its assembly. Execute reads parameters 0
    /// to 3 by position, matching the order in ParameterInfo.
    /// </summary>
    class CoerenzaFabbricatiEdifici:IGPFunction
    {
        IArray m_Parameters;
        IGPUtilities m_GPUtilities;
        string m_ToolName = "CoerenzaFabbricatiEdifici";        
        string m_metadatafile = "Coerenza_Fabbricati_Edifici.xml";
        /// <summary>
        /// Prefix of the single error code built in Execute, "1401".
        /// </summary>
        string codeTool = "14";

        public CoerenzaFabbricatiEdifici()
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
                return "Controlla coerenza fabbricati/edifici";
            }
        }

        /// <summary>
        /// Builds a new five-entry array on each read: fabbricati layer, edifici layer, error
        /// feature layer, optional error level, and a derived output that Execute does not read.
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
                    DisplayName = "Input Features Class Fabbricati",
                    Name = "input_features_fabbricati",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameters.Add(param);

                param = new GPParameterClass()
                {

                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Input Features Class Edifici",
                    Name = "input_features_edifici",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired,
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
                return 14;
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
        /// Stores the schema on the first call so Execute has a reference list, then returns
        /// whatever InternalValidate reports, error or not.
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
        /// Reports "false" and the error count after a normal run or a failed validation. Those
        /// messages are skipped when an input fails to open, and any exception becomes error code 1
        /// with its text.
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

                        //FcFabbricati
                        IGPParameter pGPParameter = (IGPParameter)paramvalues.get_Element(0);
                        IGPValue gpvalue = m_GPUtilities.UnpackGPValue(pGPParameter);

                        IFeatureClass pInputFeatureClass;
                        IQueryFilter pQueryFilter0;
                        m_GPUtilities.DecodeFeatureLayer(gpvalue, out pInputFeatureClass, out pQueryFilter0);
                        if (pInputFeatureClass == null)
                        {
                            message.AddError(2, "Impossibile aprire il dataset dei fabbricati.");
                            return;
                        }
                        //FcEdifici
                        pGPParameter = (IGPParameter)paramvalues.get_Element(1);
                        gpvalue = m_GPUtilities.UnpackGPValue(pGPParameter);

                        IFeatureClass pInputFeatureClassEd;
                        IQueryFilter pQueryFilter1;
                        m_GPUtilities.DecodeFeatureLayer(gpvalue, out pInputFeatureClassEd, out pQueryFilter1);
                        if (pInputFeatureClassEd == null)
                        {
                            message.AddError(2, "Impossibile aprire il dataset degli edifici.");
                            return;
                        }

                        //Output
                        pGPParameter = (IGPParameter)paramvalues.get_Element(2);
                        gpvalue = m_GPUtilities.UnpackGPValue(pGPParameter);

                        IFeatureClass pOutputFeatureClassErr;
                        IQueryFilter pQueryFilter2;
                        m_GPUtilities.DecodeFeatureLayer(gpvalue, out pOutputFeatureClassErr, out pQueryFilter2);
                        if (pOutputFeatureClassErr == null)
                        {
                            message.AddError(2, "Impossibile aprire il dataset della feature class degli errori.");
                            return;
                        }

                        pGPParameter = (IGPParameter)paramvalues.get_Element(3);
                        string clausola_error = pGPParameter.Value.GetAsText();

                        //  Vengono generati due dissolve 
                        //  Viene effettuato il confronto estraendo la diifferenza simmetrica


                        //Workspace per la feature class
                        IWorkspaceEdit pWorkspaceEdit = (IWorkspaceEdit)((IDataset)pOutputFeatureClassErr).Workspace;

                        // UnionFeature receives only the feature class, so the query filters
                        // decoded from the two layers are not applied to the comparison.
                        ITopologicalOperator unionFabbricati = this.UnionFeature(pInputFeatureClass);
                        ITopologicalOperator unionEdifici = this.UnionFeature(pInputFeatureClassEd);

                        IRelationalOperator ro = (IRelationalOperator)unionEdifici;
                        // Spatial equality of the two unions means the two classes cover the same
                        // area, even if the individual polygons are split differently.
                        if (!ro.Equals((IGeometry)unionFabbricati))
                        {
                            string id_e = "Non previsto";
                            string messaggio = " Mancata coerenza topologica fabbricati con edifici ";
                            string codice = this.codeTool + "01";
                            // The counter rises once for the whole mismatch, however many
                            // difference pieces are written below.
                            contErr++;
                            string tipoEntita = "FAB";

                            // The symmetric difference keeps the areas covered by only one of the
                            // two classes, whether a fabbricato lacks an edificio or the reverse.
                            IGeometry differenza = unionFabbricati.SymmetricDifference((IGeometry)unionEdifici);

                            IGeometryCollection differenzaCollection = differenza as IGeometryCollection;
                            IPolygon4 polygon = differenza as IPolygon4;
                            // ConnectedComponentBag splits the multipart difference into
                            // separately connected polygons, so each gap is reported as its own
                            // error row.
                            IGeometryBag geometryIndividual = polygon.ConnectedComponentBag;
                            IEnumGeometry ienumGeometry = geometryIndividual as IEnumGeometry;
                            ienumGeometry.Reset();
                            IPolygon element = (IPolygon)ienumGeometry.Next();
                            while (element != null)
                            {
                                // Reset for every piece, so an ID found for an earlier piece never
                                // carries over to the next one.
                                id_e = "ID_E non determinato";
                                ISpatialFilter pSpatialFilter = new SpatialFilter();
                                pSpatialFilter.Geometry = (IGeometry)element;
                                pSpatialFilter.GeometryField = pInputFeatureClass.ShapeFieldName;
                                pSpatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                                pSpatialFilter.SubFields = "ID_E";
                                // Only fabbricati are searched, so a piece covered only by edifici
                                // keeps the default label unless a fabbricato intersects it,
                                // touching included. A recycling cursor is enough because only the
                                // first feature's ID_E is read.
                                IFeatureCursor aFeatCurs = pInputFeatureClass.Search(pSpatialFilter, true);
                                if (aFeatCurs != null)
                                {
                                        IFeature typeAFeat = aFeatCurs.NextFeature();
                                    if (typeAFeat != null)
                                    {
                                        int i = typeAFeat.Fields.FindField("ID_E");
                                        // A null ID_E leaves the label as
                                        // "ID_E non determinato".
                                        id_e = typeAFeat.get_Value(typeAFeat.Fields.FindField("ID_E")) as string ?? id_e;
                                    }
                                    // Releases the cursor at once, since a new search is opened
                                    // for every difference piece.
                                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(aFeatCurs);
                                    aFeatCurs = null;
                                }
                                // Each piece is written at once, one call per piece, rather than
                                // collected into a list as in batch writing.
                                UiUtils.InserisciFeatureErroreClassi(id_e, tipoEntita, messaggio, codice, clausola_error, pOutputFeatureClassErr, element as IGeometry);
                                element = (IPolygon)ienumGeometry.Next();

                            }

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

        /// <summary>
        /// Copies every feature shape of the class into a geometry bag carrying the class's spatial
        /// reference and unions them into one polygon. The features are expected to be polygons,
        /// since the result is built on a PolygonClass.
        /// </summary>
        private ITopologicalOperator UnionFeature(IFeatureClass _inputFeatureClass)
        {
            IGeometry pInputGeometryBag = new GeometryBagClass();
            // The spatial reference is set on the bag before shapes are added, so the union is
            // built in the class's coordinate system.
            pInputGeometryBag.SpatialReference = ((IGeoDataset)_inputFeatureClass).SpatialReference;
            IGeometryCollection geomColl = pInputGeometryBag as IGeometryCollection;
            foreach (IFeature row in _inputFeatureClass.SearchIter() )
            {
                object missing = Type.Missing;
                geomColl.AddGeometry(row.ShapeCopy, ref missing, ref missing);
            }

            ITopologicalOperator outputTopoOp = new PolygonClass();
            outputTopoOp.ConstructUnion(pInputGeometryBag as IEnumGeometry);

            return outputTopoOp;

        }
    }


}
