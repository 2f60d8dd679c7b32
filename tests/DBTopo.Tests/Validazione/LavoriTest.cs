using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBTopo.Tests.ACI;
using DBTopo.Tests.Avvio;
using DBTopo.Tests.GPTools;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using Xunit;
using static DBTopo.Tests.Validazione.Proposta;

namespace DBTopo.Tests.Validazione
{
    /// <summary>
    /// The jobs of validation and processing of a proposal, each as the user runs it in ArcMap with the
    /// installed add-in, on a proposal made from the shipped templates.
    /// </summary>
    [Collection("ArcMap")]
    public class LavoriTest
    {
        readonly ArcMapConAddIn sessione;
        public LavoriTest(ArcMapConAddIn sessione) { this.sessione = sessione; }

        [Fact]
        public void VerificaDatabase_RegistraLaVerificaNellaMdbDellaPropostaEChiedePrimaDiRipeterla()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap).Carica();

                Assert.Contains("Verifica completata: Database verificato correttamente, ora è possibile eseguire editing", arcMap.Clicca("AddInButton_VerificaDatabase"));
                // The second run finds the check already done and asks again. "Yes" repeats it, so
                // the log gains a second row.
                List<string> visti = arcMap.Clicca("AddInButton_VerificaDatabase", "Yes");

                Assert.Equal("Conferma verifica: Il database è già verificato, verifico nuovamente?", visti[0]);
                // There is one OK row per run.
                Assert.Equal(new[] { "OK", "OK" }, Righe(proposta.Classi.OpenTable("LOG_CHECK_DB"), "Descrizione"));
                // the date fields on the classes at the MDB's top level (the model's classes in DM_EC_FD have them)
                IFeatureClass zona = proposta.Classi.OpenFeatureClass("ZONA_AGGIORNAMENTO");
                Assert.True(zona.FindField("DT_CREAZ") >= 0 && zona.FindField("DT_MODIF") >= 0);
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void ValidazioneClassi_EsegueTutteLeRegoleSullaPropostaCoerenteELaDichiaraValidata()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                // The model's data goes into the classes before loading, so the map opens on it.
                new Modello(proposta.Classi);
                proposta.Carica();

                var griglia = new List<string>();
                // griglia receives one string per rule, in the "name | passed/total | reports"
                // form the assertions below use.
                List<string> visti = arcMap.Clicca("AddInButton_ValidazioneClassi", "Esegui controlli", "OK", Dialoghi.Chiudi("Controlli di validità Classi", "Esegui controlli", griglia));

                Assert.Contains("Avviso: Controlli di validazione terminati, nessuna segnalazione rilevata", visti);
                Assert.Equal(15, griglia.Count);
                Assert.Contains("Campi obbligatori | 8/8 | 0", griglia);
                Assert.Contains("Zona di aggiornamento | 3/3 | 0", griglia);
                // The back-reference requires the same count on both sides of '/', and the pattern
                // allows a single digit only: "8/8 | 0" matches, "10/10 | 0" would not.
                Assert.All(griglia, r => Assert.Matches(@"\| (\d)/\1 \| 0$", r));
                Assert.Equal(StatoProposta.Validata_Localmente, proposta.Stato);
                Assert.Empty(Righe((ITable)proposta.Classi.OpenFeatureClass("ERRORI_VALIDAZIONE_CLASSI"), "COD_ERR"));
                var gruppo = (ICompositeLayer)arcMap.Layer.Single(l => l.Name == "Validazione Classi");
                // The group is added even with no reports to show.
                Assert.Equal(0, gruppo.Count);
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void Automa_ElaboraLeClassiLeConverteInStratiCalcolaGliPseudonodiERicaricaLaMappaDalModello()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                var modello = new Modello(proposta.Classi);
                // a road element that ends where no junction is: its end gets a pseudo-node
                string vicolo = Guid.NewGuid().ToString();
                Gdb.Feature(proposta.Classi.OpenFeatureClass("EST_GLI"), Gdb.Linea(90, 50, 90, 80), "ID_E", vicolo, "TY_E", "EST", "EST_SEDE", (short)2);
                proposta.Carica();

                List<string> visti = proposta.Converti();

                Assert.Contains("Informazione: Elaborazione terminata.\n\nVuoi consultare il file di log per maggiori informazioni sulla procedura di elaborazione ?", visti);
                Assert.Equal(new[] { "0101" }, Righe(proposta.Classi.OpenTable("EDI"), "AGVAL"));   // the processing rules ran on the classes
                IFeatureWorkspace strati = proposta.Strati;
                Assert.Equal(new[] { modello.Edificio + " EDI 101" }, Righe((ITable)strati.OpenFeatureClass("EDI"), "ID_E", "ID_CV", "CODCS"));
                // The pseudo-node has no ID_E, hence the leading space, and gets code 11. The
                // model's second junction gets 301 and the others 302. The expected rows are
                // sorted to match.
                Assert.Equal(new[] { " NOD 11" }.Concat(modello.Giunzioni.Select((g, i) => g + " NOD " + (i == 1 ? 301 : 302))).OrderBy(r => r),
                             Righe((ITable)strati.OpenFeatureClass("NOD"), "ID_E", "ID_CV", "CODCS"));
                Assert.Equal(3, Righe((ITable)strati.OpenFeatureClass("TRS"), "ID_E").Length);
                // Single also asserts that exactly one building reached the layers.
                string idfEdificio = Righe((ITable)strati.OpenFeatureClass("EDI"), "ID_F").Single();
                Assert.Equal(new[] { idfEdificio + " 1" }, Righe(strati.OpenTable("POSREL"), "ID_F", "Posrel"));
                Assert.Equal(new[] { proposta.IdProposta }, Righe(strati.OpenTable("AGGIORNAMENTO"), "ID_AGG"));

                // the layers of the template over the proposal's layers, with their tables and relates
                var gruppo = (ICompositeLayer)arcMap.Layer.Single(l => l.Name == "Strati");
                var layer = Enumerable.Range(0, gruppo.Count).Select(i => (IFeatureLayer)gruppo.get_Layer(i)).ToList();
                Assert.Equal(new[] { "Nodi", "Tratti stradali", "Edifici", "Sezione" }, layer.Select(l => l.Name));
                // Both sides go through GetFullPath so that a relative StratiEdit still compares
                // equal.
                Assert.All(layer, l => Assert.Equal(Path.GetFullPath(proposta.StratiEdit), Path.GetFullPath(((IDataset)l.FeatureClass).Workspace.PathName)));
                foreach (string tabella in new[] { "POSREL", "AGGIORNAMENTO", "EDI_RG", "TRS_RG", "NOD_RG" })
                    Assert.Equal(Path.GetFullPath(proposta.StratiEdit), Path.GetFullPath(((IDataset)arcMap.Tabelle.Single(t => t.Name == tabella).Table).Workspace.PathName));
                IEnumRelationshipClass relazioni = ((IRelationshipClassCollection)layer[2]).RelationshipClasses;
                var destinazioni = new List<ITable>();
                for (IRelationshipClass r = relazioni.Next(); r != null; r = relazioni.Next()) destinazioni.Add((ITable)r.DestinationClass);
                // The Edifici layer, third in the group, relates to EDI_RG and POSREL in that
                // order.
                Assert.Equal(new[] { "EDI_RG", "POSREL" }, destinazioni.Select(t => ((IDataset)t).Name));
                // Same rather than Equal: the relates must hold the very table objects listed in
                // the map.
                Assert.All(destinazioni, t => Assert.Same(arcMap.Tabelle.Single(s => s.Name == ((IDataset)t).Name).Table, t));

                Assert.Contains("NOD: 3 elementi da GST_GPT", File.ReadAllText(Path.Combine(proposta.StratiEdit, "LogFile.txt")));
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void CalcoloResaGrafica_CalcolaLaResaGraficaDegliStratiInMappa()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                proposta.Carica().Converti();

                // "No" declines to open the log offered by the final message.
                List<string> visti = arcMap.Clicca("AddInButton_CalcoloResaGrafica", "Avvia elaborazioni", "OK", "No");

                Assert.Contains("Informazione: Elaborazione terminata.\n\nVuoi consultare il file di log per maggiori informazioni sulla procedura di elaborazione ?", visti);
                IFeatureWorkspace strati = proposta.Strati;
                string idfEdificio = Righe((ITable)strati.OpenFeatureClass("EDI"), "ID_F").Single();
                Assert.Equal(new[] { idfEdificio + " EDI 101 3 0 0" }, Righe(strati.OpenTable("EDI_RG"), "ID_F", "ID_CV", "ID_SY", "SCALA", "ANGLE", "TIPO_SY"));
                Assert.Equal(new[] { "301", "302", "302" }, Righe(strati.OpenTable("NOD_RG"), "ID_SY"));
                Assert.Contains("TRS: resa grafica calcolata per 2 elementi", File.ReadAllText(Path.Combine(proposta.StratiEdit, "ResaGraficaLog.txt")));
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void Azioni_ElencaLAzioneConfigurataNellaSuaCategoriaEAttivataEsegueIlSuoStrumentoSullaPropostaCorrente()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap).Carica();
                // the site's action and its tool, in a copy of the installed configuration the add-in reads
                ApplicationSettingsBase impostazioni = ServiziAci.Impostazioni;
                // The settings object is the one the add-in reads, so the switch reaches it
                // directly and must be undone in finally or later tests in the collection would
                // read the copy.
                string installazione = (string)impostazioni["PathInstallazione"], copia = Ambiente.NuovaCartella("DBTopo");
                string configurazione = Directory.CreateDirectory(Path.Combine(copia, "Configurazione")).FullName;
                // Everything installed is copied first and then the two action files are
                // overwritten, so the rest of the configuration stays as installed.
                foreach (string file in Directory.GetFiles(Path.Combine(installazione, "Configurazione")))
                    File.Copy(file, Path.Combine(configurazione, Path.GetFileName(file)));
                File.WriteAllText(Path.Combine(configurazione, "ActionRules.xml"), "<ActionRules><Azione><NomeAzione>Dati della proposta</NomeAzione><Categoria>Prove</Categoria>" +
                                  "<Descrizione>Scrive i dati della proposta</Descrizione><NomeTool>" + FabbricaAzione.Strumento + "</NomeTool></Azione></ActionRules>");
                File.WriteAllText(Path.Combine(configurazione, "AzioniEditorToolbox.xml"), "<Toolbox name=\"AzioniEditor\"><Tool name=\"" + FabbricaAzione.Strumento + "\"/></Toolbox>");
                impostazioni["PathInstallazione"] = copia;
                List<string> visti;
                try
                {
                    arcMap.Clicca("AddInButton_Azioni");
                    // This lets the window opened by the click build its list before the list is
                    // read.
                    Application.DoEvents();
                    ListView azioni = arcMap.Finestra.OfType<ListView>().Single(l => l.Name == "azioniView");
                    ListViewItem riga = azioni.Items.Cast<ListViewItem>().Single();
                    Assert.Equal(new[] { "Dati della proposta", "Prove", "Scrive i dati della proposta" }, riga.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text));
                    // The group header carries the category and its count of actions.
                    Assert.Equal("Prove (1)", riga.Group.Header);

                    // the user picks the row and activates it (Home, Enter: the keys the list gets as ArcMap's window passes them on)
                    using (var dialoghi = new Dialoghi("Yes"))
                    {
                        foreach (Keys tasto in new[] { Keys.Home, Keys.Enter })
                        {
                            Message tastiera = Message.Create(azioni.Handle, 0x100, (IntPtr)tasto, IntPtr.Zero);   // WM_KEYDOWN
                            azioni.PreProcessMessage(ref tastiera);
                        }
                        visti = dialoghi.Visti;
                    }
                }
                finally { impostazioni["PathInstallazione"] = installazione; }

                Assert.Equal(new[] { "Attenzione: L'operazione selezionata applicherà delle modifiche grafiche al progetto della proposta di aggionamento corrente, continuare ?",
                                     "Info: Elaborazione terminata correttamente" }, visti);
                // Azione.txt holds the name, the id, "1" and the folder, one per line. Only the
                // folder is normalised, on both sides.
                Assert.Equal(new[] { proposta.Nome, proposta.IdProposta, "1", Path.GetFullPath(proposta.Cartella) },
                             File.ReadAllLines(Path.Combine(proposta.Cartella, "Azione.txt")).Select((v, i) => i == 3 ? Path.GetFullPath(v) : v));
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void EditingStrati_ModificaGliStratiESalvaPoiRimuoveGliStratiDallaMappaLasciandoliSulDisco()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                proposta.Carica().Converti();

                arcMap.Clicca("AddInButton_StartEditingStrati");
                IEditor editor = arcMap.Editor;
                Assert.Equal(esriEditState.esriStateEditing, editor.EditState);
                Assert.Equal(Path.GetFullPath(proposta.StratiEdit), Path.GetFullPath(editor.EditWorkspace.PathName));
                // While the layers are being edited, removing them from the table of contents is
                // disabled.
                Assert.False(arcMap.Abilitato("AddInButton_RimuoviStratiToc"));
                IRow posrel = proposta.Strati.OpenTable("POSREL").GetRow(0);
                posrel.set_Value(posrel.Fields.FindField("Posrel"), 2);
                posrel.Store();
                // The edit is saved through the host before StopEditing(true), so the value
                // checked after the layers leave the map is the edited one.
                arcMap.Ospite.SalvaModifiche();
                editor.StopEditing(true);

                List<string> visti = arcMap.Clicca("AddInButton_RimuoviStratiToc", "Yes");

                Assert.StartsWith("Rimozione strati: Confermi la rimozione degli strati dalla mappa ?", visti.Single());
                // Layers are compared by workspace path: no layer left in the map may read from
                // the layers' workspace.
                Assert.DoesNotContain(arcMap.Layer.OfType<IFeatureLayer>(), l => ((IDataset)l.FeatureClass).Workspace.PathName == ((IWorkspace)proposta.Strati).PathName);
                Assert.DoesNotContain(arcMap.Tabelle, t => t.Name == "POSREL");
                Assert.Contains(arcMap.Layer, l => l.Name == "Edifici");   // the classes' layers stay
                Assert.True(File.Exists(Path.Combine(proposta.StratiEdit, "EDI.shp")));
                Assert.EndsWith(" 2", Righe(proposta.Strati.OpenTable("POSREL"), "ID_F", "Posrel").Single());
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void ValidazioneStrati_SegnalaLaPosizioneRelativaRipetutaDiUnEdificio()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                proposta.Carica().Converti();
                // the building's cadastral building twice at the same relative position, as an edit of the layers leaves it
                string idfEdificio = Righe((ITable)proposta.Strati.OpenFeatureClass("EDI"), "ID_F").Single();
                // This adds a second POSREL row for the same ID_F, with the same Posrel 1 that
                // processing already wrote.
                Gdb.Riga(proposta.Strati.OpenTable("POSREL"), "ID_F", idfEdificio, "Posrel", 1);

                var griglia = new List<string>();
                List<string> visti = arcMap.Clicca("AddInButton_ValidazioneStrati", "Esegui controlli", "OK", Dialoghi.Chiudi("Controlli di validità Strati", "Esegui controlli", griglia));

                Assert.Contains("Avviso: Controlli di validazione terminati, sono state rilevate delle segnalazioni", visti);
                Assert.Equal(new[] { "Posizione relativa degli edifici | 1 | 1" }, griglia);
                // The report lands in the classes' MDB, tied to the building's ID_F.
                Assert.Equal(new[] { idfEdificio + " EDI 1401 E" }, Righe((ITable)proposta.Classi.OpenFeatureClass("ERRORI_VALIDAZIONE_STRATI"), "ID_F", "ID_CV", "COD_ERR", "TIPO_ERR"));
                var gruppo = (ICompositeLayer)arcMap.Layer.Single(l => l.Name == "Validazione Strati");
                Assert.Equal("Segnalazioni_EDI", gruppo.get_Layer(0).Name);
                // Each layer of the group shows only its own class's reports through a definition
                // expression on ID_CV.
                Assert.Equal("ID_CV = 'EDI'", ((IFeatureLayerDefinition)gruppo.get_Layer(0)).DefinitionExpression);
                Assert.Equal(StatoProposta.Validata_Localmente_Con_Segnalazioni, proposta.Stato);
                Assert.Empty(arcMap.ErroriLog);
            }
        }

        [Fact]
        public void Diagnostica_InfoEGuidaPoiUnErroreAccendeIlPulsanteDegliErroriCheApreIlLog()
        {
            using (var arcMap = new Sessione(sessione))
            {
                var proposta = new Proposta(arcMap);
                new Modello(proposta.Classi);
                proposta.Carica();

                arcMap.Clicca("AddInButton_Info");
                Form info = Application.OpenForms.Cast<Form>().Last(f => f.Name == "frmInfo");
                string[] testi = Risposte.Controlli(info).Select(c => c.Text).ToArray();
                info.Close();
                // Subset again takes the superset first: these three texts must be among the
                // window's texts, and others are allowed.
                Assert.Subset(new HashSet<string>(testi), new HashSet<string> { "LANRATEC.DBTopo.EditorArcGIS", "Versione 4.0.0.0", "Editor ArcGIS per il DB Topografico Regionale" });
                int finestre = Application.OpenForms.Count;
                arcMap.Clicca("AddInButton_Help");
                // Help must open no WinForms window.
                Assert.Equal(finestre, Application.OpenForms.Count);

                // a processing rule whose table is missing from the MDB: the run stops and its error is logged
                arcMap.Abilitato("AddInButton_Errori");
                object faccia = arcMap.Ospite.Comando(Sessione.Id + "AddInButton_Errori").FaceID;
                ((IDataset)proposta.Classi.OpenTable("DECOD_AGVAL")).Delete();
                Assert.Contains("Errore: Problemi nell'elaborazioni della proposta di aggionamento\nErrore nei parametri di input\nVerificare l'integrità del database", proposta.Converti());
                Assert.NotEmpty(arcMap.ErroriLog);
                Assert.True(arcMap.Abilitato("AddInButton_Errori"));
                object nuova = arcMap.Ospite.Comando(Sessione.Id + "AddInButton_Errori").FaceID;   // the new count drawn on its face
                Assert.IsType<System.Drawing.Bitmap>(nuova);
                // A different object shows the face was redrawn rather than reused.
                Assert.NotSame(faccia, nuova);

                // the log opens in the machine's notepad
                string cartella = Ambiente.NuovaCartella("notepad"), aperto = Path.Combine(cartella, "aperto.txt");
                // A shell script named notepad.exe, found first on PATH, writes the arguments it
                // is started with to aperto. The ':' separator and chmod need a Unix-like host.
                File.WriteAllText(Path.Combine(cartella, "notepad.exe"), "#!/bin/sh\necho \"$@\" > '" + aperto + "'\n");
                Ambiente.Esegui("chmod", "+x " + Path.Combine(cartella, "notepad.exe"));
                string path = Environment.GetEnvironmentVariable("PATH");
                // The folder is prepended so this script wins over any notepad already on PATH.
                // PATH is process-wide, hence the restore in finally.
                Environment.SetEnvironmentVariable("PATH", cartella + ":" + path);
                try
                {
                    arcMap.Clicca("AddInButton_Errori");
                    // The editor runs as a separate process, so the file is polled for up to 50 ×
                    // 100 ms = 5 s.
                    for (int i = 0; i < 50 && !File.Exists(aperto); i++) System.Threading.Thread.Sleep(100);
                }
                finally { Environment.SetEnvironmentVariable("PATH", path); }
                // Trim drops the newline that echo adds.
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LANRATEC", "DBTopo", "Log", "EditorArcGIS.log"), File.ReadAllText(aperto).Trim());
            }
        }
    }
}
