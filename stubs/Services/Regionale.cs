// Stand-in del server regionale del DBTR (SdG): login, prenotazione della zona di aggiornamento, consegna
// e invio formale, pacchetto dati della zona. Dati nella cartella del servizio:
//   utenti.txt                      utente:password, uno per riga ('#' commento)
//   sessioni.txt                    token utente, scritto al login
//   proposte/<id>/proposta.xml      la prenotazione (utente, tipo, srid, descrizione, zona in WKT)
//   proposte/<id>/consegne, formale gli zip ricevuti
//   riferimento/**.shp              i dati di riferimento da cui si ritaglia il pacchetto della zona
//   riferimento/**.dbf              le tabelle (senza .shp): le righe che riferiscono gli elementi ritagliati
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace Services
{
    public class Regionale
    {
        private readonly string cartella;
        private readonly Sistemi sistemi;

        public Regionale(string cartella, Sistemi sistemi)
        {
            this.cartella = cartella;
            this.sistemi = sistemi;
        }

        private string CartellaProposta(long id)
        {
            return Path.Combine(cartella, "proposte", id.ToString(CultureInfo.InvariantCulture));
        }

        public object Login(XElement op)
        {
            string utente = Program.Valore(op, "arg0"), password = Program.Valore(op, "arg1");
            bool riconosciuto = File.ReadAllLines(Path.Combine(cartella, "utenti.txt"))
                .Where(r => r.Trim().Length > 0 && !r.TrimStart().StartsWith("#"))
                .Select(r => r.Split(new[] { ':' }, 2))
                .Any(u => u.Length == 2 && u[0].Trim() == utente && u[1].Trim() == password);
            if (!riconosciuto)
                return string.Empty;
            string token = Guid.NewGuid().ToString("N");
            File.AppendAllText(Path.Combine(cartella, "sessioni.txt"), token + " " + utente + Environment.NewLine);
            return token;
        }

        /// <summary>L'utente della sessione, null se il token non è stato dato da un login</summary>
        private string UtenteSessione(string token)
        {
            string file = Path.Combine(cartella, "sessioni.txt");
            if (string.IsNullOrEmpty(token) || !File.Exists(file))
                return null;
            return File.ReadAllLines(file).Select(r => r.Split(' ')).Where(s => s.Length == 2 && s[0] == token)
                .Select(s => s[1]).FirstOrDefault();
        }

        public object Prenota(XElement op)
        {
            if (UtenteSessione(Program.Valore(op, "arg3")) == null)
                return Esito(false, 0, "Sessione non valida: ripetere il login");

            XElement poligono = op.Elements().FirstOrDefault(e => e.Name.LocalName == "arg1");
            int srid;
            if (poligono == null || !int.TryParse(Program.Valore(poligono, "srid"), out srid))
                return Esito(false, 0, "Zona di aggiornamento mancante");
            var fabbrica = new GeometryFactory(new PrecisionModel(), srid);
            LinearRing[] anelli;
            Polygon zona = null;
            try
            {
                anelli = poligono.Elements().Where(e => e.Name.LocalName == "ringArray")
                    .Select(r => fabbrica.CreateLinearRing(r.Elements().Where(p => p.Name.LocalName == "pointArray")
                        .Select(p => new Coordinate(double.Parse(Program.Valore(p, "x"), CultureInfo.InvariantCulture),
                                                    double.Parse(Program.Valore(p, "y"), CultureInfo.InvariantCulture))).ToArray()))
                    .ToArray();
                if (anelli.Length > 0)
                    zona = fabbrica.CreatePolygon(anelli[0], anelli.Skip(1).ToArray());
            }
            catch (ArgumentException)
            {
                // anello non chiuso o con meno di quattro vertici
            }
            if (zona == null || !zona.IsValid || zona.Area <= 0)
                return Esito(false, 0, "Zona di aggiornamento non valida");
            int tipo;
            if (!int.TryParse(Program.Valore(op, "arg2"), out tipo))
                return Esito(false, 0, "Tipo di richiesta non valido");
            if (sistemi.Wkt("EPSG:" + srid) == null)
                return Esito(false, 0, "Sistema di riferimento " + srid + " non gestito");

            long id = 0;
            string radice = Path.Combine(cartella, "proposte");
            if (Directory.Exists(radice))
                id = Directory.GetDirectories(radice).Select(d => { long n; return long.TryParse(Path.GetFileName(d), out n) ? n : 0; })
                    .DefaultIfEmpty(0).Max();
            id++;
            // 9999999 vale per il client come qualsiasi proposta: non si assegna
            if (id == 9999999)
                id++;
            if (id > int.MaxValue)
                return Esito(false, 0, "Numerazione delle proposte esaurita");

            Directory.CreateDirectory(CartellaProposta(id));
            new XElement("proposta",
                new XAttribute("id", id),
                new XAttribute("utente", UtenteSessione(Program.Valore(op, "arg3"))),
                new XAttribute("tipo", tipo),
                new XAttribute("srid", srid),
                new XAttribute("data", DateTime.Now.ToString("s")),
                new XElement("descrizione", Program.Valore(op, "arg4") ?? string.Empty),
                new XElement("zona", new WKTWriter().Write(zona)))
                .Save(Path.Combine(CartellaProposta(id), "proposta.xml"));
            return Esito(true, id, "Prenotazione effettuata");
        }

        private static object[] Esito(bool esito, long id, string messaggio)
        {
            return new object[] { new XElement("esito", esito ? "true" : "false"), new XElement("idProposta", id), new XElement("messaggio", messaggio) };
        }

        public object Consegna(XElement op)
        {
            return RiceviZip(op, "consegne", "Consegna", "Upload completato");
        }

        public object InvioFormale(XElement op)
        {
            return RiceviZip(op, "formale", "InvioFormale", "Invio formale completato");
        }

        /// <summary>Controlla sessione e proposta e conserva lo zip; la risposta è il testo che il client mostra</summary>
        private string RiceviZip(XElement op, string sottocartella, string prefisso, string esito)
        {
            string utente = UtenteSessione(Program.Valore(op, "sessionID"));
            if (utente == null)
                return "ERRORE: sessione non valida, ripetere il login";
            long id;
            if (!long.TryParse(Program.Valore(op, "idProposta"), out id) || !File.Exists(Path.Combine(CartellaProposta(id), "proposta.xml")))
                return "ERRORE: proposta inesistente";
            if ((string)XElement.Load(Path.Combine(CartellaProposta(id), "proposta.xml")).Attribute("utente") != utente)
                return "ERRORE: la proposta " + id + " non è stata prenotata da " + utente;
            byte[] allegato = Convert.FromBase64String(Program.Valore(op, "attachment") ?? string.Empty);
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(allegato), ZipArchiveMode.Read))
                {
                    if (zip.Entries.Count == 0)
                        return "ERRORE: l'archivio inviato è vuoto";
                }
            }
            catch (InvalidDataException)
            {
                return "ERRORE: l'allegato non è un archivio zip";
            }
            string destinazione = Path.Combine(CartellaProposta(id), sottocartella);
            Directory.CreateDirectory(destinazione);
            string nome = prefisso + DateTime.Now.ToString("'_'yyyyMMdd'_'HHmmss");
            File.WriteAllBytes(Path.Combine(destinazione, nome + ".zip"), allegato);
            string note = Program.Valore(op, "noteConsegna");
            if (!string.IsNullOrEmpty(note))
                File.WriteAllText(Path.Combine(destinazione, nome + ".txt"), note);
            return esito;
        }

        /// <summary>
        /// Il pacchetto della zona prenotata, null se la proposta non c'è: zona/dt_zona_aggiornamento con il poligono
        /// e ID_PROPOST, e ogni shapefile di riferimento/ (allo stesso percorso relativo) con i soli elementi che
        /// intersecano la zona, e ogni tabella (dBASE senza shapefile) con le sole righe che hanno in un campo
        /// l'ID_E di uno di quegli elementi; classi/ c'è sempre.
        /// </summary>
        public byte[] PacchettoZona(long id)
        {
            string fileProposta = Path.Combine(CartellaProposta(id), "proposta.xml");
            if (!File.Exists(fileProposta))
                return null;
            XElement proposta = XElement.Load(fileProposta);
            int srid = (int)proposta.Attribute("srid");
            Geometry zona = new WKTReader().Read(proposta.Element("zona").Value);
            DateTime data = (DateTime)proposta.Attribute("data");

            string temp = Path.Combine(Path.GetTempPath(), "zona_" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(Path.Combine(temp, "zona"));
                Directory.CreateDirectory(Path.Combine(temp, "classi"));
                var opzioni = new ShapefileWriterOptions(ShapeType.Polygon);
                opzioni.AddField("ID_PROPOST", typeof(int));
                opzioni.Projection = sistemi.Wkt("EPSG:" + srid);
                using (var scrittore = Shapefile.OpenWrite(Path.Combine(temp, "zona", "dt_zona_aggiornamento.shp"), opzioni))
                {
                    scrittore.Geometry = zona;
                    scrittore.Fields["ID_PROPOST"].Value = (int)id;
                    scrittore.Write();
                }

                string riferimento = Path.Combine(cartella, "riferimento");
                var ritagliati = new HashSet<string>();
                foreach (string shp in Directory.GetFiles(riferimento, "*.shp", SearchOption.AllDirectories))
                {
                    string destinazione = Path.Combine(temp, shp.Substring(riferimento.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(destinazione));
                    using (var lettore = Shapefile.OpenRead(shp))
                    using (var scrittore = Shapefile.OpenWrite(destinazione, new ShapefileWriterOptions(lettore)))
                    {
                        bool eliminato;
                        while (lettore.Read(out eliminato))
                        {
                            if (eliminato || lettore.Geometry == null || lettore.Geometry.IsEmpty || !zona.Intersects(lettore.Geometry))
                                continue;
                            scrittore.Geometry = lettore.Geometry;
                            for (int i = 0; i < lettore.Fields.Count; i++)
                            {
                                scrittore.Fields[i].Value = lettore.Fields[i].Value;
                                if (lettore.Fields[i].Name == "ID_E" && lettore.Fields[i].Value is string chiave)
                                    ritagliati.Add(chiave);
                            }
                            scrittore.Write();
                        }
                    }
                }
                foreach (string dbf in Directory.GetFiles(riferimento, "*.dbf", SearchOption.AllDirectories).Where(f => !File.Exists(Path.ChangeExtension(f, ".shp"))))
                {
                    string destinazione = Path.Combine(temp, dbf.Substring(riferimento.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(destinazione));
                    using (var lettore = new DbfReader(dbf))
                    using (var scrittore = new DbfWriter(destinazione, lettore.Fields, lettore.Encoding))
                    {
                        // i campi sono gli stessi: il valore letto è quello che si scrive
                        bool eliminato;
                        while (lettore.Read(out eliminato))
                            if (!eliminato && lettore.Fields.Any(c => c.Value is string chiave && ritagliati.Contains(chiave)))
                                scrittore.Write();
                    }
                }

                var buffer = new MemoryStream();
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    foreach (string dir in Directory.GetDirectories(temp, "*", SearchOption.AllDirectories))
                        zip.CreateEntry(dir.Substring(temp.Length + 1).Replace('\\', '/') + "/").LastWriteTime = data;
                    foreach (string file in Directory.GetFiles(temp, "*", SearchOption.AllDirectories))
                    {
                        ZipArchiveEntry voce = zip.CreateEntry(file.Substring(temp.Length + 1).Replace('\\', '/'));
                        voce.LastWriteTime = data;
                        using (Stream s = voce.Open())
                        using (Stream f = File.OpenRead(file))
                            f.CopyTo(s);
                    }
                }
                return buffer.ToArray();
            }
            finally
            {
                Directory.Delete(temp, true);
            }
        }
    }
}
