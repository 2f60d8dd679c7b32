using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS.Utils
{
    /// <summary>
    /// Finestra di messaggio con pulsanti personalizzati e una casella di spunta (es. "non visualizzare più")
    /// </summary>
    public class MsgBox : Form
    {
        private readonly FlowLayoutPanel pnlPulsanti = new FlowLayoutPanel();
        private readonly CheckBox chkOpzione = new CheckBox();

        public bool CheckboxChecked
        {
            get { return chkOpzione.Checked; }
        }

        public MsgBox(string text, string caption, MessageBoxIcon icon)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            // GrowAndShrink sizes the form to fit the message, checkbox and buttons.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            TableLayoutPanel tabella = new TableLayoutPanel() { AutoSize = true, ColumnCount = 2, Dock = DockStyle.Fill };
            // Icons without a mapping give a null image, but the 32x32 space is still reserved.
            PictureBox icona = new PictureBox() { Size = new Size(32, 32), Image = IconaDi(icon)?.ToBitmap(), Margin = new Padding(0, 0, 10, 10) };
            // Text wraps at 500 pixels wide. A height of 0 means no height limit.
            Label messaggio = new Label() { Text = text, AutoSize = true, MaximumSize = new Size(500, 0), Margin = new Padding(0, 0, 0, 10) };
            chkOpzione.AutoSize = true;
            // The checkbox stays hidden until SetCheckbox is called.
            chkOpzione.Visible = false;
            pnlPulsanti.AutoSize = true;
            pnlPulsanti.FlowDirection = FlowDirection.RightToLeft;
            pnlPulsanti.Dock = DockStyle.Fill;

            tabella.Controls.Add(icona, 0, 0);
            tabella.Controls.Add(messaggio, 1, 0);
            tabella.Controls.Add(chkOpzione, 1, 1);
            // The buttons sit in row 2 and span both columns, under the icon and the text.
            tabella.Controls.Add(pnlPulsanti, 0, 2);
            tabella.SetColumnSpan(pnlPulsanti, 2);
            Controls.Add(tabella);

            // senza SetButtons la finestra ha il solo pulsante OK
            SetButtons(new string[] { "OK" }, new DialogResult[] { DialogResult.OK });
        }

        /// <summary>
        /// Mostra la casella di spunta con il testo indicato
        /// </summary>
        public void SetCheckbox(string text, bool isChecked = false)
        {
            chkOpzione.Text = text;
            chkOpzione.Checked = isChecked;
            chkOpzione.Visible = true;
        }

        /// <summary>
        /// Sostituisce i pulsanti: ogni pulsante chiude la finestra con il risultato corrispondente
        /// </summary>
        public void SetButtons(string[] labels, DialogResult[] results)
        {
            pnlPulsanti.Controls.Clear();
            // FlowDirection RightToLeft: si aggiungono dall'ultimo per mostrarli nell'ordine dato
            for (int i = labels.Length - 1; i >= 0; i--)
            {
                // Setting DialogResult on the button closes a modal dialog with that result,
                // without a click handler.
                Button pulsante = new Button() { Text = labels[i], DialogResult = results[i], AutoSize = true };
                pnlPulsanti.Controls.Add(pulsante);
            }
            // The last control added is labels[0], so the first given button is the default.
            // labels must not be empty, and results needs at least as many entries.
            AcceptButton = (IButtonControl)pnlPulsanti.Controls[pnlPulsanti.Controls.Count - 1];
        }

        private static Icon IconaDi(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                default: return null;
            }
        }
    }
}
