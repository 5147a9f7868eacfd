using System;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// A rounding rule for amounts: a step, for example 0.05, and a direction.
    /// </summary>
    [Serializable]
    public class Arrondi : AutoObject
    {
        public enum TSens
        {
            Proche,
            Superieur,
            Inferieur,
        }

        /// <summary>
        /// Amounts become multiples of this step; 0.01 by default. Zero or less leaves them as
        /// they are.
        /// </summary>
        public decimal Pas { get; set; } = 0.01m;

        /// <summary>
        /// To the nearest multiple by default, halves away from zero.
        /// </summary>
        public TSens Sens { get; set; } = TSens.Proche;

        /// <summary>
        /// For example 12.37 with a step of 0.05 gives 12.35 to the nearest, 12.40 up and 12.35
        /// down.
        /// </summary>
        public decimal Appliquer(decimal montant)
        {
            if (Pas <= 0)
                return montant;
            decimal nb = montant / Pas;
            switch (Sens)
            {
                case TSens.Superieur:
                    nb = Math.Ceiling(nb);
                    break;
                case TSens.Inferieur:
                    nb = Math.Floor(nb);
                    break;
                default:
                    nb = Math.Round(nb, MidpointRounding.AwayFromZero);
                    break;
            }
            return nb * Pas;
        }
    }
}
