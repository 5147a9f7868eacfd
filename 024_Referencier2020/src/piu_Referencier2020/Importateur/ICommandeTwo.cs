/*
 * Reuses the whole ICommande order import and overrides only the import type it reports, so this
 * second layout is told apart from the first by TImp.COMMANDE_TWO.
 */
using System;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des commandes fournisseur, second file layout (entcde): as ICommande.
    /// </summary>
    public class ICommandeTwo : ICommande
    {
        /// <summary>
        /// All thirteen arguments go to ICommande in the same order, so a change to that
        /// constructor must be made here too.
        /// </summary>
        public ICommandeTwo(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoCollection, string NoMarque, string NoMagasin, DateTime DateCde, decimal CoefPa, DateTime DateLivraison, RepCommon.TypeCde TypeCde, bool Monnaies, string NoMonnaie)
            : base(Client, UserParams, OptionImp, NoReferencier, NoCollection, NoMarque, NoMagasin, DateCde, CoefPa, DateLivraison, TypeCde, Monnaies, NoMonnaie)
        {
        }

        public override TImp TypeImport
        {
            get { return TImp.COMMANDE_TWO; }
        }
    }
}
