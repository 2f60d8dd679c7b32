/*
 * Exposes a set of custom geoprocessing tools to ArcGIS through one COM-registered function
 * factory. Registration files the class under the geoprocessing function factory category. After
 * that, ArcGIS asks GetFunctionNames for the list of tools, GetFunctionName for the name object of
 * one tool, and GetFunction for a new tool instance. All three lookups depend on the same 26 tool
 * name strings: CreateGPFunctionNames maps an index to a name object, and the two string switches
 * map a name to that index or to the tool class. No state is kept between calls, and every call
 * builds new objects.
 */
using System;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;

namespace LANRATEC.DBTopo.GPTools
{
    /// <summary>
    /// The fixed GUID is the COM class identity under which the factory is registered, and the
    /// CLSID property reports it back at run time.
    /// </summary>
    [Guid("F47995ab-c7a1-4c99-8adf-e022b633ea88")]
    [ComVisible(true)]
    public class ValidateFunctionFactory : IGPFunctionFactory
    {
        /// <summary>
        /// Runs when the assembly is registered for COM. It files this class under the
        /// geoprocessing function factory component category, which is how ArcGIS finds it; regKey
        /// is the registry key handed in by the registration call.
        /// </summary>
        [ComRegisterFunction()]
        static void Reg(String regKey)
        {
            ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Register(regKey);
        }

        /// <summary>
        /// Counterpart of Reg, run on COM unregistration, which removes the class from the same
        /// component category.
        /// </summary>
        [ComUnregisterFunction()]
        static void Unreg(String regKey)
        {
            ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Unregister(regKey);
        }

        /// <summary>
        /// Builds the name object for one tool from its index. Indexes 0 to 25 are the only ones
        /// with content. Each Name set here must equal the matching case string in GetFunction and
        /// GetFunctionName, or the tool is listed but cannot be created.
        /// </summary>
        private IGPFunctionName CreateGPFunctionNames(long index)
        {
            // A new name object is built on every call, so no two callers share one. The fields
            // below are set through the IGPName side of this same object.
            IGPFunctionName functionName = new GPFunctionNameClass();

            switch (index)
            {
                // Category, Description and DisplayName are text shown to the user; in this class
                // only Name is used for lookup, by the switches in GetFunction and
                // GetFunctionName.
                case 0:
                    ((IGPName)functionName).Category = "Convalida Campi";
                    ((IGPName)functionName).Description = "Convalida Campi FeatureClass";
                    ((IGPName)functionName).DisplayName = "Convalida Campi Obbligatori";
                    ((IGPName)functionName).Name = ("ConvalidaCampi");
                    ((IGPName)functionName).Factory = this;
                    // Setting Factory to this links each name object back to the factory that
                    // built it.
                    break;
                case 1:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Controlla coerenza civici e accessi";
                    ((IGPName)functionName).DisplayName = "Controlla coerenza civici e accessi";
                    ((IGPName)functionName).Name = ("CoerenzaCivici");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 2:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Controlla coerenza area e sottoaree";
                    ((IGPName)functionName).DisplayName = "Controlla coerenza area e sottoaree";
                    ((IGPName)functionName).Name = ("CoerenzaArea");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 3:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Controlla coerenza linea e sottotratti";
                    ((IGPName)functionName).DisplayName = "Controlla coerenza linea e sottotratti";
                    ((IGPName)functionName).Name = ("CoerenzaLinea");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 4:
                    ((IGPName)functionName).Category = "Controllo Relazioni";
                    ((IGPName)functionName).Description = "Controlla relazioni 1-N";
                    ((IGPName)functionName).DisplayName = "Controlla relazioni 1-N";
                    ((IGPName)functionName).Name = ("VerificaRelazioniSemplici");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 5:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Controlla coerenza bordi con poligono";
                    ((IGPName)functionName).DisplayName = "Controlla coerenza bordi con poligono";
                    ((IGPName)functionName).Name = ("CoerenzaBordi");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 6:
                    ((IGPName)functionName).Category = "Controllo Relazioni";
                    ((IGPName)functionName).Description = "Controlla relazioni N-M";
                    ((IGPName)functionName).DisplayName = "Controlla relazioni N-M";
                    ((IGPName)functionName).Name = ("VerificaRelazioniComplesse");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 7:
                    ((IGPName)functionName).Category = "Controllo Relazioni";
                    ((IGPName)functionName).Description = "Controlla relazioni mutuamente esclusive";
                    ((IGPName)functionName).DisplayName = "Controlla relazioni mutuamente esclusive";
                    ((IGPName)functionName).Name = ("VerificaRelazioniEsclusive");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 8:
                    ((IGPName)functionName).Category = "Controllo elementi sovrapposti";
                    ((IGPName)functionName).Description = "Controlla elementi sovrapposti  ";
                    ((IGPName)functionName).DisplayName = "Controlla elementi sovrapposti  ";
                    ((IGPName)functionName).Name = ("ControllaSovrapposizioniInterne");
                    ((IGPName)functionName).Factory = this;
                    break;

                case 9:
                    ((IGPName)functionName).Category = "Controllo elementi sovrapposti";
                    ((IGPName)functionName).Description = "Controlla elementi sovrapposti tra feature class";
                    ((IGPName)functionName).DisplayName = "Controlla elementi sovrapposti tra feature class";
                    ((IGPName)functionName).Name = ("ControllaSovrapposizioniEsterne");
                    ((IGPName)functionName).Factory = this;
                    break;

                case 10:
                    ((IGPName)functionName).Category = "Controllo reti geometriche";
                    ((IGPName)functionName).Description = "Reti Geometriche Alfanumeriche";
                    ((IGPName)functionName).DisplayName = "Reti Geometriche Alfanumeriche";
                    ((IGPName)functionName).Name = ("ControllaRetiAlfanumeriche");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 11:
                    ((IGPName)functionName).Category = "Controllo reti geometriche";
                    ((IGPName)functionName).Description = "Reti Geometriche Topologiche";
                    ((IGPName)functionName).DisplayName = "Reti Geometriche Topologiche";
                    ((IGPName)functionName).Name = ("ControllaRetiTopologiche");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 12:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Coerenza Accessi con proiezioni";
                    ((IGPName)functionName).DisplayName = "Coerenza Accessi con proiezioni";
                    ((IGPName)functionName).Name = ("CoerenzaProiezioniAccessi");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 13:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Coerenza Aggregazioni";
                    ((IGPName)functionName).DisplayName = "Coerenza Aggregazioni";
                    ((IGPName)functionName).Name = ("CoerenzaAggregazioni");
                    ((IGPName)functionName).Factory = this;
                    break;

                case 14:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Coerenza Fabbricati con Edifici";
                    ((IGPName)functionName).DisplayName = "Coerenza Fabbricati con Edifici";
                    ((IGPName)functionName).Name = ("CoerenzaFabbricatiEdifici");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 15:
                    ((IGPName)functionName).Category = "Elaborazioni Automa";
                    ((IGPName)functionName).Description = "Calcolo AGVAL";
                    ((IGPName)functionName).DisplayName = "Calcolo AGVAL";
                    ((IGPName)functionName).Name = ("CalcolaAgval");
                    ((IGPName)functionName).Factory = this;
                    break;

                case 16:
                    ((IGPName)functionName).Category = "Elaborazioni Automa";
                    ((IGPName)functionName).Description = "Calcolo Pseudonodi";
                    ((IGPName)functionName).DisplayName = "Calcolo Pseudonodi";
                    ((IGPName)functionName).Name = ("CalcolaPseudonodi");
                    ((IGPName)functionName).Factory = this;
                    break;

                case 17:
                    ((IGPName)functionName).Category = "Elaborazioni Automa";
                    ((IGPName)functionName).Description = "Calcolo Campo Metodo";
                    ((IGPName)functionName).DisplayName = "Calcolo Campo Metodo";
                    ((IGPName)functionName).Name = ("ImpostaCampoMetodo");
                    ((IGPName)functionName).Factory = this;
                    break;

                // Index 18 is also the name object that ValutaDataModifica returns from its
                // FullName property, because that property calls GetFunctionName with
                // "ValutaDataModifica".
                case 18:
                    ((IGPName)functionName).Category = "Elaborazioni Automa";
                    ((IGPName)functionName).Description = "Valuta data modifica elemento";
                    ((IGPName)functionName).DisplayName = "Valuta data modifica elemento";
                    ((IGPName)functionName).Name = ("ValutaDataModifica");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 19:
                    ((IGPName)functionName).Category = "Elaborazioni Automa";
                    ((IGPName)functionName).Description = "Imposta Campi Metadati";
                    ((IGPName)functionName).DisplayName = "Imposta Campi Metadati";
                    ((IGPName)functionName).Name = ("ImpostaMetadati");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 20:
                    ((IGPName)functionName).Category = "Elaborazioni Automa";
                    ((IGPName)functionName).Description = "Verifica POSREL";
                    ((IGPName)functionName).DisplayName = "Verifica POSREL";
                    ((IGPName)functionName).Name = ("VerificaPosrel");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 21:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Verifica Zona di Aggiornamento";
                    ((IGPName)functionName).DisplayName = "Verifica Zona di Aggiornamento";
                    ((IGPName)functionName).Name = ("VerificaZonaAggiornamento");
                    ((IGPName)functionName).Factory = this;
                    break;
                case 22:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Verifica Elementi Sottostanti";
                    ((IGPName)functionName).DisplayName = "Verifica Elementi Sottostanti";
                    ((IGPName)functionName).Name = ("VerificaElementiSottostanti");
                    ((IGPName)functionName).Factory = this;
                    break;
                // Cases 1, 2, 3, 5, 12, 13, 14, 21, 22 and 23 all use the Category string
                // "Controllo Coerenza", and cases 15 to 20 all use "Elaborazioni Automa".
                case 23:
                    ((IGPName)functionName).Category = "Controllo Coerenza";
                    ((IGPName)functionName).Description = "Controlla Reti Lineari Disconnesse";
                    ((IGPName)functionName).DisplayName = "Controlla Reti Lineari Disconnesse";
                    ((IGPName)functionName).Name = ("ControllaRetiLineariDisconnesse");
                    ((IGPName)functionName).Factory = this;
                    break;
                // Tools of the editor that 002 runs by name outside the rules.
                case 24:
                    ((IGPName)functionName).Category = "Strumenti Editor";
                    ((IGPName)functionName).Description = "Caricamento classi da shapefile in MDB";
                    ((IGPName)functionName).DisplayName = "Caricamento classi da shapefile in MDB";
                    ((IGPName)functionName).Name = ("AppendClassiFromSHPToMDB");
                    ((IGPName)functionName).Factory = this;
                    break;
                // This is the only tool whose DisplayName and Description differ, so the shorter
                // text is what appears as its title.
                case 25:
                    ((IGPName)functionName).Category = "Strumenti Editor";
                    ((IGPName)functionName).Description = "Calcolo resa grafica degli strati";
                    ((IGPName)functionName).DisplayName = "Calcolo resa grafica";
                    ((IGPName)functionName).Name = ("CalcoloRG");
                    ((IGPName)functionName).Factory = this;
                    break;
                // An index outside 0 to 25 falls through and returns a name object with no Name,
                // Category or Factory set, not null.
                default:
                    break;
            }

            // Returned as IGPFunctionName. Callers cast it to IGPName, which works because the
            // same GPFunctionNameClass object implements both interfaces.
            return functionName;
        }

        /// <summary>
        /// The factory's own name as reported to ArcGIS. It is not a tool name and none of the
        /// switches below match it.
        /// </summary>
        public string Name
        {
            get { return "ValidaProposta"; }
        }

        /// <summary>
        /// Short alias string the factory reports alongside Name.
        /// </summary>
        public string Alias
        {
            get { return "valida"; }
        }

        /// <summary>
        /// Built again on every read from the class's own Guid attribute, so it cannot drift from
        /// that attribute.
        /// </summary>
        public UID CLSID
        {
            get
            {
                UID pUID = new UIDClass();
                // Format "B" gives the braced, hyphenated form, here
                // {f47995ab-c7a1-4c99-8adf-e022b633ea88}. Guid.ToString writes hex digits in lower
                // case, so the upper-case F in the attribute comes out as f.
                pUID.Value = this.GetType().GUID.ToString("B");
                return pUID;
            }
        }

        /// <summary>
        /// Maps a tool name to a new tool object. The switch is an exact, case-sensitive string
        /// comparison, so "convalidacampi" returns null. Each call creates a fresh instance, so no
        /// tool object is reused across calls to this factory.
        /// </summary>
        public IGPFunction GetFunction(string Name)
        {
            switch (Name)
            {
                // These case strings must stay identical to the ones in GetFunctionName and to the
                // Name values in CreateGPFunctionNames. A tool's own name field, such as
                // m_ToolName in ValutaDataModifica, is also sent back through this factory by its
                // FullName property.
                case "ConvalidaCampi":
                    // The class created need not share the tool name, as with ConvalidaCampi and
                    // ValidaCampiObbligatori, so the mapping from name to class exists only in
                    // this switch.
                    return new ValidaCampiObbligatori();

                case "CoerenzaCivici":
                    return new CoerenzaCiviciAccessi();

                case "CoerenzaArea":
                    return new CoerenzaAreaSottoaree();

                case "CoerenzaLinea":
                    return new CoerenzaLineaTratti();

                case "VerificaRelazioniSemplici":
                    return new VerificaRelazioniSemplici();

                case "VerificaRelazioniComplesse":
                    return new VerificaRelazioniComplesse();

                case "VerificaRelazioniEsclusive":
                    return new VerificaRelazioniEsclusive();

                case "CoerenzaBordi":
                    return new CoerenzaBordiPoligoni();

                case "ControllaSovrapposizioniInterne":
                    return new ControllaSovrapposizioniInterne();

                case "ControllaSovrapposizioniEsterne":
                    return new ControllaSovrapposizioniEsterne();

                case "ControllaRetiAlfanumeriche":
                    return new ControllaRetiAlfanumeriche();

                case "ControllaRetiTopologiche":
                    return new ControllaRetiTopologiche();

                case "CoerenzaProiezioniAccessi":
                    return new CoerenzaProiezioniAccessi();

                case "CoerenzaAggregazioni":
                    return new CoerenzaAggregazioni();

                case "CoerenzaFabbricatiEdifici":
                    return new CoerenzaFabbricatiEdifici();

                case "CalcolaAgval":
                    return new CalcolaAgval();

                case "CalcolaPseudonodi":
                    return new CalcolaPseudonodi();

                case "ImpostaCampoMetodo":
                    return new ImpostaCampoMetodo();

                case "ValutaDataModifica":
                    return new ValutaDataModifica();

                case "ImpostaMetadati":
                    return new ImpostaMetadati();

                case "VerificaPosrel":
                    return new VerificaPosrel();

                case "VerificaZonaAggiornamento":
                    return new VerificaZonaAggiornamento();

                case "VerificaElementiSottostanti":
                    return new VerificaElementiSottostanti();

                case "ControllaRetiLineariDisconnesse":
                    return new ControllaRetiLineariDisconnesse();

                case "AppendClassiFromSHPToMDB":
                    return new AppendClassiFromSHPToMDB();

                case "CalcoloRG":
                    return new CalcoloRG();

                // Unknown names land here. A null string also matches no case in a C# string
                // switch and reaches this default.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves a tool name to its index and returns the name object from
        /// CreateGPFunctionNames; for example, "CalcolaAgval" goes to index 15. The cases are not
        /// all in index order (CoerenzaBordi comes before VerificaRelazioniComplesse), but each
        /// string points at the index whose Name is that same string.
        /// </summary>
        public IGPName GetFunctionName(string Name)
        {
            IGPName functionName = new GPFunctionNameClass();
            switch (Name)
            {
                case "ConvalidaCampi":
                    // The cast succeeds because the returned object is a GPFunctionNameClass,
                    // which implements IGPName as well as IGPFunctionName.
                    return (IGPName)CreateGPFunctionNames(0);

                case "CoerenzaCivici":
                    return (IGPName)CreateGPFunctionNames(1);

                case "CoerenzaArea":
                    return (IGPName)CreateGPFunctionNames(2);

                case "CoerenzaLinea":
                    return (IGPName)CreateGPFunctionNames(3);

                case "VerificaRelazioniSemplici":
                    return (IGPName)CreateGPFunctionNames(4);

                case "CoerenzaBordi":
                    return (IGPName)CreateGPFunctionNames(5);

                case "VerificaRelazioniComplesse":
                    return (IGPName)CreateGPFunctionNames(6);

                case "VerificaRelazioniEsclusive":
                    return (IGPName)CreateGPFunctionNames(7);

                case "ControllaSovrapposizioniInterne":
                    return (IGPName)CreateGPFunctionNames(8);

                case "ControllaSovrapposizioniEsterne":
                    return (IGPName)CreateGPFunctionNames(9);

                case "ControllaRetiAlfanumeriche":
                    return (IGPName)CreateGPFunctionNames(10);

                case "ControllaRetiTopologiche":
                    return (IGPName)CreateGPFunctionNames(11);

                case "CoerenzaProiezioniAccessi":
                    return (IGPName)CreateGPFunctionNames(12);

                case "CoerenzaAggregazioni":
                    return (IGPName)CreateGPFunctionNames(13);

                case "CoerenzaFabbricatiEdifici":
                    return (IGPName)CreateGPFunctionNames(14);

                case "CalcolaAgval":
                    return (IGPName)CreateGPFunctionNames(15);

                case "CalcolaPseudonodi":
                    return (IGPName)CreateGPFunctionNames(16);

                case "ImpostaCampoMetodo":
                    return (IGPName)CreateGPFunctionNames(17);

                case "ValutaDataModifica":
                    return (IGPName)CreateGPFunctionNames(18);

                case "ImpostaMetadati":
                    return (IGPName)CreateGPFunctionNames(19);

                case "VerificaPosrel":
                    return (IGPName)CreateGPFunctionNames(20);
                case "VerificaZonaAggiornamento":
                    return (IGPName)CreateGPFunctionNames(21);
                case "VerificaElementiSottostanti":
                    return (IGPName)CreateGPFunctionNames(22);
                case "ControllaRetiLineariDisconnesse":
                    return (IGPName)CreateGPFunctionNames(23);
                case "AppendClassiFromSHPToMDB":
                    return (IGPName)CreateGPFunctionNames(24);
                case "CalcoloRG":
                    return (IGPName)CreateGPFunctionNames(25);

                // Unknown names give null here, unlike an out-of-range index in
                // CreateGPFunctionNames, which gives an unnamed object.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lists every tool the factory exposes, in index order 0 to 25. A tool missing from this
        /// list does not appear in the toolbox even if GetFunction can create it.
        /// </summary>
        public IEnumGPName GetFunctionNames()
        {
            // EnumGPNameClass is filled through its IArray side and handed back through its
            // IEnumGPName side; both are the same object.
            IArray paArray = new EnumGPNameClass();

            // Adding a tool takes a new case in CreateGPFunctionNames, GetFunction and
            // GetFunctionName, plus a line here with the next index. The order of these calls is
            // the order in which the enumeration yields the tools.
            paArray.Add(CreateGPFunctionNames(0));
            paArray.Add(CreateGPFunctionNames(1));
            paArray.Add(CreateGPFunctionNames(2));
            paArray.Add(CreateGPFunctionNames(3));
            paArray.Add(CreateGPFunctionNames(4));
            paArray.Add(CreateGPFunctionNames(5));
            paArray.Add(CreateGPFunctionNames(6));
            paArray.Add(CreateGPFunctionNames(7));
            paArray.Add(CreateGPFunctionNames(8));
            paArray.Add(CreateGPFunctionNames(9));
            paArray.Add(CreateGPFunctionNames(10));
            paArray.Add(CreateGPFunctionNames(11));
            paArray.Add(CreateGPFunctionNames(12));
            paArray.Add(CreateGPFunctionNames(13));
            paArray.Add(CreateGPFunctionNames(14));
            paArray.Add(CreateGPFunctionNames(15));
            paArray.Add(CreateGPFunctionNames(16));
            paArray.Add(CreateGPFunctionNames(17));
            paArray.Add(CreateGPFunctionNames(18));
            paArray.Add(CreateGPFunctionNames(19));
            paArray.Add(CreateGPFunctionNames(20));
            paArray.Add(CreateGPFunctionNames(21));
            paArray.Add(CreateGPFunctionNames(22));
            paArray.Add(CreateGPFunctionNames(23));
            paArray.Add(CreateGPFunctionNames(24));
            paArray.Add(CreateGPFunctionNames(25));


            // The cast works because paArray was created as an EnumGPNameClass.
            return (IEnumGPName)paArray;
        }

        /// <summary>
        /// Returning null means the factory adds no geoprocessing environment settings of its own.
        /// </summary>
        public IEnumGPEnvironment GetFunctionEnvironments()
        {
            return null;
        }
    }
}
