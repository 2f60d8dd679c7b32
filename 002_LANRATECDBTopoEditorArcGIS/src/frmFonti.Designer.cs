namespace LANRATEC.DBTopo.EditorArcGIS
{
	public partial class frmFonti : global::System.Windows.Forms.Form
	{
		private global::System.ComponentModel.IContainer components = null;
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.grdFonti = new global::System.Windows.Forms.DataGridView();
			this.cmdAssocia = new global::System.Windows.Forms.Button();
			this.cmdAnnulla = new global::System.Windows.Forms.Button();
			this.txtTipoFonte = new global::System.Windows.Forms.TextBox();
			this.groupBox1 = new global::System.Windows.Forms.GroupBox();
			this.txtContenuto = new global::System.Windows.Forms.TextBox();
			this.cbEnteProd = new global::System.Windows.Forms.ComboBox();
			this.cbFormato = new global::System.Windows.Forms.ComboBox();
			this.cbCategoria = new global::System.Windows.Forms.ComboBox();
			this.label6 = new global::System.Windows.Forms.Label();
			this.label5 = new global::System.Windows.Forms.Label();
			this.label4 = new global::System.Windows.Forms.Label();
			this.label3 = new global::System.Windows.Forms.Label();
			this.label2 = new global::System.Windows.Forms.Label();
			this.cbProdotto = new global::System.Windows.Forms.ComboBox();
			this.label1 = new global::System.Windows.Forms.Label();
			this.dataGridViewTextBoxColumn1 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn4 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn5 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn6 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn7 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn8 = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.OIR = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ID_FONTE = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.TIPO_FONTE = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.CATEGORIA = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.FORMATO = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ENTE = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.PRODOTTO = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			this.CONTENUTO = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
			((global::System.ComponentModel.ISupportInitialize)(this.grdFonti)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			this.grdFonti.AllowUserToAddRows = false;
			this.grdFonti.AllowUserToDeleteRows = false;
			this.grdFonti.AllowUserToOrderColumns = true;
			this.grdFonti.Anchor = ( ((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
				| global::System.Windows.Forms.AnchorStyles.Left) 
				| global::System.Windows.Forms.AnchorStyles.Right);
			this.grdFonti.ColumnHeadersHeightSizeMode = global::System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grdFonti.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.OIR,
			this.ID_FONTE,
			this.TIPO_FONTE,
			this.CATEGORIA,
			this.FORMATO,
			this.ENTE,
			this.PRODOTTO,
			this.CONTENUTO});
			this.grdFonti.Location = new global::System.Drawing.Point(16, 101);
			this.grdFonti.Margin = new global::System.Windows.Forms.Padding(4);
			this.grdFonti.MultiSelect = false;
			this.grdFonti.Name = "grdFonti";
			this.grdFonti.ReadOnly = true;
			this.grdFonti.RowHeadersVisible = false;
			this.grdFonti.SelectionMode = global::System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.grdFonti.Size = new global::System.Drawing.Size(1000, 278);
			this.grdFonti.TabIndex = 0;
			this.grdFonti.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_ColumnHeaderMouseClick);
			this.cmdAssocia.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right);
			this.cmdAssocia.Location = new global::System.Drawing.Point(805, 387);
			this.cmdAssocia.Margin = new global::System.Windows.Forms.Padding(4);
			this.cmdAssocia.Name = "cmdAssocia";
			this.cmdAssocia.Size = new global::System.Drawing.Size(100, 28);
			this.cmdAssocia.TabIndex = 2;
			this.cmdAssocia.Text = "Associa";
			this.cmdAssocia.UseVisualStyleBackColor = true;
			this.cmdAssocia.Click += new System.EventHandler(this.cmdAssocia_Click);
			this.cmdAnnulla.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right);
			this.cmdAnnulla.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.cmdAnnulla.Location = new global::System.Drawing.Point(916, 387);
			this.cmdAnnulla.Margin = new global::System.Windows.Forms.Padding(4);
			this.cmdAnnulla.Name = "cmdAnnulla";
			this.cmdAnnulla.Size = new global::System.Drawing.Size(100, 28);
			this.cmdAnnulla.TabIndex = 3;
			this.cmdAnnulla.Text = "Annulla";
			this.cmdAnnulla.UseVisualStyleBackColor = true;
			this.cmdAnnulla.Click += new System.EventHandler(this.cmdAnnulla_Click);
			this.txtTipoFonte.Location = new global::System.Drawing.Point(8, 39);
			this.txtTipoFonte.Margin = new global::System.Windows.Forms.Padding(4);
			this.txtTipoFonte.Name = "txtTipoFonte";
			this.txtTipoFonte.Size = new global::System.Drawing.Size(147, 22);
			this.txtTipoFonte.TabIndex = 0;
			this.txtTipoFonte.TextChanged += new System.EventHandler(this.textChanged);
			this.groupBox1.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left) 
				| global::System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.cbProdotto);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.txtContenuto);
			this.groupBox1.Controls.Add(this.txtTipoFonte);
			this.groupBox1.Controls.Add(this.cbEnteProd);
			this.groupBox1.Controls.Add(this.cbFormato);
			this.groupBox1.Controls.Add(this.cbCategoria);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Location = new global::System.Drawing.Point(10, 13);
			this.groupBox1.Margin = new global::System.Windows.Forms.Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new global::System.Windows.Forms.Padding(4);
			this.groupBox1.Size = new global::System.Drawing.Size(1014, 80);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Ricerca";
			this.txtContenuto.Location = new global::System.Drawing.Point(832, 39);
			this.txtContenuto.Margin = new global::System.Windows.Forms.Padding(4);
			this.txtContenuto.Name = "txtContenuto";
			this.txtContenuto.Size = new global::System.Drawing.Size(172, 22);
			this.txtContenuto.TabIndex = 5;
			this.txtContenuto.TextChanged += new System.EventHandler(this.textChanged);
			this.cbEnteProd.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEnteProd.FormattingEnabled = true;
			this.cbEnteProd.Location = new global::System.Drawing.Point(501, 37);
			this.cbEnteProd.Margin = new global::System.Windows.Forms.Padding(4);
			this.cbEnteProd.Name = "cbEnteProd";
			this.cbEnteProd.Size = new global::System.Drawing.Size(157, 24);
			this.cbEnteProd.TabIndex = 3;
			this.cbEnteProd.SelectedIndexChanged += new System.EventHandler(this.indexChanged);
			this.cbFormato.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFormato.FormattingEnabled = true;
			this.cbFormato.Location = new global::System.Drawing.Point(343, 37);
			this.cbFormato.Margin = new global::System.Windows.Forms.Padding(4);
			this.cbFormato.Name = "cbFormato";
			this.cbFormato.Size = new global::System.Drawing.Size(150, 24);
			this.cbFormato.TabIndex = 2;
			this.cbFormato.SelectedIndexChanged += new System.EventHandler(this.indexChanged);
			this.cbCategoria.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCategoria.FormattingEnabled = true;
			this.cbCategoria.Location = new global::System.Drawing.Point(163, 37);
			this.cbCategoria.Margin = new global::System.Windows.Forms.Padding(4);
			this.cbCategoria.Name = "cbCategoria";
			this.cbCategoria.Size = new global::System.Drawing.Size(172, 24);
			this.cbCategoria.TabIndex = 1;
			this.cbCategoria.SelectedIndexChanged += new System.EventHandler(this.indexChanged);
			this.label6.AutoSize = true;
			this.label6.Location = new global::System.Drawing.Point(497, 18);
			this.label6.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label6.Name = "label6";
			this.label6.Size = new global::System.Drawing.Size(37, 17);
			this.label6.TabIndex = 16;
			this.label6.Text = "Ente";
			this.label5.AutoSize = true;
			this.label5.Location = new global::System.Drawing.Point(339, 18);
			this.label5.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label5.Name = "label5";
			this.label5.Size = new global::System.Drawing.Size(60, 17);
			this.label5.TabIndex = 14;
			this.label5.Text = "Formato";
			this.label4.AutoSize = true;
			this.label4.Location = new global::System.Drawing.Point(159, 18);
			this.label4.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label4.Name = "label4";
			this.label4.Size = new global::System.Drawing.Size(69, 17);
			this.label4.TabIndex = 12;
			this.label4.Text = "Categoria";
			this.label3.AutoSize = true;
			this.label3.Location = new global::System.Drawing.Point(829, 18);
			this.label3.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label3.Name = "label3";
			this.label3.Size = new global::System.Drawing.Size(73, 17);
			this.label3.TabIndex = 10;
			this.label3.Text = "Contenuto";
			this.label2.AutoSize = true;
			this.label2.Location = new global::System.Drawing.Point(4, 20);
			this.label2.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new global::System.Drawing.Size(72, 17);
			this.label2.TabIndex = 8;
			this.label2.Text = "Tipo fonte";
			this.cbProdotto.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbProdotto.FormattingEnabled = true;
			this.cbProdotto.Location = new global::System.Drawing.Point(666, 37);
			this.cbProdotto.Margin = new global::System.Windows.Forms.Padding(4);
			this.cbProdotto.Name = "cbProdotto";
			this.cbProdotto.Size = new global::System.Drawing.Size(158, 24);
			this.cbProdotto.TabIndex = 4;
			this.cbProdotto.SelectedIndexChanged += new System.EventHandler(this.indexChanged);
			this.label1.AutoSize = true;
			this.label1.Location = new global::System.Drawing.Point(662, 18);
			this.label1.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new global::System.Drawing.Size(62, 17);
			this.label1.TabIndex = 18;
			this.label1.Text = "Prodotto";
			this.dataGridViewTextBoxColumn1.DataPropertyName = "ID_FONTE";
			this.dataGridViewTextBoxColumn1.HeaderText = "ID Fonte";
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.Visible = false;
			this.dataGridViewTextBoxColumn1.Width = 90;
			this.dataGridViewTextBoxColumn2.DataPropertyName = "TIPO_FONTE";
			this.dataGridViewTextBoxColumn2.HeaderText = "Tipo Fonte";
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			this.dataGridViewTextBoxColumn2.Width = 120;
			this.dataGridViewTextBoxColumn3.DataPropertyName = "CATEGORIA";
			this.dataGridViewTextBoxColumn3.HeaderText = "Categoria";
			this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			this.dataGridViewTextBoxColumn3.ReadOnly = true;
			this.dataGridViewTextBoxColumn3.Width = 160;
			this.dataGridViewTextBoxColumn4.DataPropertyName = "FORMATO";
			this.dataGridViewTextBoxColumn4.HeaderText = "Formato";
			this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
			this.dataGridViewTextBoxColumn4.ReadOnly = true;
			this.dataGridViewTextBoxColumn4.Width = 160;
			this.dataGridViewTextBoxColumn5.DataPropertyName = "ENTE_PROD";
			this.dataGridViewTextBoxColumn5.HeaderText = "Ente";
			this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
			this.dataGridViewTextBoxColumn5.ReadOnly = true;
			this.dataGridViewTextBoxColumn5.Width = 150;
			this.dataGridViewTextBoxColumn6.DataPropertyName = "PRODOTTO";
			this.dataGridViewTextBoxColumn6.HeaderText = "Prodotto";
			this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
			this.dataGridViewTextBoxColumn6.ReadOnly = true;
			this.dataGridViewTextBoxColumn6.Width = 160;
			this.dataGridViewTextBoxColumn7.DataPropertyName = "CONTENUTO";
			this.dataGridViewTextBoxColumn7.HeaderText = "Contenuto";
			this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
			this.dataGridViewTextBoxColumn7.ReadOnly = true;
			this.dataGridViewTextBoxColumn7.Width = 300;
			this.dataGridViewTextBoxColumn8.DataPropertyName = "CONTENUTO";
			this.dataGridViewTextBoxColumn8.HeaderText = "Contenuto";
			this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
			this.dataGridViewTextBoxColumn8.Width = 300;
			this.OIR.HeaderText = "OID";
			this.OIR.Name = "OIR";
			this.OIR.ReadOnly = true;
			this.OIR.Visible = false;
			this.ID_FONTE.DataPropertyName = "ID_FONTE";
			this.ID_FONTE.HeaderText = "ID Fonte";
			this.ID_FONTE.Name = "ID_FONTE";
			this.ID_FONTE.ReadOnly = true;
			this.ID_FONTE.Width = 90;
			this.TIPO_FONTE.DataPropertyName = "TIPO_FONTE";
			this.TIPO_FONTE.HeaderText = "Tipo Fonte";
			this.TIPO_FONTE.Name = "TIPO_FONTE";
			this.TIPO_FONTE.ReadOnly = true;
			this.TIPO_FONTE.Width = 140;
			this.CATEGORIA.DataPropertyName = "CATEGORIA";
			this.CATEGORIA.HeaderText = "Categoria";
			this.CATEGORIA.Name = "CATEGORIA";
			this.CATEGORIA.ReadOnly = true;
			this.CATEGORIA.Width = 150;
			this.FORMATO.DataPropertyName = "FORMATO";
			this.FORMATO.HeaderText = "Formato";
			this.FORMATO.Name = "FORMATO";
			this.FORMATO.ReadOnly = true;
			this.FORMATO.Width = 160;
			this.ENTE.DataPropertyName = "ENTE_PROD";
			this.ENTE.HeaderText = "Ente";
			this.ENTE.Name = "ENTE";
			this.ENTE.ReadOnly = true;
			this.ENTE.Width = 150;
			this.PRODOTTO.DataPropertyName = "PRODOTTO";
			this.PRODOTTO.HeaderText = "Prodotto";
			this.PRODOTTO.Name = "PRODOTTO";
			this.PRODOTTO.ReadOnly = true;
			this.PRODOTTO.Width = 160;
			this.CONTENUTO.DataPropertyName = "CONTENUTO";
			this.CONTENUTO.HeaderText = "Contenuto";
			this.CONTENUTO.Name = "CONTENUTO";
			this.CONTENUTO.ReadOnly = true;
			this.CONTENUTO.Width = 300;
			this.AcceptButton = this.cmdAssocia;
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdAnnulla;
			this.ClientSize = new global::System.Drawing.Size(1029, 428);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.cmdAnnulla);
			this.Controls.Add(this.cmdAssocia);
			this.Controls.Add(this.grdFonti);
			this.Margin = new global::System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new global::System.Drawing.Size(954, 445);
			this.Name = "frmFonti";
			this.ShowInTaskbar = false;
			this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Selezionare una fonte da associare";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmFonti_FormClosing);
			((global::System.ComponentModel.ISupportInitialize)(this.grdFonti)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}
		
		private global::System.Windows.Forms.DataGridView grdFonti;
		
		private global::System.Windows.Forms.Button cmdAssocia;
		
		private global::System.Windows.Forms.Button cmdAnnulla;
		
		private global::System.Windows.Forms.TextBox txtTipoFonte;
		
		private global::System.Windows.Forms.GroupBox groupBox1;
		
		private global::System.Windows.Forms.Label label3;
		
		private global::System.Windows.Forms.TextBox txtContenuto;
		
		private global::System.Windows.Forms.Label label2;
		
		private global::System.Windows.Forms.Label label6;
		
		private global::System.Windows.Forms.ComboBox cbEnteProd;
		
		private global::System.Windows.Forms.Label label5;
		
		private global::System.Windows.Forms.ComboBox cbFormato;
		
		private global::System.Windows.Forms.Label label4;
		
		private global::System.Windows.Forms.ComboBox cbCategoria;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn OIR;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn ID_FONTE;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn TIPO_FONTE;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn CATEGORIA;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn FORMATO;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn ENTE;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn PRODOTTO;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn CONTENUTO;
		
		private global::System.Windows.Forms.ComboBox cbProdotto;
		
		private global::System.Windows.Forms.Label label1;
		
		private global::System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
	}
}
