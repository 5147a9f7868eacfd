/*
 * Extends entech at version 2.0802 with tva, montantttc and avoir, and makes no_magasin nullable.
 * It fills montantttc from the linked orders and movements before the column is made NOT NULL. The
 * cleanup override drops the same three columns again without calling the base cleanup.
 */
using System;
using System.Text;
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_8
{
    class EntEch_2_08 : ConversionTable
    {
        protected override string Table => "entech";
        protected override decimal Version => 2.0802M;

        protected override bool DoTransaction() => true;
        /// <summary>
        /// Each drop runs on its own, so one that hits a problem does not stop the next.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteNoError("ALTER TABLE entech DROP COLUMN tva");
            SQLExecuteNoError("ALTER TABLE entech DROP COLUMN montantttc");
            SQLExecuteNoError("ALTER TABLE entech DROP COLUMN avoir");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // nouveaux champs
            SQLExecute("ALTER TABLE entech ADD COLUMN tva boolean DEFAULT FALSE");
            SQLExecute("ALTER TABLE entech ADD COLUMN montantttc numeric(16,4)");

            // calcul du montant ttc pour les entrées de déchargement
            StringBuilder SQLupdate = new StringBuilder();
            // The correlated subquery adds up two branches. One is per-order totals of (pa -
            // patheo_ann) * (1 + rate) over entcde lines. The other is totals of pa * (1 + rate)
            // over entmvt lines. Both keep only rows with quarantaine = 0 that point at this
            // entech. For example, an order line with pa 100, patheo_ann 10 and rate 0.2 gives
            // 108, and a movement line with pa 50 and rate 0.055 gives 52.75, so montantttc is
            // 160.75.
            SQLupdate.Append("UPDATE entech AS entech SET montantttc = COALESCE(");
            SQLupdate.Append("(SELECT SUM(COALESCE(tot, 0)) FROM (SELECT SUM((COALESCE(lc.pa,0) - COALESCE(lc.patheo_ann, 0)) * (COALESCE(tt2.taux, 0) + 1)) as tot ");
            SQLupdate.Append("FROM entcde AS entc LEFT JOIN ligcde AS lc ON (entc.no_entcde = lc.no_entcde) ");
            SQLupdate.Append("LEFT JOIN fournisseur AS fourn2 ON (entc.no_fournisseur = fourn2.no_fournisseur) ");
            SQLupdate.Append("LEFT JOIN critmod AS c2 ON (lc.no_critmod = c2.no_critmod) ");
            SQLupdate.Append("LEFT JOIN modele AS m2 ON (c2.no_modele = m2.no_modele)  ");
            SQLupdate.Append("LEFT JOIN taxe AS tax2 ON (m2.no_groupe_taxe = tax2.no_groupe_taxe AND fourn2.no_pays = tax2.no_pays) ");
            // The rate comes from the tax matching the model's tax group and the supplier's
            // country, valid on the entry date. When no rate matches, COALESCE treats it as 0, so
            // the price is taken as it is.
            SQLupdate.Append("LEFT JOIN tauxtaxe AS tt2 ON (tt2.no_taxe = tax2.no_taxe AND date_debut <= entc.date_ent AND date_fin >= entc.date_ent) ");
            SQLupdate.Append("WHERE entech.no_entech = entc.no_entech AND entc.quarantaine = 0 GROUP BY entc.no_entcde ");
            SQLupdate.Append("UNION ALL ");
            SQLupdate.Append("SELECT SUM(COALESCE(l.pa,0) * (COALESCE(tt.taux, 0) + 1)) as tot ");
            SQLupdate.Append("FROM entmvt AS ent LEFT JOIN ligmvt AS l ON (ent.no_entmvt = l.no_entmvt) ");
            SQLupdate.Append("LEFT JOIN fournisseur AS fourn ON (ent.no_fournisseur = fourn.no_fournisseur) ");
            SQLupdate.Append("LEFT JOIN critmod AS c ON (l.no_critmod = c.no_critmod) LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) ");
            SQLupdate.Append("LEFT JOIN taxe AS tax ON (m.no_groupe_taxe = tax.no_groupe_taxe AND fourn.no_pays = tax.no_pays)  ");
            SQLupdate.Append("LEFT JOIN tauxtaxe AS tt ON (tt.no_taxe = tax.no_taxe AND date_debut <= ent.date_ent AND date_fin >= ent.date_ent) ");
            // When an entech has no matching order or movement, the outer SUM is NULL. The
            // surrounding COALESCE then turns it into 0, which lets the NOT NULL change below
            // succeed.
            SQLupdate.Append("WHERE entech.no_entech = ent.no_entech AND ent.quarantaine = 0 GROUP BY ent.no_entcde, ent.pa) as totrec ), 0)");

            SQLExecute(SQLupdate.ToString());

            // This must follow the UPDATE: the column was added without a default, so every
            // existing row was NULL until the backfill.
            SQLExecute("ALTER TABLE entech ALTER COLUMN montantttc SET NOT NULL");

            SQLExecute("ALTER TABLE entech ADD COLUMN avoir numeric(16,4) DEFAULT 0");

            // no_magasin devient nullable
            SQLExecute("ALTER TABLE entech ALTER COLUMN no_magasin DROP NOT NULL");

            Progress.Done += 1;
        }
    }
}
