namespace LANRATEC.DBTopo.EditorArcGIS
{
	partial class frmElaborazioneResaGrafica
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
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.avanzamentoControlliPrb = new System.Windows.Forms.ProgressBar();
			this.avviaBtn = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.infoAreaTxt = new System.Windows.Forms.RichTextBox();
			this.controlliAutomaGrd = new System.Windows.Forms.DataGridView();
			this.esitoClm = new System.Windows.Forms.DataGridViewImageColumn();
			this.descrizioneClm = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.timerProgressBar = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.controlliAutomaGrd)).BeginInit();
			this.SuspendLayout();
			// 
			// avanzamentoControlliPrb
			// 
			this.avanzamentoControlliPrb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.avanzamentoControlliPrb.Location = new System.Drawing.Point(7, 230);
			this.avanzamentoControlliPrb.Margin = new System.Windows.Forms.Padding(4);
			this.avanzamentoControlliPrb.Name = "avanzamentoControlliPrb";
			this.avanzamentoControlliPrb.Size = new System.Drawing.Size(472, 28);
			this.avanzamentoControlliPrb.TabIndex = 13;
			// 
			// avviaBtn
			// 
			this.avviaBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.avviaBtn.Location = new System.Drawing.Point(485, 229);
			this.avviaBtn.Margin = new System.Windows.Forms.Padding(4);
			this.avviaBtn.Name = "avviaBtn";
			this.avviaBtn.Size = new System.Drawing.Size(140, 33);
			this.avviaBtn.TabIndex = 12;
			this.avviaBtn.Text = "Avvia elaborazioni";
			this.avviaBtn.UseVisualStyleBackColor = true;
			this.avviaBtn.Click += new System.EventHandler(this.OnAvviaBtnClickHandler);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 2);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(173, 17);
			this.label1.TabIndex = 11;
			this.label1.Text = "Elaborazioni Resa Grafica";
			// 
			// infoAreaTxt
			// 
			this.infoAreaTxt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.infoAreaTxt.BackColor = System.Drawing.SystemColors.Window;
			this.infoAreaTxt.Location = new System.Drawing.Point(487, 26);
			this.infoAreaTxt.Margin = new System.Windows.Forms.Padding(4);
			this.infoAreaTxt.Name = "infoAreaTxt";
			this.infoAreaTxt.ReadOnly = true;
			this.infoAreaTxt.Size = new System.Drawing.Size(258, 197);
			this.infoAreaTxt.TabIndex = 10;
			this.infoAreaTxt.Text = "";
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
			this.controlliAutomaGrd.Location = new System.Drawing.Point(7, 26);
			this.controlliAutomaGrd.Margin = new System.Windows.Forms.Padding(4);
			this.controlliAutomaGrd.MultiSelect = false;
			this.controlliAutomaGrd.Name = "controlliAutomaGrd";
			this.controlliAutomaGrd.ReadOnly = true;
			this.controlliAutomaGrd.RowHeadersVisible = false;
			this.controlliAutomaGrd.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.controlliAutomaGrd.Size = new System.Drawing.Size(472, 197);
			this.controlliAutomaGrd.TabIndex = 9;
			this.controlliAutomaGrd.SelectionChanged += new System.EventHandler(this.OnControlliAutomaGrdSelectionChangedHandler);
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
			// timerProgressBar
			// 
			this.timerProgressBar.Interval = 30;
			this.timerProgressBar.Tick += new System.EventHandler(this.OnTimerProgressBarTickHandler);
			// 
			// frmElaborazioneResaGrafica
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(749, 265);
			this.Controls.Add(this.avanzamentoControlliPrb);
			this.Controls.Add(this.avviaBtn);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.infoAreaTxt);
			this.Controls.Add(this.controlliAutomaGrd);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(767, 310);
			this.Name = "frmElaborazioneResaGrafica";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Elaborazione Resa Grafica";
			((System.ComponentModel.ISupportInitialize)(this.controlliAutomaGrd)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ProgressBar avanzamentoControlliPrb;
		private System.Windows.Forms.Button avviaBtn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RichTextBox infoAreaTxt;
		private System.Windows.Forms.DataGridView controlliAutomaGrd;
		private System.Windows.Forms.DataGridViewImageColumn esitoClm;
		private System.Windows.Forms.DataGridViewTextBoxColumn descrizioneClm;
		private System.Windows.Forms.Timer timerProgressBar;
	}
}
