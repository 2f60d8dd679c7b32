// Stand-in for ArcGIS's ESRIRegAddIn.exe (ArcGIS Desktop is not on this machine).
// ESRIRegAddIn "<file>.esriAddIn" [/s]   copies the package into the user's AddIns folder,
//                                        <Documents>\ArcGIS\AddIns\Desktop<version>\<AddInID>\
// ESRIRegAddIn <AddInID> /u [/s]         removes it again.
// <version> is the ArcGIS release recorded by its setup (RealVersion, "10.8.1" gives "10.8").
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace ESRIRegAddIn
{
    public static class Program
    {
        static readonly XNamespace AddIns = "http://schemas.esri.com/Desktop/AddIns";

        // "/u", "/s", "/p:desktop"; a path of this machine may start with '/' too, but has more separators
        static bool IsSwitch(string argument)
        {
            return argument.StartsWith("/") && argument.IndexOfAny(new[] { '/', '\\' }, 1) < 0;
        }

        public static int Main(string[] args)
        {
            string argument = args.FirstOrDefault(a => !IsSwitch(a));
            // /s is accepted but changes nothing here: this stub only writes to the console and
            // never shows a dialog, unlike ESRIRegAddIn, which reports in a message box unless /s
            // is given.
            bool remove = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase));
            if (argument == null)
            {
                Console.Error.WriteLine("ESRIRegAddIn: nessun add-in indicato");
                return 1;
            }
            try
            {
                string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ArcGIS", "AddIns", "Desktop" + DesktopVersion());
                if (remove)
                {
                    string folder = Path.Combine(root, argument.Trim());
                    if (!Directory.Exists(folder)) throw new DirectoryNotFoundException("Add-in non installato: " + argument);
                    Directory.Delete(folder, true);
                    Console.WriteLine("Add-in rimosso: " + argument);
                    return 0;
                }
                string package = Path.GetFullPath(Path.DirectorySeparatorChar == '\\' ? argument : argument.Replace('\\', '/'));
                string addInId;
                using (ZipArchive zip = ZipFile.OpenRead(package))
                using (Stream config = zip.GetEntry("Config.xml").Open())
                    addInId = XDocument.Load(config).Root.Element(AddIns + "AddInID").Value.Trim();
                string destination = Path.Combine(root, addInId);
                Directory.CreateDirectory(destination);
                File.Copy(package, Path.Combine(destination, Path.GetFileName(package)), true);
                Console.WriteLine("Add-in installato: " + addInId + " in " + destination);
                return 0;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("ESRIRegAddIn: " + exc.Message);
                return 1;
            }
        }

        static string DesktopVersion()
        {
            foreach (string path in new[] { @"SOFTWARE\ESRI\ArcGIS", @"SOFTWARE\Wow6432Node\ESRI\ArcGIS" })
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    string version = key?.GetValue("RealVersion") as string;
                    if (version != null) return string.Join(".", version.Split('.').Take(2));
                }
            throw new InvalidOperationException("ArcGIS Desktop non installato (RealVersion assente)");
        }
    }
}
