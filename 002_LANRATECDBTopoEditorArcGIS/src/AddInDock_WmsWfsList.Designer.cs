namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class AddInDock_WmsWfsList
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox lbWms;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbWms = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lbWms
            // 
            this.lbWms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbWms.IntegralHeight = false;
            this.lbWms.Location = new System.Drawing.Point(0, 0);
            this.lbWms.Name = "lbWms";
            this.lbWms.Size = new System.Drawing.Size(300, 300);
            this.lbWms.TabIndex = 0;
            // 
            // AddInDock_WmsWfsList
            // 
            this.Controls.Add(this.lbWms);
            this.Name = "AddInDock_WmsWfsList";
            this.Size = new System.Drawing.Size(300, 300);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
