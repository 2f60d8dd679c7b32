namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    partial class frmDataFineValProposta
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblElemento = new System.Windows.Forms.Label();
            this.lblDataFineValidita = new System.Windows.Forms.Label();
            this.dtpDataFineValidita = new System.Windows.Forms.DateTimePicker();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblElemento
            // 
            this.lblElemento.Location = new System.Drawing.Point(12, 9);
            this.lblElemento.Name = "lblElemento";
            this.lblElemento.Size = new System.Drawing.Size(320, 30);
            this.lblElemento.TabIndex = 0;
            this.lblElemento.Text = "Cancellazione dell\'elemento {1} della classe {0}";
            // 
            // lblDataFineValidita
            // 
            this.lblDataFineValidita.AutoSize = true;
            this.lblDataFineValidita.Location = new System.Drawing.Point(12, 49);
            this.lblDataFineValidita.Name = "lblDataFineValidita";
            this.lblDataFineValidita.Size = new System.Drawing.Size(100, 13);
            this.lblDataFineValidita.TabIndex = 1;
            this.lblDataFineValidita.Text = "Data fine validità:";
            // 
            // dtpDataFineValidita
            // 
            this.dtpDataFineValidita.CustomFormat = "dd/MM/yyyy";
            this.dtpDataFineValidita.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDataFineValidita.Location = new System.Drawing.Point(122, 45);
            this.dtpDataFineValidita.Name = "dtpDataFineValidita";
            this.dtpDataFineValidita.Size = new System.Drawing.Size(110, 20);
            this.dtpDataFineValidita.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(176, 77);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAnnulla.Location = new System.Drawing.Point(257, 77);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(75, 23);
            this.btnAnnulla.TabIndex = 4;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            // 
            // frmDataFineValProposta
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnAnnulla;
            this.ClientSize = new System.Drawing.Size(344, 112);
            this.Controls.Add(this.btnAnnulla);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.dtpDataFineValidita);
            this.Controls.Add(this.lblDataFineValidita);
            this.Controls.Add(this.lblElemento);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDataFineValProposta";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Data fine validità";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblElemento;
        private System.Windows.Forms.Label lblDataFineValidita;
        private System.Windows.Forms.DateTimePicker dtpDataFineValidita;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnAnnulla;
    }
}
