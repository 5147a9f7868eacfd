/*
 * Sets up the referencer import as an ExtracteurTable on param_referencier. The class adds the
 * import type, the table and one key column to the base.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des référenciers (param_referencier), by label.
    /// </summary>
    public class IReferencier : ExtracteurTable
    {
        public IReferencier(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.REFERENCIER; }
        }

        protected override string Table
        {
            get { return "param_referencier"; }
        }

        protected override string[] Cles
        {
            // A single key column, returned as a new array on each read.
            get { return new[] { "libelle" }; }
        }
    }
}
