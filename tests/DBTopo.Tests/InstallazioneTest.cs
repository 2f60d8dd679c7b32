using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace DBTopo.Tests
{
    /// <summary>The installer's job, run from its start (the install host) as a user runs it.</summary>
    public class InstallazioneTest
    {
        const string AddInID = "{c3686638-51bd-4f45-955c-bb3460563c38}";
        const string Pacchetto = @"bin/LANRATEC.DBTopo.EditorArcGIS.esriAddIn";

        static string Installa(string allUsers)
        {
            PosaFileMancanti(Path.Combine(Ambiente.CartellaTest, "Setup"));
            string target = Ambiente.NuovaCartella("target");
            InstallHost.Program.Installa(target, allUsers, "");
            return target;
        }

        // The files that later parts of the build produce, where the setup package doesn't hold them yet
        static void PosaFileMancanti(string setup)
        {
            string repository = Path.Combine(setup, "LocalRepository");
            if (!File.Exists(Path.Combine(repository, "Appoggio/Repository.mdb")))
            {
                Directory.CreateDirectory(Path.Combine(repository, "Appoggio"));
                File.WriteAllText(Path.Combine(repository, "Appoggio/Repository.mdb"), "repository");
            }
            if (!File.Exists(Path.Combine(repository, "Template_Shapefile_DBTR.zip")))
                using (ZipArchive zip = ZipFile.Open(Path.Combine(repository, "Template_Shapefile_DBTR.zip"), ZipArchiveMode.Create))
                    using (var w = new StreamWriter(zip.CreateEntry("Template_Shapefile_DBTR/LEGGIMI.txt").Open())) w.Write("template");
            if (!File.Exists(Path.Combine(setup, Pacchetto)))
            {
                Directory.CreateDirectory(Path.Combine(setup, "bin"));
                using (ZipArchive zip = ZipFile.Open(Path.Combine(setup, Pacchetto), ZipArchiveMode.Create))
                {
                    using (var w = new StreamWriter(zip.CreateEntry("Config.xml").Open()))
                        w.Write("<ESRI.Configuration xmlns=\"http://schemas.esri.com/Desktop/AddIns\"><AddInID>" + AddInID + "</AddInID></ESRI.Configuration>");
                    using (var w = new StreamWriter(zip.CreateEntry("Install/LANRATEC.DBTopo.EditorArcGIS.dll").Open())) w.Write("dll");
                    using (var w = new StreamWriter(zip.CreateEntry("Install/LANRATEC.DBTopo.EditorArcGIS.dll.config").Open()))
                        w.Write("<configuration><configSections><sectionGroup name=\"applicationSettings\" type=\"System.Configuration.ApplicationSettingsGroup, System\">" +
                                "<section name=\"LANRATEC.DBTopo.EditorArcGIS.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System\" /></sectionGroup></configSections>" +
                                "<applicationSettings><LANRATEC.DBTopo.EditorArcGIS.Properties.Settings>" +
                                "<setting name=\"PathInstallazione\" serializeAs=\"String\"><value /></setting><setting name=\"PathRepositoryLocale\" serializeAs=\"String\"><value /></setting>" +
                                "</LANRATEC.DBTopo.EditorArcGIS.Properties.Settings></applicationSettings></configuration>");
                }
            }
        }

        static string Impostazione(string target, string nome)
        {
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(target, Pacchetto)))
            using (Stream config = zip.GetEntry("Install/LANRATEC.DBTopo.EditorArcGIS.dll.config").Open())
                return XDocument.Load(config).Descendants("setting").Single(s => (string)s.Attribute("name") == nome).Element("value").Value;
        }

        static RegistryKey CartelleAddIn()
        {
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ESRI\Desktop10.8\Settings\AddInFolders");
        }

        [Fact]
        public void PerTuttiGliUtenti_RegistraLaCartellaDegliAddInEDisinstallaTutto()
        {
            string target = Installa("1");
            string repository = Path.Combine(target, "LocalRepository");

            Assert.True(File.Exists(Path.Combine(repository, "Repository.mdb")));
            Assert.False(Directory.Exists(Path.Combine(repository, "Appoggio")));
            Assert.True(Directory.Exists(Path.Combine(repository, "Template_Shapefile_DBTR")));
            Assert.False(File.Exists(Path.Combine(repository, "Template_Shapefile_DBTR.zip")));
            Assert.False(Directory.Exists(Path.Combine(target, "bin/Unzip")));
            Assert.Equal(target, Impostazione(target, "PathInstallazione"));
            Assert.Equal(target + @"\LocalRepository", Impostazione(target, "PathRepositoryLocale"));
            using (RegistryKey cartelle = CartelleAddIn())
                Assert.Equal("EditorDBTopo", cartelle.GetValue(Path.Combine(target, "bin")));

            using (var risposte = new Risposte("Yes"))
            {
                InstallHost.Program.Disinstalla(target);
                Assert.Equal(new[] { "Avviso" }, risposte.Titoli);
            }
            Assert.False(Directory.Exists(repository));
            Assert.False(File.Exists(Path.Combine(target, Pacchetto)));
            using (RegistryKey cartelle = CartelleAddIn())
                Assert.Null(cartelle.GetValue(Path.Combine(target, "bin")));
        }

        [Fact]
        public void PerUnUtente_CopiaIlPacchettoNegliAddInDellUtenteEConservaIlRepository()
        {
            string target = Installa("");
            string copia = Path.Combine(Ambiente.Home, "ArcGIS/AddIns/Desktop10.8", AddInID, "LANRATEC.DBTopo.EditorArcGIS.esriAddIn");

            Assert.True(File.Exists(copia));
            Assert.Equal(File.ReadAllBytes(Path.Combine(target, Pacchetto)), File.ReadAllBytes(copia));

            using (var risposte = new Risposte("No"))
            {
                InstallHost.Program.Disinstalla(target);
                Assert.Equal(new[] { "Avviso" }, risposte.Titoli);
            }
            Assert.False(File.Exists(copia));
            Assert.True(File.Exists(Path.Combine(target, "LocalRepository/Repository.mdb")));
            Assert.False(Directory.Exists(Path.Combine(target, "LocalRepository/Template_Shapefile_DBTR")));
        }
    }
}
