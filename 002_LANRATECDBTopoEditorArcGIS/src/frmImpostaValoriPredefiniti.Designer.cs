namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmImpostaValoriPredefiniti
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
            this.lblClassi = new System.Windows.Forms.Label();
            this.clbClassi = new System.Windows.Forms.CheckedListBox();
            this.lblDataFineValidita = new System.Windows.Forms.Label();
            this.dtpDataFineValidita = new System.Windows.Forms.DateTimePicker();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblClassi
            // 
            this.lblClassi.AutoSize = true;
            this.lblClassi.Location = new System.Drawing.Point(12, 9);
            this.lblClassi.Name = "lblClassi";
            this.lblClassi.Size = new System.Drawing.Size(200, 13);
            this.lblClassi.TabIndex = 0;
            this.lblClassi.Text = "Classi a cui applicare il valore predefinito:";
            // 
            // clbClassi
            // 
            this.clbClassi.CheckOnClick = true;
            this.clbClassi.FormattingEnabled = true;
            this.clbClassi.Location = new System.Drawing.Point(15, 28);
            this.clbClassi.Name = "clbClassi";
            this.clbClassi.Size = new System.Drawing.Size(317, 139);
            this.clbClassi.TabIndex = 1;
            // 
            // lblDataFineValidita
            // 
            this.lblDataFineValidita.AutoSize = true;
            this.lblDataFineValidita.Location = new System.Drawing.Point(12, 180);
            this.lblDataFineValidita.Name = "lblDataFineValidita";
            this.lblDataFineValidita.Size = new System.Drawing.Size(100, 13);
            this.lblDataFineValidita.TabIndex = 2;
            this.lblDataFineValidita.Text = "Data fine validità:";
            // 
            // dtpDataFineValidita
            // 
            this.dtpDataFineValidita.CustomFormat = "dd/MM/yyyy";
            this.dtpDataFineValidita.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDataFineValidita.Location = new System.Drawing.Point(122, 176);
            this.dtpDataFineValidita.Name = "dtpDataFineValidita";
            this.dtpDataFineValidita.Size = new System.Drawing.Size(110, 20);
            this.dtpDataFineValidita.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(176, 207);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAnnulla.Location = new System.Drawing.Point(257, 207);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(75, 23);
            this.btnAnnulla.TabIndex = 5;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            // 
            // frmImpostaValoriPredefiniti
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnAnnulla;
            this.ClientSize = new System.Drawing.Size(344, 242);
            this.Controls.Add(this.btnAnnulla);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.dtpDataFineValidita);
            this.Controls.Add(this.lblDataFineValidita);
            this.Controls.Add(this.clbClassi);
            this.Controls.Add(this.lblClassi);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmImpostaValoriPredefiniti";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Valori predefiniti della proposta";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblClassi;
        private System.Windows.Forms.CheckedListBox clbClassi;
        private System.Windows.Forms.Label lblDataFineValidita;
        private System.Windows.Forms.DateTimePicker dtpDataFineValidita;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnAnnulla;
    }
}
