using System;
using System.IO;
using System.IO.Compression;
using DBTopo.Tests.GPTools;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using static DBTopo.Tests.Pezzi.Dati;

namespace DBTopo.Tests.Ridotta
{
    /// <summary>Proposals in a local repository as the program's own jobs leave them.</summary>
    static class Proposte
    {
        public static readonly IGeometry Zona = Gdb.Quadrato(0, 0, 100);

        /// <summary>
        /// A proposal after the download of its zone: the row of PROPOSTE, its folder with the class MDB
        /// from the template holding the zone, three buildings and the source of one, the original classes
        /// and the zone among the layers as the package gave them, the attachments' folder, the project
        /// from the template. Stato 1 is Dati_Scaricati.
        /// </summary>
        public static void Crea(string repository, string nome, string id, int stato = 1, bool ridotta = false)
        {
            string cartella = Path.Combine(repository, "PdA_" + nome);
            Directory.CreateDirectory(Path.Combine(cartella, "Classi"));
            Directory.CreateDirectory(Path.Combine(cartella, "Strati"));
            Directory.CreateDirectory(Path.Combine(cartella, "Allegati"));
            File.Copy(Path.Combine(repository, "Template_Classi.mdb"), Path.Combine(cartella, "Classi", "DBTR_Classi.mdb"));
            IFeatureWorkspace classi = Classi(repository, nome);
            Gdb.Feature(classi.OpenFeatureClass("ZONA_AGGIORNAMENTO"), Zona, "ID_AGG", id);
            Gdb.Riga(classi.OpenTable("AGGIORNAMENTO"), "ID_AGG", int.Parse(id.TrimStart('P')), "ENTE", "Regione");   // the update's id is the proposal's number
            IFeatureClass edifici = classi.OpenFeatureClass("EDI");
            for (int i = 1; i <= 3; i++) Gdb.Feature(edifici, Gdb.Quadrato(20 * i, 10, 10), "ID_E", "E" + i, "TY_E", "EDI", "EDI_USO", 1, "ID_AGG", id);
            Gdb.Feature(classi.OpenFeatureClass("FONTE"), Zona, "ID_FONTE", 1, "TIPO_FONTE", "Rilievo");
            Gdb.Riga(classi.OpenTable("ISTANZA_FONTE_AS"), "ID_E", "E3", "TY_E", "EDI", "ID_FONTE", 1, "FONTE_PRIN", 1);

            IFeatureClass edificiOrig = Classe(Shapefile(cartella, "ClassiOrig"), "EDI", esriGeometryType.esriGeometryPolygon, "ID_E", "EDI_USO:int");
            for (int i = 1; i <= 3; i++) Gdb.Feature(edificiOrig, Gdb.Quadrato(20 * i, 10, 10), "ID_E", "E" + i, "EDI_USO", 1);
            IFeatureClass zona = Classe(Shapefile(Path.Combine(cartella, "Strati"), "zona"), "dt_zona_aggiornamento", esriGeometryType.esriGeometryPolygon, "ID_PROPOST");
            Gdb.Feature(zona, Zona, "ID_PROPOST", id);

            File.WriteAllText(Path.Combine(cartella, nome + ".mxd"),
                File.ReadAllText(Path.Combine(repository, "Template_Classi.mxd")).Replace("\"Template_Classi.mdb\"", "\"Classi/DBTR_Classi.mdb\""));
            Gdb.Feature(Elenco(repository), Zona, "ID", id, "Nome", nome, "Stato", stato, "Tipo", 1, "Ridotta", ridotta ? 1 : 0, "DataCreazione", DateTime.Today);
        }

        /// <summary>
        /// What the operator of the reduced proposal edits, in an edit session of ArcMap (the editor's rules mark
        /// each change and log it): a building's use changed, a building deleted (its end of validity confirmed),
        /// a new building; then a source given to the new building, as the sources' window writes it. The new
        /// building's ID_E is returned.
        /// </summary>
        public static string ModificheRidotta(Postazione postazione, string nome)
        {
            IFeatureWorkspace classi = Classi(postazione.Repository, nome);
            IFeatureClass edifici = classi.OpenFeatureClass("EDI");
            int uso = edifici.FindField("EDI_USO");
            // the end of validity of the deleted building confirmed, the optional cadastral building of the new one not made
            IFeature e4;
            using (new Dialoghi(Dialoghi.Premi("OK"), Dialoghi.Premi("No")))
            {
                postazione.Editor.StartEditing((IWorkspace)classi);
                postazione.Editor.StartOperation();
                IFeature e1 = edifici.GetFeature(1);
                e1.set_Value(uso, 2);
                e1.Store();
                edifici.GetFeature(2).Delete();
                e4 = edifici.CreateFeature();
                e4.Shape = Gdb.Quadrato(20, 40, 10);
                e4.set_Value(uso, 3);
                e4.Store();
                postazione.Editor.StopOperation("Edifici");
                postazione.Editor.StopEditing(true);
            }
            string id = (string)e4.get_Value(edifici.FindField("ID_E"));
            Gdb.Feature(classi.OpenFeatureClass("FONTE"), Zona, "ID_FONTE", 7, "TIPO_FONTE", "Sopralluogo");
            Gdb.Riga(classi.OpenTable("ISTANZA_FONTE_AS"), "ID_E", id, "TY_E", "EDI", "ID_FONTE", 7, "FONTE_PRIN", 1);
            return id;
        }

        public static IFeatureWorkspace Mdb(string percorso) => (IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(percorso, 0);
        public static IFeatureWorkspace Classi(string repository, string nome) => Mdb(Path.Combine(repository, "PdA_" + nome, "Classi", "DBTR_Classi.mdb"));
        public static IFeatureClass Elenco(string repository) => Mdb(Path.Combine(repository, "Repository.mdb")).OpenFeatureClass("PROPOSTE");

        /// <summary>A zip of the given entries (name, text; UTF-8 with its mark, as the program writes its XML files).</summary>
        public static string Zip(string cartella, string nome, params string[] voci)
        {
            string zip = Path.Combine(cartella, nome);
            using (ZipArchive archivio = ZipFile.Open(zip, ZipArchiveMode.Create))
                for (int i = 0; i < voci.Length; i += 2)
                    using (var scrittore = new StreamWriter(archivio.CreateEntry(voci[i]).Open(), new System.Text.UTF8Encoding(true))) scrittore.Write(voci[i + 1]);
            return zip;
        }

        /// <summary>The text of a proposal's properties file, as the exports write it (the fields the checks read).</summary>
        public static string Proprieta(string id, bool ridotta) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><PropostaAggiornamento><Id>" + id + "</Id><Nome>Altra</Nome><Ridotta>" + (ridotta ? "true" : "false") + "</Ridotta></PropostaAggiornamento>";
    }
}
