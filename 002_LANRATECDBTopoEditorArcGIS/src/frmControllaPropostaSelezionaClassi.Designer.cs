namespace LANRATEC.DBTopo.EditorArcGIS {
    partial class frmControllaPropostaSelezionaClassi {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.lstDaControllare = new System.Windows.Forms.CheckedListBox();
            this.cmdSalva = new System.Windows.Forms.Button();
            this.cmdAnnulla = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cmdSelezionaTutto = new System.Windows.Forms.Button();
            this.cmdDeselezionaTutto = new System.Windows.Forms.Button();
            this.cmdSelezionaModificate = new System.Windows.Forms.Button();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.cmdVisibili = new System.Windows.Forms.Button();
            this.cmdSelezionabili = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lstDaControllare
            // 
            this.lstDaControllare.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstDaControllare.CheckOnClick = true;
            this.lstDaControllare.FormattingEnabled = true;
            this.lstDaControllare.Location = new System.Drawing.Point(12, 25);
            this.lstDaControllare.Name = "lstDaControllare";
            this.lstDaControllare.Size = new System.Drawing.Size(411, 289);
            this.lstDaControllare.TabIndex = 1;
            // 
            // cmdSalva
            // 
            this.cmdSalva.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSalva.Location = new System.Drawing.Point(266, 363);
            this.cmdSalva.Name = "cmdSalva";
            this.cmdSalva.Size = new System.Drawing.Size(75, 23);
            this.cmdSalva.TabIndex = 8;
            this.cmdSalva.Text = "&OK";
            this.cmdSalva.UseVisualStyleBackColor = true;
            this.cmdSalva.Click += new System.EventHandler(this.cmdSalva_Click);
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdAnnulla.Location = new System.Drawing.Point(347, 363);
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new System.Drawing.Size(75, 23);
            this.cmdAnnulla.TabIndex = 9;
            this.cmdAnnulla.Text = "&Annulla";
            this.cmdAnnulla.UseVisualStyleBackColor = true;
            this.cmdAnnulla.Click += new System.EventHandler(this.cmdAnnulla_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Elenco classi da verificare:";
            // 
            // cmdSelezionaTutto
            // 
            this.cmdSelezionaTutto.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdSelezionaTutto.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.tick;
            this.cmdSelezionaTutto.Location = new System.Drawing.Point(12, 325);
            this.cmdSelezionaTutto.Name = "cmdSelezionaTutto";
            this.cmdSelezionaTutto.Size = new System.Drawing.Size(25, 23);
            this.cmdSelezionaTutto.TabIndex = 2;
            this.toolTips.SetToolTip(this.cmdSelezionaTutto, "Seleziona tutte");
            this.cmdSelezionaTutto.UseVisualStyleBackColor = true;
            this.cmdSelezionaTutto.Click += new System.EventHandler(this.cmdSelezionaTutto_Click);
            // 
            // cmdDeselezionaTutto
            // 
            this.cmdDeselezionaTutto.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdDeselezionaTutto.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.cross;
            this.cmdDeselezionaTutto.Location = new System.Drawing.Point(44, 325);
            this.cmdDeselezionaTutto.Name = "cmdDeselezionaTutto";
            this.cmdDeselezionaTutto.Size = new System.Drawing.Size(25, 23);
            this.cmdDeselezionaTutto.TabIndex = 3;
            this.toolTips.SetToolTip(this.cmdDeselezionaTutto, "Annulla selezione");
            this.cmdDeselezionaTutto.UseVisualStyleBackColor = true;
            this.cmdDeselezionaTutto.Click += new System.EventHandler(this.cmdDeselezionaTutto_Click);
            // 
            // cmdSelezionaModificate
            // 
            this.cmdSelezionaModificate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSelezionaModificate.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.classi_aggiornate;
            this.cmdSelezionaModificate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdSelezionaModificate.Location = new System.Drawing.Point(174, 325);
            this.cmdSelezionaModificate.Name = "cmdSelezionaModificate";
            this.cmdSelezionaModificate.Size = new System.Drawing.Size(86, 23);
            this.cmdSelezionaModificate.TabIndex = 5;
            this.cmdSelezionaModificate.Text = "Aggiornate";
            this.cmdSelezionaModificate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTips.SetToolTip(this.cmdSelezionaModificate, "Seleziona automaticamente le classi aggiornate in editing");
            this.cmdSelezionaModificate.UseVisualStyleBackColor = true;
            this.cmdSelezionaModificate.Click += new System.EventHandler(this.cmdSelezionaModificate_Click);
            // 
            // cmdVisibili
            // 
            this.cmdVisibili.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdVisibili.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.classi_visibili;
            this.cmdVisibili.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdVisibili.Location = new System.Drawing.Point(266, 325);
            this.cmdVisibili.Name = "cmdVisibili";
            this.cmdVisibili.Size = new System.Drawing.Size(59, 23);
            this.cmdVisibili.TabIndex = 6;
            this.cmdVisibili.Text = "Visibili";
            this.cmdVisibili.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTips.SetToolTip(this.cmdVisibili, "Seleziona automaticamente le classi visibili nella TOC");
            this.cmdVisibili.UseVisualStyleBackColor = true;
            this.cmdVisibili.Click += new System.EventHandler(this.cmdVisibili_Click);
            // 
            // cmdSelezionabili
            // 
            this.cmdSelezionabili.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSelezionabili.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.classi_selezionabili;
            this.cmdSelezionabili.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdSelezionabili.Location = new System.Drawing.Point(331, 325);
            this.cmdSelezionabili.Name = "cmdSelezionabili";
            this.cmdSelezionabili.Size = new System.Drawing.Size(91, 23);
            this.cmdSelezionabili.TabIndex = 7;
            this.cmdSelezionabili.Text = "Selezionabili";
            this.cmdSelezionabili.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTips.SetToolTip(this.cmdSelezionabili, "Seleziona automaticamente le classi \"selectable\" nella TOC");
            this.cmdSelezionabili.UseVisualStyleBackColor = true;
            this.cmdSelezionabili.Click += new System.EventHandler(this.cmdSelezionabili_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(100, 330);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Solo le classi:";
            // 
            // frmControllaPropostaSelezionaClassi
            // 
            this.AcceptButton = this.cmdSalva;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdAnnulla;
            this.ClientSize = new System.Drawing.Size(435, 391);
            this.Controls.Add(this.cmdSelezionabili);
            this.Controls.Add(this.cmdVisibili);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmdSelezionaModificate);
            this.Controls.Add(this.cmdDeselezionaTutto);
            this.Controls.Add(this.cmdSelezionaTutto);
            this.Controls.Add(this.lstDaControllare);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdAnnulla);
            this.Controls.Add(this.cmdSalva);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmControllaPropostaSelezionaClassi";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Seleziona le classi da verificare";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckedListBox lstDaControllare;
        private System.Windows.Forms.Button cmdSalva;
        private System.Windows.Forms.Button cmdAnnulla;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cmdSelezionaTutto;
        private System.Windows.Forms.Button cmdDeselezionaTutto;
        private System.Windows.Forms.Button cmdSelezionaModificate;
        private System.Windows.Forms.ToolTip toolTips;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button cmdVisibili;
        private System.Windows.Forms.Button cmdSelezionabili;
    }
}
