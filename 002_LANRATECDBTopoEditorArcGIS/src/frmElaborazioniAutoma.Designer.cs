namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmElaborazioniAutoma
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.controlliAutomaGrd = new System.Windows.Forms.DataGridView();
            this.esitoClm = new System.Windows.Forms.DataGridViewImageColumn();
            this.descrizioneClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.infoAreaTxt = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.avviaBtn = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.avanzamentoControlliPrb = new System.Windows.Forms.ProgressBar();
            this.chkSkipPre = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.controlliAutomaGrd)).BeginInit();
            this.SuspendLayout();
            // 
            // controlliAutomaGrd
            // 
            this.controlliAutomaGrd.AllowUserToAddRows = false;
            this.controlliAutomaGrd.AllowUserToDeleteRows = false;
            this.controlliAutomaGrd.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.controlliAutomaGrd.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.controlliAutomaGrd.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.controlliAutomaGrd.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.esitoClm,
            this.descrizioneClm});
            this.controlliAutomaGrd.Location = new System.Drawing.Point(13, 31);
            this.controlliAutomaGrd.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.controlliAutomaGrd.MultiSelect = false;
            this.controlliAutomaGrd.Name = "controlliAutomaGrd";
            this.controlliAutomaGrd.ReadOnly = true;
            this.controlliAutomaGrd.RowHeadersVisible = false;
            this.controlliAutomaGrd.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.controlliAutomaGrd.Size = new System.Drawing.Size(472, 197);
            this.controlliAutomaGrd.TabIndex = 0;
            this.controlliAutomaGrd.SelectionChanged += new System.EventHandler(this.controlliAutomaGrd_SelectionChanged);
            // 
            // esitoClm
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.esitoClm.DefaultCellStyle = dataGridViewCellStyle1;
            this.esitoClm.FillWeight = 40.60914F;
            this.esitoClm.HeaderText = "Esito";
            this.esitoClm.Name = "esitoClm";
            this.esitoClm.ReadOnly = true;
            // 
            // descrizioneClm
            // 
            this.descrizioneClm.DataPropertyName = "Descrizione";
            this.descrizioneClm.FillWeight = 159.3909F;
            this.descrizioneClm.HeaderText = "Descrizione";
            this.descrizioneClm.Name = "descrizioneClm";
            this.descrizioneClm.ReadOnly = true;
            this.descrizioneClm.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // infoAreaTxt
            // 
            this.infoAreaTxt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.infoAreaTxt.BackColor = System.Drawing.SystemColors.Window;
            this.infoAreaTxt.Location = new System.Drawing.Point(493, 31);
            this.infoAreaTxt.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.infoAreaTxt.Name = "infoAreaTxt";
            this.infoAreaTxt.ReadOnly = true;
            this.infoAreaTxt.Size = new System.Drawing.Size(243, 197);
            this.infoAreaTxt.TabIndex = 4;
            this.infoAreaTxt.Text = "";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 7);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(138, 17);
            this.label1.TabIndex = 5;
            this.label1.Text = "Elaborazioni Automa";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(489, 7);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(194, 17);
            this.label2.TabIndex = 6;
            this.label2.Text = "Informazioni sull'elaborazione";
            // 
            // avviaBtn
            // 
            this.avviaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.avviaBtn.Location = new System.Drawing.Point(491, 234);
            this.avviaBtn.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.avviaBtn.Name = "avviaBtn";
            this.avviaBtn.Size = new System.Drawing.Size(140, 33);
            this.avviaBtn.TabIndex = 7;
            this.avviaBtn.Text = "Avvia elaborazioni";
            this.avviaBtn.UseVisualStyleBackColor = true;
            this.avviaBtn.Click += new System.EventHandler(this.avviaBtn_Click);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "Descrizione";
            this.dataGridViewTextBoxColumn1.FillWeight = 159.3909F;
            this.dataGridViewTextBoxColumn1.HeaderText = "Descrizione";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn1.Width = 200;
            // 
            // avanzamentoControlliPrb
            // 
            this.avanzamentoControlliPrb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.avanzamentoControlliPrb.Location = new System.Drawing.Point(13, 235);
            this.avanzamentoControlliPrb.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.avanzamentoControlliPrb.Name = "avanzamentoControlliPrb";
            this.avanzamentoControlliPrb.Size = new System.Drawing.Size(472, 28);
            this.avanzamentoControlliPrb.TabIndex = 8;
            // 
            // chkSkipPre
            // 
            this.chkSkipPre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkSkipPre.AutoSize = true;
            this.chkSkipPre.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSkipPre.Location = new System.Drawing.Point(640, 243);
            this.chkSkipPre.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.chkSkipPre.Name = "chkSkipPre";
            this.chkSkipPre.Size = new System.Drawing.Size(106, 19);
            this.chkSkipPre.TabIndex = 9;
            this.chkSkipPre.Text = "Salta pre-elab";
            this.chkSkipPre.UseVisualStyleBackColor = true;
            // 
            // timer1
            // 
            this.timer1.Interval = 30;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // frmElaborazioniAutoma
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(752, 273);
            this.Controls.Add(this.chkSkipPre);
            this.Controls.Add(this.avanzamentoControlliPrb);
            this.Controls.Add(this.avviaBtn);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.infoAreaTxt);
            this.Controls.Add(this.controlliAutomaGrd);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(767, 310);
            this.Name = "frmElaborazioniAutoma";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Elaborazioni Automa";
            ((System.ComponentModel.ISupportInitialize)(this.controlliAutomaGrd)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView controlliAutomaGrd;
        private System.Windows.Forms.RichTextBox infoAreaTxt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewImageColumn esitoClm;
        private System.Windows.Forms.DataGridViewTextBoxColumn descrizioneClm;
        private System.Windows.Forms.Button avviaBtn;
        private System.Windows.Forms.ProgressBar avanzamentoControlliPrb;
        private System.Windows.Forms.CheckBox chkSkipPre;
        private System.Windows.Forms.Timer timer1;
    }
}
