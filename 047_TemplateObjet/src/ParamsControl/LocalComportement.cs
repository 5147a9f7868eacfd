using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// How the program behaves for the session whose values it belongs to: number of decimals
    /// shown, rounding of amounts, theme of the windows.
    /// </summary>
    public class LocalComportement
    {
        /// <summary>
        /// The values this behaviour belongs to.
        /// </summary>
        public IParamsValues ParamsValues { get; private set; }

        /// <summary>
        /// Number of decimals shown for amounts; 2 by default.
        /// </summary>
        public int TailleDecimal { get; set; } = 2;

        /// <summary>
        /// Rounding of amounts; to the nearest cent by default.
        /// </summary>
        public Arrondi Arrondi { get; set; } = new Arrondi();

        /// <summary>
        /// Fonts and colours of the windows, read from the same values.
        /// </summary>
        public Theme Theme { get; private set; }

        public LocalComportement(IParamsValues paramsValues)
        {
            ParamsValues = paramsValues;
            Theme = new Theme(paramsValues);
        }
    }
}
