/*
 * Sets up the level 4 import as an ExtracteurReference. The constructor forwards its four
 * arguments unchanged, and the class supplies only the import type and the mapping type.
 */
using norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des niveaux 4 d'un fournisseur.
    /// </summary>
    public class INiveau4 : ExtracteurReference
    {
        public INiveau4(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
        }

        public override TImp TypeImport
        {
            get { return TImp.NIVEAU_4; }
        }

        /// <summary>
        /// Goes with TImp.NIVEAU_4 above; the two must change together.
        /// </summary>
        protected override MetierRefMapping.TypeRefMapping TypeMapping
        {
            get { return MetierRefMapping.TypeRefMapping.NIVEAU4; }
        }
    }
}
