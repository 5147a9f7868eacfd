/*
 * Runs against the shared RepDaemon service of P041_CommandsTests. The first test starts a child
 * RepDaemon over a fresh empty database, registered with the master, and waits until it has
 * downloaded and restored the master's base. The second asks the master's Bdd.Sync API for the
 * archive of a store-filtered service and checks its stock dump. Rows written into the service's
 * database stay for later tests in the collection. The child's zone, database and port are its own
 * and are removed in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using logger.Chiffrement;
using NetworkLayer.Comm;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Base download and sync archive: a child service whose base waits for its download
    /// gets it from its master on loopback.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_BaseDownloadTests : IClassFixture<P041_CommandsTests.Service>
    {
        /// <summary>
        /// Folder of the database save utilities, given to both services before any dump or
        /// restore.
        /// </summary>
        const string PgBin = "/usr/lib/postgresql/15/bin/";
        /// <summary>
        /// Reads the boot tag: "need-download" while a base waits for its download, the master's
        /// tag once restored.
        /// </summary>
        const string TagBoot = "SELECT data_value FROM internaldatas WHERE data_name = 'TagBoot'";
        private readonly P041_CommandsTests.Service _Service;

        public P041_BaseDownloadTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        /// <summary>
        /// A child (NUR 11) over an empty base: its boot makes the system tables and tags the base
        /// "need-download"; its replication thread asks the master for the sync archive
        /// (BddSync), downloads and restores it, and the base leaves "need-download".
        /// </summary>
        [Fact]
        public void AChildWhoseBaseWaitsForItsDownloadGetsTheMastersBase()
        {
            X509Certificate2 certificate;
            // The certificate comes from a resource embedded in VNWDaemon's assembly; it serves
            // both services and is stored on the master as Base64 DER.
            using (var pem = new StreamReader(typeof(VNWDaemon).Assembly.GetManifestResourceStream("logger.Keys.logs.key")))
                certificate = PEMUtils.LoadPEMCertificate(pem);
            string db = "repdaemon_dl_" + Guid.NewGuid().ToString("N");
            string zone = Path.Combine(Path.GetTempPath(), "dl-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _Service.Daemon.Config.BddSaveUtilities = PgBin;
            _Service.Daemon.ServiceCertificate = certificate;
            // Registers the child on the master: replicator 16395 at the child's port, master
            // 16389, store 1, default remote config and certificate, with the XML's quotes doubled
            // for the SQL literal. The essai row D11 is the marker whose arrival in the child's
            // base shows the download.
            _Service.Scalar("INSERT INTO rep_replicateur (no_rep_replicateur, url, port, no_replicateur_maitre, no_magasin, repconf, pem_certificate) VALUES (16395, '127.0.0.1', " + port + ", 16389, 1, '"
                + new RepClient.Utilitaires.RepRemoteConfig().ToXml().Replace("'", "''") + "', '" + Convert.ToBase64String(certificate.Export(X509ContentType.Cert)) + "'); INSERT INTO essai (no_essai, code) VALUES (16395, 'D11')");
            P041_CommandsTests.Service.Execute("postgres", "CREATE DATABASE " + db);
            RepDaemon child = null;
            try
            {
                Directory.CreateDirectory(zone);
                var config = new RepClient.RepConfig { Active = true, HostName = "127.0.0.1", ListenAddress = "127.0.0.1", ListenPort = (ushort)port, ZonePath = zone, LicencePath = zone, IsMasterRep = false, MasterAddresses = "127.0.0.1:" + _Service.Port, SQLServerURL = P041_CommandsTests.Service.Url(db), SQLServerROURL = P041_CommandsTests.Service.Url(db), BddSaveUtilities = PgBin };
                config.RemoteConfiguration.NoMagasin = "1";
                // The config is saved as repdconf.xml in the zone, the file whose path the child
                // daemon is given.
                new RepClient.RepConfigsCollection { RepServices = { config } }.SaveToHumanXmlFile(zone + "repdconf.xml");
                child = new RepDaemon(zone + "repdconf.xml", config);
                child.SqlPool.DbURL = config.SQLServerURL;
                Assert.True(child.Start());
                // what a loaded licence and the service start leave (keeper of NUR 11, installed,
                // its certificate); then the first connection boots the empty base
                typeof(RepGestionBase.ReplicationDaemon).GetField("_environment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(child, new IOLicence.IOLicenceKeeper(child.Licence, 11));
                typeof(RepGestionBase.ReplicationDaemon).GetField("_Installed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(child, true);
                child.LicenceAuthorized = true;
                child.ServiceCertificate = certificate;
                child.InitPersistentData();
                // After the boot, the pool's connections are closed; the next GetConnection must
                // throw while the base is tagged "need-download".
                child.SqlPool.CloseConnections(new TemplateObjet.ProgressTraitment());
                Assert.ThrowsAny<Exception>(() => child.SqlPool.GetConnection(new TemplateObjet.ProgressTraitment()));
                Assert.Equal("need-download", P041_CommandsTests.Service.Execute(db, TagBoot));

                // Set before the sync thread starts, so the master's certificate is accepted on
                // its first connection.
                child.AutoAcceptCertificateValidating = true;
                child.Synchronoton.AssureStarted(child.CoreTraitment);
                // Up to 180 seconds are allowed; Try returns null while the base cannot be read,
                // and LastConnectError explains a failure.
                Assert.True(SpinWait.SpinUntil(() => "D11".Equals(Try(db, "SELECT code FROM essai WHERE code = 'D11'")), 180000), child.Synchronoton.LastConnectError);
                // the child's base is now the master's, its tag (the date of the master's boot) with it
                // (the restore tags the base last, as this service's: the pool then opens it again)
                object masterTag = _Service.Scalar(TagBoot);
                Assert.NotNull(masterTag);
                // BDDNUR must read 11, the number given to the licence keeper, once the restore
                // has tagged the base as this service's.
                Assert.True(SpinWait.SpinUntil(() => masterTag.Equals(Try(db, TagBoot)) && "11".Equals(Try(db, "SELECT data_value FROM internaldatas WHERE data_name = 'BDDNUR'")), 60000));
                // A connection opens again, showing the pool uses the restored base; Delock hands
                // it back.
                child.SqlPool.Delock(child.SqlPool.GetConnection(new TemplateObjet.ProgressTraitment()));
            }
            finally
            {
                // The null check covers a failure before the child was built; FORCE drops the
                // database even with the child's connections still open.
                child?.Stop();
                P041_CommandsTests.Service.Execute("postgres", "DROP DATABASE " + db + " WITH (FORCE)");
                if (Directory.Exists(zone))
                    Directory.Delete(zone, true);
            }
        }

        /// <summary>
        /// The legacy API's sync archive (Bdd.Sync): a child service filtered by store,
        /// its store in group 41; the archive it is given to download holds the stock of its
        /// store only.
        /// </summary>
        [Fact]
        public void BddSyncBuildsTheArchiveOfAServiceWithTheRowsOfItsStore()
        {
            _Service.Daemon.Config.BddSaveUtilities = PgBin;
            // RepFiltreMagasin makes the service filtered by store; the quotes are doubled for the
            // SQL literal.
            string filtered = new RepClient.Utilitaires.RepRemoteConfig { RepFiltreMagasin = true }.ToXml().Replace("'", "''");
            // Stock row 101 belongs to store 1 in group 41 and row 102 to store 2 in group 42;
            // service 16397 is in group 41.
            _Service.Scalar("CREATE TABLE stock (no_stock BIGINT PRIMARY KEY, no_magasin BIGINT NOT NULL REFERENCES magasin, qte INTEGER);"
                + "INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (2, 2, 'Outlet'); INSERT INTO stock VALUES (101, 1, 11), (102, 2, 22);"
                + "INSERT INTO groupe_magasins (no_groupe_magasins, libelle) VALUES (41, 'Boutique'), (42, 'Outlet');"
                + "INSERT INTO magasin_groupe (no_magasin_groupe, no_groupe_magasins, no_magasin) VALUES (51, 41, 1), (52, 42, 2);"
                + "INSERT INTO rep_replicateur (no_rep_replicateur, no_replicateur_maitre, no_magasin, repconf, no_groupe_magasins, no_groupe_magasins_cli) VALUES (16397, 16389, 1, '" + filtered + "', 41, 41)");
            // The schema is reloaded so the daemon knows the new stock table before building the
            // archive.
            _Service.Daemon.SqlPool.ReloadSchema(10000);
            // A session registered for service 16397 makes the cookie identify that service to the
            // API.
            var session = new WebService2.WebServiceSessionService("service-test", "16397", "service de test", 13);
            _Service.Daemon.SessionsManager.RegisterSession(session);
            string cookie = EmbeddedHttpServer.Utils.HttpSessionsManager.COOKIE_NAME + "=" + session.ID;

            // first the archive is built (503), then its name is given
            (System.Net.HttpStatusCode code, string body) answer = (0, null);
            // Polls for up to 120 seconds, since the API answers 503 until the archive is built.
            Assert.True(SpinWait.SpinUntil(() => (answer = Call("/core/api/Bdd.Sync?output=json", cookie)).code != System.Net.HttpStatusCode.ServiceUnavailable, 120000));
            Assert.True(answer.code == System.Net.HttpStatusCode.OK, answer.code + " " + answer.body);
            // The JSON body is a string naming the archive file inside the service's zone.
            string file = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(answer.body);
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(_Service.Zone, file)))
            {
                var names = zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).ToList();
                // Each table dump is named by table and group: only group 41's stock file may be
                // present.
                Assert.DoesNotContain(names, n => n.EndsWith("-stock-42.sql"));
                using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry(names.Single(n => n.EndsWith("-stock-41.sql"))))))
                {
                    var stock = reader.ReadToEnd();
                    // The dump is tab-separated, so row 101 appears as its three values joined by
                    // tabs.
                    Assert.Contains("101\t1\t11", stock);
                    Assert.DoesNotContain("102\t2\t22", stock);
                }
            }
            // the service may download it
            Assert.Equal(System.Net.HttpStatusCode.OK, Call("/core/api/Files.Download?file=" + Uri.EscapeDataString(file), cookie).code);
        }

        (System.Net.HttpStatusCode code, string body) Call(string pathAndQuery, string cookie)
        {
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://127.0.0.1:" + _Service.Port + pathAndQuery);
            request.Headers[System.Net.HttpRequestHeader.Cookie] = cookie;
            System.Net.HttpWebResponse response;
            // A WebException that carries a response yields its status and body, so error codes
            // are returned; a failure with no response still throws.
            try { response = (System.Net.HttpWebResponse)request.GetResponse(); }
            catch (System.Net.WebException e) when (e.Response != null) { response = (System.Net.HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        /// <summary>
        /// Any failure, such as a database being restored or not yet created, returns null, so the
        /// polling keeps waiting instead of failing.
        /// </summary>
        static object Try(string db, string sql)
        {
            try { return P041_CommandsTests.Service.Execute(db, sql); }
            catch (Exception) { return null; }
        }
    }
}
