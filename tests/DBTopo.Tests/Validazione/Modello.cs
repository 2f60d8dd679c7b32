using System;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using static DBTopo.Tests.GPTools.Gdb;

namespace DBTopo.Tests.Validazione
{
    /// <summary>
    /// A small edit of the shipped model in a proposal's class MDB, coherent under every validation
    /// rule (inside the zone 0..100): a road of two elements between three junctions with its road
    /// area of two sub-areas, a building with its cadastral building and its source, a civic number
    /// with its access and the access's projection on the road.
    /// </summary>
    sealed class Modello
    {
        public readonly string Edificio = Uuid(), Strada = Uuid(), Elemento1 = Uuid(), Elemento2 = Uuid(), Area = Uuid(), Civico = Uuid(), Accesso = Uuid();
        public readonly string[] Giunzioni = { Uuid(), Uuid(), Uuid() };

        static string Uuid() => Guid.NewGuid().ToString();

        public Modello(IFeatureWorkspace ws)
        {
            IFeature Nuova(string classe, ESRI.ArcGIS.Geometry.IGeometry forma, string ty, string id, params object[] altri) =>
                Feature(ws.OpenFeatureClass(classe), forma, new object[] { "ID_E", id, "TY_E", ty, "TP_MODIF", (short)1, "DT_CREAZ", DateTime.Today }.Concat(altri).ToArray());

            for (int i = 0; i < 3; i++) Nuova("GST_GPT", Punto(10 + 40 * i, 50), "GST", Giunzioni[i], "GST_TY", (short)(i == 1 ? 1 : 2));
            Nuova("EST_GLI", Linea(10, 50, 50, 50), "EST", Elemento1, "EST_SEDE", (short)1, "GST_ID_E_INI", Giunzioni[0], "GST_ID_E_FIN", Giunzioni[1]);
            Nuova("EST_GLI", Linea(50, 50, 90, 50), "EST", Elemento2, "EST_SEDE", (short)1, "GST_ID_E_INI", Giunzioni[1], "GST_ID_E_FIN", Giunzioni[2]);
            Nuova("STR_GLI", Linea(10, 50, 90, 50), "STR", Strada, "NOME", "Via di prova");
            Riga(ws.OpenTable("STR_EST"), "STR_ID_E", Strada, "EST_ID_E", Elemento1, "TP_MODIF", (short)1);
            Riga(ws.OpenTable("STR_EST"), "STR_ID_E", Strada, "EST_ID_E", Elemento2, "TP_MODIF", (short)1);
            Nuova("ARS_GPG", Poligono(10, 45, 90, 45, 90, 55, 10, 55), "ARS", Area, "ARS_TY", (short)1);
            Nuova("ARS_SUB_GPG", Poligono(10, 45, 50, 45, 50, 55, 10, 55), "ARS", Area, "ARS_SUB_TY", (short)1);
            Nuova("ARS_SUB_GPG", Poligono(50, 45, 90, 45, 90, 55, 50, 55), "ARS", Area, "ARS_SUB_TY", (short)2);
            Nuova("EDI", Quadrato(20, 70, 10), "EDI", Edificio, "EDI_TY", 1, "EDI_USO", 1);
            Nuova("FAB", Quadrato(20, 70, 10), "FAB", Uuid(), "EDI_ID_E", Edificio);
            Feature(ws.OpenFeatureClass("FONTE"), Quadrato(0, 0, 100), "ID_FONTE", 1, "TIPO_FONTE", "Rilievo", "CATEGORIA", (short)1, "FORMATO", (short)1);
            Riga(ws.OpenTable("ISTANZA_FONTE_AS"), "ID_E", Edificio, "TY_E", "EDI", "ID_FONTE", 1, "FONTE_PRIN", (short)1);
            Nuova("NCV_GPT", Punto(25, 60), "NCV", Civico, "NUMERO", "1");
            Nuova("ACC_GPT", Punto(25, 60), "ACC", Accesso, "ACC_TY", (short)2, "PR_CIV", (short)1);
            Riga(ws.OpenTable("NCV_ACC"), "NCV_ID_E", Civico, "ACC_ID_E", Accesso, "TP_MODIF", (short)1);
            Nuova("ACC_PROIEZ_GPT", Punto(25, 50), "ACC", Accesso);
        }
    }
}
