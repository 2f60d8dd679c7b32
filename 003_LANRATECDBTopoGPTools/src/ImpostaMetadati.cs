/*
 * A geoprocessing tool that stamps identifiers on the features of an input feature class selected
 * by a where clause. It takes the first non-blank ID_E found in the SEZIONE feature class of the
 * same workspace and writes it into SEZ_ID_E, and it writes the proposal id parameter into ID_AGG.
 * Features with TP_MODIF "2" are skipped when the virtual-geometry flag reads "true". As in the
 * other tools, Validate caches the parameter schema in m_Parameters, and Execute revalidates
 * against it before reading values by position.
 */
#pragma warning disable 0414, 0169  // disabilito gli warning su var non usate

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANRATEC.DBTopo.GPTools
{
    class ImpostaMetadati : IGPFunction
    {
        #region PROPRIETA DISPONIBILI

        /// <summary>
        /// Filled from ParameterInfo by the first Validate call and reused by Execute; it is null
        /// before that.
        /// </summary>
        private IArray m_Parameters = null;
        private IGPUtilities m_GPUtilities = null;
        // nome tool
        private string m_ToolName = "ImpostaMetadati";
        // nome file metadati
        private string m_metadatafile = "Imposta_Metadati.xml";

        #endregion

        #region CONSTRUCTOR

        public ImpostaMetadati()
        {
            m_GPUtilities = new GPUtilitiesClass();

        }

        #endregion

        #region IGPFunction Members

        #region PROPRIETA

        public string Name
        {
            get { return m_ToolName; }
        }

        public string DisplayName
        {
            get
            {
                return "Imposta Campi Metadati";
                
            }
        }

        /// <summary>
        /// Execute reads values by index: 0 input, 1 local repository path, 2 proposal id, 3 where
        /// clause, 4 virtual-geometry flag. The order of Add calls must stay in step with those
        /// indexes.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
				#region PARAMETRI DI INPUT
                // crea l'array dei parametri di input a partire dalla lista
                IArray parameters = new ArrayClass();

                IGPParameterEdit3 inputFC = new GPParameterClass();
                inputFC.DataType = new GPFeatureLayerTypeClass();
                inputFC.Value = new GPFeatureLayerClass();
                inputFC.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputFC.DisplayName = "Input Feature Class";
                inputFC.Name = "input_feature_class";
                inputFC.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(inputFC);

                // PathRepositoryLocale
                IGPParameterEdit3 pathRepositoryLocale = new GPParameterClass();
                pathRepositoryLocale.DataType = new GPStringTypeClass();
                pathRepositoryLocale.Value = new GPStringClass();
                pathRepositoryLocale.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pathRepositoryLocale.DisplayName = "Path Repository Locale";
                pathRepositoryLocale.Name = "repository_locale";
                pathRepositoryLocale.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(pathRepositoryLocale);

                // Id Proposta di Aggiornamento
                IGPParameterEdit3 idProposta = new GPParameterClass();
                // Its text is written unchanged into ID_AGG of every processed feature, when that
                // field exists.
                idProposta.DataType = new GPStringTypeClass();
                idProposta.Value = new GPStringClass();
                idProposta.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                idProposta.DisplayName = "Id Proposta di Aggiornamento";
                idProposta.Name = "id_proposta";
                idProposta.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(idProposta);

                // clausola Where
                IGPParameterEdit3 whereClausole = new GPParameterClass();
                whereClausole.DataType = new GPStringTypeClass();
                whereClausole.Value = new GPStringClass();
                whereClausole.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                whereClausole.DisplayName = "Clausola Where input feature class ";
                whereClausole.Name = "clausola_where";
                whereClausole.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(whereClausole);

                // has_virtual_geometry
                IGPParameterEdit3 has_virtual_geometry = new GPParameterClass();
                // Compared case-insensitively with "true"; any other text, including empty,
                // processes every selected feature.
                has_virtual_geometry.DataType = new GPStringTypeClass();
                has_virtual_geometry.Value = new GPStringClass();
                has_virtual_geometry.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                has_virtual_geometry.DisplayName = "Input feature class has virtual geometry ";
                has_virtual_geometry.Name = "has_virtual_geometry";
                has_virtual_geometry.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(has_virtual_geometry);

                #endregion

                #region PARAMETRI DI OUTPUT

                IGPParameterEdit3 param = new GPParameterClass();
                // Derived output: Execute never sets it; the features of the input class are
                // edited in place.
                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                param.DisplayName = "Output feature class";
                param.Name = "out_feature_class";
                param.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                parameters.Add(param);
                #endregion

                return parameters;

            }
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get { return 19; }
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
                // crea la funzione e restituisci il suo nome
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
                return (IName)functionFactory.GetFunctionName(m_ToolName);

            }
        }
        #endregion

        #region VALIDATE e EXECUTE
        /// <summary>
        /// Caches ParameterInfo on the first call and relies on InternalValidate for all checks;
        /// both return paths give back the same messages.
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
           
            #region VALIDAZIONE

            // inizializza la lista dei parametri
            if (m_Parameters == null)
                m_Parameters = this.ParameterInfo;

            // Inizializza la lista dei messaggi
            IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);


            // controlla se ci sono errori
            IGPMessage message = validateMessages as IGPMessage;
            if (message.IsError()) 
                return validateMessages;

            #endregion


            return validateMessages;

        }
        public void Execute(IArray paramvalues, ITrackCancel trackcancel,
                                IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try

            {
                // Revalidates without updating values; when errors are found, nothing is written
                // and no extra message is added.
                IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                // controlla se ci sono errori
                IGPMessage msg = validateMessages as IGPMessage;
                if (!msg.IsError())
                {
                    List<FeatureError> errors = new List<FeatureError>();
                    List<string> messages = new List<string>();
                    // inizializza i parametri di input
                    IGPParameter parameter = paramvalues.get_Element(0) as IGPParameter;
                    IGPValue inputFeatureLayerGPValue = m_GPUtilities.UnpackGPValue(parameter);

                    IFeatureClass featureClass;
                    IQueryFilter qfClass;
                    // The filter decoded from the layer is replaced below by a new one built only
                    // from the where clause parameter.
                    m_GPUtilities.DecodeFeatureLayer(inputFeatureLayerGPValue, out featureClass, out qfClass);
                    if (featureClass == null)
                    {
                        message.AddError(2, "Impossibile aprire il dataset.");
                        return;
                    }

                    parameter = paramvalues.get_Element(1) as IGPParameter;
                    string repository_locale = parameter.Value.GetAsText();
                    parameter = paramvalues.get_Element(2) as IGPParameter;
                    string idProposta = parameter.Value.GetAsText();
                    parameter = paramvalues.get_Element(3) as IGPParameter;
                    string whereClausole = parameter.Value.GetAsText();
                    parameter = paramvalues.get_Element(4) as IGPParameter;
                    string hasVirtualGeometry = parameter.Value.GetAsText();
                    // gestione query con la clausoleWhere
                    qfClass = new QueryFilterClass();
                    qfClass.WhereClause = whereClausole;

                    // Current workspace
                    IFeatureWorkspace currentWorkspace = ((IDataset)featureClass).Workspace as IFeatureWorkspace;


                    // SEZIONE is opened by name from the input's own workspace; if it cannot be
                    // opened, the exception reaches the outer catch and no feature is edited.
                    try
                    {
                        // recupero il nome repositoryNazionale dallo schema SEZIONE

                        IFeatureClass featureClassSezione = currentWorkspace.OpenFeatureClass("SEZIONE");
                        // Count enumerates every SEZIONE row to completion just to test for rows;
                        // with none, repositoryNazionale stays empty and SEZ_ID_E is left alone.
                        int count = featureClassSezione.SearchIter(null, false).Count();
                        string repositoryNazionale = String.Empty;
                        if (count > 0)
                        {
                            int id_e_SezField = featureClassSezione.FindField("ID_E");
                            // Takes the first SEZIONE row whose ID_E is not blank. Breaking out
                            // early leaves the iterator without releasing its cursor. A null ID_E
                            // counts as blank.
                            foreach (IFeature featureSezione in featureClassSezione.SearchIter(null, false))
                            {
                                repositoryNazionale = featureSezione.get_Value(id_e_SezField) as string ?? String.Empty;
                                if (repositoryNazionale.Trim().Length > 0)
                                {
                                    break;
                                }
                            }
                        }

                        // Field indexes are resolved once; SEZ_ID_E and ID_AGG may be absent, and
                        // each write below checks for -1.
                        int idEField = featureClass.FindField("ID_E");
                        int sezIdEField = featureClass.FindField("SEZ_ID_E");
                        int idAggField = featureClass.FindField("ID_AGG");
                        int tpModifField = featureClass.FindField("TP_MODIF");
                        // cerco in tutte le righe della tabella
                        foreach (IFeature laFeature in featureClass.SearchIter(qfClass, false))
                        {
                            // Without a TP_MODIF field, no feature is skipped.
                            if (tpModifField < 0)
                            {
                            }
                            else
                            {
                                string tpModif = (laFeature.get_Value(tpModifField)).ToString();
                                // For example, TP_MODIF 2 with flag "TRUE" skips the feature,
                                // while the same feature with an empty flag is processed.
                                if (tpModif == "2" && (hasVirtualGeometry.ToLower() == "true"))
                                    continue;
                            }
                            
                            string id_e = laFeature.get_Value(idEField) as string;
                            if (id_e == null || id_e.Trim().Equals(String.Empty))
                                id_e = String.Empty;
                            // scrivo il repository nazionale nel campo SEZ_ID_E
                            if (repositoryNazionale.Trim().Length > 0)
                            {
                                // SEZ_ID_E is overwritten only when a non-blank SEZIONE ID_E was
                                // found and the field exists; otherwise its current value is kept.
                                if (sezIdEField > -1)
                                    laFeature.set_Value(sezIdEField, repositoryNazionale);
                            }

                            // ID_AGG is overwritten even when the proposal id text is empty.
                            if (idAggField > -1)
                                laFeature.set_Value(idAggField, idProposta);

                            // Stored once per processed feature, even when neither field exists
                            // and nothing was set.
                            laFeature.Store();

                        }
                        
                    }
                    finally
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including query syntax errors raised lazily by SearchIter, is
                // reported with its text; features stored before the failure keep their new
                // values.
                message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
            }
        }

        #endregion



        #endregion
    }
}
