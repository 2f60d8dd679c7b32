// Stand-in of ArcObjects' ADF: the COM releaser and the component category of the geoprocessing
// function factories, recorded in the registry (Mono keeps it in files under MONO_REGISTRY_PATH).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geoprocessing;
using Microsoft.Win32;

namespace ESRI.ArcGIS.ADF
{
    public class ComReleaser
    {
        /// <summary>Releases a COM object; the stand-in's own objects are not COM objects and need no release.</summary>
        public static int ReleaseCOMObject(object o)
        {
            return o != null && Marshal.IsComObject(o) ? Marshal.FinalReleaseComObject(o) : 0;
        }
    }
}

namespace ESRI.ArcGIS.ADF.CATIDs
{
    public static class GPFunctionFactories
    {
        internal const string Categoria = "{8DAA4470-8F99-4212-8169-9506223D8073}";

        // regKey: HKEY_CLASSES_ROOT\CLSID\{clsid}, as regasm hands it to the [ComRegisterFunction]
        static string Chiave(string regKey) => regKey.Substring(regKey.IndexOf('\\') + 1) + @"\Implemented Categories\" + Categoria;

        public static void Register(string regKey) => Registry.ClassesRoot.CreateSubKey(Chiave(regKey)).Close();

        public static void Unregister(string regKey) => Registry.ClassesRoot.DeleteSubKeyTree(Chiave(regKey), false);

        /// <summary>The registered factories: classes of this category, created from their assembly's CodeBase.</summary>
        internal static IEnumerable<IGPFunctionFactory> Registrate()
        {
            using (RegistryKey clsid = Registry.ClassesRoot.OpenSubKey("CLSID"))
                foreach (string nome in clsid?.GetSubKeyNames() ?? new string[0])
                    using (RegistryKey classe = clsid.OpenSubKey(nome))
                    using (RegistryKey categoria = classe.OpenSubKey(@"Implemented Categories\" + Categoria))
                    using (RegistryKey server = classe.OpenSubKey("InprocServer32"))
                    {
                        if (categoria == null || server == null) continue;
                        Assembly assembly = Assembly.LoadFrom(new Uri((string)server.GetValue("CodeBase")).LocalPath);
                        yield return (IGPFunctionFactory)Activator.CreateInstance(assembly.GetType((string)server.GetValue("Class"), true));
                    }
        }
    }
}
