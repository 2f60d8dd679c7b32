namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class frmSelezionaResaGrafica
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelResaGrafica = new System.Windows.Forms.Label();
            this.cmbSimbolo = new System.Windows.Forms.ComboBox();
            this.btnConferma = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbScala = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tooltipManager = new System.Windows.Forms.ToolTip(this.components);
            this.chkSovrascrivi = new System.Windows.Forms.CheckBox();
            this.valoreAngleNumeric = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.valoreAngleNumeric)).BeginInit();
            this.SuspendLayout();
            // 
            // labelResaGrafica
            // 
            this.labelResaGrafica.AutoSize = true;
            this.labelResaGrafica.Location = new System.Drawing.Point(4, 5);
            this.labelResaGrafica.Name = "labelResaGrafica";
            this.labelResaGrafica.Size = new System.Drawing.Size(247, 17);
            this.labelResaGrafica.TabIndex = 0;
            this.labelResaGrafica.Text = "Selezionare i valori per la resa grafica";
            // 
            // cmbSimbolo
            // 
            this.cmbSimbolo.FormattingEnabled = true;
            this.cmbSimbolo.Location = new System.Drawing.Point(68, 33);
            this.cmbSimbolo.Name = "cmbSimbolo";
            this.cmbSimbolo.Size = new System.Drawing.Size(236, 24);
            this.cmbSimbolo.TabIndex = 1;
            // 
            // btnConferma
            // 
            this.btnConferma.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.tick;
            this.btnConferma.Location = new System.Drawing.Point(258, 165);
            this.btnConferma.Name = "btnConferma";
            this.btnConferma.Size = new System.Drawing.Size(46, 23);
            this.btnConferma.TabIndex = 0;
            this.tooltipManager.SetToolTip(this.btnConferma, "Imposta la simbologia sulle features selezionate.");
            this.btnConferma.UseVisualStyleBackColor = true;
            this.btnConferma.Click += new System.EventHandler(this.BtnConfermaClickHandler);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "Simbolo";
            // 
            // cmbScala
            // 
            this.cmbScala.FormattingEnabled = true;
            this.cmbScala.Location = new System.Drawing.Point(68, 63);
            this.cmbScala.Name = "cmbScala";
            this.cmbScala.Size = new System.Drawing.Size(236, 24);
            this.cmbScala.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Scala";
            // 
            // chkSovrascrivi
            // 
            this.chkSovrascrivi.AccessibleDescription = "";
            this.chkSovrascrivi.AutoSize = true;
            this.chkSovrascrivi.Location = new System.Drawing.Point(7, 121);
            this.chkSovrascrivi.Name = "chkSovrascrivi";
            this.chkSovrascrivi.Size = new System.Drawing.Size(304, 38);
            this.chkSovrascrivi.TabIndex = 5;
            this.chkSovrascrivi.Text = "Sovrascrivere la resa grafica per le feature \r\ndove è già impostata";
            this.chkSovrascrivi.UseVisualStyleBackColor = true;
            // 
            // valoreAngleNumeric
            // 
            this.valoreAngleNumeric.Enabled = false;
            this.valoreAngleNumeric.Location = new System.Drawing.Point(68, 93);
            this.valoreAngleNumeric.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.valoreAngleNumeric.Name = "valoreAngleNumeric";
            this.valoreAngleNumeric.Size = new System.Drawing.Size(106, 22);
            this.valoreAngleNumeric.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 96);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(52, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Angolo";
            // 
            // frmSelezionaResaGrafica
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 191);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.valoreAngleNumeric);
            this.Controls.Add(this.chkSovrascrivi);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbScala);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnConferma);
            this.Controls.Add(this.cmbSimbolo);
            this.Controls.Add(this.labelResaGrafica);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelezionaResaGrafica";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Resa Grafica";
            ((System.ComponentModel.ISupportInitialize)(this.valoreAngleNumeric)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelResaGrafica;
        private System.Windows.Forms.ComboBox cmbSimbolo;
        private System.Windows.Forms.Button btnConferma;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbScala;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolTip tooltipManager;
        private System.Windows.Forms.CheckBox chkSovrascrivi;
        private System.Windows.Forms.NumericUpDown valoreAngleNumeric;
        private System.Windows.Forms.Label label3;
    }
}
