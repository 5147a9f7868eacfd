/*
 * Shows a titled alert window with a message and a two-slice 3D pie chart of progress. Setting
 * PercentMade rebuilds the pie's values and repaints the window. DrawContains draws the message
 * with a black outline, then the pie. When the percentage reaches 100, the window plans its own
 * closing.
 */
using System.Drawing;
using System.Drawing.PieChart;
using System.Windows.Forms;
using AvForm;

namespace DesignProgress
{
    /// <summary>
    ///     Fenêtre gérant un pourcentage de progression
    /// </summary>
    public class ProgressAlertWindow : GeneralAlertWindow
    {
        #region Variables privées

        /// <summary>
        ///     Il s'agit du graphique présenté qui indique le pourcentage effectué
        /// </summary>
        private PieChart3D _pie;

        /// <summary>
        ///     Indique le pourcentage effectué
        /// </summary>
        private int _PercentMade;

        /// <summary>
        ///     Il s'agit du rectangle du message
        /// </summary>
        private Rectangle rectBound;

        #endregion

        public int PercentMade
        {
            get => _PercentMade;

            set
            {
                // Skipping unchanged values avoids needless repaints and avoids planning the close
                // again on repeated 100s.
                if (_PercentMade != value)
                {
                    _PercentMade = value;
                    // The values are done and remaining, so 30 gives {30, 70}.
                    _pie.Values = new decimal[] {_PercentMade, 100 - _PercentMade};
                    Invalidate();

                    if (_PercentMade >= 100) PlanCloseTo(2);
                }
            }
        }

        #region Constructeur de la classe

        public ProgressAlertWindow(string Title) : base("", Title, Global.IconType.None)
        {
            // The message band is 50 pixels high, starting 10 below the top of Bound and inset 4
            // on each side.
            rectBound = new Rectangle(Bound.X + 4, Bound.Y + 10, Bound.Width - 8, 50);


            // The pie starts at Y+60, just under the message band (10+50), and leaves 20 pixels on
            // each side and at the bottom.
            _pie = new PieChart3D(new RectangleF(Bound.X + 20, Bound.Y + 60, Bound.Width - 40, Bound.Height - 80),
                new decimal[] {0, 100}, 16 * 0.005625f);
            _pie.Colors = new[] {Color.IndianRed, Color.LimeGreen};
            _pie.Texts = new[] {"", ""};
            _pie.ShadowStyle = ShadowStyle.GradualShadow;
            _PercentMade = 0;
            _pie.EdgeColorType = EdgeColorType.Contrast;
            _pie.EdgeLineWidth = 1;
            _pie.SliceRelativeDisplacement = 16 * 0.00625f;
            _pie.InitialAngle = -15;


            Invalidate();
        }

        #endregion

        #region Dessins

        /// <summary>
        ///     Dessine le contenu de la fenêtre
        /// </summary>
        /// <param name="e"></param>
        protected override void DrawContains(PaintEventArgs e)
        {
            if (_pie != null)
            {
                Brush b = Brushes.Black;

                var g = e.Graphics;

                var f = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);

                var sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                sf.Trimming = StringTrimming.Character;

                var rb = rectBound;
                // Rectangle is a struct, so moving nr leaves rectBound untouched.
                var nr = rb;

                // Four black copies, offset one pixel diagonally, form an outline under the white
                // text drawn last, so the text stays readable on any background.
                nr.X = rb.X - 1;
                nr.Y = rb.Y - 1;
                g.DrawString(_Message, f, b, nr, sf);

                nr.X = rb.X + 1;
                nr.Y = rb.Y - 1;
                g.DrawString(_Message, f, b, nr, sf);

                nr.X = rb.X + 1;
                nr.Y = rb.Y + 1;
                g.DrawString(_Message, f, b, nr, sf);

                nr.X = rb.X - 1;
                nr.Y = rb.Y + 1;
                g.DrawString(_Message, f, b, nr, sf);

                g.DrawString(_Message, f, Brushes.White, rb, sf);

                _pie.Draw(g);
            }
        }

        #endregion
    }
}
