/*
 * Replaces VPanel's theme step at run time with a dark MetroColor background, skipping VPanel's
 * font and user-parameter checks.
 */
using Parametre;
using TemplateObjet;
using MelnoBex.Block;

namespace MelnoBex
{
    public class VPanelTools : VPanel
    {
        /// <summary>
        /// Unlike VPanel, this does not check the current user's parameters; it needs only that the
        /// code is not in design mode.
        /// </summary>
        public override void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode == false)
            {
                this.BackColor = MetroColor.FondFoncer();
                VUserControl.IUpDateIUControl(this, UserConfort);
            }
        }

    }
}
