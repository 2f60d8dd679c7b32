using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ArcMap;
using DBTopo.Tests.ACI;
using DBTopo.Tests.Avvio;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using LANRATEC.DBTopo.EditorArcGIS;
using Xunit;

namespace DBTopo.Tests.Proposta
{
    /// <summary>
    /// The regional server's stand-in for the proposal's jobs, on a free loopback port with a copy of its
    /// data (its reference data as shipped) and a second user.
    /// While it runs, the installed Configurazione/DBTRServices.xml of the session's ArcMap points at it,
    /// read again by the add-in's own loader as at ArcMap's start; at the end the file is as installed.
    /// The proposals the tests make go to a local repository of their own (Repository), laid as the
    /// installer lays it, so that they don't meet those of the session's other tests.
    /// </summary>
    public sealed class ServizioRegionale : IDisposable
    {
        public const string Utente = "operatore", Password = "password", AltroUtente = "altro", AltraPassword = "segreta";
        public readonly string Dati = Ambiente.DatiServizi();
        public readonly string Repository = Ambiente.NuovaCartella("LocalRepository");
        public readonly int Porta;
        readonly Process server;
        string servizi, installati;
        object estensione;

        /// <summary>The ID_E of the one building of the shipped reference data in the zone the tests draw.</summary>
        public const string Edificio = "8ca1a752-8ca1-4dd2-9b82-f524f145b6cb";

        public ServizioRegionale()
        {
            AddInDeiTest.Registra();
            File.AppendAllText(Path.Combine(Dati, "utenti.txt"), "\n" + AltroUtente + ":" + AltraPassword + "\n");
            server = Ambiente.AvviaServizi(Dati, out Porta);
        }

        /// <summary>The session's installed service configuration on this server's port, read again by the add-in.</summary>
        public void Punta(ArcMapConAddIn sessione)
        {
            if (servizi != null) return;
            // the installed repository's templates, and the empty proposals' geodatabase the setup carries
            string installato = Path.Combine(sessione.Installazione, "LocalRepository");
            foreach (string file in Directory.GetFiles(installato).Where(f => Path.GetFileName(f) != "Repository.mdb"))
                File.Copy(file, Path.Combine(Repository, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(Repository, "Template_Shapefile_DBTR"));
            foreach (string file in Directory.GetFiles(Path.Combine(installato, "Template_Shapefile_DBTR")))
                File.Copy(file, Path.Combine(Repository, "Template_Shapefile_DBTR", Path.GetFileName(file)));
            File.Copy(Path.Combine(Ambiente.CartellaTest, "Setup", "LocalRepository", "Appoggio", "Repository.mdb"), Path.Combine(Repository, "Repository.mdb"));

            servizi = Path.Combine(sessione.Installazione, "Configurazione", "DBTRServices.xml");
            installati = Ambiente.PuntaServizi(servizi, Porta);
            estensione = sessione.ArcMap.Componente(ArcMapConAddIn.Estensione);
            RileggiServizi();
        }

        /// <summary>The loader of the extension's start reads DBTRServices.xml (its keys are first-wins: the old ones go first).</summary>
        void RileggiServizi()
        {
            Dictionary<string, object> impostazioni = AddInExtension_EditorDBTopo.Settings.settingsParticolari;
            foreach (string chiave in impostazioni.Keys.Where(k => k.StartsWith("Servizio_Regionale_")).ToList())
                impostazioni.Remove(chiave);
            estensione.GetType().GetMethod("CaricaServiziDBTR", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(estensione, null);
        }

        /// <summary>The address of a booked zone's data package, as the server gives it.</summary>
        public string UrlZona(string id) => "http://localhost:" + Porta + "/zona/" + id + ".zip";

        HttpListener aPezzi;

        /// <summary>The same package relayed in chunks, with no Content-Length, as a server may send it.</summary>
        public string UrlZonaAPezzi(string id)
        {
            if (aPezzi == null)
            {
                aPezzi = new HttpListener();
                aPezzi.Prefixes.Add("http://localhost:" + Ambiente.PortaLibera() + "/");
                aPezzi.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext richiesta = aPezzi.GetContext();
                            byte[] corpo = new WebClient().DownloadData("http://localhost:" + Porta + richiesta.Request.Url.AbsolutePath);
                            richiesta.Response.SendChunked = true;
                            richiesta.Response.OutputStream.Write(corpo, 0, corpo.Length);
                            richiesta.Response.Close();
                        }
                    }
                    catch (Exception) { }   // the relay stopped
                }) { IsBackground = true }.Start();
            }
            return aPezzi.Prefixes.Single() + "zona/" + id + ".zip";
        }

        public void Dispose()
        {
            aPezzi?.Close();
            if (!server.HasExited) server.Kill();
            server.WaitForExit();
            server.Dispose();
            if (servizi == null) return;
            File.WriteAllText(servizi, installati);
            RileggiServizi();
        }
    }

    /// <summary>
    /// The session's ArcMap as the operator finds it for a job: a new empty document (no proposal loaded),
    /// not editing, the local repository the server's tests' one; at the end the windows the job left open
    /// are closed, the document is new again and the repository setting is back.
    /// </summary>
    sealed class ArcMapAperto : IDisposable
    {
        public const string Id = "Obrarel_LANRATEC_DBTopo_EditorArcGIS_";
        public readonly Ospite Ospite;
        readonly object repository = ServiziAci.Impostazioni["PathRepositoryLocale"];

        public ArcMapAperto(ArcMapConAddIn sessione, ServizioRegionale server)
        {
            server.Punta(sessione);
            Ospite = sessione.ArcMap;
            Ripulisci();
            ServiziAci.Impostazioni["PathRepositoryLocale"] = server.Repository;
        }

        void Ripulisci()
        {
            if (Ospite.Applicazione.FindExtensionByName("ESRI Object Editor") is ESRI.ArcGIS.Editor.IEditor editor && editor.EditState != ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing)
                editor.StopEditing(false);
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AddInExtension_EditorDBTopo).Assembly).ToList())
                f.Close();
            Ospite.Applicazione.NewDocument(false, Ospite.Applicazione.Templates[0]);
            Ospite.AggiornaComandi();
            Application.DoEvents();
        }

        public AddInExtension_EditorDBTopo Estensione => (AddInExtension_EditorDBTopo)Ospite.Componente(ArcMapConAddIn.Estensione);
        public IMxDocument Documento => (IMxDocument)Ospite.Applicazione.Document;

        /// <summary>Whether a command of the add-in (its id after the add-in's prefix) is enabled now.</summary>
        public bool Abilitato(string comando) => ((ICommand)Ospite.Comando(Id + comando)).Enabled;

        /// <summary>A click on a command of the add-in, enabled as the user finds it.</summary>
        public void Clicca(string comando)
        {
            Assert.True(Abilitato(comando), comando + " disabilitato");
            Ospite.Comando(Id + comando).Execute();
        }

        /// <summary>The pixel of the map panel where a map point is shown.</summary>
        public System.Drawing.Point Pixel(double x, double y)
        {
            IDisplayTransformation t = Documento.ActiveView.ScreenDisplay.DisplayTransformation;
            IPoint o = t.ToMapPoint(0, 0);
            double u = t.ToMapPoint(1, 0).X - o.X;
            return new System.Drawing.Point((int)Math.Round((x - o.X) / u), (int)Math.Round((o.Y - y) / u));
        }

        public void Dispose()
        {
            Ripulisci();
            ServiziAci.Impostazioni["PathRepositoryLocale"] = repository;
        }
    }
}
