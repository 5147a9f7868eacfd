/*
 * Sets up the sub-family import as an ExtracteurTable on sous_famille with one key column. The
 * constructor adds nothing to the base.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des sous-familles (sous_famille), by code.
    /// </summary>
    public class ISous_Famille : ExtracteurTable
    {
        public ISous_Famille(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.SOUS_FAMILLE; }
        }

        protected override string Table
        {
            get { return "sous_famille"; }
        }

        protected override string[] Cles
        {
            // A single key column, built as a new array on every read, so callers cannot alter it.
            get { return new[] { "code_sous_famille" }; }
        }
    }
}
