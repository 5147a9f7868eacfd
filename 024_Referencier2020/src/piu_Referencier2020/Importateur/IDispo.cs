/*
 * Sets up the availability import as an ExtracteurTable on the modele table, keyed by code_modele.
 * It passes the chosen brand to the base through Fixe.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des disponibilités: the models of the brand of the screen, by their code.
    /// </summary>
    public class IDispo : ExtracteurTable
    {
        public IDispo(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoMarque)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            // Called once the base constructor is done; NoMarque reaches Fixe for no_marque
            // unchanged.
            Fixe("no_marque", NoMarque);
        }

        public override TImp TypeImport
        {
            get { return TImp.DISPO; }
        }

        protected override string Table
        {
            get { return "modele"; }
        }

        protected override string[] Cles
        {
            get { return new[] { "code_modele" }; }
        }
    }
}
