using System;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// Options of the discount vouchers given for loyalty; their amount is rounded by
    /// <see cref="Arrondi"/>.
    /// </summary>
    [Serializable]
    public class OptionsBonCadeaux : OptionsBon
    {
        /// <summary>
        /// Lets the program give the rounding in force when a voucher has none of its own.
        /// </summary>
        public delegate void GetDefaultArrondiHandler(ref Arrondi DefaultArrondi);

        /// <summary>
        /// Asked each time a voucher without its own rounding reads it.
        /// </summary>
        public static event GetDefaultArrondiHandler GetDefaultArrondiEvent;

        private Arrondi _Arrondi;

        /// <summary>
        /// The voucher's own rounding if one was set, otherwise the one the program gives, and
        /// a rounding to the cent when it gives none.
        /// </summary>
        public Arrondi Arrondi
        {
            get
            {
                if (_Arrondi != null)
                    return _Arrondi;
                Arrondi defaultArrondi = null;
                GetDefaultArrondiEvent?.Invoke(ref defaultArrondi);
                return defaultArrondi ?? new Arrondi();
            }
            set { _Arrondi = value; }
        }
    }
}
