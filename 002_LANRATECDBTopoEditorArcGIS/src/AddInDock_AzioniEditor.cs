using BrightIdeasSoftware;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using LANRATEC.DBTopo.EditorArcGIS.Utils;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using BrightIdeasSoftware.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using ESRI.ArcGIS.ArcMapUI;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Designer class of the dockable window add-in. It contains user interfaces that
    /// make up the dockable window.
    /// </summary>
    public class AddInDock_AzioniEditor : UserControl
    {
        /// <summary>
        /// Any geoprocessor message whose description contains this tag counts as a failed run,
        /// even when Execute returns without throwing.
        /// </summary>
        private const string TagError = "[E]";
        #region Private Fields

        private ObjectListView azioniView;
        private OLVColumn AzioneClm;
        private OLVColumn CategoriaClm;
        private OLVColumn DescrizioneClm;
        private Panel panelView;
        private ImageList imageList;
        private IContainer components;

		#endregion

		public AddInDock_AzioniEditor(object hook)
        {
            InitializeComponent();
            Hook = hook;

            AzioneClm.CellPadding = new Rectangle(10, 0, 0, 0);

            azioniView.Scrollable = true;

            // Rows stay grouped by category whatever column the user sorts on.
            azioniView.AlwaysGroupByColumn = CategoriaClm;

            AzioneClm.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            CategoriaClm.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);

            //Imposta immagini icona grupo : "Categoria", immagine caricata in imageList
            azioniView.AboutToCreateGroups += (s, e) => e.Groups.ToList().ForEach(group => group.TitleImage = "Categoria");

            //fa un trucco per far rifare il disegno delle colonne e dei gruppi..........
            azioniView.SizeChanged += (s, e) => { CategoriaClm.Width += 1; };

            azioniView.ItemActivate += AzioniViewItemActivateHandler;

            
        }


        /// <summary>
        /// Fires when a row is activated. Nothing runs unless the user answers Yes, and nothing
        /// runs if the row object is not an Azione.
        /// </summary>
        private void AzioniViewItemActivateHandler(object sender, EventArgs e)
        {
            DialogResult confirm = MessageBox.Show("L'operazione selezionata applicherà delle modifiche grafiche al progetto della proposta di aggionamento corrente, continuare ?", "Attenzione", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm == DialogResult.Yes)
            {
                int index = azioniView.SelectedIndex;
                Azione azioneSelezionata = azioniView.GetItem(index).RowObject as Azione;
                if (azioneSelezionata != null)
                    EseguiAzione(azioneSelezionata);
            }
        }

        private void EseguiAzione(Azione azione)
		{
			// True means an error was detected. It is set by an error-tagged message or by either
			// catch block, and it selects the error dialog at the end.
			bool succeeded = false;

            using (frmCaricamento c = new frmCaricamento("Elaborazione in corso..."))
            {
                UiUtils.SettaFinestra(c, ArcMap.Application);
                c.Show();
                // Lets the loading form paint before the geoprocessing call blocks the UI thread.
                Application.DoEvents();              
                IGeoProcessor2 geoprocessor = new GeoProcessorClass();
                geoprocessor.LogHistory = LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.GPLogMode;
                // Results are not added to the session results. History logging follows the user
                // setting.
                geoprocessor.AddToResults = false;
              
                
                // The toolbox must be loaded before Execute, or azione.NomeTool cannot be
                // resolved.
                UtilsDBTR.AddAzioniEditorToolbox(geoprocessor);
                try
                {
                    // Clears the selection and redraws before freezing the map, so the tool starts
                    // from an unselected, current view.
                    Cursor = Cursors.WaitCursor;
                    UiUtils.clear_selection(ArcMap.Document);
                    UiUtils.refresh_view(ArcMap.Document);
                    UiUtils.freeze_map(true);
                   
                    // Parameter order must match the tool signature: name, id, type code, main
                    // folder.
                    IVariantArray parameters = GetParametriAzione(azione);
                    if (parameters != null)
                    {
                        geoprocessor.Execute(azione.NomeTool, parameters, null);
                        for (int i = 0; i < geoprocessor.MessageCount; i++)
                        {
                            // Every message is scanned, so one error-tagged message among many
                            // still marks the run as failed.
                            string str = geoprocessor.GetReturnMessages().GetMessage(i).Description;
                            if (str.Contains(TagError))
                                succeeded = true;

                        }
                    }
                    else
                        throw new Exception(string.Format("Errore nei parametri di input\n per l'azione {0}", azione.NomeAzione));
                    
                }
                catch (System.Runtime.InteropServices.COMException exGp)
                {
                    // Tool failures surface as COMException. The geoprocessor messages are
                    // appended to the log entry for context.
                    succeeded = true;
                    
                    string erroreMessaggio = string.Empty;
                    for (int i = 0; i < geoprocessor.MessageCount - 1; i++)
                    {
                        erroreMessaggio = erroreMessaggio + geoprocessor.GetMessage(i) + "\n";
                    }

                    UiUtils.log_error(exGp.Message + "\n" + erroreMessaggio);


                }
                catch (Exception ex)
                {
                    // Also catches the parameter error thrown above and any failure while reading
                    // the current proposal.
                    succeeded = true;
                    
                    UiUtils.log_error(ex.Message, ex);
                }
                finally
                {
                    // Runs on every path, so the map is never left frozen and the cursor is always
                    // restored.
                    Cursor = Cursors.Arrow;
                    UiUtils.freeze_map(false);
                    
                }
            }

            if (succeeded)
            {
                MessageBox.Show("Si sono verificati degli errori durante l'elaborazione dell'azione selezionata", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Elaborazione terminata correttamente", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
        }

        /// <summary>
        /// Requires a current proposal. If there is none, the exception is raised inside
        /// EseguiAzione's try block and reported as an error.
        /// </summary>
        private IVariantArray GetParametriAzione(Azione azione)
        {
            IVariantArray parameters = new VarArrayClass();
            AddInExtension_EditorDBTopo estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);

            parameters.Add(estensione.PropostaCorrente.Nome);
            parameters.Add(estensione.PropostaCorrente.Id);
            parameters.Add(estensione.PropostaCorrente.Tipo.Codice);
            parameters.Add(estensione.PropostaCorrente.CartellaPrincipale);

            return parameters;
        }

        private object Hook
        {
            get;
            set;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			
			if( disposing && components != null){
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddInDock_AzioniEditor));
            this.azioniView = new BrightIdeasSoftware.ObjectListView();
            this.AzioneClm = new BrightIdeasSoftware.OLVColumn();
            this.CategoriaClm = new BrightIdeasSoftware.OLVColumn();
            this.DescrizioneClm = new BrightIdeasSoftware.OLVColumn();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.panelView = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.azioniView)).BeginInit();
            this.panelView.SuspendLayout();
            this.SuspendLayout();
            // 
            // azioniView
            // 
            this.azioniView.AllColumns.Add(this.AzioneClm);
            this.azioniView.AllColumns.Add(this.CategoriaClm);
            this.azioniView.AllColumns.Add(this.DescrizioneClm);
            this.azioniView.AllowColumnReorder = true;
            this.azioniView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.azioniView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.AzioneClm,
            this.CategoriaClm,
            this.DescrizioneClm});
            this.azioniView.FullRowSelect = true;
            this.azioniView.GroupImageList = this.imageList;
            this.azioniView.GroupWithItemCountFormat = "{0}";
            this.azioniView.GroupWithItemCountSingularFormat = "{0}";
            this.azioniView.HasCollapsibleGroups = false;
            this.azioniView.Location = new System.Drawing.Point(3, 3);
            this.azioniView.Name = "azioniView";
            this.azioniView.OwnerDraw = true;
            this.azioniView.ShowItemToolTips = true;
            this.azioniView.Size = new System.Drawing.Size(334, 288);
            this.azioniView.TabIndex = 2;
            this.azioniView.UseCompatibleStateImageBehavior = false;
            this.azioniView.View = System.Windows.Forms.View.Details;
            // 
            // AzioneClm
            // 
            this.AzioneClm.AspectName = "NomeAzione";
            this.AzioneClm.Groupable = false;
            this.AzioneClm.HeaderImageKey = "(none)";
            this.AzioneClm.MinimumWidth = 150;
            this.AzioneClm.Sortable = false;
            this.AzioneClm.Text = "Operazione";
            this.AzioneClm.Width = 150;
            // 
            // CategoriaClm
            // 
            this.CategoriaClm.AspectName = "Categoria";
            this.CategoriaClm.HeaderImageKey = "(none)";
            this.CategoriaClm.MinimumWidth = 50;
            this.CategoriaClm.Text = "Categoria";
            this.CategoriaClm.Width = 80;
            // 
            // DescrizioneClm
            // 
            this.DescrizioneClm.AspectName = "Descrizione";
            this.DescrizioneClm.FillsFreeSpace = true;
            this.DescrizioneClm.Groupable = false;
            this.DescrizioneClm.HeaderImageKey = "(none)";
            this.DescrizioneClm.IsEditable = false;
            this.DescrizioneClm.MinimumWidth = 100;
            this.DescrizioneClm.Sortable = false;
            this.DescrizioneClm.Text = "Descrizione";
            this.DescrizioneClm.Width = 100;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Categoria");
            // 
            // panelView
            // 
            this.panelView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelView.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelView.Controls.Add(this.azioniView);
            this.panelView.Location = new System.Drawing.Point(3, 3);
            this.panelView.Name = "panelView";
            this.panelView.Size = new System.Drawing.Size(340, 294);
            this.panelView.TabIndex = 3;
            // 
            // AddInDock_AzioniEditor
            // 
            this.Controls.Add(this.panelView);
            this.MinimumSize = new System.Drawing.Size(346, 300);
            this.Name = "AddInDock_AzioniEditor";
            this.Size = new System.Drawing.Size(346, 300);
            ((System.ComponentModel.ISupportInitialize)(this.azioniView)).EndInit();
            this.panelView.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#region Add-in Dockable Window Class
		/// <summary>
		/// Add-in Dockable Window. All of the dockable window functionality can be found here, and 
		/// UI-related functionality is encapsulated in the parent window.
		/// </summary>
		public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
		{
			private AddInDock_AzioniEditor azioniEditorWindow;
            public AddinImpl()
			{
			}

			protected override IntPtr OnCreateChild()
			{
				azioniEditorWindow = new AddInDock_AzioniEditor(Hook);
                return azioniEditorWindow.Handle;   
            }

			protected override void Dispose( bool disposing )
			{
                if (azioniEditorWindow != null)
                    azioniEditorWindow.Dispose(disposing);
				base.Dispose( disposing );
			}
            
            /// <summary>
            /// Reads the action list from ActionRules.xml in the configuration folder under the
            /// install path, with root element ActionRules. A missing file yields an empty list.
            /// Any read or parse error is logged, and an empty sequence is returned.
            /// </summary>
            private IEnumerable<Azione> GetAzioniEditor()
            {
                try
                {
                    List<Azione> azioni = new List<Azione>();
                    string ruleFilePath = Path.Combine(Path.Combine(Settings.Default.PathInstallazione, Properties.Resources.PATH_CONFIGURAZIONE), "ActionRules.xml");
                    if (File.Exists(ruleFilePath))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(List<Azione>), new XmlRootAttribute("ActionRules"));
                        using (TextReader reader = new StreamReader(ruleFilePath))
                        {
                            object result = deserializer.Deserialize(reader);
                            azioni = (List<Azione>)result;
                        }
                    }
               
                    // Ordered by tool name so items keep a stable order within each category group
                    // after LoadAzioni sorts by category.
                    return azioni.OrderBy(elem => elem.NomeTool).ToList();
                }
                catch (Exception ex)
                {
                    UiUtils.log_error("frmSelezionaAssociazioni.GetImpostazioniAssociazioniProposta: Errore nel recupero delle impostazioni relative alle associazioni per la proposta corrente", ex);
                    return Enumerable.Empty<Azione>();
                }

            }

            /// <summary>
            /// Valid only after OnCreateChild has created the window, because azioniEditorWindow is
            /// null until then.
            /// </summary>
            public void LoadAzioni()
            {
                IEnumerable<Azione> moduli = GetAzioniEditor();
                azioniEditorWindow.azioniView.SetObjects(moduli);
                azioniEditorWindow.azioniView.Sort(azioniEditorWindow.CategoriaClm);
            }
          
        }
		#endregion
	}
}
