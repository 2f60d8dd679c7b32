/*
 * Adds an ArcMap toolbar button that opens the ACI Atto search form, and holds the static routines
 * that put one Atto's entities on the map. The constructor loads a shared ConfigurazioneACI and
 * disables the button if loading fails, while OnUpdate enables it only when the editor extension
 * is on and AbilitaACI is at least 1. CaricaEntita either reopens a file geodatabase saved earlier
 * for the Atto or builds a new one. In the second case it creates one feature class or table per
 * configured entity type through the Create helpers, fills them through the Insert helpers inside
 * edit sessions, and styles layers from .lyr files. The result is nested under a shared ACI group
 * layer. Spatial references come from prefix:number codes, and the configured X/Y offset is
 * applied to every inserted geometry.
 */
using ESRI.ArcGIS.Desktop.AddIns;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using System.IO;
using System.Xml;
using LANRATEC.DBTopo.EditorArcGIS.ACI;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using ESRI.ArcGIS.esriSystem;


namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_RicercaAtti : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        /// <summary>
        /// Editor extension looked up in the constructor; OnUpdate reads its State on every
        /// refresh, so it has to be resolved before anything else can fail.
        /// </summary>
        AddInExtension_EditorDBTopo estensione = null;
        /// <summary>
        /// Static so the static methods below can read the entity type list, the default reference
        /// system and the coordinate offsets; in this class only the constructor fills it, so those
        /// methods see just a freshly built object until a button instance exists.
        /// </summary>
        public static ConfigurazioneACI configACI = new ConfigurazioneACI();
        /// <summary>
        /// Set when the configuration fails to load; OnClick checks it because OnUpdate recomputes
        /// Enabled without looking at it.
        /// </summary>
        bool isCorrupted = false;


        public AddInButton_RicercaAtti()
        {

            // Resolved before the configuration load so OnUpdate still has the extension when that
            // load throws.
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

            try
            {
                // Fills the shared static object in place; every new button instance reloads into
                // the same object.
                UtilsACI.CaricaConfigurazione(configACI);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("ERRORE: file di configurazione mancante o corrotto", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("File di configurazione mancante o corrotto", ex);
                // Disabling here holds only until the next OnUpdate, so isCorrupted is what keeps
                // the form from opening.
                this.Enabled = false;
                isCorrupted = true;
            }
            
            
          

        }

        protected override void OnClick()
        {
            if (!isCorrupted)
            {
                // The form receives the shared configuration and is shown modeless, owned by the
                // ArcMap main window wrapped from its handle, so it stays above ArcMap without
                // blocking it.
                frmRicercaAtti frm = new frmRicercaAtti(configACI);
                frm.Show(System.Windows.Forms.NativeWindow.FromHandle(new IntPtr(ArcMap.Application.hWnd)));
            }

        }
    
        protected override void OnUpdate()
        {

            bool statoEstesione = estensione.State == ExtensionState.Enabled;
        
            // Both conditions must hold; for example AbilitaACI = 0 keeps the button greyed even
            // while the extension is enabled.
            Enabled = statoEstesione && AddInExtension_EditorDBTopo.Settings.AbilitaACI >= 1;
          
        }

        /// <summary>
        /// Adds one Atto's entities to the focus map inside a group layer named after the Atto.
        /// With caricaDatiLocali true and a folder path_dati_aci\nameFile already present, that
        /// geodatabase is reopened as it is and _categorie is not read. Otherwise any such folder
        /// is deleted and a new geodatabase is built from _categorie, keyed by the types in
        /// configACI.TipiImmobile. Feature layers go into the group and standalone tables go
        /// straight into the map.
        /// </summary>
        public static void CaricaEntita(Dictionary<String, List<EntitaAci>> _categorie, Atto _atto, Boolean caricaDatiLocali, String path_dati_aci, String nameFile)
        {
            Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.FileGDBWorkspaceFactoryClass);
            // The file geodatabase factory is created from its class type and serves both for
            // opening an existing geodatabase and for creating a new one.
            IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
            IGroupLayer xGroup = new GroupLayerClass();

            try
            {

                // Both parts go through int.Parse, so leading zeros are dropped and non-numeric
                // text throws; for example Numero "0042" appears as 42 in the group name.
                xGroup.Name = String.Format("Atto {0}/{1}", int.Parse(_atto.Anno),
                                                           int.Parse(_atto.Numero));

                IMxDocument mxDocument = ArcMap.Application.Document as IMxDocument;
                IMap map = mxDocument.FocusMap;
                IActiveView activeView = mxDocument.ActiveView;
                // Local lookup of the extension, read at the end to decide whether the map
                // document is saved.
                AddInExtension_EditorDBTopo estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
               

                String pathFile = Path.Combine(path_dati_aci, nameFile);

                // Reload path: layer names come from the stored alias names and tables from the
                // stored datasets, not from _categorie.
                if (caricaDatiLocali && Directory.Exists(pathFile))
                {
                    //carico un file aperto in passato

                    IWorkspace wsP = workspaceFactory.OpenFromFile(pathFile, 0);

                    //carico le shp
                    IEnumDataset enumDsShape = wsP.get_Datasets(esriDatasetType.esriDTFeatureClass);
                    // The enumeration ends when Next returns null.
                    IFeatureClass fClass = enumDsShape.Next() as IFeatureClass;

                    while (fClass != null)
                    {


                        string nomeFile = String.Empty;


                        //Load from aliasName
                        nomeFile = fClass.AliasName;

                        IFeatureLayer featureLayer = new FeatureLayerClass();
                        featureLayer.FeatureClass = fClass;

                        //provo a impostare un rendering al file caricato
                        String FilePath = System.IO.Path.Combine(System.IO.Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_SIMBOLOGIA), nomeFile + "_ACI.lyr");

                        if (System.IO.File.Exists(FilePath))
                        {
                            // OpenLyrFile returns null when the file cannot be opened; that null
                            // reaches CopyRenderer, whose own try turns the resulting error into a
                            // returned message that is ignored here.
                            ILayer layerMask = OpenLyrFile(FilePath);
                            IGeoFeatureLayer pToLayer = (IGeoFeatureLayer)featureLayer;

                            CopyRenderer((IGeoFeatureLayer)layerMask, ref pToLayer);


                        }


                        // Name is set after the renderer copy, so the layer's name comes from the
                        // alias and not from the .lyr file.
                        featureLayer.Name = nomeFile;
                        xGroup.Add(featureLayer);

                        fClass = enumDsShape.Next() as IFeatureClass;
                    }
                    enumDsShape = null;

                    //carico le tables
                    IEnumDataset enumDsTable = wsP.get_Datasets(esriDatasetType.esriDTTable);
                    ITable tableClass = enumDsTable.Next() as ITable;

                    while (tableClass != null)
                    {
                        IStandaloneTable newTable = new StandaloneTableClass();
                        newTable.Table = tableClass;
                        // Tables are added to the map's standalone table collection, not to the
                        // group, under their dataset names.
                        newTable.Name = ((IDataset)tableClass).Name;

                        IStandaloneTableCollection stc = (IStandaloneTableCollection)map;
                        stc.AddStandaloneTable(newTable);
                        tableClass = enumDsTable.Next() as ITable;
                    }
                    enumDsTable = null;
                    wsP = null;

                }
                else
                {
                    //caso in cui devo creare una nuova cartella con gli atti aggiunti dall'esterno
                    //prima elimina cartella eventuale
                    if (Directory.Exists(pathFile))
                        Directory.Delete(pathFile,true);

                    // Any old folder has been removed, so Create builds the geodatabase fresh at
                    // path_dati_aci\nameFile, the same path as pathFile. BuildXmlfromAtto writes
                    // its XML into that new folder, so it has to come after Create.
                    IWorkspaceName pWorkspaceName = workspaceFactory.Create(path_dati_aci, nameFile, null, 0);
                    BuildXmlfromAtto(_atto, pathFile);

                    IName pName = (IName)pWorkspaceName;
                    // Opening the name gives the workspace used for every class and table created
                    // below.
                    IWorkspace pWorkspace = (IWorkspace)pName.Open();
                    
                    //creo le varie tipologie
                    foreach (String key in configACI.TipiImmobile)
                    {
                        List<EntitaAci> entita = null;
                        // TryGetValue leaves entita null for a type missing from _categorie, and a
                        // null list means nothing is created for that type; an empty list still
                        // creates an empty class or table.
                        _categorie.TryGetValue(key, out entita);


                        //creo shape
                        if (!key.Equals(Resources.TIPO_ACI_VIA))
                        {

                            // Every type other than Resources.TIPO_ACI_VIA becomes a feature
                            // class, and CreateFeatureClassWithFields picks the geometry type from
                            // the type name.
                            if (entita != null)
                            {
                                // The class takes the configured default reference system, while
                                // each geometry later gets the system named on its own entity.
                                ISpatialReference spatialReference = FindSpatialReference(configACI.SistemaDiRiferimento);
                                // CreateFeatureClassWithFields returns null on any failure, and
                                // that null is passed on as it is.
                                IFeatureClass pFeatClass = CreateFeatureClassWithFields(key, spatialReference, (IFeatureWorkspace)pWorkspace);
                                InsertFeaturesUsingCursor(pFeatClass, (IWorkspaceEdit)pWorkspace, entita, key);

                                IFeatureLayer flayer = new FeatureLayerClass();
                                flayer.FeatureClass = pFeatClass;
                                //provo a impostare un rendering al file caricato
                                String FilePath = System.IO.Path.Combine(System.IO.Path.Combine(Properties.Settings.Default.PathInstallazione, Resources.PATH_SIMBOLOGIA), key + "_ACI.lyr");

                                if (System.IO.File.Exists(FilePath))
                                {
                                    ILayer layerMask = OpenLyrFile(FilePath);
                                    IGeoFeatureLayer pToLayer = (IGeoFeatureLayer)flayer;

                                    CopyRenderer((IGeoFeatureLayer)layerMask, ref pToLayer);


                                }
                                // Layer named after the type key, matching the <key>_ACI.lyr
                                // lookup above.
                                flayer.Name = key;
                                xGroup.Add(flayer);
                            }

                        }
                        else
                        {
                            //creo tabella
                            if (entita != null)
                            {
                                // The TIPO_ACI_VIA type is stored as a table without geometry;
                                // InsertRowUsingCursor casts each entity to Via, so this list must
                                // hold Via objects.
                                ITable pTableClass = (ITable)CreateTableClassWithFields(key, (IFeatureWorkspace)pWorkspace);
                                InsertRowUsingCursor(pTableClass, (IWorkspaceEdit)pWorkspace, entita);

                                IStandaloneTable newTable = new StandaloneTable();
                                // Unlike the reload path, no display name is set on this table.
                                newTable.Table = pTableClass;

                                IStandaloneTableCollection stc = (IStandaloneTableCollection)map;
                                stc.AddStandaloneTable(newTable);
                            }

                        }

                    }

                 
                    pWorkspaceName = null;
                    pWorkspace = null;
                }


                //cerco il gruppo di layer ACI già presente in mappa
                IEnumLayer enumLayer = mxDocument.FocusMap.get_Layers(null, true);
                // get_Layers with recursion on also visits layers nested in groups, so the ACI
                // group is found at any depth; the first layer with that name wins.
                enumLayer.Reset();

                ILayer layer = enumLayer.Next();
                Boolean addToGroup = false;
                while (layer != null)
                {

                    if (layer.Name.Equals(Properties.Settings.Default.LayerGroupACI))
                    {
                        addToGroup = true;
                        break;
                    }
                    layer = enumLayer.Next();

                }

                // The match is cast to IGroupLayer, so a non-group layer with the configured name
                // would throw here. With no match, a new ACI group is created with the Atto group
                // inside and added to the map.
                if (addToGroup)
                    ((IGroupLayer)layer).Add(xGroup);
                else
                {
                    IGroupLayer gGroup = new GroupLayer();
                    gGroup.Name = Properties.Settings.Default.LayerGroupACI;
                    gGroup.Add(xGroup);
                    map.AddLayer(gGroup);
                }


                // A partial geography refresh, a full refresh and a table of contents update make
                // the new layers and tables visible.
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
                activeView.Refresh();
                mxDocument.UpdateContents();

                // The document is saved only while the extension holds a PropostaCorrente.
                if (estensione.PropostaCorrente != null)
                    ArcMap.Application.SaveDocument(null);

            }
            catch (Exception ex)
            {
                // Every failure, including int.Parse and geodatabase errors, is handed on to the
                // caller.
                throw ex;
            }
        }


        #region create Featureclass
        /// <summary>
        /// Builds the schema for one entity type and creates it as a simple feature class named
        /// featureClassName. It starts from the required ObjectID and Shape fields, sets the
        /// shape's spatial reference and geometry type, then adds the fields shared by all types
        /// and those of the type. The fields are validated against the workspace before the class
        /// is created. Any exception yields null.
        /// </summary>
        public static IFeatureClass CreateFeatureClassWithFields
    (string featureClassName, ISpatialReference spatialReference, IFeatureWorkspace featureWorkspace)
        {
            try
            {
                // Set up the simple fields. The Feature class has to have ObjectID and Geometry fields.

                // Instantiate a feature class description.
                IObjectClassDescription ocDescription = null;

                IFeatureClassDescription fcDescription = new FeatureClassDescriptionClass();
                ocDescription = (IObjectClassDescription)fcDescription;  //Explicit Cast

                // Add fields.
                IFields fields = ocDescription.RequiredFields;
                IFieldsEdit fieldsEdit = (IFieldsEdit)fields;

                //Get the geometry field from the required fields.
                //Could also create a new geometry field and set the new field's properties.
                int shapeFieldIndex = fields.FindField(fcDescription.ShapeFieldName);
                IField geometryField = fields.get_Field(shapeFieldIndex);

                IGeometryDef geometryDef = geometryField.GeometryDef; //Explicitly derive the geometrydef
                IGeometryDefEdit geometryDefEdit = (IGeometryDefEdit)geometryDef; //Explicit cast to access the setters.

                //Establish the spatial reference and the geometry type.
                geometryDefEdit.SpatialReference_2 = spatialReference;


                // Edificio and Lotto become polygons and Civico a point; any other name keeps the
                // geometry type that the default Shape field already has.
                switch (featureClassName)
                {
                    case "Edificio":
                        geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPolygon;
                        break;
                    case "Civico":
                        geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPoint;
                        break;
                    case "Lotto":
                        geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPolygon;
                        break;
                }


                //Create data fields and assign properties as needed.
                //...create Ente
                IField dataField1 = new FieldClass();
                IFieldEdit dataFieldEdit1 = (IFieldEdit)dataField1;

                dataFieldEdit1.Name_2 = "Ente";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                // Ente and IdAtto hold up to 20 characters and IdImmobile 15; the values
                // InsertFeaturesUsingCursor writes must fit these widths.
                dataFieldEdit1.Length_2 = 20;

                fieldsEdit.AddField(dataField1);

                //...create IdAtto
                IField dataField2 = new FieldClass();
                // The same IFieldEdit variable is re-pointed at each new field; only the field
                // objects passed to AddField end up in the schema.
                dataFieldEdit1 = (IFieldEdit)dataField2;

                dataFieldEdit1.Name_2 = "IdAtto";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                dataFieldEdit1.Length_2 = 20;

                fieldsEdit.AddField(dataField2);

                //...create IdImmobile
                IField dataField3 = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField3;

                dataFieldEdit1.Name_2 = "IdImmobile";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                dataFieldEdit1.Length_2 = 15;

                fieldsEdit.AddField(dataField3);

                //...create Descrizione
                IField dataField4 = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField4;

                dataFieldEdit1.Name_2 = "Descrizione";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;

                fieldsEdit.AddField(dataField4);

                //...create Immobile
                IField dataField5 = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField5;

                dataFieldEdit1.Name_2 = "Immobile";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;

                fieldsEdit.AddField(dataField5);

                //...create Azione
                IField dataField6 = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField6;

                dataFieldEdit1.Name_2 = "Azione";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                dataFieldEdit1.Length_2 = 20;

                fieldsEdit.AddField(dataField6);

                //...create Data
                IField dataField9 = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField9;

                dataFieldEdit1.Name_2 = "Data";
                // Data and DataCessazione are date fields; InsertFeaturesUsingCursor writes DBNull
                // into DataCessazione when the entity has no date.
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeDate;

                fieldsEdit.AddField(dataField9);

                //...create Data Cessazione
                IField dataField9a = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField9a;

                dataFieldEdit1.Name_2 = "DataCessazione";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeDate;

                fieldsEdit.AddField(dataField9a);


                //...create import
                IField dataField9b = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField9b;

                // Import is a string field; both insert routines always write the text "false"
                // into it.
                dataFieldEdit1.Name_2 = "Import";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;

                fieldsEdit.AddField(dataField9b);


                //...create UUID
                IField dataField10 = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField10;

                dataFieldEdit1.Name_2 = "UUID";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                // 36 characters fit a GUID in its standard hyphenated text form.
                dataFieldEdit1.Length_2 = 36;
                fieldsEdit.AddField(dataField10);

                //...create id proposta
                IField dataField11 = new FieldClass();
                dataFieldEdit1 = (IFieldEdit)dataField11;

                dataFieldEdit1.Name_2 = "IDProposta";
                dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                dataFieldEdit1.Length_2 = 50;
                fieldsEdit.AddField(dataField11);



                //attributi specifici per tipologia
                switch (featureClassName)
                {
                    // Type-specific names must match the FindField calls in
                    // InsertFeaturesUsingCursor, since FindField returns -1 for a name that is not
                    // present.
                    case "Edificio":
                        //...create edificio attributi
                        IField dataField20 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField20;

                        dataFieldEdit1.Name_2 = "Stato_Edificio";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField20);

                        IField dataField21 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField21;

                        dataFieldEdit1.Name_2 = "Tipo_Edificio";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField21);

                        IField dataField22 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField22;

                        dataFieldEdit1.Name_2 = "Nome_Edificio";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField22);

                        break;
                    case "Civico":
                        // ...create civico attributi
                        IField dataField30 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField30;

                        dataFieldEdit1.Name_2 = "Numero";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField30);

                        IField dataField31 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField31;

                        dataFieldEdit1.Name_2 = "Esponente";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField31);

                        IField dataField32 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField32;

                        dataFieldEdit1.Name_2 = "Toponimo";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField32);

                        IField dataField33 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField33;

                        dataFieldEdit1.Name_2 = "IdVia";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField33);

                        break;
                    case "Lotto":
                        //...create lotto attributi
                        IField dataField40 = new FieldClass();
                        dataFieldEdit1 = (IFieldEdit)dataField40;

                        dataFieldEdit1.Name_2 = "Stato_Lotto";
                        dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
                        fieldsEdit.AddField(dataField40);


                        break;
                }

                // Validate the field and check whether it is valid.
                IFieldChecker fieldChecker = new FieldCheckerClass();
                IEnumFieldError enumFieldError = null;
                IFields validatedFields = null;
                fieldChecker.ValidateWorkspace = (IWorkspace)featureWorkspace;
                // Problems are reported through enumFieldError, which is not inspected; the class
                // is created from validatedFields rather than from fields.
                fieldChecker.Validate(fields, out enumFieldError, out validatedFields);


                //Create the feature class
                IFeatureClass featCls = featureWorkspace.CreateFeatureClass(featureClassName, validatedFields, ocDescription.InstanceCLSID,
                                        ocDescription.ClassExtensionCLSID, esriFeatureType.esriFTSimple, fcDescription.ShapeFieldName, "");

                return featCls;

            }
            catch (Exception ex)
            {

                // Any failure, including the creation itself, is swallowed and reaches the caller
                // only as null.
                return null;
            }

        }

        /// <summary>
        /// Builds and creates the table that CaricaEntita uses for the TIPO_ACI_VIA type: the
        /// required ObjectID field plus the shared fields and Note, with no DataCessazione and no
        /// geometry. There is no try/catch, so failures reach the caller.
        /// </summary>
        public static IObjectClass CreateTableClassWithFields(string tableClassName, IFeatureWorkspace featureWorkspace)
        {
            // Instantiate an object class description.
            IObjectClassDescription ocDescription = new ObjectClassDescriptionClass();

            // Add fields.
            IFields fields = ocDescription.RequiredFields;
            IFieldsEdit fieldsEdit = (IFieldsEdit)fields;

            //...create Ente
            IField dataField1 = new FieldClass();
            IFieldEdit dataFieldEdit1 = (IFieldEdit)dataField1;

            dataFieldEdit1.Name_2 = "Ente";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
            dataFieldEdit1.Length_2 = 20;

            fieldsEdit.AddField(dataField1);

            //...create IdAtto
            IField dataField2 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField2;

            dataFieldEdit1.Name_2 = "IdAtto";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
            dataFieldEdit1.Length_2 = 20;

            fieldsEdit.AddField(dataField2);

            //...create IdImmobile
            IField dataField3 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField3;

            dataFieldEdit1.Name_2 = "IdImmobile";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
            dataFieldEdit1.Length_2 = 15;

            fieldsEdit.AddField(dataField3);

            //...create Descrizione
            IField dataField4 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField4;

            dataFieldEdit1.Name_2 = "Descrizione";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;

            fieldsEdit.AddField(dataField4);

            //...create Note
            IField dataField13 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField13;

            dataFieldEdit1.Name_2 = "Note";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;

            fieldsEdit.AddField(dataField13);

            //...create Immobile
            IField dataField5 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField5;

            dataFieldEdit1.Name_2 = "Immobile";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;

            fieldsEdit.AddField(dataField5);

            //...create Azione
            IField dataField6 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField6;

            dataFieldEdit1.Name_2 = "Azione";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
            dataFieldEdit1.Length_2 = 20;

            fieldsEdit.AddField(dataField6);

            //...create Data
            IField dataField9 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField9;

            dataFieldEdit1.Name_2 = "Data";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeDate;

            fieldsEdit.AddField(dataField9);
            //...create import
            IField dataField12 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField12;

            dataFieldEdit1.Name_2 = "Import";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;

            fieldsEdit.AddField(dataField12);

            //...create id proposta
            IField dataField11 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField11;

            dataFieldEdit1.Name_2 = "IDProposta";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
            dataFieldEdit1.Length_2 = 50;

            fieldsEdit.AddField(dataField11);

            //...create UUID
            IField dataField10 = new FieldClass();
            dataFieldEdit1 = (IFieldEdit)dataField10;

            dataFieldEdit1.Name_2 = "UUID";
            dataFieldEdit1.Type_2 = esriFieldType.esriFieldTypeString;
            dataFieldEdit1.Length_2 = 36;
            fieldsEdit.AddField(dataField10);



            // Validate the field and check whether it is valid.
            IFieldChecker fieldChecker = new FieldCheckerClass();
            IEnumFieldError enumFieldError = null;
            IFields validatedFields = null;
            fieldChecker.ValidateWorkspace = (IWorkspace)featureWorkspace;
            fieldChecker.Validate(fields, out enumFieldError, out validatedFields);
            string importFile = null;
            // Validate the name.
            int res = fieldChecker.ValidateTableName(tableClassName, out importFile);

            // Create the Table.
            ITable table = featureWorkspace.CreateTable(importFile, validatedFields, ocDescription.InstanceCLSID, null, "");

            // Cast only to fit the return type; CaricaEntita casts it straight back to ITable.
            return (IObjectClass)table;
        }
        #endregion

        #region insert feature
        /// <summary>
        /// Writes every entity in datiFeature as a feature of featureClass inside one edit session
        /// and one edit operation, and saves the edits at the end. _tipo picks which type-specific
        /// attributes are read. Each geometry is parsed from WKT, given its entity's reference
        /// system and shifted by the configured offset. Failures are rethrown as a new Exception
        /// carrying only the original message.
        /// </summary>
        public static void InsertFeaturesUsingCursor(IFeatureClass featureClass, IWorkspaceEdit workspace, List<EntitaAci> datiFeature, String _tipo)
        {
            IFeatureBuffer featureBuffer = null;
            IFeatureCursor featureCursor = null;

            try
            {
                // Start an edit session and edit operation.
                workspace.StartEditing(false);
                // The session is opened without undo/redo, and every insert below belongs to this
                // single operation, which is stopped and saved only after the cursor is flushed.
                workspace.StartEditOperation();


                featureBuffer = featureClass.CreateFeatureBuffer();
                // One buffer is reused for every entity, so any field not written in an iteration
                // keeps the previous entity's value; Insert(true) gives a buffered cursor whose
                // rows are pushed out by Flush.
                featureCursor = featureClass.Insert(true);

                foreach (EntitaAci item in datiFeature)
                {

                    //***********
                    //Get the relat Attributes
                    int fieldIndex = featureClass.FindField("Ente");
                    // Field indexes are looked up again for each entity by the names
                    // CreateFeatureClassWithFields gave them.
                    featureBuffer.set_Value(fieldIndex, item.idEnte);

                    fieldIndex = featureClass.FindField("IdAtto");
                    featureBuffer.set_Value(fieldIndex, item.idAtto);

                    fieldIndex = featureClass.FindField("IdImmobile");
                    featureBuffer.set_Value(fieldIndex, item.idEntita);

                    fieldIndex = featureClass.FindField("Descrizione");
                    featureBuffer.set_Value(fieldIndex, item.Descrizione);

                    fieldIndex = featureClass.FindField("Immobile");
                    featureBuffer.set_Value(fieldIndex, item.Immobile);

                    //...import
                    fieldIndex = featureClass.FindField("Import");       
                    featureBuffer.set_Value(fieldIndex, "false");

                    fieldIndex = featureClass.FindField("UUID");
                    featureBuffer.set_Value(fieldIndex, item.UUID);

                    fieldIndex = featureClass.FindField("Data");
                    featureBuffer.set_Value(fieldIndex, item.Data);

                    fieldIndex = featureClass.FindField("DataCessazione");
                    // Guarded because only classes with this field are written; a null date
                    // becomes DBNull so the reused buffer does not carry over an earlier entity's
                    // date.
                    if (fieldIndex != -1)
                    {

                        if (item.DataCessazione != null)
                            featureBuffer.set_Value(fieldIndex, item.DataCessazione);
                        else
                            featureBuffer.set_Value(fieldIndex, DBNull.Value);
                    }

                    fieldIndex = featureClass.FindField("Azione");
                    // The sign of Azione picks the label: positive is creation, zero is
                    // modification, negative is cancellation. For example Azione = -2 writes
                    // IMPORT_ACI_CANCELLAZIONE, and the three tests do not overlap.
                    if (item.Azione > 0)
                        featureBuffer.set_Value(fieldIndex, Resources.IMPORT_ACI_CREAZIONE);
                    if (item.Azione == 0)
                        featureBuffer.set_Value(fieldIndex, Resources.IMPORT_ACI_MODIFICA);
                    if (item.Azione < 0)
                        featureBuffer.set_Value(fieldIndex, Resources.IMPORT_ACI_CANCELLAZIONE);

                    //controlla anche tipologia


                    switch (_tipo)
                    {
                        case "Edificio":
                            // The as-cast yields null when the entity is not an Edificio; reading
                            // its properties then throws, which ends the whole insert through the
                            // catch below.
                            Edificio edificio = item as Edificio;

                            fieldIndex = featureClass.FindField("Tipo_Edificio");
                            featureBuffer.set_Value(fieldIndex, edificio.TipoEdificio);

                            fieldIndex = featureClass.FindField("Stato_Edificio");
                            featureBuffer.set_Value(fieldIndex, edificio.StatoEdificio);

                            fieldIndex = featureClass.FindField("Nome_Edificio");
                            featureBuffer.set_Value(fieldIndex, edificio.NomeEdificio);

                            break;
                        case "Civico":
                            Civico civico = item as Civico;

                            fieldIndex = featureClass.FindField("Numero");
                            featureBuffer.set_Value(fieldIndex, civico.Numero);

                            fieldIndex = featureClass.FindField("Esponente");
                            featureBuffer.set_Value(fieldIndex, civico.Esponente);

                            fieldIndex = featureClass.FindField("Toponimo");
                            featureBuffer.set_Value(fieldIndex, civico.NomeToponimo);

                            fieldIndex = featureClass.FindField("IdVia");
                            featureBuffer.set_Value(fieldIndex, civico.CodiceVia);

                            break;
                        case "Lotto":
                            Lotto lotto = item as Lotto;

                            fieldIndex = featureClass.FindField("Stato_Lotto");
                            featureBuffer.set_Value(fieldIndex, lotto.Stato);

                            break;
                    }


                    //***
                    // Get the geometry from the WKT,
                    // then set the geometry of the feature.

                    IGeometry geom = UiUtils.ConvertWKTToGeometry(item.GeometriaWKT);
                    // The reference system comes from the entity, not from the class, and is set
                    // before the offset move.
                    ISpatialReference spatialReference = FindSpatialReference(item.SistemaRiferimento);
                    geom.SpatialReference = spatialReference;

                    //specifica per offsetto coordinate configurate in configurazione
                    if (configACI.OffsetCoordX != 0 || configACI.OffsetCoordY != 0)
                    {
                        //mi sposto
                        ITransform2D transformer = geom as ITransform2D;
                        // Applied when either offset is non-zero; for example OffsetCoordX 10 and
                        // OffsetCoordY -5 move every geometry 10 units in X and -5 in Y, in the
                        // units of its reference system.
                        transformer.Move(configACI.OffsetCoordX, configACI.OffsetCoordY);
                    }



                    featureBuffer.Shape = geom;

                    // Insert the feature.
                    featureCursor.InsertFeature(featureBuffer);
                }

                // Flush the cursor and clean up.
                featureCursor.Flush();

                // Stop the edit operation and edit session.
                workspace.StopEditOperation();
                // StopEditing(true) saves the edits, and it is reached only if every insert and
                // the flush succeeded.
                workspace.StopEditing(true);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception type and stack trace are not
                // carried into the new Exception.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Release the cursor.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(featureBuffer);
                // Buffer and cursor are released in finally, on success and on failure alike.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(featureCursor);
            }
        }

        /// <summary>
        /// Table counterpart of InsertFeaturesUsingCursor: writes each entity as a row with the
        /// shared attributes and Note, with no geometry or offset, in one edit session and
        /// operation that is saved at the end.
        /// </summary>
        public static void InsertRowUsingCursor(ITable tableClass, IWorkspaceEdit workspace, List<EntitaAci> datiFeature)
        {
            ICursor featureCursor = null;
            IRowBuffer featureBuffer = null;




            try
            {
                // Start an edit session and edit operation.
                workspace.StartEditing(false);
                workspace.StartEditOperation();


                featureBuffer = tableClass.CreateRowBuffer();
                // As with features, one buffer is reused for all rows and the buffered cursor
                // writes them on Flush.
                featureCursor = tableClass.Insert(true);


                foreach (EntitaAci item in datiFeature)
                {

                    //***********
                    //Get the relat Attributes
                    int fieldIndex = tableClass.FindField("Ente");
                    featureBuffer.set_Value(fieldIndex, item.idEnte);

                    fieldIndex = tableClass.FindField("IdAtto");
                    featureBuffer.set_Value(fieldIndex, item.idAtto);

                    fieldIndex = tableClass.FindField("IdImmobile");
                    featureBuffer.set_Value(fieldIndex, item.idEntita);

                    fieldIndex = tableClass.FindField("Descrizione");
                    featureBuffer.set_Value(fieldIndex, item.Descrizione);

                    fieldIndex = tableClass.FindField("Immobile");
                    featureBuffer.set_Value(fieldIndex, item.Immobile);

                    //...import
                    fieldIndex = tableClass.FindField("Import");       
                    featureBuffer.set_Value(fieldIndex, "false");

                    fieldIndex = tableClass.FindField("Note");
                    // The direct cast to Via throws InvalidCastException for any other entity
                    // type, and the catch turns that into a plain Exception.
                    featureBuffer.set_Value(fieldIndex, ((Via)item).Note);

                    fieldIndex = tableClass.FindField("UUID");
                    featureBuffer.set_Value(fieldIndex, item.UUID);

                    fieldIndex = tableClass.FindField("Data");
                    featureBuffer.set_Value(fieldIndex, item.Data);

                    fieldIndex = tableClass.FindField("Azione");
                    // Same sign-to-label mapping as for features: positive is creation, zero is
                    // modification, negative is cancellation.
                    if (item.Azione > 0)
                       featureBuffer.set_Value(fieldIndex, Resources.IMPORT_ACI_CREAZIONE);
                    if (item.Azione == 0)
                        featureBuffer.set_Value(fieldIndex, Resources.IMPORT_ACI_MODIFICA);
                    if (item.Azione < 0)
                        featureBuffer.set_Value(fieldIndex, Resources.IMPORT_ACI_CANCELLAZIONE);

                    
                    featureCursor.InsertRow(featureBuffer);
                }

                // Flush the cursor and clean up.
                featureCursor.Flush();

                // Stop the edit operation and edit session.
                workspace.StopEditOperation();
                // Edits are saved only after every row has been inserted and flushed.
                workspace.StopEditing(true);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Release the cursor.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(featureCursor);
                // Released in finally whether or not the inserts succeeded.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(featureBuffer);
            }
        }



        #endregion insert feature


        /// <summary>
        /// Loads a layer file through a catalog GxLayer: setting the path and calling Open reads
        /// the .lyr, and Layer returns the layer it holds. Returns null for an empty name, a
        /// missing file or a failed open.
        /// </summary>
        private static ILayer OpenLyrFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            if (!System.IO.File.Exists(fileName))
            {
                return null;
            }
            IGxFile igxFile;
            IGxLayer gxLayer = new GxLayerClass();
            igxFile = gxLayer as IGxFile;
            igxFile.Path = fileName;
            try
            {
                igxFile.Open();
            }
            catch (Exception ex)
            {
                return null;
            }
            return gxLayer.Layer;
        }
        
        /// <summary>
        /// Copies symbology from pFromLayer to pToLayer: the renderer, the annotation properties
        /// and their display flag when the source has any, symbol scaling, and the display
        /// expression with its simple flag. Returns null on success, or else a fixed message for a
        /// null target or the caught error message; the callers in this class ignore the result.
        /// </summary>
        public static String CopyRenderer(IGeoFeatureLayer pFromLayer, ref IGeoFeatureLayer pToLayer)
        {
            try
            {
                if (pToLayer == null)
                    return "Il tema non è valido";

                IFeatureRenderer renderer = pFromLayer.Renderer;
                pToLayer.Renderer = pFromLayer.Renderer;
               

                if (pFromLayer.AnnotationProperties != null)
                {
                    pToLayer.AnnotationProperties = pFromLayer.AnnotationProperties;
                    pToLayer.DisplayAnnotation = pFromLayer.DisplayAnnotation;
                }

                pToLayer.ScaleSymbols = pFromLayer.ScaleSymbols;
                IDisplayString tDisplayString = pToLayer as IDisplayString;
                IDisplayString fromDisplayString = pFromLayer as IDisplayString;
                tDisplayString.ExpressionProperties.Expression = fromDisplayString.ExpressionProperties.Expression;
                tDisplayString.ExpressionProperties.IsExpressionSimple = fromDisplayString.ExpressionProperties.IsExpressionSimple;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        private static ISpatialReference FindSpatialReference(String srsCode)
        {
            SpatialReferenceEnvironment spatialReferenceEnvironment = new SpatialReferenceEnvironmentClass();
            ISpatialReferenceFactory3 spatialReferenceFactory = (ISpatialReferenceFactory3)spatialReferenceEnvironment;
            ISpatialReference spatialReference = null;

            // The text after the first colon is the number; for "EPSG:3003", IndexOf gives 4 and
            // pos 5, so 3003 is parsed. With no colon IndexOf returns -1, pos becomes 0 and the
            // whole string is parsed.
            Int32 pos = srsCode.IndexOf(':') + 1;

            // Non-numeric text makes Int32.Parse throw FormatException; code 26591 is then swapped
            // for the configured EPSGDefault before any lookup.
            Int32 srid = Int32.Parse(srsCode.Substring(pos));

            //** caso codice UTM = 26591
            if (srid == 26591)
                srid = Settings.Default.EPSGDefault;

            // A projected system is tried first. An ArgumentException makes it try the same code
            // as a geographic system, and if that also fails a message box is shown and null is
            // returned. Other exception types from the first attempt propagate.
            try
            {

                spatialReference = spatialReferenceFactory.CreateProjectedCoordinateSystem(srid);
            }
            catch (ArgumentException ex)
            {
                try
                {
                    //tento caso coordinate geografiche
                    spatialReference = spatialReferenceFactory.CreateGeographicCoordinateSystem(srid);
                }
                catch (Exception iex)
                {
                   //errore standard 
                   MessageBox.Show("ERRORE: problemi nel caricamento del sistema di riferimento", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

            if (spatialReference != null)
                return spatialReference;
           
            return spatialReference;
        }


        /// <summary>
        /// Writes the Atto's metadata as an XML file with an InfoAtto root and one child element
        /// each for Numero, Ente (from IdEnte), Tipo, Macrotipo, Stato, Data and Anno. The folder
        /// _path must already exist.
        /// </summary>
        private static void BuildXmlfromAtto(Atto _atto,String _path)
        {
            // Numero is used as raw text here, unlike in the group name; for example Numero "0042"
            // gives _path\Atto_0042.xml, and an existing file with that name is overwritten.
            XmlWriter writer = XmlWriter.Create(_path + "\\Atto_" + _atto.Numero + ".xml");

            writer.WriteStartElement("InfoAtto");

            writer.WriteStartElement("Numero");
            writer.WriteString(_atto.Numero);
            writer.WriteEndElement();

            writer.WriteStartElement("Ente");
            writer.WriteString(_atto.IdEnte);
            writer.WriteEndElement();

            writer.WriteStartElement("Tipo");
            writer.WriteString(_atto.Tipo);
            writer.WriteEndElement();

            writer.WriteStartElement("Macrotipo");
            writer.WriteString(_atto.MacroTipo);
            writer.WriteEndElement();

            writer.WriteStartElement("Stato");
            writer.WriteString(_atto.Stato);
            writer.WriteEndElement();

            writer.WriteStartElement("Data");
            writer.WriteString(_atto.Data);
            writer.WriteEndElement();


            writer.WriteStartElement("Anno");
            writer.WriteString(_atto.Anno);
            writer.WriteEndElement();

            // Close ends the still-open InfoAtto root element and flushes the file; the method
            // returns without it only if an earlier write throws.
            writer.Close();
        }

    }

}
