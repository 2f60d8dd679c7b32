using System;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    /// <summary>
    /// Modal credential prompt. Callers should read Username and Password only after the dialog
    /// returns OK.
    /// </summary>
    public class frmLogin : Form
    {
        #region Class-Level Fields

        /// <summary>
        /// These stay null until the user confirms with both fields filled in.
        /// </summary>
        private string username, password;

        private System.Windows.Forms.TextBox usernameTxt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox pwdTxt;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button okBtn;

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Public Members

        public string Username
        {
            get { return username; }
        }

        public string Password
        {
            get { return password; }
        }

        #endregion

        public frmLogin(string WindowTitle)
        {
            InitializeComponent();
            this.Text = WindowTitle;
            // The result starts as Abort. Only okBtn_Click changes it to OK.
            this.DialogResult = DialogResult.Abort;
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            // Both boxes must be non-empty, but whitespace alone counts as filled. On failure the
            // result is left unchanged and the dialog stays open.
            if (usernameTxt.Text.Length > 0 && pwdTxt.Text.Length > 0)
            {
                username = usernameTxt.Text;
                password = pwdTxt.Text;
                // Setting DialogResult on a modal form closes it.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Username\\Password mancanti", "Attenzione",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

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
            this.usernameTxt = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pwdTxt = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.okBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // usernameTxt
            // 
            this.usernameTxt.Location = new System.Drawing.Point(76, 18);
            this.usernameTxt.Name = "usernameTxt";
            this.usernameTxt.Size = new System.Drawing.Size(129, 20);
            this.usernameTxt.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Utente";
            // 
            // pwdTxt
            // 
            this.pwdTxt.Location = new System.Drawing.Point(76, 66);
            this.pwdTxt.Name = "pwdTxt";
            this.pwdTxt.PasswordChar = '*';
            this.pwdTxt.Size = new System.Drawing.Size(129, 20);
            this.pwdTxt.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Password";
            // 
            // okBtn
            // 
            this.okBtn.Location = new System.Drawing.Point(76, 103);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 4;
            this.okBtn.Text = "Conferma";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // frmLogin
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(229, 130);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pwdTxt);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.usernameTxt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogin";
            this.Text = "Autenticazione";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
