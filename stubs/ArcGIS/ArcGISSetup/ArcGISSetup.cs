// Stand-in for the part of ArcGIS Desktop's setup that the installer relies on: it records the
// installed release in HKLM\SOFTWARE\ESRI\ArcGIS, value RealVersion (under Wow6432Node with /64,
// where a 32-bit setup writes on a 64-bit Windows). Under Mono the registry lives in files under
// MONO_REGISTRY_PATH.
// ArcGISSetup <RealVersion> [/64]     e.g. ArcGISSetup 10.8.1
using System;
using System.Linq;
using Microsoft.Win32;

namespace ArcGISSetup
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string version = args.FirstOrDefault(a => !a.StartsWith("/"));
            if (version == null)
            {
                Console.Error.WriteLine("ArcGISSetup: indicare la versione, es. 10.8.1");
                return 1;
            }
            bool wow64 = args.Any(a => a.Equals("/64", StringComparison.OrdinalIgnoreCase));
            string path = wow64 ? @"SOFTWARE\Wow6432Node\ESRI\ArcGIS" : @"SOFTWARE\ESRI\ArcGIS";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                key.SetValue("RealVersion", version);
            Console.WriteLine(@"HKLM\" + path + " RealVersion = " + version);
            return 0;
        }
    }
}
