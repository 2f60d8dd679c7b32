namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    partial class frmImportaPropostaRidotta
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmImportaPropostaRidotta));
            this.btnDownload = new System.Windows.Forms.Button();
            this.lblUrlStrati = new System.Windows.Forms.Label();
            this.txtUrlStrati = new System.Windows.Forms.TextBox();
            this.elencoControlli = new System.Windows.Forms.DataGridView();
            this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.descrizioneColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnlElaborazione = new System.Windows.Forms.Panel();
            this.lblElaborazione = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnPathStrati = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.txtNome = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).BeginInit();
            this.pnlElaborazione.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnDownload
            // 
            this.btnDownload.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.cog;
            this.btnDownload.Location = new System.Drawing.Point(581, 159);
            this.btnDownload.Margin = new System.Windows.Forms.Padding(4);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(47, 46);
            this.btnDownload.TabIndex = 5;
            this.toolTip1.SetToolTip(this.btnDownload, "Avvia download ed elaborazione");
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // lblUrlStrati
            // 
            this.lblUrlStrati.AutoSize = true;
            this.lblUrlStrati.Location = new System.Drawing.Point(16, 34);
            this.lblUrlStrati.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUrlStrati.Name = "lblUrlStrati";
            this.lblUrlStrati.Size = new System.Drawing.Size(112, 17);
            this.lblUrlStrati.TabIndex = 1;
            this.lblUrlStrati.Text = "File .Zip dei dati:";
            // 
            // txtUrlStrati
            // 
            this.txtUrlStrati.Location = new System.Drawing.Point(223, 31);
            this.txtUrlStrati.Margin = new System.Windows.Forms.Padding(4);
            this.txtUrlStrati.Name = "txtUrlStrati";
            this.txtUrlStrati.Size = new System.Drawing.Size(371, 22);
            this.txtUrlStrati.TabIndex = 1;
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
            this.elencoControlli.Location = new System.Drawing.Point(12, 34);
            this.elencoControlli.Margin = new System.Windows.Forms.Padding(4);
            this.elencoControlli.MultiSelect = false;
            this.elencoControlli.Name = "elencoControlli";
            this.elencoControlli.ReadOnly = true;
            this.elencoControlli.RowHeadersVisible = false;
            this.elencoControlli.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.elencoControlli.Size = new System.Drawing.Size(616, 202);
            this.elencoControlli.TabIndex = 7;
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
            // pnlElaborazione
            // 
            this.pnlElaborazione.Controls.Add(this.elencoControlli);
            this.pnlElaborazione.Controls.Add(this.lblElaborazione);
            this.pnlElaborazione.Controls.Add(this.progressBar1);
            this.pnlElaborazione.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlElaborazione.Location = new System.Drawing.Point(0, 0);
            this.pnlElaborazione.Margin = new System.Windows.Forms.Padding(4);
            this.pnlElaborazione.Name = "pnlElaborazione";
            this.pnlElaborazione.Size = new System.Drawing.Size(639, 250);
            this.pnlElaborazione.TabIndex = 8;
            this.pnlElaborazione.Visible = false;
            // 
            // lblElaborazione
            // 
            this.lblElaborazione.AutoSize = true;
            this.lblElaborazione.Location = new System.Drawing.Point(8, 10);
            this.lblElaborazione.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblElaborazione.Name = "lblElaborazione";
            this.lblElaborazione.Size = new System.Drawing.Size(268, 17);
            this.lblElaborazione.TabIndex = 8;
            this.lblElaborazione.Text = "Elaborazione in corso. Attendere prego...";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(276, 4);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(353, 28);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 10;
            // 
            // btnPathStrati
            // 
            this.btnPathStrati.Location = new System.Drawing.Point(597, 30);
            this.btnPathStrati.Margin = new System.Windows.Forms.Padding(4);
            this.btnPathStrati.Name = "btnPathStrati";
            this.btnPathStrati.Size = new System.Drawing.Size(32, 27);
            this.btnPathStrati.TabIndex = 2;
            this.btnPathStrati.Text = "...";
            this.btnPathStrati.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolTip1.SetToolTip(this.btnPathStrati, "Selezionare lo zip del modello a strati");
            this.btnPathStrati.UseVisualStyleBackColor = true;
            this.btnPathStrati.Click += new System.EventHandler(this.btnPathStrati_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 600;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // txtNome
            // 
            this.txtNome.Location = new System.Drawing.Point(223, 75);
            this.txtNome.Margin = new System.Windows.Forms.Padding(4);
            this.txtNome.MaxLength = 20;
            this.txtNome.Name = "txtNome";
            this.txtNome.Size = new System.Drawing.Size(371, 22);
            this.txtNome.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 79);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(123, 17);
            this.label1.TabIndex = 10;
            this.label1.Text = "Nome PdA ridotta:";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "Descrizione";
            this.dataGridViewTextBoxColumn1.HeaderText = "Descrizione controllo";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 348;
            // 
            // frmImportaPropostaRidotta
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(639, 250);
            this.Controls.Add(this.pnlElaborazione);
            this.Controls.Add(this.btnPathStrati);
            this.Controls.Add(this.txtUrlStrati);
            this.Controls.Add(this.lblUrlStrati);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtNome);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmImportaPropostaRidotta";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Importazione Proposta di Aggiornamento ridotta";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDownloadProposta_FormClosing);
            this.Load += new System.EventHandler(this.frmDownloadProposta_Load);
            ((System.ComponentModel.ISupportInitialize)(this.elencoControlli)).EndInit();
            this.pnlElaborazione.ResumeLayout(false);
            this.pnlElaborazione.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.Label lblUrlStrati;
        private System.Windows.Forms.TextBox txtUrlStrati;
        private System.Windows.Forms.DataGridView elencoControlli;
        private System.Windows.Forms.DataGridViewImageColumn imageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descrizioneColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.Panel pnlElaborazione;
        private System.Windows.Forms.Label lblElaborazione;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Button btnPathStrati;
        private System.Windows.Forms.TextBox txtNome;
        private System.Windows.Forms.Label label1;
    }
}
