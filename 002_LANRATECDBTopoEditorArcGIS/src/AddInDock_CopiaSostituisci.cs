using System;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesFile;
using log4net;
using Ionic.Zip;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Designer class of the dockable window add-in. It contains user interfaces that
    /// make up the dockable window.
    /// </summary>
    public class AddInDock_CopiaSostituisci : UserControl
    {
        /// <summary>
        /// Assigned by AddinImpl.OnCreateChild. It stays null if the hosted child is not a
        /// CopiaSostituzione, and then settings are never saved.
        /// </summary>
        public WPF.CopiaSostituzione ctr = null;
        public AddInDock_CopiaSostituisci(object hook)
        {
            InitializeComponent();
            Hook = hook;
        }

        #region Private Fields
        private System.Windows.Forms.Integration.ElementHost wpfHost;
        private WPF.CopiaSostituzione copiaSostituzione1;
        private System.ComponentModel.IContainer components = null;
        #endregion

        private object Hook
        {
            get;
            set;
        }

        /// <summary>
        /// Runs on every visibility change, showing as well as hiding, so settings are saved in
        /// both cases.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            
            //se finestra è stata nascosta provvedo a salvare parametri della finestra
            if (this.ctr != null)
                this.ctr.SalvaImpostazioni();

            base.OnVisibleChanged(e);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.wpfHost = new System.Windows.Forms.Integration.ElementHost();
            this.copiaSostituzione1 = new LANRATEC.DBTopo.EditorArcGIS.WPF.CopiaSostituzione();
            this.SuspendLayout();
            // 
            // wpfHost
            // 
            this.wpfHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpfHost.Location = new System.Drawing.Point(0, 0);
            this.wpfHost.Name = "wpfHost";
            this.wpfHost.Size = new System.Drawing.Size(600, 300);
            this.wpfHost.TabIndex = 0;
            this.wpfHost.Child = this.copiaSostituzione1;
            // 
            // AddInDock_CopiaSostituisci
            // 
            this.Controls.Add(this.wpfHost);
            this.Name = "AddInDock_CopiaSostituisci";
            this.Size = new System.Drawing.Size(600, 300);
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
			private AddInDock_CopiaSostituisci m_windowUI;
            private AddInExtension_EditorDBTopo estensione = null;
            private WPF.CopiaSostituzione ctr = null;
			public AddinImpl() 
            {
                estensione = ESRI.ArcGIS.Desktop.AddIns.AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
            }
			protected override IntPtr OnCreateChild()
			{
				m_windowUI = new AddInDock_CopiaSostituisci(Hook);
               
                try
                {
                    // The same control instance is shared with the window so that both save and
                    // load act on one set of settings. DockWindow gives the control a link back to
                    // this dock.
                    this.ctr = m_windowUI.wpfHost.Child as WPF.CopiaSostituzione;
                    m_windowUI.ctr = this.ctr;
                    if (ctr != null)
                        this.ctr.DockWindow = this;
                }
                catch(Exception ex)
                {
                    // The failure is only logged. The window is still returned without a working
                    // control.
                    UiUtils.log_error("Errore caricamento controllo WPF", ex);
                }

                return m_windowUI.Handle;
            }

			protected override void Dispose( bool disposing )
			{
                if (m_windowUI != null)
                    m_windowUI.Dispose(disposing);

				base.Dispose( disposing );
			}

            /// <summary>
            /// Does nothing before OnCreateChild has run or when the WPF control could not be
            /// obtained.
            /// </summary>
            public void Carica()
            {
                if (this.ctr != null)
                    this.ctr.CaricaImpostazioni();
            }
		}
		#endregion
	}
}
