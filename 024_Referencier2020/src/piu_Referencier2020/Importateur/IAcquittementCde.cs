using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des acquittements de commandes: the orders (entcde) found by their code take the values of the line.
    /// </summary>
    public class IAcquittementCde : ExtracteurTable
    {
        public IAcquittementCde(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.ACQUITTEMENT_CDE; }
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
