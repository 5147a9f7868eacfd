// Stand-in for PieChartControl of the third-party System.Drawing.PieChart library (3-D pie
// charts), which no package registry serves: a control that draws a PieChart3D in its client area
// less its margins and shows the tooltip of the slice under the mouse.
using System.Windows.Forms;

namespace System.Drawing.PieChart
{
    /// <summary>
    /// Control showing a 3-D pie.
    /// </summary>
    public class PieChartControl : Control
    {
        private readonly ToolTip _ToolTip = new ToolTip();
        private int _HoverSlice = -1;

        public decimal[] Values { get; set; } = new decimal[0];
        public Color[] Colors { get; set; } = new Color[0];
        public string[] Texts { get; set; } = new string[0];
        public string[] ToolTips { get; set; } = new string[0];
        public float[] SliceRelativeDisplacements { get; set; }
        public EdgeColorType EdgeColorType { get; set; } = EdgeColorType.DarkerThanSurface;
        public ShadowStyle ShadowStyle { get; set; } = ShadowStyle.GradualShadow;
        public float EdgeLineWidth { get; set; } = 1f;

        /// <summary>
        /// True to fill the client area less the margins, false to keep the pie round.
        /// </summary>
        public bool FitChart { get; set; }

        public float InitialAngle { get; set; }
        public float SliceRelativeHeight { get; set; }
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }

        public PieChartControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        private PieChart3D CreateChart()
        {
            RectangleF area = new RectangleF(LeftMargin, TopMargin, Math.Max(0, ClientSize.Width - LeftMargin - RightMargin), Math.Max(0, ClientSize.Height - TopMargin - BottomMargin));
            if (!FitChart)
            {
                float side = Math.Min(area.Width, area.Height);
                area = new RectangleF(area.X + (area.Width - side) / 2, area.Y + (area.Height - side) / 2, side, side);
            }
            return new PieChart3D(area, Values, SliceRelativeHeight)
            {
                Colors = Colors,
                Texts = Texts,
                ShadowStyle = ShadowStyle,
                EdgeColorType = EdgeColorType,
                EdgeLineWidth = EdgeLineWidth,
                SliceRelativeDisplacements = SliceRelativeDisplacements,
                InitialAngle = InitialAngle,
                Font = Font,
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            CreateChart().Draw(e.Graphics);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int slice = CreateChart().FindSlice(e.Location);
            if (slice == _HoverSlice)
                return;
            _HoverSlice = slice;
            _ToolTip.SetToolTip(this, slice >= 0 && ToolTips != null && slice < ToolTips.Length ? ToolTips[slice] : "");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _ToolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
