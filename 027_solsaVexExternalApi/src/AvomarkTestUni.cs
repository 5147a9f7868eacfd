/*
 * Integration tests that call the remote loyalty API over HTTPS through the API client and check
 * the shape of its answers. Most tests first log in through a shared helper, which obtains a token
 * and stores it on the client instance, then call one endpoint and assert only that a result came
 * back. Tests that need real credentials or test data end as Inconclusive when the constants below
 * are empty. The remaining two tests run without credentials: the ping test and the test that
 * calls an endpoint before any login.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;

namespace solsaVex.ExternalApi
{
    [TestClass]
    public class AvomarkTestUni
    {
        // =====================================================================
        // REMPLIR AVANT D'EXÉCUTER LES TESTS :
        //   - Username / Password / Terminal : identifiants partenaire Avomark 360
        //   - CarteTest : un numero de carte existant dans le CRM de test Avomark
        //   - CodeClientTest : un code client existant (optionnel)
        // Sans credentials valides, les tests qui appellent l'API renvoient
        // 'Inconclusive' (pas 'Failed').
        // =====================================================================
        private const string Host = "https://api360.avomark.fr";

        /// <summary>
        /// CredentialsRenseignees requires all three of these to be non-empty. With Password empty
        /// as shown, every gated test stops at its Inconclusive call.
        /// </summary>
        private const string Username = "YOUR_USERNAME";
        private const string Password = "";
        private const string Terminal = "YOUR_TERMINAL_ID";
        /// <summary>
        /// The card and customer tests need these existing identifiers in addition to the
        /// credentials. With either one empty, the matching tests end as Inconclusive.
        /// </summary>
        private const string CarteTest = "";
        private const string CodeClientTest = "";

        /// <summary>
        /// Builds a client and logs it in before returning it. A failed login then fails the test
        /// here with a clear message, instead of failing later inside an endpoint call.
        /// </summary>
        private static AvomarkApi CreerApiAuthentifiee()
        {
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            var result = api.GetToken();
            Assert.IsNotNull(result, "L'authentification n'a pas retourné de résultat.");
            Assert.IsFalse(string.IsNullOrEmpty(result.AccessToken), "Aucun access_token retourné.");
            return api;
        }

        /// <summary>
        /// Only checks that each value has a non-zero length, so a placeholder value still counts
        /// as filled in.
        /// </summary>
        private static bool CredentialsRenseignees
            => Username.Length > 0 && Password.Length > 0 && Terminal.Length > 0;

        [TestMethod]
        public void TestPing()
        {
            // Ping = endpoint public, ne depend d'aucun credential.
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            // Passes as long as the ping call returns a status without throwing. The status value
            // itself is never inspected.
            var status = api.Ping();
            Assert.IsNotNull(status);
        }

        [TestMethod]
        public void TestGetToken()
        {
            // Avec des identifiants valides, on affirme un access_token, un token_type
            // 'Bearer' et que la propriete AccessToken de l'instance est synchronisee
            // avec le token renvoye.
            if (!CredentialsRenseignees)
            {
                // Assert.Inconclusive throws, so the client is never created and no network call
                // is made when credentials are missing.
                Assert.Inconclusive("Renseigner Username / Password / Terminal pour exécuter ce test.");
            }
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            var result = api.GetToken();
            Assert.IsNotNull(result);
            Assert.IsFalse(string.IsNullOrEmpty(result.AccessToken));
            Assert.AreEqual("Bearer", result.TokenType);
            // Other tests depend on this: every test that uses CreerApiAuthentifiee relies on the
            // token being kept on the instance for its later calls.
            Assert.AreEqual(result.AccessToken, api.AccessToken);
        }

        [TestMethod]
        public void TestGetTokenByRefresh()
        {
            if (!CredentialsRenseignees)
            {
                Assert.Inconclusive("Renseigner Username / Password / Terminal pour exécuter ce test.");
            }
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            var login = api.GetToken();
            Assert.IsFalse(string.IsNullOrEmpty(login.RefreshToken), "Aucun refresh_token retourné.");

            // Uses the refresh token from the login on the same instance. The test only checks
            // that a new non-empty access token comes back and does not compare it with the first
            // one.
            var refreshed = api.GetTokenByRefresh(login.RefreshToken);
            Assert.IsNotNull(refreshed);
            Assert.IsFalse(string.IsNullOrEmpty(refreshed.AccessToken));
        }

        [TestMethod]
        public void TestGetShops()
        {
            if (!CredentialsRenseignees)
            {
                Assert.Inconclusive("Renseigner Username / Password / Terminal pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();
            var shops = api.GetShops();
            Assert.IsNotNull(shops);
        }

        [TestMethod]
        public void TestGetCards()
        {
            if (!CredentialsRenseignees)
            {
                Assert.Inconclusive("Renseigner Username / Password / Terminal pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();
            var cards = api.GetCards();
            Assert.IsNotNull(cards);
        }

        [TestMethod]
        public void TestGetCardByNumber()
        {
            if (!CredentialsRenseignees || CarteTest.Length == 0)
            {
                Assert.Inconclusive("Renseigner les identifiants et CarteTest pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();
            var card = api.GetCardByNumber(CarteTest);
            Assert.IsNotNull(card);
            Assert.AreEqual(CarteTest, card.Number);
        }

        [TestMethod]
        public void TestGetCustomerByCode()
        {
            if (!CredentialsRenseignees || CodeClientTest.Length == 0)
            {
                Assert.Inconclusive("Renseigner les identifiants et CodeClientTest pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();
            var customer = api.GetCustomerByCode(CodeClientTest);
            Assert.IsNotNull(customer);
            Assert.IsNotNull(customer.Id);
        }

        [TestMethod]
        public void TestSearchCustomers()
        {
            if (!CredentialsRenseignees)
            {
                Assert.Inconclusive("Renseigner Username / Password / Terminal pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();
            // The first argument is "A", the next three are null and the last is "1". The test
            // checks only that the call returns a non-null result, not what that result contains.
            var result = api.SearchCustomers("A", null, null, null, "1");
            Assert.IsNotNull(result);
        }

        [TestMethod]
        public void TestParcoursClient()
        {
            // 1. POST /customers -> cree le client.
            // 2. Ajout d'une carte virtuelle au client cree.
            // 3. Relecture de la carte par son numero.
            // 4. Mise a jour du client.
            if (!CredentialsRenseignees)
            {
                Assert.Inconclusive("Renseigner Username / Password / Terminal pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();

            // Builds a complete customer with an empty Address object. The Address fields are set
            // one by one below, so Address must not be null when they are assigned.
            var customer = new AvomarkApi.Customer
            {
                Civility = "Mr",
                Lastname = "TEST",
                Firstname = "Polaris",
                Mobile = "+33698765432",
                Email = "polaris.test@example.com",
                SmsAuthorized = true,
                EmailAuthorized = true,
                NoFidelity = false,
                IsActive = true,
                Rgpd = 1,
                Address = new AvomarkApi.Address()
            };
            customer.Address.Address1 = "3 Avenue Victor Hugo";
            customer.Address.ZipCode = "33000";
            customer.Address.City = "Bordeaux";
            customer.Address.Country = "France";

            // Creates the customer on the server. The Id returned by the server is then used as
            // the key for the card and update calls that follow.
            var created = api.CreateCustomer(customer, 0);
            Assert.IsNotNull(created);
            Assert.IsNotNull(created.Id);

            // Id is nullable. The IsNotNull assertion just above guarantees that .Value does not
            // throw here.
            var card = api.AddVirtualCard(created.Id.Value.ToString());
            Assert.IsNotNull(card);
            Assert.IsFalse(string.IsNullOrEmpty(card.Number));

            // Reads the new card back by its number to check that the card returned by the add
            // call can also be found by a lookup.
            var read = api.GetCardByNumber(card.Number);
            Assert.IsNotNull(read);
            Assert.AreEqual(card.Number, read.Number);

            // Sends replace operations as op/path/value triples. No result is asserted, so this
            // step passes as long as the call does not throw.
            api.UpdateCustomer(created.Id.Value.ToString(), new List<AvomarkApi.PatchOperation>
            {
                new AvomarkApi.PatchOperation("replace", "/city", "PARIS"),
                new AvomarkApi.PatchOperation("replace", "/lastname", "TEST2")
            });
        }

        [TestMethod]
        public void TestCreationVente()
        {
            // Vente au travers de POST /sales puis relecture de la vente creee.
            if (!CredentialsRenseignees || CarteTest.Length == 0)
            {
                Assert.Inconclusive("Renseigner les identifiants et CarteTest pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();

            var sale = new AvomarkApi.Sale
            {
                Receipt = "ABC-12345678",
                Comment = "Vente de test Polaris",
                Date = "2026-03-15T14:32:10.000Z",
                Purchases = new List<AvomarkApi.Purchase>
                {
                    new AvomarkApi.Purchase
                    {
                        // Operation.Id is a nullable int and is set explicitly here.
                        Operation = new AvomarkApi.Operation { Id = new Nullable<int>(1) },
                        Amount = 15,
                        Quantity = 2,
                        Item = new AvomarkApi.Item
                        {
                            Code = "SKU-123456",
                            Label = "T-Shirt"
                        },
                        ItemType = new AvomarkApi.ItemType
                        {
                            Code = "TEXTILE",
                            Label = "Vêtement"
                        }
                    }
                }
            };
            // The sale is attached to the card in CarteTest. The created sale is then read back
            // through the same card number and the new sale's Id.
            var created = api.CreateSale(CarteTest, sale);

            Assert.IsNotNull(created);
            Assert.IsNotNull(created.Id);

            var read = api.GetSale(CarteTest, created.Id.Value.ToString());
            Assert.IsNotNull(read);
            // Compares the two nullable Ids, so both being null would also count as equal. The
            // IsNotNull check above rules out that case for the created sale.
            Assert.AreEqual(created.Id, read.Id);
        }

        [TestMethod]
        public void TestGetVouchers()
        {
            if (!CredentialsRenseignees || CarteTest.Length == 0)
            {
                Assert.Inconclusive("Renseigner les identifiants et CarteTest pour exécuter ce test.");
            }
            var api = CreerApiAuthentifiee();
            // Only the card number is provided; the second argument is passed as null.
            var vouchers = api.GetVouchers(CarteTest, null);
            Assert.IsNotNull(vouchers);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidOperationException))]
        public void TestAppelSansToken()
        {
            // Verifie que l'erreur est bien identifiee quand le token n'a pas ete renseigne.
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            // No GetToken call is made first, so the client holds no token. The test passes only
            // if this call throws InvalidOperationException.
            api.GetCardByNumber("12345678911");
        }
    }
}
