/*
 * Geoprocessing tool that checks a feature layer or table view for missing mandatory values and
 * malformed UUIDs, and logs each failing row into an error feature class. The framework reads
 * ParameterInfo and calls Validate to describe and check the eight parameters. Execute then reads
 * those parameters by position, resolves the input and error classes, and scans the rows matching
 * the where clause. For each row, VerificaCampiObbligatori and VerificaCampiUUID each add at most
 * one FeatureError and update an error count and blocking flag passed by reference. The errors go
 * to UiUtils.InserisciFeatureErroreClassi in one batch, and the tool reports the blocking flag and
 * the count as two messages.
 */
using ESRI.ArcGIS.ADF;
using Helpers;
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LANRATEC.DBTopo.GPTools
{
  public class ValidaCampiObbligatori : IGPFunction
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ValidaCampiObbligatori()
    {
      // Used for parameter validation and for unpacking and decoding parameter values in Validate
      // and Execute.
      m_GPUtilities = new GPUtilitiesClass();
    }

    #region Private members
    /// <summary>
    /// Filled on the first Validate call from ParameterInfo, then passed to InternalValidate in
    /// Execute.
    /// </summary>
    private IArray m_Parameters;
    private IGPUtilities m_GPUtilities;
    private string m_metadatafile = "Convalida_campi.xml";
    /// <summary>
    /// Returned by Name and passed to ValidateFunctionFactory by FullName to obtain the function
    /// name.
    /// </summary>
    private string m_ToolName = "ConvalidaCampi";

    /// <summary>
    /// Prefix of the error codes: missing mandatory values get "01" appended, giving "0101", and
    /// malformed UUIDs get "02", giving "0102".
    /// </summary>
    private string codeTool = "01"; 

    #endregion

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
      get { return "Valida Campi"; }
    }

    public IArray ParameterInfo
    {
      get
      {
        // A fresh array is built on each read. Order matters because Execute reads values by
        // index: 0 input, 1 key fields, 2 UUID fields, 3 extra mandatory fields, 4 where clause, 5
        // error class, 6 error level, 7 derived output.
        IArray parameters = new ArrayClass();

        //Input Feature Class
          IGPDataType featureLayerType = new GPFeatureLayerTypeClass();
          IGPDataType tableViewType = new GPTableViewTypeClass(); 

          // The composite type accepts either a table view or a feature layer; Execute tries to
          // decode a feature layer first, then a table.
          IGPCompositeDataType comp = new GPCompositeDataTypeClass();
          comp.AddDataType(tableViewType);
          comp.AddDataType(featureLayerType);    

        IGPParameterEdit3 param = new GPParameterClass();
        param.DataType = comp;
        param.Value = new GPFeatureLayerClass();
        param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        param.DisplayName = "Input Data";
        param.Name = "input_data";
        param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
        parameters.Add(param);

        //Campi Chiave Primaria
        param = new GPParameterClass();
        // Required list of key field names; a missing value in any of them makes the result
        // blocking.
        IGPMultiValueType chiaviMultiValueType = new GPMultiValueTypeClass();
        IGPDataType chiaviStringType = new GPStringTypeClass();
        chiaviMultiValueType.MemberDataType = chiaviStringType;
        IGPMultiValue chiaviMultiValue = new GPMultiValueClass();
        chiaviMultiValue.MemberDataType = chiaviStringType;
        param.Name = "campi_chiave";
        param.DisplayName = "Campi chiave";
        param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
        param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        param.DataType = chiaviMultiValueType;
        param.Value = chiaviMultiValue;
        parameters.Add(param);

        //Campi UUID
        param = new GPParameterClass();
        // Optional; only non-empty values in these fields are checked against the UUID patterns.
        IGPMultiValueType uuidMultiValueType = new GPMultiValueTypeClass();
        IGPDataType uuidStringType = new GPStringTypeClass();
        uuidMultiValueType.MemberDataType = uuidStringType;
        IGPMultiValue uuidMultiValue = new GPMultiValueClass();
        // This uses chiaviStringType, created for the key fields parameter, not uuidStringType.
        // Both are string types.
        uuidMultiValue.MemberDataType = chiaviStringType;
        param.Name = "campi_uuid";
        param.DisplayName = "Campi UUID";
        param.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
        param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        param.DataType = uuidMultiValueType;
        param.Value = uuidMultiValue;
        parameters.Add(param);

        //Campi da validare
        param = new GPParameterClass();
        // Fields listed here are treated as mandatory even when the schema allows nulls.
        IGPMultiValueType aggiuntiviMultiValueType = new GPMultiValueTypeClass();
        IGPDataType aggiuntiviStringType = new GPStringTypeClass();
        aggiuntiviMultiValueType.MemberDataType = aggiuntiviStringType;
        IGPMultiValue aggiuntiviMultiValue = new GPMultiValueClass();
        aggiuntiviMultiValue.MemberDataType = aggiuntiviStringType;
        param.Name = "campi_forced";
        param.DisplayName = "Campi obbligatori aggiuntivi";
        param.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
        param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        param.DataType = aggiuntiviMultiValueType;
        param.Value = aggiuntiviMultiValue;
        parameters.Add(param);

          //se definito, clausola where
          param = new GPParameterClass();
        // Optional; Execute puts this text into the query filter unchanged.
        param.DataType = new GPStringTypeClass();
        param.Value = new GPStringClass();
        param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        param.DisplayName = "Clausola Where";
        param.Name = "clausola_where";
        param.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
        parameters.Add(param);

        //Feature class degli errori
        param = new GPParameterClass();
        // Declared as input although the tool writes into it: error rows are appended to this
        // class.
        param.DataType = new GPFeatureLayerTypeClass();
        param.Value = new GPFeatureLayerClass();
        param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        param.DisplayName = "Input Features Error";
        param.Name = "input_features_error";
        param.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
        parameters.Add(param);

        //Livello errore
        param = new GPParameterClass();
        // Optional text that ends up in TIPO_ERR of each error row.
        param.DataType = new GPStringTypeClass();
        param.Value = new GPStringClass();
        param.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        param.DisplayName = "Livello errore ";
        param.Name = "clausola_error";
        param.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
        parameters.Add(param);

        //Feature in output
        IGPParameterEdit3 param2 = new GPParameterClass();
        param2.DataType = new GPFeatureLayerTypeClass();
        param2.Value = new GPFeatureLayerClass();
        param2.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
        param2.DisplayName = "Output FeatureClassErrori";
        param2.Name = "out_featureclasserrori";
        param2.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
        parameters.Add(param2);

        return parameters;
      }
    }

    public int HelpContext
    {
      get { return 0; }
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

    #region Unused members
    public object GetRenderer(IGPParameter pParam)
    {
      return null;
    }
    public ESRI.ArcGIS.esriSystem.UID DialogCLSID
    {
      get { return null; }
    }
    #endregion

    public ESRI.ArcGIS.esriSystem.IName FullName
    {
      get
      {
        IGPFunctionFactory functionFactory = new ValidateFunctionFactory();
        return (IName)functionFactory.GetFunctionName(m_ToolName);
      }
    }

    public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
    {
      // Parameter descriptions are built once and reused on later calls.
      if (m_Parameters == null)
        m_Parameters = ParameterInfo;

      IGPMessages messages = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, updateValues, true, envMgr);  //Final true means to use pControlEdit if available. It wont be here
       
      IGPMessage messagesbase = (IGPMessage)messages;  // this cast is required to access the IsError method
      if (messagesbase.IsError())
        return messages;  // if there are errors, return anyway
      return messages; 
    }

    public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
    {
      try
      {
       // NumeroErrori counts failed checks, so one row can add two. blocking becomes true when a
       // key field value is missing or any UUID is malformed.
       int NumeroErrori = 0;
       bool blocking = false;
            
        // do the internal validate to initialize ParameterInfo (m_Parameters) and to setup default environment settings
        IGPMessages InternalValidateMessage = m_GPUtilities.InternalValidate(m_Parameters, paramvalues, false, false, envMgr);
        IGPMessage MessageBase = (IGPMessage)InternalValidateMessage;  // this cast is required to access the IsError method
        if (MessageBase.IsError())
        {
          // On invalid parameters the tool still emits the flag and count ("False", "0"), in the
          // same order as after a normal run.
          message.AddMessage(blocking.ToString());
          message.AddMessage(NumeroErrori.ToString());
          return;
        }
        
        IGPParameter3 param = (IGPParameter3)paramvalues.get_Element(0);
        IGPValue gpValue = m_GPUtilities.UnpackGPValue(param);
        IFeatureClass featFeaturesClass = null;
        ITable tableClass = null;
        IClass InputIClass = null;  // this means that parameter 0 will be compared to this.
        IQueryFilter inputQF;
        // Decoding a table view as a feature layer can throw; that is swallowed so table-view
        // decoding can follow.
        try
        {
          m_GPUtilities.DecodeFeatureLayer(gpValue, out featFeaturesClass, out inputQF);
          InputIClass = featFeaturesClass;
        }
        catch { }

        if (featFeaturesClass == null)
        {
          m_GPUtilities.DecodeTableView(gpValue, out tableClass, out inputQF);
          InputIClass = tableClass;
        }
                
        // Neither decode produced a class, so there is nothing to scan.
        if (featFeaturesClass == null && tableClass == null)
        {
          message.AddError(2, string.Format("Impossibile aprire il dataset {0}.", gpValue.GetAsText()));
          return;
        }
        
        param = (IGPParameter3)paramvalues.get_Element(1);
        gpValue = m_GPUtilities.UnpackGPValue(param);
        IGPMultiValue ChiaviInput = (IGPMultiValue)gpValue;
        List<string> campiChiave = new List<string>();

        for (int i = 0; i < ChiaviInput.Count; i++)
        {
            // Each key name must exist in the input's fields. The first unknown name throws, the
            // outer catch reports it as a tool error, and no row is checked; the UUID and
            // extra-field lists below follow the same rule.
            int index =  InputIClass.Fields.FindField(ChiaviInput.get_Value(i).GetAsText());
            if (index == -1)
                throw new Exception("I campi chiave da validare non sono corretti"); 
            campiChiave.Add( ChiaviInput.get_Value(i).GetAsText());
        }
        

        param = (IGPParameter3)paramvalues.get_Element(2);
        gpValue = m_GPUtilities.UnpackGPValue(param);
        IGPMultiValue campiUUIDInput = (IGPMultiValue)gpValue;
        List<string> campiUUID =new List<string>();

        for (int i = 0; i < campiUUIDInput.Count; i++)
        {
            int index = InputIClass.Fields.FindField(campiUUIDInput.get_Value(i).GetAsText());
            if (index == -1)
                throw new Exception(string.Format("Il campo {0} di tipo UUID non esiste", campiUUIDInput.get_Value(i).GetAsText()));
            campiUUID.Add(campiUUIDInput.get_Value(i).GetAsText());
        }
           
        
        param = (IGPParameter3)paramvalues.get_Element(3);
        gpValue = m_GPUtilities.UnpackGPValue(param);
        IGPMultiValue campi_aggiuntiviInput = (IGPMultiValue)gpValue;
        List<string> campi_aggiuntivi = new List<string>();

        for (int i = 0; i < campi_aggiuntiviInput.Count; i++)
        {
            int index = InputIClass.Fields.FindField(campi_aggiuntiviInput.get_Value(i).GetAsText());
            if (index == -1)
                throw new Exception("I campi aggiuntivi da validare non sono corretti");
            campi_aggiuntivi.Add(campi_aggiuntiviInput.get_Value(i).GetAsText());
        }
 
        param = (IGPParameter3)paramvalues.get_Element(4);
        // Read directly from the parameter value without unpacking; an empty parameter gives an
        // empty where clause.
        string clausola = param.Value.GetAsText();
        List<FeatureError> listaErrori = new List<FeatureError>();

        param = (IGPParameter3)paramvalues.get_Element(5);
        gpValue = m_GPUtilities.UnpackGPValue(param);
        IFeatureClass errori;
        IQueryFilter fl;
         
        m_GPUtilities.DecodeFeatureLayer(gpValue , out errori, out fl);
        if (errori == null)
        {
            message.AddError(2, "Impossibile aprire il dataset.");
            return;
        }

        param = (IGPParameter3)paramvalues.get_Element(6);
        // Passed to the inserter. Both checks build FeatureError with the five-argument
        // constructor, whose Level is empty, so this text is what every error row receives in
        // TIPO_ERR.
        string ErrorLevel = param.Value.GetAsText();  
       
         // The filter holds only the where-clause text from parameter 4.
         IQueryFilter filtro = new QueryFilterClass(); 
         filtro.WhereClause = clausola;

        if (featFeaturesClass!=null)
        {
            // Both checks run on each row, so a row with a missing key value and a bad UUID adds
            // two errors and raises NumeroErrori by 2.
            foreach (ESRI.ArcGIS.Geodatabase.IFeature feature in featFeaturesClass.SearchIter(filtro,false))
                {
                    VerificaCampiObbligatori(ref NumeroErrori, ref blocking, listaErrori, campiChiave, campi_aggiuntivi, feature);
                    VerificaCampiUUID(ref NumeroErrori, ref blocking, listaErrori, campiUUID, feature);
                }

        }
        else
        {
            foreach (ESRI.ArcGIS.Geodatabase.IRow row in tableClass.SearchIter(filtro, false))
            {
                VerificaCampiObbligatori(ref NumeroErrori, ref blocking, listaErrori, campiChiave, campi_aggiuntivi, row);
                VerificaCampiUUID(ref NumeroErrori, ref blocking, listaErrori, campiUUID, row);
            }
        }          
       
       // With no errors, the error class is not touched.
       if (listaErrori.Count > 0)
        {
            UiUtils.InserisciFeatureErroreClassi(listaErrori,ErrorLevel, errori);
        }

        // First message is the blocking flag as "True" or "False"; the second is the error count.
        message.AddMessage(blocking.ToString());
        message.AddMessage(NumeroErrori.ToString());

      }
      catch (Exception e)
      {
        // Exceptions such as an unknown field name or a failed insert become error code 1 with
        // their message; the flag and count messages are not emitted in that case.
        message.AddError(1, "Impossibile avviare il tool\n" + e.Message);
      }
    }

    /// <summary>
    /// Checks one row. A field is mandatory when it is not nullable, or when it appears in the key
    /// or extra lists, and all missing fields of the row go into a single error.
    /// </summary>
    private void VerificaCampiObbligatori(ref int numErrori, ref bool blocking, List<FeatureError> listaErrori, List<string> listaCampiChiave,
        List<string> listaCampiAggiuntivi, IRow riga)
    {
        string descrizione = string.Empty;
        string attributiErrati = string.Empty;
        bool errore = false;
        for (int i = 0; i < riga.Fields.FieldCount; i++)
        {
            IField campo = riga.Fields.get_Field(i);
            bool blocca = false;

            if (!campo.IsNullable || listaCampiChiave.Contains(campo.Name) || listaCampiAggiuntivi.Contains(campo.Name))
            {
                // The METODO field is never checked, even when it is mandatory.
                if (!campo.Name.Equals("METODO"))
                {
                object valoreAttributo = riga.get_Value(i);
                // DBNull.ToString gives an empty string, so this is safe for null values; a
                // whitespace-only string trims to empty.
                string valoreString = valoreAttributo.ToString().Trim();
                // A value counts as missing when it is DBNull, when a string field is empty after
                // trimming, or when a coded-value domain field holds empty or "0". For example, an
                // integer coded-value field holding 0 is reported as missing.
                if (valoreAttributo == DBNull.Value || ((campo.Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString) && valoreString.Equals(string.Empty)) ||
                        (campo.Domain != null &&
                        campo.Domain.Type == esriDomainType.esriDTCodedValue &&
                        (valoreString.Equals(string.Empty) || valoreString.Equals("0"))
                        ))
                {
                    // Names are prepended, so they read in reverse field order: failures in A,
                    // then B, give "B A ".
                    attributiErrati = campo.Name + " " + attributiErrati;
                    blocca = true;
                    errore = true;
                }
                }
            }
            // Only missing key fields make the result blocking; other missing mandatory fields
            // still produce an error that does not block.
            if (blocca && listaCampiChiave.Contains(campo.Name))
                blocking = true;
        }

        if (errore)
        {
            string id_entita = string.Empty;
            string tipo_entita = string.Empty;

            // Identification failures are ignored, so id and type stay empty, or keep whatever was
            // read before the failure.
            try
            {
                id_entita = GetIdEntita(riga);
                tipo_entita = GetTipoEntita(riga);
            }
            catch (Exception) { }

            string coderr = codeTool + "01";

            // One description lists every failing field plus the table name, so numErrori grows by
            // one per row, not per field.
            descrizione = "I valori per gli attributi obbligatori: " + attributiErrati + " non sono presenti (classe " + ((IDataset)riga.Table).Name + ")";

            // Features pass a copy of their shape, to be buffered on insert; table rows pass null,
            // and the inserter then clears the buffer's shape.
            if (riga is ESRI.ArcGIS.Geodatabase.IFeature)
                listaErrori.Add(new FeatureError(id_entita, tipo_entita, descrizione, coderr, (riga as ESRI.ArcGIS.Geodatabase.IFeature).ShapeCopy));
            else
                listaErrori.Add(new FeatureError(id_entita, tipo_entita, descrizione, coderr, null));

            numErrori = numErrori + 1;
        }
    }

    /// <summary>
    /// Checks the format of the listed UUID fields. Null and blank values pass; only non-empty
    /// values must match GuidTryParse.
    /// </summary>
    private void VerificaCampiUUID(ref int numErrori, ref bool blocking, List<FeatureError> listaErrori, List<string> listaCampiUUID,IRow riga)
    {
        string descrizione = string.Empty;
        string attributiErrati = string.Empty;
        bool errore = false;

        // With no UUID fields, nothing is scanned and the counters are unchanged.
        if (!listaCampiUUID.Any())
            return;

        for (int i = 0; i < riga.Fields.FieldCount; i++)
        {
            IField campo = riga.Fields.get_Field(i);
            bool blocca = false;

            if (listaCampiUUID.Contains(campo.Name))
            {
                object valoreAttributo = riga.get_Value(i);
                if (valoreAttributo != DBNull.Value && valoreAttributo.ToString().Trim().Length > 0)
                {
                    bool flag= GuidTryParse(valoreAttributo.ToString());
                    if (!flag)
                    {
                        attributiErrati = campo.Name + " " + attributiErrati;
                        blocca = true;
                        errore = true;
                    }
                }
            }
            // Once blocca is set, the field is a listed UUID field, so any malformed UUID marks
            // the result as blocking.
            if (blocca && listaCampiUUID.Contains(campo.Name))
                blocking = true;
        }

        if (errore)
        {
            string id_entita = string.Empty;
            string tipo_entita = string.Empty;

            try
            {
                id_entita = GetIdEntita(riga);
                tipo_entita = GetTipoEntita(riga);
            }
            catch (Exception) { }

            // Gives "0102", which separates UUID errors from the "0101" mandatory-value errors in
            // COD_ERR.
            string coderr = codeTool + "02";    

            descrizione = "Il formato UUID dei campi " + attributiErrati + " non è valido (classe " + ((IDataset)riga.Table).Name + ")";

            if (riga is ESRI.ArcGIS.Geodatabase.IFeature)
                listaErrori.Add(new FeatureError(id_entita, tipo_entita, descrizione, coderr, (riga as ESRI.ArcGIS.Geodatabase.IFeature).ShapeCopy));
            else
                listaErrori.Add(new FeatureError(id_entita, tipo_entita, descrizione, coderr, null));
            numErrori = numErrori + 1;
        }
    }

    /// <summary>
    /// Takes the entity type from TY_E when present, otherwise from the first three characters of
    /// the table name, so "TOP_SC_TOP" gives "TOP".
    /// </summary>
    private string GetTipoEntita(IRow riga)
    {
        string tipoEntita = string.Empty;
        int index = riga.Fields.FindField("TY_E");
        if (index == -1)
        {
           // A name shorter than three characters, or a non-string TY_E value such as DBNull in
           // the cast below, throws; the caller catches it and keeps an empty type.
           tipoEntita = ((IDataset)riga.Table).Name.Substring(0, 3);
        }
        else
            tipoEntita = (string)riga.get_Value(riga.Fields.FindField("TY_E"));
        return tipoEntita;
    }
        /// <summary>
        /// Accepts 32 hex digits without separators, or hyphenated 8-4-4-4-12 hex groups optionally
        /// wrapped in braces or parentheses, or a braced, comma-separated list of hex groups. A
        /// null argument throws, but callers pass only ToString results of non-null values.
        /// </summary>
        bool GuidTryParse(string s)
    {
        if (s == null)
            throw new ArgumentNullException("s");
        Regex format = new Regex(
"^[A-Fa-f0-9]{32}$|" +
"^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|" +
"^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$");
        Match match = format.Match(s);
        return match.Success;
    }

        /// <summary>
        /// Reads ID_SC_TOP for table TOP_SC_TOP and ID_E for any other table; the as-cast yields
        /// null for DBNull or non-string values, and that null is stored in the FeatureError as it
        /// is.
        /// </summary>
        private string GetIdEntita(IRow riga)
        {
            string id_entita = string.Empty;
            string nomeTabella = ((IDataset)riga.Table).Name;
            switch (nomeTabella)
            {
                case "TOP_SC_TOP":
                    id_entita = riga.get_Value(riga.Fields.FindField("ID_SC_TOP")) as string;
                    break;
                default:
                    id_entita = (riga.get_Value(riga.Fields.FindField("ID_E")) as string);
                    break;
            }
            return id_entita;
        }
    #endregion

  }
}
