using System.ComponentModel;
namespace Referencier2020.TableRef
{
    partial class RefMappage
    {
        private System.ComponentModel.IContainer components;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.bFournisseur = new Browse.BrowseColumnHeader();
            this.bReferencier = new Browse.BrowseColumnHeader();
            this.bChamp = new Browse.BrowseColumnHeader();
            this.bRef = new Browse.BrowseColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).BeginInit();
            this.vTabControl.SuspendLayout();
            this.vTabPageMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // vSeparator1
            // 
            this.vSeparator1.Size = new System.Drawing.Size(454, 16);
            this.vToolTip.SetToolTip(this.vSeparator1, "");
            // 
            // vSeparator2
            // 
            this.vSeparator2.Size = new System.Drawing.Size(510, 16);
            this.vToolTip.SetToolTip(this.vSeparator2, "");
            // 
            // vLabelTxt
            // 
            this.vLabelTxt.Size = new System.Drawing.Size(446, 40);
            this.vLabelTxt.Text = "";
            this.vToolTip.SetToolTip(this.vLabelTxt, "");
            // 
            // vButtonClose
            // 
            this.vButtonClose.Location = new System.Drawing.Point(443, 249);
            this.vToolTip.SetToolTip(this.vButtonClose, "Ferme la fenêtre");
            // 
            // vButtonSelect
            // 
            this.vButtonSelect.Location = new System.Drawing.Point(346, 249);
            this.vToolTip.SetToolTip(this.vButtonSelect, "Sélectionne l\'élément");
            // 
            // vButtonCreate
            // 
            this.vToolTip.SetToolTip(this.vButtonCreate, "Crée un nouvel enregistrement");
            // 
            // vButtonModify
            // 
            this.vToolTip.SetToolTip(this.vButtonModify, "Modifie l\'enregistrement actuellement sélectionné");
            // 
            // vButtonDelete
            // 
            this.vToolTip.SetToolTip(this.vButtonDelete, "Supprime l\'enregistrement actuellement sélectionné");
            // 
            // vPictureBox
            // 
            this.vPictureBox.ImageFromIconPack = "ParamCategorie";
            this.vToolTip.SetToolTip(this.vPictureBox, "");
            // 
            // vTabControl
            // 
            this.vTabControl.Size = new System.Drawing.Size(510, 177);
            this.vToolTip.SetToolTip(this.vTabControl, "");
            // 
            // vTabPageMain
            // 
            this.vTabPageMain.Size = new System.Drawing.Size(502, 151);
            this.vToolTip.SetToolTip(this.vTabPageMain, "");
            // 
            // browse
            // 
            this.browse.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bFournisseur,
            this.bReferencier,
            this.bChamp,
            this.bRef});
            this.browse.GuidBrowse = "{2F8F4BB8-AFE4-41E6-B58F-A5F0E5A7196C}";
            this.browse.Rights = IOLicence.CSTRights.Right_Common;
            this.browse.Size = new System.Drawing.Size(502, 151);
            this.browse.TailleHeader = 20;
            this.browse.Tailleligne = 18;
            this.browse.TailleSupHeader = 20;
            this.vToolTip.SetToolTip(this.browse, "");
            this.browse.TypeFormSaisie = "Referencier2020.TableRef.SaisieRef, Referencier2020";
            this.browse.EventCreation += new Listes.EventData(this.browse_EventCreation);
            this.browse.EventModification += new Listes.EventData(this.browse_EventCreation);
            this.browse.EventSuppression += new Listes.EventData(this.browse_EventCreation);
            // 
            // bFournisseur
            // 
            this.bFournisseur.AutoGt = true;
            this.bFournisseur.ChampSQL = "f.nom";
            this.bFournisseur.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bFournisseur.ColForeColor = System.Drawing.Color.Black;
            this.bFournisseur.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bFournisseur.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bFournisseur.IconPackImg = null;
            this.bFournisseur.ListView = this.browse;
            this.bFournisseur.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bFournisseur.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bFournisseur.Text = "Founisseurs";
            this.bFournisseur.Width = 90;
            // 
            // bReferencier
            // 
            this.bReferencier.AutoGt = true;
            this.bReferencier.ChampSQL = "pr.libelle";
            this.bReferencier.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bReferencier.ColForeColor = System.Drawing.Color.Black;
            this.bReferencier.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bReferencier.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bReferencier.IconPackImg = null;
            this.bReferencier.ListView = this.browse;
            this.bReferencier.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bReferencier.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bReferencier.Text = "Référenciers";
            this.bReferencier.Width = 90;
            // 
            // bChamp
            // 
            this.bChamp.AutoGt = true;
            this.bChamp.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bChamp.ColForeColor = System.Drawing.Color.Black;
            this.bChamp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bChamp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bChamp.IconPackImg = null;
            this.bChamp.ListView = this.browse;
            this.bChamp.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bChamp.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bChamp.Text = "Champs dans le référencier";
            this.bChamp.Width = 157;
            // 
            // bRef
            // 
            this.bRef.AutoGt = true;
            this.bRef.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bRef.ColForeColor = System.Drawing.Color.Black;
            this.bRef.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bRef.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bRef.IconPackImg = null;
            this.bRef.ListView = this.browse;
            this.bRef.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bRef.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bRef.Width = 102;
            // 
            // RefMappage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(526, 286);
            this.Intro = "";
            this.Name = "RefMappage";
            this.Picture = "ParamCategorie";
            this.Rights = IOLicence.CSTRights.Right_Liste_Ref;
            this.Text = "RefMappage";
            this.vToolTip.SetToolTip(this, "");
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).EndInit();
            this.vTabControl.ResumeLayout(false);
            this.vTabPageMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        protected Browse.BrowseColumnHeader bFournisseur;
        protected Browse.BrowseColumnHeader bReferencier;
        protected Browse.BrowseColumnHeader bChamp;
        protected Browse.BrowseColumnHeader bRef;
    }
}
