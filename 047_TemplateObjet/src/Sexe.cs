using System.ComponentModel;

namespace TemplateObjet
{
    /// <summary>
    /// Sexe d'une personne (membre, vendeur), stored as its number.
    /// </summary>
    public enum Sexe
    {
        [Description("Homme")]
        Homme = 0,

        [Description("Femme")]
        Femme = 1,
    }
}
