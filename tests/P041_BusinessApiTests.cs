/*
 * Runs the daemon's HTTP business API end to end against a real PostgreSQL database and checks,
 * with direct SQL, the rows each call leaves behind. BusinessBase is a collection fixture: it
 * creates a throwaway database from the schema script embedded in the daemon's assembly, seeds the
 * rows the boot expects, starts a master daemon on a free loopback port, sets the licensed state
 * by reflection, lets the first pool connection boot the base and then adds the business rows. The
 * test classes share that one instance, open a session with ProfileCookie, send requests through
 * Call or Download and read results with Scalar. Because the base is shared, each test works with
 * its own till, transaction id or key, and its queries filter on them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using EmbeddedHttpServer.Utils;
using IOLicence;
using LoadResources;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour;
using RepDaemon.WebService2;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Ties the collection name to BusinessBase, so xUnit builds a single instance for every class
    /// marked [Collection("BusinessBase")], runs those classes one after another, and disposes the
    /// instance after the last of them.
    /// </summary>
    [CollectionDefinition("BusinessBase")]
    public class BusinessBaseCollection : ICollectionFixture<BusinessBase>
    {
    }

    /// <summary>
    /// A base booted to the last version from the shipped baseSOS.sql by a master daemon (in the
    /// state a loaded licence leaves it in: the licence check refuses here), listening on a free
    /// loopback port, with a store (code 1), a second store (code 2), a country, a currency, a card
    /// type, a seller, payments and one model in two sizes with their barcodes and stock.
    /// </summary>
    public class BusinessBase : IDisposable
    {
        /// <summary>
        /// A fresh GUID in "N" form (32 lowercase hex digits, no dashes) keeps runs on one server
        /// apart and gives a name PostgreSQL accepts unquoted in CREATE and DROP DATABASE.
        /// </summary>
        public readonly string DbName = "repdaemon_b3_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The trailing separator matters: the zone is joined to file names by plain concatenation,
        /// as in Zone + "repdconf.xml", and the photo test builds its media folder under it.
        /// </summary>
        public readonly string Zone = Path.Combine(Path.GetTempPath(), "b3-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>
        /// The daemon under test; tests go through it for its SQL pool, its sessions manager and
        /// the traitments and environments a context needs.
        /// </summary>
        public readonly RepDaemon Daemon;
        /// <summary>
        /// Loopback port the daemon listens on; it is written into rep_replicateur and the
        /// configuration, and Call and Download build their URLs with it.
        /// </summary>
        public readonly int Port;

        /// <summary>
        /// The order of the steps matters: the database and its pre-boot rows must exist before
        /// Start, the licence state must be set before the pool's first connection boots the base,
        /// and the business rows at the end need the tables as the boot leaves them.
        /// </summary>
        public BusinessBase()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped again
            // at once so the daemon can bind that port later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Runs against the maintenance database "postgres", since the test database cannot be
            // connected to before it exists.
            Execute("postgres", "CREATE DATABASE " + DbName);
            // The script is an embedded resource of the assembly holding SqlConnectionsPool, read
            // whole and sent as one batch through Execute.
            using (var reader = new StreamReader(typeof(SqlConnectionsPool).Assembly.GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql")))
                Execute(DbName, reader.ReadToEnd());
            // Before the boot: the service's store (the daemon reads its row) and the rows numbered 16384
            // the upgrade steps take as there (a store, a card type, a profile, empty categories and levels).
            Execute(DbName, @"INSERT INTO internaldatas (data_name, data_value) VALUES ('BDDNUR', '5');
                INSERT INTO monnaies (no_monnaies, nom, symbole, code_int) VALUES (16384, 'Euro', 'EUR', 'EUR');
                INSERT INTO pays (no_pays, pays, province, codeiso) VALUES (1949696, 'france', '', 'fr-FR');
                INSERT INTO societe (no_societe, nom) VALUES (16384, 'Mode SA');
                INSERT INTO magasin (no_magasin, code_magasin, no_societe, no_pays, no_monnaies, nom, ville, tel1, mail1) VALUES
                    (16384, 1, 16384, 1949696, 16384, 'Lyon', 'lyon', '0400000000', 'lyon@mode.test'), (32768, 2, 16384, 1949696, 16384, 'Nice', 'nice', '', '');
                INSERT INTO rep_replicateur (no_rep_replicateur, url, port, no_magasin, repconf) VALUES (16389, '127.0.0.1', " + Port + @", 16384, '<RepRemoteConfig />');
                INSERT INTO typecarte (no_typecarte, libelle) VALUES (16384, 'Fidélité');
                INSERT INTO profil (no_profil, utilisateur, rights) VALUES (16384, 'admin', repeat('Y', 61));
                INSERT INTO categorie1 (no_categorie1, libelle) VALUES (16384, ''); INSERT INTO categorie2 (no_categorie2, libelle) VALUES (16384, '');
                INSERT INTO categorie3 (no_categorie3, libelle) VALUES (16384, ''); INSERT INTO categorie4 (no_categorie4, libelle) VALUES (16384, '');
                INSERT INTO niveau1 (no_niveau1, libelle) VALUES (16384, ''); INSERT INTO niveau2 (no_niveau2, libelle) VALUES (16384, '');
                INSERT INTO niveau3 (no_niveau3, libelle) VALUES (16384, ''); INSERT INTO niveau4 (no_niveau4, libelle) VALUES (16384, '');
                INSERT INTO params_base (no_params_base, params_key, params_value) VALUES (16400, 'ParamsCarteDefaut', '16384'), (32784, 'ParamsPaysDefaut', '1949696'), (49168, 'ParamsMonnaieDefaut', '16384')");

            // The zone must exist before the configuration file is saved into it and before the
            // daemon uses it as its zone and licence folder.
            Directory.CreateDirectory(Zone);
            // The read-write and read-only URLs both name the test database; IsMasterRep makes the
            // service the master whose upgrade steps expect the rows inserted above.
            var config = new RepConfig { Active = true, HostName = "127.0.0.1", ListenAddress = "127.0.0.1", ListenPort = (ushort)Port, ZonePath = Zone, LicencePath = Zone, IsMasterRep = true, SQLServerURL = Url(DbName), SQLServerROURL = Url(DbName) };
            // The daemon gets the path of the file just saved as well as the configuration object
            // itself.
            new RepConfigsCollection { RepServices = { config } }.SaveToHumanXmlFile(Zone + "repdconf.xml");
            Daemon = new RepDaemon(Zone + "repdconf.xml", config);
            Daemon.SqlPool.DbURL = Url(DbName);
            // Every later step needs a running daemon, so a failed start stops the setup here
            // instead of later with a less clear error.
            Assert.True(Daemon.Start());
            // The keeper is built with 5, the same value the pre-boot rows store as BDDNUR, so the
            // service and the base carry the same number. "_environment" and "_Installed" are
            // private fields of ReplicationDaemon found by name: if either is renamed, GetField
            // returns null and the setup fails with a NullReferenceException.
            typeof(ReplicationDaemon).GetField("_environment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Daemon, new IOLicenceKeeper(Daemon.Licence, 5));
            typeof(ReplicationDaemon).GetField("_Installed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Daemon, true);
            Daemon.LicenceAuthorized = true;
            // Persistent data is initialised only after the service is marked installed and
            // authorised, the same order the commands fixture follows.
            Daemon.InitPersistentData();
            var tt = new ProgressTraitment();
            // Connections opened during Start are closed so that the GetConnection below opens a
            // new one, and that first connection is the one that runs the boot.
            Daemon.SqlPool.CloseConnections(tt);
            // The first pool connection boots the base; the steps put off to after the start are waited for.
            var conn = Daemon.SqlPool.GetConnection(tt);
            ((Thread)typeof(ConversionTable).GetField("traidDelayed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Join();
            // The pool rereads the schema on the booting connection once the boot and its deferred
            // steps have changed the tables.
            Daemon.SqlPool.ReloadSchema(conn);
            // Delock hands the connection back to the pool once the reload is done.
            Daemon.SqlPool.Delock(conn);
            // SchemaPool is static, so every business object in the test process reads the schema
            // through this daemon's pool.
            Comportement.SchemaPool = Daemon.SqlPool;

            // Rows added after the boot, with the schema at its last version. They give two sizes
            // of one model: size S (article 16399, barcode ending 017) with stock 5 and size M
            // (article 32783, barcode ending 024) with stock 3 in store 16384, which has code 1,
            // plus size S with stock 0 in store 32768, code 2; every article sells at 49.90 and
            // costs 20. The tests below rely on these numbers.
            Scalar(@"UPDATE pays SET iso_3166a2 = 'fr', iso_3166a3 = 'fra', iso_3166n1 = 250 WHERE no_pays = 1949696;
                INSERT INTO vendeur (no_vendeur, no_magasin, code_vendeur, nom) VALUES (16391, 16384, 1, 'léa');
                INSERT INTO reglement (no_reglement, no_monnaies, type_reg, libelle, libellecourt) VALUES (16392, 16384, 'cb', 'Carte bancaire', 'CB'), (32776, 16384, 'br', 'Bon', 'BON');
                INSERT INTO collection (no_collection, libelle) VALUES (16393, 'Hiver');
                INSERT INTO rayon (no_rayon, code_rayon, libelle) VALUES (16401, '1', 'femme'); INSERT INTO famille (no_famille, no_rayon, code_famille, libelle) VALUES (16402, 16401, '1', 'maille');
                INSERT INTO sous_famille (no_sous_famille, no_famille, code_sous_famille, libelle) VALUES (16403, 16402, '1', 'pull');
                INSERT INTO modele (no_modele, code_modele, libelle, no_sous_famille) VALUES (16394, 'PULL', 'pull laine', 16403);
                INSERT INTO critmod (no_critmod, no_modele, code, libelle, no_collection) VALUES (16395, 16394, 'PULL-R', 'rouge', 16393);
                INSERT INTO libtaille (no_libtaille, libelle, ordre) VALUES (16396, 'S', 1), (32780, 'M', 2);
                INSERT INTO code (no_code, code, type) VALUES (16397, '3000000000017', 0), (32781, '3000000000024', 0);
                INSERT INTO critcode (no_critcode, no_critmod, no_libtaille, no_code) VALUES (16398, 16395, 16396, 16397), (32782, 16395, 32780, 32781);
                INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, std, pa, pva) VALUES
                    (16399, 16395, 16384, 16396, 5, 20, 49.90), (32783, 16395, 16384, 32780, 3, 20, 49.90), (49167, 16395, 32768, 16396, 0, 20, 49.90)");
        }

        /// <summary>
        /// Reads the standard libpq variables PGHOST, PGPORT, PGUSER and PGPASSWORD and falls back
        /// to a local server, the postgres user and an empty password; ushort.Parse throws when
        /// PGPORT is not a number from 0 to 65535.
        /// </summary>
        public static VNWURL Url(string database)
        {
            var url = new VNWURL();
            url.Protocol = "postgres";
            url.Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
            url.Port = ushort.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
            url.User = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
            url.Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "";
            url.Path = database;
            return url;
        }

        /// <summary>
        /// Opens a new connection for every call and disposes it on return; the result is what
        /// ExecuteScalar gives, the first column of the first row, which is how counts and
        /// string_agg values reach the assertions.
        /// </summary>
        public static object Execute(string database, string sql)
        {
            using (var conn = StringSQL.CreateConnection(Url(database)))
            {
                conn.Open();
                using (var command = new NpgsqlCommand(sql, conn))
                    return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Shortcut for Execute on the test database; the SQL is passed as is, so a batch of
        /// several statements runs as one command.
        /// </summary>
        public object Scalar(string sql)
        {
            return Execute(DbName, sql);
        }

        /// <summary>Context of the service, as its jobs use one.</summary>
        public ContexteReplicateur Context()
        {
            // Each call builds a new traitment labelled "test" and a new environment from the
            // daemon; callers wrap the context in using so it is disposed.
            return new ContexteReplicateur(Daemon.CreateTraitment(LString.From("test")), Daemon.CreateEnvironment());
        }

        /// <summary>Cookie of a session of the profile 16384 (all rights), opened as the daemon opens one.</summary>
        public string ProfileCookie()
        {
            using (var ctx = Context())
            {
                // Profile 16384 is the one inserted before the boot with 61 'Y' rights;
                // CreateLegacy builds the session the way the daemon builds its own.
                var session = WebServiceSessionProfil.CreateLegacy(ctx, "test", "16384");
                // Registering lets the daemon find the session when its ID comes back in the
                // cookie.
                Daemon.SessionsManager.RegisterSession(session);
                // The result is a ready Cookie header value, name=ID; each call makes a new
                // session, so tests never share one.
                return HttpSessionsManager.COOKIE_NAME + "=" + session.ID;
            }
        }

        /// <summary>
        /// Returns the status and body text for any answer the server gives. HttpWebRequest throws
        /// a WebException for non-success statuses, and the filter catches only those that carry a
        /// response, so a refused connection or a timeout still fails the test with its own
        /// exception.
        /// </summary>
        public (HttpStatusCode code, string body) Call(string method, string pathAndQuery, string cookie, string body = null)
        {
            // pathAndQuery must begin with '/' and already be escaped, as the tests do with
            // Uri.EscapeDataString.
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{Port}{pathAndQuery}");
            request.Method = method;
            // A null cookie sends the request without any session.
            if (cookie != null)
                request.Headers[HttpRequestHeader.Cookie] = cookie;
            // With a body, the content type is JSON and the text goes out as UTF-8 bytes, which
            // keeps accented data intact; without one nothing is written.
            if (body != null)
            {
                request.ContentType = "application/json";
                using (var stream = request.GetRequestStream())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    stream.Write(bytes, 0, bytes.Length);
                }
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
            // Both the response and its reader are disposed, which frees the connection for the
            // next request.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        /// <summary>
        /// GET only, for binary answers such as images; on an error status it returns the code with
        /// a null body, so tests compare the code first.
        /// </summary>
        public (HttpStatusCode code, byte[] body) Download(string pathAndQuery, string cookie)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{Port}{pathAndQuery}");
            request.Headers[HttpRequestHeader.Cookie] = cookie;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(stream);
                    return (response.StatusCode, stream.ToArray());
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                return (((HttpWebResponse)e.Response).StatusCode, null);
            }
        }

        /// <summary>
        /// The daemon stops first so its pool stops using the database; DROP DATABASE ... WITH
        /// (FORCE) then ends any sessions still open, including those kept by the Npgsql connection
        /// pool. The zone goes last, deleted recursively with everything the tests wrote in it.
        /// </summary>
        public void Dispose()
        {
            Daemon.Stop();
            Execute("postgres", "DROP DATABASE " + DbName + " WITH (FORCE)");
            Directory.Delete(Zone, true);
        }
    }

    /// <summary>
    /// The business API of the legacy API /core/api, one call of each class through the
    /// running daemon.
    /// </summary>
    [Collection("BusinessBase")]
    public class P041_BusinessApiTests
    {
        /// <summary>
        /// The instance shared by the whole collection; data written through it stays for the tests
        /// that run after.
        /// </summary>
        private readonly BusinessBase _Base;

        /// <summary>
        /// xUnit passes the collection's shared instance in; no test builds its own base.
        /// </summary>
        public P041_BusinessApiTests(BusinessBase b)
        {
            _Base = b;
        }

        /// <summary>
        /// Creates a customer through PutClient with the key "A-12" under the prefix "shop", then
        /// reads him back by that key and by his mail address.
        /// </summary>
        [Fact]
        public void ClientPutCreatesACustomerWithACardThenFindsHimByHisKeyAndHisMail()
        {
            string cookie = _Base.ProfileCookie();
            var (code, body) = _Base.Call("POST", "/core/api/Client.PutClient?CodeMagasin=1&prefixCle=shop&output=json", cookie,
                "{\"Nom\":\"Durand\",\"Prenom\":\"Anne\",\"Email\":\"Anne@Mode.test\",\"Tel\":\"0612345678\",\"Cles\":[\"A-12\"]}");
            // The message holds code and body, so a failed call reports what the service answered.
            Assert.True(code == HttpStatusCode.OK, code + " " + body);
            // The answer is the new member number, possibly as a JSON string; trimming whitespace
            // and then quotes leaves only the digits for long.Parse.
            long no = long.Parse(body.Trim().Trim('"'));
            // The mail was sent with capitals and is stored in lowercase.
            Assert.Equal("anne@mode.test", _Base.Scalar($"SELECT mail FROM membre WHERE no_membre = {no}"));
            // One card of type 16384, the type ParamsCarteDefaut names, is created with the
            // customer. count(*) returns a bigint, so the expected value is the long 1L: a boxed
            // int would not compare equal.
            Assert.Equal(1L, _Base.Scalar($"SELECT count(*) FROM carte WHERE no_membre = {no} AND no_typecarte = 16384"));

            (code, body) = _Base.Call("GET", "/core/api/Client.GetClient?CodeMagasin=1&Cle=A-12&prefixCle=shop&output=json", cookie);
            // The surname comes back in lowercase, while the key is echoed unchanged.
            Assert.True(code == HttpStatusCode.OK && body.Contains("\"durand\"") && body.Contains("\"A-12\""), code + " " + body);
            // The search by mail finds him too.
            (code, body) = _Base.Call("GET", "/core/api/Client.GetClients?CodeMagasin=1&ChampsDeRecherche=anne@mode.test&output=json", cookie);
            Assert.True(code == HttpStatusCode.OK && body.Contains("\"durand\""), code + " " + body);
        }

        /// <summary>
        /// Asks for a transfer of three units from store code 1 to store code 2, naming the lines
        /// two ways: by barcode (size S, 2 units) and by article number 32783 (size M, 1 unit).
        /// </summary>
        [Fact]
        public void StockPutTransfertAsksTheSizesFromOneStoreToAnother()
        {
            var (code, body) = _Base.Call("POST", "/core/api/Stock.PutTransfert?CodeEmetteur=1&CodeRecepteur=2&TypeDeTransfert=CI&output=json", _Base.ProfileCookie(),
                "[{\"Ean\":\"3000000000017\",\"Qte\":2},{\"IDArticle\":32783,\"Qte\":1}]");
            Assert.True(code == HttpStatusCode.OK, code + " " + body);
            // The answer is a JSON array holding one number, the movement header; brackets and
            // whitespace are trimmed before parsing, so a second number would fail the parse. The
            // next check reads as sending store 16384 with direction -1, then receiving store
            // 32768 with direction 1, each with 2 + 1 = 3 units ordered and 0 moved.
            long mvtent = long.Parse(body.Trim('[', ']', ' ', '\r', '\n'));
            // The sending store's document and the receiving store's internal order, two sizes asked and none moved yet.
            Assert.Equal("16384:-1:3:0|32768:1:3:0", _Base.Scalar($@"SELECT string_agg(m.no_magasin || ':' || m.sens || ':' || (SELECT sum(d.qt_cde) || ':' || sum(d.qt_mvt) FROM mvtdet d JOIN mvtlig l USING (no_mvtlig) WHERE l.no_mvtmagasin = m.no_mvtmagasin), '|' ORDER BY m.sens)
                FROM mvtmagasin m WHERE m.no_mvtent = {mvtent}"));
            // The two documents of the transfer are joined by exactly one link row.
            Assert.Equal(1L, _Base.Scalar($"SELECT count(*) FROM mvtmagasinlien WHERE no_mvtmagasinref IN (SELECT no_mvtmagasin FROM mvtmagasin WHERE no_mvtent = {mvtent})"));
        }

        /// <summary>
        /// Opens till 7 of store code 1 and records a sale of two size M pieces at 49.90, paid
        /// 99.80 by card and dated today so it falls into the till's open day.
        /// </summary>
        [Fact]
        public void VentePutTicketSavesTheSaleInTheOpenDayOfTheTill()
        {
            string cookie = _Base.ProfileCookie();
            // NewCaisse answers the till number as plain text.
            var (code, body) = _Base.Call("GET", "/core/api/Vente.NewCaisse?CodeMagasin=1&Caisse=7", cookie);
            Assert.True(code == HttpStatusCode.OK && body.Trim() == "7", code + " " + body);
            (code, body) = _Base.Call("POST", "/core/api/Vente.PutTicket?output=json", cookie, "{\"DateVente\":\"" + DateTime.Today.ToString("yyyy-MM-dd") +
                "\",\"CodeMagasin\":1,\"Caisse\":7,\"CodeVendeur\":1,\"ArticleTickets\":[{\"CodeArticle\":\"3000000000024\",\"Qte\":2}],\"ReglementTickets\":[{\"TypeReglement\":\"CB\",\"Montant\":99.80}]}");
            // The check matches the indented JSON the service writes, with a space after the
            // colon; 2 × 49.90 gives the total of 99.8.
            Assert.True(code == HttpStatusCode.OK && body.Contains("\"PVT\": 99.8"), code + " " + body);
            // Npgsql returns numeric as decimal, and 99.8000 equals 99.8m because decimal
            // comparison ignores trailing zeros. Till 7 is used by no other test here, so the
            // query finds this sale alone.
            Assert.Equal(99.8m, _Base.Scalar("SELECT ca_reel FROM entvte WHERE caisse = 7"));
            // Expected: the detail line of article 32783, quantity 2, total 99.8000, then payment
            // 16392, the card payment, for 99.8000. string_agg would join further rows with
            // commas, so a second line or payment would change the text.
            Assert.Equal("32783:2:99.8000|16392:99.8000", _Base.Scalar(@"SELECT (SELECT string_agg(no_article || ':' || qt_vte || ':' || pvt, ',') FROM detvte WHERE no_ligvte = l.no_ligvte) || '|' ||
                (SELECT string_agg(no_reglement || ':' || rg, ',') FROM modreg WHERE no_ligvte = l.no_ligvte) FROM ligvte l JOIN entvte e USING (no_entvte) WHERE e.caisse = 7"));
        }

        /// <summary>
        /// Lists both stores the shared base seeds, found by their names.
        /// </summary>
        [Fact]
        public void CatalogFetchStoresListsTheStores()
        {
            var (code, body) = _Base.Call("GET", "/core/api/Catalog.FetchStores", _Base.ProfileCookie());
            Assert.True(code == HttpStatusCode.OK && body.Contains("Lyon") && body.Contains("Nice"), code + " " + body);
        }

        /// <summary>
        /// Creates one reduction voucher of 15 under transaction id T-1, then sends the same
        /// request again and checks that the second call is refused and adds nothing.
        /// </summary>
        [Fact]
        public void LorroTecCreateVouchersGivesTheirCodesOnceForATransaction()
        {
            string cookie = _Base.ProfileCookie();
            // The request is held in one variable so both calls send exactly the same text.
            string request = "[{\"name\":\"Soldes\",\"type\":\"Reduction\",\"amount\":15}]";
            var (code, body) = _Base.Call("POST", "/core/api/LorroTec.CreateVouchers?transac_id=T-1&output=json", cookie, request);
            Assert.True(code == HttpStatusCode.OK && body.Contains("\"err\": 0"), code + " " + body);
            // Expected: the label in lowercase, the amount 15.0000, type_bon 2 as this service
            // stores a Reduction, and n_retour 0; the transaction id is kept in transac_guid,
            // where the query looks for it.
            Assert.Equal("soldes:15.0000:2:0", _Base.Scalar("SELECT lower(b.libelle) || ':' || b.montant || ':' || b.type_bon || ':' || b.n_retour FROM bon b JOIN code c ON (c.no_code = b.no_code) WHERE b.transac_guid = 'T-1'"));
            // Sent again after a lost answer, the same transaction creates nothing.
            (code, body) = _Base.Call("POST", "/core/api/LorroTec.CreateVouchers?transac_id=T-1&output=json", cookie, request);
            // The replay answers err 1 instead of creating a second voucher.
            Assert.True(code == HttpStatusCode.OK && body.Contains("\"err\": 1"), code + " " + body);
            // Still one voucher for T-1; no other test uses that id, so the count is this test's
            // alone.
            Assert.Equal(1L, _Base.Scalar("SELECT count(*) FROM bon WHERE transac_guid = 'T-1'"));
        }

        /// <summary>
        /// Stores a sale for till 1 of store 32768 (code 2) and asks for the turnover of till 101
        /// on that day; the 12.5 must come back.
        /// </summary>
        [Fact]
        public void VenteGetCAOfTill101CountsTill1()
        {
            // Written straight into entvte with its own key 81930 and a past date, so the sales
            // other tests make today stay outside the range asked.
            _Base.Scalar("INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse, ca_reel) VALUES (81930, 32768, '2020-03-02', 1, 12.5)");
            var (code, body) = _Base.Call("GET", "/core/api/Vente.GetCA?DateVenteDebut=2020-03-02&DateVenteFin=2020-03-02&CodeMagasin=2&Caisse=101&output=json", _Base.ProfileCookie());
            // The body is searched for the amount only, whatever field holds it.
            Assert.True(code == HttpStatusCode.OK && body.Contains("12.5"), code + " " + body);
        }

        /// <summary>
        /// Creates two vouchers under T-2, marks one as returned, then lists vouchers with a
        /// customer filter holding only null: the valid voucher must be listed and the returned one
        /// left out.
        /// </summary>
        [Fact]
        public void LorroTecGetVouchersOfNoCustomerKeepsTheOtherFilters()
        {
            string cookie = _Base.ProfileCookie();
            var (code, body) = _Base.Call("POST", "/core/api/LorroTec.CreateVouchers?transac_id=T-2&output=json", cookie,
                "[{\"name\":\"Valable\",\"type\":\"Reduction\",\"amount\":5},{\"name\":\"Rendu\",\"type\":\"Reduction\",\"amount\":6}]");
            Assert.True(code == HttpStatusCode.OK, code + " " + body);
            // n_retour = 1 turns the voucher labelled 'rendu' into a returned one.
            _Base.Scalar("UPDATE bon SET n_retour = 1 WHERE transac_guid = 'T-2' AND lower(libelle) = 'rendu'");
            // trim drops any padding the code column keeps, so the codes match the text in the
            // JSON answer.
            string valable = (string)_Base.Scalar("SELECT trim(c.code) FROM bon b JOIN code c ON (c.no_code = b.no_code) WHERE b.transac_guid = 'T-2' AND lower(b.libelle) = 'valable'");
            string rendu = (string)_Base.Scalar("SELECT trim(c.code) FROM bon b JOIN code c ON (c.no_code = b.no_code) WHERE b.transac_guid = 'T-2' AND lower(b.libelle) = 'rendu'");
            (code, body) = _Base.Call("GET", "/core/api/LorroTec.GetVouchers?CodeMagasin=1&customers=" + Uri.EscapeDataString("[null]") + "&output=json", cookie);
            // The customers filter is the URL-escaped JSON array [null].
            Assert.True(code == HttpStatusCode.OK && body.Contains(valable) && !body.Contains(rendu), code + " " + body);
        }

        /// <summary>
        /// Writes a 300×150 PNG into the zone's media folder and has it served twice: unchanged at
        /// ORIGINAL size, and as a thumbnail no larger than 128 pixels each way at SMALL size.
        /// </summary>
        [Fact]
        public void MediasFetchPhotoServesThePhotoOfTheZoneFolderAndAThumbnailOfIt()
        {
            byte[] png;
            using (var image = new System.Drawing.Bitmap(300, 150))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
            // The folder spells the photo number 16404 one digit per level under medias/photos,
            // and the file is named after the number with its extension.
            string folder = Path.Combine(_Base.Zone, "medias", "photos", "1", "6", "4", "0", "4");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "16404.png"), png);
            // A photo row with empty data makes the number exist in the base while the image
            // itself lives in the folder.
            _Base.Scalar("INSERT INTO photo (no_photo, data) VALUES (16404, '')");

            string cookie = _Base.ProfileCookie();
            var (code, original) = _Base.Download("/core/api/Medias.FetchPhoto?noPhoto=16404&photoSize=ORIGINAL", cookie);
            Assert.Equal(HttpStatusCode.OK, code);
            // Byte-for-byte equality shows the original file is sent without being re-encoded.
            Assert.Equal(png, original);
            (code, original) = _Base.Download("/core/api/Medias.FetchPhoto?noPhoto=16404&photoSize=SMALL", cookie);
            // The second answer must decode as an image.
            Assert.Equal(HttpStatusCode.OK, code);
            // The bounds accept any scale that fits 128×128, as long as the width stays positive.
            using (var thumbnail = System.Drawing.Image.FromStream(new MemoryStream(original)))
                Assert.True(thumbnail.Width <= 128 && thumbnail.Height <= 128 && thumbnail.Width > 0, thumbnail.Width + "x" + thumbnail.Height);
        }

        /// <summary>
        /// Even the session of the all-rights profile gets 403, since this endpoint answers only
        /// the session of an external application.
        /// </summary>
        [Fact]
        public void CompanionAnswersOnlyAnExternalAppSession()
        {
            var (code, _) = _Base.Call("GET", "/core/api/Companion.GetData?debut=2026-01-01&fin=2026-01-31", _Base.ProfileCookie());
            Assert.Equal(HttpStatusCode.Forbidden, code);
        }
    }

    /// <summary>
    /// The link to a PrestaShop shop, its module played by stubs/PrestaShop.
    /// </summary>
    [Collection("BusinessBase")]
    public class P032_LinkApiTests
    {
        /// <summary>
        /// The same shared base as the API tests, so the rows those tests add are present here too.
        /// </summary>
        private readonly BusinessBase _Base;

        public P032_LinkApiTests(BusinessBase b)
        {
            _Base = b;
        }

        /// <summary>
        /// Publishes the base's model on a web site of store 16384, creates a customer, queues an
        /// order on the shop side, runs one Sync and checks both directions: what the shop module
        /// received and the sale imported into the base.
        /// </summary>
        [Fact]
        public void SyncSendsTheCatalogueTheStockAndACustomerThenImportsAnOrderOfTheShop()
        {
            // The shop module is built with the API key "KEY", the key written into the site
            // configuration below together with its Url, the till 9, the seller 16391 and the
            // default payment 16392. The rows that follow give the model a brand, a tax group at
            // rate 0.2, a classification, a season and the empty categories and levels, and mark
            // its criterion published on the site.
            using (var shop = new Stubs.PrestaShop.PrestaShopModuleStandIn("KEY"))
            {
                // The web site of store 1, the model published on it (its criterion in a season, a classification and the levels).
                _Base.Scalar("INSERT INTO si_site (no_si_site, no_magasin, no_typecarte, caisse, config) VALUES (16405, 16384, 16384, 9, '{\"URL\":\"" + shop.Url + "\",\"APIKey\":\"KEY\",\"NoVendeur\":16391,\"NoReglementDefaut\":16392}');" +
                    "INSERT INTO saison (no_saison, libelle) VALUES (16407, 'hiver'); INSERT INTO classification (no_classification, libelle) VALUES (16408, 'pulls');" +
                    "INSERT INTO groupe_taxe (no_groupe_taxe, libelle, code_tva) VALUES (16409, 'tva', 1); INSERT INTO taxe (no_taxe, no_groupe_taxe, no_pays, ordre) VALUES (16410, 16409, 1949696, 1);" +
                    "INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, date_debut, date_fin, taux) VALUES (16411, 16410, '2000-01-01', '2100-01-01', 0.2);" +
                    "INSERT INTO marque (no_marque, libelle, nom) VALUES (16412, 'laine', 'laine');" +
                    "UPDATE modele SET no_marque = 16412, no_groupe_taxe = 16409, ecotaxeht = 0, no_classification = 16408, no_categorie1 = 16384, no_categorie2 = 16384, no_categorie3 = 16384, no_categorie4 = 16384 WHERE no_modele = 16394;" +
                    "UPDATE critmod SET no_saison = 16407, no_niveau1 = 16384, no_niveau2 = 16384, no_niveau3 = 16384, no_niveau4 = 16384 WHERE no_critmod = 16395;" +
                    "INSERT INTO si_critmod (no_si_critmod, no_si_site, no_critmod, published) VALUES (16406, 16405, 16395, 1)");
                // The customer is created through the API so that the member number in body can be
                // matched against the imported sale below.
                var (code, body) = _Base.Call("POST", "/core/api/Client.PutClient?CodeMagasin=1&output=json", _Base.ProfileCookie(), "{\"Nom\":\"Roux\",\"Prenom\":\"Marc\",\"Email\":\"marc@mode.test\"}");
                Assert.True(code == HttpStatusCode.OK, code + " " + body);
                // The shop holds order 1 with reference CMD-1 for the customer's mail, paid by CB,
                // with one unit of barcode ...017 at 49.90.
                shop.ShopOrder(1, "CMD-1", "marc@mode.test", "CB", ("3000000000017", 1, 49.90m, 20m));
                // Sync runs directly in one service context, on the site configuration loaded from
                // si_site row 16405.
                using (var ctx = _Base.Context())
                    new sydaZo.PrestaShop.LinkApi.LinkApi(ctx, new sydaZo.PrestaShop.PrestaShopWebSiteConfiguration(ctx, 16405)).Sync(ctx);
                // Sent: the model with its two sizes, their stock in store 1, the customer.
                Assert.Equal("3000000000017,3000000000024", string.Join(",", shop.Received["product"]["16394"].Descendants("article").Select(a => (string)a.Attribute("sku"))));
                // 5 is the stock of size S in store 16384, the site's store; store 32768 holds
                // none of it.
                Assert.Equal("5", shop.Received["stock"]["3000000000017"].Element("warehouse").Value);
                // The last name reaches the shop in capitals.
                Assert.Equal("ROUX", shop.Received["customer"]["marc@mode.test"].Element("lastname").Value);
                // Imported: the order as a sale of the site's till, to the customer, with its article and its payment.
                Assert.Equal($"{body.Trim().Trim('"')}:9:49.9000|16399:1:49.9000|16392:49.9000", _Base.Scalar(@"SELECT l.no_membre || ':' || e.caisse || ':' || e.ca_reel || '|' ||
                    (SELECT string_agg(no_article || ':' || qt_vte || ':' || pvt, ',') FROM detvte WHERE no_ligvte = l.no_ligvte) || '|' ||
                    (SELECT string_agg(no_reglement || ':' || rg, ',') FROM modreg WHERE no_ligvte = l.no_ligvte) FROM ligvte AS l JOIN entvte AS e USING (no_entvte) WHERE l.tag = 'prestashop:16405/1-CMD-1'"));
            }
        }
    }
}
