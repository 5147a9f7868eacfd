using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// How the program behaves for the session whose values it belongs to: number of decimals
    /// shown, rounding of amounts.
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

        public LocalComportement(IParamsValues paramsValues)
        {
            ParamsValues = paramsValues;
        }
    }
}
