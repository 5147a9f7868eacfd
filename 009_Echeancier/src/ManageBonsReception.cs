using System.Collections.Generic;
using TemplateObjet;

namespace Echeancier
{
    /// <summary>
    /// A supplier reception (entmvt) paid by a schedule. Its amount is the reception's purchase
    /// total; with taxes, each line's purchase price plus the rate in force at the reception date
    /// for the model's tax group in the supplier's country.
    /// </summary>
    public class ManageBonsReception : ManageBon
    {
        /// <summary>
        /// Condition on "e" (entmvt) that keeps the receptions from a supplier.
        /// </summary>
        public static string GetConditionTypesBon()
        {
            return "e.no_fournisseur IS NOT NULL";
        }

        /// <summary>
        /// The receptions matching a condition on "e" (entmvt), "mag" (magasin) or "f"
        /// (fournisseur), keyed by number.
        /// </summary>
        public static Dictionary<string, ManageBonsReception> GetReceptionsWithCondition(ProgressTraitment Source, string Condition)
        {
            string query = "SELECT e.no_entmvt AS b_no, e.no_fournisseur AS b_fournisseur, f.no_pays AS b_pays, e.no_magasin AS b_magasin, "
                + "mag.no_societe AS b_societe, e.pa AS b_montant, e.frais AS b_frais, e.no_entech AS b_entech, "
                + "COALESCE((SELECT SUM(l.pa * (COALESCE(tt.taux, 0) + 1)) FROM ligmvt AS l "
                + "LEFT JOIN critmod AS c ON (l.no_critmod = c.no_critmod) LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) "
                + "LEFT JOIN taxe AS tax ON (m.no_groupe_taxe = tax.no_groupe_taxe AND f.no_pays = tax.no_pays) "
                + "LEFT JOIN tauxtaxe AS tt ON (tt.no_taxe = tax.no_taxe AND tt.date_debut <= e.date_ent AND tt.date_fin >= e.date_ent) "
                + "WHERE l.no_entmvt = e.no_entmvt), e.pa) AS b_ttc "
                + "FROM entmvt AS e LEFT JOIN magasin AS mag ON (mag.no_magasin = e.no_magasin) "
                + "LEFT JOIN fournisseur AS f ON (f.no_fournisseur = e.no_fournisseur) "
                + "WHERE " + Condition;
            return Read<ManageBonsReception>(Source, query);
        }
    }
}
