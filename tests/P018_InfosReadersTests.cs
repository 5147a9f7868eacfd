/*
 * Builds the Infos* descriptions of currencies, bank remittances and accounts, companies, stores
 * and salespeople from a booted base seeded by the fixture. It goes through the static
 * CreateFromNo and CreateFromBase readers, which take a progress object and a connection pool.
 * Each test instance opens one pool with the shared _Tt and closes it in Dispose. Related objects
 * come back already resolved, such as a remittance's account, bank and country, or a salesperson's
 * store.
 */
using System;
using InfosReaders;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    public class P018_InfosReadersTests : IClassFixture<P018_InfosReadersTests.Database>, IDisposable
    {
        /// <summary>
        /// A base booted by the program, with two stores of one company, their currency (the
        /// boot's store takes it too), a bank chain and two salespeople.
        /// </summary>
        public class Database : P041_MiseAJourTests.BootedBase
        {
            public Database()
            {
                Scalar(@"
INSERT INTO pays (no_pays, pays) VALUES (16384, 'France');
INSERT INTO monnaies (no_monnaies, nom, symbole, code_int, code_int_a, flag) VALUES (16385, 'Euro', 'E', '978', 'EUR', 2);
INSERT INTO societe (no_societe, no_pays, nom, ville, siret, date_exercice) VALUES (16386, 16384, 'Mode SA', 'Lyon', '12345678900011', '2024-04-01');
INSERT INTO magasin (no_magasin, code_magasin, no_societe, no_pays, no_monnaies, nom, code_depot, quarantaine) VALUES
    (16387, 2, 16386, 16384, 16385, 'Lyon', NULL, 0), (16388, 1, 16386, 16384, 16385, 'Entrepot', 7, 1);
UPDATE magasin SET no_monnaies = 16385 WHERE no_magasin = 16384;
INSERT INTO banque (no_banque, no_pays, nom, ville, flag) VALUES (16389, 16384, 'Banque du Rhone', 'Lyon', 1);
INSERT INTO comptebanque (no_comptebanque, no_banque, nom, codebanque, codeguichet, numerocompte, clerib, typebanque) VALUES
    (16390, 16389, 'Courant', '30001', '00064', '12345678901', '47', 3);
INSERT INTO entremisebanque (no_entremisebanque, no_comptebanque, date, code_remise, libelle) VALUES
    (16391, 16390, '2024-05-02', 'R-12', 'Cheques');
INSERT INTO code (no_code, code) VALUES (16392, '2000000000015');
INSERT INTO vendeur (no_vendeur, code_vendeur, no_magasin, no_pays, no_code, nom, prenom, quarantaine) VALUES
    (16393, 5, 16387, 16384, 16392, 'Martin', 'Lea', 0), (16394, 6, NULL, NULL, NULL, 'Durand', 'Paul', 1);");
            }
        }

        private readonly Database _Db;
        private readonly SqlConnectionsPool _Pool;
        private readonly ProgressTraitment _Tt = new ProgressTraitment();

        public P018_InfosReadersTests(Database db)
        {
            _Db = db;
            _Pool = db.CreatePool();
        }

        public void Dispose()
        {
            _Pool.CloseConnections(_Tt);
        }

        [Fact]
        public void CurrencyBankAccountAndRemittanceAreBuiltFromTheirRows()
        {
            // code_int_a becomes the alpha ISO code, code_int the numeric one and flag the Flag; a
            // number with no row returns null rather than throwing.
            InfosMonnaie euro = InfosMonnaie.CreateFromNo(_Tt, _Pool, "16385");
            Assert.Equal(new[] { "16385", "EUR", "978", "2" }, new[] { euro.NoMonnaie, euro.CodeISO4217Alpha, euro.CodeISO4217Num, euro.Flag.ToString() });
            Assert.Null(InfosMonnaie.CreateFromNo(_Tt, _Pool, "99"));

            // One call resolves the whole chain: remittance, then its account, the account's bank
            // and the bank's country.
            InfosRemiseEnBanque remise = InfosRemiseEnBanque.CreateFromNo(_Tt, _Pool, "16391");
            Assert.Equal(new DateTime(2024, 5, 2), remise.Date);
            Assert.Equal("R-12", remise.CodeRemise);
            // RIB joins codebanque, codeguichet, numerocompte and clerib with single spaces.
            Assert.Equal("30001 00064 12345678901 47", remise.CompteBancaire.RIB);
            Assert.Equal(3, remise.CompteBancaire.TypeBanque);
            Assert.Equal("Banque du Rhone", remise.CompteBancaire.Banque.Nom);
            Assert.Equal("16384", remise.CompteBancaire.Banque.Pays.NoPays);
        }

        [Fact]
        public void CompanyIsBuiltWithItsFinancialYearAndCountry()
        {
            InfosSociete societe = InfosSociete.CreateFromNo(_Tt, _Pool, "16386");
            Assert.Equal("Mode SA", societe.Libelle);
            Assert.Equal(new DateTime(2024, 4, 1), societe.DateExercice);
            Assert.Equal("France", societe.Pays.Nom);
        }

        [Fact]
        public void StoresAndSalespeopleAreBuiltFromTheirRows()
        {
            // The warehouse 16388 comes first although its number is higher, in line with its
            // lower code_magasin of 1; only the first two entries are checked.
            InfosMagasins magasins = InfosMagasin.CreateFromBase(_Tt, _Pool, null);
            Assert.Equal(new[] { "16388", "16387" }, new[] { magasins[0].NoMagasin, magasins[1].NoMagasin });
            InfosMagasin entrepot = magasins[0];
            // The warehouse's non-null code_depot and quarantaine 1 show up as IsDepot and
            // EnQuarantaine; the store with a NULL code_depot and quarantaine 0 shows neither.
            Assert.True(entrepot.IsDepot && entrepot.EnQuarantaine && entrepot.IsVisibleByLoadingUser);
            Assert.False(magasins[1].IsDepot || magasins[1].EnQuarantaine);
            Assert.Equal("EUR", entrepot.Monnaie.CodeISO4217Alpha);
            // Both stores share one company row and therefore one InfosSociete instance, not two
            // equal copies.
            Assert.Same(entrepot.Societe, magasins[1].Societe);
            Assert.Single(magasins.GetDepots());

            // Salespeople are resolved against this store list, so a salesperson's Magasin is the
            // same object as the list entry.
            InfosVendeurs vendeurs = InfosVendeur.CreateFromBase(_Tt, _Pool, magasins);
            InfosVendeur lea = vendeurs.GetByCodeVendeur(5);
            Assert.Same(magasins[1], lea.Magasin);
            Assert.Equal("2000000000015", lea.CodeEANVendeur);
            InfosVendeur paul = vendeurs.GetByCodeVendeur(6);
            Assert.True(paul.EnQuarantaine);
            Assert.Null(paul.Magasin);
            // A salesperson with no store and no code gets a null Magasin and an empty EAN string.
            Assert.Equal("", paul.CodeEANVendeur);
        }

        [Fact]
        public void AnAccountWithoutBankIsBuiltWithAnEmptyBank()
        {
            // This row stays in the class-wide fixture, so the other tests of the class may also
            // see it depending on their order.
            _Db.Scalar("INSERT INTO comptebanque (no_comptebanque, no_banque, nom) VALUES (16395, NULL, 'Caisse')");
            InfosCompteBancaire compte = InfosCompteBancaire.CreateFromNo(_Tt, _Pool, "16395");
            Assert.Equal("Caisse", compte.Nom);
            // A NULL no_banque gives an empty bank object whose NoBanque is an empty string,
            // rather than a null Banque.
            Assert.Equal("", compte.Banque.NoBanque);
        }
    }
}
