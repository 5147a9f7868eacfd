using System;

namespace TemplateObjet
{
    /// <summary>
    /// Parties du libellé d'un article vendu (LocalComportement.OptionVente), in this order: the
    /// model code in capitals, the supplier's long label, the brand, the four levels, the
    /// criterion, the size.
    /// </summary>
    [Flags]
    public enum TypeAffichageVte
    {
        MajusculeDansItemVente = 1,
        LibelleLongFournisseur = 2,
        MarqueaucodeMODELE = 4,
        H3CommaH1CommaH2CommaH4 = 8,
        TailleEnVente = 16,
        LibelleSousFamille = 32,
    }
}
