using System;
using System.ComponentModel;

namespace sydaZo.PrestaShop.Utilitaires
{
    /// <summary>
    /// Genre d'un modèle, stored in modele.flag.
    /// </summary>
    [Flags]
    public enum TypeModeles
    {
        [Description("Article")]
        Article = 0,

        [Description("Service (sans stock)")]
        Service = 1,
    }
}
