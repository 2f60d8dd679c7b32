// Stand-in of Windows' Notepad, which this system lacks: `notepad.exe <file>` (its launcher) shows the text file in
// a window, read-only (the add-in opens its logs with it). Its folder goes on the PATH, as Windows has it.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Notepad
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string file = string.Join(" ", args).Trim('"');
            string testo;
            try { testo = File.ReadAllText(file.Replace('\\', Path.DirectorySeparatorChar)); }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Blocco note", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            var form = new Form { Text = Path.GetFileName(file) + " - Blocco note", Size = new Size(900, 600) };
            var casella = new TextBox
            {
                Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Font = new Font(FontFamily.GenericMonospace, 9), Text = testo.Replace("\r\n", "\n").Replace("\n", Environment.NewLine)
            };
            form.Controls.Add(casella);
            form.Shown += (s, e) => casella.Select(0, 0);
            Application.Run(form);
            return 0;
        }
    }
}
