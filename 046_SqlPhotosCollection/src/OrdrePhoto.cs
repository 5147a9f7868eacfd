/*
 * Shows a list of photos and hands them back in the order the list holds when the dialog closes.
 * The constructor loads the photos into the list and gives each one a thumbnail style. The
 * designer code binds a swap button and a drag-dropper to that same list. The OK and cancel
 * buttons only set DialogResult and close. The caller checks that result and then reads Photos.
 */
using AvForm;
using Listes;
using Listes.DragDroppers;
using static norroZo.Utilitaire.MetierSequencePhoto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelnoBex.Templates;

namespace SqlPhotosCollection
{
  public class OrdrePhoto : VForm
  {
    /// <summary>
    /// Variable nécessaire au concepteur.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private ListPhotos listPhotos1;
    private VButtonTemplate vAnnuler;
    private VButtonTemplate vOk;
    private BoutonSwap boutonSwap1;
    private ListDragDropper listDragDropper1;
    private BColumnHeader bColumnHeader1;

    public List<Photo> Photos
    {
      // Builds a new list on each call by walking the rows in their current display order and
      // casting each row's reference object back to a Photo.
      get
      {
        List<Photo> list = new List<Photo>();
        foreach (BListViewItem item in listPhotos1.Items)
        {
          list.Add((Photo)listPhotos1.GetChampDeReference(item));
        }
        return list;
      }
    }

    public OrdrePhoto()
    {
      InitializeComponent();
    }

    public OrdrePhoto(List<Photo> Photos)
      : this()
    {
      this.listPhotos1.Liste = Photos;
      // Each photo gets its own style, loaded as a 128 thumbnail, and is keyed by its
      // MagicRef.Magic value. Indexes start at 2 and go up by one per photo.
      int i = 2;
      foreach (Photo p in Photos)
      {
        BStyle st = new BStyle();
        st.Image = LoadResources.LoadPack.RetailImg(p.Image, (int)128);
        this.listPhotos1.StyleCase.Add(st);
        this.listPhotos1.DicStyle.Add(p.MagicRef.Magic, i++);
      }
    }

    private void vAnnuler_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    private void vOk_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
      this.Close();
    }


    /// <summary>
    /// Nettoyage des ressources utilisées.
    /// </summary>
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
      this.vAnnuler = new MelnoBex.Templates.VButtonTemplate();
      this.vOk = new MelnoBex.Templates.VButtonTemplate();
      this.boutonSwap1 = new Listes.DragDroppers.BoutonSwap();
      this.listPhotos1 = new SqlPhotosCollection.ListPhotos();
      this.bColumnHeader1 = new Listes.BColumnHeader();
      this.listDragDropper1 = new Listes.DragDroppers.ListDragDropper();
      this.SuspendLayout();
      // 
      // vAnnuler
      // 
      this.vAnnuler.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Assistant;
      this.vAnnuler.Location = new System.Drawing.Point(245, 415);
      this.vAnnuler.Name = "vAnnuler";
      this.vAnnuler.TabIndex = 3;
      this.vToolTip.SetToolTip(this.vAnnuler, "Annule la modification des données et revient aux valeurs précédentes");
      this.vAnnuler.UseVisualStyleBackColor = true;
      this.vAnnuler.Click += new System.EventHandler(this.vAnnuler_Click);
      // 
      // vOk
      // 
      this.vOk.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Ok;
      this.vOk.Location = new System.Drawing.Point(164, 415);
      this.vOk.Name = "vOk";
      this.vOk.TabIndex = 2;
      this.vToolTip.SetToolTip(this.vOk, "Valide les modifications et ferme la fenêtre");
      this.vOk.UseVisualStyleBackColor = true;
      this.vOk.Click += new System.EventHandler(this.vOk_Click);
      // 
      // boutonSwap1
      // 
      this.boutonSwap1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.boutonSwap1.BackColor = System.Drawing.SystemColors.Control;
      this.boutonSwap1.Liste = this.listPhotos1;
      this.boutonSwap1.Location = new System.Drawing.Point(300, 5);
      this.boutonSwap1.Name = "boutonSwap1";
      this.boutonSwap1.Size = new System.Drawing.Size(20, 404);
      this.boutonSwap1.TabIndex = 1;
      this.vToolTip.SetToolTip(this.boutonSwap1, "");
      // 
      // listPhotos1
      // 
      this.listPhotos1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.listPhotos1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
      this.listPhotos1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
      this.listPhotos1.BClone = null;
      this.listPhotos1.BCreer = null;
      this.listPhotos1.BModifier = null;
      this.listPhotos1.BSelect = null;
      this.listPhotos1.BSupprimer = null;
      this.listPhotos1.ColorDisable = System.Drawing.SystemColors.GrayText;
      this.listPhotos1.ColorFondTotal = System.Drawing.SystemColors.Window;
      this.listPhotos1.ColorGrille = System.Drawing.Color.LightGray;
      this.listPhotos1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
      this.listPhotos1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
      this.listPhotos1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
      this.listPhotos1.ColorTotal = System.Drawing.SystemColors.WindowText;
      this.listPhotos1.ColumnMove = false;
      this.listPhotos1.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bColumnHeader1});
      this.listPhotos1.FenetrePop = false;
      this.listPhotos1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
      this.listPhotos1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
      this.listPhotos1.HeaderCliquable = false;
      this.listPhotos1.HeaderVisible = false;
      this.listPhotos1.Location = new System.Drawing.Point(5, 5);
      this.listPhotos1.Metro = false;
      this.listPhotos1.Name = "listPhotos1";
      this.listPhotos1.SelectNiveauTree = 0;
      this.listPhotos1.Size = new System.Drawing.Size(289, 404);
      this.listPhotos1.TabIndex = 0;
      this.listPhotos1.TailleHeader = 20;
      this.listPhotos1.Tailleligne = 132;
      this.listPhotos1.TailleLigneAuto = false;
      this.listPhotos1.TailleSupHeader = 20;
      this.listPhotos1.Text = "listPhotos1";
      this.vToolTip.SetToolTip(this.listPhotos1, "");
      this.listPhotos1.TreeColumn = null;
      this.listPhotos1.TypeFormSaisie = "";
      // 
      // bColumnHeader1
      // 
      this.bColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
      this.bColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
      this.bColumnHeader1.IconPackImg = null;
      this.bColumnHeader1.ListView = this.listPhotos1;
      this.bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
      this.bColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.bColumnHeader1.Width = 240;
      // 
      // listDragDropper1
      // 
      this.listDragDropper1.ParentListView = this.listPhotos1;
      this.listDragDropper1.Restriction = Listes.DragDroppers.ListDragDropper.RestrictMode.ItemsOnly;
      // 
      // OrdrePhoto
      // 
      this.AcceptButton = this.vOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.vAnnuler;
      this.ClientSize = new System.Drawing.Size(325, 450);
      this.Controls.Add(this.boutonSwap1);
      this.Controls.Add(this.vOk);
      this.Controls.Add(this.vAnnuler);
      this.Controls.Add(this.listPhotos1);
      this.MinimumSize = new System.Drawing.Size(341, 489);
      this.Name = "OrdrePhoto";
      this.Text = "Changement de l\'ordre des photos";
      this.vToolTip.SetToolTip(this, "");
      this.ResumeLayout(false);

    }
    #endregion
  }
}
