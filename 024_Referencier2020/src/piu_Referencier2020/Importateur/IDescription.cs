using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des descriptions: the label and values of the models of the brand of the screen, by their code.
    /// </summary>
    public class IDescription : ExtracteurTable
    {
        public IDescription(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoMarque, string NoSite)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            Fixe("no_marque", NoMarque);
        }

        public override TImp TypeImport
        {
            get { return TImp.DESCRIPTION; }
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
