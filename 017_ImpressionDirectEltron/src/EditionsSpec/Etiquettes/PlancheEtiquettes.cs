using System.Collections.Generic;

namespace EditionsSpec.Etiquettes
{
    /// <summary>
    /// Planche d'étiquettes : its kinds, and the sort of its labels.
    /// </summary>
    public class PlancheEtiquettes
    {
        public enum TypePlanche
        {
            /// <summary>
            /// Étiquettes d'articles du stock
            /// </summary>
            Etiquette_stock,

            /// <summary>
            /// Étiquettes des lignes d'un bon
            /// </summary>
            Etiquette_ligne_edition,
        }

        /// <summary>
        /// Colonnes de tri jointes pour SQL : { "modele.code_modele", "libtaille.ordre DESC" }
        /// gives "modele.code_modele, libtaille.ordre DESC". Without columns it is Defaut, or the
        /// model code when Defaut is null.
        /// </summary>
        public static string FormatSortAttributes(IEnumerable<string> Attributes, string Defaut)
        {
            List<string> columns = new List<string>();
            if (Attributes != null)
            {
                foreach (string attribute in Attributes)
                {
                    if (!string.IsNullOrWhiteSpace(attribute))
                        columns.Add(attribute.Trim());
                }
            }
            if (columns.Count == 0)
                return Defaut ?? "modele.code_modele";
            return string.Join(", ", columns);
        }
    }
}
