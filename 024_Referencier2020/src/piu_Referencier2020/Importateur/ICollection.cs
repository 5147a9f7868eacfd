/*
 * Sets up the collection import as an ExtracteurReference. The constructor passes its arguments
 * through unchanged, and the class adds only the import type and the mapping type.
 */
using norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des collections d'un fournisseur.
    /// </summary>
    public class ICollection : ExtracteurReference
    {
        public ICollection(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
        }

        public override TImp TypeImport
        {
            get { return TImp.COLLECTION; }
        }

        /// <summary>
        /// Goes with TImp.COLLECTION above; the two must change together.
        /// </summary>
        protected override MetierRefMapping.TypeRefMapping TypeMapping
        {
            get { return MetierRefMapping.TypeRefMapping.COLLECTION; }
        }
    }
}
