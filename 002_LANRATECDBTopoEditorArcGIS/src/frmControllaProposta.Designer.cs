namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmControllaProposta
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.elencoControlli = new System.Windows.Forms.DataGridView();
            this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.descrizioneColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.numeroControlli = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eseguiRegolaClm = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.NumErrori = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.controllaBtn = new System.Windows.Forms.Button();
            this.infoAreaTxt = new System.Windows.Forms.RichTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.stopControlliBtn = new System.Windows.Forms.Button();
            this.cmdSelezionaClassi = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.lblNumeroClassiSelezionate = new System.Windows.Forms.Label();
            this.lblListaClassiSelezionate = new System.Windows.Forms.Label();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.avanzamentoControlliPrb = new LANRATEC.DBTopo.EditorArcGIS.Custom.ProgressBarSample.CustomProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).BeginInit();
            this.SuspendLayout();
            // 
            // elencoControlli
            // 
            this.elencoControlli.AllowUserToAddRows = false;
            this.elencoControlli.AllowUserToDeleteRows = false;
            this.elencoControlli.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.elencoControlli.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.elencoControlli.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.elencoControlli.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.imageColumn,
            this.descrizioneColumn,
            this.numeroControlli,
            this.eseguiRegolaClm,
            this.NumErrori});
            this.elencoControlli.Location = new System.Drawing.Point(16, 75);
            this.elencoControlli.Margin = new System.Windows.Forms.Padding(4);
            this.elencoControlli.MultiSelect = false;
            this.elencoControlli.Name = "elencoControlli";
            this.elencoControlli.RowHeadersVisible = false;
            this.elencoControlli.RowTemplate.Height = 24;
            this.elencoControlli.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.elencoControlli.Size = new System.Drawing.Size(553, 305);
            this.elencoControlli.TabIndex = 0;
            this.elencoControlli.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.elencoControlli_CellContentClick);
            this.elencoControlli.SelectionChanged += new System.EventHandler(this.elencoControlli_SelectionChanged);
            // 
            // imageColumn
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.imageColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.imageColumn.FillWeight = 31.62307F;
            this.imageColumn.HeaderText = "Esito";
            this.imageColumn.Name = "imageColumn";
            this.imageColumn.ReadOnly = true;
            // 
            // descrizioneColumn
            // 
            this.descrizioneColumn.DataPropertyName = "Descrizione";
            this.descrizioneColumn.FillWeight = 124.056F;
            this.descrizioneColumn.HeaderText = "Descrizione controllo";
            this.descrizioneColumn.Name = "descrizioneColumn";
            this.descrizioneColumn.ReadOnly = true;
            this.descrizioneColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // numeroControlli
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.numeroControlli.DefaultCellStyle = dataGridViewCellStyle2;
            this.numeroControlli.FillWeight = 29.45767F;
            this.numeroControlli.HeaderText = "Controlli";
            this.numeroControlli.Name = "numeroControlli";
            this.numeroControlli.ReadOnly = true;
            this.numeroControlli.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // eseguiRegolaClm
            // 
            this.eseguiRegolaClm.DataPropertyName = "EseguiRegola";
            this.eseguiRegolaClm.FillWeight = 25.91901F;
            this.eseguiRegolaClm.HeaderText = "Esegui";
            this.eseguiRegolaClm.MinimumWidth = 10;
            this.eseguiRegolaClm.Name = "eseguiRegolaClm";
            // 
            // NumErrori
            // 
            this.NumErrori.FillWeight = 44.24651F;
            this.NumErrori.HeaderText = "Segnalazioni";
            this.NumErrori.Name = "NumErrori";
            this.NumErrori.ReadOnly = true;
            this.NumErrori.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 52);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(170, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Lista controlli da eseguire";
            // 
            // controllaBtn
            // 
            this.controllaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.controllaBtn.Location = new System.Drawing.Point(598, 393);
            this.controllaBtn.Margin = new System.Windows.Forms.Padding(4);
            this.controllaBtn.Name = "controllaBtn";
            this.controllaBtn.Size = new System.Drawing.Size(116, 28);
            this.controllaBtn.TabIndex = 2;
            this.controllaBtn.Text = "Esegui controlli";
            this.controllaBtn.UseVisualStyleBackColor = true;
            this.controllaBtn.Click += new System.EventHandler(this.controllaBtn_Click);
            // 
            // infoAreaTxt
            // 
            this.infoAreaTxt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.infoAreaTxt.BackColor = System.Drawing.SystemColors.Window;
            this.infoAreaTxt.Location = new System.Drawing.Point(599, 75);
            this.infoAreaTxt.Margin = new System.Windows.Forms.Padding(4);
            this.infoAreaTxt.Name = "infoAreaTxt";
            this.infoAreaTxt.ReadOnly = true;
            this.infoAreaTxt.Size = new System.Drawing.Size(272, 304);
            this.infoAreaTxt.TabIndex = 3;
            this.infoAreaTxt.Text = "";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(595, 52);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(164, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Informazioni sul controllo";
            // 
            // stopControlliBtn
            // 
            this.stopControlliBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.stopControlliBtn.Location = new System.Drawing.Point(754, 393);
            this.stopControlliBtn.Margin = new System.Windows.Forms.Padding(4);
            this.stopControlliBtn.Name = "stopControlliBtn";
            this.stopControlliBtn.Size = new System.Drawing.Size(117, 28);
            this.stopControlliBtn.TabIndex = 6;
            this.stopControlliBtn.Text = "Ferma controlli";
            this.stopControlliBtn.UseVisualStyleBackColor = true;
            this.stopControlliBtn.Click += new System.EventHandler(this.stopControlliBtn_Click);
            // 
            // cmdSelezionaClassi
            // 
            this.cmdSelezionaClassi.Location = new System.Drawing.Point(16, 15);
            this.cmdSelezionaClassi.Margin = new System.Windows.Forms.Padding(4);
            this.cmdSelezionaClassi.Name = "cmdSelezionaClassi";
            this.cmdSelezionaClassi.Size = new System.Drawing.Size(131, 28);
            this.cmdSelezionaClassi.TabIndex = 8;
            this.cmdSelezionaClassi.Text = "Seleziona classi";
            this.cmdSelezionaClassi.UseVisualStyleBackColor = true;
            this.cmdSelezionaClassi.Click += new System.EventHandler(this.cmdSelezionaClassi_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(167, 21);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(121, 17);
            this.label3.TabIndex = 9;
            this.label3.Text = "Classi selezionate";
            // 
            // lblNumeroClassiSelezionate
            // 
            this.lblNumeroClassiSelezionate.AutoSize = true;
            this.lblNumeroClassiSelezionate.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNumeroClassiSelezionate.Location = new System.Drawing.Point(297, 21);
            this.lblNumeroClassiSelezionate.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNumeroClassiSelezionate.Name = "lblNumeroClassiSelezionate";
            this.lblNumeroClassiSelezionate.Size = new System.Drawing.Size(72, 17);
            this.lblNumeroClassiSelezionate.TabIndex = 10;
            this.lblNumeroClassiSelezionate.Text = "110/110:";
            this.lblNumeroClassiSelezionate.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblListaClassiSelezionate
            // 
            this.lblListaClassiSelezionate.AutoSize = true;
            this.lblListaClassiSelezionate.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblListaClassiSelezionate.Location = new System.Drawing.Point(373, 21);
            this.lblListaClassiSelezionate.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblListaClassiSelezionate.Name = "lblListaClassiSelezionate";
            this.lblListaClassiSelezionate.Size = new System.Drawing.Size(95, 17);
            this.lblListaClassiSelezionate.TabIndex = 11;
            this.lblListaClassiSelezionate.Text = "<Lista Classi>";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "Descrizione";
            this.dataGridViewTextBoxColumn1.FillWeight = 91.95627F;
            this.dataGridViewTextBoxColumn1.HeaderText = "Descrizione controllo";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn1.Width = 200;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "NumeroControlli";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewTextBoxColumn2.FillWeight = 20F;
            this.dataGridViewTextBoxColumn2.HeaderText = "Errori";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn2.Width = 40;
            // 
            // dataGridViewTextBoxColumn3
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dataGridViewTextBoxColumn3.DefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridViewTextBoxColumn3.FillWeight = 30.30225F;
            this.dataGridViewTextBoxColumn3.HeaderText = "Segnalazioni";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn3.Width = 72;
            // 
            // avanzamentoControlliPrb
            // 
            this.avanzamentoControlliPrb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.avanzamentoControlliPrb.CustomText = "";
            this.avanzamentoControlliPrb.DisplayStyle = Custom.ProgressBarSample.ProgressBarDisplayText.CustomText;
            this.avanzamentoControlliPrb.Location = new System.Drawing.Point(16, 393);
            this.avanzamentoControlliPrb.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.avanzamentoControlliPrb.Name = "avanzamentoControlliPrb";
            this.avanzamentoControlliPrb.Size = new System.Drawing.Size(553, 28);
            this.avanzamentoControlliPrb.Step = 1;
            this.avanzamentoControlliPrb.TabIndex = 7;
            // 
            // frmControllaProposta
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(888, 434);
            this.Controls.Add(this.lblListaClassiSelezionate);
            this.Controls.Add(this.lblNumeroClassiSelezionate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmdSelezionaClassi);
            this.Controls.Add(this.avanzamentoControlliPrb);
            this.Controls.Add(this.stopControlliBtn);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.infoAreaTxt);
            this.Controls.Add(this.controllaBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.elencoControlli);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(906, 413);
            this.Name = "frmControllaProposta";
            this.ShowInTaskbar = false;
            this.Text = "Controlli di validità Classi";
            ((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button controllaBtn;
        private System.Windows.Forms.DataGridView elencoControlli;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.RichTextBox infoAreaTxt;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.Button stopControlliBtn;
        private Custom.ProgressBarSample.CustomProgressBar avanzamentoControlliPrb;
        private System.Windows.Forms.Button cmdSelezionaClassi;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblNumeroClassiSelezionate;
        private System.Windows.Forms.DataGridViewImageColumn imageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descrizioneColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn numeroControlli;
        private System.Windows.Forms.DataGridViewCheckBoxColumn eseguiRegolaClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn NumErrori;
        private System.Windows.Forms.Label lblListaClassiSelezionate;
    }
}
