/*
 * Runs MSTest integration tests against an HTTP API on the local host, covering client lookup and
 * update, stock queries and transfers, sales tickets, register opening and stock adjustment, plus
 * one SMTP send. Each test builds a URL from _HOST, a /core/api/<Area>.<Method> path and a query
 * string, sends it through the shared static client cwc, and parses the text reply as XML, JSON, a
 * number or a boolean. Object payloads are serialized with the TemplateObjet helpers and
 * URL-encoded into the query string. After all tests, the assembly cleanup logs out through the
 * same client and then drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Web;
using System.Xml.Serialization;
using RepDaemon.WebService2.CoreAPI.Client;

using System.Security.Cryptography;
namespace TestsUnitaire
{
    /// <summary>
    /// Results depend on data the server at _HOST already holds. Every request goes out as an HTTP
    /// GET, because only WebClient.DownloadString is used, even for the Put and Post endpoints.
    /// </summary>
    [TestClass]
    public class TestAPIWeb
    {
        /// <summary>
        /// Base for every API request URL, so changing it retargets all tests at once.
        /// </summary>
        public static string _HOST = "http://127.0.0.1:3000";
        public static string profil = "admin";
        public static string pass = "admin";
        /// <summary>
        /// Single client through which every test and the assembly cleanup send their requests.
        /// Cleanup resets it to null, so it is not reused after the run.
        /// </summary>
        static NetworkLayer.Utilitaires.CookieAwareWebClient cwc = null;

        /// <summary>
        /// Runs once before any test in the assembly. MSTest requires this public static signature
        /// with a TestContext parameter, and the body leaves all static state as declared.
        /// </summary>
        [AssemblyInitialize()]
        public static void Classinit(TestContext context)
        {
        }


        /// <summary>
        /// Runs once after every test in the assembly has finished, so the logout comes after all
        /// other requests on the client.
        /// </summary>
        [AssemblyCleanup()]
        public static void EndTest()
        {
            string URL = _HOST + "/core/api/ACL.Logout";
            // A failed logout is accepted only when the exception text contains 401, the HTTP
            // unauthorized status. Any other error makes the assertion fail the cleanup.
            try
            {
                string str = cwc.DownloadString(URL);
            }
            catch (Exception ex)
            {
                Assert.IsTrue(ex.ToString().Contains("401"));
            }
            finally
            {
                // Runs whether the logout succeeded or threw, so the client is released in every
                // case.
                cwc = null;
            }
        }

        [TestMethod]
        public void TestGetClient()
        {
            string URL = _HOST + "/core/api/Client.GetClient";
            // Builds ?IDClient=16385&CodeMagasin=1. UrlEncode leaves the digits unchanged, and the
            // store code is formatted directly.
            URL += string.Format("?IDClient={0}&CodeMagasin={1}",
                HttpUtility.UrlEncode("16385"), 1);
            // Assertion failures inside this try also throw, so they land in the catch and are
            // reported again through Assert.Fail with the full exception text. Most tests below
            // use the same pattern.
            try
            {
                string str = cwc.DownloadString(URL);
                InfoClient infoclient = TemplateObjet.SerializableXml<InfoClient>.LoadFromXML(str);
                if (infoclient != null)
                {
                    Assert.IsTrue(infoclient.Nom == "dupont" && infoclient.Prenom == "marie");
                }
                else
                {
                    // A null deserialization result counts as a failure rather than being skipped.
                    Assert.IsTrue(false);
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestGetClients()
        {
            //recherche par le nom
            InfoClient[] infoclients = TestGetClients("lefebvre");
            // Each search goes through the helper below and only the first hit is checked. An
            // empty result array is treated as a failure.
            if (infoclients.Length != 0)
            {
                // A name search may match either the surname or the first-name field, so both are
                // accepted.
                Assert.IsTrue(infoclients[0].Nom == "lefebvre" || infoclients[0].Prenom == "lefebvre");
            }
            else
            {
                Assert.IsTrue(false);
            }
            // A name followed by a postcode: UrlEncode turns the space into '+', giving
            // ChampsDeRecherche=<name>+64200, and the first hit must match both parts.
            infoclients = TestGetClients("lefebvre 64200");
            if (infoclients.Length != 0)
            {
                Assert.IsTrue((infoclients[0].Nom == "lefebvre" || infoclients[0].Prenom == "lefebvre") && infoclients[0].CodePostal == "64200");
            }
            else
            {
                Assert.IsTrue(false);
            }
            // The same search parameter also takes an e-mail address. UrlEncode encodes its '@' as
            // %40.
            infoclients = TestGetClients("client6@mail.example");
            if (infoclients.Length != 0)
            {
                Assert.IsTrue(infoclients[0].Email == "client6@mail.example");
            }
            else
            {
                Assert.IsTrue(false);
            }
            // A numeric code also works as a search key. The first hit must carry the expected
            // name and postcode.
            infoclients = TestGetClients("2900010001463");
            if (infoclients.Length != 0)
            {
                Assert.IsTrue((infoclients[0].Nom == "moreau" || infoclients[0].Prenom == "julien") && infoclients[0].CodePostal == "64600");
            }
            else
            {
                Assert.IsTrue(false);
            }
        }

        /// <summary>
        /// Fetches a client by code, changes its phone and birth date, and writes it back twice. It
        /// then re-reads the record and finally sends a copy with no ID as a new client. Every
        /// PutClient reply must parse as Int64.
        /// </summary>
        [TestMethod]
        public void TestPutClients()
        {
            InfoClient[] infoclients = TestGetClients("2904570000973");
            // Assert.IsTrue(false) throws here, so an empty search stops the test before
            // infoclients[0] is indexed.
            if (infoclients.Length == 0)
            {
                Assert.IsTrue(false);
            }
            infoclients[0].Tel = "0600000001";
            infoclients[0].DateDeNaissance = new DateTime(2017, 3, 13);
            // Serializes the edited client and parses it back outside any try. A round-trip error
            // therefore fails the test directly, before any request is sent.
            string Xml = TemplateObjet.SerializableXml<InfoClient>.ToXml(infoclients[0]);
            TemplateObjet.SerializableXml<InfoClient>.LoadFromXML(Xml);

            long retour = 0;
            string URL = _HOST + "/core/api/Client.PutClient";
            // The whole client record travels as URL-encoded XML in the query string. If the reply
            // is not an integer, Convert.ToInt64 throws FormatException and the catch fails the
            // test.
            URL += string.Format("?InfoClient={0}&CodeMagasin={1}",
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<InfoClient>.ToXml(infoclients[0])),
                1 );
            try
            {
                string str = cwc.DownloadString(URL);
                retour = Convert.ToInt64(str);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }

            // A second update with a different phone number lets the re-read below tell whether
            // the latest write was stored.
            infoclients[0].Tel = "0600000002";
            URL = _HOST + "/core/api/Client.PutClient";
            URL += string.Format("?InfoClient={0}&CodeMagasin={1}",
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<InfoClient>.ToXml(infoclients[0])),
                1 );
            try
            {
                string str = cwc.DownloadString(URL);
                retour = Convert.ToInt64(str);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }

            // Re-reads by a different code than the one fetched above. It expects that client to
            // carry the second phone value together with the expected name and postcode.
            infoclients = TestGetClients("2900010001463");
            if (infoclients.Length != 0)
            {
                Assert.IsTrue((infoclients[0].Nom == "moreau" || infoclients[0].Prenom == "julien") && infoclients[0].CodePostal == "64600" && infoclients[0].Tel == "0600000002");
            }
            else
            {
                Assert.IsTrue(false);
            }

            //nouveau client
            infoclients[0].IDClient = null;
            infoclients[0].Nom = "moreau1";
            // With IDClient cleared and the surname changed, the same PutClient endpoint is
            // called. Only the reply parsing as Int64 is checked.
            URL = _HOST + "/core/api/Client.PutClient";
            URL += string.Format("?InfoClient={0}&CodeMagasin={1}",
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<InfoClient>.ToXml(infoclients[0])),
                1);
            try
            {
                string str = cwc.DownloadString(URL);
                retour = Convert.ToInt64(str);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Searches clients by free text with the store code fixed at 1. It returns the parsed
        /// array, or stops the test through Assert.Fail when the request or parsing throws.
        /// </summary>
        InfoClient[] TestGetClients(string recherche)
        {
            string URL = _HOST + "/core/api/Client.GetClients";
            URL += string.Format("?ChampsDeRecherche={0}&CodeMagasin={1}",
                HttpUtility.UrlEncode(recherche), 1);
            try
            {
                string str = cwc.DownloadString(URL);
                // The reply is parsed as an InfoClient array, so the endpoint's XML must have an
                // array root even for a single match.
                InfoClient[] infoclients= TemplateObjet.SerializableXml<InfoClient[]>.LoadFromXML(str);
                return infoclients;
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
            // Assert.Fail always throws, so this return only satisfies the compiler's rule that
            // every path returns a value.
            return new InfoClient[] { };
        }

        [TestMethod]
        public void TestGetStockEan()
        {
            // Builds ?Ean=10030950&CodeMagasin=4 without encoding, which works because both values
            // are digits. The reply must be the integer 4.
            string URL = _HOST + "/core/api/Stock.GetStockEan";
            URL += string.Format("?Ean={0}&CodeMagasin={1}",
                "10030950", 4);
            try
            {
                string str = cwc.DownloadString(URL);
                long? res = Convert.ToInt64(str);
                Assert.IsTrue(res == 4);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestGetStockIDArticle()
        {
            string URL = _HOST + "/core/api/Stock.GetStockIDArticle";
            // The literal already exceeds int range, so it is a long either way, and it formats as
            // 14884159490 in the query.
            URL += string.Format("?IDArticle={0}",
                (long)14884159490);
            try
            {
                string str = cwc.DownloadString(URL);
                long? res = Convert.ToInt64(str);
                Assert.IsTrue(res == 3);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestGetStockIDArticles()
        {
            long[] ListIDArticle = { 14884159490 };//Article nappe
            string URL = _HOST + "/core/api/Stock.GetStockIDArticles";
            // The ID array is serialized to XML and URL-encoded, so a list of any length still
            // fits in the one IDArticles parameter.
            URL += string.Format("?IDArticles={0}",
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<long[]>.ToXml(ListIDArticle)));
            try
            {
                RepDaemon.WebService2.CoreAPI.Stock.StockArticle[] lst = TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Stock.StockArticle[]>.LoadFromXML(cwc.DownloadString(URL));

                // An empty reply array makes lst[0] throw IndexOutOfRangeException, which the
                // catch reports as a failure.
                Assert.IsTrue(lst[0].stock == 3);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestGetStocksEan()
        {
            string[] ListEan = { "2980001909" };//acadabra
            int[] ListCodeMagasin = { 4 };
            string URL = _HOST + "/core/api/Stock.GetStocksEan";
            // EANs and store codes are sent as two separate XML arrays. The test uses one of each
            // and checks only the first result's stock.
            URL += string.Format("?Eans={0}&CodeMagasins={1}",
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<string[]>.ToXml(ListEan)),
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<int[]>.ToXml(ListCodeMagasin)));
            try
            {
                RepDaemon.WebService2.CoreAPI.Stock.StockArticle[] res = TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Stock.StockArticle[]>.LoadFromXML(cwc.DownloadString(URL));
                Assert.IsTrue(res[0].stock == 4);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }




        /// <summary>
        /// Sends one unit of one article from code 1 to code 2, then sends the same list from 2 to
        /// 1. Either request throwing fails the test, and the replies are not inspected.
        /// </summary>
        [TestMethod]
        public void TestPutTransfert()
        {
            RepDaemon.WebService2.CoreAPI.Stock.TransfertArticle[] lst = new RepDaemon.WebService2.CoreAPI.Stock.TransfertArticle[1];
            lst[0] = new RepDaemon.WebService2.CoreAPI.Stock.TransfertArticle();
			lst[0].Ean = "1170000296";
			lst[0].Qte = 1;
            

            string URL = _HOST + "/core/api/Stock.PutTransfert";
            string str = TemplateObjet.SerializableJSON<RepDaemon.WebService2.CoreAPI.Stock.TransfertArticle[]>.ToJSON(lst);
            // The first request encodes the list as JSON and adds TypeDeTransfert=TR.
            URL += string.Format("?CodeEmetteur={0}&CodeRecepteur={1}&TransfertArticles={2}&TypeDeTransfert=TR",
                1, 2,
                HttpUtility.UrlEncode(str)
            );
            str = TemplateObjet.SerializableJSON<RepDaemon.WebService2.CoreAPI.Stock.TransfertArticle[]>.ToJSON(lst);

            try
            {
                cwc.DownloadString(URL);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }


            URL = _HOST + "/core/api/Stock.PutTransfert";
            // The second request encodes the same list as XML and omits TypeDeTransfert, so the
            // endpoint receives both encodings.
            URL += string.Format("?CodeEmetteur={0}&CodeRecepteur={1}&TransfertArticles={2}",
                2, 1,
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Stock.TransfertArticle[]>.ToXml(lst))
            );

            try
            {
                cwc.DownloadString(URL);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestGetTicket()
        {
            RepDaemon.WebService2.CoreAPI.Vente.Ticket ticket = null;
            // Fetches a ticket by ID, then fetches it again by date, store, register and debit
            // number taken from the first reply.
            string URL = _HOST + "/core/api/Vente.GetTicketIDTicket";
            URL += string.Format("?IDTicket={0}",
                "abc");
            try
            {
                string res = cwc.DownloadString(URL);
                ticket = TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Vente.Ticket>.LoadFromXML(res);
                Assert.IsTrue(ticket.ArticleTickets.Length != 0);

            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }


            // Reached only when the first fetch succeeded, since Assert.Fail in the catch above
            // throws. So ticket holds the parsed first reply here.
            URL = _HOST + "/core/api/Vente.GetTicketNDebit";
            // The sale date is formatted with RepCommon.StringSQL.FormatSQLDate and then
            // URL-encoded before being placed in DateVte.
            URL += string.Format("?DateVte={0}&CodeMagasin={1}&Caisse={2}&NDebit={3}",
                HttpUtility.UrlEncode(RepCommon.StringSQL.FormatSQLDate(ticket.DateVente)), ticket.CodeMagasin, ticket.Caisse, ticket.NDebit);
            try
            {
                string res = cwc.DownloadString(URL);
                ticket = TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Vente.Ticket>.LoadFromXML(res);
                Assert.IsTrue(ticket.ArticleTickets.Length != 0);

            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Builds a ticket with one article line and one payment line that carries a voucher code,
        /// and sends it with Sauvegarde=false. The reply must parse as a ticket with at least one
        /// article line.
        /// </summary>
        [TestMethod]
        public void TestPutTicket()
        {
            RepDaemon.WebService2.CoreAPI.Vente.Ticket ticket = new RepDaemon.WebService2.CoreAPI.Vente.Ticket();
            ticket.DateVente = new DateTime(2018, 2, 7);
            ticket.CodeMagasin = 0;
            ticket.Caisse = 1;
            ticket.CodeVendeur = 1;
            ticket.CodeCarte = "2902930000816";
            RepDaemon.WebService2.CoreAPI.Vente.ArticleTicket at = new RepDaemon.WebService2.CoreAPI.Vente.ArticleTicket();
            at.CodeArticle = "3608909063545";//CARTE ADHERENT	
            at.Qte = 1;
            ticket.ArticleTickets = new RepDaemon.WebService2.CoreAPI.Vente.ArticleTicket[]{ at};

            RepDaemon.WebService2.CoreAPI.Vente.ReglementTicket rt = new RepDaemon.WebService2.CoreAPI.Vente.ReglementTicket();
            rt.CodeBon = "2802930000215";
            ticket.ReglementTickets = new[] { rt };

            string URL = _HOST + "/core/api/Vente.PutTicket";
            URL += string.Format("?Ticket={0}&Sauvegarde=false",
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Vente.Ticket>.ToXml(ticket)));
            try
            {
                string res = cwc.DownloadString(URL);
                ticket = TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Vente.Ticket>.LoadFromXML(res);
                Assert.IsTrue(ticket.ArticleTickets.Length != 0);

            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestIsVente()
        {
            string URL = _HOST + "/core/api/Vente.GetValideJournee";
            // string.Format with no placeholders returns the text unchanged, so the query is
            // fixed. Convert.ToBoolean accepts True or False in any letter case and throws on
            // anything else.
            URL += string.Format("?DateVente=2017-09-11&CodeMagasin=1&Caisse=1");
            try
            {
                string res = cwc.DownloadString(URL);
                Assert.IsTrue(Convert.ToBoolean(res));
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestGetCa()
        {
            string URL = _HOST + "/core/api/Vente.GetCA";
            // Fixed one-day range for store 1 with Caisse=-1. The reply is parsed by
            // Convert.ToDecimal under the current culture and must equal zero.
            URL += string.Format("?DateVenteDebut=2017-09-11&DateVenteFin=2017-09-11&CodeMagasin=1&Caisse=-1");
            try
            {
                string res = cwc.DownloadString(URL);
                Assert.IsTrue(Convert.ToDecimal(res) == 0);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Unlike TestPutTicket, this ticket names the card by IDCarte and the payment by type and
        /// an amount of 65, and the request omits Sauvegarde.
        /// </summary>
        [TestMethod]
        public void TestPutTicketTNT()
        {
            RepDaemon.WebService2.CoreAPI.Vente.Ticket ticket = new RepDaemon.WebService2.CoreAPI.Vente.Ticket();
            ticket.DateVente = new DateTime(2017, 12, 22);
            ticket.CodeMagasin = 0;
            ticket.Caisse =  1;
            ticket.CodeVendeur = 1;
            ticket.IDCarte = 114981;
            RepDaemon.WebService2.CoreAPI.Vente.ArticleTicket at = new RepDaemon.WebService2.CoreAPI.Vente.ArticleTicket();
            at.CodeArticle = "3608907676006";
            ticket.ArticleTickets = new RepDaemon.WebService2.CoreAPI.Vente.ArticleTicket[]{ at};
            RepDaemon.WebService2.CoreAPI.Vente.ReglementTicket rt = new RepDaemon.WebService2.CoreAPI.Vente.ReglementTicket();
            rt.TypeReglement = "cc";
            rt.Montant = 65;
            ticket.ReglementTickets = new[] { rt };

            string URL = _HOST + "/core/api/Vente.PutTicket";
            URL += string.Format("?Ticket={0}",
                HttpUtility.UrlEncode(TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Vente.Ticket>.ToXml(ticket)));
            try
            {
                string res = cwc.DownloadString(URL);
                ticket = TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Vente.Ticket>.LoadFromXML(res);
                Assert.IsTrue(ticket.ArticleTickets.Length != 0);

            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestNewCaisse()
        {
            // Opens register 0 and expects the reply 0, then lists the open registers and expects
            // 0 first. The second check relies on the first call having run.
            string URL = _HOST + "/core/api/Vente.NewCaisse";
            URL += string.Format("?Caisse={0}",0);
            try
            {
                string res = cwc.DownloadString(URL);
                Assert.IsTrue(Convert.ToInt32(res) == 0);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }

            URL = _HOST + "/core/api/Vente.GetCaisseOpen";
            // Initialized empty so the variable is definitely assigned. An empty reply array makes
            // caisseOpen[0] throw, and the catch fails the test.
            int[] caisseOpen = { };
            try
            {
                string res = cwc.DownloadString(URL);
                caisseOpen = TemplateObjet.SerializableXml<int[]>.LoadFromXML(res);
                Assert.IsTrue(caisseOpen[0] == 0);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }
        [TestMethod]
        public void test()
        {
            string str = HttpUtility.UrlDecode("https://store.example:5443/core/api/Vente.PutTicket?Ticket=%7B%22CodeMagasin%22%3A1%2C%22Caisse%22%3A1%2C%22DateVente%22%3A%222017-12-21+09%3A50%3A15%22%2C%22CodeVendeur%22%3A1%2C%22CodeClient%22%3A%22%22%2C%22ArticleTickets%22%3A%5B%7B%22CodeArticle%22%3A%223608909063552%22%2C%22Qte%22%3A1%7D%5D%2C%22ReglementTickets%22%3A%5B%5D%7D&Sauvegarde=False&output=json");
        }
        [TestMethod]
        public void TestGetStockEanDate()
        {
            string URL = _HOST + "/core/api/Stock.GetStockUpdatedAt";
            // CodeMagasins is sent as the literal bracketed list [1] rather than as XML like the
            // other list parameters, and the query is not URL-encoded. Only a non-null reply is
            // required.
            URL += string.Format("?updatedAt={0}&CodeMagasins=[{1}]",
                "2018-01-01",
                1);
            try
            {
                RepDaemon.WebService2.CoreAPI.Stock.StockArticle[] lst = TemplateObjet.SerializableXml<RepDaemon.WebService2.CoreAPI.Stock.StockArticle[]>.LoadFromXML(cwc.DownloadString(URL));
                Assert.IsTrue(lst != null);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }
        [TestMethod]
        public void TestPostAjustement()
        {
            
            // Builds one stock movement of 15 units for an EAN and sends it as JSON with
            // output=json and a fixed label. The reply is parsed as a JSON list of longs and must
            // not be null.
            List<RepDaemon.WebService2.CoreAPI.Stock.MouvArticle> lstMouv = new List<RepDaemon.WebService2.CoreAPI.Stock.MouvArticle>();
            RepDaemon.WebService2.CoreAPI.Stock.MouvArticle a = new RepDaemon.WebService2.CoreAPI.Stock.MouvArticle();
            a.Ean = "5400516541427";
            a.Qte = 15;
            lstMouv.Add(a);

            string URL = _HOST + "/core/api/Stock.PostAjustement";
            // The list is turned into an array before serialization, so the payload is a JSON
            // array of movements. Only MouvArticles is URL-encoded, since the label is letters and
            // digits.
            URL += string.Format("?CodeMagasin={0}&MouvArticles={1}&Libelle={2}&output=json",
                1,
                HttpUtility.UrlEncode(TemplateObjet.SerializableJSON<RepDaemon.WebService2.CoreAPI.Stock.MouvArticle[]>.ToJSON(lstMouv.ToArray())), "TestAjust20190522102100");
            try
            {
                List<long> lid = TemplateObjet.SerializableJSON<List<long>>.LoadFromJSON(cwc.DownloadString(URL));
                Assert.IsTrue(lid != null);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void SendMail()
        {
            var fromAddress = "tests@vendor.example";
            var toAddress = "tests@vendor.example";
            const string subject = "test";
            const string body = "test";
            // Sends one message over SMTP on port 587 with SSL. Nothing is caught, so any
            // SmtpException surfaces as a test error rather than as an assertion failure.
            var smtp = new System.Net.Mail.SmtpClient("mail.vendor.example", 587)
            {
                DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network,
                EnableSsl = true,
            };
            smtp.Send(fromAddress, toAddress, subject, body);
        }

    }
}
