using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;


namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInTool_Split : SnappedTool
    {

        private IFeature selectedFeature = null;
        private AddInExtension_EditorDBTopo estensione = null;


        public AddInTool_Split()
        {

            this.estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

        }


        protected override void OnActivate()
        {
            base.OnActivate();
            this.CaricaLineaSelezionata();
        }


        protected override void OnUpdate()
        {
            // The extension is enabled
            bool flag1 = this.estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
            if (flag1)
            {
                // the editing has been started
                flag1 = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateEditing;
                if (flag1)
                {
                    // The tool is enabled only while editing is active and there is a current
                    // proposal that is not closed.
                    flag1 = this.estensione.PropostaCorrente != null && this.estensione.PropostaCorrente.Stato != Utils.StatoProposta.Chiusa;
                }

                base.Enabled = flag1 ;
            }
            else
            {
                base.Enabled = false;
            }
        }

        private void CaricaLineaSelezionata()
        {

            bool legit = true;

            IMap currentMap = ArcMap.Document.FocusMap;

            // verifico la selezione, ce ne deve essere solo una
            if (currentMap.SelectionCount != 1)
            {
                legit = false;
            }
            else
            {
                IEnumFeature enumFeature = currentMap.FeatureSelection as IEnumFeature;
                //prendo la prima feature
                this.selectedFeature = enumFeature.Next();
                // subito faccio uno studio sulla geometria
                if (this.selectedFeature.Shape.GeometryType != esriGeometryType.esriGeometryLine && this.selectedFeature.Shape.GeometryType != esriGeometryType.esriGeometryPolyline)
                {
                    legit = false;
                }
                // rimuovo enumFeature
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(enumFeature);
                enumFeature = null;
            }

            if (!legit)
            {
                this.selectedFeature = null;
                ErroreSelezione();
            }
        }

        protected override void OnMouseDown(MouseEventArgs arg)
        {
            // The feature is read when the tool is activated; if that failed it is null and
            // EseguiSplit shows the selection error again.
            EseguiSplit(selectedFeature);
            RefreshMap();
        }

        private void EseguiSplit(IFeature lineaSelezionata)
        {
            if (lineaSelezionata == null)
            {
                ErroreSelezione();
                return;
            }

            if (!PuntoSuLinea(lineaSelezionata, this.Position))
            {
                ErroreClick();
                return;
            }

            SplitLine(lineaSelezionata, this.Position);
            // The tool is released after a split, so each split needs a new selection and a new
            // activation.
            ArcMap.Application.CurrentTool = null;
        }


        private void SplitLine(IFeature linea, IPoint punto)
        {

            ArcMap.Editor.StartOperation();

            try
            {
                // A class with a parent feature class uses the built-in split with update; only
                // classes without a parent use the custom split with the user's choice.
                bool figlio = Utils.UtilsDBTR.GetFeatureClassPadre(ref linea) != null;
                string ID_E = linea.getValue<string>("ID_E");

                List<IFeature> nuoveLinee = null;
                if (figlio)
                {
                    // in caso di feature class connessa alla feature class principale
                    // posso avvalermi della funzione di split with update 
                    // semplice... la classe principale gestisce gli update di tutta la faccenda
                    // quindi non c'è bisogno di nessuna ulteriore interazione
                    nuoveLinee = SplittaLineaWithUpdate(linea, punto);
                }
                else
                {
                    try
                    {
                        // in caso invece di feature class non figlia allora non posso utilizzare la funzione
                        // di split canonica, perchè l'update non funzionerebbe in logiche "dipendenti" tra le classi
                        this.Estensione.CustomSplitInCorso = true;

                        string TY_E = linea.getValue<string>("TY_E");
                        nuoveLinee = SplittaClassePrincipale(linea, punto, ID_E, TY_E);
                        // An empty list means the user cancelled the choice of the line to keep,
                        // so the whole edit operation is aborted and nothing done since
                        // StartOperation is kept.
                        if (nuoveLinee.Count <= 0)
                        {
                            this.Estensione.CustomSplitInCorso = false;
                            ArcMap.Editor.AbortOperation();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        UiUtils.log_error("Errore nello split", ex);

                        // The exception is handled here and the method returns, so the outer catch
                        // does not run and AbortOperation is called only once.
                        ArcMap.Editor.AbortOperation();
                        return;
                    }
                    finally
                    {
                        // rimetto il flag
                        this.Estensione.CustomSplitInCorso = false;
                    }

                }

                // The new pieces are added to the layer selections before the operation is
                // stopped, so they appear selected once the edit is committed.
                SelezionaElementi(nuoveLinee);

                ArcMap.Editor.StopOperation("Split linea");
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore nello split", ex);
                
                ArcMap.Editor.AbortOperation();
            }
        }

        private List<IFeature> SplittaClassePrincipale(IFeature linea, IPoint punto, string ID_E, string TY_E)
        {

            // salvo prima gli attributi, cosi da poter successivamente ricopiarli
            // a video continua la visualizzazione dei record pre cancellazione
            Dictionary<string, object> attributi = SalvaAttributi(linea);

            // esegue lo split della linea, cosi come prima dell'operazione
            List<IFeature> nuoveLinee = SplittaLinea(linea, punto);


            // chiede a video di scegliere la linea che corrisponde all'elemento da conservare
            IFeature lineaDaConservare = null;
            IFeature nuovaLinea = null;
            SelezionaLineaDaConservare(nuoveLinee, out lineaDaConservare, out nuovaLinea);
            if (lineaDaConservare == null)
            {
                // se la linea non e' valorizzata nuovamente allora non continuo
                return new List<IFeature>();
            }

            // copio gli attributi prima salvati nella linea da conservare
            CopiaValori(attributi, lineaDaConservare);
            // al termine fa lo store dell'elemento da conservare
            lineaDaConservare.Store();

            // la nuova linea viene considerata inserita e in cancellazione
            SettaAttributoTpModif(lineaDaConservare, AddInEditorExtension.tipoModifica.Entrambe);
            lineaDaConservare.Store();

            // The ID_E of the piece that was not kept is the value that the duplicated related
            // rows, sources and N:M links will point to.
            string nuovoID_E = nuovaLinea.getValue<string>("ID_E");

            // aggiorna l'ID_E del vecchio oggetto, con i nuovi figli che hanno ereditato i valori
            AggiornaRelazioniAlfanumeriche1N(nuovoID_E, ID_E, linea);

            // aggiorna l'ID_E degli oggetti che discendono da questo elemento
            AggiornaFonti(nuovoID_E, ID_E, TY_E, linea);

            // aggiorna le relazioni NM
            AggiornaRelazioniNM(nuovoID_E, ID_E, linea, nuoveLinee);

            // aggiornamento figlie ospitanti
            SplittaFigli(punto, ID_E, linea, nuoveLinee);

            return nuoveLinee;
        }

        private void CopiaValori(Dictionary<string, object> attributi, IFeature linea)
        {

            int fields = linea.Fields.FieldCount;
            for (int i = 0; i < fields; i++)
            {
                IField field = linea.Fields.get_Field(i);
                // Fields that are not editable are skipped; CopiaValori repeats this check, so
                // only writable fields are ever set.
                if (!field.Editable)
                {
                    continue;
                }
                if (attributi.ContainsKey(field.Name))
                {
                    linea.set_Value(i, attributi[field.Name]);
                }

            }
        }

        private void SettaAttributoTpModif(IFeature linea, AddInEditorExtension.tipoModifica val)
        {
            int iTpModif = linea.Fields.FindField("TP_MODIF");
            // Classes without a TP_MODIF field are left unchanged.
            if (iTpModif < 0)
                return;

            linea.set_Value(iTpModif, (int)val);
        }

        private Dictionary<string, object> SalvaAttributi(IFeature linea)
        {
            Dictionary<string, object> attributi = new Dictionary<string, object>();

            int fields = linea.Fields.FieldCount;
            for (int i = 0; i < fields; i++)
            {
                IField field = linea.Fields.get_Field(i);
                if (!field.Editable)
                {
                    continue;
                }
                else if (field.Name.ToLower().Contains("shape"))
                {
                    continue;
                }
                else
                {
                    // salva il valore per poter ricopiare in seguito
                    attributi.Add(field.Name, linea.get_Value(i));
                }
            }

            return attributi;
        }


        private void SelezionaLineaDaConservare(List<IFeature> nuoveLinee, out IFeature lineaSelezionata, out IFeature lineaNuova)
        {
            lineaSelezionata = null;
            lineaNuova = null;

            frmSelezionaFeature form = new frmSelezionaFeature(nuoveLinee, true);
            form.Text = "Seleziona linea da conservare";
            UiUtils.SettaFinestra(form, ArcMap.Application);

            if (form.ShowDialog() != DialogResult.OK)
                return;

            lineaSelezionata = form.FeatureSelezionata;
            int OIDSelezionato = lineaSelezionata.OID;

            // Single throws unless exactly one other piece exists, so this assumes the split
            // produced exactly two lines.
            lineaNuova = nuoveLinee.Single(l => l.OID != OIDSelezionato);
        }


        private List<IFeature> SplittaLineaWithUpdate(IFeature linea, IPoint punto)
        {
            IFeatureEdit2 ifeatureEdit2 = linea as IFeatureEdit2;
            // SplitWithUpdate returns only the pieces it created, so the original feature is added
            // to give the caller every piece of the split line.
            List<IFeature> nuoveLinee = ifeatureEdit2.SplitWithUpdate(punto).ToList();
            ifeatureEdit2 = null;
            nuoveLinee.Add(linea);

            return nuoveLinee;
        }

        private List<IFeature> SplittaLinea(IFeature linea, IPoint punto)
        {
            IFeatureEdit ifeatureEdit2 = linea as IFeatureEdit;
            List<IFeature> nuoveLinee = ifeatureEdit2.Split(punto).ToList();
            ifeatureEdit2 = null;

            return nuoveLinee;
        }


        /// <summary>
        /// Dalla mappa corrente, seleziona la feature class che ha come nome quello della
        /// classe di ciascun elemento passato, e quindi seleziona al suo interno l'elemento
        /// </summary>
        /// <param name="elementiDaSelezionare">elementi da selezionare</param>
        private void SelezionaElementi(IEnumerable<IFeature> elementiDaSelezionare)
        {
            foreach (IFeature feature in elementiDaSelezionare)
            {
                IFeatureLayer pFLayer = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, UiUtils.GetNome(feature.Class));
                if (pFLayer == null)
                {
                    continue;
                }

                IFeatureSelection ifeatureSelection = pFLayer as IFeatureSelection;

                ifeatureSelection.Add(feature);

                ifeatureSelection = null;
            }
        }


        private void SplittaFigli(IPoint punto, string ID_E, IFeature linea, IEnumerable<IFeature> nuoveLinee)
        {

            string nome = UiUtils.GetNome(linea.Class);

            // sosistemare le feature class ospitanti
            // tra le Create mi cerco quelle che hanno come creante quella selezionata
            var figliCreate = from c in this.Estensione.Creazione
                              where c.ClasseCreata == nome
                              select c;


            foreach (Create c in figliCreate)
            {

                // per ciascuna di queste cerco nella mappa la feature class e poi controllo e splitto tutte quelle
                // che ci intersecano
                IFeatureClass fc = UiUtils.get_feature_class(ArcMap.Document.FocusMap, c.ClasseDaCreare);
                if (fc == null)
                {
                    continue;
                }

                // cerca nella feature class le linee che rispondono alle proprietà ID_E dell''operazione
                QueryFilterClass qf = new QueryFilterClass();
                // ID_E is passed through EscapeSql so a quote inside the value cannot end the
                // string literal; the same applies to every filter built in this file.
                qf.WhereClause = string.Format("ID_E = '{0}'", EscapeSql(ID_E));

                // Each child with the old ID_E is split if the clicked point lies on it; otherwise
                // it is only given the ID_E of the piece that contains it.
                foreach (IFeature item in fc.SearchIter(qf, false))
                {
                    if (PuntoSuLinea(item, punto))
                    {
                        SplittaFiglio(item, punto, nuoveLinee);
                    }
                    else
                    {
                        AggiornaIDEFiglio(nuoveLinee, item);
                    }
                }


            }
        }

        private void SplittaFiglio(IFeature figlio, IPoint punto, IEnumerable<IFeature> nuoveLinee)
        {
            // split del figlio
            List<IFeature> lineeFiglio = SplittaLineaWithUpdate(figlio, punto);

            // assegnazione degli ID_E di tutti
            foreach (var nuovoFiglio in lineeFiglio)
            {
                AggiornaIDEFiglio(nuoveLinee, nuovoFiglio);
            }
        }

        private void AggiornaIDEFiglio(IEnumerable<IFeature> nuoveLinee, IFeature nuovoFiglio)
        {
            // preleva il valore dalla figlia che contiene in se l'ex linea
            IFeature lineaChecontieneFiglio = GetLineaCheInterseca(nuoveLinee, nuovoFiglio);
            // If no piece contains the child, its ID_E is left as it was.
            if (lineaChecontieneFiglio == null)
                return;

            string nuovoValore = lineaChecontieneFiglio.getValue<string>("ID_E");

            // valorizza il nuovo valore cosi come trovato
            nuovoFiglio.setValue("ID_E", nuovoValore);
            nuovoFiglio.Store();
        }


        private void AggiornaRelazioniNM(string nuovoIDE, string ID_E, IFeature linea, IEnumerable<IFeature> nuoveLinee)
        {
            IDataset dataset = linea.Class as IDataset;

            string nome = dataset.Name;
            IWorkspace workspace = dataset.Workspace;

            // recupera tutte relazioni 3 dove starta la classe
            var relazioniNM = from r in this.Estensione.Relazioni where r.Cardinalita == "3" && (r.Origine == nome || r.Destinazione == nome) select r;

            foreach (Relazione relazione in relazioniNM)
            {
                // rintraccia la relazione
                string tabellaRelazione = relazione.Tabella;

                // al variare di Origine o Destinazione si cerca il corrispettivo valore del PK/FK
                string iFKSide = relazione.Origine == nome ? relazione.FKOrigine : relazione.FKDestinazione;
                string classeOpposta = relazione.Origine == nome ? relazione.Destinazione : relazione.Origine;

                // When this class is aggregated by the opposite class, the link rows are moved to
                // one of the pieces; otherwise they are copied so that both pieces keep the link.
                bool sideAggregante = this.Estensione.Aggregazione.Any(r => r.ClasseAggregata == nome && r.ClasseAggregante == classeOpposta);

                ITable etRelazioniFigli = UiUtils.get_standalone_table(workspace, tabellaRelazione);
                if (etRelazioniFigli == null)
                {
                    continue;
                }

                // cerca nella feature class le linee che rispondono alle proprietà ID_E dell''operazione
                QueryFilterClass qf = new QueryFilterClass();
                qf.WhereClause = string.Format("{0} = '{1}'", iFKSide, EscapeSql(ID_E));
                List<IRow> listaRigheRelazione = (from f in etRelazioniFigli.SearchIter(qf, false) select f).ToList();
                qf = null;

                int iLink = etRelazioniFigli.FindField(iFKSide);

                if (!sideAggregante)
                    // se sono qui created new row ristrette alle nuove sigle 
                    DuplicaEAggiornaRighe(nuovoIDE, etRelazioniFigli, listaRigheRelazione, iLink);
                else
                {
                    // se sono qui prendo tutte le righe che punteranno all'oggetto aggregante su cui ho fatto 
                    // lo split e le riassocio all'uno o all'altro come da geometria
                    RiassociaRighe(nome, relazione, listaRigheRelazione, nuoveLinee);
                }

            }
        }

        private void RiassociaRighe(string nome, Relazione relazione, List<IRow> listaRigheRelazione, IEnumerable<IFeature> nuoveLinee)
        {
            string ClasseOpposta = relazione.Origine == nome ? relazione.Destinazione : relazione.Origine;

            string FKAggregante = relazione.Origine == nome ? relazione.FKOrigine : relazione.FKDestinazione;
            string FKAggregato = relazione.Origine == nome ? relazione.FKDestinazione : relazione.FKOrigine;
            string PKAggregato = relazione.Origine == nome ? relazione.PKDestinazione : relazione.PKOrigine;

            IFeatureClass fcClasseAggregante = UiUtils.get_feature_class(ArcMap.Document.FocusMap, ClasseOpposta);
            if (fcClasseAggregante == null)
            {
                return;
            }

            foreach (IRow riga in listaRigheRelazione)
            {

                // gli vado di nuovo a rintracciare l'adiacenza e gli amoresco la riga
                string valoreChiaveDaCercare = riga.getValue<string>(FKAggregato);
                IFeature lineaCandidata = (from f in fcClasseAggregante.SearchIter(new QueryFilterClass { WhereClause = string.Format("{0} = '{1}'", PKAggregato, EscapeSql(valoreChiaveDaCercare)) }, false) select f).FirstOrDefault();
                if (lineaCandidata == null) 
                {
                    continue;
                }

                // vado a vedere le linee che intersecano questo punto e quindi all'interno della candidata splittata quella che mi interessa.
                IFeature nuovaLinea = GetLineaCheInterseca(nuoveLinee, lineaCandidata);
                // If no piece fully contains the candidate, the first piece is used so that the
                // row is still reassigned.
                if (nuovaLinea == null)
                {
                    // qui non succede mai perche e' estremamente improbabile che una non contenga l'estremità dei lati, probabilmente
                    // e' più interessante il caso in cui possa intersecare più di uno, quindi prendo la prima linea
                    nuovaLinea = nuoveLinee.First();
                }

                string ValoreReperitoDaNuovaLinea = nuovaLinea.getValue<string>(PKAggregato);

                // vado ad assegnare questo pk alla riga
                int iFKAggregante = riga.Fields.FindField(FKAggregante);
                riga.set_Value(iFKAggregante, ValoreReperitoDaNuovaLinea);
                riga.Store();

            }

        }

        private IFeature GetLineaCheInterseca(IEnumerable<IFeature> nuoveLinee, IFeature lineaDaContenere)
        {
            foreach (IFeature nuovaLinea in nuoveLinee)
            {
                IRelationalOperator rel = nuovaLinea.Shape as IRelationalOperator;
                // Contains needs the whole shape to lie inside one piece, so a shape that crosses
                // the split point matches no piece and gets null.
                if (rel.Contains(lineaDaContenere.Shape))
                {
                    return nuovaLinea;
                }
            }

            return null;
        }

        private static void DuplicaEAggiornaRighe(string nuovoIDE, ITable tabRelazione, List<IRow> listaRighe, int iLink)
        {
            // Each source row is copied into a new row whose link column is set to the new ID_E,
            // so the old piece keeps the original rows and the new piece gets copies.
            foreach (IRow rigaCopia in listaRighe)
            {
                IRow rigaApp = tabRelazione.CreateRow();

                UiUtils.copia_valori_2(rigaCopia, rigaApp);

                // prelevato iLink in precedenza, valorizzo questa colonna con l'ID_e che ho nella classe principale
                rigaApp.set_Value(iLink, nuovoIDE);
                rigaApp.Store();
            }
        }

        private void AggiornaFonti(string nuovoIDE, string ID_E, string TY_E, IFeature linea)
        {
            IDataset dataset = linea.Class as IDataset;
            string nome = dataset.Name;
            IWorkspace workspace = dataset.Workspace;

            ITable tabellaFonti = null;
            // Classes whose name ends with the renamed-class suffix keep their sources in
            // ISTANZA_FONTE_AS_RID, and all other classes use ISTANZA_FONTE_AS.
            if (nome.EndsWith(LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
            {
                tabellaFonti = UiUtils.get_standalone_table(workspace, "ISTANZA_FONTE_AS_RID");
            }
            else
            {
                tabellaFonti = UiUtils.get_standalone_table(workspace, "ISTANZA_FONTE_AS");
            }

            // cerca nella tabella fonti le righe connesse alla linea splittata
            QueryFilterClass qf1 = new QueryFilterClass();
            // Rows are matched on both ID_E and TY_E, so records of another type that share the
            // same ID_E are not copied.
            qf1.WhereClause = string.Format("ID_E = '{0}' AND TY_E = '{1}'", EscapeSql(ID_E), EscapeSql(TY_E));
            List<IRow> righeFonti = (from f in tabellaFonti.SearchIter(qf1, false) select f).ToList();
            qf1 = null;

            int iLink = tabellaFonti.FindField("ID_E");

            // created new row ristrette alle nuove sigle
            DuplicaEAggiornaRighe(nuovoIDE, tabellaFonti, righeFonti, iLink);
        }

        private void AggiornaRelazioniAlfanumeriche1N(string nuovoIDE, string ID_E, IFeature linea)
        {
            // prenda la feature class genitrice
            IFeatureClass fcParent = (IFeatureClass)linea.Class;
            string nome = UiUtils.GetNome(fcParent);

            // cerca le relazioni dalla classe
            var relazioniAlf = from r in this.Estensione.Relazioni where r.Origine == nome && r.Cardinalita != "3" select r;
            foreach (Relazione relazione in relazioniAlf)
            {
                IFeatureLayer figlio = UiUtils.get_feature_layer(ArcMap.Document.FocusMap, relazione.Destinazione);
                // Only destinations that are not map layers but standalone tables in the same
                // workspace are handled; destinations that are layers are skipped.
                if (figlio == null)
                {
                    // verifica che sia una table
                    ITable tabFiglia = UiUtils.get_standalone_table(((IDataset)fcParent).Workspace, relazione.Destinazione);
                    if (tabFiglia == null)
                        continue;

                    // Verifico che la chiave esterna sia presente
                    int iPKParent = fcParent.Fields.FindField(relazione.PKOrigine);
                    if (iPKParent < 0)
                        continue;

                    // Prelevo dal genitore il campo che mi serve: FK --> FK
                    string valPKorigine = ID_E;

                    // cerca nella feature class le linee che rispondono alle proprietà ID_E dell'operazione
                    QueryFilterClass qf = new QueryFilterClass();
                    qf.WhereClause = string.Format("{0} = '{1}'", relazione.FKOrigine, EscapeSql(valPKorigine));
                    List<IRow> righeFiglie = (from f in tabFiglia.SearchIter(qf, false) select f).ToList();
                    qf = null;

                    // se la tabella depedente non è una Relazionalarazionale lo split deve essere fatto
                    int iLink = tabFiglia.FindField(relazione.FKOrigine);

                    // created new row ristrette alle nuove sigle 
                    DuplicaEAggiornaRighe(nuovoIDE, tabFiglia, righeFiglie, iLink);
                }
            }
        }

        /// <summary>
        /// Single requires exactly one piece whose OID differs from the original line.
        /// </summary>
        private string AssegnaNuovoIDE(List<IFeature> nuoveLinee, IFeature linea)
        {
            // la linea vecchia resta valorizzata con l'ID_E come prima
            // mentre la nuova viene valorizzata con un nuovo valore medio Guid
            IFeature nuovaLinea = nuoveLinee.Single(l => l.OID != linea.OID);

            // calcola nuovo ID_E
            string newID_E = Guid.NewGuid().ToString();

            // la sistemo
            nuovaLinea.setValue("ID_E", newID_E);
            nuovaLinea.Store();

            return newID_E;
        }

        private List<string> AssegnaNuoviIDE(IEnumerable<IFeature> nuoveLinee)
        {
            List<string> ret = new List<string>();

            foreach (IFeature nuovaLinea in nuoveLinee)
            {

                // calcola nuovo ID_E
                string newID_E = Guid.NewGuid().ToString();

                // la sistemo
                nuovaLinea.setValue("ID_E", newID_E);
                nuovaLinea.Store();


                ret.Add(newID_E);
            }

            return ret;
        }

        private void RefreshMap()
        {
            UiUtils.refresh_view(ArcMap.Document);
        }

        /// <summary>
        /// A null point counts as off the line, so the click is reported as an error.
        /// </summary>
        private bool PuntoSuLinea(IFeature linea, IPoint punto)
        {
            if (punto == null)
                return false;

            IRelationalOperator ps = linea.Shape as IRelationalOperator;

            return ps.Contains(punto);
        }

        private static string EscapeSql(string valore)
        {
            return valore == null ? null : valore.Replace("'", "''");
        }

        private void ErroreClick()
        {
            ArcMap.Application.CurrentTool = null;
            System.Windows.MessageBox.Show(LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.MSG_SPLIT_LINEE_ERRORE_CLICK, "Split elementi lineari", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        private static void ErroreSelezione()
        {
            ArcMap.Application.CurrentTool = null;
            System.Windows.MessageBox.Show(LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.MSG_SPLIT_LINEE_ERRORE_SELEZIONE, "Split elementi lineari", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

    }
}
