/*
 * Draws a badge showing an integer: a crimson nine-point star or ellipse with the number in bold
 * white centered over it. While the value is 0, nothing beyond the base control is drawn. Changing
 * Value or Puce triggers a repaint. ComputeStar turns the client rectangle into the star's
 * outline.
 */
using System;

using System.Windows.Forms;
using System.Drawing;

namespace MelnoBex
{
    public class VPuceInformative : VUserControl
    {
        public enum TypePuce { Star = 0, Bubble }

        private int _Information = 0;
        private TypePuce _TypePuce = TypePuce.Star;
        private Color _BackColor = Color.Crimson;
        private Color _ForeColor = Color.White;

        public TypePuce Puce { get { return _TypePuce; } set { _TypePuce = value; Invalidate(); } }
        public int Value
        {
            get
            {
                return _Information;
            }
            set
            {
                // Invalidates only when the number changes, so setting the same value again causes
                // no repaint.
                if (_Information != value)
                {
                    _Information = value;
                    Invalidate();
                }
            }
        }

        public VPuceInformative()
        {
            //Initialisations requises pour le Concepteur
            InitializeComponent();
        }
        
        /// <summary>
        /// Returns 2 * num_points vertices that alternate between an outer ellipse (half the
        /// bounds' width and height) and an inner one at half those radii. It starts straight above
        /// the centre and advances PI / num_points per vertex. For the default 30 x 26 control with
        /// 9 points: rx 15, ry 13, inner radii 7.5 and 6.5, centre (15, 13), step 20 degrees. The
        /// first vertex is (15, 0); the second is an inner one at -70 degrees, about (17.57, 6.89).
        /// </summary>
        private PointF[] ComputeStar(int num_points, Rectangle bounds)
        {
            PointF[] points = new PointF[2 * num_points];

            double rx = bounds.Width / 2.0;
            double ry = bounds.Height / 2.0;
            double cx = rx * 0.5;
            double cy = ry * 0.5;
            double x0 = bounds.X + rx;
            double y0 = bounds.Y + ry;
            double theta = -Math.PI / 2;
            double dtheta = Math.PI / num_points;
            for (int i = 0; i < 2 * num_points; i += 2)
            {
                points[i] = new PointF((float)(x0 + rx * Math.Cos(theta)),
                (float)(y0 + ry * Math.Sin(theta)));
                theta += dtheta;
                points[i + 1] = new PointF((float)(x0 + cx * Math.Cos(theta)),
                    (float)(y0 + cy * Math.Sin(theta)));
                theta += dtheta;
            }

            return points;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Any non-zero number is drawn, negative ones included; 0 hides the badge.
            if (_Information != 0)
            {
                using (Brush bgBrush = new SolidBrush(_BackColor))
                {
                    using (Brush fgBrush = new SolidBrush(_ForeColor))
                    {
                        // A bold copy of the control's Font. It, the two brushes and the format
                        // are all disposed by the using blocks when painting ends.
                        using (Font fnt = new Font(Font, FontStyle.Bold))
                        {
                            using (StringFormat sfrmt = new StringFormat())
                            {
                                // High-quality smoothing anti-aliases the star's diagonal edges
                                // and the ellipse outline.
                                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                                e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                sfrmt.Alignment = StringAlignment.Center;
                                sfrmt.LineAlignment = StringAlignment.Center;

                                switch (_TypePuce)
                                {
                                    case TypePuce.Star:
                                        e.Graphics.FillPolygon(bgBrush, ComputeStar(9, ClientRectangle));
                                        break;
                                    case TypePuce.Bubble:
                                        e.Graphics.FillEllipse(bgBrush, ClientRectangle);
                                        break;
                                }

                                // The text is centred both ways in the full client rectangle, the
                                // same box the shape fills.
                                e.Graphics.DrawString(_Information.ToString(), fnt, fgBrush, ClientRectangle, sfrmt);
                            }
                        }
                    }
                }
            }

        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "VPuceInformative";
            this.Size = new System.Drawing.Size(30, 26);
            this.ResumeLayout(false);
        }
    }
}
