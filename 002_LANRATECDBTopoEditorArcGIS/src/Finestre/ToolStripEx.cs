using System;
using System.Windows.Forms;

namespace LANRATEC.DBTopo.EditorArcGIS.Finestre
{
    /// <summary>
    /// ToolStrip che, con ClickThrough, esegue il comando già al primo clic anche se la finestra non è attiva
    /// </summary>
    public class ToolStripEx : ToolStrip
    {
        private const int WM_MOUSEACTIVATE = 0x21;
        private const int MA_ACTIVATE = 1;
        private const int MA_ACTIVATEANDEAT = 2;

        public bool ClickThrough { get; set; }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // la finestra si attiva senza "mangiare" il clic, che arriva così al pulsante
            if (ClickThrough && m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
                m.Result = (IntPtr)MA_ACTIVATE;
        }
    }
}
