using System.Reflection;

// Identità dell'assembly dell'add-in (quella di ThisAddIn), letta dalla finestra delle informazioni
[assembly: AssemblyTitle("LANRATEC.DBTopo.EditorArcGIS")]
[assembly: AssemblyDescription("Editor ArcGIS per il DB Topografico Regionale")]
[assembly: AssemblyCompany("Quaratec Public Services")]
[assembly: AssemblyProduct("Editor DB Topografico")]
[assembly: AssemblyCopyright("Copyright © Quaratec Public Services 2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyVersion("4.0.0.0")]
