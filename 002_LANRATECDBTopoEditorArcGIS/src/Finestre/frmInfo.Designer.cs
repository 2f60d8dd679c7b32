namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    partial class frmInfo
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInfo));
            this.btnChiudi = new System.Windows.Forms.Button();
            this.Licenza = new System.Windows.Forms.Label();
            this.Descrizione = new System.Windows.Forms.Label();
            this.MarchiReg = new System.Windows.Forms.Label();
            this.Copyright = new System.Windows.Forms.Label();
            this.Version = new System.Windows.Forms.Label();
            this.ApplicationTitle = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnChiudi
            // 
            this.btnChiudi.Location = new System.Drawing.Point(152, 219);
            this.btnChiudi.Name = "btnChiudi";
            this.btnChiudi.Size = new System.Drawing.Size(75, 23);
            this.btnChiudi.TabIndex = 17;
            this.btnChiudi.Text = "Chiudi";
            this.btnChiudi.UseVisualStyleBackColor = true;
            this.btnChiudi.Click += new System.EventHandler(this.btnChiudi_Click);
            // 
            // Licenza
            // 
            this.Licenza.AutoSize = true;
            this.Licenza.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Licenza.Location = new System.Drawing.Point(12, 133);
            this.Licenza.Name = "Licenza";
            this.Licenza.Size = new System.Drawing.Size(160, 13);
            this.Licenza.TabIndex = 16;
            this.Licenza.Text = "Concesso in licenza a : {0}";
            // 
            // Descrizione
            // 
            this.Descrizione.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Descrizione.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.Descrizione.Location = new System.Drawing.Point(12, 152);
            this.Descrizione.Name = "Descrizione";
            this.Descrizione.Size = new System.Drawing.Size(357, 55);
            this.Descrizione.TabIndex = 15;
            this.Descrizione.Text = "Label5";
            // 
            // MarchiReg
            // 
            this.MarchiReg.Location = new System.Drawing.Point(12, 110);
            this.MarchiReg.Name = "MarchiReg";
            this.MarchiReg.Size = new System.Drawing.Size(357, 16);
            this.MarchiReg.TabIndex = 14;
            this.MarchiReg.Text = "Marchi registrati: {0}";
            // 
            // Copyright
            // 
            this.Copyright.AutoSize = true;
            this.Copyright.Location = new System.Drawing.Point(12, 90);
            this.Copyright.Name = "Copyright";
            this.Copyright.Size = new System.Drawing.Size(71, 13);
            this.Copyright.TabIndex = 12;
            this.Copyright.Text = "Copyright: {0}";
            // 
            // Version
            // 
            this.Version.AutoSize = true;
            this.Version.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Version.Location = new System.Drawing.Point(11, 39);
            this.Version.Name = "Version";
            this.Version.Size = new System.Drawing.Size(167, 24);
            this.Version.TabIndex = 11;
            this.Version.Text = "Versione {0}.{1}.{2}";
            // 
            // ApplicationTitle
            // 
            this.ApplicationTitle.AutoSize = true;
            this.ApplicationTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ApplicationTitle.Location = new System.Drawing.Point(10, 9);
            this.ApplicationTitle.Name = "ApplicationTitle";
            this.ApplicationTitle.Size = new System.Drawing.Size(92, 29);
            this.ApplicationTitle.TabIndex = 10;
            this.ApplicationTitle.Text = "Label1";
            // 
            // Label1
            // 
            this.Label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Label1.Location = new System.Drawing.Point(4, 216);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(375, 1);
            this.Label1.TabIndex = 19;
            // 
            // frmInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(382, 247);
            this.Controls.Add(this.ApplicationTitle);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.btnChiudi);
            this.Controls.Add(this.Licenza);
            this.Controls.Add(this.Descrizione);
            this.Controls.Add(this.MarchiReg);
            this.Controls.Add(this.Copyright);
            this.Controls.Add(this.Version);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Info";
            this.Load += new System.EventHandler(this.frmInfo_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.Button btnChiudi;
        internal System.Windows.Forms.Label Licenza;
        internal System.Windows.Forms.Label Descrizione;
        internal System.Windows.Forms.Label MarchiReg;
        internal System.Windows.Forms.Label Copyright;
        internal System.Windows.Forms.Label Version;
        internal System.Windows.Forms.Label ApplicationTitle;
        internal System.Windows.Forms.Label Label1;
    }
}
