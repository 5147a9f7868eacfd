using System.Drawing;
using Parametre;
using utilitaires;

namespace MelnoBex.Block
{
    /// <summary>
    /// Dark and light shades of the user's window colour, for the flat "metro" panels and buttons.
    /// </summary>
    public static class MetroColor
    {
        static Color Fond()
        {
            if (CurrentUser.Params == null)
                return SystemColors.Control;
            return CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
        }

        public static Color FondFoncer()
        {
            return Drawsplus.HLS_Transform(Fond(), -25, 0);
        }

        public static Color FondClair()
        {
            return Drawsplus.HLS_Transform(Fond(), 25, 0);
        }
    }
}
