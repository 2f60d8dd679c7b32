using System;
using System.Drawing;
using System.Windows.Forms;

// Example of a custom progressbar with text center-aligned. It is also possible to force the progressbar to display the percentage.
// Esempio di progressbar personalizzata con testo allineato al centro. É possibile anche forzare la progressbar a visualizzare la percentuale
// completata invece che il testo.
namespace LANRATEC.DBTopo.EditorArcGIS.Custom.ProgressBarSample
{
    public enum ProgressBarDisplayText
    {
        Percentage,
        CustomText

    }

    /// <summary>
    /// Progress bar painted by hand so that text can be drawn over it.
    /// </summary>
    class CustomProgressBar : ProgressBar
    {
        //Property to set to decide whether to print a % or Text
        public ProgressBarDisplayText DisplayStyle { get; set; }

        //Property to hold the custom text
        public String CustomText { get; set; }


        /// <summary>
        /// With UserPaint, OnPaint draws the whole control. AllPaintingInWmPaint skips the separate
        /// background erase, which avoids flicker.
        /// </summary>
        public CustomProgressBar()
        {
            // Modify the ControlStyles flags
            //http://msdn.microsoft.com/en-us/library/system.windows.forms.controlstyles.aspx
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }


        protected override void OnPaint(PaintEventArgs e)
        {

            Rectangle rec = this.ClientRectangle;                                      //Gets the bounds of the control
            Graphics g = e.Graphics;                                                     //Creates Graphics instance

            ProgressBarRenderer.DrawHorizontalBar(g, rec);                              //Draws a Standard progress bar

            rec.Inflate(-3, -3);                                                        //Reduce the height and width of the control

            //Draw the progress bar
            if (this.Value > 0)
            {
                //Calculate the progress bar to draw based on the maximum value, then draw it based on where the controls current state.
                Rectangle rec2 = new Rectangle(rec.X, rec.Y, (int)Math.Round(((float)Value / Maximum) * rec.Width), rec.Height);
                // The chunk width is Value/Maximum of the inner width. For example, 30/100 of 194
                // px rounds to 58 px. The float cast prevents integer division from giving 0.
                ProgressBarRenderer.DrawHorizontalChunks(g, rec2);

            }

            //Write text onto progress bar
            string text = this.DisplayStyle == ProgressBarDisplayText.Percentage ? (this.Maximum > 0 ? (int)Math.Round(100f * this.Value / this.Maximum) : 0).ToString() + '%' : this.CustomText;
            using (Font f = new Font(FontFamily.GenericSansSerif, 8))
            {
                SizeF len = g.MeasureString(text, f);
                // The text is centred in the inner size. For example, an inner width of 194 and
                // text 30 px wide give x = 97 - 15 = 82.
                Point location = new Point(Convert.ToInt32((rec.Width / 2) - len.Width / 2), Convert.ToInt32((rec.Height / 2) - len.Height / 2));
                g.DrawString(text, f, Brushes.Blue, location);
            }
        }

    }
}
