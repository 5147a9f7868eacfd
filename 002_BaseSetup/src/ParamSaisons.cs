/*
 * Sets up the seasons management window, a ManagingWindow whose browse list reads the "saison"
 * table keyed on "no_saison". The list shows a single "Libellé" column bound to "libelle", and
 * records are entered through the form type BaseSetup.ParamSaisonsModif, which is named by string.
 */
using RepCommon;
using RepMetier;
using RepGestionSQL;
using System.Windows.Forms;  
using System.Drawing;
using RepGestionBase;
using Templates;
using Browse;
using IOLicence;
using RepClient;
using System.Data.SqlClient;
using Listes;

namespace BaseSetup
{
	public class ParamSaisons: ManagingWindow
	{
		private System.ComponentModel.IContainer components;
		private Browse.BrowseColumnHeader browseColumnHeader1;

		public ParamSaisons()
		{
			//
			// Requis pour la prise en charge du concepteur Windows Forms
			//
			InitializeComponent();

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.browseColumnHeader1 = new Browse.BrowseColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).BeginInit();
            this.vTabControl.SuspendLayout();
            this.vTabPageMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // vSeparator1
            // 
            this.vSeparator1.Size = new System.Drawing.Size(449, 16);
            this.vToolTip.SetToolTip(this.vSeparator1, "");
            // 
            // vSeparator2
            // 
            this.vSeparator2.Location = new System.Drawing.Point(8, 245);
            this.vSeparator2.Size = new System.Drawing.Size(505, 16);
            this.vToolTip.SetToolTip(this.vSeparator2, "");
            // 
            // vLabelTxt
            // 
            this.vLabelTxt.Size = new System.Drawing.Size(449, 40);
            this.vLabelTxt.Text = "Gérer ici les saisons.";
            this.vToolTip.SetToolTip(this.vLabelTxt, "");
            // 
            // vButtonClose
            // 
            this.vButtonClose.Location = new System.Drawing.Point(438, 261);
            this.vToolTip.SetToolTip(this.vButtonClose, "Ferme la fenêtre");
            // 
            // vButtonSelect
            // 
            this.vButtonSelect.Location = new System.Drawing.Point(341, 261);
            this.vToolTip.SetToolTip(this.vButtonSelect, "Sélectionner l\'élément");
            // 
            // vButtonCreate
            // 
            this.vButtonCreate.Location = new System.Drawing.Point(8, 261);
            this.vToolTip.SetToolTip(this.vButtonCreate, "Créer un nouvel enregistrement");
            // 
            // vButtonModify
            // 
            this.vButtonModify.Location = new System.Drawing.Point(88, 261);
            this.vToolTip.SetToolTip(this.vButtonModify, "Modifie l\'enregistrement actuellement sélectionné");
            // 
            // vButtonDelete
            // 
            this.vButtonDelete.Location = new System.Drawing.Point(168, 261);
            this.vToolTip.SetToolTip(this.vButtonDelete, "Supprime l\'enregistrement actuellement sélectionné");
            // 
            // vPictureBox
            // 
            this.vPictureBox.ImageFromIconPack = "paramSaison";
            this.vToolTip.SetToolTip(this.vPictureBox, "");
            // 
            // vTabControl
            // 
            this.vTabControl.Size = new System.Drawing.Size(509, 183);
            this.vToolTip.SetToolTip(this.vTabControl, "");
            // 
            // vTabPageMain
            // 
            this.vTabPageMain.Size = new System.Drawing.Size(501, 157);
            this.vToolTip.SetToolTip(this.vTabPageMain, "");
            // 
            // browse
            // 
            this.browse.Columns.AddRange(new Listes.BColumnHeader[] {
            this.browseColumnHeader1});
            this.browse.SauveIcone = true;
            this.browse.Size = new System.Drawing.Size(501, 157);
            this.browse.SqlAddTable = "saison";
            this.browse.SqlChampDeReference = "no_saison";
            this.browse.GuidBrowse = "{7EA2E4BA-E4E1-46F9-A57C-D281771ACC3A}";
            this.browse.TailleHeader = 20;
            this.browse.Tailleligne = 18;
            this.vToolTip.SetToolTip(this.browse, "");
            this.browse.TypeFormSaisie = "BaseSetup.ParamSaisonsModif, BaseSetup";
            // 
            // browseColumnHeader1
            // 
            this.browseColumnHeader1.ChampSQL = "libelle";
            this.browseColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader1.IconPackImg = null;
            this.browseColumnHeader1.ImageIndex = 0;
            this.browseColumnHeader1.ListView = this.browse;
            this.browseColumnHeader1.PosIndex = 0;
            this.browseColumnHeader1.Text = "Libellé";
            this.browseColumnHeader1.Width = 120;
            // 
            // ParamSaisons
            // 
            this.ClientSize = new System.Drawing.Size(521, 291);
            this.Intro = "Gérer ici les saisons.";
            this.MinimumSize = new System.Drawing.Size(529, 325);
            this.Name = "ParamSaisons";
            this.Picture = "paramSaison";
            this.Rights = IOLicence.CSTRights.Everything;
            this.Text = "Fenêtre des saisons";
            this.vToolTip.SetToolTip(this, "");
            this.Controls.SetChildIndex(this.vLabelTxt, 0);
            this.Controls.SetChildIndex(this.vButtonSelect, 0);
            this.Controls.SetChildIndex(this.vButtonClose, 0);
            this.Controls.SetChildIndex(this.vSeparator2, 0);
            this.Controls.SetChildIndex(this.vButtonCreate, 0);
            this.Controls.SetChildIndex(this.vButtonModify, 0);
            this.Controls.SetChildIndex(this.vButtonDelete, 0);
            this.Controls.SetChildIndex(this.vPictureBox, 0);
            this.Controls.SetChildIndex(this.vSeparator1, 0);
            this.Controls.SetChildIndex(this.vTabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).EndInit();
            this.vTabControl.ResumeLayout(false);
            this.vTabPageMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
