namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmDettagliAtto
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
            this.lblAtto = new System.Windows.Forms.Label();
            this.lblEnte = new System.Windows.Forms.Label();
            this.lblTipo = new System.Windows.Forms.Label();
            this.lblStato = new System.Windows.Forms.Label();
            this.tcImmobili = new System.Windows.Forms.TabControl();
            this.btnChiudi = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblAtto
            // 
            this.lblAtto.AutoSize = true;
            this.lblAtto.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAtto.Location = new System.Drawing.Point(12, 9);
            this.lblAtto.Name = "lblAtto";
            this.lblAtto.Size = new System.Drawing.Size(150, 13);
            this.lblAtto.TabIndex = 0;
            this.lblAtto.Text = "Atto n. {0}/{1} del {2}";
            // 
            // lblEnte
            // 
            this.lblEnte.AutoSize = true;
            this.lblEnte.Location = new System.Drawing.Point(12, 28);
            this.lblEnte.Name = "lblEnte";
            this.lblEnte.Size = new System.Drawing.Size(50, 13);
            this.lblEnte.TabIndex = 1;
            this.lblEnte.Text = "Ente: {0}";
            // 
            // lblTipo
            // 
            this.lblTipo.AutoSize = true;
            this.lblTipo.Location = new System.Drawing.Point(12, 47);
            this.lblTipo.Name = "lblTipo";
            this.lblTipo.Size = new System.Drawing.Size(80, 13);
            this.lblTipo.TabIndex = 2;
            this.lblTipo.Text = "Tipo: {0} - {1}";
            // 
            // lblStato
            // 
            this.lblStato.AutoSize = true;
            this.lblStato.Location = new System.Drawing.Point(12, 66);
            this.lblStato.Name = "lblStato";
            this.lblStato.Size = new System.Drawing.Size(50, 13);
            this.lblStato.TabIndex = 3;
            this.lblStato.Text = "Stato: {0}";
            // 
            // tcImmobili
            // 
            this.tcImmobili.Location = new System.Drawing.Point(12, 88);
            this.tcImmobili.Name = "tcImmobili";
            this.tcImmobili.SelectedIndex = 0;
            this.tcImmobili.Size = new System.Drawing.Size(560, 240);
            this.tcImmobili.TabIndex = 4;
            // 
            // btnChiudi
            // 
            this.btnChiudi.Location = new System.Drawing.Point(497, 337);
            this.btnChiudi.Name = "btnChiudi";
            this.btnChiudi.Size = new System.Drawing.Size(75, 23);
            this.btnChiudi.TabIndex = 5;
            this.btnChiudi.Text = "Chiudi";
            this.btnChiudi.UseVisualStyleBackColor = true;
            this.btnChiudi.Click += new System.EventHandler(this.btnChiudi_Click);
            // 
            // frmDettagliAtto
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnChiudi;
            this.ClientSize = new System.Drawing.Size(584, 372);
            this.Controls.Add(this.btnChiudi);
            this.Controls.Add(this.tcImmobili);
            this.Controls.Add(this.lblStato);
            this.Controls.Add(this.lblTipo);
            this.Controls.Add(this.lblEnte);
            this.Controls.Add(this.lblAtto);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDettagliAtto";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dettagli atto ACI";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblAtto;
        private System.Windows.Forms.Label lblEnte;
        private System.Windows.Forms.Label lblTipo;
        private System.Windows.Forms.Label lblStato;
        private System.Windows.Forms.TabControl tcImmobili;
        private System.Windows.Forms.Button btnChiudi;
    }
}
