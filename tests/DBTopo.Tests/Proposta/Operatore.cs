using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ArcMap;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Xunit;

namespace DBTopo.Tests.Proposta
{
    /// <summary>
    /// What the operator does in ArcMap for the proposal's jobs, through the add-in's buttons and
    /// windows; each action answers the modal windows it expects, and fails on any other.
    /// </summary>
    static class Operatore
    {
        /// <summary>The zone the tests book, around the building of reference (EPSG:32632).</summary>
        public static readonly double[] Zona = { 514002, 5034002, 514038, 5034038 };

        public static Utente.Passo Login => Utente.Login(ServizioRegionale.Utente, ServizioRegionale.Password);

        /// <summary>Does something that opens modal windows, answering them with the given steps, all and only those.</summary>
        public static Utente Esegui(Action azione, params Utente.Passo[] passi)
        {
            using (var utente = new Utente(passi))
            {
                azione();
                Assert.True(utente.Inattese.Count == 0, "finestre inattese: " + string.Join(" | ", utente.Inattese));
                Assert.True(utente.Finito, "passi non eseguiti; finestre: " + string.Join(" | ", utente.Finestre));
                return utente;
            }
        }

        /// <summary>
        /// Job 1 up to the booking: the creation window (confirming that the current proposal is left, if
        /// one is open), a layer to frame the zone on if the map has none (the strati template's
        /// buildings, added as the user adds data), the zone drawn with ArcMap's tool (a rectangle, or a
        /// polygon through the given points), name and description. Returns the window.
        /// </summary>
        public static frmNuovaProposta NuovaProposta(ArcMapAperto arcMap, string nome, params double[] poligono)
        {
            Esegui(() => arcMap.Clicca("AddInButton_CreaProposta"), arcMap.Estensione.PropostaCorrente != null ? new[] { Utente.Premi("Yes") } : new Utente.Passo[0]);
            frmNuovaProposta form = Application.OpenForms.OfType<frmNuovaProposta>().Single();
            var mappa = arcMap.Documento;
            if (mappa.FocusMap.LayerCount == 0)
            {
                var dati = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(Path.Combine(PathRepositoryLocale, "Template_Shapefile_DBTR"), 0);
                mappa.FocusMap.AddLayer(new FeatureLayerClass { FeatureClass = dati.OpenFeatureClass("EDI"), Name = "Edifici" });
            }
            var vista = new EnvelopeClass();
            vista.PutCoords(Zona[0] - 10, Zona[1] - 10, Zona[2] + 10, Zona[3] + 10);
            mappa.ActiveView.Extent = vista;

            if (poligono.Length == 0)
                Rettangolo(arcMap, form);
            else
            {
                Utente.Campo<ToolStripButton>(form, "tsbDrawPoly").PerformClick();
                for (int i = 0; i < poligono.Length; i += 2)
                    Mouse(arcMap, Ospite.Evento.Premuto, MouseButtons.Left, poligono[i], poligono[i + 1]);
                Mouse(arcMap, Ospite.Evento.Premuto, MouseButtons.Right, poligono[0], poligono[1]);
            }
            Utente.Campo<TextBox>(form, "txtNome").Text = nome;
            Utente.Campo<TextBox>(form, "txtDescrizione").Text = "Proposta " + nome;
            return form;
        }

        /// <summary>The zone drawn as a rectangle with ArcMap's tool that the creation window starts.</summary>
        public static void Rettangolo(ArcMapAperto arcMap, frmNuovaProposta form)
        {
            Utente.Campo<ToolStripButton>(form, "tsbDrawRect").PerformClick();
            Mouse(arcMap, Ospite.Evento.Premuto, MouseButtons.Left, Zona[0], Zona[3]);
            Mouse(arcMap, Ospite.Evento.Rilasciato, MouseButtons.Left, Zona[2], Zona[1]);
        }

        static void Mouse(ArcMapAperto arcMap, Ospite.Evento evento, MouseButtons pulsante, double x, double y)
        {
            System.Drawing.Point p = arcMap.Pixel(x, y);
            arcMap.Ospite.MouseMappa(evento, pulsante, p.X, p.Y);
        }

        /// <summary>The creation window's send button, with the windows it opens answered by the given steps.</summary>
        public static Utente Invia(frmNuovaProposta form, params Utente.Passo[] passi) =>
            Esegui(() => Utente.Campo<ToolStripButton>(form, "tsbInvia").PerformClick(), passi);

        /// <summary>Job 1: the zone booked (confirmed, login) and the message with the proposal's id.</summary>
        public static void CreaProposta(ArcMapAperto arcMap, string nome) =>
            Invia(NuovaProposta(arcMap, nome), Utente.Premi("Yes"), Login, Utente.Premi("OK"));

        /// <summary>
        /// The download window with the proposal chosen and the package's URL pasted, its download button
        /// pressed. The download checks the package in a temporary folder named after the second: two in the
        /// same second would meet there, so a download waits for the next second after the one before.
        /// </summary>
        public static Utente.Passo Download(string nome, string url) => Utente.In<frmDownloadProposta>(f =>
        {
            var proposte = Utente.Campo<ComboBox>(f, "cbProposte");
            proposte.SelectedItem = proposte.Items.Cast<object>().First(p => p.ToString() == nome);
            Utente.Campo<TextBox>(f, "txtUrlStrati").Text = url;
            while (DateTime.Now.ToString("yyyyMMddHHmmss") == ultimoDownload) System.Threading.Thread.Sleep(50);
            try { Utente.Campo<Button>(f, "btnDownload").PerformClick(); }
            finally { ultimoDownload = DateTime.Now.ToString("yyyyMMddHHmmss"); }
        });

        static string ultimoDownload;

        /// <summary>Job 2: the zone's data downloaded and loaded.</summary>
        public static void Scarica(ArcMapAperto arcMap, string nome, string url) =>
            Esegui(() => arcMap.Clicca("AddInButton_DownloadProposta"), Download(nome, url),
                Utente.Premi("OK"),     // avviare il caricamento?
                Utente.Premi("OK"),     // backup iniziale creato
                Utente.Premi("OK"));    // dati caricati

        /// <summary>A proposal booked and downloaded, the current one (jobs 1 and 2).</summary>
        public static PropostaAggiornamento Prepara(ArcMapAperto arcMap, ServizioRegionale server, string nome)
        {
            CreaProposta(arcMap, nome);
            Scarica(arcMap, nome, server.UrlZona(Id(nome)));
            Assert.Equal(nome, arcMap.Estensione.PropostaCorrente?.Nome);
            return arcMap.Estensione.PropostaCorrente;
        }

        /// <summary>Job 3: the list of the local proposals, one chosen, opened.</summary>
        public static void Apri(ArcMapAperto arcMap, string nome)
        {
            Esegui(() => arcMap.Clicca("AddInButton_LoadProposta"));
            frmSelectProposta form = Application.OpenForms.OfType<frmSelectProposta>().Single();
            var elenco = Utente.Campo<DataGridView>(form, "dgvProposte");
            elenco.CurrentCell = elenco.Rows.Cast<DataGridViewRow>().Single(r => ((PropostaAggiornamento)r.DataBoundItem).Nome == nome).Cells[0];
            Esegui(() => Utente.Campo<Button>(form, "btnCarica").PerformClick());
        }

        /// <summary>Job 5: the properties' dock of the current proposal, opened if it is not.</summary>
        public static AddInDock_ModificaProposta Proprieta(ArcMapAperto arcMap)
        {
            if (!arcMap.Ospite.FinestraAncorabile(ArcMapAperto.Id + "AddInDock_ModificaProposta").IsVisible())
                Esegui(() => arcMap.Clicca("AddInButton_ModificaProposta"));
            var impl = (AddInDock_ModificaProposta.AddinImpl)arcMap.Ospite.Componente(ArcMapAperto.Id + "AddInDock_ModificaProposta");
            return Utente.Campo<AddInDock_ModificaProposta>(impl, "m_windowUI");
        }

        /// <summary>The update's scale chosen in the properties' dock (the delivery requires it).</summary>
        public static void Scala(ArcMapAperto arcMap, string scala) => Esegui(() => Scegli(Utente.Campo<ComboBox>(Proprieta(arcMap), "cbScalaAgg"), scala));

        /// <summary>A value chosen in a combo box by its text.</summary>
        public static void Scegli(ComboBox tendina, string testo) => tendina.SelectedItem = tendina.Items.Cast<object>().Single(i => i.ToString() == testo);

        /// <summary>A text typed in a box and the focus moved on (the box's Leave).</summary>
        public static void Scrivi(TextBox casella, string testo)
        {
            casella.Text = testo;
            typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(casella, new object[] { EventArgs.Empty });
        }

        /// <summary>The layers converted into the proposal's StratiEdit folder, as the conversion (AUTOMA) leaves them: the strati model.</summary>
        public static void StratiConvertiti(PropostaAggiornamento proposta)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(PathRepositoryLocale, "Template_Shapefile_DBTR")))
                File.Copy(file, Path.Combine(proposta.WorkspaceStratiEdit, Path.GetFileName(file)), true);
        }

        /// <summary>Jobs 1, 2, the scale set and the layers converted: a proposal ready for delivery.</summary>
        public static PropostaAggiornamento DaConsegnare(ArcMapAperto arcMap, ServizioRegionale server, string nome)
        {
            PropostaAggiornamento proposta = Prepara(arcMap, server, nome);
            Scala(arcMap, "1:2000");
            StratiConvertiti(proposta);
            return proposta;
        }

        /// <summary>Jobs 1, 2 and 21, then a document attached in the properties' dock: a proposal ready for the formal submission.</summary>
        public static PropostaAggiornamento Consegnata(ArcMapAperto arcMap, ServizioRegionale server, string nome)
        {
            PropostaAggiornamento proposta = DaConsegnare(arcMap, server, nome);
            Consegna(arcMap, "Consegna " + nome);
            string documento = Path.Combine(Ambiente.NuovaCartella("documenti"), "delibera.pdf");
            File.WriteAllText(documento, "delibera della proposta " + nome);
            Allega(arcMap, documento);
            return proposta;
        }

        /// <summary>Job 21: the delivery, with its notes; the given steps after the notes (by default the login and the reply).</summary>
        public static Utente Consegna(ArcMapAperto arcMap, string note, params Utente.Passo[] passi) =>
            Esegui(() => arcMap.Clicca("AddInButton_UploadProposta"), new[] { Utente.In<frmNote>(f =>
            {
                f.noteConsegna = note;
                Utente.Campo<Button>(f, "btnConsegna").PerformClick();
            }) }.Concat(passi.Length > 0 ? passi : new[] { Login, Utente.Premi("OK") }).ToArray());

        /// <summary>A document attached in the properties' dock (its attach button and the file dialog).</summary>
        public static void Allega(ArcMapAperto arcMap, string file) =>
            Esegui(() => Utente.Campo<Button>(Proprieta(arcMap), "btnAllega").PerformClick(), Utente.ScegliFile(file));

        /// <summary>Job 22: the dock in submission mode, both checks ticked, the submission sent with the given steps.</summary>
        public static Utente InvioFormale(ArcMapAperto arcMap, params Utente.Passo[] passi)
        {
            Esegui(() => arcMap.Clicca("AddInButton_InvioFormaleProposta"));
            AddInDock_ModificaProposta dock = Proprieta(arcMap);
            Utente.Campo<CheckBox>(dock, "chkErrori").Checked = true;
            Utente.Campo<CheckBox>(dock, "chkAllegati").Checked = true;
            return Esegui(() => Utente.Campo<Button>(dock, "btnInvioFormale").PerformClick(), passi.Length > 0 ? passi : new[] { Login, Utente.Premi("OK") });
        }

        /// <summary>The proposal's row in the local repository (null if none).</summary>
        public static IFeature Repository(string nome)
        {
            string mdb = Path.Combine(PathRepositoryLocale, "Repository.mdb");
            IFeatureClass proposte = ((IFeatureWorkspace)new AccessWorkspaceFactoryClass().OpenFromFile(mdb, 0)).OpenFeatureClass("PROPOSTE");
            return proposte.Search(new QueryFilterClass { WhereClause = "Nome = '" + nome + "'" }, false).NextFeature();
        }

        /// <summary>The proposal's id in the local repository.</summary>
        public static string Id(string nome) => (string)Valore(Repository(nome), "ID");

        public static object Valore(IRow riga, string campo) => riga.get_Value(riga.Fields.FindField(campo));

        /// <summary>The rows of a table of a workspace (the proposal's MDB, a folder of shapefiles).</summary>
        public static IRow[] Righe(IWorkspace workspace, string tabella)
        {
            ICursor cursore = ((IFeatureWorkspace)workspace).OpenTable(tabella).Search(null, false);
            return Enumerable.Range(0, int.MaxValue).Select(i => cursore.NextRow()).TakeWhile(r => r != null).ToArray();
        }

        public static string PathRepositoryLocale => (string)ACI.ServiziAci.Impostazioni["PathRepositoryLocale"];

        public static IWorkspace Mdb(PropostaAggiornamento proposta) => new AccessWorkspaceFactoryClass().OpenFromFile(proposta.PathMdbClassiEdit, 0);
    }
}
