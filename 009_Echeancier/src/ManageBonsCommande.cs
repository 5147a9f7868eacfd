using System.Collections.Generic;
using TemplateObjet;

namespace Echeancier
{
    /// <summary>
    /// A supplier order (entcde) paid by a schedule. Its amount is the lines' purchase price less
    /// the cancelled part; with taxes, plus the rate in force at the order date for the model's
    /// tax group in the supplier's country.
    /// </summary>
    public class ManageBonsCommande : ManageBon
    {
        /// <summary>
        /// Condition on "e" (entcde) that keeps the orders to a supplier.
        /// </summary>
        public static string GetConditionTypesBon()
        {
            return "e.no_fournisseur IS NOT NULL";
        }

        /// <summary>
        /// The orders matching a condition on "e" (entcde), "mag" (magasin) or "f" (fournisseur),
        /// keyed by number.
        /// </summary>
        public static Dictionary<string, ManageBonsCommande> GetCommandesForCondition(ProgressTraitment Source, string Condition)
        {
            string lines = "FROM ligcde AS lc LEFT JOIN critmod AS c ON (lc.no_critmod = c.no_critmod) LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) "
                + "LEFT JOIN taxe AS tax ON (m.no_groupe_taxe = tax.no_groupe_taxe AND f.no_pays = tax.no_pays) "
                + "LEFT JOIN tauxtaxe AS tt ON (tt.no_taxe = tax.no_taxe AND tt.date_debut <= e.date_ent AND tt.date_fin >= e.date_ent) "
                + "WHERE lc.no_entcde = e.no_entcde";
            string query = "SELECT e.no_entcde AS b_no, e.no_fournisseur AS b_fournisseur, f.no_pays AS b_pays, e.no_magasin AS b_magasin, "
                + "mag.no_societe AS b_societe, 0 AS b_frais, e.no_entech AS b_entech, "
                + "COALESCE((SELECT SUM(lc.pa - lc.patheo_ann) " + lines + "), 0) AS b_montant, "
                + "COALESCE((SELECT SUM((lc.pa - lc.patheo_ann) * (COALESCE(tt.taux, 0) + 1)) " + lines + "), 0) AS b_ttc "
                + "FROM entcde AS e LEFT JOIN magasin AS mag ON (mag.no_magasin = e.no_magasin) "
                + "LEFT JOIN fournisseur AS f ON (f.no_fournisseur = e.no_fournisseur) "
                + "WHERE " + Condition;
            return Read<ManageBonsCommande>(Source, query);
        }
    }
}
