namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    partial class frmNuovaProposta
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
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

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gbAllegati = new System.Windows.Forms.GroupBox();
            this.btnAllega = new System.Windows.Forms.Button();
            this.dgvAllegati = new System.Windows.Forms.DataGridView();
            this.selColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.viewColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.delColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.tsNewProposta = new ToolStripEx();
            this.tsbDrawRect = new System.Windows.Forms.ToolStripButton();
            this.tsbDrawPoly = new System.Windows.Forms.ToolStripButton();
            this.tsbRotate = new System.Windows.Forms.ToolStripButton();
            this.tsbEditVertices = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbInvia = new System.Windows.Forms.ToolStripButton();
            this.tsbAnnulla = new System.Windows.Forms.ToolStripButton();
            this.cbSezione = new System.Windows.Forms.CheckBox();
            this.cbTipoRichiesta = new System.Windows.Forms.ComboBox();
            this.lblTipo = new System.Windows.Forms.Label();
            this.txtNote = new System.Windows.Forms.TextBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.txtDescrizione = new System.Windows.Forms.TextBox();
            this.lblDescrizione = new System.Windows.Forms.Label();
            this.txtNome = new System.Windows.Forms.TextBox();
            this.lblNome = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gbAllegati.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAllegati)).BeginInit();
            this.pnlInfo.SuspendLayout();
            this.tsNewProposta.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbAllegati
            // 
            this.gbAllegati.Controls.Add(this.btnAllega);
            this.gbAllegati.Controls.Add(this.dgvAllegati);
            this.gbAllegati.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbAllegati.Location = new System.Drawing.Point(0, 202);
            this.gbAllegati.Margin = new System.Windows.Forms.Padding(4);
            this.gbAllegati.Name = "gbAllegati";
            this.gbAllegati.Padding = new System.Windows.Forms.Padding(4);
            this.gbAllegati.Size = new System.Drawing.Size(597, 217);
            this.gbAllegati.TabIndex = 0;
            this.gbAllegati.TabStop = false;
            this.gbAllegati.Text = "Allegati";
            // 
            // btnAllega
            // 
            this.btnAllega.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAllega.Image = Properties.Resources.attach;
            this.btnAllega.Location = new System.Drawing.Point(549, 23);
            this.btnAllega.Margin = new System.Windows.Forms.Padding(4);
            this.btnAllega.Name = "btnAllega";
            this.btnAllega.Size = new System.Drawing.Size(32, 28);
            this.btnAllega.TabIndex = 1;
            this.toolTip1.SetToolTip(this.btnAllega, "Seleziona un file da associare alla proposta di aggiornamento");
            this.btnAllega.UseVisualStyleBackColor = true;
            this.btnAllega.Click += new System.EventHandler(this.btnAllega_Click);
            // 
            // dgvAllegati
            // 
            this.dgvAllegati.AllowUserToAddRows = false;
            this.dgvAllegati.AllowUserToDeleteRows = false;
            this.dgvAllegati.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvAllegati.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAllegati.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.selColumn,
            this.nameColumn,
            this.pathColumn,
            this.viewColumn,
            this.delColumn});
            this.dgvAllegati.Location = new System.Drawing.Point(16, 23);
            this.dgvAllegati.Margin = new System.Windows.Forms.Padding(4);
            this.dgvAllegati.Name = "dgvAllegati";
            this.dgvAllegati.RowHeadersVisible = false;
            this.dgvAllegati.Size = new System.Drawing.Size(525, 186);
            this.dgvAllegati.TabIndex = 0;
            this.dgvAllegati.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAllegati_CellClick);
            // 
            // selColumn
            // 
            this.selColumn.FillWeight = 20F;
            this.selColumn.HeaderText = "";
            this.selColumn.MinimumWidth = 20;
            this.selColumn.Name = "selColumn";
            this.selColumn.Visible = false;
            this.selColumn.Width = 20;
            // 
            // nameColumn
            // 
            this.nameColumn.HeaderText = "Nome";
            this.nameColumn.Name = "nameColumn";
            // 
            // pathColumn
            // 
            this.pathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.pathColumn.HeaderText = "Percorso";
            this.pathColumn.Name = "pathColumn";
            // 
            // viewColumn
            // 
            this.viewColumn.FillWeight = 20F;
            this.viewColumn.HeaderText = "";
            this.viewColumn.Image = Properties.Resources.magnifier;
            this.viewColumn.MinimumWidth = 20;
            this.viewColumn.Name = "viewColumn";
            this.viewColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.viewColumn.ToolTipText = "Visualizza il file";
            this.viewColumn.Width = 20;
            // 
            // delColumn
            // 
            this.delColumn.FillWeight = 20F;
            this.delColumn.HeaderText = "";
            this.delColumn.Image = Properties.Resources.cross;
            this.delColumn.MinimumWidth = 20;
            this.delColumn.Name = "delColumn";
            this.delColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.delColumn.ToolTipText = "Cancella il file";
            this.delColumn.Width = 20;
            // 
            // pnlInfo
            // 
            this.pnlInfo.Controls.Add(this.tsNewProposta);
            this.pnlInfo.Controls.Add(this.cbSezione);
            this.pnlInfo.Controls.Add(this.cbTipoRichiesta);
            this.pnlInfo.Controls.Add(this.lblTipo);
            this.pnlInfo.Controls.Add(this.txtNote);
            this.pnlInfo.Controls.Add(this.lblNote);
            this.pnlInfo.Controls.Add(this.txtDescrizione);
            this.pnlInfo.Controls.Add(this.lblDescrizione);
            this.pnlInfo.Controls.Add(this.txtNome);
            this.pnlInfo.Controls.Add(this.lblNome);
            this.pnlInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlInfo.Margin = new System.Windows.Forms.Padding(4);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(597, 202);
            this.pnlInfo.TabIndex = 4;
            // 
            // tsNewProposta
            // 
            this.tsNewProposta.ClickThrough = true;
            this.tsNewProposta.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbDrawRect,
            this.tsbDrawPoly,
            this.tsbRotate,
            this.tsbEditVertices,
            this.toolStripSeparator1,
            this.tsbInvia,
            this.tsbAnnulla});
            this.tsNewProposta.Location = new System.Drawing.Point(0, 0);
            this.tsNewProposta.Name = "tsNewProposta";
            this.tsNewProposta.Size = new System.Drawing.Size(597, 25);
            this.tsNewProposta.TabIndex = 9;
            this.tsNewProposta.Text = "toolStripEx1";
            // 
            // tsbDrawRect
            // 
            this.tsbDrawRect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDrawRect.Image = Properties.Resources.draw_rectangle;
            this.tsbDrawRect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDrawRect.Name = "tsbDrawRect";
            this.tsbDrawRect.Size = new System.Drawing.Size(23, 22);
            this.tsbDrawRect.Text = "tsbDrawRect";
            this.tsbDrawRect.ToolTipText = "Disegna la Zona di Aggiornamento per rettangolo";
            this.tsbDrawRect.Click += new System.EventHandler(this.tsbDrawRect_Click);
            // 
            // tsbDrawPoly
            // 
            this.tsbDrawPoly.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDrawPoly.Image = Properties.Resources.draw_polygon;
            this.tsbDrawPoly.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDrawPoly.Name = "tsbDrawPoly";
            this.tsbDrawPoly.Size = new System.Drawing.Size(23, 22);
            this.tsbDrawPoly.Text = "tsbDrawPoly";
            this.tsbDrawPoly.ToolTipText = "Disegna la Zona di Aggiornamento per poligono libero";
            this.tsbDrawPoly.Click += new System.EventHandler(this.tsbDrawPoly_Click);
            // 
            // tsbRotate
            // 
            this.tsbRotate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRotate.Image = Properties.Resources.rotate;
            this.tsbRotate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRotate.Name = "tsbRotate";
            this.tsbRotate.Size = new System.Drawing.Size(23, 22);
            this.tsbRotate.Text = "tsbRotate";
            this.tsbRotate.ToolTipText = "Ruota la Zona di Aggiornamento";
            this.tsbRotate.Click += new System.EventHandler(this.tsbRotate_Click);
            // 
            // tsbEditVertices
            // 
            this.tsbEditVertices.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbEditVertices.Image = Properties.Resources.edit_vertices;
            this.tsbEditVertices.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbEditVertices.Name = "tsbEditVertices";
            this.tsbEditVertices.Size = new System.Drawing.Size(23, 22);
            this.tsbEditVertices.Text = "tsbEditVertices";
            this.tsbEditVertices.ToolTipText = "Modifica i vertici del poligono Zona di Aggiornamento";
            this.tsbEditVertices.Click += new System.EventHandler(this.tsbEditVertices_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbInvia
            // 
            this.tsbInvia.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbInvia.Image = Properties.Resources.tick;
            this.tsbInvia.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbInvia.Name = "tsbInvia";
            this.tsbInvia.Size = new System.Drawing.Size(23, 22);
            this.tsbInvia.Text = "tsbInvia";
            this.tsbInvia.ToolTipText = "Inoltra la proposta di aggiornamento al sistema di gestione del DBTR";
            this.tsbInvia.Click += new System.EventHandler(this.tsbInvia_Click);
            // 
            // tsbAnnulla
            // 
            this.tsbAnnulla.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbAnnulla.Image = Properties.Resources.door_out;
            this.tsbAnnulla.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAnnulla.Name = "tsbAnnulla";
            this.tsbAnnulla.Size = new System.Drawing.Size(23, 22);
            this.tsbAnnulla.Text = "tsbAnnulla";
            this.tsbAnnulla.ToolTipText = "Esci dalla funzione di creazione della proposta di aggiornamento";
            this.tsbAnnulla.Click += new System.EventHandler(this.tsbAnnulla_Click);
            // 
            // cbSezione
            // 
            this.cbSezione.AutoSize = true;
            this.cbSezione.Checked = true;
            this.cbSezione.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSezione.Location = new System.Drawing.Point(384, 158);
            this.cbSezione.Margin = new System.Windows.Forms.Padding(4);
            this.cbSezione.Name = "cbSezione";
            this.cbSezione.Size = new System.Drawing.Size(460, 21);
            this.cbSezione.TabIndex = 6;
            this.cbSezione.Text = "Crea la \"sezione metadati\" associata alla proposta di aggiornamento";
            this.toolTip1.SetToolTip(this.cbSezione, "Crea una sezione per la proposta di aggiornamento.");
            this.cbSezione.UseVisualStyleBackColor = true;
            this.cbSezione.Visible = false;
            // 
            // cbTipoRichiesta
            // 
            this.cbTipoRichiesta.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbTipoRichiesta.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTipoRichiesta.FormattingEnabled = true;
            this.cbTipoRichiesta.Items.AddRange(new object[] {
            "[Completa,1]",
            "[Edificato,2]",
            "[Idrografia,3]",
            "[Viabilita,4]",
            "[ACI,5]"});
            this.cbTipoRichiesta.Location = new System.Drawing.Point(124, 156);
            this.cbTipoRichiesta.Margin = new System.Windows.Forms.Padding(4);
            this.cbTipoRichiesta.Name = "cbTipoRichiesta";
            this.cbTipoRichiesta.Size = new System.Drawing.Size(212, 24);
            this.cbTipoRichiesta.TabIndex = 5;
            // 
            // lblTipo
            // 
            this.lblTipo.AutoSize = true;
            this.lblTipo.Location = new System.Drawing.Point(12, 160);
            this.lblTipo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTipo.Name = "lblTipo";
            this.lblTipo.Size = new System.Drawing.Size(93, 17);
            this.lblTipo.TabIndex = 4;
            this.lblTipo.Text = "Tipo richiesta";
            // 
            // txtNote
            // 
            this.txtNote.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNote.Location = new System.Drawing.Point(494, 172);
            this.txtNote.Margin = new System.Windows.Forms.Padding(4);
            this.txtNote.MaxLength = 255;
            this.txtNote.Multiline = true;
            this.txtNote.Name = "txtNote";
            this.txtNote.Size = new System.Drawing.Size(67, 19);
            this.txtNote.TabIndex = 8;
            this.txtNote.Visible = false;
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(446, 176);
            this.lblNote.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(38, 17);
            this.lblNote.TabIndex = 7;
            this.lblNote.Text = "Note";
            this.lblNote.Visible = false;
            // 
            // txtDescrizione
            // 
            this.txtDescrizione.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDescrizione.Location = new System.Drawing.Point(124, 81);
            this.txtDescrizione.Margin = new System.Windows.Forms.Padding(4);
            this.txtDescrizione.MaxLength = 255;
            this.txtDescrizione.Multiline = true;
            this.txtDescrizione.Name = "txtDescrizione";
            this.txtDescrizione.Size = new System.Drawing.Size(456, 63);
            this.txtDescrizione.TabIndex = 3;
            // 
            // lblDescrizione
            // 
            this.lblDescrizione.AutoSize = true;
            this.lblDescrizione.Location = new System.Drawing.Point(12, 85);
            this.lblDescrizione.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblDescrizione.Name = "lblDescrizione";
            this.lblDescrizione.Size = new System.Drawing.Size(82, 17);
            this.lblDescrizione.TabIndex = 2;
            this.lblDescrizione.Text = "Descrizione";
            // 
            // txtNome
            // 
            this.txtNome.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNome.Location = new System.Drawing.Point(124, 46);
            this.txtNome.Margin = new System.Windows.Forms.Padding(4);
            this.txtNome.MaxLength = 50;
            this.txtNome.Name = "txtNome";
            this.txtNome.Size = new System.Drawing.Size(267, 22);
            this.txtNome.TabIndex = 1;
            // 
            // lblNome
            // 
            this.lblNome.AutoSize = true;
            this.lblNome.Location = new System.Drawing.Point(12, 49);
            this.lblNome.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNome.Name = "lblNome";
            this.lblNome.Size = new System.Drawing.Size(62, 17);
            this.lblNome.TabIndex = 0;
            this.lblNome.Text = "Progetto";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 419);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(597, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Nome";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn2.HeaderText = "Percorso";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // frmNuovaProposta
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(597, 441);
            this.Controls.Add(this.gbAllegati);
            this.Controls.Add(this.pnlInfo);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "frmNuovaProposta";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Nuova Proposta di Aggiornamento";
            this.gbAllegati.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAllegati)).EndInit();
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            this.tsNewProposta.ResumeLayout(false);
            this.tsNewProposta.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.GroupBox gbAllegati;
        private System.Windows.Forms.Button btnAllega;
        private System.Windows.Forms.DataGridView dgvAllegati;
        private System.Windows.Forms.DataGridViewCheckBoxColumn selColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pathColumn;
        private System.Windows.Forms.DataGridViewImageColumn viewColumn;
        private System.Windows.Forms.DataGridViewImageColumn delColumn;
        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.ComboBox cbTipoRichiesta;
        private System.Windows.Forms.Label lblTipo;
        private System.Windows.Forms.TextBox txtNote;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.TextBox txtDescrizione;
        private System.Windows.Forms.Label lblDescrizione;
        private System.Windows.Forms.TextBox txtNome;
        private System.Windows.Forms.Label lblNome;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.CheckBox cbSezione;
        private System.Windows.Forms.ToolTip toolTip1;
        private ToolStripEx tsNewProposta;
        private System.Windows.Forms.ToolStripButton tsbDrawRect;
        private System.Windows.Forms.ToolStripButton tsbDrawPoly;
        private System.Windows.Forms.ToolStripButton tsbRotate;
        private System.Windows.Forms.ToolStripButton tsbEditVertices;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbInvia;
        private System.Windows.Forms.ToolStripButton tsbAnnulla;
    }
}
