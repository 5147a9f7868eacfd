using System.ComponentModel;

namespace TemplateObjet
{
    /// <summary>
    /// Compte d'une famille de clients, stored in bit 0 of familleclient.flag: one account per
    /// member, or one account shared by the family.
    /// </summary>
    public enum TypeCompte
    {
        [Description("Compte unique par membre")]
        Unique = 0,

        [Description("Compte commun à la famille")]
        Famille = 1,
    }
}
