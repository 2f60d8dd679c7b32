namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class AddInDock_ExportACI
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox enteCmb;
        private System.Windows.Forms.DataGridView viewElementi;
        private System.Windows.Forms.DataGridViewTextBoxColumn TipoClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn IdImmobileClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn UUIDClm;
        private System.Windows.Forms.Button inviaBtn;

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
            this.label1 = new System.Windows.Forms.Label();
            this.enteCmb = new System.Windows.Forms.ComboBox();
            this.viewElementi = new System.Windows.Forms.DataGridView();
            this.TipoClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IdImmobileClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UUIDClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.inviaBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.viewElementi)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Ente:";
            // 
            // enteCmb
            // 
            this.enteCmb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.enteCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.enteCmb.Location = new System.Drawing.Point(41, 4);
            this.enteCmb.Name = "enteCmb";
            this.enteCmb.Size = new System.Drawing.Size(356, 21);
            this.enteCmb.TabIndex = 1;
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
            this.TipoClm,
            this.IdImmobileClm,
            this.UUIDClm});
            this.viewElementi.Location = new System.Drawing.Point(3, 31);
            this.viewElementi.Name = "viewElementi";
            this.viewElementi.ReadOnly = true;
            this.viewElementi.RowHeadersVisible = false;
            this.viewElementi.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.viewElementi.Size = new System.Drawing.Size(394, 231);
            this.viewElementi.TabIndex = 2;
            // 
            // TipoClm
            // 
            this.TipoClm.DataPropertyName = "TipoImmobile";
            this.TipoClm.FillWeight = 60F;
            this.TipoClm.HeaderText = "Tipo Immobile";
            this.TipoClm.Name = "TipoClm";
            this.TipoClm.ReadOnly = true;
            // 
            // IdImmobileClm
            // 
            this.IdImmobileClm.DataPropertyName = "IdImmobile";
            this.IdImmobileClm.FillWeight = 60F;
            this.IdImmobileClm.HeaderText = "Id Immobile ACI";
            this.IdImmobileClm.Name = "IdImmobileClm";
            this.IdImmobileClm.ReadOnly = true;
            // 
            // UUIDClm
            // 
            this.UUIDClm.DataPropertyName = "UUID";
            this.UUIDClm.HeaderText = "Oggetto DBTR";
            this.UUIDClm.Name = "UUIDClm";
            this.UUIDClm.ReadOnly = true;
            // 
            // inviaBtn
            // 
            this.inviaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.inviaBtn.Location = new System.Drawing.Point(297, 268);
            this.inviaBtn.Name = "inviaBtn";
            this.inviaBtn.Size = new System.Drawing.Size(100, 23);
            this.inviaBtn.TabIndex = 3;
            this.inviaBtn.Text = "Invia geometrie";
            this.inviaBtn.UseVisualStyleBackColor = true;
            this.inviaBtn.Click += new System.EventHandler(this.inviaBtn_Click);
            // 
            // AddInDock_ExportACI
            // 
            this.Controls.Add(this.inviaBtn);
            this.Controls.Add(this.viewElementi);
            this.Controls.Add(this.enteCmb);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "AddInDock_ExportACI";
            this.Size = new System.Drawing.Size(400, 300);
            ((System.ComponentModel.ISupportInitialize)(this.viewElementi)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
