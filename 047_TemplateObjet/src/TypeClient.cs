using System.ComponentModel;

namespace TemplateObjet
{
    /// <summary>
    /// Type d'une famille de clients, stored in the bits 1 to 4 (mask 30) of familleclient.flag.
    /// </summary>
    public enum TypeClient
    {
        [Description("Particulier")]
        Particulier = 0,

        [Description("Personnel")]
        Personnel = 2,

        [Description("Entreprise")]
        Entreprise = 4,

        [Description("Personne morale")]
        PersonneMorale = 8,
    }
}
