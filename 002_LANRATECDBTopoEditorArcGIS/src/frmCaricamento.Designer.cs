namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmCaricamento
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
            this.picAttesa = new System.Windows.Forms.PictureBox();
            this.lblMessaggio = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picAttesa)).BeginInit();
            this.SuspendLayout();
            // 
            // picAttesa
            // 
            this.picAttesa.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.hourglass;
            this.picAttesa.Location = new System.Drawing.Point(12, 22);
            this.picAttesa.Name = "picAttesa";
            this.picAttesa.Size = new System.Drawing.Size(32, 32);
            this.picAttesa.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picAttesa.TabIndex = 0;
            this.picAttesa.TabStop = false;
            // 
            // lblMessaggio
            // 
            this.lblMessaggio.Location = new System.Drawing.Point(50, 9);
            this.lblMessaggio.Name = "lblMessaggio";
            this.lblMessaggio.Size = new System.Drawing.Size(222, 58);
            this.lblMessaggio.TabIndex = 1;
            this.lblMessaggio.Text = "Caricamento in corso...";
            this.lblMessaggio.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmCaricamento
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 76);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessaggio);
            this.Controls.Add(this.picAttesa);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCaricamento";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Attendere prego";
            ((System.ComponentModel.ISupportInitialize)(this.picAttesa)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picAttesa;
        private System.Windows.Forms.Label lblMessaggio;
    }
}
