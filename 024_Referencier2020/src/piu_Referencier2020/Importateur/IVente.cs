/*
 * Sets up the sales import as an ExtracteurTable on ligvte by supplying the import type and the
 * table. It hands the chosen salesperson to the base through Fixe.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des ventes (ligvte), for the salesperson of the screen.
    /// </summary>
    public class IVente : ExtracteurTable
    {
        public IVente(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoSousFamille, string NoVendeur, bool Monnaies, string NoMonnaie, bool SansModifStock)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            // Runs after the base constructor; NoVendeur reaches Fixe for no_vendeur as received.
            Fixe("no_vendeur", NoVendeur);
        }

        public override TImp TypeImport
        {
            get { return TImp.VENTE; }
        }

        protected override string Table
        {
            get { return "ligvte"; }
        }
    }
}
