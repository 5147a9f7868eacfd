// Stand-in for PieChart3D of the third-party System.Drawing.PieChart library (3-D pie charts),
// which no package registry serves: a plain pie drawn with FillPie, given depth by stacking darker
// copies under it, with the properties the program sets.
using System.Drawing.Drawing2D;

namespace System.Drawing.PieChart
{
    /// <summary>
    /// A pie of slices drawn in a rectangle, with a small depth, pulled-out slices, edges and a
    /// shadow.
    /// </summary>
    public class PieChart3D
    {
        public RectangleF Bounds;
        public decimal[] Values;
        public Color[] Colors = new Color[0];
        public string[] Texts = new string[0];
        public ShadowStyle ShadowStyle = ShadowStyle.GradualShadow;
        public EdgeColorType EdgeColorType = EdgeColorType.DarkerThanSurface;
        public float EdgeLineWidth = 1f;

        /// <summary>
        /// Depth of the pie as a part of its height.
        /// </summary>
        public float SliceRelativeHeight;

        /// <summary>
        /// How far every slice is pulled out of the centre, as a part of the radius.
        /// </summary>
        public float SliceRelativeDisplacement;

        /// <summary>
        /// Pull-out of each slice; when set, it replaces SliceRelativeDisplacement.
        /// </summary>
        public float[] SliceRelativeDisplacements;

        /// <summary>
        /// Angle of the start of the first slice, in degrees clockwise from the right.
        /// </summary>
        public float InitialAngle;

        public Font Font = SystemFonts.DefaultFont;

        public PieChart3D(RectangleF Bounds, decimal[] Values, float SliceRelativeHeight)
        {
            this.Bounds = Bounds;
            this.Values = Values;
            this.SliceRelativeHeight = SliceRelativeHeight;
        }

        public void Draw(Graphics g)
        {
            decimal total = 0;
            if (Values != null)
                foreach (decimal v in Values)
                    total += Math.Max(0, v);
            if (total <= 0 || Bounds.Width < 2 || Bounds.Height < 2)
                return;

            float maxDisplacement = 0;
            for (int i = 0; i < Values.Length; i++)
                maxDisplacement = Math.Max(maxDisplacement, Displacement(i));
            float depth = Bounds.Height * SliceRelativeHeight;
            // The pie and its pulled-out slices must stay inside the bounds.
            float width = Bounds.Width / (1 + 2 * maxDisplacement);
            float height = (Bounds.Height - depth) / (1 + 2 * maxDisplacement);
            RectangleF pie = new RectangleF(Bounds.X + (Bounds.Width - width) / 2, Bounds.Y + (Bounds.Height - depth - height) / 2, width, height);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (ShadowStyle == ShadowStyle.GradualShadow)
            {
                RectangleF shadow = new RectangleF(pie.X + 3, pie.Y + depth + 3, pie.Width, pie.Height);
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddEllipse(shadow);
                    using (PathGradientBrush brush = new PathGradientBrush(path))
                    {
                        brush.CenterColor = Color.FromArgb(120, Color.Black);
                        brush.SurroundColors = new[] { Color.FromArgb(0, Color.Black) };
                        g.FillPath(brush, path);
                    }
                }
            }

            for (int layer = (int)Math.Ceiling(depth); layer >= 0; layer--)
            {
                float angle = InitialAngle;
                for (int i = 0; i < Values.Length; i++)
                {
                    float sweep = (float)(Math.Max(0, Values[i]) / total * 360);
                    if (sweep <= 0)
                        continue;
                    RectangleF slice = Offset(pie, angle + sweep / 2, Displacement(i) * pie.Width / 2, layer);
                    Color color = SliceColor(i);
                    if (layer > 0)
                        color = Darker(color, 0.6f);
                    using (SolidBrush brush = new SolidBrush(color))
                        g.FillPie(brush, slice.X, slice.Y, slice.Width, slice.Height, angle, sweep);
                    if (layer == 0 && EdgeLineWidth > 0)
                        using (Pen pen = new Pen(EdgeColor(SliceColor(i)), EdgeLineWidth))
                            g.DrawPie(pen, slice.X, slice.Y, slice.Width, slice.Height, angle, sweep);
                    if (layer == 0 && Texts != null && i < Texts.Length && !string.IsNullOrEmpty(Texts[i]))
                    {
                        double middle = (angle + sweep / 2) * Math.PI / 180;
                        PointF at = new PointF(slice.X + slice.Width / 2 + (float)(Math.Cos(middle) * slice.Width / 3), slice.Y + slice.Height / 2 + (float)(Math.Sin(middle) * slice.Height / 3));
                        using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                            g.DrawString(Texts[i], Font, Brushes.Black, at, format);
                    }
                    angle += sweep;
                }
            }
        }

        /// <summary>
        /// Index of the slice under the point, or -1.
        /// </summary>
        public int FindSlice(PointF Point)
        {
            decimal total = 0;
            if (Values != null)
                foreach (decimal v in Values)
                    total += Math.Max(0, v);
            if (total <= 0 || !Bounds.Contains(Point))
                return -1;
            double at = Math.Atan2(Point.Y - (Bounds.Y + Bounds.Height / 2), Point.X - (Bounds.X + Bounds.Width / 2)) * 180 / Math.PI;
            double angle = ((at - InitialAngle) % 360 + 360) % 360;
            double start = 0;
            for (int i = 0; i < Values.Length; i++)
            {
                start += (double)(Math.Max(0, Values[i]) / total) * 360;
                if (angle < start)
                    return i;
            }
            return -1;
        }

        float Displacement(int i)
        {
            if (SliceRelativeDisplacements != null && i < SliceRelativeDisplacements.Length)
                return SliceRelativeDisplacements[i];
            return SliceRelativeDisplacement;
        }

        Color SliceColor(int i)
        {
            return Colors != null && Colors.Length > 0 ? Colors[i % Colors.Length] : Color.Gray;
        }

        Color EdgeColor(Color surface)
        {
            if (EdgeColorType == EdgeColorType.Contrast)
                return surface.GetBrightness() > 0.5f ? Color.Black : Color.White;
            return Darker(surface, 0.7f);
        }

        static Color Darker(Color c, float factor)
        {
            return Color.FromArgb(c.A, (int)(c.R * factor), (int)(c.G * factor), (int)(c.B * factor));
        }

        static RectangleF Offset(RectangleF r, float angle, float distance, float down)
        {
            double a = angle * Math.PI / 180;
            return new RectangleF(r.X + (float)(Math.Cos(a) * distance), r.Y + (float)(Math.Sin(a) * distance) + down, r.Width, r.Height);
        }
    }
}
