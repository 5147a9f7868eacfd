using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des commandes fournisseur, second file layout (entcde): as ICommande.
    /// </summary>
    public class ICommandeTwo : ExtracteurTable
    {
        public ICommandeTwo(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoCollection, string NoMarque, string NoMagasin, DateTime DateCde, decimal CoefPa, DateTime DateLivraison, RepCommon.TypeCde TypeCde, bool Monnaies, string NoMonnaie)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            Fixe("no_collection", NoCollection);
            Fixe("no_magasin", NoMagasin);
            Fixe("date_ent", DateCde);
            Fixe("flag_type", (int)TypeCde);
        }

        public override TImp TypeImport
        {
            get { return TImp.COMMANDE_TWO; }
        }

        protected override string Table
        {
            get { return "entcde"; }
        }

        protected override string[] Cles
        {
            get { return new[] { "code_ent" }; }
        }
    }
}
