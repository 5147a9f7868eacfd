/*
 * Extends PictureBox so its image can be named from the icon pack instead of being set directly.
 * At run time, the ImageFromIconPack setter loads the picture through LoadPack.Images at size 64
 * and stores it in Image. In design mode the setter clears Image, and OnPaint draws the named
 * picture itself on each paint. The background is always cleared with the parent's back color.
 */
using System;

using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Parametre;
using MelnoBex.Designers;
using LoadResources;

namespace MelnoBex
{
    public class VPictureBox : PictureBox
    {
        private bool _Translucide = false;
        /// <summary>
        /// Write-only. The setter stores the flag and repaints only in design mode.
        /// </summary>
        public bool Translucide { set { _Translucide = value; if (Params.DesignMode) Invalidate(); } }

        private string iconPackImg;
        [Editor(typeof(LoadPackImageDesigner), typeof(UITypeEditor)), Description("Image puisée dans l'IconPack"), Category("Apparence"), Browsable(true), DefaultValue("")]
        public string ImageFromIconPack { get { return this.iconPackImg; } set
            {
                this.iconPackImg = value;
                // A null or blank name leaves Image unchanged.
                if (this.iconPackImg != null)
                    if (this.iconPackImg.Trim() != "")
                        if (global::Parametre.Params.DesignMode == true)
                        {
                            // Clearing Image and invalidating the control with its children lets
                            // OnPaint draw the pack picture itself in the designer.
                            this.Image = null;
                            this.Invalidate(this.ClientRectangle, true);
                        }
                        else
                        {
                            this.Image = LoadResources.LoadPack.Images(this.iconPackImg, 64);
                        }
            } }

        public VPictureBox()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            //Initialisations requises pour le Concepteur
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Parent.BackColor is read with no null check, so the control needs a parent before
            // its background is painted.
            pevent.Graphics.Clear(Parent.BackColor);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (global::Parametre.Params.DesignMode == true)
                if (this.iconPackImg != null)
                {
                    base.OnPaint(pe);

                    if (this.iconPackImg.Trim() != "")
                    {
                        Image Img = LoadPack.Images(this.iconPackImg);
                        if (Img == null)
                        {
                            // An unknown name is cleared, so later paints skip the lookup and draw
                            // only the base picture box.
                            this.iconPackImg = "";
                        }
                        else
                        {
                            // StretchImage fills the client area. Any other mode draws the picture
                            // from the top-left corner without fitting it to the control.
                            if (this.SizeMode == PictureBoxSizeMode.StretchImage)
                            {
                                pe.Graphics.DrawImage(Img, this.ClientRectangle);
                            }
                            else
                            {
                                pe.Graphics.DrawImage(Img, this.ClientRectangle.Location);
                            }
                        }
                    }
                }
                else
                    base.OnPaint(pe);
            else
                base.OnPaint(pe);
        }
    }
}
