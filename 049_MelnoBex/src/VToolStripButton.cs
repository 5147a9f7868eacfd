/*
 * A ToolStripButton that can overlay a small badge (puce) in the lower-right corner of its content
 * area. The badge is a rounded, filled rectangle with a border and bold text in PuceTextColor over
 * PuceColor. Text too wide for 70% of the content width is cut from the left and ends with an
 * ellipsis.
 */
using System.Drawing;
using System.Windows.Forms;
using utilitaires;

namespace MelnoBex
{
    public class VToolStripButton : ToolStripButton
    {
        /// <summary>
        /// An empty or null PuceText draws no badge.
        /// </summary>
        public string PuceText = "";
        public Color PuceColor = Color.Crimson;
        public Color PuceTextColor = Color.White;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (PuceText != "" && PuceText != null)
            {
                using (Brush b = new SolidBrush(PuceColor))
                {
                    using (Brush cT = new SolidBrush(PuceTextColor))
                    {
                        using (Font f = new Font(Font, FontStyle.Bold))
                        {
                            using (StringFormat s = new StringFormat())
                            {
                                // High-quality smoothing makes the rounded outline and bold text
                                // render anti-aliased.
                                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                                e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                s.Alignment = StringAlignment.Center;
                                s.LineAlignment = StringAlignment.Center;

                                string capitainePoubelle=PuceText;
                                bool AfficheDot = false;
                                SizeF Size;
                                // Drops one leading char per pass while the text is wider than 70%
                                // of ContentRectangle.Width. Example: width 40 gives a limit of
                                // 28; "12345" measuring 35 becomes "2345", then "345" once it
                                // fits, and shows as "345…". If every char is dropped, the loop
                                // ends with an empty string.
                                do
                                {
                                    Size = e.Graphics.MeasureString(capitainePoubelle, f);
                                    if (Size.Width > this.ContentRectangle.Width * 0.7)
                                    {
                                        capitainePoubelle = capitainePoubelle.Substring(1);
                                        AfficheDot = true;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                } while (capitainePoubelle != "");

                                if (AfficheDot)
                                    capitainePoubelle += "…";

                                // The extra "W" pads the measured size so the text has margin
                                // inside the rounded box.
                                Size = e.Graphics.MeasureString(capitainePoubelle + "W", f);
                                // Anchored to the bottom-right using only ContentRectangle's width
                                // and height, so the badge's right and bottom edges meet those
                                // extents.
                                RectangleF r = new RectangleF(this.ContentRectangle.Width - Size.Width, this.ContentRectangle.Height - Size.Height, Size.Width, Size.Height);
                                System.Drawing.Drawing2D.GraphicsPath p = Drawsplus.GetRoundedRect(r, 3);
                                e.Graphics.FillPath(b, p);
                                // The border is stroked with the text brush, 2 px wide, around the
                                // same rounded path that was filled.
                                using (Pen pen = new Pen(cT, 2))
                                {
                                    e.Graphics.DrawPath(pen, p);
                                }
                                e.Graphics.DrawString(capitainePoubelle, f, cT, r, s);
                            }
                        }
                    }
                }
            }
        }
    }
}
