namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmElencoBackup
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Liberare le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        private void InitializeComponent()
        {
            this.lblBackup = new System.Windows.Forms.Label();
            this.lvBackup = new System.Windows.Forms.ListView();
            this.clmNome = new System.Windows.Forms.ColumnHeader();
            this.clmData = new System.Windows.Forms.ColumnHeader();
            this.btnRipristina = new System.Windows.Forms.Button();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblBackup
            // 
            this.lblBackup.AutoSize = true;
            this.lblBackup.Location = new System.Drawing.Point(12, 9);
            this.lblBackup.Name = "lblBackup";
            this.lblBackup.Size = new System.Drawing.Size(220, 13);
            this.lblBackup.TabIndex = 0;
            this.lblBackup.Text = "Selezionare il backup da ripristinare:";
            // 
            // lvBackup
            // 
            this.lvBackup.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmNome,
            this.clmData});
            this.lvBackup.FullRowSelect = true;
            this.lvBackup.HideSelection = false;
            this.lvBackup.Location = new System.Drawing.Point(15, 28);
            this.lvBackup.MultiSelect = false;
            this.lvBackup.Name = "lvBackup";
            this.lvBackup.Size = new System.Drawing.Size(357, 170);
            this.lvBackup.TabIndex = 1;
            this.lvBackup.UseCompatibleStateImageBehavior = false;
            this.lvBackup.View = System.Windows.Forms.View.Details;
            this.lvBackup.DoubleClick += new System.EventHandler(this.lvBackup_DoubleClick);
            // 
            // clmNome
            // 
            this.clmNome.Text = "Backup";
            this.clmNome.Width = 230;
            // 
            // clmData
            // 
            this.clmData.Text = "Data";
            this.clmData.Width = 120;
            // 
            // btnRipristina
            // 
            this.btnRipristina.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnRipristina.Location = new System.Drawing.Point(216, 207);
            this.btnRipristina.Name = "btnRipristina";
            this.btnRipristina.Size = new System.Drawing.Size(75, 23);
            this.btnRipristina.TabIndex = 2;
            this.btnRipristina.Text = "Ripristina";
            this.btnRipristina.UseVisualStyleBackColor = true;
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAnnulla.Location = new System.Drawing.Point(297, 207);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(75, 23);
            this.btnAnnulla.TabIndex = 3;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            // 
            // frmElencoBackup
            // 
            this.AcceptButton = this.btnRipristina;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnAnnulla;
            this.ClientSize = new System.Drawing.Size(384, 242);
            this.Controls.Add(this.btnAnnulla);
            this.Controls.Add(this.btnRipristina);
            this.Controls.Add(this.lvBackup);
            this.Controls.Add(this.lblBackup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmElencoBackup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ripristino Backup";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblBackup;
        private System.Windows.Forms.ListView lvBackup;
        private System.Windows.Forms.ColumnHeader clmNome;
        private System.Windows.Forms.ColumnHeader clmData;
        private System.Windows.Forms.Button btnRipristina;
        private System.Windows.Forms.Button btnAnnulla;
    }
}
