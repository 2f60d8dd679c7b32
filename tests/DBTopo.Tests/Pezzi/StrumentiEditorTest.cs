using System.IO;
using DBTopo.Tests.GPTools;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;
using static DBTopo.Tests.Pezzi.Dati;
using Tipo = ESRI.ArcGIS.Geometry.esriGeometryType;

namespace DBTopo.Tests.Pezzi
{
    /// <summary>The editor's tools that 002 runs by name, through the factory as the host runs them.</summary>
    public class StrumentiEditorTest
    {
        /// <summary>
        /// The shapefile cuts the field name to ten characters, GST_ID_E_I, yet its values must
        /// land in the MDB field GST_ID_E_INI. The zone from Strati takes the place of the zone
        /// already in the MDB.
        /// </summary>
        [Fact]
        public void AppendClassiFromSHPToMDB_CaricaLeClassiScaricateELaZonaNellaMDBDellaProposta()
        {
            string proposta = Ambiente.NuovaCartella("proposta");
            // the zone's package as the download leaves it: the classes' shapefiles (a field name cut to
            // ten characters) and tables, and the zone among the layers
            IFeatureWorkspace classi = Shapefile(proposta, "ClassiOrig");
            IFeatureClass strade = Classe(classi, "EST_GLI", Tipo.esriGeometryPolyline, "ID_E", "GST_ID_E_I");
            Gdb.Feature(strade, Gdb.Linea(0, 0, 10, 0), "ID_E", "E1", "GST_ID_E_I", "G1");
            Gdb.Feature(strade, Gdb.Linea(10, 0, 20, 0), "ID_E", "E2", "GST_ID_E_I", "G2");
            Gdb.Riga(classi.CreateTable("STR_EST", Campi("STR_ID_E", "EST_ID_E"), null, null, ""), "STR_ID_E", "S1", "EST_ID_E", "E1");
            Directory.CreateDirectory(Path.Combine(proposta, "Strati"));
            IFeatureClass zona = Classe(Shapefile(Path.Combine(proposta, "Strati"), "zona"), "dt_zona_aggiornamento", Tipo.esriGeometryPolygon, "ID_PROPOST:int");
            Gdb.Feature(zona, Gdb.Quadrato(0, 0, 50), "ID_PROPOST", 7);
            // the proposal's class MDB, the template's copy: the classes in DM_EC_FD, a zone of before
            Directory.CreateDirectory(Path.Combine(proposta, "Classi"));
            IWorkspaceName mdb = new AccessWorkspaceFactoryClass().Create(Path.Combine(proposta, "Classi"), "DBTR_Classi.mdb", null, 0);
            var classiMdb = (IFeatureWorkspace)((IName)mdb).Open();
            IFeatureDataset dataset = classiMdb.CreateFeatureDataset("DM_EC_FD", null);
            ITable aggregazioni = classiMdb.CreateTable("STR_EST", Campi("STR_ID_E", "EST_ID_E"), null, null, "");
            IFeatureClass stradeMdb = dataset.CreateFeatureClass("EST_GLI", Campi(Tipo.esriGeometryPolyline, "ID_E", "GST_ID_E_INI"), null, null, esriFeatureType.esriFTSimple, "SHAPE", "");
            IFeatureClass zonaMdb = dataset.CreateFeatureClass("ZONA_AGGIORNAMENTO", Campi(Tipo.esriGeometryPolygon, "ID_PROPOST:int"), null, null, esriFeatureType.esriFTSimple, "SHAPE", "");
            // This zone, with ID_PROPOST 1, is the one from before. The last assertion expects
            // only 7, so the append must drop it and not keep both.
            Gdb.Feature(zonaMdb, Gdb.Quadrato(100, 100, 5), "ID_PROPOST", 1);

            IGPMessages messaggi = Strumento.Esegui("AppendClassiFromSHPToMDB", Path.Combine(proposta, "ClassiOrig"), Path.Combine(proposta, "Strati"), mdb.PathName, "true");

            Assert.False(((IGPMessage)messaggi).IsError(), string.Join("\n", Strumento.Testi(messaggi)));
            // The rows are matched by field name across the cut: "E1 G1" can only come from
            // GST_ID_E_I landing in GST_ID_E_INI.
            Assert.Equal(new[] { "E1 G1", "E2 G2" }, Righe((ITable)stradeMdb, "ID_E", "GST_ID_E_INI"));
            // The second row appended is E2, whose line runs from x 10 to x 20. The end point of
            // 20 shows that shapes are carried as well as attributes.
            Assert.Equal(20, ((IPolyline)stradeMdb.GetFeature(2).Shape).ToPoint.X);
            // The tables are appended too, and they are outside DM_EC_FD.
            Assert.Equal(new[] { "S1 E1" }, Righe(aggregazioni, "STR_ID_E", "EST_ID_E"));
            Assert.Equal(new[] { "7" }, Righe((ITable)zonaMdb, "ID_PROPOST"));
        }
    
        [Fact]
        public void CalcoloRG_CalcolaLaResaGraficaDegliStratiDellaMappaLasciandoQuellaImpostataAMano()
        {
            IFeatureWorkspace strati = Shapefile(Ambiente.NuovaCartella("proposta"), "StratiEdit");
            IFeatureClass edifici = Classe(strati, "EDI", Tipo.esriGeometryPolygon, "ID_F", "ID_CV", "CODCS:int");
            Gdb.Feature(edifici, Gdb.Quadrato(0, 0, 5), "ID_F", "F1", "ID_CV", "EDI", "CODCS", 101);     // no rendering yet
            Gdb.Feature(edifici, Gdb.Quadrato(10, 0, 5), "ID_F", "F2", "ID_CV", "EDI", "CODCS", 102);    // computed before
            Gdb.Feature(edifici, Gdb.Quadrato(20, 0, 5), "ID_F", "F3", "ID_CV", "EDI", "CODCS", 103);    // set by hand
            Gdb.Feature(edifici, Gdb.Quadrato(30, 0, 5), "ID_F", "F4", "ID_CV", "EDI");                  // no code
            ITable rg = strati.CreateTable("EDI_RG", Campi("ID_F", "ID_CV", "ID_SY:int", "SCALA:int", "ANGLE:double", "TIPO_SY:int"), null, null, "");
            Gdb.Riga(rg, "ID_F", "F2", "ID_CV", "EDI", "ID_SY", 5, "SCALA", 1, "ANGLE", 30.0, "TIPO_SY", 0);
            Gdb.Riga(rg, "ID_F", "F3", "ID_CV", "EDI", "ID_SY", 7, "SCALA", 2, "ANGLE", 45.0, "TIPO_SY", 1);

            // The tool works on the layers of the focus map of a running host, so the layer is
            // added inside the host session. The table is read after the host is gone.
            using (var arcMap = new ArcMap.Ospite())
            {
                ((IMxDocument)arcMap.Applicazione.Document).FocusMap.AddLayer(new FeatureLayerClass { FeatureClass = edifici, Name = "Edifici" });
                IGPMessages messaggi = Strumento.Esegui("CalcoloRG", "Start");
                // Shapefile FIDs start at 0, so F4 is element 3. The count of 2 covers F1 and F2:
                // F3 is passed over with no message.
                Assert.Equal(new[] { "[W] EDI: l'elemento 3 non ha ID_F o CODCS, resa grafica non calcolata", "EDI: resa grafica calcolata per 2 elementi" },
                             Strumento.Testi(messaggi));
            }
            // Rows with TIPO_SY 0 are recomputed, so F2 goes from symbol 5 to 3. The row with
            // TIPO_SY 1 is the one set by hand and is kept as it was, with 7, 2 and 45. F4 has no
            // code and gets no row.
            Assert.Equal(new[] { "F1 EDI 101 3 0 0", "F2 EDI 102 3 0 0", "F3 EDI 7 2 45 1" }, Righe(rg, "ID_F", "ID_CV", "ID_SY", "SCALA", "ANGLE", "TIPO_SY"));
        }
    }
}
