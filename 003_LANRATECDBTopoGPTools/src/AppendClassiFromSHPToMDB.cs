using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// Geoprocessing tool that loads the downloaded data of a zone into the proposal's class MDB:
    /// every shapefile of the class folder is appended to the MDB class of the same name (and every
    /// table of it, a dBASE file with no shapefile, to the MDB table of the same name), and the
    /// zone of the layers folder (zona\dt_zona_aggiornamento) replaces the content of
    /// ZONA_AGGIORNAMENTO. Fields are matched by name; a shapefile keeps only the first ten
    /// characters of a name, so an MDB field also takes the shapefile field named by its first ten.
    /// </summary>
    [Guid("3d0c6a52-8f4e-4b7a-9c21-5e7b0a1d6f34")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("LANRATEC.DBTopo.GPTools.AppendClassiFromSHPToMDB")]
    class AppendClassiFromSHPToMDB : IGPFunction
    {
        IArray m_Parameters;
        IGPUtilities m_GPUtilities;
        string m_ToolName = "AppendClassiFromSHPToMDB";
        string m_metadatafile = "Append_Classi_SHP_MDB.xml";

        const string CartellaZona = "zona";
        const string ShapeZona = "dt_zona_aggiornamento";
        const string ClasseZona = "ZONA_AGGIORNAMENTO";

        public AppendClassiFromSHPToMDB()
        {
            m_GPUtilities = new GPUtilitiesClass();
        }

        #region IGPFunction Members

        /// <summary>
        /// Nome del tool
        /// </summary>
        public string Name
        {
            get
            {
                return m_ToolName;
            }
        }

        /// <summary>
        /// Nome da mostrare nella tool
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "Caricamento classi da shapefile in MDB";
            }
        }

        /// <summary>
        /// Execute reads parameters by position: class folder, layers folder, MDB path, debug flag.
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ArrayClass();
                parameters.Add(Parametro("Cartella shapefile classi", "cartella_classi", esriGPParameterType.esriGPParameterTypeRequired));
                parameters.Add(Parametro("Cartella strati", "cartella_strati", esriGPParameterType.esriGPParameterTypeRequired));
                parameters.Add(Parametro("MDB classi", "mdb_classi", esriGPParameterType.esriGPParameterTypeRequired));
                parameters.Add(Parametro("Debug", "debug", esriGPParameterType.esriGPParameterTypeOptional));
                return parameters;
            }
        }

        static IGPParameterEdit Parametro(string displayName, string name, esriGPParameterType tipo)
        {
            IGPParameterEdit paramInput = new GPParameterClass();
            paramInput.DataType = new GPStringTypeClass() as IGPDataType;
            paramInput.Value = new GPStringClass() as IGPValue;
            paramInput.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
            paramInput.DisplayName = displayName;
            paramInput.Name = name;
            paramInput.ParameterType = tipo;
            return paramInput;
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get
            {
                return 24;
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
                IGPFunctionFactory functionFactory = new ValidateFunctionFactory() as IGPFunctionFactory;
                return functionFactory.GetFunctionName(m_ToolName) as IName;
            }
        }

        /// <summary>
        /// Valida le caratteristiche inserite nei parametri
        /// </summary>
        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            if (m_Parameters == null) m_Parameters = ParameterInfo;

            return m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);
        }

        /// <summary>
        /// All the appends form one edit session of the MDB: saved when every class went in,
        /// discarded on the first error.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel,
                            IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                IGPMessages envMessages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
                if (((IGPMessage)envMessages).IsError())
                    return;

                string cartellaClassi = ((IGPParameter)paramvalues.get_Element(0)).Value.GetAsText();
                string cartellaStrati = ((IGPParameter)paramvalues.get_Element(1)).Value.GetAsText();
                string pathMdb = ((IGPParameter)paramvalues.get_Element(2)).Value.GetAsText();
                bool debug = ((IGPParameter)paramvalues.get_Element(3)).Value.GetAsText().Trim().ToLower() == "true";

                string cartellaZona = Path.Combine(cartellaStrati, CartellaZona);
                if (!Directory.Exists(cartellaClassi) || !Directory.Exists(cartellaZona))
                {
                    message.AddError(2, "Impossibile trovare la cartella delle classi o della zona di aggiornamento.");
                    return;
                }

                IFeatureWorkspace mdb = (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(pathMdb, 0);
                IFeatureWorkspace classi = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(cartellaClassi, 0);
                IFeatureWorkspace zona = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(cartellaZona, 0);

                IWorkspaceEdit mdbEdit = (IWorkspaceEdit)mdb;
                mdbEdit.StartEditing(false);
                mdbEdit.StartEditOperation();
                try
                {
                    int caricate = 0;
                    IEnumerable<string> tabelle = Directory.GetFiles(cartellaClassi, "*.dbf").Where(f => !File.Exists(Path.ChangeExtension(f, ".shp")));
                    foreach (string file in Directory.GetFiles(cartellaClassi, "*.shp").Concat(tabelle))
                    {
                        string nome = Path.GetFileNameWithoutExtension(file);
                        ITable destinazione;
                        try
                        {
                            destinazione = mdb.OpenTable(nome);
                        }
                        catch (COMException)
                        {
                            message.AddWarning(string.Format("La classe {0} non è nel modello a classi: non caricata", nome));
                            continue;
                        }
                        int elementi = Accoda(classi.OpenTable(nome), destinazione);
                        caricate++;
                        if (debug) message.AddMessage(string.Format("{0}: {1} elementi caricati", nome, elementi));
                    }

                    // la zona di aggiornamento della proposta è solo quella scaricata
                    IFeatureClass zonaMdb = mdb.OpenFeatureClass(ClasseZona);
                    ((ITable)zonaMdb).DeleteSearchedRows(null);
                    int zone = Accoda((ITable)zona.OpenFeatureClass(ShapeZona), (ITable)zonaMdb);
                    if (debug) message.AddMessage(string.Format("{0}: {1} elementi caricati", ClasseZona, zone));

                    mdbEdit.StopEditOperation();
                    mdbEdit.StopEditing(true);
                    message.AddMessage(string.Format("Classi caricate: {0}", caricate));
                }
                catch
                {
                    mdbEdit.AbortEditOperation();
                    mdbEdit.StopEditing(false);
                    throw;
                }
            }
            catch (Exception e)
            {
                message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Appends every row (feature) of the shapefile table (class) to the MDB one; returns how many.
        /// </summary>
        static int Accoda(ITable origine, ITable destinazione)
        {
            // indice del campo MDB -> indice del campo shapefile
            Dictionary<int, int> campi = new Dictionary<int, int>();
            for (int i = 0; i < destinazione.Fields.FieldCount; i++)
            {
                IField campo = destinazione.Fields.get_Field(i);
                if (campo.Type == esriFieldType.esriFieldTypeOID || campo.Type == esriFieldType.esriFieldTypeGeometry)
                    continue;
                int indice = origine.FindField(campo.Name);
                if (indice == -1 && campo.Name.Length > 10)
                    indice = origine.FindField(campo.Name.Substring(0, 10));
                if (indice != -1)
                    campi.Add(i, indice);
            }

            int elementi = 0;
            ICursor cursore = origine.Search(null, false);
            for (IRow riga = cursore.NextRow(); riga != null; riga = cursore.NextRow())
            {
                IRow nuova = destinazione.CreateRow();
                if (nuova is IFeature)
                    ((IFeature)nuova).Shape = ((IFeature)riga).ShapeCopy;
                foreach (KeyValuePair<int, int> campo in campi)
                    nuova.set_Value(campo.Key, riga.get_Value(campo.Value));
                nuova.Store();
                elementi++;
            }
            return elementi;
        }
    }
}
