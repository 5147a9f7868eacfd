/*
 * Tests the address book control's search against a shared fixture that adds one member and one
 * supplier contact with the same surname. Each test instance builds its own connection pool and
 * publishes it as the global SGBDM.ListeConnexions, which the control reads. Dispose clears that
 * global before closing the pool, so no later test sees a closed pool.
 */
using System;
using IMailer;
using LienSGBDM;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P016_AnnuaireTests : IClassFixture<P016_AnnuaireTests.Database>, IDisposable
    {
        /// <summary>
        /// The base of baseSOS.sql (with the phone columns the address book reads), a customer and
        /// a supplier contact.
        /// </summary>
        public class Database : P042_RepGestionSQLTests.Database
        {
            public Database()
            {
                Execute(@"
INSERT INTO membre (no_membre, nom, prenom, mail, tel1) VALUES (16400, 'Dupont', 'Jean', 'jean.dupont@example.org', '0102030405');
INSERT INTO contactfournisseur (no_contactfournisseur, nom, prenom, mail1) VALUES (16401, 'Dupont', 'Marie', 'marie@tissus.example');");
            }
        }

        private readonly SqlConnectionsPool _Pool;

        public P016_AnnuaireTests(Database db)
        {
            _Pool = db.CreatePool();
            // Must be set before AnnuaireCtrl is constructed, since the control's searches go
            // through this global pool.
            SGBDM.ListeConnexions = _Pool;
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            _Pool.CloseConnections(new ProgressTraitment());
        }

        [Fact]
        public void TheAddressBookFindsAMemberByNameAndFirstName()
        {
            using (var book = new AnnuaireCtrl())
            {
                // Both words must match, in any case, so only the member row qualifies: one hit,
                // the surname wrapped in an hl span, and the member's tel1 shown in the HTML.
                Assert.Equal(1, book.Search("jean DUPONT"));
                Assert.Contains("<span class=\"hl\">DUPONT</span>", book.Html);
                Assert.Contains("0102030405", book.Html);

                // The surname alone also matches the supplier contact, so the count of 2 shows the
                // search covers both tables; an unknown surname returns 0, not an error.
                Assert.Equal(2, book.Search("dupont"));
                Assert.Equal(0, book.Search("durand"));
            }
        }
    }
}
