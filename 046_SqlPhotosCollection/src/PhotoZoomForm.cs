/*
 * Shows one photo in a borderless, topmost window centred on screen and closes when the window or
 * the picture is clicked. The constructor sizes the window to fit the photo, keeping its aspect
 * ratio. Load then draws a scaled copy at the picture box's final size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SqlPhotosCollection
{
  internal class PhotoZoomForm : Form
  {
    private System.ComponentModel.IContainer components;
    private MelnoBex.VPictureBox vPictureBox1;
    private Image Img;
    public PhotoZoomForm()
    {
      InitializeComponent();
    }
    public PhotoZoomForm(Image img)
    {
      InitializeComponent();
      Img = img;
      // Uses the screen under the mouse pointer, minus a margin. Example: a 1920x1080 screen gives
      // 1888x1016, a ratio of about 1.858. A 4000x3000 photo has a ratio of 1.333, which is
      // smaller, so the width becomes 1016*1.333, about 1354, and the height stays 1016.
      Rectangle r = Screen.GetBounds(MousePosition);
      r.Width -= 32;
      r.Height -= 64;

      double ecran = (double)r.Width / r.Height;
      double photo = (double)Img.Width / Img.Height;

      if (photo < ecran)
      {
        r.Width = (int)(r.Height * photo);
      }
      else
      {
        r.Height = (int)(r.Width / photo);
      }

      this.Width = r.Width;
      this.Height = r.Height;
    }

    private void PhotoZoomForm_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void vPictureBox1_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void PhotoZoomForm_Load(object sender, EventArgs e)
    {
      // Scaling happens here rather than in the constructor because the picture box is anchored on
      // all sides. By now it has grown with the resized window.
      vPictureBox1.Image = Diaporama.GetScaledImg(Img, vPictureBox1.Width, vPictureBox1.Height);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Code généré par le Concepteur Windows Form

    /// <summary>
    /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
    /// le contenu de cette méthode avec l'éditeur de code.
    /// </summary>
    private void InitializeComponent()
    {
      this.vPictureBox1 = new MelnoBex.VPictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.vPictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // vPictureBox1
      // 
      this.vPictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.vPictureBox1.BackColor = System.Drawing.SystemColors.ControlDark;
      this.vPictureBox1.ImageFromIconPack = null;
      this.vPictureBox1.Location = new System.Drawing.Point(1, 1);
      this.vPictureBox1.Name = "vPictureBox1";
      this.vPictureBox1.Size = new System.Drawing.Size(238, 238);
      this.vPictureBox1.TabIndex = 0;
      this.vPictureBox1.TabStop = false;
      this.vPictureBox1.Click += new System.EventHandler(this.vPictureBox1_Click);
      // 
      // PhotoZoomForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Black;
      this.ClientSize = new System.Drawing.Size(240, 240);
      this.Controls.Add(this.vPictureBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PhotoZoomForm";
      this.ShowIcon = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "PhotoZoomForm";
      this.TopMost = true;
      this.Load += new System.EventHandler(this.PhotoZoomForm_Load);
      this.Click += new System.EventHandler(this.PhotoZoomForm_Click);
      ((System.ComponentModel.ISupportInitialize)(this.vPictureBox1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

  }
}
