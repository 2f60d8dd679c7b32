using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArcMap;
using ESRI.ArcGIS.Desktop.AddIns;
using Xunit;

namespace DBTopo.Tests.Avvio
{
    /// <summary>The add-in's start as ArcMap runs it, from the package the install host laid.</summary>
    public class AvvioTest
    {
        const string Ns = "LANRATEC.DBTopo.EditorArcGIS.";

        [Fact]
        public void ArcMapCaricaLAddInInstallatoEAvviaLEstensioneDallaConfigurazione()
        {
            InstallHost.Program.Installa(Ambiente.NuovaCartella("DBTopo"), "1", "");
            long inizioLog = ArcMapConAddIn.InizioLog();

            using (var arcMap = new Ospite())
            {
                arcMap.Carica();
                // only the components that need WPF, which Mono can't run, fail to be made
                Assert.All(arcMap.Errori, e => Assert.Contains(ArcMapConAddIn.ConWpf, id => e.StartsWith(id + ":")));
                ConfigAddIn config = arcMap.AddIn.Single();
                Assert.Equal("{c3686638-51bd-4f45-955c-bb3460563c38}", config.Id);

                // every id of ThisAddIn.IDs that has a class is declared, and FromID hands each component out
                object estensione = arcMap.Componente(ArcMapConAddIn.Estensione);
                Assembly assembly = estensione.GetType().Assembly;
                foreach (PropertyInfo id in assembly.GetType(Ns + "ThisAddIn+IDs").GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
                    if (assembly.GetType(Ns + id.Name) != null || assembly.GetType(Ns + id.Name + "+AddinImpl") != null)
                        Assert.Contains(config.Componenti, c => c.Id == (string)id.GetValue(null));
                foreach (ComponenteAddIn c in config.Componenti.Where(c => !ArcMapConAddIn.ConWpf.Contains(c.Id)))
                    Assert.Equal(Ns + c.Classe, AddIn.FromID<AddIn>(c.Id).GetType().FullName);

                // the extension started enabled, its loaders filled its lists and settings from the shipped configuration
                Assert.Equal(ExtensionState.Enabled, estensione.GetType().GetProperty("State").GetValue(estensione));
                foreach (PropertyInfo elenco in estensione.GetType().GetProperties().Where(p => typeof(IList).IsAssignableFrom(p.PropertyType)))
                    Assert.True(((IList)elenco.GetValue(estensione)).Count > 0, elenco.Name + " vuoto");
                var impostazioni = (IDictionary<string, object>)estensione.GetType().GetNestedType("Settings").GetField("settingsParticolari").GetValue(null);
                Assert.Subset(new HashSet<string>(impostazioni.Keys), new HashSet<string> { "CampiMetadati", "AbilitaACI", "Servizio_ACI_RicercaAtto", "Servizio_Regionale_Login", "TipiProposta" });

                arcMap.AggiornaComandi();
                Assert.All(arcMap.Errori, e => Assert.Contains(ArcMapConAddIn.ConWpf, id => e.StartsWith(id + ":")));
            }
            Assert.Empty(ArcMapConAddIn.ErroriLog(inizioLog));
        }
    }
}
