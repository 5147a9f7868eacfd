/*
 * Sets up the gift voucher import as an ExtracteurTable by supplying the import type, the target
 * table and its key column. The constructor adds nothing to the base.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des chèques cadeaux (bon), by their code number.
    /// </summary>
    public class IChequeCad : ExtracteurTable
    {
        public IChequeCad(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.CHEQUE; }
        }

        protected override string Table
        {
            get { return "bon"; }
        }

        /// <summary>
        /// Each read builds a new one-element array, so a caller that alters it changes nothing
        /// here.
        /// </summary>
        protected override string[] Cles
        {
            get { return new[] { "no_code" }; }
        }
    }
}
