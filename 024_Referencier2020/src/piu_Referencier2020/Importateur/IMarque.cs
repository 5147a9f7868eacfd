/*
 * Sets up the brand import as an ExtracteurReference. The constructor forwards its arguments
 * unchanged, and the class supplies only the import type and the mapping type.
 */
using norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des marques d'un fournisseur.
    /// </summary>
    public class IMarque : ExtracteurReference
    {
        public IMarque(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
        }

        public override TImp TypeImport
        {
            get { return TImp.MARQUE; }
        }

        /// <summary>
        /// Goes with TImp.MARQUE above; the two must change together.
        /// </summary>
        protected override MetierRefMapping.TypeRefMapping TypeMapping
        {
            get { return MetierRefMapping.TypeRefMapping.MARQUE; }
        }
    }
}
