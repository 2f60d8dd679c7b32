// Stand-in of AUTOMA, the region's converter from the class model (the proposal's MDB) to the layer
// model (strati: shapefiles and dBASE tables in a folder), which no part of the product holds. The
// editor runs it by name among the tools of its toolbox: here it is the one tool of a GP function
// factory of its own, registered as 003's is (ESRIRegAsm <Automa.dll> /p:desktop).
//   AUTOMA <class MDB> <layers folder>
// It converts the shipped model; each layer feature gets a new ID_F, its class code ID_CV, the class
// feature's ID_E and its symbol code CODCS (EDI 100 + EDI_TY, TRS 200 + EST_SEDE, NOD 300 + GST_TY):
//   EDI.shp (EDI), TRS.shp (road elements EST_GLI), NOD.shp (junctions GST_GPT), SEZIONE.shp (SEZIONE, CODCS 3),
//   POSREL.dbf (ID_F of the building, Posrel: one row per cadastral building FAB of it, from 1),
//   AGGIORNAMENTO.dbf (the class table), EDI_RG/TRS_RG/NOD_RG.dbf (the layers' rendering, empty).
// Features whose validity ended (DT_FIN_VAL) are left out. A data note is a message tagged [W]; a
// class of the model missing from the MDB is a warning (the layer isn't made); a failure is an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;

namespace Automa
{
    [Guid("5d2a9c41-7e3b-4f80-b6a2-0c9e8d1f4a37")]
    [ComVisible(true)]
    public class FabbricaAutoma : IGPFunctionFactory
    {
        [ComRegisterFunction]
        static void Reg(string regKey) => GPFunctionFactories.Register(regKey);

        [ComUnregisterFunction]
        static void Unreg(string regKey) => GPFunctionFactories.Unregister(regKey);

        public string Name => "Automa";
        public string Alias => "automa";
        public UID CLSID => new UIDClass { Value = GetType().GUID.ToString("B") };
        public IGPFunction GetFunction(string Name) => Name == Conversione.Nome ? new Conversione() : null;

        public IGPName GetFunctionName(string Name) => Name != Conversione.Nome ? null
            : new GPFunctionNameClass { Name = Conversione.Nome, DisplayName = "Conversione da classi a strati", Category = "Automa", Factory = this };

        public IEnumGPName GetFunctionNames()
        {
            var nomi = new EnumGPNameClass();
            nomi.Add(GetFunctionName(Conversione.Nome));
            return nomi;
        }

        public IEnumGPEnvironment GetFunctionEnvironments() => null;
    }

    class Conversione : IGPFunction
    {
        internal const string Nome = "AUTOMA";
        const string AvvisoDati = "[W]";
        IArray parametri;

        public string Name => Nome;
        public string DisplayName => "Conversione da classi a strati";
        public object GetRenderer(IGPParameter pParam) => null;
        public int HelpContext => 0;
        public string HelpFile => "";
        public bool IsLicensed() => true;
        public string MetadataFile => "";
        public UID DialogCLSID => null;
        public IName FullName => (IName)new FabbricaAutoma().GetFunctionName(Nome);

        public IArray ParameterInfo
        {
            get
            {
                IArray elenco = new ArrayClass();
                foreach (string[] p in new[] { new[] { "percorso_classi", "MDB delle classi" }, new[] { "percorso_strati", "Cartella degli strati" } })
                    elenco.Add(new GPParameterClass { Name = p[0], DisplayName = p[1], DataType = new GPStringTypeClass(), Value = new GPStringClass(),
                                                      Direction = esriGPParameterDirection.esriGPParameterDirectionInput, ParameterType = esriGPParameterType.esriGPParameterTypeRequired });
                return elenco;
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            if (parametri == null) parametri = ParameterInfo;
            return new GPUtilitiesClass().InternalValidate(parametri, paramvalues, updateValues, true, envMgr);
        }

        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            string percorsoClassi = ((IGPParameter)paramvalues.get_Element(0)).Value.GetAsText();
            string percorsoStrati = ((IGPParameter)paramvalues.get_Element(1)).Value.GetAsText();
            try
            {
                var classi = (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(percorsoClassi, 0);
                Directory.CreateDirectory(percorsoStrati.Replace('\\', '/'));
                var strati = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(percorsoStrati, 0);
                var modifica = (IWorkspaceEdit)strati;
                modifica.StartEditing(false);
                try
                {
                    new Strati(classi, strati, message).Converti();
                    modifica.StopEditing(true);
                }
                catch
                {
                    modifica.StopEditing(false);
                    throw;
                }
            }
            catch (Exception e)
            {
                message.AddError(1, "Conversione da classi a strati non riuscita\n" + e.Message);
            }
        }

        /// <summary>The conversion of one MDB into one folder.</summary>
        sealed class Strati
        {
            readonly IFeatureWorkspace classi, strati;
            readonly IGPMessages messaggi;
            readonly Dictionary<string, string> idfEdifici = new Dictionary<string, string>();

            internal Strati(IFeatureWorkspace classi, IFeatureWorkspace strati, IGPMessages messaggi)
            {
                this.classi = classi;
                this.strati = strati;
                this.messaggi = messaggi;
            }

            internal void Converti()
            {
                Strato("EDI", "EDI", esriGeometryType.esriGeometryPolygon, "EDI_TY", 100, (f, idf) => idfEdifici[Testo(f, "ID_E")] = idf);
                Strato("EST_GLI", "TRS", esriGeometryType.esriGeometryPolyline, "EST_SEDE", 200);
                Strato("GST_GPT", "NOD", esriGeometryType.esriGeometryPoint, "GST_TY", 300);
                Sezione();
                Posrel();
                Aggiornamento();
                foreach (string strato in new[] { "EDI", "TRS", "NOD" })
                    Crea(strato + "_RG", null, "ID_F", "ID_CV", "ID_SY:int", "SCALA:int", "ANGLE:double", "TIPO_SY:int");
            }

            /// <summary>One layer feature for each current feature of a class.</summary>
            void Strato(string classe, string nome, esriGeometryType tipo, string campoCodice, int baseCodice, Action<IFeature, string> convertita = null)
            {
                IFeatureClass sorgente = Classe(classe, nome);
                if (sorgente == null) return;
                var strato = (IFeatureClass)Crea(nome, tipo, "ID_F", "ID_CV", "ID_E", "CODCS");
                int n = 0;
                foreach (IFeature f in Correnti(sorgente))
                {
                    if (f.Shape == null || f.Shape.IsEmpty)
                    {
                        messaggi.AddMessage(string.Format("{0} {1} {2}: elemento senza geometria, non convertito", AvvisoDati, classe, Testo(f, "ID_E")));
                        continue;
                    }
                    object tipoElemento = f.get_Value(f.Fields.FindField(campoCodice));
                    string idf = Guid.NewGuid().ToString();
                    Nuova(strato, f.ShapeCopy, "ID_F", idf, "ID_CV", nome, "ID_E", Testo(f, "ID_E"),
                          "CODCS", (baseCodice + (tipoElemento is DBNull ? 0 : Convert.ToInt32(tipoElemento))).ToString());
                    convertita?.Invoke(f, idf);
                    n++;
                }
                messaggi.AddMessage(string.Format("{0}: {1} elementi da {2}", nome, n, classe));
            }

            void Sezione()
            {
                IFeatureClass sorgente = Classe("SEZIONE", "SEZIONE");
                if (sorgente == null) return;
                var strato = (IFeatureClass)Crea("SEZIONE", esriGeometryType.esriGeometryPolygon, "ID_F", "ID_CV", "CODCS", "TY_E", "ID_E", "TY_SEZ", "NOME", "SCALA:int", "ID_AGG:int");
                int n = 0;
                foreach (IFeature f in Correnti(sorgente))
                {
                    IFeature sezione = strato.CreateFeature();
                    sezione.Shape = f.ShapeCopy;
                    Imposta(sezione, new object[] { "ID_F", Guid.NewGuid().ToString(), "ID_CV", "SEZ", "CODCS", "3" });
                    Copia(f, sezione, "TY_E", "ID_E", "TY_SEZ", "NOME", "SCALA", "ID_AGG");
                    sezione.Store();
                    n++;
                }
                messaggi.AddMessage(string.Format("SEZIONE: {0} elementi da SEZIONE", n));
            }

            /// <summary>The relative position of each building's cadastral buildings.</summary>
            void Posrel()
            {
                IFeatureClass fabbricati = Classe("FAB", "POSREL");
                if (fabbricati == null) return;
                ITable posrel = Crea("POSREL", null, "ID_F", "Posrel:int");
                ILookup<string, IFeature> perEdificio = Correnti(fabbricati).ToLookup(f => Testo(f, "EDI_ID_E"));
                foreach (KeyValuePair<string, string> edificio in idfEdifici)
                {
                    int posizione = 0;
                    foreach (IFeature fabbricato in perEdificio[edificio.Key])
                        Riga(posrel, "ID_F", edificio.Value, "Posrel", ++posizione);
                    if (posizione == 0) messaggi.AddMessage(string.Format("{0} EDI {1}: edificio senza fabbricati, posizione relativa non calcolata", AvvisoDati, edificio.Key));
                }
            }

            void Aggiornamento()
            {
                ITable sorgente;
                try { sorgente = classi.OpenTable("AGGIORNAMENTO"); }
                catch (COMException) { messaggi.AddWarning("Tabella AGGIORNAMENTO assente nel modello a classi: tabella non prodotta"); return; }
                ITable tabella = Crea("AGGIORNAMENTO", null, "ID_AGG:int", "DATA_AGG:date", "TIPO_AGG:int", "TP_PROC_AM", "ID_PROP_AG:int", "DESCRIZ", "ENTE", "OPERATORE", "DT_INI:date", "DT_FIN:date", "SCALA:int");
                ICursor cursore = sorgente.Search(null, false);
                for (IRow r = cursore.NextRow(); r != null; r = cursore.NextRow())
                {
                    IRow riga = tabella.CreateRow();
                    Copia(r, riga, Enumerable.Range(0, tabella.Fields.FieldCount).Select(i => tabella.Fields.get_Field(i).Name).ToArray());
                    riga.Store();
                }
            }

            IFeatureClass Classe(string classe, string strato)
            {
                try { return classi.OpenFeatureClass(classe); }
                catch (COMException)
                {
                    messaggi.AddWarning(string.Format("Classe {0} assente nel modello a classi: {1} non prodotto", classe, strato));
                    return null;
                }
            }

            static IEnumerable<IFeature> Correnti(IFeatureClass classe)
            {
                IQueryFilter filtro = classe.FindField("DT_FIN_VAL") < 0 ? null : new QueryFilterClass { WhereClause = "DT_FIN_VAL IS NULL" };
                IFeatureCursor cursore = classe.Search(filtro, false);
                for (IFeature f = cursore.NextFeature(); f != null; f = cursore.NextFeature()) yield return f;
            }

            static string Testo(IRow riga, string campo)
            {
                int i = riga.Fields.FindField(campo);
                return i < 0 ? "" : Convert.ToString(riga.get_Value(i));
            }

            /// <summary>A new dataset of the folder (an earlier one of that name is replaced); a field is "NOME" (text) or "NOME:int|double|date".</summary>
            ITable Crea(string nome, esriGeometryType? tipo, params string[] campi)
            {
                if (((IWorkspace2)strati).get_NameExists(esriDatasetType.esriDTAny, nome)) ((IDataset)strati.OpenTable(nome)).Delete();
                var elenco = new FieldsClass();
                elenco.AddField(new FieldClass { Name_2 = "FID", Type_2 = esriFieldType.esriFieldTypeOID, IsNullable_2 = false });
                foreach (string[] c in campi.Select(c => c.Split(':')))
                    elenco.AddField(new FieldClass { Name_2 = c[0], Type_2 = c.Length == 1 ? esriFieldType.esriFieldTypeString : c[1] == "int" ? esriFieldType.esriFieldTypeInteger
                                                     : c[1] == "double" ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeDate, Length_2 = c.Length == 1 ? 254 : 0 });
                if (tipo == null) return strati.CreateTable(nome, elenco, null, null, "");
                elenco.AddField(new FieldClass { Name_2 = "Shape", Type_2 = esriFieldType.esriFieldTypeGeometry, GeometryDef_2 = new GeometryDefClass { GeometryType_2 = tipo.Value } });
                return (ITable)strati.CreateFeatureClass(nome, elenco, null, null, esriFeatureType.esriFTSimple, "Shape", "");
            }

            static void Nuova(IFeatureClass strato, IGeometry forma, params object[] valori)
            {
                IFeature f = strato.CreateFeature();
                f.Shape = forma;
                Imposta(f, valori);
                f.Store();
            }

            static void Riga(ITable tabella, params object[] valori)
            {
                IRow r = tabella.CreateRow();
                Imposta(r, valori);
                r.Store();
            }

            /// <summary>The values of the fields both rows have, by name.</summary>
            static void Copia(IRow da, IRow a, params string[] campi)
            {
                foreach (string campo in campi.Where(c => da.Fields.FindField(c) >= 0 && a.Fields.FindField(c) >= 0 && a.Fields.get_Field(a.Fields.FindField(c)).Type != esriFieldType.esriFieldTypeOID))
                    a.set_Value(a.Fields.FindField(campo), da.get_Value(da.Fields.FindField(campo)));
            }

            static void Imposta(IRow riga, object[] valori)
            {
                for (int i = 0; i < valori.Length; i += 2) riga.set_Value(riga.Fields.FindField((string)valori[i]), valori[i + 1]);
            }
        }
    }
}
