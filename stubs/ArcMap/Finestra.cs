// Stand-in of ArcMap's window: the add-ins' toolbars (captions as text, beside the image a command sets
// on its face; enabled and checked from each command's OnUpdate, on a timer), a table of contents (a
// layer's context menu removes it), a blank map panel that hands mouse events to the current tool, the
// dockable windows as panels, the Editor menu, table windows. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using AddInButton = ESRI.ArcGIS.Desktop.AddIns.Button;
using AddInComboBox = ESRI.ArcGIS.Desktop.AddIns.ComboBox;

namespace ArcMap
{
    public class FinestraArcMap : Form
    {
        readonly Ospite ospite;
        readonly Applicazione app;
        readonly Dictionary<ToolStripItem, VoceComando> voci = new Dictionary<ToolStripItem, VoceComando>();
        readonly Dictionary<TableWindowClass, Form> tabelle = new Dictionary<TableWindowClass, Form>();
        readonly TreeView toc = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, HideSelection = false };
        readonly Panel mappa = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
        readonly TabControl pannelli = new TabControl { Dock = DockStyle.Fill };
        readonly SplitContainer destra = new SplitContainer { Dock = DockStyle.Fill };
        readonly ToolStripStatusLabel messaggio = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        readonly ToolStripStatusLabel coordinate = new ToolStripStatusLabel(), errori = new ToolStripStatusLabel { IsLink = true };
        readonly Timer timer = new Timer { Interval = 300 };
        bool tocInCostruzione;

        public FinestraArcMap(Ospite ospite)
        {
            this.ospite = ospite;
            app = ospite.App;
            Text = "ArcMap";
            Size = new Size(1280, 800);

            var principale = new SplitContainer { Dock = DockStyle.Fill };
            principale.Panel1.Controls.Add(toc);
            principale.Panel2.Controls.Add(destra);
            destra.Panel1.Controls.Add(mappa);
            destra.Panel2.Controls.Add(pannelli);
            destra.Panel2Collapsed = true;
            Controls.Add(principale);

            // the toolbars one under the other, each as wide as the window, their commands going on to a new row when they don't fit
            var elenco = new[] { Barra("Strumenti", new[] { StrumentiInterni.Seleziona, StrumentiInterni.Rettangolo, StrumentiInterni.Poligono, StrumentiInterni.Crea }.Select(id => new KeyValuePair<string, bool>(id, false))) }
                         .Concat(ospite.AddIn.SelectMany(a => a.Barre).Where(b => b.Visibile).Select(b => Barra(b.Caption, b.Voci))).ToList();
            foreach (ToolStrip barra in Enumerable.Reverse(elenco)) { barra.Dock = DockStyle.Top; barra.LayoutStyle = ToolStripLayoutStyle.Flow; Controls.Add(barra); }
            Controls.Add(Menu());
            var stato = new StatusStrip();
            stato.Items.AddRange(new ToolStripItem[] { messaggio, coordinate, errori });
            Controls.Add(stato);

            HandleCreated += (s, e) => app.FinestraPrincipale = Handle;
            Shown += (s, e) => { principale.SplitterDistance = 260; destra.SplitterDistance = Math.Max(100, destra.Width - 420); Dimensiona(); };
            toc.AfterSelect += (s, e) => { if (!tocInCostruzione) app.Doc.Contenuti.SelectedItem = e.Node.Tag; };
            toc.AfterCheck += (s, e) => { if (!tocInCostruzione && e.Node.Tag is ILayer strato) { strato.Visible = e.Node.Checked; } };
            // a layer's context menu: Rimuovi takes it out of the map
            toc.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) toc.SelectedNode = e.Node; };
            toc.ContextMenuStrip = new ContextMenuStrip();
            toc.ContextMenuStrip.Items.Add("Rimuovi", null, (s, e) => { if (toc.SelectedNode?.Tag is ILayer strato) Prova(() => app.Doc.FocusMap.DeleteLayer(strato), "Rimuovi"); });
            mappa.Resize += (s, e) => Dimensiona();
            mappa.MouseDown += (s, e) => { Mouse(Ospite.Evento.Premuto, e); mappa.Focus(); };   // the keys to the map, after what the tool showed
            mappa.KeyDown += (s, e) => { if (e.KeyCode == Keys.Delete && app.Editor.SelectionCount > 0) Prova(ospite.Elimina, "Elimina"); };
            mappa.MouseMove += (s, e) => { Mouse(Ospite.Evento.Mosso, e); var p = app.Doc.ActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(e.X, e.Y); coordinate.Text = p.X.ToString("0.###") + "  " + p.Y.ToString("0.###"); };
            mappa.MouseUp += (s, e) => Mouse(Ospite.Evento.Rilasciato, e);
            app.Doc.Cambiato += () => Invoca(Contenuti);
            app.Cambiata += () => Invoca(Aggiorna);
            app.Stato.Cambiata += () => Invoca(() => messaggio.Text = app.Stato.get_Message(0));
            foreach (FinestraAncorabile f in app.Finestre) f.Cambiata += () => Invoca(Pannelli);
            ospite.Errore += t => Invoca(MostraErrori);
            errori.Click += (s, e) => MessageBox.Show(this, string.Join("\n\n", ospite.Errori), "Errori degli add-in");
            timer.Tick += (s, e) => AggiornaComandi();
            timer.Start();
            Contenuti();
            Pannelli();
            MostraErrori();
        }

        void Invoca(Action azione)
        {
            if (IsDisposed) return;
            if (IsHandleCreated) BeginInvoke(azione); else azione();   // after the event that caused it
        }

        static void Prova(Action azione, string cosa)
        {
            try { azione(); }
            catch (Exception e) { MessageBox.Show(cosa + ":\n" + e.Message, "ArcMap", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        void MostraErrori() => errori.Text = ospite.Errori.Count == 0 ? "" : ospite.Errori.Count + " errori";

        void Dimensiona() => ospite.DimensionaMappa(mappa.ClientSize.Width, mappa.ClientSize.Height);

        void Mouse(Ospite.Evento evento, MouseEventArgs e)
        {
            if (app.CurrentTool != null) Prova(() => ospite.MouseMappa(evento, e.Button, e.X, e.Y), app.CurrentTool.Caption);
        }

        ToolStrip Barra(string titolo, IEnumerable<KeyValuePair<string, bool>> elenco)
        {
            var barra = new ToolStrip { Text = titolo };
            foreach (var v in elenco)
            {
                var voce = (VoceComando)ospite.Comando(v.Key);
                string nonCreato = ospite.NonCreato(v.Key);
                if (voce == null && nonCreato == null) continue;
                if (v.Value) barra.Items.Add(new ToolStripSeparator());
                ToolStripItem elemento;
                if (voce == null)
                {
                    // a command the add-in declares that could not be made: shown, never enabled, with the reason
                    string caption = ospite.AddIn.SelectMany(a => a.Componenti).First(c => c.Id == v.Key).Caption ?? v.Key;
                    barra.Items.Add(new ToolStripButton(caption) { Enabled = false, ToolTipText = "Non disponibile: " + nonCreato, DisplayStyle = ToolStripItemDisplayStyle.Text });
                    continue;
                }
                if (voce.Componente is AddInComboBox combo)
                {
                    var etichetta = new ToolStripLabel(voce.Caption);
                    voci[etichetta] = voce;
                    barra.Items.Add(etichetta);
                    // Always a drop-down list, so no text can be typed, unlike ArcMap, which lets
                    // the user type into an add-in combo box whose configuration makes it
                    // editable.
                    var tendina = new ToolStripComboBox { ToolTipText = voce.Caption, DropDownStyle = ComboBoxStyle.DropDownList };
                    Action riempi = () =>
                    {
                        tendina.Items.Clear();
                        foreach (AddInComboBox.Item i in combo.Elementi) tendina.Items.Add(new Scelta(i));
                        tendina.SelectedItem = tendina.Items.Cast<Scelta>().FirstOrDefault(s => s.Elemento.Cookie == combo.Selezionato);
                    };
                    combo.Cambiato += () => Invoca(riempi);
                    riempi();
                    tendina.SelectedIndexChanged += (s, e) =>
                    {
                        if (tendina.SelectedItem is Scelta scelta && scelta.Elemento.Cookie != combo.Selezionato) Prova(() => combo.Scegli(scelta.Elemento.Cookie), voce.Caption);
                    };
                    elemento = tendina;
                }
                else
                {
                    elemento = new ToolStripButton(voce.Caption) { ToolTipText = voce.Name, DisplayStyle = ToolStripItemDisplayStyle.Text };
                    elemento.Click += (s, e) => Prova(voce.Execute, voce.Caption);
                }
                voci[elemento] = voce;
                barra.Items.Add(elemento);
            }
            return barra;
        }

        sealed class Scelta
        {
            internal readonly AddInComboBox.Item Elemento;
            internal Scelta(AddInComboBox.Item elemento) { Elemento = elemento; }
            public override string ToString() => Elemento.Caption;
        }

        void AggiornaComandi()
        {
            ospite.AggiornaComandi();
            foreach (var v in voci)
            {
                v.Key.Enabled = v.Value.Componente.Enabled;
                if (!(v.Key is ToolStripButton b)) continue;
                b.Checked = v.Value.Componente.Checked || app.CurrentTool == v.Value;
                if (v.Value.FaceID is Image faccia && b.Image != faccia) { b.Image = faccia; b.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText; }
            }
        }

        MenuStrip Menu()
        {
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Apri...", null, (s, e) =>
            {
                using (var d = new OpenFileDialog { Filter = "Documenti di mappa (*.mxd)|*.mxd|Tutti i file|*.*" })
                    if (d.ShowDialog(this) == DialogResult.OK) Prova(() => app.OpenDocument(d.FileName), "Apri");
            });
            file.DropDownItems.Add("Salva", null, (s, e) => Prova(() => app.SaveDocument(null), "Salva"));
            file.DropDownItems.Add("Esci", null, (s, e) => Close());

            var editor = new ToolStripMenuItem("Editor");
            var avvia = new ToolStripMenuItem("Avvia modifiche");
            var salva = new ToolStripMenuItem("Salva modifiche", null, (s, e) => Prova(ospite.SalvaModifiche, "Salva modifiche"));
            var termina = new ToolStripMenuItem("Termina modifiche", null, (s, e) =>
            {
                DialogResult r = MessageBox.Show(this, "Salvare le modifiche?", "Editor", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (r != DialogResult.Cancel) Prova(() => app.Editor.StopEditing(r == DialogResult.Yes), "Termina modifiche");
            });
            var modello = new ToolStripMenuItem("Modello di creazione");
            var elimina = new ToolStripMenuItem("Elimina", null, (s, e) => Prova(ospite.Elimina, "Elimina")) { ShortcutKeyDisplayString = "Canc" };
            editor.DropDownItems.AddRange(new ToolStripItem[] { avvia, salva, termina, modello, elimina });
            editor.DropDownOpening += (s, e) =>
            {
                bool inModifica = app.Editor.EditWorkspace != null;
                avvia.DropDownItems.Clear();
                foreach (IWorkspace ws in Workspace())
                    avvia.DropDownItems.Add(ws.PathName, null, (o, a) => Prova(() => app.Editor.StartEditing(ws), "Avvia modifiche"));
                avvia.Enabled = !inModifica && avvia.DropDownItems.Count > 0;
                salva.Enabled = termina.Enabled = modello.Enabled = inModifica;
                elimina.Enabled = app.Editor.SelectionCount > 0;
                modello.DropDownItems.Clear();
                if (inModifica)
                    foreach (FeatureLayerClass strato in ((Mappa)app.Doc.FocusMap).StratiFeature.Where(f => ((IDataset)f.FeatureClass).Workspace == app.Editor.EditWorkspace))
                        modello.DropDownItems.Add(new ToolStripMenuItem(strato.Name, null, (o, a) => Prova(() => ospite.ScegliModello(strato), "Modello")) { Checked = app.Editor.Modello?.Layer == strato });
            };
            var finestre = new ToolStripMenuItem("Finestre");
            foreach (FinestraAncorabile f in app.Finestre)
                finestre.DropDownItems.Add(f.Caption, null, (s, e) => f.Show(!f.IsVisible()));
            menu.Items.AddRange(new ToolStripItem[] { file, editor, finestre });
            return menu;
        }

        IEnumerable<IWorkspace> Workspace()
        {
            var mappa = (Mappa)app.Doc.FocusMap;
            return mappa.StratiFeature.Select(s => ((IDataset)s.FeatureClass).Workspace)
                   .Concat(mappa.Tabelle.Where(t => t.Valid).Select(t => ((IDataset)t.Table).Workspace)).Distinct();
        }

        /// <summary>The table of contents: the focus map's layers (groups open), then its tables.</summary>
        void Contenuti()
        {
            tocInCostruzione = true;
            toc.BeginUpdate();
            toc.Nodes.Clear();
            var radice = toc.Nodes.Add(app.Doc.FocusMap.Name);
            radice.Tag = app.Doc.FocusMap;
            radice.Checked = true;
            void Aggiungi(TreeNodeCollection nodi, ILayer strato)
            {
                TreeNode nodo = nodi.Add(strato.Name + (strato.Valid ? "" : " (!)"));
                nodo.Tag = strato;
                nodo.Checked = strato.Visible;
                if (strato is ICompositeLayer gruppo)
                    for (int i = 0; i < gruppo.Count; i++) Aggiungi(nodo.Nodes, gruppo.get_Layer(i));
                if (app.Doc.Contenuti.Selezionati.Contains(strato)) toc.SelectedNode = nodo;
            }
            for (int i = 0; i < app.Doc.FocusMap.LayerCount; i++) Aggiungi(radice.Nodes, app.Doc.FocusMap.get_Layer(i));
            var tabelle = (IStandaloneTableCollection)app.Doc.FocusMap;
            for (int i = 0; i < tabelle.StandaloneTableCount; i++)
            {
                IStandaloneTable t = tabelle.get_StandaloneTable(i);
                radice.Nodes.Add(new TreeNode(t.Name) { Tag = t, Checked = true });
            }
            toc.ExpandAll();
            toc.EndUpdate();
            tocInCostruzione = false;
            Dimensiona();
            int selezionati = app.Doc.FocusMap.SelectionCount;
            coordinate.ToolTipText = selezionati + " elementi selezionati";
        }

        void Aggiorna()
        {
            Pannelli();
            foreach (TableWindowClass t in app.Tabelle.Where(t => !tabelle.ContainsKey(t)).ToList()) tabelle[t] = Tabella(t);
            foreach (var t in tabelle.Where(t => !app.Tabelle.Contains(t.Key)).ToList()) { tabelle.Remove(t.Key); t.Value.Close(); }
        }

        /// <summary>The visible dockable windows, one tab each.</summary>
        void Pannelli()
        {
            var visibili = app.Finestre.Where(f => f.IsVisible()).ToList();
            foreach (TabPage pagina in pannelli.TabPages.Cast<TabPage>().Where(p => !visibili.Contains((FinestraAncorabile)p.Tag)).ToList())
            {
                pagina.Controls.Clear();
                pannelli.TabPages.Remove(pagina);
            }
            foreach (FinestraAncorabile f in visibili)
            {
                TabPage pagina = pannelli.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == f);
                if (pagina == null)
                {
                    pagina = new TabPage(f.Caption) { Tag = f };
                    Control figlio = f.Errore == null ? f.Componente.Figlio : new Label { Text = "Il contenuto di questa finestra non può essere mostrato:\n" + (ospite.NonCreato(f.Id) ?? f.Errore.Message) };
                    if (figlio != null) { figlio.Dock = DockStyle.Fill; pagina.Controls.Add(figlio); }
                    pannelli.TabPages.Add(pagina);
                }
                pagina.Text = f.Caption;
            }
            destra.Panel2Collapsed = visibili.Count == 0;
        }

        /// <summary>A layer's attribute table window: its rows, read-only.</summary>
        Form Tabella(TableWindowClass finestra)
        {
            var dati = new DataTable();
            ITable tabella = (finestra.Layer as IFeatureLayer)?.FeatureClass as ITable ?? (finestra.Layer as IDisplayTable)?.DisplayTable;
            if (tabella != null)
            {
                IFields campi = tabella.Fields;
                for (int i = 0; i < campi.FieldCount; i++) dati.Columns.Add(finestra.ShowAliasNamesInColumnHeadings ? campi.get_Field(i).AliasName : campi.get_Field(i).Name);
                // The rows are read once, when the window opens, so edits made afterwards never
                // show here, unlike ArcMap's table window, which follows the edits.
                ICursor cursore = tabella.Search(null, false);
                for (IRow r = cursore.NextRow(); r != null; r = cursore.NextRow())
                    dati.Rows.Add(Enumerable.Range(0, campi.FieldCount).Select(i => r.get_Value(i) is ESRI.ArcGIS.Geometry.IGeometry g ? (object)g.GeometryType.ToString() : r.get_Value(i)).ToArray());
            }
            var form = new Form { Text = "Tabella - " + finestra.Layer?.Name, Size = new Size(700, 300), Owner = this, StartPosition = FormStartPosition.Manual, Location = new Point(Left + 300, Bottom - 330) };
            // ArcMap lets attribute values be changed in its table during an edit session; this
            // grid never allows it.
            form.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = dati, ReadOnly = true, AllowUserToAddRows = false });
            form.FormClosed += (s, e) => { if (finestra.IsVisible) finestra.Show(false); };
            form.Show();
            return form;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
