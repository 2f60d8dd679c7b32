using System.Reflection;

// Informazioni sull'assembly dell'add-in, lette dalla finestra Info: come in ThisAddIn
[assembly: AssemblyTitle("LANRATEC.DBTopo.EditorArcGIS")]
[assembly: AssemblyDescription("Editor ArcGIS per il DB Topografico Regionale")]
[assembly: AssemblyCompany("Quaratec Public Services")]
[assembly: AssemblyCopyright("Copyright © Quaratec Public Services 2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyVersion("4.0.0.0")]
