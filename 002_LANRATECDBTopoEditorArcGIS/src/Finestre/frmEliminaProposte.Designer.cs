namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    partial class frmEliminaProposte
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.lblProposte = new System.Windows.Forms.Label();
            this.dgvProposte = new System.Windows.Forms.DataGridView();
            this.clmNome = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmDescrizione = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmStato = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmDataCreazione = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnElimina = new System.Windows.Forms.Button();
            this.btnChiudi = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvProposte)).BeginInit();
            this.SuspendLayout();
            // 
            // lblProposte
            // 
            this.lblProposte.AutoSize = true;
            this.lblProposte.Location = new System.Drawing.Point(12, 9);
            this.lblProposte.Name = "lblProposte";
            this.lblProposte.Size = new System.Drawing.Size(270, 13);
            this.lblProposte.TabIndex = 0;
            this.lblProposte.Text = "Selezionare le proposte di aggiornamento da eliminare:";
            // 
            // dgvProposte
            // 
            this.dgvProposte.AllowUserToAddRows = false;
            this.dgvProposte.AllowUserToDeleteRows = false;
            this.dgvProposte.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvProposte.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvProposte.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmNome,
            this.clmDescrizione,
            this.clmStato,
            this.clmDataCreazione});
            this.dgvProposte.Location = new System.Drawing.Point(15, 28);
            this.dgvProposte.MultiSelect = true;
            this.dgvProposte.Name = "dgvProposte";
            this.dgvProposte.ReadOnly = true;
            this.dgvProposte.RowHeadersVisible = false;
            this.dgvProposte.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvProposte.Size = new System.Drawing.Size(597, 220);
            this.dgvProposte.TabIndex = 1;
            // 
            // clmNome
            // 
            this.clmNome.DataPropertyName = "Nome";
            this.clmNome.HeaderText = "Nome";
            this.clmNome.Name = "clmNome";
            this.clmNome.ReadOnly = true;
            // 
            // clmDescrizione
            // 
            this.clmDescrizione.DataPropertyName = "Descrizione";
            this.clmDescrizione.FillWeight = 150F;
            this.clmDescrizione.HeaderText = "Descrizione";
            this.clmDescrizione.Name = "clmDescrizione";
            this.clmDescrizione.ReadOnly = true;
            // 
            // clmStato
            // 
            this.clmStato.DataPropertyName = "Stato";
            this.clmStato.HeaderText = "Stato";
            this.clmStato.Name = "clmStato";
            this.clmStato.ReadOnly = true;
            // 
            // clmDataCreazione
            // 
            this.clmDataCreazione.DataPropertyName = "DataCreazione";
            dataGridViewCellStyle1.Format = "dd/MM/yyyy";
            this.clmDataCreazione.DefaultCellStyle = dataGridViewCellStyle1;
            this.clmDataCreazione.FillWeight = 60F;
            this.clmDataCreazione.HeaderText = "Creata il";
            this.clmDataCreazione.Name = "clmDataCreazione";
            this.clmDataCreazione.ReadOnly = true;
            // 
            // btnElimina
            // 
            this.btnElimina.Location = new System.Drawing.Point(456, 257);
            this.btnElimina.Name = "btnElimina";
            this.btnElimina.Size = new System.Drawing.Size(75, 23);
            this.btnElimina.TabIndex = 2;
            this.btnElimina.Text = "Elimina";
            this.btnElimina.UseVisualStyleBackColor = true;
            this.btnElimina.Click += new System.EventHandler(this.btnElimina_Click);
            // 
            // btnChiudi
            // 
            this.btnChiudi.Location = new System.Drawing.Point(537, 257);
            this.btnChiudi.Name = "btnChiudi";
            this.btnChiudi.Size = new System.Drawing.Size(75, 23);
            this.btnChiudi.TabIndex = 3;
            this.btnChiudi.Text = "Chiudi";
            this.btnChiudi.UseVisualStyleBackColor = true;
            this.btnChiudi.Click += new System.EventHandler(this.btnChiudi_Click);
            // 
            // frmEliminaProposte
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnChiudi;
            this.ClientSize = new System.Drawing.Size(624, 292);
            this.Controls.Add(this.btnChiudi);
            this.Controls.Add(this.btnElimina);
            this.Controls.Add(this.dgvProposte);
            this.Controls.Add(this.lblProposte);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEliminaProposte";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Eliminazione proposte di aggiornamento";
            ((System.ComponentModel.ISupportInitialize)(this.dgvProposte)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblProposte;
        private System.Windows.Forms.DataGridView dgvProposte;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmNome;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmDescrizione;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmStato;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmDataCreazione;
        private System.Windows.Forms.Button btnElimina;
        private System.Windows.Forms.Button btnChiudi;
    }
}
