/*
 * Tests the embedded HTTP server's two API layers. StartServer binds to loopback port 0, so a free
 * port is chosen and then read back from CurrentlyListenOn, and each test stops the server in
 * finally. RestAPIManager finds IRestAPI classes such as Stock and answers in JSON or XML, with
 * generated docs. LegacyAPIManager serves IPHCAPI methods as Class.Method under /core/api and
 * checks an attribute's rights expression against the session named by the SESSION_ID cookie. Get
 * returns status and body even for error codes.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using IOLicence;
using LoadResources;
using TemplateObjet;
using WebServiceCore.API;
using WebServiceCore.RestApi;
using Xunit;

namespace RepDaemon.Tests
{
    public class P052_WebServiceCoreTests
    {
        /// <summary>
        /// Public fields, which come out by name as JSON properties and XML elements.
        /// </summary>
        public class StockLevel
        {
            public string Sku;
            public int Store;
            public int Quantity;
        }

        /// <summary>API REST de test, servie sous /api/Tests/P052_WebServiceCoreTests/Stock</summary>
        public class Stock : IRestAPI
        {
            /// <summary>
            /// Reached at .../Stock/Level, without the Get prefix. Quantity is the sku length times
            /// store, so ABC with store 2 gives 6, and AB with the default store 1 gives 2.
            /// </summary>
            [RestApi, RestApiDoc("Niveau de stock d'un article dans un magasin")]
            public StockLevel GetLevel(string sku, int store = 1)
            {
                return new StockLevel { Sku = sku, Store = store, Quantity = sku.Length * store };
            }
        }

        /// <summary>API historique de test, servie sous /core/api/Compteur.*</summary>
        public class Compteur : IPHCAPI
        {
            /// <summary>
            /// With this expression, no session gives 401, a session whose Rights lack it gives
            /// 403, and Rights(true) gives 200. The method is static, yet still served.
            /// </summary>
            [PHCAPI("droit:Connected OR lien:WAN")]
            public static int Add(int a, int b)
            {
                return a + b;
            }

            /// <summary>
            /// No rights expression, so the Echo calls succeed without a cookie.
            /// </summary>
            [PHCAPI]
            public StockLevel Echo(StockLevel level)
            {
                return level;
            }
        }

        /// <summary>
        /// Sets _Rights directly, so a session with chosen rights exists without any login.
        /// </summary>
        class TestSession : WebSession
        {
            public TestSession(Rights rights)
            {
                _Rights = rights;
            }
        }

        static HttpServer StartServer()
        {
            var server = new HttpServer("test-api", new ProgressTraitment(LString.From("Serveur d'API de test")));
            server.Configuration.BindAddressesList = "http://127.0.0.1:0/";
            server.Start();
            return server;
        }

        static (HttpStatusCode code, string body) Get(HttpServer server, string pathAndQuery, string accept = null, string cookie = null)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{server.CurrentlyListenOn.Single().Port}{pathAndQuery}");
            // A null Accept sends no header, which the JSON case below relies on.
            request.Accept = accept;
            if (cookie != null)
            {
                request.Headers[HttpRequestHeader.Cookie] = cookie;
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return (response.StatusCode, reader.ReadToEnd());
            }
        }

        [Fact]
        public async Task RestApiRoutesToTheMethodAndAnswersJsonOrXml()
        {
            var server = StartServer();
            try
            {
                // Routes are taken from IRestAPI classes and mounted under /api.
                new RestAPIManager(server, null).AutodetectAPI("/api");

                var json = Get(server, "/api/Tests/P052_WebServiceCoreTests/Stock/Level?sku=ABC&store=2");
                Assert.Equal(HttpStatusCode.OK, json.code);
                var level = Newtonsoft.Json.JsonConvert.DeserializeObject<StockLevel>(json.body);
                Assert.Equal(("ABC", 2, 6), (level.Sku, level.Store, level.Quantity));

                // Asking for application/xml gives XML with one element per field.
                var xml = Get(server, "/api/Tests/P052_WebServiceCoreTests/Stock/Level?sku=AB", "application/xml");
                Assert.Contains("<Quantity>2</Quantity>", xml.body);
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task RestApiServesItsDocumentation()
        {
            var server = StartServer();
            try
            {
                var api = new RestAPIManager(server, null);
                api.AutodetectAPI("/api");
                api.PublishDoc("/api", true);

                // The index page links to each section's docs by its first path segment.
                Assert.Contains("?doc=Tests", Get(server, "/api").body);
                var page = Get(server, "/api?doc=Tests");
                Assert.Equal(HttpStatusCode.OK, page.code);
                Assert.Contains("/Tests/P052_WebServiceCoreTests/Stock/Level", page.body);
                // the markdown as an HttpClient reads it, by the charset the answer names
                using (var client = new System.Net.Http.HttpClient())
                    Assert.Contains("Stock/Level", await client.GetStringAsync($"http://127.0.0.1:{server.CurrentlyListenOn.Single().Port}/api?doc=Tests&format=md"));
                // In doc.json the path is keyed without the Tests segment.
                Assert.Contains("\"/P052_WebServiceCoreTests/Stock/Level\"", Get(server, "/api/Tests/doc.json").body);
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task LegacyApiServesClassMethodsWithTheRightsCheck()
        {
            var server = StartServer();
            try
            {
                // The constructor alone registers the routes on the server, so the instance is not
                // kept.
                new LegacyAPIManager(server, null);
                var noRight = new TestSession(new Rights(false));
                var connected = new TestSession(new Rights(true));
                // Registered sessions can be found by their ID in the cookie.
                server.SessionsManager.RegisterSession(noRight);
                server.SessionsManager.RegisterSession(connected);

                Assert.Equal(HttpStatusCode.Unauthorized, Get(server, "/core/api/Compteur.Add?a=2&b=3").code);
                Assert.Equal(HttpStatusCode.Forbidden, Get(server, "/core/api/Compteur.Add?a=2&b=3", cookie: "SESSION_ID=" + noRight.ID).code);
                Assert.Equal((HttpStatusCode.OK, "5"), Get(server, "/core/api/Compteur.Add?a=2&b=3", cookie: "SESSION_ID=" + connected.ID));

                // The object argument is parsed from JSON, and the answer is XML by default.
                var echo = Get(server, "/core/api/Compteur.Echo?level=" + WebUtility.UrlEncode("{\"Sku\":\"XY\",\"Quantity\":4}"));
                Assert.Contains("<Sku>XY</Sku>", echo.body);
                // output=json switches the answer to indented JSON, and the same argument can be
                // given as XML.
                Assert.Contains("\"Quantity\": 4", Get(server, "/core/api/Compteur.Echo?output=json&level=" + WebUtility.UrlEncode("<StockLevel><Quantity>4</Quantity></StockLevel>")).body);
            }
            finally
            {
                await server.StopAsync();
            }
        }
    }
}
