/*
 * Sets up the parcel import as an ExtracteurTable that supplies only the import type and the table
 * name. The constructor passes its arguments straight to the base.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des colis (si_colis).
    /// </summary>
    public class IColis : ExtracteurTable
    {
        public IColis(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.COLIS; }
        }

        /// <summary>
        /// There is no Cles override here, so the key columns are the ones ExtracteurTable defines.
        /// </summary>
        protected override string Table
        {
            get { return "si_colis"; }
        }
    }
}
