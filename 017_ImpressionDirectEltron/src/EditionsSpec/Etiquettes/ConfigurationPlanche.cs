using Filters;
using Filters.Extractor;
using norteRo.Metier.Mouvement;

namespace EditionsSpec.Etiquettes
{
    /// <summary>
    /// Catégories de filtre d'une planche d'étiquettes.
    /// </summary>
    public static class ConfigurationPlanche
    {
        /// <summary>
        /// Ajoute au filtre les catégories de la planche : "Bon" on the documents of the movement
        /// type (entcde for purchase orders; entmvt for invoices, receptions and credits;
        /// mvtmagasin for store movements) for document lines, "Modele" on the models for stock
        /// labels.
        /// </summary>
        public static void AlterFilter(FilterComponent Filter, PlancheEtiquettes.TypePlanche Type, MetierMvt.TypeRealMvt TypeMvt)
        {
            if (Type == PlancheEtiquettes.TypePlanche.Etiquette_ligne_edition)
            {
                string colonne;
                switch (TypeMvt)
                {
                    case MetierMvt.TypeRealMvt.commande_achat:
                        colonne = "no_entcde";
                        break;
                    case MetierMvt.TypeRealMvt.facture:
                    case MetierMvt.TypeRealMvt.reception:
                    case MetierMvt.TypeRealMvt.avoir:
                    case MetierMvt.TypeRealMvt.receptionf:
                        colonne = "no_entmvt";
                        break;
                    default:
                        colonne = "no_mvtmagasin";
                        break;
                }
                Filter.AddPossibleExtraction(new[] { _Category("Bon", colonne.Substring(3), colonne) });
            }
            else
            {
                Filter.AddPossibleExtraction(new[] { _Category("Modele", "modele", "no_modele") });
            }
        }

        private static ExtractCategory _Category(string Id, string Table, string Colonne)
        {
            return new ExtractCategory(new ExtractCategoryInfos() { Id = Id, ConcernedFields = new[] { new ExtractFieldInfos(Table, Colonne) } });
        }
    }
}
