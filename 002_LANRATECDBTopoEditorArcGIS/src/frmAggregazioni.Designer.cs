namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmAggregazioni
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
            this.lblAggregazioni = new System.Windows.Forms.Label();
            this.lvAggregazioni = new System.Windows.Forms.ListView();
            this.clmAggregante = new System.Windows.Forms.ColumnHeader();
            this.clmAggregata = new System.Windows.Forms.ColumnHeader();
            this.chkMantieni = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblAggregazioni
            // 
            this.lblAggregazioni.AutoSize = true;
            this.lblAggregazioni.Location = new System.Drawing.Point(12, 9);
            this.lblAggregazioni.Name = "lblAggregazioni";
            this.lblAggregazioni.Size = new System.Drawing.Size(220, 13);
            this.lblAggregazioni.TabIndex = 0;
            this.lblAggregazioni.Text = "Selezionare le aggregazioni da elaborare:";
            // 
            // lvAggregazioni
            // 
            this.lvAggregazioni.CheckBoxes = true;
            this.lvAggregazioni.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmAggregante,
            this.clmAggregata});
            this.lvAggregazioni.FullRowSelect = true;
            this.lvAggregazioni.Location = new System.Drawing.Point(15, 28);
            this.lvAggregazioni.Name = "lvAggregazioni";
            this.lvAggregazioni.Size = new System.Drawing.Size(357, 150);
            this.lvAggregazioni.TabIndex = 1;
            this.lvAggregazioni.UseCompatibleStateImageBehavior = false;
            this.lvAggregazioni.View = System.Windows.Forms.View.Details;
            // 
            // clmAggregante
            // 
            this.clmAggregante.Text = "Aggregante";
            this.clmAggregante.Width = 170;
            // 
            // clmAggregata
            // 
            this.clmAggregata.Text = "Aggregata";
            this.clmAggregata.Width = 170;
            // 
            // chkMantieni
            // 
            this.chkMantieni.AutoSize = true;
            this.chkMantieni.Location = new System.Drawing.Point(15, 184);
            this.chkMantieni.Name = "chkMantieni";
            this.chkMantieni.Size = new System.Drawing.Size(260, 17);
            this.chkMantieni.TabIndex = 2;
            this.chkMantieni.Text = "Mantieni gli elementi aggreganti selezionati";
            this.chkMantieni.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(216, 207);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAnnulla.Location = new System.Drawing.Point(297, 207);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(75, 23);
            this.btnAnnulla.TabIndex = 4;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            // 
            // frmAggregazioni
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnAnnulla;
            this.ClientSize = new System.Drawing.Size(384, 242);
            this.Controls.Add(this.btnAnnulla);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkMantieni);
            this.Controls.Add(this.lvAggregazioni);
            this.Controls.Add(this.lblAggregazioni);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAggregazioni";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Aggregazioni";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblAggregazioni;
        private System.Windows.Forms.ListView lvAggregazioni;
        private System.Windows.Forms.ColumnHeader clmAggregante;
        private System.Windows.Forms.ColumnHeader clmAggregata;
        private System.Windows.Forms.CheckBox chkMantieni;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnAnnulla;
    }
}
