namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class AddInDock_ImportACI
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView viewElementi;
        private System.Windows.Forms.DataGridViewTextBoxColumn AttoClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn TipoClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescrizioneClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn AzioneClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn UUIDClm;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ImportatoClm;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox modificaCmb;
        private System.Windows.Forms.Button associaBtn;
        private System.Windows.Forms.Button importaBtn;
        private System.Windows.Forms.Button chiudiBtn;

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
            this.viewElementi = new System.Windows.Forms.DataGridView();
            this.AttoClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TipoClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DescrizioneClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AzioneClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UUIDClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ImportatoClm = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.modificaCmb = new System.Windows.Forms.ComboBox();
            this.associaBtn = new System.Windows.Forms.Button();
            this.importaBtn = new System.Windows.Forms.Button();
            this.chiudiBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.viewElementi)).BeginInit();
            this.SuspendLayout();
            // 
            // viewElementi
            // 
            this.viewElementi.AllowUserToAddRows = false;
            this.viewElementi.AllowUserToDeleteRows = false;
            this.viewElementi.AllowUserToResizeRows = false;
            this.viewElementi.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.viewElementi.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.viewElementi.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.viewElementi.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.AttoClm,
            this.TipoClm,
            this.DescrizioneClm,
            this.AzioneClm,
            this.UUIDClm,
            this.ImportatoClm});
            this.viewElementi.Location = new System.Drawing.Point(3, 3);
            this.viewElementi.Name = "viewElementi";
            this.viewElementi.ReadOnly = true;
            this.viewElementi.RowHeadersVisible = false;
            this.viewElementi.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.viewElementi.Size = new System.Drawing.Size(494, 259);
            this.viewElementi.TabIndex = 0;
            // 
            // AttoClm
            // 
            this.AttoClm.DataPropertyName = "IdAtto";
            this.AttoClm.FillWeight = 60F;
            this.AttoClm.HeaderText = "Atto";
            this.AttoClm.Name = "AttoClm";
            this.AttoClm.ReadOnly = true;
            // 
            // TipoClm
            // 
            this.TipoClm.DataPropertyName = "TipoImmobile";
            this.TipoClm.FillWeight = 60F;
            this.TipoClm.HeaderText = "Tipo Immobile";
            this.TipoClm.Name = "TipoClm";
            this.TipoClm.ReadOnly = true;
            // 
            // DescrizioneClm
            // 
            this.DescrizioneClm.DataPropertyName = "Descrizione";
            this.DescrizioneClm.HeaderText = "Descrizione";
            this.DescrizioneClm.Name = "DescrizioneClm";
            this.DescrizioneClm.ReadOnly = true;
            // 
            // AzioneClm
            // 
            this.AzioneClm.DataPropertyName = "Azione";
            this.AzioneClm.FillWeight = 60F;
            this.AzioneClm.HeaderText = "Azione";
            this.AzioneClm.Name = "AzioneClm";
            this.AzioneClm.ReadOnly = true;
            // 
            // UUIDClm
            // 
            this.UUIDClm.DataPropertyName = "UUID";
            this.UUIDClm.HeaderText = "Oggetto DBTR";
            this.UUIDClm.Name = "UUIDClm";
            this.UUIDClm.ReadOnly = true;
            // 
            // ImportatoClm
            // 
            this.ImportatoClm.DataPropertyName = "Importato";
            this.ImportatoClm.FillWeight = 40F;
            this.ImportatoClm.HeaderText = "Importato";
            this.ImportatoClm.Name = "ImportatoClm";
            this.ImportatoClm.ReadOnly = true;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 273);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Modifica:";
            // 
            // modificaCmb
            // 
            this.modificaCmb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.modificaCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modificaCmb.Location = new System.Drawing.Point(59, 269);
            this.modificaCmb.Name = "modificaCmb";
            this.modificaCmb.Size = new System.Drawing.Size(140, 21);
            this.modificaCmb.TabIndex = 2;
            // 
            // associaBtn
            // 
            this.associaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.associaBtn.Location = new System.Drawing.Point(260, 268);
            this.associaBtn.Name = "associaBtn";
            this.associaBtn.Size = new System.Drawing.Size(75, 23);
            this.associaBtn.TabIndex = 3;
            this.associaBtn.Text = "Associa";
            this.associaBtn.UseVisualStyleBackColor = true;
            this.associaBtn.Click += new System.EventHandler(this.associaBtn_Click);
            // 
            // importaBtn
            // 
            this.importaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.importaBtn.Location = new System.Drawing.Point(341, 268);
            this.importaBtn.Name = "importaBtn";
            this.importaBtn.Size = new System.Drawing.Size(75, 23);
            this.importaBtn.TabIndex = 4;
            this.importaBtn.Text = "Importa";
            this.importaBtn.UseVisualStyleBackColor = true;
            this.importaBtn.Click += new System.EventHandler(this.importaBtn_Click);
            // 
            // chiudiBtn
            // 
            this.chiudiBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chiudiBtn.Location = new System.Drawing.Point(422, 268);
            this.chiudiBtn.Name = "chiudiBtn";
            this.chiudiBtn.Size = new System.Drawing.Size(75, 23);
            this.chiudiBtn.TabIndex = 5;
            this.chiudiBtn.Text = "Chiudi";
            this.chiudiBtn.UseVisualStyleBackColor = true;
            this.chiudiBtn.Click += new System.EventHandler(this.chiudiBtn_Click);
            // 
            // AddInDock_ImportACI
            // 
            this.Controls.Add(this.chiudiBtn);
            this.Controls.Add(this.importaBtn);
            this.Controls.Add(this.associaBtn);
            this.Controls.Add(this.modificaCmb);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.viewElementi);
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "AddInDock_ImportACI";
            this.Size = new System.Drawing.Size(500, 300);
            ((System.ComponentModel.ISupportInitialize)(this.viewElementi)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
