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
        /// <summary>
        /// For a single-user install, this id names the folder under the user's AddIns that
        /// receives the package.
        /// </summary>
        const string AddInID = "{c3686638-51bd-4f45-955c-bb3460563c38}";
        const string Pacchetto = @"bin/LANRATEC.DBTopo.EditorArcGIS.esriAddIn";

        static string Installa(string allUsers)
        {
            string target = Ambiente.NuovaCartella("target");
            // allUsers is "1" for all users and "" for a single user.
            InstallHost.Program.Installa(target, allUsers, "");
            return target;
        }

        static string Impostazione(string target, string nome)
        {
            // The settings are read from the config file inside the .esriAddIn package, which is
            // opened as a zip.
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(target, Pacchetto)))
            using (Stream config = zip.GetEntry("Install/LANRATEC.DBTopo.EditorArcGIS.dll.config").Open())
                return XDocument.Load(config).Descendants("setting").Single(s => (string)s.Attribute("name") == nome).Element("value").Value;
        }

        static RegistryKey CartelleAddIn()
        {
            // An all-users install adds a value under this key, named by the bin path, with the
            // data "EditorDBTopo".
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
            // The repository path is joined with a backslash, not through Path.Combine.
            Assert.Equal(target + @"\LocalRepository", Impostazione(target, "PathRepositoryLocale"));
            using (RegistryKey cartelle = CartelleAddIn())
                Assert.Equal("EditorDBTopo", cartelle.GetValue(Path.Combine(target, "bin")));

            // Answering "Yes" to the single "Avviso" dialog removes the whole repository.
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

            // Answering "No" keeps Repository.mdb, but the template folder is still removed.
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
