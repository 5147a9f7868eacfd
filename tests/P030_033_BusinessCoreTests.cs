/*
 * Exercises the business objects the daemon core uses, on a base that the Database fixture boots
 * and seeds with a country, a company, stores 1001 to 1003 and two profiles, with the service's
 * store set to 1001. Each test builds a ContexteReplicateur from the fixture's daemon, works
 * through a business class the way the service does, and then checks the tables directly through
 * Scalar. The tests cover groups of stores, cached and store parameters, system caches,
 * definitions, school-mode cancellation and TLR keys. The constructor points the static
 * Comportement.SchemaPool at the daemon's pool before any business object is built. The RepMetier
 * collection keeps this class and P030_BusinessTests, which sets the same static, from running at
 * the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LoadResources;
using NetworkLayer.Utilitaires;
using norroZo.Parametre;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Mouvement;
using Npgsql;
using piu_Ventes;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using TemplateObjet.ParamsControl;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The business classes the daemon core calls (030 norteRo, 033 norroZo, 063 piu_Ventes), on a
    /// base booted by the program, with a service whose store is 1001.
    /// </summary>
    [Collection("RepMetier")]
    public class P030_033_BusinessCoreTests : IClassFixture<P030_033_BusinessCoreTests.Database>
    {
        /// <summary>
        /// As a class fixture, one instance is built for each test class that asks for it, so
        /// P030_BusinessTests gets its own seeded base from this same constructor.
        /// </summary>
        public class Database : P041_MiseAJourTests.BootedBase
        {
            public Database()
            {
                // Store 1001 has a mail and 1002 and 1003 have empty ones; profile 3001 belongs to
                // store 1002 and 3002 has none, which the parameter and profile tests depend on.
                Scalar("INSERT INTO pays (no_pays, pays, iso_3166n1, iso_3166a2, iso_3166a3) VALUES (7, 'France', 250, 'fr', 'fra');" +
                       "INSERT INTO societe (no_societe, nom) VALUES (8, 'Mode SA');" +
                       "INSERT INTO magasin (no_magasin, code_magasin, no_societe, no_pays, nom, mail1) VALUES (1001, 1, 8, 7, 'Lyon', 'lyon@mode.test'), (1002, 2, 8, 7, 'Nice', ''), (1003, 3, 8, 7, 'Metz', '');" +
                       "INSERT INTO profil (no_profil, utilisateur, no_magasin) VALUES (3001, 'marie', 1002), (3002, 'paul', NULL)");
                // With the service's store at 1001, requests made without a profile, or for a
                // profile without a store, resolve store-level values through 1001.
                Daemon.Config.RemoteConfiguration.NoMagasin = "1001";
                // As the service sets its pool from its configuration.
                Daemon.SqlPool.MaxConcurrentConnect = Daemon.Config.RemoteConfiguration.MaxSqlConnections;
            }

            public ContexteReplicateur Context()
            {
                // Each call gives a new processing and context on the daemon, so the tests wrap it
                // in using to dispose it.
                return new ContexteReplicateur(Daemon.CreateTraitment(LString.From("test")), new RepEnvironment(Daemon) { NUR = 5 });
            }
        }

        private readonly Database _Db;

        public P030_033_BusinessCoreTests(Database db)
        {
            // Every test of this class shares the fixture's base, so the tests use row numbers
            // that don't overlap.
            _Db = db;
            // As the service does: business objects take their tables' fields from its base.
            Comportement.SchemaPool = db.Daemon.SqlPool;
        }

        private long Operations()
        {
            // The count is taken before and after a save; a higher count afterwards shows the save
            // was logged through the replication.
            return Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM operations"));
        }

        [Fact]
        public void GroupOfStoresLoadsWithItsStoresAndSavesAChangeThroughTheReplication()
        {
            // Group 500 starts with stores 1001 and 1002, through link rows 501 and 502.
            _Db.Scalar("INSERT INTO groupe_magasins (no_groupe_magasins, libelle) VALUES (500, 'Sud');" +
                       "INSERT INTO magasin_groupe (no_magasin_groupe, no_groupe_magasins, no_magasin) VALUES (501, 500, 1001), (502, 500, 1002)");
            long operations = Operations();
            using (var ctx = _Db.Context())
            {
                var groupe = new MetierGroupeMagasins();
                groupe.Load(ctx, 500L);
                // Nothing counts as changed right after Load.
                Assert.False(groupe.IsModification());
                groupe.SetGroupeMagasinsLibelle("Sud-Est");
                // The new list drops 1001, keeps 1002 and adds 1003.
                groupe.SetMagasin(new List<string> { "1002", "1003" });
                groupe.Sauvegarde(ctx, true);
                // Saving an existing group keeps its number, 500.
                Assert.Equal(500L, groupe.GetNoGroupeMagasins());
            }

            Assert.Equal("Sud-Est", _Db.Scalar("SELECT libelle FROM groupe_magasins WHERE no_groupe_magasins = 500"));
            // Only 1002 and 1003 remain linked, so 1001's link was removed.
            Assert.Equal("1002,1003", _Db.Scalar("SELECT string_agg(no_magasin::text, ',' ORDER BY no_magasin) FROM magasin_groupe WHERE no_groupe_magasins = 500"));
            // 1002's link is still row 502, so the save keeps link rows that stay instead of
            // rewriting the whole list.
            Assert.Equal(502L, _Db.Scalar("SELECT no_magasin_groupe FROM magasin_groupe WHERE no_magasin = 1002 AND no_groupe_magasins = 500"));
            Assert.True(Operations() > operations);
        }

        [Fact]
        public void NewGroupGetsItsNumberFromTheReplication()
        {
            // As SauvegardeBdd.SearchOrCreateGroupForMag makes a store's own group.
            long no;
            using (var ctx = _Db.Context())
            {
                var groupe = new MetierGroupeMagasins();
                groupe.SetGroupeMagasinsLibelle("Magasin 3");
                groupe.SetMagasin(new List<string> { "1003" });
                // No number is set before the save, so the group gets its number during
                // Sauvegarde.
                groupe.Sauvegarde(ctx, true);
                no = groupe.GetNoGroupeMagasins();
            }

            // The test expects the low 14 bits of the new number (mask 0x3FFF) to be 5, the same
            // value Context sets as NUR.
            Assert.Equal(5, no & 0x3FFF);
            // Store 1003's link row points to the new group, which is found by its label.
            Assert.Equal(no, _Db.Scalar("SELECT no_groupe_magasins FROM magasin_groupe WHERE no_magasin = 1003 AND no_groupe_magasins IN (SELECT no_groupe_magasins FROM groupe_magasins WHERE libelle = 'Magasin 3')"));
        }

        [Fact]
        public void CachedParametersTakeTheMostPreciseTableAndFollowItsChanges()
        {
            // The three keys are declared in the daemon's parameter set at the RepMagasin level,
            // with defaults false, 3 and the empty string.
            _Db.Daemon.ParamsSet.AddParam(new Param("Test", "ParamsRemoteMaintenance", "", ParamType.Bool, false, ParamLocation.RepMagasin, ""));
            _Db.Daemon.ParamsSet.AddParam(new Param("Test", "ParamsDiversLocalPhotoSize", "", ParamType.Int, 3, ParamLocation.RepMagasin, ""));
            _Db.Daemon.ParamsSet.AddParam(new Param("Test", "usermail", "", ParamType.String, "", ParamLocation.RepMagasin, ""));
            // Seeds every level: base values, 4 for store 1001 and 5 for store 1002, two values
            // for profile 3001, and a usermail for profile 3001 in store 1002.
            _Db.Scalar("INSERT INTO params_base (no_params_base, params_key, params_value) VALUES (601, 'ParamsRemoteMaintenance', 'True'), (602, 'ParamsDiversLocalPhotoSize', '2');" +
                       "INSERT INTO params_magasin (no_params_magasin, no_magasin, params_key, params_value) VALUES (611, 1001, 'ParamsDiversLocalPhotoSize', '4'), (612, 1002, 'ParamsDiversLocalPhotoSize', '5');" +
                       "INSERT INTO params_profil (no_params_profil, no_profil, params_key, params_value) VALUES (621, 3001, 'usermail', 'marie@mode.test'), (622, 3001, 'ParamsRemoteMaintenance', 'False');" +
                       "INSERT INTO params_magasin_profil (no_params_magasin_profil, no_magasin, no_profil, params_key, params_value) VALUES (631, 1002, 3001, 'usermail', 'caisse@mode.test')");
            using (var ctx = _Db.Context())
            {
                IParamsValues service = MetierParametre.GetCacheParameters(ctx);
                // No store or profile sets this key for the service, so the base's True wins over
                // the default false.
                Assert.True(service.GetBool("ParamsRemoteMaintenance"));
                // The 4 of store 1001, the service's store, outranks the base's 2.
                Assert.Equal(4, service.GetInt32("ParamsDiversLocalPhotoSize"));
                // usermail is set only for profile 3001, so the service sees the default empty
                // string.
                Assert.Equal("", service.GetString("usermail"));
                // A second request returns the same cached instance.
                Assert.Same(service, MetierParametre.GetCacheParameters(ctx));

                // The profile's store is its own (1002); a profile without one takes the service's.
                IParamsValues marie = MetierParametre.GetCacheParameters(ctx, "3001");
                // Profile 3001's False outranks the base's True.
                Assert.False(marie.GetBool("ParamsRemoteMaintenance"));
                // The profile's store 1002 gives 5, not the service store's 4.
                Assert.Equal(5, marie.GetInt32("ParamsDiversLocalPhotoSize"));
                // The store-and-profile value outranks the profile-only value.
                Assert.Equal("caisse@mode.test", marie.GetString("usermail"));
                Assert.Equal("marie", marie.Username);
                // Profile 3002 has no store, so it falls back to 1001's 4.
                Assert.Equal(4, MetierParametre.GetCacheParameters(ctx, "3002").GetInt32("ParamsDiversLocalPhotoSize"));

                // As the trigger of the daemon does when a params table changes.
                _Db.Scalar("UPDATE params_magasin SET params_value = '1' WHERE no_params_magasin = 611");
                // Only params_magasin is named as changed; the next request then reads the 1 just
                // written, instead of the cached 4.
                ctx.Daemon.Caches.Invalidate(ctx, new[] { "params_magasin" }, false);
                Assert.Equal(1, MetierParametre.GetCacheParameters(ctx).GetInt32("ParamsDiversLocalPhotoSize"));
            }
        }

        [Fact]
        public void StoreParametersReceivedAsTextAreSavedThroughTheReplication()
        {
            // As MagLicenceExchanger applies the parameters the licence server sends.
            _Db.Daemon.ParamsSet.AddParam(new Param("Test", "OptionsTicketMailActif", "", ParamType.Bool, false, ParamLocation.RemoteSignal, ""));
            _Db.Daemon.ParamsSet.AddParam(new Param("Test", "ParamsTicketCopies", "", ParamType.Int, 1, ParamLocation.RemoteSignal, ""));
            // Store 1003 already has a row for ParamsTicketCopies, with value 2, which the save
            // below must update.
            _Db.Scalar("INSERT INTO params_magasin (no_params_magasin, no_magasin, params_key, params_value) VALUES (641, 1003, 'ParamsTicketCopies', '2')");
            using (var ctx = _Db.Context())
            {
                // Loads store 1003's parameters using the context's licence IO and parameter set.
                var parametres = MetierParametre.LoadFromRepMagasin(ctx, ctx.IOLicence, ctx.ParamsSet, "1003");
                Assert.Equal("2", parametres.GetString("ParamsTicketCopies"));
                // The text 1 converts to true for a Bool parameter.
                Assert.Equal(true, parametres.ConvertParamValueFromString("1", "OptionsTicketMailActif"));
                // Text that is not an integer converts to null for an Int parameter, and so does
                // any key the parameter set doesn't declare.
                Assert.Null(parametres.ConvertParamValueFromString("deux", "ParamsTicketCopies"));
                Assert.Null(parametres.ConvertParamValueFromString("1", "ParamsInconnu"));
                parametres.SetValue("OptionsTicketMailActif", parametres.ConvertParamValueFromString("1", "OptionsTicketMailActif"));
                parametres.SetValue("ParamsTicketCopies", parametres.ConvertParamValueFromString("3", "ParamsTicketCopies"));
                // A single Sauvegarde writes both values through the context.
                parametres.Sauvegarde(ctx);
            }

            // The bool, which had no row before, is stored as the text True.
            Assert.Equal("True", _Db.Scalar("SELECT params_value FROM params_magasin WHERE no_magasin = 1003 AND params_key = 'OptionsTicketMailActif'"));
            // string_agg over every ParamsTicketCopies row of 1003 gives 3 alone, so the existing
            // row was updated and none was added.
            Assert.Equal("3", _Db.Scalar("SELECT string_agg(params_value, ',') FROM params_magasin WHERE no_magasin = 1003 AND params_key = 'ParamsTicketCopies'"));
        }

        [Fact]
        public void SystemCacheReadsStoresProfilesAndCountriesAndFollowsTheirChanges()
        {
            using (var ctx = _Db.Context())
            {
                // InitSystemCache receives the daemon's caches and its parameter set, and the
                // system cache is then read from the parameter set.
                SystemCaches.InitSystemCache(ctx.Daemon.Caches, ctx.Daemon.ParamsSet);
                var cache = ctx.Daemon.ParamsSet.SystemCache;
                // Loaded as the daemon's boot does (prefetch of its caches).
                ctx.Daemon.Caches.InvalidateAll(ctx);
                // Store 1001 carries its own mail, and 1002's company name is taken from societe
                // through no_societe.
                Assert.Equal("lyon@mode.test", cache.Magasins.GetByNo("1001").EMail);
                Assert.Equal("Mode SA", cache.Magasins.GetByNo("1002").NomSociete);
                // An unknown store number gives null, not an exception.
                Assert.Null(cache.Magasins.GetByNo("9999"));
                // The row holds lower-case fr, and the lookup is given FR.
                Assert.Equal(7L, cache.Pays.GetByISO3166a2("FR", false).No);
                Assert.Equal("marie", cache.Profils.GetByNo("3001").Nom);

                _Db.Scalar("UPDATE profil SET utilisateur = 'paul.m' WHERE no_profil = 3002");
                // Only profil is named as changed, and the renamed user is then seen by the cache.
                ctx.Daemon.Caches.Invalidate(ctx, new[] { "profil" }, false);
                Assert.Equal("paul.m", cache.Profils.GetByNo("3002").Nom);
                // MetierProfil reads the same renamed profile, and 3001 keeps its store 1002.
                Assert.Equal("paul.m", MetierProfil.LoadFromProfil(ctx, "3002", null, null, null).GetProfilUtilisateur());
                Assert.Equal(1002L, MetierProfil.LoadFromProfil(ctx, "3001", null, null, null).GetProfilNoMagasin());
                // An unknown profile comes back with an empty number instead of null.
                Assert.Equal("", MetierProfil.LoadFromProfil(ctx, "3999", null, null, null).GetNoProfil());
            }
        }

        [Fact]
        public void DefinitionsFromTheLicenceServerAreAddedAndUpdatedByUID()
        {
            const string def = "<EMEdition><UID>{ed-ventes}</UID><Title><Locales><LocalizableStringElement><C>fr</C><T>Ventes du jour</T></LocalizableStringElement></Locales></Title></EMEdition>";
            // As MagLicenceExchanger._UpdateDefinitions imports a file it downloaded.
            MetierDefinitions.FileDescriptor fd = MetierDefinitions.ResolveFileDescription(def);
            // The UID is read from the definition's UID element.
            Assert.Equal("{ed-ventes}", fd.UID);
            // Text that is not XML gives an empty UID rather than an exception.
            Assert.Equal("", MetierDefinitions.ResolveFileDescription("pas du xml").UID);
            using (var ctx = _Db.Context())
            {
                // Before the import, loading by UID gives an object in creation state.
                Assert.True(MetierDefinitions.LoadFromDefinitions(ctx, "{ed-ventes}").IsCreation());
                var imp = new MetierDefinitions();
                imp.SetDefinitionsFileDescriptor(fd);
                imp.SetDefinitionsDef(def);
                imp.SetDefinitionsIsProtected(true);
                imp.SetDefinitionsRevision(4);
                // The first save stores revision 4 with the protected flag.
                imp.Sauvegarde(ctx, false);

                var files = MetierDefinitions.ListAllFilesByUID(ctx);
                Assert.Equal(4, files["{ed-ventes}"].Revision);
                // The stored MD5 is the one ResolveFileDescription worked out for the same text.
                Assert.Equal(fd.MD5, files["{ed-ventes}"].MD5);

                imp = MetierDefinitions.LoadFromDefinitions(ctx, "{ed-ventes}");
                Assert.False(imp.IsCreation());
                // The label comes from the definition's fr title.
                Assert.Equal("Ventes du jour", imp.GetDefinitionsLibelle());
                imp.SetDefinitionsRevision(5);
                // The loaded object is saved with revision 5 and updates its row.
                imp.Sauvegarde(ctx, false);
            }
            Assert.Equal(5, _Db.Scalar("SELECT revision FROM definitions WHERE uid = '{ed-ventes}' AND protected = 1"));
            // A single row with revision 5 and protected 1 shows that the second save updated the
            // imported row by UID.
            Assert.Equal(1L, _Db.Scalar("SELECT count(*) FROM definitions WHERE uid = '{ed-ventes}'"));
        }

        [Fact]
        public void LeavingSchoolModeCancelsItsSalesByOppositeSalesAndItsInvoices()
        {
            _Db.Scalar("INSERT INTO entvte (no_entvte, no_magasin, datecreate, modeecole) VALUES (700, 1001, '2024-01-10', true);" +
                       "INSERT INTO ligvte (no_ligvte, no_entvte, modeecole) VALUES (701, 700, true);" +
                       "INSERT INTO detvte (no_detvte, no_ligvte, qt_vte, pv, pvt) VALUES (711, 701, 2, 10.50, 21.00);" +
                       "INSERT INTO modreg (no_modreg, no_ligvte, rg) VALUES (721, 701, 21.00);" +
                       "INSERT INTO facture (no_facture, type, modeecole) VALUES (731, 0, true)");
            using (var ctx = _Db.Context())
            {
                // As RepDaemon.ModeEcoleDesactive does for each sale and invoice of the mode.
                var ventec = MetierDebit.LoadLigVte(ctx, 701, true, true).Annulation(ctx, "Mode école", null);
                ventec.SetNomLogiciel("");
                ventec.Sauvegarde(ctx, false);
                // The invoice is loaded by its number, given as text, and then cancelled.
                MetierFacture.ModifyFromNoFacture(ctx, "731").AnnulationFacture(ctx, false);
            }

            // The original line is marked as cancelled.
            Assert.Equal(true, _Db.Scalar("SELECT annulation FROM ligvte WHERE no_ligvte = 701"));
            // The opposite line points back to 701 through no_ligvteann, and negates quantity 2 to
            // -2 and the totals of 21.00 to -21.0000.
            Assert.Equal("true|Mode école|-2|-21.0000|-21.0000", _Db.Scalar("SELECT l.annulation || '|' || l.infovte || '|' || d.qt_vte || '|' || d.pvt || '|' || m.rg FROM ligvte AS l JOIN detvte AS d USING (no_ligvte) JOIN modreg AS m USING (no_ligvte) WHERE l.no_ligvteann = 701"));
            // No school-mode line is left uncancelled.
            Assert.Equal(0L, _Db.Scalar("SELECT count(*) FROM ligvte WHERE annulation = false AND modeecole = true"));
            Assert.Equal(true, _Db.Scalar("SELECT t_annulation FROM facture WHERE no_facture = 731"));
        }

        [Fact]
        public void TheTLRNumbersNewSalesAndStockDocumentsUntilNoneIsLeft()
        {
            _Db.Scalar("INSERT INTO entvte (no_entvte, no_magasin, datecreate) VALUES (800, 1001, '2024-01-10');" +
                       "INSERT INTO ligvte (no_ligvte, no_entvte, keytlr) VALUES (801, 800, 40), (802, 800, NULL), (803, 800, NULL);" +
                       "INSERT INTO entmvt (no_entmvt, datevaleur, keytlr) VALUES (811, '2024-01-10', NULL); INSERT INTO mvtent (no_mvtent) VALUES (820);" +
                       "INSERT INTO mvtmagasin (no_mvtmagasin, no_mvtent, keytlr) VALUES (821, 820, NULL)");
            // Counts every line without a key, including any left by other tests on this shared
            // base.
            long sales = Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM ligvte WHERE keytlr IS NULL"));
            using (var ctx = _Db.Context())
            {
                // As the delayed upgrade step Ligvtediff_8_02 loops.
                Assert.Equal(sales, MetierDebit.CalculTLRKey(ctx));
                Assert.Equal(0, MetierDebit.CalculTLRKey(ctx));
                // The two stock documents without a key are entmvt 811 and mvtmagasin 821.
                Assert.Equal(2, MetierEntrer.CalculTLRKey(ctx));
                Assert.Equal(0, MetierEntrer.CalculTLRKey(ctx));
            }
            // Numbered in the order of the sales, after the highest key given.
            Assert.Equal(true, _Db.Scalar("SELECT (SELECT keytlr FROM ligvte WHERE no_ligvte = 803) = (SELECT keytlr FROM ligvte WHERE no_ligvte = 802) + 1 AND (SELECT keytlr FROM ligvte WHERE no_ligvte = 802) > 40"));
            // The store movement gets 1, so its numbering doesn't continue after the sales keys.
            Assert.Equal(1L, _Db.Scalar("SELECT keytlr FROM mvtmagasin WHERE no_mvtmagasin = 821"));
        }
    }
}
