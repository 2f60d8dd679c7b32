/*
 * An ArcMap toolbar button that shows a loading window while a selection form loads update
 * proposals, then opens that form over the ArcMap window or warns that there are none. The button
 * is enabled only while the editor extension is enabled and no edit session is open. A private
 * loader reads the proposals feature class from a local Access repository, skips records whose
 * status is 7, sorts them by name and maps each feature into a PropostaAggiornamento; on any error
 * it logs and returns null.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using LANRATEC.DBTopo.EditorArcGIS.Finestre;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using System.IO;
using System.Runtime.InteropServices;
/// <summary>
/// AddInDesktop AddIn implementation
/// </summary>
namespace LANRATEC.DBTopo.EditorArcGIS
{
    public class AddInButton_LoadPropostaAggiornamento : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private AddInExtension_EditorDBTopo estensione = null;
        public AddInButton_LoadPropostaAggiornamento()
        {
            // The extension is looked up once, at construction; OnUpdate dereferences it on every
            // call.
            estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(LANRATEC.DBTopo.EditorArcGIS.ThisAddIn.IDs.AddInExtension_EditorDBTopo);
        }

        protected override void OnClick()
        {
            frmSelectProposta f = new frmSelectProposta();
            // The loading window is disposed at the end of the using block, so it closes before
            // the proposal form or the message box appears.
            using (frmCaricamento defaultForm = new frmCaricamento("Caricamento proposte " + Environment.NewLine + "di aggiornamento..."))
            {
                UiUtils.SettaFinestra(defaultForm, ArcMap.Application);
                defaultForm.Show();
                // DoEvents lets the loading window paint before the blocking load runs on the UI
                // thread.
                Application.DoEvents();
                f.loadProposteDiAggiornamento();
            }
            if (f.hasProposte)
            {
                f.Show(UiUtils.ArcMapWindow);
            }
            else
                MessageBox.Show("ATTENZIONE: non esistono proposte di aggiornamento da caricare.","Caricamento proposta",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);

        }
        protected override void OnUpdate()
        {
            // Loading is offered only outside an edit session and only while the extension is
            // enabled.
            this.Enabled = estensione.State == ExtensionState.Enabled &&
                ArcMap.Editor.EditState == esriEditState.esriStateNotEditing;
        }
        private bool existWorkingProposal()
        {
            // A working proposal exists exactly when the extension holds a non-null current
            // proposal.
            return (estensione.PropostaCorrente != null);
        }
        private PropostaAggiornamento[] loadProposteDiAggiornamento()
        {
            IFeatureCursor featCursor = null;
            try
            {
                List<PropostaAggiornamento> proposte = new List<PropostaAggiornamento>();
                IWorkspace workSpace;
                Type engineWorkspaceFType = typeof(ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass);
                IWorkspaceFactory wsParentF = (IWorkspaceFactory)Activator.CreateInstance(engineWorkspaceFType);
                // The repository path joins the local repository folder from settings with the
                // database file name from resources.
                string PathRepository = Path.Combine(Properties.Settings.Default.PathRepositoryLocale, Properties.Resources.REPOSITORY_MDB);
                workSpace = wsParentF.OpenFromFile(PathRepository, 0) as IWorkspace;
                IFeatureWorkspace ws = (IFeatureWorkspace)workSpace;
                IFeatureClass processi = ws.OpenFeatureClass(Properties.Resources.FEATURE_CLASS_PROPOSTE);
                IQueryFilter pQFilter = new QueryFilterClass();
                // Concatenation yields the clause "Stato <> 7", excluding records with that
                // status.
                pQFilter.WhereClause = "Stato <> " + 7;
                IQueryFilterDefinition pQryFilterDef = pQFilter as IQueryFilterDefinition;
                // The postfix clause makes the cursor return proposals sorted by Nome.
                pQryFilterDef.PostfixClause = "ORDER BY Nome";

                // A non-recycling cursor gives each feature its own object, which matters because
                // each feature's Shape is kept in its proposal.
                featCursor = processi.Search(pQFilter, false);
                IFeature featureP;

                while ((featureP = featCursor.NextFeature()) != null)
                {
                    PropostaAggiornamento prop = new PropostaAggiornamento();
                    prop.ObjectID = (int)featureP.get_Value(featureP.Fields.FindField("OBJECTID"));
                    prop.Nome = featureP.get_Value(featureP.Fields.FindField("Nome")) as string;
                    prop.Stato = (StatoProposta)((int)featureP.get_Value(featureP.Fields.FindField("Stato")));
                    // A null field comes back as DBNull, which passes this check, but the as cast
                    // then turns it into null.
                    if (featureP.get_Value(featureP.Fields.FindField("Descrizione")) != null)
                        prop.Descrizione = featureP.get_Value(featureP.Fields.FindField("Descrizione")) as string;
                    if (featureP.get_Value(featureP.Fields.FindField("Nota")) != null)
                        prop.Note = featureP.get_Value(featureP.Fields.FindField("Nota")) as string;
                    prop.ZonaAggiornamento = featureP.Shape;
                    prop.DataCreazione = (DateTime)featureP.get_Value(featureP.Fields.FindField("DataCreazione"));
                    object dataUltimaModifica = featureP.get_Value(featureP.Fields.FindField("DataUltimaModifica"));
                    // A missing last-modified date leaves the property at its default.
                    // DataCreazione is cast directly, so a null value there throws and ends up in
                    // the catch.
                    if (dataUltimaModifica is DateTime)
                        prop.DataUltimaModifica = (DateTime)dataUltimaModifica;
                    prop.Id = featureP.get_Value(featureP.Fields.FindField("ID")) as string;
                    proposte.Add(prop);
                }
                return proposte.ToArray();
            }
            catch (Exception ex)
            {
                UiUtils.log_error("Errore popolamento elenco proposte di aggiornamento", ex);
                // Any failure discards the proposals read so far and returns null, not a partial
                // array.
                return null;
            }
            finally
            {
                // The cursor is released on both success and failure.
                if (featCursor != null)
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(featCursor);
            }
        }
    }
}
