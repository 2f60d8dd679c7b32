using System;
using System.Diagnostics;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using Xunit;

namespace DBTopo.Tests.GPTools
{
    /// <summary>The factory's job: registered as the installer registers it, the geoprocessor finds its tools by name.</summary>
    public class FabbricaTest
    {
        [Fact]
        public void RegistrataConESRIRegAsm_IlGeoprocessoreTrovaUnoStrumentoPerNomeELoEsegue()
        {
            string dll = Path.Combine(Ambiente.CartellaTest, "Setup/bin/Toolbox/LANRATEC.DBTopo.GPTools.dll");   // as the setup lays it, alone
            // started as the installer starts it: ArcGIS\bin\ESRIRegAsm.exe from the common files folder
            string corrente = Environment.CurrentDirectory;
            // The installer's relative path to ESRIRegAsm.exe is resolved from the current
            // directory. That directory is process-wide, so the finally block restores it for the
            // other tests.
            Environment.CurrentDirectory = Path.Combine(Ambiente.CartellaTest, "CommonFiles");
            try
            {
                // The test waits for the registration to finish, because the geoprocessor must
                // find the tool as soon as the wait returns.
                using (Process p = Process.Start(new ProcessStartInfo(@"ArcGIS\bin\ESRIRegAsm.exe", "\"" + dll + "\" /p:desktop"))) p.WaitForExit();
            }
            finally { Environment.CurrentDirectory = corrente; }
            var gdb = new Gdb();
            IFeatureClass edifici = gdb.Classe("EDIFICI", esriGeometryType.esriGeometryPolygon, "ID_E", "TY_E", "NOME!");
            Gdb.Feature(edifici, Gdb.Quadrato(0, 0, 10), "ID_E", "E1", "TY_E", "EDI", "NOME", "Municipio");
            // E2 has no NOME, so it is the only row expected in the errors.
            Gdb.Feature(edifici, Gdb.Quadrato(20, 0, 10), "ID_E", "E2", "TY_E", "EDI");
            gdb.Errori();

            IGeoProcessor2 gp = new GeoProcessorClass();
            IVariantArray parametri = new VarArrayClass();
            foreach (string valore in new[] { gdb["EDIFICI"], "ID_E", "", "", "", gdb["ERRORI"], "E" }) parametri.Add(valore);
            gp.Execute("ConvalidaCampi", parametri, null);

            // The tool's outputs are read at fixed positions from the end of the messages. Any
            // message added after them shifts these indexes.
            Assert.Equal("False", gp.GetMessage(gp.MessageCount - 3));
            Assert.Equal("1", gp.GetMessage(gp.MessageCount - 2));
            Assert.Equal(new[] { "0101 EDI E2" }, gdb.ErroriScritti());
        }
    }
}
