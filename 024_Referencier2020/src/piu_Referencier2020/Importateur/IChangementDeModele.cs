using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des changements de modèles: the models found by their code take the values of the line.
    /// </summary>
    public class IChangementDeModele : ExtracteurTable
    {
        public IChangementDeModele(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.CHGT_MODELE; }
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
