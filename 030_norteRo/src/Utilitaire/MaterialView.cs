/*
 * Builds and refreshes six PostgreSQL materialized views that pre-aggregate orders, deliveries,
 * stock, receipts and sales per collection, brand, store and classification. Each view follows the
 * same three steps: create it if absent, add a unique index on its key columns, then refresh it.
 * The views share one database context and do not read each other, so their order does not matter,
 * but within each group the refresh must come after the create. Because of IF NOT EXISTS, editing
 * a query here has no effect on a view already present in the database until that view is dropped.
 */
using RepGestionSQL;
using RepGestionBase;

namespace norteRo.Utilitaire
{
    /// <summary>
    /// Stateless holder for the single static entry point that sets up the views.
    /// </summary>
    public class MaterialView
    {
        ///
        /// Creer les vues à partir de certaines requêtes pour améliorer leurs performances
        /// 
        public static void traitement(ContexteReplicateur ctx)
        {
            // Sums ordered quantity and counts distinct critmod values from order lines. It keeps
            // only lines whose quarantaine, annulation and maj flags pass and whose critmod season
            // matches the collection season. It groups by brand, collection, store and linked
            // classification.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_commande_N_Cde AS SELECT COALESCE(count(distinct l.no_critmod), 0) as countref, COALESCE( sum(l.qt_cde) ,0) as qt_cde, m.no_marque, e.no_collection, no_classificationlien as no_classification, e.no_magasin\r\n FROM ligcde as l\r\n LEFT JOIN entcde as e USING (no_entcde)\r\n LEFT JOIN collection as co USING(no_collection)\r\n LEFT JOIN critmod as c USING (no_critmod)\r\n LEFT JOIN modele as m USING (no_modele)\r\n LEFT JOIN classification as cl USING(no_classification)\r\n WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and c.no_saison = co.no_saison\r\n GROUP BY m.no_marque, e.no_collection, e.no_magasin, cl.no_classificationlien");
            // The unique index on the four grouping columns fails to build if the view ever holds
            // two rows with the same key.
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_commande_N_Cde ON _view_showroom_commande_N_Cde(no_collection, no_marque, no_magasin, no_classification);");
            // A plain refresh recomputes the whole view from current tables and blocks reads of
            // the view while it runs.
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_commande_N_Cde");
            
            // Same shape as the order view but over movement lines, summing delivered quantity. It
            // adds a flag_type < 63 filter on the movement header.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_commande_N_Liv AS \r\n SELECT COALESCE( sum(l.qt_liv) ,0) as qt_liv, m.no_marque, e.no_collection, no_classificationlien as no_classification, e.no_magasin\r\n FROM ligmvt as l\r\n LEFT JOIN entmvt as e USING (no_entmvt)\r\n LEFT JOIN collection as co USING(no_collection)\r\n LEFT JOIN critmod as c USING (no_critmod)\r\n LEFT JOIN modele as m USING (no_modele)\r\n LEFT JOIN classification as cl USING(no_classification)\r\n WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63  and c.no_saison = co.no_saison\r\n GROUP BY m.no_marque, e.no_collection, e.no_magasin, cl.no_classificationlien ");
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_commande_N_Liv  ON _view_showroom_commande_N_Liv(no_collection, no_marque, no_magasin, no_classification);");
            // Refreshed each call so delivered totals track the latest movements.
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_commande_N_Liv");
            
            
            // The critcollection CTE, repeated in the next three views, yields distinct critmod
            // and collection pairs taken from movement headers that pass the quarantaine,
            // annulation, maj and flag_type filters. Stock and its value are rolled back to the
            // collection's analysedatefin by adding what was sold after that date and subtracting
            // what was received after it. Movements with typeent 64 are added and those with
            // typeent 128 subtracted. Example: stock 10, 3 sold and 5 received after the date
            // gives 10 + 3 − 5 = 8. Only articles with current stock above zero are counted.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_Hierarchie_stock AS \r\nWITH critcollection as\r\n(\r\n\tselect distinct no_critmod, no_collection FROM entmvt as e LEFT JOIN ligmvt USING(no_entmvt) LEFT JOIN collection as co USING(no_collection)\r\n\tWHERE  e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63 \r\n)\r\nSELECT \r\nCOALESCE(SUM(a.pamp* a.stock),0) \r\n+ SUM(COALESCE((SELECT SUM(d.qt_vte * d.pamp) FROM detvte as d WHERE d.no_article = a.no_article and d.maj = 2 and d.date_vte > co.analysedatefin), 0))\r\n- SUM(COALESCE((SELECT SUM(d.qt_liv * d.pa) FROM detmvt as d LEFT JOIN ligmvt USING(no_ligmvt) LEFT JOIN entmvt as e USING(no_entmvt) WHERE d.no_article = a.no_article and e.maj = 2 and e.flag_type < 256 and not e.annulation and e.date_ent > co.analysedatefin), 0))\r\n+ SUM(COALESCE((SELECT SUM(d.qt_mvt * d.paht) FROM mvtdet as d LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin as e USING(no_mvtmagasin) WHERE d.no_article = a.no_article and e.maj = 2 and e.typeent = 64 and not e.annulation and e.datevaleur > co.analysedatefin), 0))\r\n- SUM(COALESCE((SELECT SUM(d.qt_mvt * d.paht) FROM mvtdet as d LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin as e USING(no_mvtmagasin) WHERE d.no_article = a.no_article and e.maj = 2 and e.typeent = 128 and not e.annulation and e.datevaleur > co.analysedatefin), 0))\r\nas pastock,\r\nCOALESCE(SUM(a.stock), 0)\r\n+ SUM(COALESCE((SELECT SUM(d.qt_vte) FROM detvte as d WHERE d.no_article = a.no_article and d.maj = 2 and d.date_vte > co.analysedatefin), 0))\r\n- SUM(COALESCE((SELECT SUM(d.qt_liv) FROM detmvt as d LEFT JOIN ligmvt USING(no_ligmvt) LEFT JOIN entmvt as e USING(no_entmvt) WHERE d.no_article = a.no_article and e.maj = 2 and e.flag_type < 256  and not e.annulation and e.date_ent > co.analysedatefin), 0))\r\n+ SUM(COALESCE((SELECT SUM(d.qt_mvt) FROM mvtdet as d LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin as e USING(no_mvtmagasin) WHERE d.no_article = a.no_article and e.maj = 2 and e.typeent = 64  and not e.annulation and e.datevaleur > co.analysedatefin), 0))\r\n- SUM(COALESCE((SELECT SUM(d.qt_mvt) FROM mvtdet as d LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin as e USING(no_mvtmagasin) WHERE d.no_article = a.no_article and e.maj = 2 and e.typeent = 128  and not e.annulation and e.datevaleur > co.analysedatefin), 0))\r\nas stock,\r\na.no_magasin, e.no_collection, CASE WHEN cl1.t_niveau = 1 THEN cl1.no_classification ELSE cl1.no_classificationlien END as no_classification, no_marque\r\nFROM critcollection as e\r\nLEFT JOIN collection as co USING(no_collection)\r\nLEFT JOIN critmod as c USING(no_critmod)\r\nLEFT JOIN article as a USING(no_critmod)\r\nLEFT JOIN modele as m USING(no_modele)\r\nLEFT JOIN classification as cl USING(no_classification)\r\nLEFT JOIN classification as cl1 on(cl1.no_classification = cl.no_classificationlien)\r\nWHERE c.quarantaine = 0 and c.no_saison = co.no_saison and a.stock > 0\r\nGROUP BY a.no_magasin, e.no_collection, CASE WHEN cl1.t_niveau = 1 THEN cl1.no_classification ELSE cl1.no_classificationlien END, no_marque");
            // The key includes the classification chosen by the CASE, so two classifications
            // collapsing to the same value share one row.
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_Hierarchie_stock ON _view_showroom_Hierarchie_stock(no_collection, no_marque, no_magasin, no_classification);");
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_Hierarchie_stock");
            
            // Sums positive typeent 128 movement quantities dated from the collection's date_debut
            // up to, but not including, the next collection's date_debut. When no later collection
            // exists, the COALESCE default serves as the upper bound. The WHERE tests on d and mm
            // discard article rows with no matching movement, so the LEFT JOINs to the movement
            // tables behave like inner joins.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_Hierarchie_liv AS \r\nWITH critcollection as\r\n(\r\n\tselect distinct no_critmod, no_collection FROM entmvt as e LEFT JOIN ligmvt USING(no_entmvt) LEFT JOIN collection as co USING(no_collection)\r\n\tWHERE  e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63 \r\n)\r\nSELECT COALESCE(SUM(d.qt_mvt), 0) as recus,\r\na.no_magasin, co.no_collection, CASE WHEN cl1.t_niveau = 1 THEN cl1.no_classification ELSE cl1.no_classificationlien END as no_classification, no_marque\t\t\r\nFROM critcollection as e\r\nLEFT JOIN collection as co USING(no_collection)\r\nLEFT JOIN critmod as c USING(no_critmod)\r\nLEFT JOIN article as a USING(no_critmod)\r\nLEFT JOIN modele as m USING(no_modele) \r\nLEFT JOIN classification as cl USING(no_classification)\r\nLEFT JOIN classification as cl1 on(cl1.no_classification = cl.no_classificationlien)\r\nLEFT JOIN mvtdet as d USING(no_article)\r\nLEFT JOIN mvtlig as lm USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin as mm USING(no_mvtmagasin)\r\nWHERE d.t_typeent = 128 and c.quarantaine = 0 and not mm.annulation and mm.maj > 1 and d.qt_mvt > 0 and \r\nt_datevaleur >= co.date_debut and t_datevaleur < COALESCE((SELECT date_debut FROM collection as c1 WHERE c1.date_debut > co.date_debut order by date_debut limit 1 ), '2100-01-01'::date)\tand c.no_saison = co.no_saison\r\nGROUP BY a.no_magasin, co.no_collection, CASE WHEN cl1.t_niveau = 1 THEN cl1.no_classification ELSE cl1.no_classificationlien END, no_marque");
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_Hierarchie_liv ON _view_showroom_Hierarchie_liv(no_collection, no_marque, no_magasin, no_classification);");
            // Refresh follows creation so receipt totals reflect current movements.
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_Hierarchie_liv");
            
            // Sums sold quantity and its value at pamp for sales whose date falls within
            // analysedatedebut and analysedatefin, both ends inclusive. Articles with no sale in
            // that window are filtered out by the date test.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_Hierarchie_vte AS \r\nWITH critcollection as\r\n(\r\n\tselect distinct no_critmod, no_collection FROM entmvt as e LEFT JOIN ligmvt USING(no_entmvt) LEFT JOIN collection as co USING(no_collection)\r\n\tWHERE  e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63 \r\n)\r\nSELECT SUM(d.qt_vte)   as qt_vte, SUM(d.qt_vte * d.pamp) as pavte,  \r\na.no_magasin, co.no_collection, CASE WHEN cl1.t_niveau = 1 THEN cl1.no_classification ELSE cl1.no_classificationlien END as no_classification, no_marque\t\t\r\nFROM critcollection as e\r\nLEFT JOIN collection as co USING(no_collection)\r\nLEFT JOIN critmod as c USING(no_critmod)\r\nLEFT JOIN modele as m USING(no_modele) \r\nLEFT JOIN classification as cl USING(no_classification)\r\nLEFT JOIN classification as cl1 on(cl1.no_classification = cl.no_classificationlien)\r\nLEFT JOIN article as a USING(no_critmod)\r\nLEFT JOIN detvte as d ON(d.no_article = a.no_article)\r\nWHERE  d.date_vte >= co.analysedatedebut and  d.date_vte <= co.analysedatefin and c.no_saison = co.no_saison \r\nGROUP BY a.no_magasin, co.no_collection, CASE WHEN cl1.t_niveau = 1 THEN cl1.no_classification ELSE cl1.no_classificationlien END, no_marque");
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS index_view_showroom_Hierarchie_vte ON _view_showroom_Hierarchie_vte(no_collection, no_marque, no_magasin, no_classification);");
            // Recomputes sales totals for the analysis window of each collection.
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_Hierarchie_vte");
            
            // Breaks sales down by size label from the size availability rows. The COALESCE on the
            // sale date lets sizes with no sale pass the window test, so they appear with qte 0
            // because each null quantity is summed as 0. Unlike the other views, it uses the
            // direct classification rather than the linked one.
            ctx.SQLExecute("CREATE MATERIALIZED VIEW IF NOT EXISTS _view_showroom_vte_taille AS \r\nWITH critcollection as\r\n(\r\n\tselect distinct no_critmod, no_collection FROM entmvt as e LEFT JOIN ligmvt USING(no_entmvt) LEFT JOIN collection as co USING(no_collection)\r\n\tWHERE  e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63 \r\n)\r\nSELECT sum(COALESCE(d.qt_vte, 0)) as qte, lt.libelle as taille,  \r\na.no_magasin, co.no_collection, cl.no_classification as no_classification, no_marque\t\t\r\nFROM critcollection as e\r\nLEFT JOIN collection as co USING(no_collection)\r\nLEFT JOIN critmod as c USING(no_critmod)\r\nLEFT JOIN dispotaille as dp USING(no_critmod)\r\nLEFT JOIN libtaille as lt USING(no_libtaille)\r\nLEFT JOIN modele as m USING(no_modele)\r\nLEFT JOIN classification as cl USING(no_classification)\r\nLEFT JOIN article as a ON(c.no_critmod = a.no_critmod and a.no_libtaille = lt.no_libtaille)\r\nLEFT JOIN detvte as d ON(d.no_article = a.no_article)\r\nLEFT JOIN ligvte as l USING(no_ligvte)\r\nWHERE  COALESCE(d.date_vte, co.analysedatedebut)  >= co.analysedatedebut and  COALESCE(d.date_vte, co.analysedatefin) <= co.analysedatefin and c.no_saison = co.no_saison \r\nGROUP BY a.no_magasin, co.no_collection, cl.no_classification, no_marque, lt.libelle");
            // The index key covers the four columns without the size label, so it only builds
            // while each key holds at most one size row.
            ctx.SQLExecute("CREATE UNIQUE INDEX IF NOT EXISTS _view_showroom_vte_taille ON _view_showroom_vte_taille(no_collection, no_marque, no_magasin, no_classification);");
            // Last refresh in the sequence; it populates the per-size sales figures.
            ctx.SQLExecute("REFRESH MATERIALIZED VIEW _view_showroom_vte_taille");
        }
    }
}
