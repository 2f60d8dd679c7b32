using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ADF.COMSupport;
using ESRI.ArcGIS.esriSystem;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Classe per la gestione del click sul pulsante di apertura dei log errori
    /// </summary>
    public class AddInButton_Errori : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        // errori presenti
        private int counter = 0;

        /// <summary>
        /// The counter starts at 0, so the icon is only redrawn once error_count differs from 0.
        /// </summary>
        public AddInButton_Errori()
        {
        }

        protected override void OnClick()
        {
            // apri il file di log in visualizzazione notepad
            try
            {
                // When the log file does not exist, the click does nothing and shows no message.
                string nomeFileLog = UiUtils.log_file_name;
                if (File.Exists(nomeFileLog))
                {
                    // apre il file di log con notepad
                    System.Diagnostics.Process.Start("notepad.exe", nomeFileLog);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("ERRORE: impossibile aprire il file di log:\n" + ex.Message, LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.NOME_PRODOTTO,
                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnUpdate()
        {
            // The button is enabled only while errors are present.
            base.Enabled = UiUtils.has_errors;

            // gestione cambiamento del contatore
            if (counter != UiUtils.error_count)
            {
                // The icon is redrawn only when the count changes, because OnUpdate is called
                // often and redrawing is expensive.
                counter = UiUtils.error_count;
                UpdateIcon();
            }
        }

        /// <summary>
        /// Aggiorna l'icona con il contatore di errori correntemente presenti
        /// </summary>
        private void UpdateIcon()
        {
            try
            {
                //get image from resource
                Assembly thisAssem = Assembly.GetExecutingAssembly();
                using (Stream iconaStream = thisAssem.GetManifestResourceStream("LANRATEC.DBTopo.EditorArcGIS.Images.IconaErrori.png"))
                {
                    // The bitmap comes fresh from the resource each time, so earlier numbers are
                    // never drawn over each other.
                    Bitmap bitmap4Icon = new Bitmap(iconaStream);

                    //get font from resource
                    using (Stream fontStream = thisAssem.GetManifestResourceStream("LANRATEC.DBTopo.EditorArcGIS.courier.ttf"))
                    {
                        var fontFamily = LoadFontFamily(fontStream);
                        var fontStyle = FontStyle.Bold;
                        // The size is in pixels and is sized for the 18x19 area where the count is
                        // drawn.
                        var fontSize = 11;
                        using (var font = new Font(fontFamily, fontSize, fontStyle, GraphicsUnit.Pixel))
                        {
                            using (var drawFormat = new StringFormat())
                            {
                                // set drawformat Alignment
                                drawFormat.Alignment = StringAlignment.Far;
                                drawFormat.LineAlignment = StringAlignment.Far;

                                // edit graphic hints
                                using (Graphics g = Graphics.FromImage(bitmap4Icon))
                                {
                                    g.SmoothingMode = SmoothingMode.HighQuality;
                                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                    g.CompositingQuality = CompositingQuality.HighQuality;
                                    g.TextRenderingHint = TextRenderingHint.SystemDefault;

                                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(0, 0, 0)))
                                    {
                                        // Multi-digit counts extend to the left from the right
                                        // edge and may be clipped at 18 pixels wide.
                                        var rect = new RectangleF(0, 0, 18, 19);

                                        // pixel alignment
                                        rect.Y = rect.Top;

                                        // draw the text using (0,0) Point
                                        g.DrawString(counter.ToString(), font, brush, rect, drawFormat);
                                        // The colour of the top-left pixel becomes transparent, so
                                        // that corner must hold the background colour.
                                        bitmap4Icon.MakeTransparent(bitmap4Icon.GetPixel(0, 0));

                                        //update command bar button with icon
                                        IUID cmdItemID = new UIDClass();
                                        cmdItemID.Value = ThisAddIn.IDs.AddInButton_Errori;
                                        // Find returns the button instance on the command bars;
                                        // FaceID replaces its picture with the new one.
                                        ICommandItem cmdItem = ArcMap.Application.Document.CommandBars.Find(cmdItemID, false, false);
                                        cmdItem.FaceID = OLE.GetIPictureDispFromBitmap(bitmap4Icon);
                                        cmdItem = null;
                                        cmdItemID = null;
                                    }
                                }
                            }
                        }
                    }
                }

                // Forces collection of the bitmaps and COM wrappers left over from each redraw.
                GC.Collect();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Errore aggiornando l'icona: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Carica una famiglia di font da uno stream
        /// </summary>
        public FontFamily LoadFontFamily(Stream stream)
        {
            // This assumes a seekable stream whose whole content is returned by a single Read.
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return LoadFontFamily(buffer);
        }

        /// <summary>
        /// Carica una famiglia di font da un buffer di bytes
        /// </summary>
        public static FontFamily LoadFontFamily(byte[] buffer)
        {
            // The buffer is pinned while its content is copied to unmanaged memory for
            // AddMemoryFont.
            System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(buffer.Length);
                System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, buffer.Length);
                // The PrivateFontCollection is never disposed, and the returned FontFamily is tied
                // to it.
                PrivateFontCollection privateFontCollection = new PrivateFontCollection();
                privateFontCollection.AddMemoryFont(ptr, buffer.Length);
                return privateFontCollection.Families[0];
            }
            finally
            {
                // The pin is released after AddMemoryFont; the font collection uses the unmanaged
                // copy, which is never freed, like the collection itself.
                gcHandle.Free();
            }
        }
    }
}
