using norroZo.Utilitaire;
using obteLin;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The history task of 031 obteLin, made from its crontab operation and run as the
    /// scheduler runs it, on the booted base of BusinessBase.
    /// </summary>
    [Collection("BusinessBase")]
    public class P031_HistoriqueTests
    {
        private readonly BusinessBase _Base;

        public P031_HistoriqueTests(BusinessBase b)
        {
            _Base = b;
        }

        [Fact]
        public void TheDailyRunWritesTheDaysSalesAndTheStockBeforeThemForAPermanentModel()
        {
            // A model of the permanent season (32768): its rows are kept apart from the others by
            // its number. Two sizes in store 1, then two sold today at 25 each (30 in the price list).
            _Base.Scalar(@"INSERT INTO saison (no_saison, libelle) VALUES (32768, 'permanent') ON CONFLICT DO NOTHING;
                INSERT INTO modele (no_modele, code_modele, libelle) VALUES (13107200, 'JUPE', 'jupe');
                INSERT INTO critmod (no_critmod, no_modele, code, libelle, no_saison) VALUES (13123584, 13107200, 'JUPE-N', 'noir', 32768);
                INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, std, pamp, pva) VALUES
                    (13139968, 13123584, 16384, 16396, 4, 10, 30), (13156352, 13123584, 16384, 32780, 6, 10, 30);
                INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES (13172736, 16384, CURRENT_DATE);
                INSERT INTO ligvte (no_ligvte, no_entvte) VALUES (13189120, 13172736);
                INSERT INTO detvte (no_detvte, no_ligvte, no_article, no_critmod, qt_vte, pv, pvt, remise, pamp, maj, date_vte) VALUES
                    (13205504, 13189120, 13139968, 13123584, 2, 30, 50, 0, 10, 2, CURRENT_DATE)");

            CronTache task = CronTache.CreateFromOperation("RepDaemon|obteLin.TacheHistorique");
            task.Config = new CronArgsHistorique { TypeDeRecolte = TypeDeRecolte.Jour, HPermanent = true }.ToXml();
            string report;
            using (var ctx = _Base.Context())
                report = task.Run(ctx, "test");
            Assert.True(report == "", report);

            // Sold 2 for 50 (20 at cost, 60 at list price); the stock of the day is the one before
            // the sales: 10 + 2, valued 100 + 20 at cost and 300 + 60 at list price.
            Assert.Equal("JUPE 2:50.0000:20.0000:60.0000 12:120.0000:360.0000 0", _Base.Scalar(
                "SELECT code_modele || ' ' || qt_vte || ':' || v_pv_r || ':' || v_pa || ':' || v_pv_t || ' ' || qt_st || ':' || s_pa || ':' || s_pv || ' ' || quarantaine FROM historique WHERE no_modele = 13107200 AND date = CURRENT_DATE"));
            Assert.NotNull(_Base.Scalar("SELECT params_value FROM params_base WHERE params_key = 'histodate'"));
        }

        [Fact]
        public void TheWeeklyRunCountsAnOlderRowOfTheWeekOnlyOnce()
        {
            // A brand of its own in store 2: four in stock, one sold today, and an older row of the
            // week dated its Sunday (written by a daily run) with three sold.
            _Base.Scalar(@"INSERT INTO marque (no_marque, libelle, nom) VALUES (14041088, 'soie', 'soie');
                INSERT INTO modele (no_modele, code_modele, libelle, no_marque) VALUES (14024704, 'ROBE', 'robe', 14041088);
                INSERT INTO critmod (no_critmod, no_modele, code, libelle) VALUES (14057472, 14024704, 'ROBE-B', 'bleu');
                INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, std, pamp, pva) VALUES (14073856, 14057472, 32768, 16396, 4, 10, 30);
                INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES (14090240, 32768, CURRENT_DATE);
                INSERT INTO ligvte (no_ligvte, no_entvte) VALUES (14106624, 14090240);
                INSERT INTO detvte (no_detvte, no_ligvte, no_article, no_critmod, qt_vte, pv, pvt, remise, pamp, maj, date_vte) VALUES
                    (14123008, 14106624, 14073856, 14057472, 1, 30, 30, 0, 10, 2, CURRENT_DATE);
                INSERT INTO historique (no_historique, no_categorie1, no_categorie2, no_categorie3, no_categorie4, no_sous_famille, no_marque, no_magasin, date, qt_vte)
                    SELECT 14139392, no_categorie1, no_categorie2, no_categorie3, no_categorie4, no_sous_famille, no_marque, 32768, CURRENT_DATE - EXTRACT(DOW FROM CURRENT_DATE)::int, 3 FROM modele WHERE no_modele = 14024704");

            CronTache task = CronTache.CreateFromOperation("RepDaemon|obteLin.TacheHistorique");
            task.Config = new CronArgsHistorique { TypeDeRecolte = TypeDeRecolte.Semaine, HPermanent = false }.ToXml();
            string report;
            using (var ctx = _Base.Context())
                report = task.Run(ctx, "test");
            Assert.True(report == "", report);

            // The row of the week's key date (its Tuesday) holds the stock before the week's sale,
            // 4 + 1; the older row is quarantined.
            Assert.Equal("1 5 0", _Base.Scalar(
                "SELECT qt_vte || ' ' || qt_st || ' ' || quarantaine FROM historique WHERE no_marque = 14041088 AND date = CURRENT_DATE - EXTRACT(DOW FROM CURRENT_DATE)::int + 2"));
            Assert.Equal(1, _Base.Scalar("SELECT quarantaine FROM historique WHERE no_historique = 14139392"));
        }
    }
}
