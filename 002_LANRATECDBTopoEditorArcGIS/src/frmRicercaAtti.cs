using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Controls;
using System.Xml.Linq;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using ESRI.ArcGIS.Desktop.AddIns;
namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class frmRicercaAtti : Form
    {
        ACI.ConfigurazioneACI configACI = null;
        /// <summary>
        /// Per-act entities keyed by property type. Holds only types with at least one entity, and
        /// is cleared and refilled for every act viewed or loaded.
        /// </summary>
        Dictionary<string, List<ACI.EntitaAci>> categorie = new Dictionary<string, List<ACI.EntitaAci>>();

        /// <summary>
        /// Grid data source. cercaBtn_Click replaces its content, and the details and load actions
        /// read from it.
        /// </summary>
        SortableBindingList<ACI.Atto> listAtti = new SortableBindingList<ACI.Atto>();			

        #region Costruttori
        public frmRicercaAtti(ACI.ConfigurazioneACI _configACI)
        {
            this.InitializeComponent(); // Inizializza i componenti
            configACI = _configACI;            
            // Set before DataSource so the grid shows only the designer columns bound to Atto
            // properties.
            viewAtto.AutoGenerateColumns = false;
            viewAtto.DataSource = listAtti;   
            try
            {
                // Binding the entity combo raises its SelectedIndexChanged, which fills the
                // macrotype combo and, through that, the type combo. A configuration error is
                // shown, but the form still opens.
                enteCmb.DataSource = configACI.Enti;
                enteCmb.DisplayMember = "NomeEnte";
                enteCmb.ValueMember = "IdEnte";

                // Stati is bound through a BindingSource as key/value pairs. The entry at index 0
                // is read as no filter in cercaBtn_Click.
                statoCmb.DataSource = new BindingSource(configACI.Stati, null);
                statoCmb.DisplayMember = "Value";
                statoCmb.ValueMember = "Key";
            }
            catch (Exception)
            {
                MessageBox.Show("Problemi nel caricamento delle configurazioni", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Metodi

        /// <summary>
        /// Effettua la ricerca degli atti in base ai campi del form
        /// </summary>
        private void cercaBtn_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Both actions are disabled first, so a failed or empty search leaves them
                // unavailable. They are enabled again only when at least one act is listed.
                relazioniBtn.Enabled = false;
                caricaBtn.Enabled = false;
                ACI.Service.RicercaAtto.RicercaAttoServiceImplService ricercaAtto = new ACI.Service.RicercaAtto.RicercaAttoServiceImplService();
                ACI.Service.RicercaAtto.find req = new ACI.Service.RicercaAtto.find();
                string ente = ((ACI.EnteAci)enteCmb.SelectedItem).IdEnte;
                string macrotipo = ((ACI.MacrotipoAci)macrotipoCmb.SelectedItem).IdMacrotipo;
                // Index 0 of the type and state combos stands for no filter and sends an empty
                // string. Any other index sends the selected key.
                string tipo = tipiCmb.SelectedIndex != 0 ? tipiCmb.SelectedValue.ToString() : string.Empty;
                string stato = statoCmb.SelectedIndex != 0 ? statoCmb.SelectedValue.ToString() : string.Empty;
                // Dates are sent as yyyy-MM-dd, so 7 March 2015 becomes "2015-03-07". The time
                // part of the picker value is not sent.
                string dataFrom = String.Format("{0:yyyy-MM-dd}",dataFromBox.Value);
                string dataTo = String.Format("{0:yyyy-MM-dd}", dataToBox.Value);
                req.arg0 = ACI.UtilsACI.BuildRequestRicercaAtti(string.Empty, ente, stato, macrotipo, tipo, dataFrom, dataTo);
                UiUtils.setServiceProxy(ricercaAtto);
                ACI.Service.RicercaAtto.findResponse resp = ricercaAtto.find(req);
                StringBuilder sb = new StringBuilder(resp.@return);
                XNamespace ns = "http://elisa.it/aci";
                XDocument xdoc = XDocument.Parse(sb.ToString());
                // The query is deferred and runs again for each Where in the loop below. The order
                // is a string comparison, not a numeric one: "9" comes before "10" in descending
                // order. A missing element or attribute throws NullReferenceException during
                // enumeration, and the generic catch reports it.
                var items = from c in xdoc.Descendants(ns + "SintesiAtto")
                            orderby c.Element(ns + "IdAssolutoAtto").Value descending
                            select new ACI.Atto
                            {
                                IdAssolutoAtto = c.Element(ns + "IdAssolutoAtto").Value,
                                IdEnte = c.Element(ns + "InfoSinteticheAtto").Element(ns + "IdEnte").Value,
                                Tipo = c.Element(ns + "InfoSinteticheAtto").Element(ns + "TipoAtto").Attribute("Descrizione").Value,
                                IdTipo = c.Element(ns + "InfoSinteticheAtto").Element(ns + "TipoAtto").Attribute("IdTipoAtto").Value,
                                MacroTipo = c.Element(ns + "InfoSinteticheAtto").Element(ns + "TipoAtto").Element(ns + "MacrotipoAtto").Attribute("Descrizione").Value,
                                Stato = c.Element(ns + "InfoSinteticheAtto").Element(ns + "StatoAtto").Attribute("Descrizione").Value,
                                Numero = c.Element(ns + "InfoSinteticheAtto").Element(ns + "NumeroAtto").Value,
                                Anno = c.Element(ns + "InfoSinteticheAtto").Element(ns + "AnnoAtto").Value,
                                Data = c.Element(ns + "InfoSinteticheAtto").Element(ns + "DataEsecuzioneAtto").Value
                            };
                listAtti.Clear();
                // Only acts whose IdTipo is a key in the type combo are kept. They are grouped in
                // combo order and, within a type, keep the descending order above.
                foreach (var tipoSelezionato in tipiCmb.Items)
                {
                    string idTipo = ((KeyValuePair<string, string>)tipoSelezionato).Key;
                    foreach (var atto in items.Where(c => c.IdTipo.Equals(idTipo)))
                        listAtti.Add(atto);
                }
                listAtti.ResetBindings();
                if (listAtti.Count > 0)
                {
                    relazioniBtn.Enabled = true;
                    caricaBtn.Enabled = true;                    
                }
                else
                {
                    MessageBox.Show("Specificare ulteriori parametri o modificare quelli inseriti", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }                                
                Cursor.Current = Cursors.Cross;
            }
            catch (TimeoutException excTimeout)
            {                
                // Timeouts, web errors and invalid operations all show the cannot-contact message.
                // Any other exception gets the data loading message.
                MessageBox.Show("Impossibile contattare i servizi ACI di ricerca", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di ricerca", excTimeout);
            }
            catch (System.Net.WebException excWebErr)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di ricerca", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di ricerca", excWebErr);
            }
            catch (InvalidOperationException excOp)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di ricerca", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di ricerca", excOp);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Problemi nel caricamento dati atto ACI", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Problemi nel caricamento dati atto ACI", exc);
            }
        }
        /// <summary>
        /// Mostra i dettagli dell'atto selezionato
        /// </summary>
        private void DettagliBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (viewAtto.SelectedRows.Count > 0)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // MultiSelect is off, so at most one row is selected.
                    ACI.Atto row = (ACI.Atto)viewAtto.SelectedRows[0].DataBoundItem;                    
                    ACI.Service.VisuraAtto.VisuraAttoServiceImplService VisuraAtto = new ACI.Service.VisuraAtto.VisuraAttoServiceImplService();
                    ACI.Service.VisuraAtto.view req = new ACI.Service.VisuraAtto.view();
                    req.arg0 = ACI.UtilsACI.BuildRequestVisura(row.IdAssolutoAtto, row.IdEnte);
                    UiUtils.setServiceProxy(VisuraAtto);
                    ACI.Service.VisuraAtto.viewResponse resp = VisuraAtto.view(req);
                    categorie.Clear();
                    foreach (string item in configACI.TipiImmobile)
                        TrovaImmobili(item, "SintesiStadio" + item, resp.@return, row);
                    // Passes the categorie field itself, which the next details or load action
                    // clears and refills.
                    frmDettagliAtto frmDettagli = new frmDettagliAtto(configACI, TrovaAtto(listAtti, row.IdAssolutoAtto), categorie);
                    // Shown modeless, owned by the ArcMap main window through its handle.
                    frmDettagli.Show(NativeWindow.FromHandle(new IntPtr(ArcMap.Application.hWnd)));
                    Cursor.Current = Cursors.Arrow;
                }
            }
            catch (TimeoutException excTimeout)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di visura", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di visura", excTimeout);
            }
            catch (System.Net.WebException excWebErr)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di visura", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di visura", excWebErr);
            }
            catch (InvalidOperationException excOp)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di visura", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di visura", excOp);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problemi nel caricamento dei dati", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Problemi nel caricamento dei dati", ex);
            }            
        }

        /// <summary>
        /// Carica in mappa i dati della lista degli atti selezionati 
        /// </summary>
        private void caricaBtn_Click(object sender, EventArgs e)
        {
            bool alreadyLocal = false;
            bool caricaDatiLocali = true;
            List<ACI.Atto> lista = new List<ACI.Atto>();
            string atti = string.Empty;
            try
            {                                                                
                AddInExtension_EditorDBTopo dataExtension = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);                                              
                // Local geodatabases of downloaded acts are kept under the repository path. The
                // folder is created on first use.
                string path_dati_aci = System.IO.Path.Combine(Properties.Settings.Default.PathRepositoryLocale,Properties.Resources.PATH_DATI_ACI);
                if (!System.IO.Directory.Exists(path_dati_aci))
                    System.IO.Directory.CreateDirectory(path_dati_aci);
                foreach (DataGridViewRow row in viewAtto.Rows)
                {                    
                    if (row.Cells[0].Value != null)
                    {
                        // The selection column is bound to the Carica property with FalseValue
                        // "False". Comparing the text with "True" works whether the cell holds a
                        // bool or a string, and a null cell counts as not selected.
                        if (row.Cells[0].Value.ToString() == "True")
                        {
                            ACI.Atto selectedAtto = (ACI.Atto)row.DataBoundItem;
                            // int.Parse drops leading zeros and surrounding whitespace, so Numero
                            // "0042" and Anno "2015" give "Atto_42_2015.gdb". A non-numeric value
                            // throws FormatException, which the outer catch reports as a map
                            // loading problem.
                            string fileName = "Atto_" + int.Parse(selectedAtto.Numero) + "_" + int.Parse(selectedAtto.Anno) + ".gdb";
                            string fileDir = System.IO.Path.Combine(path_dati_aci, fileName);
                            if (System.IO.Directory.Exists(fileDir))
                            {
                                // Builds the list shown in the prompt, e.g. "Atto_42_2015.gdb,
                                // Atto_7_2016.gdb".
                                if (atti == string.Empty)
                                    atti = fileName;
                                else
                                    atti += ", " + fileName;
                                alreadyLocal = true;
                            }
                            lista.Add(selectedAtto);
                        }
                    }
                }

                // The question is asked once for all selected acts. Yes reuses every local copy
                // found, and No sets caricaDatiLocali to false for all of them. With no local copy
                // the data are always downloaded.
                if (alreadyLocal)
                {
                    DialogResult dr = MessageBox.Show("ATTENZIONE: I dati degli atti " + atti + " risultano già presenti in locale." +
                      "\n\nVuoi caricare i dati in locale?" +
                      "\n\n- Premere SI per caricare i dati già presenti in locale" +
                      "\n- Premere NO per eliminare i dati locali e scaricarli di nuovo da ACI"                      
                      , "Dati già presenti", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (dr == System.Windows.Forms.DialogResult.No)
                        caricaDatiLocali = false;
                }
                else
                    caricaDatiLocali = false;
                // CaricaListaAtti returns true only after it has shown its own error, so the
                // messages below appear only when no exception occurred. An empty selection also
                // returns false and lands in the first branch.
                if (!CaricaListaAtti(lista, caricaDatiLocali, path_dati_aci))
                {
                    if (lista.Count == 0)
                        MessageBox.Show("Nessun atto selezionato per il caricamento", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else if (lista.Count == 1)
                        MessageBox.Show("L'atto selezionato è stato caricato correttamente in mappa", "Info Caricamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show("Gli atti selezionati sono stati caricati correttamente in mappa", "Info Caricamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Problemi nel caricamento dei dati in mappa", ex);
                MessageBox.Show("Problemi nel caricamento dei dati in mappa", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Seleziona il valore della macrotipologia dell'atto a seconda dell'ente
        /// </summary>
        private void enteCmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            ACI.EnteAci item = enteCmb.SelectedItem as ACI.EnteAci;
            macrotipoCmb.DataSource = item.Macrotipi;
            macrotipoCmb.DisplayMember = "Macrotipo";
            macrotipoCmb.ValueMember = "IdMacrotipo";
        }

        /// <summary>
        /// Seleziona i tipi dell'atto a seconda della macrotipologia
        /// </summary>
        private void macrotipoCmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            ACI.MacrotipoAci item = macrotipoCmb.SelectedItem as ACI.MacrotipoAci;            
            // cercaBtn_Click casts the type combo items to KeyValuePair<string, string>, so
            // item.Tipo must hold entries of that type.
            tipiCmb.DataSource = new BindingSource(item.Tipo, null);
            tipiCmb.DisplayMember = "Value";
            tipiCmb.ValueMember = "Key";
        }

        private void viewAtto_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // CellContentClick fires for clicks in any column. With Shift, Ctrl or Alt held, every
            // row is set to the opposite of the current row's check state. A null cell counts as
            // unchecked, so then all rows become checked.
            if (ModifierKeys != 0)
            {
                if (viewAtto.Rows[viewAtto.CurrentRow.Index].Cells[0].Value != null)
                {                   
                    if (viewAtto.Rows[viewAtto.CurrentRow.Index].Cells[0].Value.ToString() == "True")
                    {
                        foreach (DataGridViewRow row in viewAtto.Rows)
                        {
                            row.Cells[0].Value = false;
                        }
                    }
                    else
                    {
                        foreach (DataGridViewRow row in viewAtto.Rows)
                        {
                            row.Cells[0].Value = true;
                        }
                    }             
                }
                else
                {
                    foreach (DataGridViewRow row in viewAtto.Rows)
                    {
                        row.Cells[0].Value = true;
                    } 
                }                
            }
        }

        /// <summary>
        /// Returns true when an exception ended the load and false when every act went through, so
        /// callers show success only on false. Acts are handled in list order, and the first
        /// failure stops the loop; acts already passed to CaricaEntita are not undone here.
        /// </summary>
        private bool CaricaListaAtti(List<ACI.Atto> listAtti, bool caricaDatiLocali, string path_dati_aci)
        {
            bool error = true;
            bool isException = false;                      
            List<ACI.EntitaAci> lista = null;
            List<ACI.EntitaAci> listaCivici = null;
            Dictionary<string, List<ACI.EntitaAci>> entitaList = new Dictionary<string, List<ACI.EntitaAci>>();
            ACI.Service.VisuraAtto.view req=null;
            ACI.Service.VisuraAtto.VisuraAttoServiceImplService VisuraAtto=null;
            try
            {                
                foreach (ACI.Atto atto in listAtti)
                {
                    string fileName = "Atto_" + int.Parse(atto.Numero) + "_" + int.Parse(atto.Anno) + ".gdb";
                    lista = new List<ACI.EntitaAci>();
                    entitaList.Clear();
                    // The flag starts true and is never set back to true in this method, so the
                    // visura client and request are built for the first act only and reused for
                    // the others.
                    if (error)
                    {
                        VisuraAtto = new ACI.Service.VisuraAtto.VisuraAttoServiceImplService();                        
                        req = new ACI.Service.VisuraAtto.view();
                        UiUtils.setServiceProxy(VisuraAtto);
                        error = false;
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    string idAssoluto = atto.IdAssolutoAtto;
                    string idEnte = atto.IdEnte;
                    req.arg0 = ACI.UtilsACI.BuildRequestVisura(idAssoluto, idEnte);
                    ACI.Service.VisuraAtto.viewResponse resp = VisuraAtto.view(req);
                    // Rebuilt for each act, so it always holds the entities of the act being
                    // loaded.
                    categorie.Clear();
                    foreach (string item in configACI.TipiImmobile)
                        TrovaImmobili(item, "SintesiStadio" + item, resp.@return, atto);                    
                    foreach (string item in configACI.TipiImmobile)
                    {
                        // TryGetValue sets lista to null when the type is absent, which happens
                        // when TrovaImmobili found no entities of that type or failed on it. The
                        // list created at the top of the loop is discarded either way.
                        categorie.TryGetValue(item, out lista);
                        if (lista != null)
                        {
                            // listaCivici only aliases the current type's list, so each block
                            // below walks the entities of the type it tests for, whatever the
                            // variable name.
                            listaCivici = lista;
                            // entitaList holds the same list instances, so the details filled in
                            // below by SetInfoCivico, SetInfoEdificio and SetInfoLotto are seen by
                            // CaricaEntita. A type listed twice in TipiImmobile makes Add throw
                            // and ends the whole load.
                            entitaList.Add(item, lista);                
                            if (item.Equals(Properties.Resources.TIPO_ACI_CIVICO))
                            {
                                ACI.Service.VisuraCivico.VisuraCivicoServiceImplService VisuraCivico = new ACI.Service.VisuraCivico.VisuraCivicoServiceImplService();
                                ACI.Service.VisuraCivico.view reqCivico = new ACI.Service.VisuraCivico.view();
                                ACI.Service.VisuraCivico.viewResponse respCivico = new ACI.Service.VisuraCivico.viewResponse();
                                UiUtils.setServiceProxy(VisuraCivico);
                                // One remote call per entity: an act with 30 house numbers sends
                                // 30 requests, all through one reused request object and with the
                                // configured reference system.
                                foreach (ACI.EntitaAci civico in listaCivici)
                                {
                                    reqCivico.arg0 = ACI.UtilsACI.BuildRequestVisuraImmobili(civico.idEntita.ToString(), civico.idEnte, configACI.SistemaDiRiferimento);
                                    respCivico = VisuraCivico.view(reqCivico);
                                    ACI.UtilsACI.SetInfoCivico(civico, respCivico.@return);
                                }
                            }
                            if (item.Equals(Properties.Resources.TIPO_ACI_EDIFICIO))
                            {
                                ACI.Service.VisuraEdificio.VisuraEdificioServiceImplService VisuraEdificio = new ACI.Service.VisuraEdificio.VisuraEdificioServiceImplService();
                                ACI.Service.VisuraEdificio.view reqEdificio = new ACI.Service.VisuraEdificio.view();
                                ACI.Service.VisuraEdificio.viewResponse respEdificio = new ACI.Service.VisuraEdificio.viewResponse();
                                System.Net.IWebProxy proxy = System.Net.WebRequest.GetSystemWebProxy();
                                UiUtils.setServiceProxy(VisuraEdificio);
                                foreach (ACI.EntitaAci edificio in listaCivici)
                                {
                                    reqEdificio.arg0 = ACI.UtilsACI.BuildRequestVisuraImmobili(edificio.idEntita.ToString(), edificio.idEnte, configACI.SistemaDiRiferimento);
                                    respEdificio = VisuraEdificio.view(reqEdificio);
                                    ACI.UtilsACI.SetInfoEdificio(edificio, respEdificio.@return);
                                }
                            }
                            if (item.Equals(Properties.Resources.TIPO_ACI_LOTTO))
                            {
                                ACI.Service.VisuraLotto.VisuraLottoServiceImplService VisuraLotto = new ACI.Service.VisuraLotto.VisuraLottoServiceImplService();
                                ACI.Service.VisuraLotto.view reqLotto = new ACI.Service.VisuraLotto.view();
                                ACI.Service.VisuraLotto.viewResponse respLotto = new ACI.Service.VisuraLotto.viewResponse();
                                UiUtils.setServiceProxy(VisuraLotto);
                                foreach (ACI.EntitaAci lotto in listaCivici)
                                {
                                    reqLotto.arg0 = ACI.UtilsACI.BuildRequestVisuraImmobili(lotto.idEntita.ToString(), lotto.idEnte, configACI.SistemaDiRiferimento);
                                    respLotto = VisuraLotto.view(reqLotto);
                                    ACI.UtilsACI.SetInfoLotto(lotto, respLotto.@return);
                                }
                            }
                        }
                    }
                    // Must run after the per-entity detail calls because it receives the enriched
                    // lists. fileName is built the same way as in caricaBtn_Click, so the
                    // local-copy check and the load refer to the same geodatabase.
                    AddInButton_RicercaAtti.CaricaEntita(entitaList, atto, caricaDatiLocali, path_dati_aci, fileName);
                    Cursor.Current = Cursors.Arrow;
                }                
            }
            catch (System.IO.IOException ioErr)
            {
                // An IOException is reported as the act, or tables linked to it, being already
                // open in the map.
                UiUtils.log_error("Controllare che l'atto selezionato non sia già presente in mappa\noppure che siano presenti tabelle legate ad esso", ioErr);
                MessageBox.Show("Controllare che l'atto selezionato non sia già presente in mappa\noppure che siano presenti tabelle legate ad esso", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);                
                isException = true;
            }                
            catch (TimeoutException excTimeout)
            {
                UiUtils.log_error("Impossibile contattare i servizi ACI di visura", excTimeout);
                MessageBox.Show("Impossibile contattare i servizi ACI di visura", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                isException = true;
            } 
            catch (System.Net.WebException excWebErr)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di visura", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di visura", excWebErr);
                isException = true;
            }
            catch (InvalidOperationException excOp)
            {
                MessageBox.Show("Impossibile contattare i servizi ACI di visura", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UiUtils.log_error("Impossibile contattare i servizi ACI di visura", excOp);
                isException = true;
            }             
            catch (Exception ex)
            {
                UiUtils.log_error("Problemi nel caricamento dei dati ACI in mappa", ex);
                MessageBox.Show("Problemi nel caricamento dei dati ACI in mappa", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                isException = true;
            }
            return isException;
        }

        /// <summary>
        /// Parses one visura response and adds the entities of one property type to categorie. For
        /// a type T, stadi are read from "SintesiStadioT" elements (passed as _categoria) and their
        /// details from "InfoSinteticheStadioT". Any error is shown in a message box and the type
        /// is left out, so callers see it as having no entities.
        /// </summary>
        private void TrovaImmobili(string _tipoImmobile, string _categoria, string _xmlDocument, ACI.Atto _atto)
        {
            try
            {
                StringBuilder sb = new StringBuilder(_xmlDocument);
                XNamespace ns = "http://elisa.it/aci";
                XDocument xdoc = XDocument.Parse(sb.ToString());
                List<ACI.EntitaAci> entita = null;
                IEnumerable<ACI.EntitaAci> items = null;
                string Info = "InfoSinteticheStadio" + _tipoImmobile;
                if (_tipoImmobile.Equals(Properties.Resources.TIPO_ACI_CIVICO))
                {
                    // Skips stadi whose grandparent is a relation generation or cessation element,
                    // and stadi whose parent is ModificaCessazioneStadio.
                    items = from c in xdoc.Descendants(ns + _categoria)
                            where c.Parent.Parent.Name.LocalName.Equals("GenerazioneRelazioneImmobili") == false &&
                            c.Parent.Parent.Name.LocalName.Equals("CessazioneRelazioneImmobili") == false &&
                            c.Parent.Name.LocalName.Equals("ModificaCessazioneStadio") == false 
                            select new ACI.Civico
                            {
                                // Anno "2015" and Numero "0042" give idAtto "2015/42". The act
                                // date must be dd/MM/yyyy, e.g. "07/03/2015". Other formats throw
                                // when the list is built below.
                                idAtto = String.Format("{0}/{1}", _atto.Anno, int.Parse(_atto.Numero)),
                                idEnte = c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdEnte").Value,
                                idEntita = int.Parse(c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdAssolutoImmobile").Value),
                                Immobile = _tipoImmobile,                                
                                Descrizione = GetDescriptionCivico(c.Element(ns + Info), ns),
                                NomeToponimo = c.Element(ns + Info).Element(ns + "InfoToponimo").Element(ns + "NomeToponimo").Value,                                
                                Azione = TipoAzione(c.Parent),
                                Data = DateTime.ParseExact(_atto.Data, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                UUID = GetUUID(c.Element(ns + Info), ns)
                            };
                }
                if (_tipoImmobile.Equals(Properties.Resources.TIPO_ACI_VIA))
                { 
                    items = from c in xdoc.Descendants(ns + _categoria)
                            where c.Parent.Parent.Name.LocalName.Equals("GenerazioneRelazioneImmobili") == false &&
                            c.Parent.Parent.Name.LocalName.Equals("CessazioneRelazioneImmobili") == false &&
                            c.Parent.Name.LocalName.Equals("ModificaCessazioneStadio") == false
                            select new ACI.Via
                            {
                                idAtto = String.Format("{0}/{1}", _atto.Anno, int.Parse(_atto.Numero)),
                                idEnte = c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdEnte").Value,
                                idEntita = int.Parse(c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdAssolutoImmobile").Value),
                                Immobile = _tipoImmobile,
                                Note = ACI.UtilsACI.CheckElement(c.Element(ns + Info).Element(ns + "Note")),
                                NomeToponimo = c.Element(ns + Info).Element(ns + "NomeToponimo").Value,
                                Descrizione = c.Element(ns + Info).Element(ns + "NomeToponimo").Value,
                                Azione = TipoAzione(c.Parent),
                                Data = DateTime.ParseExact(_atto.Data, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                UUID = GetUUID(c.Element(ns + Info), ns)
                            };
                }
                if (_tipoImmobile.Equals(Properties.Resources.TIPO_ACI_EDIFICIO))
                {
                    items = from c in xdoc.Descendants(ns + _categoria)
                            where c.Parent.Parent.Name.LocalName.Equals("GenerazioneRelazioneImmobili") == false &&
                            c.Parent.Parent.Name.LocalName.Equals("CessazioneRelazioneImmobili") == false &&
                            c.Parent.Name.LocalName.Equals("ModificaCessazioneStadio") == false
                            select new ACI.Edificio
                            {
                                idAtto = String.Format("{0}/{1}", _atto.Anno, int.Parse(_atto.Numero)),
                                idEnte = c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdEnte").Value,
                                idEntita = int.Parse(c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdAssolutoImmobile").Value),
                                Immobile = _tipoImmobile,
                                Descrizione = GetDescriptionEdificio(c.Element(ns + Info), ns),                                
                                Azione = TipoAzione(c.Parent),
                                Data = DateTime.ParseExact(_atto.Data, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                UUID = GetUUID(c.Element(ns + Info), ns)
                            };
                }
                if (_tipoImmobile.Equals(Properties.Resources.TIPO_ACI_LOTTO))
                {
                    items = from c in xdoc.Descendants(ns + _categoria)
                            where c.Parent.Parent.Name.LocalName.Equals("GenerazioneRelazioneImmobili") == false &&
                            c.Parent.Parent.Name.LocalName.Equals("CessazioneRelazioneImmobili") == false &&
                            c.Parent.Name.LocalName.Equals("ModificaCessazioneStadio") == false
                            select new ACI.Lotto
                            {
                                idAtto = String.Format("{0}/{1}", _atto.Anno, int.Parse(_atto.Numero)),
                                idEnte = c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdEnte").Value,
                                idEntita = int.Parse(c.Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").Element(ns + "IdStrutturatoImmobile").Element(ns + "IdAssolutoImmobile").Value),                                
                                Immobile = _tipoImmobile,
                                Descrizione = c.Element(ns + Info).Element(ns + "StatoLotto").Attribute("Descrizione").Value,                                
                                Azione = TipoAzione(c.Parent),
                                Data = DateTime.ParseExact(_atto.Data, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                UUID = GetUUID(c.Element(ns + Info), ns)
                            };
                }                
                // The queries are deferred, so every parsing error surfaces here, inside the try.
                // items stays null if the type matches none of the four resource constants, and
                // the List constructor then throws into the catch.
                entita = new List<ACI.EntitaAci>(items);
                // Empty types are not added, so categorie never holds an empty list. A second call
                // for the same type throws on Add and is caught above.
                if (entita.Count > 0)
                    categorie.Add(_tipoImmobile, entita);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the trimmed text of the first UUID child, or an empty string when there is none
        /// or the info element itself is missing.
        /// </summary>
        private string GetUUID(System.Xml.Linq.XElement infoSinteticheStadioOggEl, XNamespace ns)
        {
            string uuid = string.Empty;            
            try
            {
                XElement el = infoSinteticheStadioOggEl.Elements(ns + "UUID").FirstOrDefault();
                if (el != null)
                    uuid = el.Value.Trim();
                else
                    uuid = string.Empty;
            }
            catch
            {
                uuid = string.Empty;
            }
            return uuid;
        }

        /// <summary>
        /// When several "Cartografia" + _tag elements exist, the last one wins. With none, the
        /// entity keeps its current geometry and reference system.
        /// </summary>
        private void SetGeometriaImmobile(ACI.EntitaAci _entita, string _xmlDocument, string _tag)
        {   
            StringBuilder sb = new StringBuilder(_xmlDocument);
            XNamespace ns = "http://elisa.it/aci";
            XDocument xdoc = XDocument.Parse(sb.ToString());
            IEnumerable<GeometriaSrs<string, string>> items = from c in xdoc.Descendants(ns + "Cartografia" + _tag)                                                   
                                                   select new GeometriaSrs<string, string>(c.Element(ns + "GeometriaWKT").Value, c.Element(ns + "SRS").Value);
            foreach (GeometriaSrs<string, string> row in items)
            {
                _entita.GeometriaWKT = row.geometria;
                _entita.SistemaRiferimento = row.sistemaRif;
            }
        }

        /// <summary>
        /// Joins street name, number and optional exponent: "Via Roma", "12" and "A" give "Via
        /// Roma, 12/A". Returns an empty string when the street name or number is missing.
        /// </summary>
        private string GetDescriptionCivico(XElement element, XNamespace ns)
        {
            try
            {
                string descr = element.Element(ns + "InfoToponimo").Element(ns + "NomeToponimo").Value + ", " + element.Element(ns + "Numero").Value;
                string esponente = GetValueNotNull(element.Element(ns + "Esponente"));
                if (esponente != string.Empty)
                {
                    descr += "/" + esponente;
                }
                return descr;
            }
            catch (Exception) { return string.Empty; }
        }

        /// <summary>
        /// Joins the non-empty parts in a fixed order. Only type "X" and state "Y" give "Tipo
        /// Edificio: X Stato: Y", and all parts empty give an empty string.
        /// </summary>
        private string GetDescriptionEdificio(XElement element, XNamespace ns)
        {
            try
            {
                string descr = string.Empty;
                string nomeEdificio = GetValueNotNull(element.Element(ns + "NomeEdificio"));
                string tipoEdificio = GetValueNotNull(element.Element(ns + "TipoEdificio"), "Descrizione");
                string statoEdificio = GetValueNotNull(element.Element(ns + "StatoEdificio"), "Descrizione");
                if (nomeEdificio != string.Empty)
                    descr = "Nome: " + nomeEdificio + " ";
                if (tipoEdificio != string.Empty)
                    descr += "Tipo Edificio: " + tipoEdificio + " ";
                if (statoEdificio != string.Empty)
                    descr += "Stato: " + statoEdificio;

                return descr.Trim();
            }
            catch (Exception) { return string.Empty; };
        }

        /// <summary>
        /// Whitespace-only values count as empty, and the result is trimmed.
        /// </summary>
        private string GetValueNotNull(XElement element, string attribute)
        {
            //Se l'attributo è vuoto e quindi non propriamente vuoto e nell'xml non viene esportato anche se presente vuoto per chiarezza
            if (element != null && element.Attribute(attribute) != null && !string.IsNullOrEmpty(element.Attribute(attribute).Value.Trim())) return element.Attribute(attribute).Value.Trim();
            else return string.Empty;
        }

        /// <summary>
        /// Whitespace-only text counts as empty, and the result is trimmed.
        /// </summary>
        private string GetValueNotNull(XElement element)
        {
            if (element != null && !string.IsNullOrEmpty(element.Value.Trim())) return element.Value.Trim();
            else return string.Empty;
        }

        /// <summary>
        /// Returns the first act with the given id, or null if none matches.
        /// </summary>
        private ACI.Atto TrovaAtto(SortableBindingList<ACI.Atto> _listAtti, string _idAssoluto)
        {
            ACI.Atto a = null;
            foreach (ACI.Atto row in _listAtti)
            {
                a = row;
                if (a.IdAssolutoAtto.Equals(_idAssoluto))
                    return a;
            }
            return null;
        }

        /// <summary>
        /// Returns 1 for a generation, -1 for a cessation and 0 otherwise. For a
        /// SintesiRelazioneStadi element the parent's name decides. Names are matched by substring,
        /// and generation is tested first.
        /// </summary>
        private int TipoAzione(XElement element)
        {
            
         string action=element.Name.LocalName;
         int ret = 0;
         if (element.Name.LocalName.Equals("SintesiRelazioneStadi"))
             action = element.Parent.Name.LocalName;
            if (action.Contains("GenerazioneStadioImmobile"))
                ret = 1;
            else if (action.Contains("CessazioneStadioImmobile"))
                ret = -1;
            else ret = 0;
            return ret;
        }

        /// <summary>
        /// Returns a new list with the placeholder at index 0 followed by the items. The combo
        /// itself is not changed.
        /// </summary>
        private List<string> PopolaCombo(System.Windows.Forms.ComboBox combo, IEnumerable<string> items)
        {
            List<string> result = new List<string>(items);
            result.Insert(0, "- Selezionare -");
            return result;
        }
        #endregion
    }
}
