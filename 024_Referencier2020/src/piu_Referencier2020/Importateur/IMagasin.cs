/*
 * Sets up the store import as an ExtracteurTable with import type MAGASIN, the magasin table and
 * one key column. The constructor adds nothing to the base.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des magasins (magasin), by store code.
    /// </summary>
    public class IMagasin : ExtracteurTable
    {
        public IMagasin(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.MAGASIN; }
        }

        protected override string Table
        {
            get { return "magasin"; }
        }

        protected override string[] Cles
        {
            // A single key column, built as a new array on every read.
            get { return new[] { "code_magasin" }; }
        }
    }
}
