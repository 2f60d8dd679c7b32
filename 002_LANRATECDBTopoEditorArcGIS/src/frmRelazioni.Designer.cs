namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmRelazioni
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
            this.lblRelazioni = new System.Windows.Forms.Label();
            this.lvRelazioni = new System.Windows.Forms.ListView();
            this.clmNome = new System.Windows.Forms.ColumnHeader();
            this.clmOrigine = new System.Windows.Forms.ColumnHeader();
            this.clmDestinazione = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblRelazioni
            // 
            this.lblRelazioni.AutoSize = true;
            this.lblRelazioni.Location = new System.Drawing.Point(12, 9);
            this.lblRelazioni.Name = "lblRelazioni";
            this.lblRelazioni.Size = new System.Drawing.Size(300, 13);
            this.lblRelazioni.TabIndex = 0;
            this.lblRelazioni.Text = "Selezionare le relazioni con cui associare gli elementi selezionati:";
            // 
            // lvRelazioni
            // 
            this.lvRelazioni.CheckBoxes = true;
            this.lvRelazioni.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmNome,
            this.clmOrigine,
            this.clmDestinazione});
            this.lvRelazioni.FullRowSelect = true;
            this.lvRelazioni.Location = new System.Drawing.Point(15, 28);
            this.lvRelazioni.Name = "lvRelazioni";
            this.lvRelazioni.Size = new System.Drawing.Size(417, 170);
            this.lvRelazioni.TabIndex = 1;
            this.lvRelazioni.UseCompatibleStateImageBehavior = false;
            this.lvRelazioni.View = System.Windows.Forms.View.Details;
            // 
            // clmNome
            // 
            this.clmNome.Text = "Relazione";
            this.clmNome.Width = 170;
            // 
            // clmOrigine
            // 
            this.clmOrigine.Text = "Origine";
            this.clmOrigine.Width = 110;
            // 
            // clmDestinazione
            // 
            this.clmDestinazione.Text = "Destinazione";
            this.clmDestinazione.Width = 110;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(276, 207);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAnnulla.Location = new System.Drawing.Point(357, 207);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(75, 23);
            this.btnAnnulla.TabIndex = 3;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            // 
            // frmRelazioni
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnAnnulla;
            this.ClientSize = new System.Drawing.Size(444, 242);
            this.Controls.Add(this.btnAnnulla);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lvRelazioni);
            this.Controls.Add(this.lblRelazioni);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRelazioni";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Relazioni";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblRelazioni;
        private System.Windows.Forms.ListView lvRelazioni;
        private System.Windows.Forms.ColumnHeader clmNome;
        private System.Windows.Forms.ColumnHeader clmOrigine;
        private System.Windows.Forms.ColumnHeader clmDestinazione;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnAnnulla;
    }
}
