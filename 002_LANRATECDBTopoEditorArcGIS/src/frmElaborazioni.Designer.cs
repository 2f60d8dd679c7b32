namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmElaborazioni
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.elencoControlli = new System.Windows.Forms.DataGridView();
            this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.descrizioneColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cmdAnnulla = new System.Windows.Forms.Button();
            this.lblElaborazione = new System.Windows.Forms.Label();
            this.pbStato = new System.Windows.Forms.ProgressBar();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).BeginInit();
            this.SuspendLayout();
            // 
            // elencoControlli
            // 
            this.elencoControlli.AllowUserToAddRows = false;
            this.elencoControlli.AllowUserToDeleteRows = false;
            this.elencoControlli.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.elencoControlli.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.elencoControlli.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.imageColumn,
            this.descrizioneColumn});
            this.elencoControlli.Location = new System.Drawing.Point(12, 41);
            this.elencoControlli.MultiSelect = false;
            this.elencoControlli.Name = "elencoControlli";
            this.elencoControlli.ReadOnly = true;
            this.elencoControlli.RowHeadersVisible = false;
            this.elencoControlli.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.elencoControlli.Size = new System.Drawing.Size(462, 164);
            this.elencoControlli.TabIndex = 8;
            // 
            // imageColumn
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.imageColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.imageColumn.FillWeight = 30F;
            this.imageColumn.HeaderText = "Esito";
            this.imageColumn.Name = "imageColumn";
            this.imageColumn.ReadOnly = true;
            // 
            // descrizioneColumn
            // 
            this.descrizioneColumn.DataPropertyName = "Descrizione";
            this.descrizioneColumn.HeaderText = "Descrizione controllo";
            this.descrizioneColumn.Name = "descrizioneColumn";
            this.descrizioneColumn.ReadOnly = true;
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Location = new System.Drawing.Point(420, 12);
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new System.Drawing.Size(57, 23);
            this.cmdAnnulla.TabIndex = 12;
            this.cmdAnnulla.Text = "Annulla";
            this.cmdAnnulla.UseVisualStyleBackColor = true;
            this.cmdAnnulla.Click += new System.EventHandler(this.cmdAnnulla_Click);
            // 
            // lblElaborazione
            // 
            this.lblElaborazione.AutoSize = true;
            this.lblElaborazione.Location = new System.Drawing.Point(12, 17);
            this.lblElaborazione.Name = "lblElaborazione";
            this.lblElaborazione.Size = new System.Drawing.Size(199, 13);
            this.lblElaborazione.TabIndex = 11;
            this.lblElaborazione.Text = "Elaborazione in corso. Attendere prego...";
            // 
            // pbStato
            // 
            this.pbStato.Location = new System.Drawing.Point(223, 12);
            this.pbStato.Name = "pbStato";
            this.pbStato.Size = new System.Drawing.Size(186, 23);
            this.pbStato.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbStato.TabIndex = 13;
            this.pbStato.Visible = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 214);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(487, 22);
            this.statusStrip1.TabIndex = 14;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "Descrizione";
            this.dataGridViewTextBoxColumn1.HeaderText = "Descrizione controllo";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.Width = 353;
            // 
            // frmElaborazioni
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 236);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.cmdAnnulla);
            this.Controls.Add(this.lblElaborazione);
            this.Controls.Add(this.pbStato);
            this.Controls.Add(this.elencoControlli);
            this.MaximumSize = new System.Drawing.Size(495, 270);
            this.MinimumSize = new System.Drawing.Size(495, 270);
            this.Name = "frmElaborazioni";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmElaborazioni";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmElaborazioni_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.DataGridView elencoControlli;
        private System.Windows.Forms.DataGridViewImageColumn imageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descrizioneColumn;
        private System.Windows.Forms.Button cmdAnnulla;
        private System.Windows.Forms.Label lblElaborazione;
        private System.Windows.Forms.StatusStrip statusStrip1;
        public System.Windows.Forms.ProgressBar pbStato;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    }
}
