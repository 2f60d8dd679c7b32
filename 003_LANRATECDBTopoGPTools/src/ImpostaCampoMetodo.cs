/*
 * Geoprocessing tool that fills the METODO field of the input layer's features, restricted by an
 * optional where clause. With no second layer, each feature's TP_MODIF value is copied into
 * METODO. With a second layer, that layer's TP_MODIF values are grouped by ID_E, and each input
 * feature's METODO is derived from its own TP_MODIF together with the values sharing its ID_E. A
 * string flag for virtual geometry suppresses METODO 2 and writes 4 as 3. Validate must run before
 * Execute, because Validate fills the parameter list that Execute validates against. Writes run
 * inside an edit operation opened and closed through UiUtils.
 */
#pragma warning disable 0414, 0169  // disabilito gli warning su var non usate

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using System;
using System.Collections.Generic;

namespace LANRATEC.DBTopo.GPTools
{
    class ImpostaCampoMetodo : IGPFunction
    {
        #region PROPRIETA DISPONIBILI

        /// <summary>
        /// Null until the first Validate call, which fills it from ParameterInfo; Execute reuses it
        /// as is.
        /// </summary>
        private IArray m_Parameters = null;
        private IGPUtilities m_GPUtilities = null;
        // nome tool
        private string m_ToolName = "ImpostaCampoMetodo";
        // nome file metadati
        private string m_metadatafile = "Imposta_Campo_Metodo.xml";


        #endregion

        #region CONSTRUCTOR

        public ImpostaCampoMetodo()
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
                return "Calcolo Campo Metodo";
                
            }
        }

        /// <summary>
        /// Builds a fresh array on every read. Execute reads values by position (0 input layer, 1
        /// where clause, 2 attributes layer, 3 virtual-geometry flag), so this order must not
        /// change.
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

                // clausola Where
                IGPParameterEdit3 whereClausole = new GPParameterClass();
                whereClausole.DataType = new GPStringTypeClass();
                whereClausole.Value = new GPStringClass();
                whereClausole.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                whereClausole.DisplayName = "Clausola Where input feature class ";
                whereClausole.Name = "clausola_where";
                // Execute builds a new query filter from this text alone, replacing any filter
                // carried by the input layer.
                whereClausole.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(whereClausole);

                // inputFeaturesAttributi
                IGPParameterEdit3 inputFeaturesAttributi = new GPParameterClass();
                inputFeaturesAttributi.DataType = new GPFeatureLayerTypeClass();
                inputFeaturesAttributi.Value = new GPFeatureLayerClass();
                inputFeaturesAttributi.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputFeaturesAttributi.DisplayName = "Input Feature Class Attributi";
                inputFeaturesAttributi.Name = "input_features_attributi";
                // When left empty, Execute takes the plain copy path instead of the
                // parent-children path.
                inputFeaturesAttributi.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(inputFeaturesAttributi);

                // hasVirtualGeometry
                IGPParameterEdit3 hasVirtualGeometry = new GPParameterClass();
                // A free string, not a boolean type: only a case-insensitive "true" turns on the
                // virtual-geometry rules.
                hasVirtualGeometry.DataType = new GPStringTypeClass();
                hasVirtualGeometry.Value = new GPStringClass();
                hasVirtualGeometry.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                hasVirtualGeometry.DisplayName = "Input feature class has virtual geometry ";
                hasVirtualGeometry.Name = "has_virtual_geometry";
                hasVirtualGeometry.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(hasVirtualGeometry);
#endregion

                #region PARAMETRI DI OUTPUT

                IGPParameterEdit3 param = new GPParameterClass();
                param.DataType = new GPFeatureLayerTypeClass();
                param.Value = new GPFeatureLayerClass();
                param.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                param.DisplayName = "Output feature class";
                param.Name = "out_feature_class";
                // Derived output: Execute never sets it and writes METODO into the input features
                // in place.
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
            get { return 17; }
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
                // The factory resolves the tool by m_ToolName, so that string must match the name
                // the factory knows.
                return (IName)functionFactory.GetFunctionName(m_ToolName);

            }
        }
        #endregion

        #region VALIDATE e EXECUTE
        /// <summary>
        /// Lazily fills m_Parameters, then delegates all checks to InternalValidate with
        /// updateValues passed through.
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
            // Both paths return the same message object, so the error test does not change the
            // result.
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
                    // Validates again without updating values, against m_Parameters as set by an
                    // earlier Validate.
                    IGPMessages validateMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                    // controlla se ci sono errori
                    IGPMessage msg = validateMessages as IGPMessage;
                    if (!msg.IsError())
                    {
                        /***INPUT**/
                        IGPParameter parameter = paramvalues.get_Element(0) as IGPParameter;
                        IGPValue inputFeatureLayerGPValue = m_GPUtilities.UnpackGPValue(parameter);
                        
                        IFeatureClass featureClass = null;
                        IQueryFilter qfClass;
                        // Yields both the feature class and the layer's own filter; only the class
                        // is kept, since qfClass is replaced below.
                        m_GPUtilities.DecodeFeatureLayer(inputFeatureLayerGPValue, out featureClass, out qfClass);
                        if (featureClass == null)
                        {
                            message.AddError(2, "Impossibile aprire il dataset.");
                            return;
                        }

                        parameter = paramvalues.get_Element(1) as IGPParameter;
                        string whereClausole = parameter.Value.GetAsText();                        
                        qfClass = new QueryFilterClass();
                        qfClass.WhereClause = whereClausole;

                        parameter = paramvalues.get_Element(2) as IGPParameter;
                        IGPValue inputFeaturesAttributi = m_GPUtilities.UnpackGPValue(parameter);
                        parameter = paramvalues.get_Element(3) as IGPParameter;
                        string hasVirtualGeometry = parameter.Value.GetAsText();


                        // An empty attributes layer selects the copy path, which needs only the
                        // input class's own fields.
                        if (inputFeaturesAttributi.IsEmpty())
                        {
                            if ((featureClass.FindField("METODO") == -1) || (featureClass.FindField("TP_MODIF") == -1))
                            {
                                message.AddError(2, "Impossibile avviare il tool.");
                                return;
                            }
                            CopiaValoreDaTpModif(featureClass, hasVirtualGeometry, message, qfClass);
                        }
                        else
                        {

                            IFeatureClass fcFiglio = null;
                            IQueryFilter qfFiglio;
                            m_GPUtilities.DecodeFeatureLayer(inputFeaturesAttributi, out fcFiglio, out qfFiglio);
                            if (fcFiglio == null)
                            {
                                message.AddError(2, "Impossibile aprire il dataset.");
                                return;
                            }

                            // ID_E is not checked here; only METODO and TP_MODIF on the parent and
                            // TP_MODIF on the child are required.
                            if ((featureClass.FindField("METODO") == -1) || (featureClass.FindField("TP_MODIF") == -1) || (fcFiglio.Fields.FindField("TP_MODIF") == -1))
                            {
                                message.AddError(2, "Impossibile avviare il tool.");
                                return;
                            }

                            // Current workspace
                            IWorkspaceEdit currentWorkspace = ((IDataset)featureClass).Workspace as IWorkspaceEdit;
                            // The returned flag is handed back to ChiudiOperazione in the finally,
                            // so the operation is closed even if the loop throws.
                            bool avviaEdit = UiUtils.AvviaOperazione(currentWorkspace);
                            try
                            {
                                Dictionary<string, List<int>> dizValori = null;
                                int idEField = featureClass.FindField("ID_E");
                                foreach (IFeature laFeature in featureClass.SearchIter(qfClass, false))
                                {
                                    // Built on the first matching parent and reused afterwards. If
                                    // the where clause matches nothing, the child layer is never
                                    // scanned.
                                    if(dizValori == null)
                                        dizValori = CreaDizionarioTpModif(fcFiglio);
                                    // legge l'id e dallo specifico campo
                                    string id_e = laFeature.get_Value(idEField) as string;

                                    // A parent with a null or non-string ID_E, or with no matching
                                    // child, gets an empty list. For example, parent TP_MODIF 2
                                    // with no children yields METODO 2.
                                    List<int> valoriFigli = null;
                                    if (id_e != null && dizValori.ContainsKey(id_e))
                                        valoriFigli = dizValori[id_e];
                                    else
                                        valoriFigli = new List<int>();
                                    AnalizzaPadreEFigli(laFeature, valoriFigli, hasVirtualGeometry);
                                }
                            }
                            finally
                            {
                                UiUtils.ChiudiOperazione(currentWorkspace, avviaEdit);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a bad where clause that surfaces on the first cursor
                    // step, is reported as one error with the exception text.
                    message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
                }
        }

#endregion
#endregion

#region funzioni di supporto

        /// <summary>
        /// Scans every child row and maps each ID_E to the list of its TP_MODIF values, in cursor
        /// order. For example, rows (A,1), (A,3), (B,null) give A → [1,3] and B → [0].
        /// </summary>
        private Dictionary<string, List<int>> CreaDizionarioTpModif(IFeatureClass fcFiglio)
        {
            Dictionary<string, List<int>> diz = new Dictionary<string, List<int>>();
            int idEField = fcFiglio.FindField("ID_E");
            int tpModifField = fcFiglio.FindField("TP_MODIF");
            foreach (IFeature laFeature in fcFiglio.SearchIter(null, false))
            {
                List<int> lista = null;
                string id_e = laFeature.get_Value(idEField) as string;
                object tpModifObj = laFeature.get_Value(tpModifField);
                // A null TP_MODIF counts as 0. Any other value is unboxed as int, so a non-integer
                // field throws and ends up in Execute's catch.
                int tpModif = tpModifObj == DBNull.Value ? 0 : (int)tpModifObj;

                // Rows whose ID_E is null or not a string are dropped, after their values have
                // been read.
                if (id_e == null)
                    continue;
                // Removing and re-adding the same list is equivalent to appending tpModif to the
                // existing entry.
                if (diz.ContainsKey(id_e))
                {
                    lista = diz[id_e];
                    diz.Remove(id_e);
                }
                else
                {
                    lista = new List<int>();
                }
                lista.Add(tpModif);
                diz.Add(id_e, lista);
            }

            return diz;
        }

        /// <summary>
        /// copio il valore del campo TP_MODIF nel campo METODO
        /// </summary>
        /// <param name="featureClass"></param>
        /// <param name="hasVirtualGeometry"></param>
        /// <param name="message"></param>
        /// <param name="qfClass"></param>
        private void CopiaValoreDaTpModif(IFeatureClass featureClass,
                                                   string hasVirtualGeometry,
                                                   IGPMessages message,
                                                   IQueryFilter qfClass)
        {
            // Current workspace
            IWorkspaceEdit currentWorkspace = ((IDataset)featureClass).Workspace as IWorkspaceEdit;
            // All stores below happen within this one edit operation; the finally closes it even
            // if a store fails.
            bool avviaEdit = UiUtils.AvviaOperazione(currentWorkspace);

            try
            {
                // Both indexes are looked up once. Execute has already checked that both fields
                // exist.
                int tpModifField = featureClass.Fields.FindField("TP_MODIF");
                int metodoField = featureClass.Fields.FindField("METODO");

                foreach (IFeature laFeature in featureClass.SearchIter(qfClass, false))
                {
                    // legge il campo tp_modif
                    string tpModif = ((laFeature.get_Value(tpModifField))).ToString();
                    // Values are compared as text. DBNull renders as an empty string, so a null
                    // TP_MODIF leaves METODO untouched.
                    if (!string.IsNullOrEmpty(tpModif))
                    {
                        // Anything but a case-insensitive "true" takes this branch, so an empty
                        // flag means no virtual geometry, as in AnalizzaPadreEFigli.
                        if (hasVirtualGeometry.ToLower() != "true")
                        {
                            // Without virtual geometry the text is copied unchanged, including "2"
                            // and "4".
                            laFeature.set_Value(metodoField, tpModif);
                            laFeature.Store();
                            continue;
                        }
                        // se il valore è non nullo (nel caso sia a 2 copia il campo solo se geom = false)
                        if (!(tpModif == "2"))
                        {
                            // With virtual geometry, "4" is written as the number 3 and any other
                            // value except "2" is copied. For example, "1" gives 1, and "2" leaves
                            // METODO as it was.
                            if (tpModif == "4")
                                laFeature.set_Value(laFeature.Fields.FindField("METODO"), 3);
                            else
                                laFeature.set_Value(laFeature.Fields.FindField("METODO"), tpModif);
                            laFeature.Store();
                        }
                    }
                }
                  
             }
            finally
            {
                UiUtils.ChiudiOperazione(currentWorkspace, avviaEdit);
            }
        }

        /// <summary>
        /// Derives METODO from the parent's TP_MODIF and the list of its children's values, then
        /// stores it on the parent unless the rules below skip it. The store happens inside the
        /// edit operation opened by Execute.
        /// </summary>
        private void AnalizzaPadreEFigli(IFeature featurePadre, List<int> tpModifFigli, string haGeometriaVirtuale)
        {
            // legge il campo tp_modif del padre
            object tpModifPadreObj = featurePadre.get_Value(featurePadre.Fields.FindField("TP_MODIF"));
            // A null parent value is treated as 0, so it falls into the case decided only by the
            // children.
            int tpModifPadre = tpModifPadreObj == DBNull.Value ? 0 : (int)tpModifPadreObj;
            int metodo = 0;
            // a secondo  dei valori interni di TP_MODIF nei figli imposto METODO
            switch (tpModifPadre)
            {
                // The parent carries no value of its own. Any child with 1, 2 or 4 gives 4;
                // otherwise a child with 3 gives 3; otherwise metodo stays 0 and nothing is
                // written. For example, [3,3] gives 3 and [3,1] gives 4.
                case 0:
                    if ((tpModifFigli.Contains(1) || tpModifFigli.Contains(2)) || tpModifFigli.Contains(4))
                    {
                        metodo = 4;
                    }
                    else if (tpModifFigli.Contains(3))
                    {
                        metodo = 3;
                    }
                    else
                        break;
                    break;
                // Values 1 and 4 on the parent are kept whatever the children hold.
                case 1:
                    metodo = 1;
                    break;
                case 2:
                    // Any child value other than 2 raises the result to 4. For example, [2,3]
                    // gives 4, while [2] or an empty list gives 2.
                    if ((tpModifFigli.Contains(1) || tpModifFigli.Contains(3)) || tpModifFigli.Contains(4))
                    {
                        metodo = 4;
                    }
                    else if (tpModifFigli.Contains(2))
                    {
                        metodo = 2;
                    }
                    else // si è rilevato che i padri senza figli venivano trattati nell'acquisizione come modificati quindi si è deciso di modificare il tool per il calcolo del metodo
                        metodo = 2;
                    break;
                case 3:
                    // Mirrors case 2 with 3 as the parent's own value. For example, [3,2] gives 4,
                    // while [3] or an empty list gives 3.
                    if ((tpModifFigli.Contains(1) || tpModifFigli.Contains(2)) || tpModifFigli.Contains(4))
                    {
                        metodo = 4;
                    }
                    else if (tpModifFigli.Contains(3))
                    {
                        metodo = 3;
                    }
                    else // si è rilevato che i padri senza figli venivano trattati nell'acquisizione come modificati quindi si è deciso di modificare il tool per il calcolo del metodo
                        metodo = 3;
                    break;
                case 4:
                    metodo = 4;
                    break;
            }

            // Parent values outside 0 to 4, and case 0 with no relevant children, leave metodo at
            // 0, so the feature is not touched.
            if (metodo > 0)
            {
                // With virtual geometry, METODO 2 is never written and 4 is written as 3. For
                // example, parent 2 with children [1] gives 4, which is stored as 3.
                if (haGeometriaVirtuale.ToLower() == "true")
                {
                    if (!(metodo == 2))
                    {
                        if (metodo == 4)
                            metodo = 3;

                        featurePadre.set_Value(featurePadre.Fields.FindField("METODO"), metodo);
                        featurePadre.Store();
                    }
                }
                else
                {
                    // Without virtual geometry, the computed value from 1 to 4 is stored
                    // unchanged.
                    featurePadre.set_Value(featurePadre.Fields.FindField("METODO"), metodo);
                    featurePadre.Store();
                }
            }
        }


#endregion

}
}
