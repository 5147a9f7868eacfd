/*
 * Sets up the size grid import as an ExtracteurTable on grille_taille with one key column. The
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
    /// Importation des grilles de tailles (grille_taille), by label.
    /// </summary>
    public class ITailleGrille : ExtracteurTable
    {
        public ITailleGrille(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.GRILLE_TAILLE; }
        }

        protected override string Table
        {
            get { return "grille_taille"; }
        }

        protected override string[] Cles
        {
            // Keyed on the label alone, in a new array built on each read.
            get { return new[] { "libelle" }; }
        }
    }
}
