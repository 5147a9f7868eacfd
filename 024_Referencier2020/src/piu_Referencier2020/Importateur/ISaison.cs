/*
 * Sets up the season import as an ExtracteurReference. The constructor forwards its arguments
 * unchanged, and the class supplies only the import type and the mapping type.
 */
using norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des saisons d'un fournisseur.
    /// </summary>
    public class ISaison : ExtracteurReference
    {
        public ISaison(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
        }

        public override TImp TypeImport
        {
            get { return TImp.SAISON; }
        }

        /// <summary>
        /// Goes with TImp.SAISON above; the two must change together.
        /// </summary>
        protected override MetierRefMapping.TypeRefMapping TypeMapping
        {
            get { return MetierRefMapping.TypeRefMapping.SAISON; }
        }
    }
}
