namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmRicercaAtti
    {
        private System.ComponentModel.IContainer components = null;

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
            this.label3 = new System.Windows.Forms.Label();
            this.macrotipoCmb = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.statoCmb = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.enteCmb = new System.Windows.Forms.ComboBox();
            this.cercaBtn = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.dataFromBox = new System.Windows.Forms.DateTimePicker();
            this.dataToBox = new System.Windows.Forms.DateTimePicker();
            this.gridContainer = new System.Windows.Forms.Panel();
            this.caricaBtn = new System.Windows.Forms.Button();
            this.relazioniBtn = new System.Windows.Forms.Button();
            this.viewAtto = new System.Windows.Forms.DataGridView();
            this.Selection = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Ente = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NumeroAtto = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Anno = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Stato = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Macrotipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Tipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Data = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label6 = new System.Windows.Forms.Label();
            this.tipiCmb = new System.Windows.Forms.ComboBox();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gridContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewAtto)).BeginInit();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(274, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Macrotipo";
            // 
            // macrotipoCmb
            // 
            this.macrotipoCmb.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.macrotipoCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.macrotipoCmb.FormattingEnabled = true;
            this.macrotipoCmb.Location = new System.Drawing.Point(334, 12);
            this.macrotipoCmb.Name = "macrotipoCmb";
            this.macrotipoCmb.Size = new System.Drawing.Size(115, 21);
            this.macrotipoCmb.TabIndex = 11;
            this.macrotipoCmb.SelectedIndexChanged += new System.EventHandler(this.macrotipoCmb_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(154, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Stato";
            // 
            // statoCmb
            // 
            this.statoCmb.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.statoCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.statoCmb.FormattingEnabled = true;
            this.statoCmb.Location = new System.Drawing.Point(188, 12);
            this.statoCmb.Name = "statoCmb";
            this.statoCmb.Size = new System.Drawing.Size(76, 21);
            this.statoCmb.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(4, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Ente";
            // 
            // enteCmb
            // 
            this.enteCmb.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.enteCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.enteCmb.FormattingEnabled = true;
            this.enteCmb.Location = new System.Drawing.Point(33, 12);
            this.enteCmb.Name = "enteCmb";
            this.enteCmb.Size = new System.Drawing.Size(115, 21);
            this.enteCmb.TabIndex = 7;
            this.enteCmb.SelectedIndexChanged += new System.EventHandler(this.enteCmb_SelectedIndexChanged);
            // 
            // cercaBtn
            // 
            this.cercaBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.cercaBtn.Location = new System.Drawing.Point(842, 11);
            this.cercaBtn.Name = "cercaBtn";
            this.cercaBtn.Size = new System.Drawing.Size(44, 23);
            this.cercaBtn.TabIndex = 20;
            this.cercaBtn.Text = "Cerca";
            this.cercaBtn.UseVisualStyleBackColor = true;
            this.cercaBtn.Click += new System.EventHandler(this.cercaBtn_Click);
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(736, 17);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(14, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "A";
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(620, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(21, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Da";
            // 
            // dataFromBox
            // 
            this.dataFromBox.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.dataFromBox.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dataFromBox.Location = new System.Drawing.Point(640, 15);
            this.dataFromBox.Name = "dataFromBox";
            this.dataFromBox.Size = new System.Drawing.Size(87, 20);
            this.dataFromBox.TabIndex = 23;
            // 
            // dataToBox
            // 
            this.dataToBox.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.dataToBox.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dataToBox.Location = new System.Drawing.Point(749, 14);
            this.dataToBox.Name = "dataToBox";
            this.dataToBox.Size = new System.Drawing.Size(87, 20);
            this.dataToBox.TabIndex = 24;
            // 
            // gridContainer
            // 
            this.gridContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridContainer.Controls.Add(this.caricaBtn);
            this.gridContainer.Controls.Add(this.relazioniBtn);
            this.gridContainer.Controls.Add(this.viewAtto);
            this.gridContainer.Location = new System.Drawing.Point(3, 36);
            this.gridContainer.MinimumSize = new System.Drawing.Size(897, 204);
            this.gridContainer.Name = "gridContainer";
            this.gridContainer.Size = new System.Drawing.Size(897, 204);
            this.gridContainer.TabIndex = 25;
            // 
            // caricaBtn
            // 
            this.caricaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.caricaBtn.Enabled = false;
            this.caricaBtn.Location = new System.Drawing.Point(486, 173);
            this.caricaBtn.Name = "caricaBtn";
            this.caricaBtn.Size = new System.Drawing.Size(121, 23);
            this.caricaBtn.TabIndex = 24;
            this.caricaBtn.Text = "Carica in Mappa";
            this.caricaBtn.UseVisualStyleBackColor = true;
            this.caricaBtn.Click += new System.EventHandler(this.caricaBtn_Click);
            // 
            // relazioniBtn
            // 
            this.relazioniBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.relazioniBtn.Enabled = false;
            this.relazioniBtn.Location = new System.Drawing.Point(287, 173);
            this.relazioniBtn.Name = "relazioniBtn";
            this.relazioniBtn.Size = new System.Drawing.Size(121, 23);
            this.relazioniBtn.TabIndex = 23;
            this.relazioniBtn.Text = "Visualizza Dettagli";
            this.relazioniBtn.UseVisualStyleBackColor = true;
            this.relazioniBtn.Click += new System.EventHandler(this.DettagliBtn_Click);
            // 
            // viewAtto
            // 
            this.viewAtto.AllowUserToAddRows = false;
            this.viewAtto.AllowUserToOrderColumns = true;
            this.viewAtto.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.viewAtto.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.viewAtto.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            this.viewAtto.ColumnHeadersHeight = 30;
            this.viewAtto.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Selection,
            this.Ente,
            this.NumeroAtto,
            this.Anno,
            this.Stato,
            this.Macrotipo,
            this.Tipo,
            this.Data});
            this.viewAtto.Location = new System.Drawing.Point(4, 8);
            this.viewAtto.MultiSelect = false;
            this.viewAtto.Name = "viewAtto";
            this.viewAtto.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            this.viewAtto.RowHeadersVisible = false;
            this.viewAtto.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.viewAtto.RowTemplate.Height = 24;
            this.viewAtto.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.viewAtto.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.viewAtto.Size = new System.Drawing.Size(881, 155);
            this.viewAtto.TabIndex = 2;
            this.viewAtto.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.viewAtto_CellContentClick);
            // 
            // Selection
            // 
            this.Selection.DataPropertyName = "Carica";
            this.Selection.FalseValue = "False";
            this.Selection.FillWeight = 16F;
            this.Selection.HeaderText = "Carica";
            this.Selection.MinimumWidth = 15;
            this.Selection.Name = "Selection";
            this.Selection.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Selection.ToolTipText = "Seleziona per il caricamento in mappa";
            // 
            // Ente
            // 
            this.Ente.DataPropertyName = "IdEnte";
            this.Ente.FillWeight = 22.39886F;
            this.Ente.HeaderText = "Ente";
            this.Ente.Name = "Ente";
            this.Ente.ReadOnly = true;
            // 
            // NumeroAtto
            // 
            this.NumeroAtto.DataPropertyName = "Numero";
            this.NumeroAtto.FillWeight = 29.86515F;
            this.NumeroAtto.HeaderText = "Numero Atto";
            this.NumeroAtto.Name = "NumeroAtto";
            this.NumeroAtto.ReadOnly = true;
            // 
            // Anno
            // 
            this.Anno.DataPropertyName = "Anno";
            this.Anno.FillWeight = 22.39886F;
            this.Anno.HeaderText = "Anno";
            this.Anno.Name = "Anno";
            this.Anno.ReadOnly = true;
            // 
            // Stato
            // 
            this.Stato.DataPropertyName = "Stato";
            this.Stato.FillWeight = 29.86515F;
            this.Stato.HeaderText = "Stato";
            this.Stato.Name = "Stato";
            this.Stato.ReadOnly = true;
            // 
            // Macrotipo
            // 
            this.Macrotipo.DataPropertyName = "Macrotipo";
            this.Macrotipo.FillWeight = 60F;
            this.Macrotipo.HeaderText = "Macrotipo";
            this.Macrotipo.Name = "Macrotipo";
            this.Macrotipo.ReadOnly = true;
            // 
            // Tipo
            // 
            this.Tipo.DataPropertyName = "Tipo";
            this.Tipo.FillWeight = 60F;
            this.Tipo.HeaderText = "Tipo";
            this.Tipo.Name = "Tipo";
            this.Tipo.ReadOnly = true;
            // 
            // Data
            // 
            this.Data.DataPropertyName = "Data";
            this.Data.FillWeight = 37.33143F;
            this.Data.HeaderText = "Data";
            this.Data.Name = "Data";
            this.Data.ReadOnly = true;
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(461, 15);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(28, 13);
            this.label6.TabIndex = 26;
            this.label6.Text = "Tipo";
            // 
            // tipiCmb
            // 
            this.tipiCmb.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.tipiCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tipiCmb.DropDownWidth = 180;
            this.tipiCmb.FormattingEnabled = true;
            this.tipiCmb.Location = new System.Drawing.Point(493, 12);
            this.tipiCmb.Name = "tipiCmb";
            this.tipiCmb.Size = new System.Drawing.Size(117, 21);
            this.tipiCmb.TabIndex = 27;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "Numero";
            this.dataGridViewTextBoxColumn1.FillWeight = 40F;
            this.dataGridViewTextBoxColumn1.HeaderText = "Numero Atto";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 94;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "Tipo";
            this.dataGridViewTextBoxColumn2.FillWeight = 40F;
            this.dataGridViewTextBoxColumn2.HeaderText = "Tipo";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 235;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.DataPropertyName = "Macrotipo";
            this.dataGridViewTextBoxColumn3.FillWeight = 70F;
            this.dataGridViewTextBoxColumn3.HeaderText = "Macrotipo";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 165;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.DataPropertyName = "Stato";
            this.dataGridViewTextBoxColumn4.FillWeight = 40F;
            this.dataGridViewTextBoxColumn4.HeaderText = "Stato";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Width = 94;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.DataPropertyName = "IdEnte";
            this.dataGridViewTextBoxColumn5.FillWeight = 30F;
            this.dataGridViewTextBoxColumn5.HeaderText = "Ente";
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            this.dataGridViewTextBoxColumn5.Width = 70;
            // 
            // dataGridViewTextBoxColumn6
            // 
            this.dataGridViewTextBoxColumn6.DataPropertyName = "Anno";
            this.dataGridViewTextBoxColumn6.FillWeight = 30F;
            this.dataGridViewTextBoxColumn6.HeaderText = "Anno";
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.ReadOnly = true;
            this.dataGridViewTextBoxColumn6.Width = 70;
            // 
            // dataGridViewTextBoxColumn7
            // 
            this.dataGridViewTextBoxColumn7.DataPropertyName = "Data";
            this.dataGridViewTextBoxColumn7.FillWeight = 50F;
            this.dataGridViewTextBoxColumn7.HeaderText = "Data";
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.ReadOnly = true;
            this.dataGridViewTextBoxColumn7.Width = 117;
            // 
            // frmRicercaAtti
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(898, 241);
            this.Controls.Add(this.tipiCmb);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.gridContainer);
            this.Controls.Add(this.dataToBox);
            this.Controls.Add(this.dataFromBox);
            this.Controls.Add(this.cercaBtn);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.macrotipoCmb);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.statoCmb);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.enteCmb);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(904, 264);
            this.Name = "frmRicercaAtti";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ricerca Atti ACI";
            this.gridContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.viewAtto)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox macrotipoCmb;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox statoCmb;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox enteCmb;
        private System.Windows.Forms.Button cercaBtn;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker dataFromBox;
        private System.Windows.Forms.DateTimePicker dataToBox;
        private System.Windows.Forms.Panel gridContainer;
        private System.Windows.Forms.Button caricaBtn;
        private System.Windows.Forms.Button relazioniBtn;
        private System.Windows.Forms.DataGridView viewAtto;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox tipiCmb;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Selection;
        private System.Windows.Forms.DataGridViewTextBoxColumn Ente;
        private System.Windows.Forms.DataGridViewTextBoxColumn NumeroAtto;
        private System.Windows.Forms.DataGridViewTextBoxColumn Anno;
        private System.Windows.Forms.DataGridViewTextBoxColumn Stato;
        private System.Windows.Forms.DataGridViewTextBoxColumn Macrotipo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Tipo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Data;
    }
}
