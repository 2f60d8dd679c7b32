/*
 * Builds the input data for the geoprocessing tools, one static method per tool. Each method
 * creates a fresh Gdb, defines classes and tables with g.Classe and g.Tabella, and fills them
 * through the Gdb helpers Feature and Riga with rows that fit together alongside rows that don't.
 * Most methods then call g.Errori(). Each method returns a Caso holding the Gdb and the tool's
 * parameter values as strings. Datasets are named through the Gdb indexer, fields by their column
 * names, and several values are plain text or empty strings. A few methods take an argument that
 * changes one key or field type, so the same data can serve a second case.
 */
using System;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using static DBTopo.Tests.GPTools.Gdb;
using Tipo = ESRI.ArcGIS.Geometry.esriGeometryType;

namespace DBTopo.Tests.GPTools
{
    /// <summary>A tool's data (a small geodatabase with something to find or compute) and its parameter values.</summary>
    sealed class Caso
    {
        /// <summary>
        /// Stored as given, so the tool and the test work on the very Gdb the method filled.
        /// </summary>
        public readonly Gdb Gdb;
        /// <summary>
        /// Values in the order of the tool's parameters. The params array lets each method list
        /// them inline, however many the tool takes.
        /// </summary>
        public readonly string[] Valori;
        public Caso(Gdb gdb, params string[] valori) { Gdb = gdb; Valori = valori; }
    }

    /// <summary>One case a tool, by the tool's name.</summary>
    static class Casi
    {
        /// <summary>
        /// Aliases for the three geometry types the methods create. The trailing underscore keeps
        /// Punto_ and Linea_ apart from the Punto and Linea geometry builders imported from Gdb
        /// through using static.
        /// </summary>
        const Tipo Punto_ = Tipo.esriGeometryPoint, Linea_ = Tipo.esriGeometryPolyline, Area = Tipo.esriGeometryPolygon;

        /// <summary>
        /// An axis-aligned rectangle from two opposite corners, passed to Poligono as four corners
        /// in turn. For example, Rettangolo(0, 0, 10, 5) gives (0 0), (10 0), (10 5) and (0 5).
        /// </summary>
        static IGeometry Rettangolo(double x1, double y1, double x2, double y2) => Poligono(x1, y1, x2, y1, x2, y2, x1, y2);

        public static Caso ConvalidaCampi()
        {
            var g = new Gdb();
            IFeatureClass c = g.Classe("EDIFICI", Area, "ID_E", "TY_E", "NOME!", "USO:short!#", "UUID");
            // One GUID value shared by E1, E2 and E3, so the UUID column holds a repeated value.
            // E4 holds a text that is not a GUID at all.
            string guid = Guid.NewGuid().ToString();
            Feature(c, Quadrato(0, 0, 5), "ID_E", "E1", "TY_E", "EDI", "NOME", "Municipio", "USO", 1, "UUID", guid);
            // E2 differs from E1 only in a NOME of a single blank, and E3 differs only in a USO of
            // 0. This gives each row one fault to find.
            Feature(c, Quadrato(10, 0, 5), "ID_E", "E2", "TY_E", "EDI", "NOME", " ", "USO", 1, "UUID", guid);
            Feature(c, Quadrato(20, 0, 5), "ID_E", "E3", "TY_E", "EDI", "NOME", "Scuola", "USO", 0, "UUID", guid);
            Feature(c, Quadrato(30, 0, 5), "ID_E", "E4", "TY_E", "EDI", "NOME", "Teatro", "USO", 2, "UUID", "non-un-uuid");
            g.Errori();
            return new Caso(g, g["EDIFICI"], "ID_E", "UUID", "", "", g["ERRORI"], "E");
        }

        public static Caso CoerenzaCivici()
        {
            var g = new Gdb();
            // PR_CIV is a short field on the accesses only; the civic numbers carry just ID_E and
            // TY_E.
            IFeatureClass ncv = g.Classe("NCV", Punto_, "ID_E", "TY_E"), acc = g.Classe("ACC", Punto_, "ID_E", "TY_E", "PR_CIV:short");
            ITable rel = g.Tabella("NCV_ACC", "NCV_ID_E", "ACC_ID_E");
            // Four civic numbers at (10 0), (20 0), (30 0) and (40 0): i runs from 1 to 4 and x is
            // i * 10.
            for (int i = 1; i <= 4; i++) Feature(ncv, Punto(i * 10, 0), "ID_E", "C" + i, "TY_E", "NCV");
            Feature(acc, Punto(10, 0), "ID_E", "A1", "TY_E", "ACC", "PR_CIV", 1);      // C1: its access, in its place
            Feature(acc, Punto(30, 0), "ID_E", "A3", "TY_E", "ACC", "PR_CIV", 1);      // C3: two accesses with the number
            Feature(acc, Punto(30, 1), "ID_E", "A3B", "TY_E", "ACC", "PR_CIV", 1);
            Feature(acc, Punto(40, 5), "ID_E", "A4", "TY_E", "ACC", "PR_CIV", 1);      // C4: its access elsewhere
            Feature(acc, Punto(20, 0), "ID_E", "A2", "TY_E", "ACC", "PR_CIV", 0);      // C2: no access with the number
            // Five links, with C3 linked to both A3 and A3B, so every civic number has at least
            // one access in the table.
            foreach (string[] r in new[] { new[] { "C1", "A1" }, new[] { "C2", "A2" }, new[] { "C3", "A3" }, new[] { "C3", "A3B" }, new[] { "C4", "A4" } })
                Riga(rel, "NCV_ID_E", r[0], "ACC_ID_E", r[1]);
            g.Errori();
            return new Caso(g, g["NCV"], g["ACC"], g["NCV_ACC"], "", g["ERRORI"], "E");
        }

        /// <summary>
        /// With chiaveDoppia, the second area also gets the key A1. Two areas then share ID_E A1,
        /// no area is A2, and S3 points at a key no area has.
        /// </summary>
        public static Caso CoerenzaArea(bool chiaveDoppia = false)
        {
            var g = new Gdb();
            IFeatureClass aree = g.Classe("AREE", Area, "ID_E", "TY_E"), sub = g.Classe("SOTTOAREE", Area, "ID_E", "TY_E", "ID_AREA");
            Feature(aree, Quadrato(0, 0, 10), "ID_E", "A1", "TY_E", "ARE");
            Feature(aree, Quadrato(20, 0, 10), "ID_E", chiaveDoppia ? "A1" : "A2", "TY_E", "ARE");
            Feature(aree, Quadrato(40, 0, 10), "ID_E", "A3", "TY_E", "ARE");
            // S1 and S2 are the two halves of A1, from (0 0) to (10 5) and from (0 5) to (10 10).
            // S3 lies inside A2, S4 points at AX, which no area has, and A3 has no sub-area.
            Feature(sub, Rettangolo(0, 0, 10, 5), "ID_E", "S1", "TY_E", "SAR", "ID_AREA", "A1");
            Feature(sub, Rettangolo(0, 5, 10, 10), "ID_E", "S2", "TY_E", "SAR", "ID_AREA", "A1");
            Feature(sub, Quadrato(20, 0, 5), "ID_E", "S3", "TY_E", "SAR", "ID_AREA", "A2");
            Feature(sub, Quadrato(60, 0, 5), "ID_E", "S4", "TY_E", "SAR", "ID_AREA", "AX");
            g.Errori();
            return new Caso(g, g["AREE"], g["SOTTOAREE"], "", "ID_E", "ID_AREA", g["ERRORI"], "E");
        }

        /// <summary>
        /// CoerenzaArea built with lines. With chiaveDoppia the second line also gets the key L1,
        /// so T3's key L2 matches no line.
        /// </summary>
        public static Caso CoerenzaLinea(bool chiaveDoppia = false)
        {
            var g = new Gdb();
            IFeatureClass linee = g.Classe("LINEE", Linea_, "ID_E", "TY_E"), tratti = g.Classe("TRATTI", Linea_, "ID_E", "TY_E", "ID_LINEA");
            Feature(linee, Linea(0, 0, 20, 0), "ID_E", "L1", "TY_E", "LIN");
            Feature(linee, Linea(0, 10, 20, 10), "ID_E", chiaveDoppia ? "L1" : "L2", "TY_E", "LIN");
            Feature(linee, Linea(0, 20, 20, 20), "ID_E", "L3", "TY_E", "LIN");
            // T1 and T2 split L1 at x 10. T3 covers only the first half of L2, from x 0 to 10. T4
            // lies along y 30, away from every line, and points at LX. L3 has no piece.
            Feature(tratti, Linea(0, 0, 10, 0), "ID_E", "T1", "TY_E", "TRA", "ID_LINEA", "L1");
            Feature(tratti, Linea(10, 0, 20, 0), "ID_E", "T2", "TY_E", "TRA", "ID_LINEA", "L1");
            Feature(tratti, Linea(0, 10, 10, 10), "ID_E", "T3", "TY_E", "TRA", "ID_LINEA", "L2");
            Feature(tratti, Linea(0, 30, 10, 30), "ID_E", "T4", "TY_E", "TRA", "ID_LINEA", "LX");
            g.Errori();
            return new Caso(g, g["LINEE"], g["TRATTI"], "", "ID_E", "ID_LINEA", g["ERRORI"], "E");
        }

        /// <summary>P1 with two children, P2 with none, a child of no parent (PX), a child with no key.</summary>
        public static Caso VerificaRelazioniSemplici(string cardinalita = "4")
        {
            var g = new Gdb();
            IFeatureClass padri = g.Classe("PADRI", Area, "ID_E", "TY_E");
            ITable figli = g.Tabella("FIGLI", "ID_E", "ID_PADRE");
            Feature(padri, Quadrato(0, 0, 5), "ID_E", "P1", "TY_E", "PAD");
            Feature(padri, Quadrato(10, 0, 5), "ID_E", "P2", "TY_E", "PAD");
            // F3 names a parent that doesn't exist, and F4's parent key is an empty string.
            Riga(figli, "ID_E", "F1", "ID_PADRE", "P1");
            Riga(figli, "ID_E", "F2", "ID_PADRE", "P1");
            Riga(figli, "ID_E", "F3", "ID_PADRE", "PX");
            Riga(figli, "ID_E", "F4", "ID_PADRE", "");
            g.Errori();
            // cardinalita is passed as text, between the two key field names and the errors class.
            return new Caso(g, g["PADRI"], g["FIGLI"], "", "ID_E", "ID_PADRE", cardinalita, g["ERRORI"], "E");
        }

        public static Caso CoerenzaBordi()
        {
            var g = new Gdb();
            IFeatureClass poligoni = g.Classe("POLIGONI", Area, "ID_E", "TY_E"), bordi = g.Classe("BORDI", Linea_, "ID_E", "TY_E", "ID_POL");
            Feature(poligoni, Quadrato(0, 0, 10), "ID_E", "P1", "TY_E", "POL");
            Feature(poligoni, Quadrato(20, 0, 10), "ID_E", "P2", "TY_E", "POL");
            Feature(poligoni, Quadrato(40, 0, 10), "ID_E", "P3", "TY_E", "POL");
            // B1 runs from (0 0) through (10 0) to (10 10), and B2 from (10 10) through (0 10)
            // back to (0 0). Together they close a ring around the square from 0 to 10.
            Feature(bordi, Linea(0, 0, 10, 0, 10, 10), "ID_E", "B1", "TY_E", "BOR", "ID_POL", "P1");
            Feature(bordi, Linea(10, 10, 0, 10, 0, 0), "ID_E", "B2", "TY_E", "BOR", "ID_POL", "P1");
            // B3 covers only the bottom side of P2, along y 0 from x 20 to 30. B4 points at PX,
            // which no polygon has, and P3 has no edge at all.
            Feature(bordi, Linea(20, 0, 30, 0), "ID_E", "B3", "TY_E", "BOR", "ID_POL", "P2");
            Feature(bordi, Linea(60, 0, 70, 0), "ID_E", "B4", "TY_E", "BOR", "ID_POL", "PX");
            g.Errori();
            return new Caso(g, g["POLIGONI"], g["BORDI"], "", "ID_E", "ID_POL", g["ERRORI"], "E");
        }

        /// <summary>A1 and B1 in the N:M table, A2 and B2 not.</summary>
        public static Caso VerificaRelazioniComplesse(string cardinalita = "0")
        {
            var g = new Gdb();
            IFeatureClass a = g.Classe("CLASSE_A", Area, "ID_E", "TY_E"), b = g.Classe("CLASSE_B", Punto_, "ID_E", "TY_E");
            ITable rel = g.Tabella("REL_A_B", "ID_A", "ID_B");
            Feature(a, Quadrato(0, 0, 5), "ID_E", "A1", "TY_E", "CLA");
            Feature(a, Quadrato(10, 0, 5), "ID_E", "A2", "TY_E", "CLA");
            Feature(b, Punto(1, 1), "ID_E", "B1", "TY_E", "CLB");
            Feature(b, Punto(11, 1), "ID_E", "B2", "TY_E", "CLB");
            Riga(rel, "ID_A", "A1", "ID_B", "B1");
            g.Errori();
            // The N:M table is followed by two empty strings and then its two column names, ID_A
            // and ID_B, before cardinalita and the errors class.
            return new Caso(g, g["CLASSE_A"], g["CLASSE_B"], g["REL_A_B"], "", "", "ID_A", "ID_B", cardinalita, g["ERRORI"], "E");
        }

        public static Caso VerificaRelazioniEsclusive()
        {
            var g = new Gdb();
            IFeatureClass c = g.Classe("ELEMENTI", Linea_, "ID_E", "TY_E", "RIF_A", "RIF_B", "RIF_C");
            // E1 fills only RIF_A, E2 fills RIF_A and RIF_C, and E3 fills RIF_B with a RIF_C of
            // one blank.
            Feature(c, Linea(0, 0, 5, 0), "ID_E", "E1", "TY_E", "ELE", "RIF_A", "x");
            Feature(c, Linea(0, 5, 5, 5), "ID_E", "E2", "TY_E", "ELE", "RIF_A", "x", "RIF_C", "y");
            Feature(c, Linea(0, 10, 5, 10), "ID_E", "E3", "TY_E", "ELE", "RIF_B", "z", "RIF_C", " ");
            g.Errori();
            // The three reference fields reach the tool as one value separated by semicolons.
            return new Caso(g, g["ELEMENTI"], "RIF_A;RIF_B;RIF_C", "", g["ERRORI"], "E");
        }

        public static Caso ControllaSovrapposizioniInterne()
        {
            var g = new Gdb();
            IFeatureClass c = g.Classe("EDIFICI", Area, "ID_E", "TY_E");
            // E1 has its corner at (0 0) and E2 at (5 5), so with side 10 they share the square
            // from (5 5) to (10 10). E3, at x 30, touches neither.
            Feature(c, Quadrato(0, 0, 10), "ID_E", "E1", "TY_E", "EDI");
            Feature(c, Quadrato(5, 5, 10), "ID_E", "E2", "TY_E", "EDI");
            Feature(c, Quadrato(30, 0, 5), "ID_E", "E3", "TY_E", "EDI");
            g.Errori();
            return new Caso(g, g["EDIFICI"], "", g["ERRORI"], "E");
        }

        public static Caso ControllaSovrapposizioniEsterne()
        {
            var g = new Gdb();
            IFeatureClass edifici = g.Classe("EDIFICI", Area, "ID_E", "TY_E"), strade = g.Classe("STRADE", Area, "ID_E", "TY_E");
            Feature(edifici, Quadrato(0, 0, 10), "ID_E", "E1", "TY_E", "EDI");
            Feature(edifici, Quadrato(50, 0, 5), "ID_E", "E2", "TY_E", "EDI");
            // The road rectangle from (5 -5) to (30 2) overlaps E1 over the strip x 5 to 10, y 0
            // to 2, and ends before E2, which starts at x 50.
            Feature(strade, Rettangolo(5, -5, 30, 2), "ID_E", "S1", "TY_E", "STR");
            g.Errori();
            // Both classes are passed in a single value joined by a semicolon, followed by the
            // errors class.
            return new Caso(g, g["EDIFICI"] + ";" + g["STRADE"], g["ERRORI"], "E");
        }

        public static Caso ControllaRetiAlfanumeriche()
        {
            var g = new Gdb();
            // Arcs name their end vertices by ID_E in DA and A, while vertices hold no reference
            // back. The check has to go from arcs to vertices.
            IFeatureClass archi = g.Classe("ARCHI", Linea_, "ID_E", "TY_E", "DA", "A"), vertici = g.Classe("VERTICI", Punto_, "ID_E", "TY_E");
            Feature(vertici, Punto(0, 0), "ID_E", "V1", "TY_E", "VER");
            Feature(vertici, Punto(10, 0), "ID_E", "V2", "TY_E", "VER");
            Feature(vertici, Punto(20, 0), "ID_E", "V3", "TY_E", "VER");
            Feature(vertici, Punto(50, 50), "ID_E", "V9", "TY_E", "VER");                       // of no arc
            Feature(archi, Linea(0, 0, 10, 0), "ID_E", "R1", "TY_E", "ARC", "DA", "V1", "A", "V2");
            Feature(archi, Linea(10, 0, 25, 0), "ID_E", "R2", "TY_E", "ARC", "DA", "V2", "A", "V3");   // ends past V3
            Feature(archi, Linea(5, 5, 0, 0), "ID_E", "R3", "TY_E", "ARC", "DA", "", "A", "V1");      // no From
            g.Errori();
            return new Caso(g, g["ARCHI"], g["VERTICI"], "", "DA", "A", g["ERRORI"], "E");
        }

        public static Caso ControllaRetiTopologiche()
        {
            var g = new Gdb();
            IFeatureClass archi1 = g.Classe("ARCHI_1", Linea_, "ID_E", "TY_E"), archi2 = g.Classe("ARCHI_2", Linea_, "ID_E", "TY_E");
            IFeatureClass vertici = g.Classe("VERTICI", Punto_, "ID_E", "TY_E");
            // R1 and R2 sit in different classes and meet at (10 0), where V2 lies. R1 starts on
            // V1.
            Feature(archi1, Linea(0, 0, 10, 0), "ID_E", "R1", "TY_E", "ARC");
            Feature(archi2, Linea(10, 0, 20, 5), "ID_E", "R2", "TY_E", "ARC");                     // no vertex at (20 5)
            Feature(vertici, Punto(0, 0), "ID_E", "V1", "TY_E", "VER");
            Feature(vertici, Punto(10, 0), "ID_E", "V2", "TY_E", "VER");
            Feature(vertici, Punto(50, 50), "ID_E", "V9", "TY_E", "VER");                         // at no arc's end
            g.Errori();
            // The two arc classes are passed together, joined by a semicolon, and the vertices are
            // passed as a separate value.
            return new Caso(g, g["ARCHI_1"] + ";" + g["ARCHI_2"], g["VERTICI"], "", g["ERRORI"], "E");
        }

        public static Caso CoerenzaProiezioniAccessi()
        {
            var g = new Gdb();
            IFeatureClass acc = g.Classe("ACC", Punto_, "ID_E", "TY_E"), pro = g.Classe("ACC_PRO", Punto_, "ID_E", "TY_E");
            IFeatureClass strade = g.Classe("STRADE", Linea_, "ID_E", "TY_E");
            // A projection shares its access's ID_E. A1 at (5 3) has its projection at (5 0), on
            // S1, which runs along y 0 from x 0 to 10.
            Feature(acc, Punto(5, 3), "ID_E", "A1", "TY_E", "ACC");
            Feature(acc, Punto(5, 8), "ID_E", "A2", "TY_E", "ACC");
            Feature(strade, Linea(0, 0, 10, 0), "ID_E", "S1", "TY_E", "STR");
            Feature(pro, Punto(5, 0), "ID_E", "A1", "TY_E", "APR");
            Feature(pro, Punto(5, 6), "ID_E", "A2", "TY_E", "APR");         // off the road
            Feature(pro, Punto(8, 0), "ID_E", "AX", "TY_E", "APR");         // of no access
            g.Errori();
            return new Caso(g, g["ACC"], g["ACC_PRO"], g["STRADE"], "", g["ERRORI"], "E");
        }

        public static Caso CoerenzaAggregazioni()
        {
            var g = new Gdb();
            IFeatureClass derivate = g.Classe("AGGREGATI", Area, "ID_E", "TY_E"), base_ = g.Classe("BASE", Area, "ID_E", "TY_E");
            ITable rel = g.Tabella("REL_AGG", "ID_AGG", "ID_BASE");
            Feature(derivate, Quadrato(0, 0, 10), "ID_E", "D1", "TY_E", "AGG");
            Feature(derivate, Quadrato(20, 0, 10), "ID_E", "D2", "TY_E", "AGG");
            // B1 and B2 are the two halves of D1, and B3 lies inside D2. REL_AGG links each base
            // area to its aggregate by ID_E.
            Feature(base_, Rettangolo(0, 0, 10, 5), "ID_E", "B1", "TY_E", "BAS");
            Feature(base_, Rettangolo(0, 5, 10, 10), "ID_E", "B2", "TY_E", "BAS");
            Feature(base_, Quadrato(20, 0, 5), "ID_E", "B3", "TY_E", "BAS");
            foreach (string[] r in new[] { new[] { "D1", "B1" }, new[] { "D1", "B2" }, new[] { "D2", "B3" } }) Riga(rel, "ID_AGG", r[0], "ID_BASE", r[1]);
            g.Errori();
            // The relation table is followed by an empty string and its two column names, ID_AGG
            // and ID_BASE.
            return new Caso(g, g["AGGREGATI"], g["BASE"], g["REL_AGG"], "", "ID_AGG", "ID_BASE", g["ERRORI"], "E");
        }

        public static Caso CoerenzaFabbricatiEdifici()
        {
            var g = new Gdb();
            IFeatureClass fab = g.Classe("FABBRICATI", Area, "ID_E", "TY_E"), edi = g.Classe("EDIFICI", Area, "ID_E", "TY_E");
            Feature(fab, Quadrato(0, 0, 10), "ID_E", "F1", "TY_E", "FAB");
            Feature(fab, Quadrato(20, 0, 10), "ID_E", "F2", "TY_E", "FAB");
            // E1 and E2 are the two halves of F1. The tool gets only the two classes and the
            // errors class, with no table tying a building to its cadastral building.
            Feature(edi, Rettangolo(0, 0, 10, 5), "ID_E", "E1", "TY_E", "EDI");
            Feature(edi, Rettangolo(0, 5, 10, 10), "ID_E", "E2", "TY_E", "EDI");
            Feature(edi, Quadrato(20, 0, 5), "ID_E", "E3", "TY_E", "EDI");     // covers a quarter of F2
            g.Errori();
            return new Caso(g, g["FABBRICATI"], g["EDIFICI"], g["ERRORI"], "E");
        }

        /// <summary>
        /// tipoCampi sets the type of F and G in the class only. The decode table keeps int
        /// columns, so another type makes the two sides differ.
        /// </summary>
        public static Caso CalcolaAgval(string tipoCampi = "int")
        {
            var g = new Gdb();
            IFeatureClass c = g.Classe("SCARPATE", Linea_, "ID_E", "TY_E", "F:" + tipoCampi, "G:" + tipoCampi, "AGVAL");
            ITable decodifica = g.Tabella("DECODIFICA_AGVAL", "F:int", "G:int", "AGVAL");
            // S1's F and G equal the first decode row, S2 has F 1 and no G like the second row,
            // and S3's 9 and 9 appear in no row, with an AGVAL already set.
            Feature(c, Linea(0, 0, 5, 0), "ID_E", "S1", "TY_E", "SCA", "F", 1, "G", 2);
            Feature(c, Linea(0, 5, 5, 5), "ID_E", "S2", "TY_E", "SCA", "F", 1);
            Feature(c, Linea(0, 10, 5, 10), "ID_E", "S3", "TY_E", "SCA", "F", 9, "G", 9, "AGVAL", "vecchio");
            Riga(decodifica, "F", 1, "G", 2, "AGVAL", "A12");
            Riga(decodifica, "F", 1, "AGVAL", "A1");
            // No errors class is made here. The values are the class, the two code fields joined
            // by a semicolon, the decode table and an empty string.
            return new Caso(g, g["SCARPATE"], "F;G", g["DECODIFICA_AGVAL"], "");
        }

        public static Caso CalcolaPseudonodi()
        {
            var g = new Gdb();
            // The nodes have no TY_E and carry ID_F, ID_CV and an int CODCS. T1 and T2 share the
            // end point (10 0).
            IFeatureClass tratti = g.Classe("TRATTI", Linea_, "ID_E", "TY_E"), nodi = g.Classe("NODI", Punto_, "ID_E", "ID_F", "ID_CV", "CODCS:int");
            Feature(tratti, Linea(0, 0, 10, 0), "ID_E", "T1", "TY_E", "TRA");
            Feature(tratti, Linea(10, 0, 20, 0), "ID_E", "T2", "TY_E", "TRA");
            Feature(nodi, Punto(0, 0), "ID_E", "N1", "ID_F", "F-N1");
            Feature(nodi, Punto(10, 0), "ID_E", "", "ID_F", "F-VECCHIO");   // a pseudo-node still in place
            Feature(nodi, Punto(99, 99), "ID_E", "", "ID_F", "F-ORFANO");   // a pseudo-node at no line end
            // Only the two classes are passed, and no errors class is created.
            return new Caso(g, g["TRATTI"], g["NODI"]);
        }

        public static Caso ImpostaCampoMetodo()
        {
            var g = new Gdb();
            IFeatureClass padri = g.Classe("PADRI", Area, "ID_E", "TP_MODIF:int", "METODO:int"), attributi = g.Classe("ATTRIBUTI", Punto_, "ID_E", "TP_MODIF:int");
            // PADRI holds TP_MODIF 0 to 3, one value per element. ATTRIBUTI has rows for P0 and P2
            // only, with TP_MODIF 1 and 3, so P1 and P3 have no attribute row.
            Feature(padri, Quadrato(0, 0, 5), "ID_E", "P0", "TP_MODIF", 0);
            Feature(padri, Quadrato(10, 0, 5), "ID_E", "P1", "TP_MODIF", 1);
            Feature(padri, Quadrato(20, 0, 5), "ID_E", "P2", "TP_MODIF", 2);
            Feature(padri, Quadrato(30, 0, 5), "ID_E", "P3", "TP_MODIF", 3);
            Feature(attributi, Punto(1, 1), "ID_E", "P0", "TP_MODIF", 1);
            Feature(attributi, Punto(21, 1), "ID_E", "P2", "TP_MODIF", 3);
            return new Caso(g, g["PADRI"], "", g["ATTRIBUTI"], "false");
        }

        public static Caso ValutaDataModifica()
        {
            var g = new Gdb();
            IFeatureClass elementi = g.Classe("ELEMENTI", Area, "ID_E", "DT_MODIF:date"), attributi = g.Classe("ATTRIBUTI", Punto_, "ID_E", "DT_CREAZ:date", "DT_MODIF:date");
            // Both of E1's attribute rows were created after E1's DT_MODIF, and one was also
            // modified after it. E2's only attribute row was created before E2's DT_MODIF.
            Feature(elementi, Quadrato(0, 0, 5), "ID_E", "E1", "DT_MODIF", new DateTime(2020, 1, 1));
            Feature(elementi, Quadrato(10, 0, 5), "ID_E", "E2", "DT_MODIF", new DateTime(2022, 1, 1));
            Feature(attributi, Punto(1, 1), "ID_E", "E1", "DT_CREAZ", new DateTime(2021, 3, 1));
            Feature(attributi, Punto(2, 1), "ID_E", "E1", "DT_CREAZ", new DateTime(2020, 6, 1), "DT_MODIF", new DateTime(2020, 7, 1));
            Feature(attributi, Punto(11, 1), "ID_E", "E2", "DT_CREAZ", new DateTime(2021, 1, 1));
            return new Caso(g, g["ELEMENTI"], g["ATTRIBUTI"]);
        }

        public static Caso ImpostaMetadati()
        {
            var g = new Gdb();
            IFeatureClass elementi = g.Classe("ELEMENTI", Area, "ID_E", "TP_MODIF:int", "SEZ_ID_E", "ID_AGG"), sezione = g.Classe("SEZIONE", Area, "ID_E");
            // One section square of side 100 from (0 0) covers both elements. Their SEZ_ID_E and
            // ID_AGG are left unset.
            Feature(sezione, Quadrato(0, 0, 100), "ID_E", "SEZ-7");
            Feature(elementi, Quadrato(0, 0, 5), "ID_E", "E1", "TP_MODIF", 1);
            Feature(elementi, Quadrato(10, 0, 5), "ID_E", "E2", "TP_MODIF", 2);   // virtual geometry: left as it is
            // The second value is a new folder from Ambiente.NuovaCartella. Each call gets a name
            // of its own from a fresh GUID, so repeated runs never share it.
            return new Caso(g, g["ELEMENTI"], Ambiente.NuovaCartella("repository"), "PROPOSTA-12", "", "true");
        }

        public static Caso VerificaPosrel()
        {
            var g = new Gdb();
            IFeatureClass strato = g.Classe("STRATO", Linea_, "ID_F", "ID_CV");
            ITable posrel = g.Tabella("POSREL", "ID_F", "Posrel:int");
            Feature(strato, Linea(0, 0, 5, 0), "ID_F", "F1", "ID_CV", "STR");
            Feature(strato, Linea(0, 5, 5, 5), "ID_F", "F2", "ID_CV", "STR");
            // F1 has two POSREL rows with the values 1 and 2. F2 has two rows that are both 1, so
            // its value repeats.
            foreach (object[] r in new[] { new object[] { "F1", 1 }, new object[] { "F1", 2 }, new object[] { "F2", 1 }, new object[] { "F2", 1 } })
                Riga(posrel, "ID_F", r[0], "Posrel", r[1]);
            // The errors class is made by hand with ID_F, ID_CV and three error columns instead of
            // g.Errori(). It is then passed as ERRORI_STRATI.
            g.Classe("ERRORI_STRATI", Area, "ID_F", "ID_CV", "DESC_ERR", "COD_ERR", "TIPO_ERR");
            return new Caso(g, g["STRATO"], g["POSREL"], "", g["ERRORI_STRATI"], "E");
        }

        /// <summary>E2 crosses the zone's border; E9, deleted outside the zone, is among the original shapefiles.</summary>
        public static Caso VerificaZonaAggiornamento()
        {
            var g = new Gdb();
            IFeatureClass edifici = g.Classe("EDIFICI", Area, "ID_E", "TY_E"), zona = g.Classe("ZONA", Area, "ID_E");
            // The operations table records E9 with AZIONE c and ESTERNA 1, and E8 with AZIONE C
            // and ESTERNA 0. Neither building is in EDIFICI.
            ITable operazioni = g.Tabella("OPERAZIONI_PROPOSTE", "TY_E", "ESTERNA:short", "AZIONE", "ID_E", "CLASSE");
            Feature(zona, Quadrato(0, 0, 100), "ID_E", "Z1");
            Feature(edifici, Quadrato(10, 10, 5), "ID_E", "E1", "TY_E", "EDI");
            // E2's corner at (95 95) with side 10 reaches past the corner (100 100) of the zone,
            // which starts at (0 0).
            Feature(edifici, Quadrato(95, 95, 10), "ID_E", "E2", "TY_E", "EDI");
            Riga(operazioni, "TY_E", "EDI", "ESTERNA", 1, "AZIONE", "c", "ID_E", "E9", "CLASSE", "EDI");
            Riga(operazioni, "TY_E", "EDI", "ESTERNA", 0, "AZIONE", "C", "ID_E", "E8", "CLASSE", "EDI");
            string originali = Ambiente.NuovaCartella("originali");
            // The original shapes go into a shapefile workspace opened on a folder of their own.
            // The class V_EDI has a 20-character ID_E and a polygon Shape field.
            var shp = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(originali, 0);
            var campi = new FieldsClass();
            campi.AddField(new FieldClass { Name_2 = "ID_E", Type_2 = esriFieldType.esriFieldTypeString, Length_2 = 20 });
            campi.AddField(new FieldClass { Name_2 = "Shape", Type_2 = esriFieldType.esriFieldTypeGeometry, GeometryDef_2 = new GeometryDefClass { GeometryType_2 = Area } });
            IFeatureClass v = shp.CreateFeatureClass("V_EDI", campi, null, null, esriFeatureType.esriFTSimple, "Shape", "");
            // E9 and E8 sit at x 150 and 160, beyond the zone's edge at x 100.
            Feature(v, Quadrato(150, 0, 5), "ID_E", "E9");
            Feature(v, Quadrato(160, 0, 5), "ID_E", "E8");
            g.Errori();
            // The folder of originals is passed as a path after the errors class.
            return new Caso(g, g["EDIFICI"], g["ZONA"], "", g["ERRORI"], originali, "");
        }

        public static Caso VerificaElementiSottostanti()
        {
            var g = new Gdb();
            IFeatureClass sopra = g.Classe("PONTI", Area, "ID_E", "TY_E"), sotto = g.Classe("STRADE", Area, "ID_E", "TY_E");
            Feature(sopra, Quadrato(0, 0, 5), "ID_E", "S1", "TY_E", "PON");
            Feature(sopra, Quadrato(20, 0, 5), "ID_E", "S2", "TY_E", "PON");
            // U1 runs from (-5 2) to (10 3), under S1, and stops before S2, which starts at x 20.
            Feature(sotto, Rettangolo(-5, 2, 10, 3), "ID_E", "U1", "TY_E", "STR");
            g.Errori();
            return new Caso(g, g["PONTI"], g["STRADE"], "", g["ERRORI"], "E");
        }

        public static Caso ControllaRetiLineariDisconnesse()
        {
            var g = new Gdb();
            IFeatureClass linee = g.Classe("LINEE", Linea_, "ID_E", "TY_E");
            // L1 is one connected path that bends at (10 0).
            Feature(linee, Linea(0, 0, 10, 0, 10, 10), "ID_E", "L1", "TY_E", "LIN");
            // L2 is the union of two lines with a gap from x 10 to 15, giving one polyline of two
            // separate parts. Passing Type.Missing for both index arguments appends each line to
            // the bag.
            IGeometryCollection parti = new GeometryBagClass();
            object mancante = Type.Missing;
            parti.AddGeometry(Linea(0, 20, 10, 20), ref mancante, ref mancante);
            parti.AddGeometry(Linea(15, 20, 25, 20), ref mancante, ref mancante);
            var disconnessa = new PolylineClass();
            ((ITopologicalOperator)disconnessa).ConstructUnion((IEnumGeometry)parti);
            Feature(linee, disconnessa, "ID_E", "L2", "TY_E", "LIN");
            g.Errori();
            return new Caso(g, g["LINEE"], "", g["ERRORI"], "E");
        }
    }
}
