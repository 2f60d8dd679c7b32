using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ESRI.ArcGIS.Geometry;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    public class PropostaAggiornamento
    {
        public Int32 ObjectID { get; set; }
        public String Id { get; set; }
        public String Nome { get; set; }
        public String NomeNormalizzato
        {
            get
            {
                Char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
                // Nome must not be null, because the query enumerates it. Every invalid file-name
                // character becomes '_', one for one, so the length is kept.
                String name_norm = new string((from ch in Nome select InvalidFileNameChars.Contains(ch) ? '_' : ch).ToArray());
                return name_norm;
            }
        }
        public String Descrizione { get; set; }
        public String Note { get; set; }
        public String VersioneRepository { get; set; }
        public Boolean Ridotta { get; set; }
        /// <summary>
        /// IGeometry is a COM interface that XmlSerializer cannot handle. It is left out, so a
        /// deserialized proposal comes back without its zone.
        /// </summary>
        [XmlIgnore()]
        public IGeometry ZonaAggiornamento { get; set; }
        public StatoProposta Stato { get; set; }
        public TipoProposta Tipo { get; set; }
        public DateTime DataCreazione { get; set; }
        public DateTime DataUltimaModifica { get; set; }
        public frmFonti.Fonte FontePredefinita { get; set; }
        public List<String> Allegati { get; set; }
        public Int32 IdFonte { get; set; }
        /// <summary>
        /// indica se è stato avviato il ripristino del ridotto con avvio del canale
        /// per gestirne il ripristino definitivo (sovrascrivere DB con il backup)
        /// </summary>
        public Boolean RestoreBackupPending { get; set; }

        public Boolean ImportRidottaAvviata { get; set; }

        /// <summary>
        /// il Nome della proposta e il nome della cartella che la contiene non coincidono
        /// se il nome contiene carartteri non ammessi vengono sostituiti da _
        /// </summary>
        public String CartellaPrincipale
        {
            get
            {
                // Every folder and file path below is derived from this, so changing Nome moves
                // all of them.
                String DirName = Properties.Resources.PREFISSO_DIRECTORY_PROPOSTA + Nome;
                Char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
                // The prefix goes through the same replacement as the name. With Nome "A/B", the
                // folder segment is the prefix followed by "A_B", so the name can never create a
                // subfolder or leave PathRepositoryLocale. A null Nome yields just the prefix
                // here, while NomeNormalizzato throws on it.
                String DirName_norm = new string((from ch in DirName select InvalidFileNameChars.Contains(ch) ? '_' : ch).ToArray());
                String folderName = Path.Combine(Properties.Settings.Default.PathRepositoryLocale, DirName_norm);
                return folderName;
            }
        }

        public String CartellaAllegati
        {
            get
            {
                String path_allegati = Path.Combine(CartellaPrincipale, Properties.Resources.PATH_ALLEGATI);
                return path_allegati;
            }
        }

        public String CartellaAllegatiPdARidotta
        {
            get
            {
                String path_allegati = Path.Combine(this.CartellaAllegati, Properties.Resources.PATH_ALLEGATI_SOTTOCARTELLA_PDA_RIDOTTA);
                return path_allegati;
            }
        }

        public String CartellaBackup
        {
            get
            {
                String path_backup = Path.Combine(CartellaPrincipale, Properties.Resources.PATH_BACKUP);
                return path_backup;
            }
        }

        public String CartellaDownload
        {
            get
            {
                String path_download = Path.Combine(CartellaPrincipale, Properties.Resources.PATH_DOWNLOAD);
                return path_download;
            }
        }

        public String CartellaUpload
        {
            get
            {
                String path_upload = Path.Combine(CartellaPrincipale, Properties.Resources.PATH_UPLOAD);
                return path_upload;
            }
        }

        public String CartellaImport
        {
            get
            {
                String path_import = Path.Combine(CartellaPrincipale, Properties.Resources.PATH_IMPORT);
                return path_import;
            }
        }

        public String ProgettoMXD
        {
            get
            {
                // The project file uses the normalized name without the directory prefix, inside
                // the main folder.
                return Path.Combine(CartellaPrincipale, this.NomeNormalizzato + ".mxd");
            }
        }

        public String WorkspaceClassiEdit
        {
            get
            {
                String path_mdb = this.PathMdbClassiEdit;
                //se non esiste usiamo il primo db presente nella cartella
                if (File.Exists(path_mdb))
                {
                    return path_mdb;
                }
                else
                {
                    //leggiamo il nome della prima MDB nel percorso
                    DirectoryInfo di = new DirectoryInfo(Path.Combine(this.CartellaPrincipale, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_EDIT));
                    // The fallback takes whatever .mdb GetFiles lists first, because the
                    // enumeration order is not defined. If the folder does not exist, GetFiles
                    // throws. If it has no .mdb, the caller gets an empty string.
                    FileInfo mdb = di.GetFiles("*.mdb").FirstOrDefault();
                    if (mdb != null) return mdb.FullName;
                    return String.Empty;
                }
            }
        }

        public String PathMdbClassiEdit
        {
            get
            {
                // This is the expected location. WorkspaceClassiEdit falls back from it when the
                // file is absent.
                return Path.Combine(Path.Combine(this.CartellaPrincipale, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_EDIT), Properties.Resources.NOME_FILE_MDB);
            }
        }

        public String WorkspaceClassiOrig
        {
            get
            {
                return Path.Combine(CartellaPrincipale, Properties.Resources.PATH_PRENOTAZIONE_CLASSI_ORIG);
            }
        }

        public String WorkspaceStratiEdit
        {
            get
            {
                return Path.Combine(CartellaPrincipale, Properties.Resources.PATH_PRENOTAZIONE_STRATI_EDIT);
            }
        }

        public String WorkspaceStratiOrig
        {
            get
            {
                return Path.Combine(CartellaPrincipale, Properties.Resources.PATH_PRENOTAZIONE_STRATI);
            }
        }

        // 31/01/2020: conservo i dati del dialog della fine validità impostata per migliorare l'esperienza d'uso
        public DateTime? DataFineValiditaImpostata { get; set; }

        public PropostaAggiornamento()
        {
            // Allegati is set here so a new proposal starts with an empty list, not null.
            Allegati = new List<String>();
            // -1 is the value a proposal has until IdFonte is assigned.
            IdFonte = -1;
        }

        #region gestione valori di default classi edit

        private static readonly Lazy<XmlSerializer> serializerValoriDefault = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(List<ValoriDefaultClasse>), new XmlRootAttribute("ValoriDefaultProposta")));

        /// <summary>
        /// restituisce i valori di default per la proposta
        /// NOTA: questi valori non corrispondono ai valori di default dei campi della classe ma a quelli che l'utente ha impostato per la proposta
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ValoriDefaultClasse> GetValoriDefaultProposta()
        {
            try
            {
                List<ValoriDefaultClasse> valori_default = new List<ValoriDefaultClasse>();

                //leggiamo il valore di default dal file XML
                //Se il file non esiste ritorniamo una lista vuota
                String dir_proposta = this.CartellaPrincipale;
                String path_valori_default = Path.Combine(dir_proposta, Properties.Resources.NOME_FILE_VALORI_DEFAULT_PROPOSTA);
                if (File.Exists(path_valori_default))
                {
                    // Root name and element names make a file like <ValoriDefaultProposta><class
                    // Classe="X"><field name="A" default="1"/></class></ValoriDefaultProposta>.
                    XmlSerializer serializer = serializerValoriDefault.Value;
                    using (TextReader reader = new StreamReader(path_valori_default))
                    {
                        Object result = serializer.Deserialize(reader);
                        valori_default = (List<ValoriDefaultClasse>)result;
                    }
                }

                // The list comes back sorted by class. It is empty when the file is missing and
                // null when reading or parsing throws, so callers must tell those two cases apart.
                return valori_default.OrderBy(elem => elem.Classe).ToList();
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.GetValoriDefaultProposta: Errore nella lettura dei valori di default per la proposta con Id {0} ", this.Id), ex);
                return null;
            }
        }

        private Boolean SalvaValoriDefaultProposta(IEnumerable<ValoriDefaultClasse> valoriDefaultProposta)
        {
            try
            {
                String dir_proposta = this.CartellaPrincipale;
                String path_valori_default = Path.Combine(dir_proposta, Properties.Resources.NOME_FILE_VALORI_DEFAULT_PROPOSTA);
                // This root name must match the one used by every reader, or the file written here
                // cannot be read back. The serializer is built for List<ValoriDefaultClasse>, so
                // callers must pass an actual List; every caller passes one.
                XmlSerializer serializer = serializerValoriDefault.Value;
                XmlSerializerNamespaces customNamespace = new XmlSerializerNamespaces();
                customNamespace.Add("", "");
                // StreamWriter truncates the existing file, so each save replaces the whole
                // default-value set with the list passed in.
                using (TextWriter writer = new StreamWriter(path_valori_default))
                {
                    serializer.Serialize(writer, valoriDefaultProposta, customNamespace);
                }

                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.SalvaValoriDefaultProposta: Errore nel salvataggio dei valori di default per la proposta con Id {0}", this.Id), ex);
                return false;
            }
        }

        public Boolean SalvaSingoloValoreDefaultProposta(String classe, ValoreDefaultCampo valoreDefault)
        {
            try
            {
                if (String.IsNullOrEmpty(classe)) return false;
                //leggiamo tutti i valori di default dal file XML
                List<ValoriDefaultClasse> valori_default = this.GetValoriDefaultProposta().ToList();
                //cerchiamo i valori di default per la classe presente
                ValoriDefaultClasse valori_default_classe = valori_default.FirstOrDefault(elem => elem.Classe.ToLower() == classe.ToLower());
                if(valori_default_classe != null)
                {
                    List<ValoreDefaultCampo> listValDef = valori_default_classe.ValoriDefault.ToList();
                    // The field is appended even when one with the same name is already present.
                    // Lookups by field then see only the first match.
                    listValDef.Add(valoreDefault);
                    valori_default_classe.ValoriDefault = listValDef.ToArray();

                    //salviamo i valori di dafault della classe nel file XML
                    this.SalvaValoriDefaultProposta(valori_default.OrderBy(val => val.Classe).ToList());
                }
                else
                {
                    valori_default_classe = new ValoriDefaultClasse() { Classe = classe };
                    List<ValoreDefaultCampo> listValDef = new List<ValoreDefaultCampo>() { valoreDefault };
                    valori_default_classe.ValoriDefault = listValDef.ToArray();
                    valori_default.Add(valori_default_classe);
                    //salviamo i valori di dafault della classe nel file XML
                    this.SalvaValoriDefaultProposta(valori_default.OrderBy(val => val.Classe).ToList());
                }
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.SalvaSingoloValoreDefaultProposta: Errore nel salvataggio del valore di default per la proposta con Id {0} ", this.Id), ex);
                return false;
            }
        }

        public Boolean AggiungiValoriDefaultProposta(IEnumerable<ValoriDefaultClasse> valoriDefaultProposta)
        {
            try
            {
                if (valoriDefaultProposta == null) return false;
                //leggiamo tutti i valori di default dal file XML
                List<ValoriDefaultClasse> valori_default = this.GetValoriDefaultProposta().ToList();
                foreach (ValoriDefaultClasse valoriDefaultClasse in valoriDefaultProposta)
                {
                    //cerchiamo i valori di default per la classe presente
                    ValoriDefaultClasse valori_default_classe = valori_default.FirstOrDefault(elem => elem.Classe.ToLower() == valoriDefaultClasse.Classe.ToLower());
                    if (valori_default_classe != null)
                    {
                        List<ValoreDefaultCampo> listValDef = valori_default_classe.ValoriDefault.ToList();
                        listValDef.AddRange(valoriDefaultClasse.ValoriDefault);
                        valori_default_classe.ValoriDefault = listValDef.ToArray();
                    }
                    else
                    {
                        // A new entry keeps the caller's spelling of the class name. Later matches
                        // ignore case.
                        valori_default_classe = new ValoriDefaultClasse() { Classe = valoriDefaultClasse.Classe };
                        List<ValoreDefaultCampo> listValDef = new List<ValoreDefaultCampo>();
                        listValDef.AddRange(valoriDefaultClasse.ValoriDefault);
                        valori_default_classe.ValoriDefault = listValDef.ToArray();
                        valori_default.Add(valori_default_classe);
                    }
                }

                // Unlike the single-value writers, this saves in merge order.
                // GetValoriDefaultProposta sorts on read, but GetValoriDefaultByClasse does not.
                this.SalvaValoriDefaultProposta(valori_default);

                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.AggiungiValoriDefaultProposta: Errore nell'aggiunta dei valore di default per la proposta con Id {0} ", this.Id), ex);
                return false;
            }
        }

        public Boolean RimuoviValoriDefaultProposta(IEnumerable<ValoriDefaultClasse> valoriDefaultDaRimuovere)
        {
            try
            {
                // An empty or null request returns false and leaves the file untouched.
                if (valoriDefaultDaRimuovere == null || !valoriDefaultDaRimuovere.Any()) return false;
                //leggiamo tutti i valori di default dal file XML
                List<ValoriDefaultClasse> valori_default = this.GetValoriDefaultProposta().ToList();
                //esaminiamo ciascun valore di default da rimuovere
                foreach (ValoriDefaultClasse valoriDefaultDaRim in valoriDefaultDaRimuovere)
                {
                    //Cerchiamo la classe
                    String nomeClasse = valoriDefaultDaRim.Classe.ToLower();
                    // The match lowercases both sides, so "Edificio" and "EDIFICIO" name the same
                    // entry.
                    ValoriDefaultClasse valori_default_classe = valori_default.FirstOrDefault(elem => elem.Classe.ToLower() == nomeClasse);
                    // This drops the whole class entry; the field list in the argument is ignored.
                    // Only one entry per requested class is removed.
                    if (valori_default_classe != null) valori_default.Remove(valori_default_classe);
                }

                this.SalvaValoriDefaultProposta(valori_default);

                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.RimuoviValoriDefaultProposta: Errore nella rimozione dei valore di default per la proposta con Id {0} ", this.Id), ex);
                return false;
            }
        }

        public IEnumerable<ValoriDefaultClasse> GetValoriDefaultByClasse(String classe)
        {
            try
            {
                List<ValoriDefaultClasse> valori_default = new List<ValoriDefaultClasse>();

                //leggiamo il valore di default dal file XML
                //Se il file non esiste ritorniamo una lista vuota
                String dir_proposta = this.CartellaPrincipale;
                String path_valori_default = Path.Combine(dir_proposta, Properties.Resources.NOME_FILE_VALORI_DEFAULT_PROPOSTA);
                if (File.Exists(path_valori_default))
                {
                    XmlSerializer serializer = serializerValoriDefault.Value;
                    using (TextReader reader = new StreamReader(path_valori_default))
                    {
                        Object result = serializer.Deserialize(reader);
                        valori_default = (List<ValoriDefaultClasse>)result;
                    }
                }
                // A null classe throws inside the filter and the method returns null. More than
                // one item is returned only if the file repeats a class.
                return valori_default.Where(elem => elem.Classe.ToLower() == classe.ToLower()).ToList();
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.GetValoriDefaultByClasse: Errore nella lettura dei valori di default per la proposta con Id {0} ", this.Id), ex);
                return null;
            }
        }

        public Boolean AggiornaSingoloValoreDefaultProposta(String classe, ValoreDefaultCampo valoreDefault)
        {
            try
            {
                if (String.IsNullOrEmpty(classe)) return false;
                //leggiamo tutti i valori di default dal file XML
                List<ValoriDefaultClasse> valori_default = this.GetValoriDefaultProposta().ToList();
                //cerchiamo i valori di default per la classe presente
                ValoriDefaultClasse valori_default_classe = valori_default.FirstOrDefault(elem => elem.Classe.ToLower() == classe.ToLower());
                if (valori_default_classe != null)
                {
                    List<ValoreDefaultCampo> listValDef = valori_default_classe.ValoriDefault.ToList();
                    ValoreDefaultCampo valoreDef = listValDef.FirstOrDefault(val => val.NomeCampo.ToLower() == valoreDefault.NomeCampo.ToLower());
                    // This only changes a field that already exists. If the class or field is
                    // missing, nothing is written and the method still returns true.
                    if (valoreDef != null)
                    {
                        valoreDef.Valore = valoreDefault.Valore;
                        this.SalvaValoriDefaultProposta(valori_default.OrderBy(val => val.Classe).ToList());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.AggiornaSingoloValoreDefaultProposta: Errore nel salvataggio del valore di default per la proposta con Id {0} ", this.Id), ex);
                return false;
            }
        }

        public ValoreDefaultCampo GetValoriDefaultByClasseAndCampo(String classe, String nomeCampo)
        {
            try
            {
                // Returns null when an argument is empty, the file or class is missing, the field
                // is absent, or the read fails.
                if (String.IsNullOrEmpty(classe) || String.IsNullOrEmpty(nomeCampo)) return null;
                List<ValoriDefaultClasse> valori_default = new List<ValoriDefaultClasse>();

                //leggiamo il valore di default dal file XML
                //Se il file non esiste ritorniamo null
                String dir_proposta = this.CartellaPrincipale;
                String path_valori_default = Path.Combine(dir_proposta, Properties.Resources.NOME_FILE_VALORI_DEFAULT_PROPOSTA);
                if (File.Exists(path_valori_default))
                {
                    XmlSerializer serializer = serializerValoriDefault.Value;
                    using (TextReader reader = new StreamReader(path_valori_default))
                    {
                        Object result = serializer.Deserialize(reader);
                        valori_default = (List<ValoriDefaultClasse>)result;
                    }
                }
                ValoriDefaultClasse valori_default_classe = valori_default.FirstOrDefault(elem => elem.Classe.ToLower() == classe.ToLower());
                if (valori_default_classe != null)
                {
                    // Field names also match case-insensitively. With duplicate fields, the first
                    // one in file order wins.
                    ValoreDefaultCampo valoreDef = valori_default_classe.ValoriDefault.FirstOrDefault(elem => elem.NomeCampo.ToLower() == nomeCampo.ToLower());
                    return valoreDef;
                }
                return null;
            }
            catch (Exception ex)
            {
                UiUtils.log_error(String.Format("PropostaAggiornamento.GetValoriDefaultByClasse: Errore nella lettura dei valori di default per la proposta con Id {0} ", this.Id), ex);
                return null;
            }
        }

        #endregion

        public override string ToString()
        {
            return Nome;
        }
    }

    /// <summary>
    /// These XML names are the element and attribute names in the saved file. Renaming them makes
    /// existing files unreadable.
    /// </summary>
    [XmlType("class")]
    public class ValoriDefaultClasse
    {
        [XmlAttribute("Classe")]
        public String Classe { get; set; }
        [XmlElement("field")]
        public ValoreDefaultCampo[] ValoriDefault { get; set; }
    }

    public class ValoreDefaultCampo
    {
        [XmlAttribute("name")]
        public String NomeCampo { get; set; }
        [XmlAttribute("default")]
        public String Valore { get; set; }
    }
}
