// Stand-in for ArcGIS's ESRIRegAsm.exe (ArcGIS Desktop is not on this machine).
// ESRIRegAsm "<assembly>" /p:<product> [/u] [/s]
// Registers the COM-visible classes of a .NET assembly the way regasm /codebase does
// (HKCR\CLSID\{clsid}\InprocServer32 with Class, Assembly, RuntimeVersion, CodeBase; HKCR\<ProgId>),
// then runs the assembly's [ComRegisterFunction] methods with the class key; /u runs the
// [ComUnregisterFunction] methods and removes the keys.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ESRIRegAsm
{
    public static class Program
    {
        const string NetCategory = "{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}";

        // "/u", "/s", "/p:desktop"; a path of this machine may start with '/' too, but has more separators
        static bool IsSwitch(string argument)
        {
            return argument.StartsWith("/") && argument.IndexOfAny(new[] { '/', '\\' }, 1) < 0;
        }

        public static int Main(string[] args)
        {
            // ArcObjects comes with the tool: an assembly being registered finds it beside ESRIRegAsm,
            // also when Mono was given the tool's path with backslashes and probes elsewhere
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string cartella = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location.Replace('\\', '/')));
                string file = Path.Combine(cartella, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            string path = args.FirstOrDefault(a => !IsSwitch(a));
            bool unregister = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase));
            if (path == null)
            {
                Console.Error.WriteLine("ESRIRegAsm: nessun assembly indicato");
                return 1;
            }
            try
            {
                if (Path.DirectorySeparatorChar != '\\') path = path.Replace('\\', Path.DirectorySeparatorChar);
                Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(path.Trim()));
                foreach (Type type in assembly.GetExportedTypes().Where(IsComClass))
                {
                    if (unregister) Unregister(type); else Register(type, assembly);
                    Console.WriteLine((unregister ? "Unregistered " : "Registered ") + type.FullName + " " + ClsidKey(type));
                }
                Console.WriteLine("Registration " + (unregister ? "removed" : "succeeded") + ": " + assembly.GetName().Name);
                return 0;
            }
            catch (Exception exc)
            {
                Exception e = exc is TargetInvocationException ? exc.InnerException : exc;
                Console.Error.WriteLine("ESRIRegAsm: " + e.Message);
                return 1;
            }
        }

        static bool IsComClass(Type type)
        {
            if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition || type.GetConstructor(Type.EmptyTypes) == null) return false;
            var visible = (ComVisibleAttribute)Attribute.GetCustomAttribute(type, typeof(ComVisibleAttribute), false)
                          ?? (ComVisibleAttribute)Attribute.GetCustomAttribute(type.Assembly, typeof(ComVisibleAttribute));
            return visible == null || visible.Value;
        }

        // The class's [Guid], or, as regasm does for a class without one, a GUID derived from its name
        // (Mono's GenerateGuidForType gives an empty GUID there)
        static string Clsid(Type type)
        {
            Guid guid = Marshal.GenerateGuidForType(type);
            if (guid == Guid.Empty)
                using (MD5 md5 = MD5.Create()) guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(type.AssemblyQualifiedName)));
            return "{" + guid.ToString().ToUpperInvariant() + "}";
        }

        static string ClsidKey(Type type)
        {
            return @"CLSID\" + Clsid(type);
        }

        static void Register(Type type, Assembly assembly)
        {
            string progId = Marshal.GenerateProgIdForType(type);
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ClsidKey(type)))
            {
                key.SetValue("", type.FullName);
                using (RegistryKey server = key.CreateSubKey("InprocServer32"))
                {
                    server.SetValue("", "mscoree.dll");
                    server.SetValue("ThreadingModel", "Both");
                    server.SetValue("Class", type.FullName);
                    server.SetValue("Assembly", assembly.FullName);
                    server.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion);
                    server.SetValue("CodeBase", new Uri(assembly.Location).AbsoluteUri);
                }
                using (RegistryKey prog = key.CreateSubKey("ProgId")) prog.SetValue("", progId);
                key.CreateSubKey(@"Implemented Categories\" + NetCategory).Close();
            }
            using (RegistryKey prog = Registry.ClassesRoot.CreateSubKey(progId))
            {
                prog.SetValue("", type.FullName);
                using (RegistryKey clsid = prog.CreateSubKey("CLSID")) clsid.SetValue("", Clsid(type));
            }
            Invoke(type, typeof(ComRegisterFunctionAttribute));
        }

        static void Unregister(Type type)
        {
            Invoke(type, typeof(ComUnregisterFunctionAttribute));
            Registry.ClassesRoot.DeleteSubKeyTree(ClsidKey(type), false);
            Registry.ClassesRoot.DeleteSubKeyTree(Marshal.GenerateProgIdForType(type), false);
        }

        // regasm hands the function the class key, as a string or as the type
        static void Invoke(Type type, Type attribute)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!method.IsDefined(attribute, false)) continue;
                    Type parameter = method.GetParameters().Single().ParameterType;
                    method.Invoke(null, new object[] { parameter == typeof(Type) ? (object)type : @"HKEY_CLASSES_ROOT\" + ClsidKey(type) });
                }
        }
    }
}
