/*
 * Sets up the size import as an ExtracteurTable on libtaille with a two-column key. The
 * constructor passes its arguments to the base and does nothing else.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des tailles (libtaille): a size by its grid and label.
    /// </summary>
    public class ITaille : ExtracteurTable
    {
        public ITaille(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.TAILLE; }
        }

        protected override string Table
        {
            get { return "libtaille"; }
        }

        protected override string[] Cles
        {
            // A size is found by its grid and its label together, so the same label, say M, may
            // exist once in each grid.
            get { return new[] { "no_grille_taille", "libelle" }; }
        }
    }
}
