// Stand-in del server regionale del DBTR (SdG) e dei servizi ACI, che da questa macchina non si raggiungono.
// Services [porta] [cartella dati]      porta 8765, cartella "Dati" accanto al programma
// Un HttpListener solo sull'indirizzo di loopback: le operazioni SOAP dei proxy dell'add-in (POST, smistate
// per percorso e per il primo elemento del Body) e il pacchetto dati della zona prenotata (GET /zona/<id>.zip).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Services
{
    /// <summary>Errore che il servizio restituisce come soap:Fault</summary>
    public class ErroreServizio : Exception
    {
        public ErroreServizio(string messaggio) : base(messaggio) { }
    }

    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        // percorso -> operazione -> gestore; il gestore dà il contenuto di <return>
        static Dictionary<string, Dictionary<string, Func<XElement, object>>> servizi;
        static Regionale regionale;

        public static int Main(string[] args)
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            int porta = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string dati = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dati"));
            if (!File.Exists(Path.Combine(dati, "utenti.txt")))
            {
                Console.Error.WriteLine("Cartella dati senza utenti.txt: " + dati);
                return 1;
            }
            Directory.CreateDirectory(Path.Combine(dati, "riferimento", "classi"));

            var sistemi = new Sistemi(Path.Combine(dati, "sistemi.xml"));
            regionale = new Regionale(dati, sistemi);
            var aci = new Aci(Path.Combine(dati, "aci", "atti.xml"), sistemi);
            servizi = new Dictionary<string, Dictionary<string, Func<XElement, object>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "/dbtr/login", new Dictionary<string, Func<XElement, object>> { { "login", regionale.Login } } },
                { "/dbtr/prenotazione", new Dictionary<string, Func<XElement, object>> { { "dbtrPrenotaProposta", regionale.Prenota } } },
                { "/dbtr/upload", new Dictionary<string, Func<XElement, object>> { { "uploadNuovaConsegna", regionale.Consegna }, { "uploadFormale", regionale.InvioFormale } } },
                { "/aci/RicercaAtto", new Dictionary<string, Func<XElement, object>> { { "find", aci.RicercaAtti } } },
                { "/aci/VisuraAtto", new Dictionary<string, Func<XElement, object>> { { "view", aci.VisuraAtto } } },
                { "/aci/VisuraCivico", new Dictionary<string, Func<XElement, object>> { { "view", op => aci.VisuraImmobile(op, "Civico") } } },
                { "/aci/VisuraEdificio", new Dictionary<string, Func<XElement, object>> { { "view", op => aci.VisuraImmobile(op, "Edificio") } } },
                { "/aci/VisuraLotto", new Dictionary<string, Func<XElement, object>> { { "view", op => aci.VisuraImmobile(op, "Lotto") } } },
                { "/aci/AggiornaGeometrie", new Dictionary<string, Func<XElement, object>> { { "update", aci.AggiornaGeometrie } } },
            };

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + porta + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            listener.Start();
            Console.WriteLine("Servizi su http://localhost:{0}/ , dati in {1}", porta, dati);

            // una richiesta alla volta: i dati su file non sono condivisi tra richieste concorrenti
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Gestisci(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("  errore: " + ex.Message);
                    try { ctx.Response.StatusCode = 500; } catch { }
                }
                finally
                {
                    try { ctx.Response.Close(); } catch { }
                }
            }
        }

        static void Gestisci(HttpListenerContext ctx)
        {
            string percorso = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine("{0} {1}", ctx.Request.HttpMethod, percorso);

            if (ctx.Request.HttpMethod == "GET" && percorso.StartsWith("/zona/", StringComparison.OrdinalIgnoreCase))
            {
                string nome = percorso.Substring("/zona/".Length);
                int id;
                byte[] pacchetto = nome.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && int.TryParse(nome.Substring(0, nome.Length - 4), out id)
                    ? regionale.PacchettoZona(id) : null;
                if (pacchetto == null)
                {
                    Scrivi(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Zona non trovata: " + nome));
                    return;
                }
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=" + nome);
                Scrivi(ctx.Response, 200, "application/zip", pacchetto);
                return;
            }

            Dictionary<string, Func<XElement, object>> operazioni;
            if (ctx.Request.HttpMethod != "POST" || !servizi.TryGetValue(percorso, out operazioni))
            {
                Scrivi(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Servizio non trovato: " + percorso));
                return;
            }

            XElement operazione = null;
            XElement risposta;
            try
            {
                XDocument richiesta = XDocument.Load(ctx.Request.InputStream);
                operazione = richiesta.Root.Elements(Soap + "Body").Elements().FirstOrDefault();
                Func<XElement, object> gestore;
                if (operazione == null || !operazioni.TryGetValue(operazione.Name.LocalName, out gestore))
                    throw new ErroreServizio("Operazione non prevista dal servizio " + percorso);
                Console.WriteLine("  " + operazione.Name.LocalName);

                XNamespace ns = operazione.Name.Namespace;
                risposta = new XElement(ns + (operazione.Name.LocalName + "Response"),
                    new XAttribute(XNamespace.Xmlns + "ns2", ns.NamespaceName),
                    new XElement("return", gestore(operazione)));
            }
            catch (Exception ex)
            {
                Console.WriteLine("  fault: " + ex.Message);
                risposta = new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:" + (ex is System.Xml.XmlException || ex is FormatException ? "Client" : "Server")),
                    new XElement("faultstring", ex.Message));
                Scrivi(ctx.Response, 500, "text/xml; charset=utf-8", Busta(risposta));
                return;
            }
            Scrivi(ctx.Response, 200, "text/xml; charset=utf-8", Busta(risposta));
        }

        static byte[] Busta(XElement contenuto)
        {
            var busta = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                new XElement(Soap + "Body", contenuto));
            return Encoding.UTF8.GetBytes(busta.ToString(SaveOptions.DisableFormatting));
        }

        static void Scrivi(HttpListenerResponse risposta, int stato, string tipo, byte[] corpo)
        {
            risposta.StatusCode = stato;
            risposta.ContentType = tipo;
            risposta.ContentLength64 = corpo.Length;
            risposta.OutputStream.Write(corpo, 0, corpo.Length);
        }

        /// <summary>Il testo del primo discendente con quel nome locale, null se manca</summary>
        public static string Valore(XContainer e, string nome)
        {
            XElement el = e.Descendants().FirstOrDefault(x => x.Name.LocalName == nome);
            return el == null ? null : el.Value;
        }
    }
}
