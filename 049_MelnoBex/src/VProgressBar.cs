/*
 * Wraps a standard ProgressBar in a UserControl. The four range properties, PerformStep and
 * Increment pass straight to the inner bar, and a Resize handler keeps that bar the same size as
 * the control.
 */
using System;

using System.Windows.Forms;
using System.Drawing;

namespace MelnoBex
{
    public class VProgressBar : UserControl
    {
        private ProgressBar Bar;

        public int Maximum { get { return this.Bar.Maximum; } set { this.Bar.Maximum = value; } }
        public int Minimum { get { return this.Bar.Minimum; } set { this.Bar.Minimum = value; } }
        /// <summary>
        /// The inner ProgressBar throws if Value falls outside Minimum..Maximum, so set the range
        /// before the value.
        /// </summary>
        public int Value { get { return this.Bar.Value; } set { this.Bar.Value = value; } }
        public int Step { get { return this.Bar.Step; } set { this.Bar.Step = value; } }

        public VProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            //Initialisations requises pour le Concepteur
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Bar = new ProgressBar();

            //
            //progressbar
            //
            this.Bar.Location = new Point(0, 0);
            this.Bar.Name = "Bar";
            this.Bar.Size = new Size(150, 24);
            this.Bar.TabIndex = 0;
            this.Controls.Add(this.Bar);

            //
            //VProgressBar
            //
            this.Name = "VProgressBar";
            this.Size = new Size(150, 24);
            this.Resize += this.VProgressBar_Resize;
        }

        public virtual void VProgressBar_Resize(object sender, EventArgs e)
        {
            // Both sizes start at 150 x 24 in InitializeComponent; after that, this handler keeps
            // them equal.
            this.Bar.Size = this.Size;
        }

        public virtual void PerformStep()
        {
            this.Bar.PerformStep();
        }

        public virtual void Increment(int value)
        {
            this.Bar.Increment(value);
        }
    }
}
