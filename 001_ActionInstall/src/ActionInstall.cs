using System;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;
using System.Xml.Linq;
using Ionic.Zip;

namespace ActionInstall
{

    /// <summary>
    /// Marks the class as an installer the setup framework will run.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ActionInstall : System.Configuration.Install.Installer
    {
        public ActionInstall() { InitializeComponent(); }

        public override void Install(System.Collections.IDictionary savedState)
        {
            base.Install(savedState);

            // salvataggio dati in ingresso per uso in Commit
            string TargetDir = this.Context.Parameters["DP_TargetDir"].ToString();
            // savedState is kept by the installer framework, so Uninstall and OnCommitted read
            // these values from here. Add throws if a key is already present.
            savedState.Add("TargetDir", TargetDir);
            string AllUsers = this.Context.Parameters["allusers"].ToString();           // 1 = per tutti questo utente , 2 = solo per l'utente corrente
            savedState.Add("AllUsers", AllUsers);
            string Versione64 = this.Context.Parameters["versione64"].ToString();       // "" = Versione32 bit , "64" = Versione 64 bit
            savedState.Add("Versione64", Versione64);
            
            // verifica ed eventuale eliminazione del repository locale
            string pathRepository = Path.Combine(TargetDir, "LocalRepository");
            // File.Copy does not overwrite, so the existing database is deleted before the copy
            // from Appoggio.
            if (File.Exists(Path.Combine(pathRepository, "Repository.mdb")))
            {
                try
                {
                    // The default button is Yes, so pressing Enter keeps the existing proposals.
                    if (MessageBox.Show("ATTENZIONE: E' stata rilevata l'esistenza di un repository locale\ngià esistente, derivante da precedenti installazioni.\n\nSi vuole mantenere questo repository locale ?\n\nScegliendo NO il repository sarà sovrascritto e tutte le proposte\ndi aggiornamento precedentemente create saranno eliminate.",
                        "Avviso", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == System.Windows.Forms.DialogResult.No)
                    {
                        File.Delete(Path.Combine(pathRepository, "Repository.mdb"));
                        File.Copy(Path.Combine(Path.Combine(pathRepository, "Appoggio"), "Repository.mdb"), Path.Combine(pathRepository, "Repository.mdb"));
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Impossibile sovrascrivere il file Repository.mdb contenuto nella cartella " + pathRepository + "\nRimuovere il file manualmente", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                File.Copy(Path.Combine(Path.Combine(pathRepository, "Appoggio"), "Repository.mdb"), Path.Combine(pathRepository, "Repository.mdb"));
            }

            // This runs on every path, so Appoggio must exist here. Its failure is not caught and
            // leaves Install with an exception.
            Directory.Delete(Path.Combine(pathRepository, "Appoggio"), true);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);

            // recupero dati in ingresso salvati in Install
            string TargetDir = savedState["TargetDir"].ToString();           // path dell'installazione
            // Strips one trailing backslash so later concatenations with "\..." give single
            // separators: "C:\App\" becomes "C:\App".
            if (TargetDir.EndsWith("\\")) TargetDir = TargetDir.Remove(TargetDir.Length - 1, 1);
            string AllUsers = savedState["AllUsers"].ToString();             // 1 = per tutti questo utente , 2 = solo per l'utente corrente
            // Only "1" means all users; any other value takes the per-user path.
            bool installaPerTuttiUtente = (AllUsers == "1");
            string Versione64 = savedState["Versione64"].ToString();         // "" = Versione32 bit , "64" = Versione 64 bit
            int VersioneArcMap = CaricaVersioneArcMap(Versione64);           // versione attivata di ArcMap

            string RepositoryDir = TargetDir + @"\LocalRepository";

            // recupera le directory delle componenti drawing installate

            string pathAddIn = TargetDir + @"\bin\LANRATEC.DBTopo.EditorArcGIS.esriAddIn";
            string pathESRI = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles);

            // elimina le cartelle temporanee eventualmente create delle utility
            string pathTempListStyle = RepositoryDir + @"\Template_Shapefile_DBTR";
            try
            {
                // Any failure, including an absent folder, ends in the warning below and uninstall
                // goes on.
                Directory.Delete(pathTempListStyle, true);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Impossibile eliminare i file contenuti nella cartella " + pathTempListStyle + "\nRimuovere i file manualmente", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            // verifica ed eventuale eliminazione del repository locale
            if (File.Exists(RepositoryDir + "\\Repository.mdb"))
            {
                try
                {
                    // The default button is No, so pressing Enter keeps the data. Yes removes the
                    // whole LocalRepository folder, not only the database.
                    if (MessageBox.Show("ATTENZIONE: Si vuole cancellare il repository locale contenente\nla definizione delle proposte di aggiornamento ?\n\n- Scegliere NO se si ha l'intenzione di installare un aggiornamento del programma\n  e si vogliono mantenere le proposte di aggiornamento precedentemente create\n- Scegliere SI per rimuovere completamente il programma e i dati (le proposte\n  di aggiornamento) dal sistema.",
                        "Avviso", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) == System.Windows.Forms.DialogResult.Yes)
                    {
                        Directory.Delete(RepositoryDir, true);
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Impossibile eliminare il file Repository.mdb contenuto nella cartella " + RepositoryDir + "\nRimuovere il file manualmente", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }

            // disinstalla le componenti drawing
            try
            {
                // disinstalla l'Add-In
                unzipFile(pathAddIn, TargetDir + @"\bin\Unzip");
                // The add-in package is a zip. It is unpacked only to read the AddInID from
                // Config.xml, which ESRIRegAddIn needs with /u.
                XDocument addInConfig = XDocument.Load(TargetDir + @"\bin\Unzip\Config.xml");
                XNamespace aml = "http://schemas.esri.com/Desktop/AddIns";
                // Without the namespace, Element returns null and reading Value later throws.
                XElement addInID = addInConfig.Root.Element(aml + "AddInID");

                // All-user installs are registered through an HKLM AddInFolders entry. Per-user
                // installs go through ESRIRegAddIn.
                if (installaPerTuttiUtente)
                {
                    try
                    {
                        string pathAddInFolders = Path.Combine(TargetDir, @"bin");
                        string registryPath = string.Empty;
                        registryPath = GetRegistryPath(Versione64, VersioneArcMap);

                        RegistryKey localKey = Registry.LocalMachine;
                        // CreateSubKey opens the key writable or creates it, which needs rights on
                        // HKLM.
                        RegistryKey myKey = localKey.CreateSubKey(registryPath);
                        RegistryKey settingsKey = myKey.CreateSubKey("Settings");
                        RegistryKey addInFoldersKey = settingsKey.CreateSubKey("AddInFolders");
                        // GetValueNames returns an array, so deleting values inside the loop does
                        // not disturb the iteration.
                        foreach (string valueName in addInFoldersKey.GetValueNames())
                        {
                            string addinFolder = addInFoldersKey.GetValue(valueName).ToString();
                            // Matching is on the data, ignoring case, so every entry pointing to
                            // "EditorDBTopo" is removed whatever its folder.
                            if (addinFolder.ToLower() == "editordbtopo")
                            {
                                addInFoldersKey.DeleteValue(valueName);
                            }
                        }
                        settingsKey.Close();
                        myKey.Close();
                        localKey.Close();
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("Errore: impossibile rimuovere la configurazione per la cartella condivisa degli AddIn nel registro:\n" + exc.Message, "Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                { 
                    Process p = new Process();
                    p.EnableRaisingEvents = false;
                    p.StartInfo.FileName = Path.Combine(pathESRI, @"ArcGIS\bin\ESRIRegAddIn.exe");
                    p.StartInfo.Arguments = addInID.Value + " /u";
                    p.Start();
                    // Waits so the later cleanup of Unzip happens after the tool ends; its exit
                    // code is not read.
                    p.WaitForExit();
                }

            }
            catch (Exception exc)
            {
                MessageBox.Show("Impossibile disinstallare l'Add-In, verificare che i prodotti ESRI siano installati corretamente", "Errore Disinstallazione", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            try
            {
                // disinstalla le componenti di geoprocessing
                Process p = new Process();
                p.EnableRaisingEvents = false;
                p.StartInfo.FileName = Path.Combine(pathESRI, @"ArcGIS\bin\ESRIRegAsm.exe");
                // The path is quoted because it may contain spaces. /u reverses the registration
                // made in OnCommitted.
                p.StartInfo.Arguments = "\"" + Path.Combine(TargetDir + @"\Bin\Toolbox\LANRATEC.DBTopo.GPTools.dll") + "\" /p:desktop /u ";
                p.Start();
                p.WaitForExit();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Impossibile disinstallare i tools di geoprocessing, verificare che i prodotti ESRI siano installati corretamente", "Errore Disinstallazione", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // elimina le cartelle temporanee eventualmente create 
            try
            {
                string pathTemp = TargetDir + @"\bin\Unzip";
                // Unzip may not exist if unpacking the add-in failed above.
                if (Directory.Exists(pathTemp)) Directory.Delete(pathTemp, true);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Impossibile eliminare i file temporanei contenuti nella cartella di installazione a causa di un errore\nI file possono essere rimossi manualmente", "Errore Disinstallazione", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Maps the number from CaricaVersioneArcMap to the Desktop key. An empty versione64 picks
        /// the plain path, and any other value picks the Wow6432Node path. Any version not listed,
        /// including 0, throws.
        /// </summary>
        private static string GetRegistryPath(string versione64, int versioneArcMap)
        {
            string registryPath = string.Empty;
            switch (versioneArcMap)
            {
                case 103:
                    registryPath = versione64 == string.Empty ? @"SOFTWARE\ESRI\Desktop10.3" : @"SOFTWARE\Wow6432Node\ESRI\Desktop10.3";
                    break;
                case 104:
                    registryPath = versione64 == string.Empty ? @"SOFTWARE\ESRI\Desktop10.4" : @"SOFTWARE\Wow6432Node\ESRI\Desktop10.4";
                    break;
                case 105:
                    registryPath = versione64 == string.Empty ? @"SOFTWARE\ESRI\Desktop10.5" : @"SOFTWARE\Wow6432Node\ESRI\Desktop10.5";
                    break;
                case 106:
                    registryPath = versione64 == string.Empty ? @"SOFTWARE\ESRI\Desktop10.6" : @"SOFTWARE\Wow6432Node\ESRI\Desktop10.6";
                    break;
                case 108:
                    registryPath = versione64 == string.Empty ? @"SOFTWARE\ESRI\Desktop10.8" : @"SOFTWARE\Wow6432Node\ESRI\Desktop10.8";
                    break;
                default:
                    throw new NotImplementedException("Versione di ArcMap non supportata");
            }
            return registryPath;
        }

        /// <summary>
        /// Runs after the install is committed, using the values stored by Install.
        /// </summary>
        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);

            // recupero dati in ingresso salvati in Install
            string TargetDir = savedState["TargetDir"].ToString();         // path dell'installazione
            if (TargetDir.EndsWith("\\")) TargetDir = TargetDir.Remove(TargetDir.Length - 1, 1);
            string AllUsers = savedState["AllUsers"].ToString();                            // 1 = per tutti questo utente , 2 = solo per l'utente corrente

            string Versione64 = savedState["Versione64"].ToString();                        // "" = Versione32 bit , "64" = Versione 64 bit
            int VersioneArcMap = CaricaVersioneArcMap(Versione64);                          // versione attivata di ArcMap
            bool installaPerTuttiUtente = (AllUsers == "1");

            string RepositoryDir = TargetDir + @"\LocalRepository";
            string AddInFileFullName = TargetDir + @"\bin\LANRATEC.DBTopo.EditorArcGIS.esriAddIn";

            //**** espande il file LocalRepository\Template_Shapefile_DBTR.zip in LocalRepository (mantenendo la struttura delle cartelle)
            string DataFile = RepositoryDir + @"\Template_Shapefile_DBTR.zip";
            // Unpacking keeps the folder structure of the archive. ZipFile.Read throws if the
            // archive is absent, so this template zip is required.
            unzipFile(DataFile, RepositoryDir);
            File.Delete(DataFile);

            //**** espande il file LocalRepository\ProposteCorso.zip in LocalRepository
            DataFile = RepositoryDir + @"\ProposteCorso.zip";
            // This archive is optional and is unpacked only when present.
            if (File.Exists(DataFile))
            {
                unzipFile(DataFile, RepositoryDir);
                File.Delete(DataFile);
            }

            //**** modifica i path di installazione nei file di configurazione
            unzipFile(AddInFileFullName, TargetDir + @"\bin\Unzip");
            // OpenExeConfiguration opens the given path plus ".config", so the file edited is the
            // settings file next to this dll inside the unpacked package.
            string pathIniFile = TargetDir + @"\bin\Unzip\Install\LANRATEC.DBTopo.EditorArcGIS.dll";
            Configuration loadAppConfig = ConfigurationManager.OpenExeConfiguration(pathIniFile);
            ConfigurationSectionGroup sectionGroup = loadAppConfig.GetSectionGroup("applicationSettings");
            ConfigurationSectionGroup lanratecESRISectionGroup = sectionGroup;
            // The section name must match the settings class exactly; if it is absent the cast
            // gives null and the next line throws out of OnCommitted.
            ClientSettingsSection lanratecESRISection = (ClientSettingsSection)lanratecESRISectionGroup.Sections["LANRATEC.DBTopo.EditorArcGIS.Properties.Settings"];

            // Edits made through ValueXml are not tracked as changes, so ForceSave is what makes
            // Save write the section.
            lanratecESRISection.SectionInformation.ForceSave = true;
            SettingElement elementPathLoc = lanratecESRISection.Settings.Get("PathRepositoryLocale");
            SettingElement elementPathInstalla = lanratecESRISection.Settings.Get("PathInstallazione");
            // For TargetDir "C:\Prog\Editor" this writes PathRepositoryLocale
            // "C:\Prog\Editor\LocalRepository" and PathInstallazione "C:\Prog\Editor".
            elementPathLoc.Value.ValueXml.InnerText = RepositoryDir;
            elementPathInstalla.Value.ValueXml.InnerText = TargetDir;
            loadAppConfig.Save();

            //**** crea il file Addin
            ZipPacchetto(TargetDir + @"\bin\Unzip", AddInFileFullName);

            //**** elimina cartelle temporanee
            Directory.Delete(TargetDir + @"\bin\Unzip", true);

            // installa le componenti di geoprocessing
            string pathESRI = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles);
            // Not in a try block, so a failure to start the tool leaves OnCommitted with an
            // exception.
            Process p = new Process();
            p.EnableRaisingEvents = false;
            p.StartInfo.FileName = Path.Combine(pathESRI, @"ArcGIS\bin\ESRIRegAsm.exe");
            p.StartInfo.Arguments = "\"" + Path.Combine(TargetDir + @"\Bin\Toolbox\LANRATEC.DBTopo.GPTools.dll") + "\" /p:desktop ";
            p.Start();
            p.WaitForExit();

            if (installaPerTuttiUtente)
            {
                try
                {
                    string pathAddInFolders = Path.Combine(TargetDir, @"bin");
                    string registryPath = string.Empty;
                    registryPath = GetRegistryPath(Versione64, VersioneArcMap);

                    RegistryKey localKey = Registry.LocalMachine;
                    RegistryKey myKey = localKey.CreateSubKey(registryPath);
                    RegistryKey settingsKey = myKey.CreateSubKey("Settings");
                    RegistryKey addInFoldersKey = settingsKey.CreateSubKey("AddInFolders");
                    // The value name is the bin folder and its data is "EditorDBTopo". Uninstall
                    // finds the entry by this data, so the two strings must stay in step.
                    addInFoldersKey.SetValue(pathAddInFolders, "EditorDBTopo");
                    addInFoldersKey.Close();
                    settingsKey.Close();
                    myKey.Close();
                    localKey.Close();
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Errore: impossibile configurare la cartella condivisa per gli AddIn nel registro:\n" + exc.Message, "Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // produce le informazioni sulle risorse come l'icona e le stringhe tradotte
                p = new Process();
                p.EnableRaisingEvents = false;
                p.StartInfo.FileName = Path.Combine(pathESRI, @"ArcGIS\bin\ESRIRegAddIn.exe");
                // Per-user registration takes the package path, while uninstall takes the AddInID.
                p.StartInfo.Arguments = "\"" + Path.Combine(TargetDir + @"\bin\LANRATEC.DBTopo.EditorArcGIS.esriAddIn") + "\"";
                p.Start();
                p.WaitForExit();
            }

        }

        private int CaricaVersioneArcMap(string versione64)
        {
            int Versione = 0;

            // cerca nel registro la versione attiva di ArcMap
            try
            {
                string registryPath;
                registryPath = versione64 == String.Empty ? @"SOFTWARE\ESRI\ArcGIS" : @"SOFTWARE\Wow6432Node\ESRI\ArcGIS";

                RegistryKey localKey = Registry.LocalMachine;
                RegistryKey myKey = localKey.OpenSubKey(registryPath);
                var valore = (myKey.GetValue("RealVersion") as string);
                // RealVersion "10.5.1" is cut at the last dot to "10.5", and the dots are dropped
                // to give 105. A value with one dot, such as "10.5", gives 10. A value with no dot
                // leaves 0.
                int pos = valore.LastIndexOf('.');
                if (pos > 0)
                {
                    valore = valore.Substring(0, pos);
                    valore = valore.Replace(".", "");
                    Versione = int.Parse(valore);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Errore: impossibile verificare la versione di ArcMap:\n" + exc.Message, "Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return Versione;
        }

        /// <summary>
        /// Files already on disk are overwritten without prompting, and paths inside the archive
        /// are kept.
        /// </summary>
        private void unzipFile(string zipToUnpack, string unpackDirectory)
        {
            using (var zip = ZipFile.Read(zipToUnpack))
            {
                foreach (ZipEntry e in zip)
                {
                    e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// Subfolders go in under their own names and top-level files at the root, so the layout
        /// matches the unpacked package. Save replaces any existing file at the destination.
        /// </summary>
        private void ZipPacchetto(string _cartellaOrigine, string _pathDestinazione)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                // aggiunge la cartella eventuale dei temi e al cartella Install
                foreach (String dir in System.IO.Directory.GetDirectories(_cartellaOrigine))
                    zip.AddDirectory(dir, Path.GetFileName(dir));
                zip.AddFiles(System.IO.Directory.GetFiles(_cartellaOrigine), "");
                zip.Save(_pathDestinazione);
            }
        }

        protected override void Dispose(bool disposing)
        { 
            if (disposing && (components != null)) 
            { 
                components.Dispose(); 
            } 
            base.Dispose(disposing); 
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary> 
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion Component Designer generated code

        #region Variabili locali
        private System.ComponentModel.IContainer components = null;
        #endregion
    }
}
