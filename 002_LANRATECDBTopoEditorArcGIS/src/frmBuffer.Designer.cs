namespace LANRATEC.DBTopo.EditorArcGIS {
    partial class frmBuffer {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.viewRicerca = new System.Windows.Forms.DataGridView();
            this.IdFeatureClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tipoImmobile = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DescrizioneClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ID_E = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.distanzaTxt = new System.Windows.Forms.TextBox();
            this.ricercaBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.associaBtn = new System.Windows.Forms.Button();
            this.zoomBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.viewRicerca)).BeginInit();
            this.SuspendLayout();
            // 
            // viewRicerca
            // 
            this.viewRicerca.AllowUserToAddRows = false;
            this.viewRicerca.AllowUserToDeleteRows = false;
            this.viewRicerca.AllowUserToResizeRows = false;
            this.viewRicerca.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.viewRicerca.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.viewRicerca.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.IdFeatureClm,
            this.tipoImmobile,
            this.DescrizioneClm,
            this.ID_E});
            this.viewRicerca.Location = new System.Drawing.Point(12, 12);
            this.viewRicerca.MultiSelect = false;
            this.viewRicerca.Name = "viewRicerca";
            this.viewRicerca.ReadOnly = true;
            this.viewRicerca.RowHeadersVisible = false;
            this.viewRicerca.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.viewRicerca.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.viewRicerca.Size = new System.Drawing.Size(425, 222);
            this.viewRicerca.TabIndex = 0;
            this.viewRicerca.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.viewRicerca_CellDoubleClick);
            // 
            // IdFeatureClm
            // 
            this.IdFeatureClm.FillWeight = 50F;
            this.IdFeatureClm.HeaderText = "Ids";
            this.IdFeatureClm.Name = "IdFeatureClm";
            this.IdFeatureClm.ReadOnly = true;
            // 
            // tipoImmobile
            // 
            this.tipoImmobile.FillWeight = 90F;
            this.tipoImmobile.HeaderText = "Tipo Immobile";
            this.tipoImmobile.Name = "tipoImmobile";
            this.tipoImmobile.ReadOnly = true;
            // 
            // DescrizioneClm
            // 
            this.DescrizioneClm.HeaderText = "Descrizione";
            this.DescrizioneClm.Name = "DescrizioneClm";
            this.DescrizioneClm.ReadOnly = true;
            // 
            // ID_E
            // 
            this.ID_E.HeaderText = "Identificativo";
            this.ID_E.Name = "ID_E";
            this.ID_E.ReadOnly = true;
            // 
            // distanzaTxt
            // 
            this.distanzaTxt.Location = new System.Drawing.Point(54, 240);
            this.distanzaTxt.Name = "distanzaTxt";
            this.distanzaTxt.Size = new System.Drawing.Size(65, 20);
            this.distanzaTxt.TabIndex = 1;
            // 
            // ricercaBtn
            // 
            this.ricercaBtn.Location = new System.Drawing.Point(125, 238);
            this.ricercaBtn.Name = "ricercaBtn";
            this.ricercaBtn.Size = new System.Drawing.Size(75, 23);
            this.ricercaBtn.TabIndex = 2;
            this.ricercaBtn.Text = "Ricerca";
            this.ricercaBtn.UseVisualStyleBackColor = true;
            this.ricercaBtn.Click += new System.EventHandler(this.ricercaBtn_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 243);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Metri :";
            // 
            // associaBtn
            // 
            this.associaBtn.Location = new System.Drawing.Point(281, 237);
            this.associaBtn.Name = "associaBtn";
            this.associaBtn.Size = new System.Drawing.Size(75, 23);
            this.associaBtn.TabIndex = 4;
            this.associaBtn.Text = "Associa";
            this.associaBtn.UseVisualStyleBackColor = true;
            this.associaBtn.Click += new System.EventHandler(this.associaBtn_Click);
            // 
            // zoomBtn
            // 
            this.zoomBtn.Location = new System.Drawing.Point(362, 237);
            this.zoomBtn.Name = "zoomBtn";
            this.zoomBtn.Size = new System.Drawing.Size(75, 23);
            this.zoomBtn.TabIndex = 5;
            this.zoomBtn.Text = "Zoom";
            this.zoomBtn.UseVisualStyleBackColor = true;
            this.zoomBtn.Click += new System.EventHandler(this.zoomBtn_Click);
            // 
            // frmBuffer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(446, 267);
            this.Controls.Add(this.zoomBtn);
            this.Controls.Add(this.associaBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ricercaBtn);
            this.Controls.Add(this.distanzaTxt);
            this.Controls.Add(this.viewRicerca);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBuffer";
            this.ShowInTaskbar = false;
            this.Text = "Associazione per area di ricerca";
            ((System.ComponentModel.ISupportInitialize)(this.viewRicerca)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView viewRicerca;
        private System.Windows.Forms.TextBox distanzaTxt;
        private System.Windows.Forms.Button ricercaBtn;
        private System.Windows.Forms.DataGridViewTextBoxColumn IdFeatureClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn tipoImmobile;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescrizioneClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn ID_E;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button associaBtn;
        private System.Windows.Forms.Button zoomBtn;
    }
}
