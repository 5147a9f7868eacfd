using System;
using System.Runtime.InteropServices;

namespace utilitaires
{
    /// <summary>
    /// Tells whether Windows draws the controls with a visual style, so that the controls paint
    /// themselves through VisualStyleRenderer only then.
    /// </summary>
    public static class ThemeRoutines
    {
        /// <summary>
        /// Parts of a spin control, as the visual style names them.
        /// </summary>
        public enum SPNP
        {
            Up = 1,
            Down = 2,
            Right = 3,
            Left = 4,
        }

        [DllImport("uxtheme.dll", EntryPoint = "IsThemeActive")]
        static extern bool NativeIsThemeActive();

        /// <summary>
        /// 1 when a visual style is active, 0 otherwise; always 0 away from Windows, where there is
        /// no uxtheme.
        /// </summary>
        public static int IsThemeActive()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return 0;
            try
            {
                return NativeIsThemeActive() ? 1 : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
