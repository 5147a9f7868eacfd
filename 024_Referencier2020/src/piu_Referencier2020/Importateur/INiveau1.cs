/*
 * Sets up the level 1 import as an ExtracteurReference. The constructor passes its four arguments
 * through unchanged, and the class adds only the import type and the mapping type.
 */
using norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des niveaux 1 d'un fournisseur.
    /// </summary>
    public class INiveau1 : ExtracteurReference
    {
        public INiveau1(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
        }

        public override TImp TypeImport
        {
            get { return TImp.NIVEAU_1; }
        }

        /// <summary>
        /// Goes with TImp.NIVEAU_1 above; the two must change together.
        /// </summary>
        protected override MetierRefMapping.TypeRefMapping TypeMapping
        {
            get { return MetierRefMapping.TypeRefMapping.NIVEAU1; }
        }
    }
}
