// Stand-in dei servizi ACI (anagrafe degli atti e degli immobili): ricerca degli atti, visura di un atto e dei
// suoi civici, edifici e lotti, aggiornamento delle geometrie. Richieste e risposte sono documenti XML nel
// namespace http://elisa.it/aci, passati come testo in arg0 e in return. I dati stanno in aci/atti.xml:
//   <atto id ente tipo tipoDesc macrotipo macrotipoDesc stato statoDesc numero anno data="yyyy-MM-dd">
//     <stadio immobile="id" azione="1|0|-1"/>...        1 generazione, 0 modifica, -1 cessazione
//   <Via id nome note/>  <Civico id via numero esponente uuid srs wkt/>
//   <Edificio id nome tipo stato uuid srs wkt/>  <Lotto id stato uuid srs wkt/>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Services
{
    public class Aci
    {
        static readonly XNamespace A = "http://elisa.it/aci";
        private readonly string file;
        private readonly Sistemi sistemi;

        public Aci(string file, Sistemi sistemi)
        {
            this.file = file;
            this.sistemi = sistemi;
        }

        private static XDocument Richiesta(XElement op)
        {
            return XDocument.Parse(Program.Valore(op, "arg0") ?? string.Empty);
        }

        private static string Obbligatorio(XDocument richiesta, string nome)
        {
            string valore = Program.Valore(richiesta, nome);
            if (string.IsNullOrEmpty(valore))
                throw new ErroreServizio("Richiesta senza " + nome);
            return valore;
        }

        private static string Documento(string radice, params object[] contenuto)
        {
            return new XElement(A + radice, contenuto).ToString(SaveOptions.DisableFormatting);
        }

        public object RicercaAtti(XElement op)
        {
            XDocument richiesta = Richiesta(op);
            string ente = Obbligatorio(richiesta, "IdEnte");
            string macrotipo = Program.Valore(richiesta, "IdMacrotipoAtto");
            string tipo = Program.Valore(richiesta, "IdTipoAtto");
            string stato = Program.Valore(richiesta, "StatoAtto");
            XElement periodo = richiesta.Descendants().FirstOrDefault(e => e.Name.LocalName == "SelezioneStoricaAtti");
            DateTime dal = periodo == null ? DateTime.MinValue : Data((string)periodo.Attribute("DataIniziale"));
            DateTime al = periodo == null ? DateTime.MaxValue : Data((string)periodo.Attribute("DataFinale"));

            var atti = XDocument.Load(file).Root.Elements("atto").Where(a =>
                (string)a.Attribute("ente") == ente
                && (string.IsNullOrEmpty(macrotipo) || (string)a.Attribute("macrotipo") == macrotipo)
                && (string.IsNullOrEmpty(tipo) || (string)a.Attribute("tipo") == tipo)
                && (string.IsNullOrEmpty(stato) || (string)a.Attribute("stato") == stato)
                && Data((string)a.Attribute("data")) >= dal && Data((string)a.Attribute("data")) <= al);

            return Documento("RispostaRicercaAtti", atti.Select(a => new XElement(A + "SintesiAtto",
                new XElement(A + "IdAssolutoAtto", (string)a.Attribute("id")),
                new XElement(A + "InfoSinteticheAtto",
                    new XElement(A + "IdEnte", (string)a.Attribute("ente")),
                    new XElement(A + "TipoAtto", new XAttribute("IdTipoAtto", (string)a.Attribute("tipo")), new XAttribute("Descrizione", (string)a.Attribute("tipoDesc")),
                        new XElement(A + "MacrotipoAtto", new XAttribute("IdMacrotipoAtto", (string)a.Attribute("macrotipo")), new XAttribute("Descrizione", (string)a.Attribute("macrotipoDesc")))),
                    new XElement(A + "StatoAtto", new XAttribute("IdStatoAtto", (string)a.Attribute("stato")), new XAttribute("Descrizione", (string)a.Attribute("statoDesc"))),
                    new XElement(A + "NumeroAtto", (string)a.Attribute("numero")),
                    new XElement(A + "AnnoAtto", (string)a.Attribute("anno")),
                    new XElement(A + "DataEsecuzioneAtto", Data((string)a.Attribute("data")).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture))))));
        }

        private static DateTime Data(string testo)
        {
            return DateTime.ParseExact(testo, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public object VisuraAtto(XElement op)
        {
            XDocument richiesta = Richiesta(op);
            string ente = Obbligatorio(richiesta, "IdEnte"), id = Obbligatorio(richiesta, "IdAssolutoAtto");
            XElement dati = XDocument.Load(file).Root;
            XElement atto = dati.Elements("atto").FirstOrDefault(a => (string)a.Attribute("id") == id && (string)a.Attribute("ente") == ente);
            if (atto == null)
                throw new ErroreServizio("Atto " + id + " non trovato per l'ente " + ente);

            var stadi = new List<XElement>();
            foreach (XElement stadio in atto.Elements("stadio"))
            {
                XElement immobile = Immobile(dati, null, (string)stadio.Attribute("immobile"));
                if (immobile == null)
                    continue;
                string t = immobile.Name.LocalName;
                int azione = (int)stadio.Attribute("azione");
                stadi.Add(new XElement(A + (azione > 0 ? "GenerazioneStadioImmobile" : azione < 0 ? "CessazioneStadioImmobile" : "ModificaStadioImmobile"),
                    new XElement(A + ("SintesiStadio" + t), Identificativi(ente, immobile),
                        new XElement(A + ("InfoSinteticheStadio" + t), InfoSintetiche(dati, immobile)))));
            }
            return Documento("RispostaVisuraAtti", new XElement(A + "IdAssolutoAtto", id), new XElement(A + "StadiAtto", stadi));
        }

        private static XElement Immobile(XElement dati, string tipo, string id)
        {
            return dati.Elements().FirstOrDefault(e => e.Name.LocalName != "atto" && (tipo == null || e.Name.LocalName == tipo)
                && id != null && (string)e.Attribute("id") == id);
        }

        private static XElement Identificativi(string ente, XElement immobile)
        {
            return new XElement(A + "Identificativi", new XElement(A + "IdStrutturatoStadioImmobile", new XElement(A + "IdStrutturatoImmobile",
                new XElement(A + "IdEnte", ente),
                immobile == null ? null : new XElement(A + "IdAssolutoImmobile", (string)immobile.Attribute("id")))));
        }

        private static IEnumerable<XElement> InfoSintetiche(XElement dati, XElement immobile)
        {
            switch (immobile.Name.LocalName)
            {
                case "Civico":
                    XElement via = Immobile(dati, "Via", (string)immobile.Attribute("via"));
                    yield return new XElement(A + "InfoToponimo", new XElement(A + "NomeToponimo", via == null ? string.Empty : (string)via.Attribute("nome")));
                    yield return new XElement(A + "Numero", (string)immobile.Attribute("numero"));
                    if (!string.IsNullOrEmpty((string)immobile.Attribute("esponente")))
                        yield return new XElement(A + "Esponente", (string)immobile.Attribute("esponente"));
                    break;
                case "Via":
                    yield return new XElement(A + "NomeToponimo", (string)immobile.Attribute("nome"));
                    if (!string.IsNullOrEmpty((string)immobile.Attribute("note")))
                        yield return new XElement(A + "Note", (string)immobile.Attribute("note"));
                    break;
                case "Edificio":
                    foreach (XElement e in InfoEdificio(immobile))
                        yield return e;
                    break;
                case "Lotto":
                    yield return new XElement(A + "StatoLotto", new XAttribute("Descrizione", (string)immobile.Attribute("stato") ?? string.Empty));
                    break;
            }
            if (!string.IsNullOrEmpty((string)immobile.Attribute("uuid")))
                yield return new XElement(A + "UUID", (string)immobile.Attribute("uuid"));
        }

        private static IEnumerable<XElement> InfoEdificio(XElement immobile)
        {
            yield return new XElement(A + "StatoEdificio", new XAttribute("Descrizione", (string)immobile.Attribute("stato") ?? string.Empty));
            if (!string.IsNullOrEmpty((string)immobile.Attribute("tipo")))
                yield return new XElement(A + "TipoEdificio", new XAttribute("Descrizione", (string)immobile.Attribute("tipo")));
            if (!string.IsNullOrEmpty((string)immobile.Attribute("nome")))
                yield return new XElement(A + "NomeEdificio", (string)immobile.Attribute("nome"));
        }

        /// <summary>Visura di un civico, edificio o lotto, con la geometria nel sistema di riferimento chiesto</summary>
        public object VisuraImmobile(XElement op, string tipo)
        {
            XDocument richiesta = Richiesta(op);
            string ente = Obbligatorio(richiesta, "IdEnte"), id = Obbligatorio(richiesta, "IdAssolutoImmobile");
            XElement dati = XDocument.Load(file).Root;
            XElement immobile = Immobile(dati, tipo, id);
            var atti = dati.Elements("atto").Where(a => (string)a.Attribute("ente") == ente
                && a.Elements("stadio").Any(s => (string)s.Attribute("immobile") == id));
            if (immobile == null || !atti.Any())
                throw new ErroreServizio(tipo + " " + id + " non trovato per l'ente " + ente);

            string srs = Program.Valore(richiesta, "SrsCartografia");
            if (string.IsNullOrEmpty(srs))
                srs = (string)immobile.Attribute("srs");
            Geometry geometria = sistemi.Proietta(new WKTReader().Read((string)immobile.Attribute("wkt")), (string)immobile.Attribute("srs"), srs);
            Func<string, XElement> cartografia = nome => new XElement(A + nome,
                new XElement(A + "GeometriaWKT", new WKTWriter().Write(geometria)), new XElement(A + "SRS", srs));

            var stadio = new XElement(A + ("Stadio" + tipo));
            switch (tipo)
            {
                case "Civico":
                    XElement via = Immobile(dati, "Via", (string)immobile.Attribute("via"));
                    stadio.Add(new XElement(A + "InfoSpecificheStadioCivico",
                        new XElement(A + "Numero", (string)immobile.Attribute("numero")),
                        string.IsNullOrEmpty((string)immobile.Attribute("esponente")) ? null : new XElement(A + "Esponente", (string)immobile.Attribute("esponente")),
                        cartografia("Cartografia")));
                    stadio.Add(new XElement(A + "ImmobiliCollegatiCivico", new XElement(A + "RelazioneVia",
                        new XElement(A + "SintesiStadioVia", Identificativi(ente, via)))));
                    break;
                case "Edificio":
                    stadio.Add(new XElement(A + "InfoSpecificheStadioEdificio", InfoEdificio(immobile),
                        cartografia(geometria is MultiPolygon ? "CartografiaMultiPoligono" : "CartografiaPoligono")));
                    break;
                case "Lotto":
                    stadio.Add(new XElement(A + "InfoSpecificheStadioLotto",
                        new XElement(A + "StatoLotto", new XAttribute("Descrizione", (string)immobile.Attribute("stato") ?? string.Empty)),
                        cartografia("Cartografia")));
                    break;
            }
            // cessato da un atto: la data di quell'atto
            XElement cessazione = atti.FirstOrDefault(a => a.Elements("stadio").Any(s => (string)s.Attribute("immobile") == id && (int)s.Attribute("azione") < 0));
            if (cessazione != null)
                stadio.Add(new XElement(A + "InfoAmministrativeStadio", new XElement(A + "DataCessazioneStadio", (string)cessazione.Attribute("data"))));
            return Documento("RispostaVisuraImmobili", stadio);
        }

        /// <summary>
        /// Sostituisce le geometrie degli immobili indicati (per IdAssolutoImmobile o UUID): tutte o nessuna.
        /// </summary>
        public object AggiornaGeometrie(XElement op)
        {
            XDocument richiesta = Richiesta(op);
            string ente = Obbligatorio(richiesta, "IdEnte");
            string utente = Program.Valore(richiesta, "UserId");
            XDocument documento = XDocument.Load(file);
            XElement dati = documento.Root;
            var errori = new List<string>();
            var modifiche = new List<Action>();

            foreach (XElement modifica in richiesta.Descendants().Where(e => e.Name.LocalName.StartsWith("DatiModificaGeometria")))
            {
                string tipo = modifica.Name.LocalName.Substring("DatiModificaGeometria".Length);
                string id = Program.Valore(modifica, "IdAssolutoImmobile"), uuid = Program.Valore(modifica, "UUID");
                XElement immobile = dati.Elements(tipo).FirstOrDefault(e => id != null ? (string)e.Attribute("id") == id : uuid != null && (string)e.Attribute("uuid") == uuid);
                if (immobile == null || !dati.Elements("atto").Any(a => (string)a.Attribute("ente") == ente
                        && a.Elements("stadio").Any(s => (string)s.Attribute("immobile") == (string)immobile.Attribute("id"))))
                {
                    errori.Add(tipo + " " + (id ?? uuid) + " non trovato per l'ente " + ente);
                    continue;
                }
                string srs = Program.Valore(modifica, "SRS"), wkt = Program.Valore(modifica, "GeometriaWKT");
                try
                {
                    if (sistemi.Wkt(srs) == null)
                        throw new ErroreServizio("sistema di riferimento non gestito: " + srs);
                    wkt = new WKTWriter().Write(new WKTReader().Read(wkt));
                }
                catch (Exception ex) when (ex is ErroreServizio || ex is ParseException || ex is ArgumentNullException)
                {
                    errori.Add(tipo + " " + (id ?? uuid) + ": " + ex.Message);
                    continue;
                }
                string inizio = Program.Valore(modifica, "DataInizioValidita"), mappa = Program.Valore(modifica, "DataMessaInMappa");
                modifiche.Add(() =>
                {
                    immobile.SetAttributeValue("srs", srs);
                    immobile.SetAttributeValue("wkt", wkt);
                    immobile.SetAttributeValue("dataInizioValidita", inizio);
                    immobile.SetAttributeValue("dataMessaInMappa", mappa);
                    immobile.SetAttributeValue("utente", utente);
                });
            }

            if (errori.Count == 0)
            {
                modifiche.ForEach(m => m());
                documento.Save(file);
            }
            return Documento("RispostaAggiornaGeometriaImmobili",
                new XElement(A + "Esito", errori.Count == 0 ? "OK" : "KO"),
                new XElement(A + "ImmobiliAggiornati", errori.Count == 0 ? modifiche.Count : 0),
                errori.Select(e => new XElement(A + "Errore", e)));
        }
    }
}
