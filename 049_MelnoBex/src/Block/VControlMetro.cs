/*
 * Theme-aware containers. VPanelMetro takes the light background colour. VSplitContainerMetro
 * applies the theme font and background, and gives one panel a shade shifted by -7 through
 * HLS_Transform. It then restores the orientation and position, and updates both panels. Both
 * return early at design time or when no user settings are loaded.
 */
using System.Windows.Forms;

namespace MelnoBex.Block
{
    public class VPanelMetro : VPanel
    {
		public override void UpdateIU(TemplateObjet.UserConfort UserConfort)
        {
			if (Parametre.Params.DesignMode || Parametre.CurrentUser.Params == null) 
				return;
			BackColor = MetroColor.FondClair();
			VUserControl.IUpDateIUControl(this, UserConfort);
		}
	}

	public class VSplitContainerMetro : VSplitContainer
	{
		private bool _Inverser = false;

		public bool Inverser
		{
			get
			{
				return _Inverser;
			}
			set
			{
				_Inverser = value;
			}
		}

		public override void UpdateIU(TemplateObjet.UserConfort UserConfort)
		{
			// Unlike the panel, this also requires a non-null UserConfort.
			if (Parametre.Params.DesignMode || UserConfort == null || Parametre.CurrentUser.Params == null || Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1 == null)
				return;

			Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;

			// In both branches the container's BackColor matches Panel2; Inverser only chooses
			// which panel gets the shifted shade.
			if (_Inverser)
			{
				Panel2.BackColor = utilitaires.Drawsplus.HLS_Transform(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1, -7, 0);
				Panel1.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;

				BackColor = Panel2.BackColor;
			}
			else
			{
				BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
				Panel1.BackColor = utilitaires.Drawsplus.HLS_Transform(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1, -7, 0);
				Panel2.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
			}

			// Runs after the colours are set and before the panels are updated; _ModeLecture is
			// cleared last.
			SauvOrientationPos(UserConfort);
			VUserControl.IUpDateIUControl(Panel1, UserConfort);
			VUserControl.IUpDateIUControl(Panel2, UserConfort);
			_ModeLecture = false;
		}
	}
}
