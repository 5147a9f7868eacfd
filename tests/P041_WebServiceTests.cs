/*
 * Starts a real daemon on a free loopback port over a freshly created PostgreSQL database and
 * drives its web service over HTTP, with one RunningDaemon shared by every test of the class
 * through an xUnit class fixture. The database is filled in two phases: system tables and boot
 * rows before the daemon's first connection, then the tests' own rows after it, followed by a
 * schema reload and the release of the boot connection. Tests get credentials from sessions
 * registered straight into the daemon's session manager, either as a cookie or as an x-api-token
 * header, and hand them to Call, which returns the status and body even for error statuses. Tests
 * that swap the licence keeper or a static server URL put the saved value back in a finally block,
 * because later tests share the same daemon. Dispose stops the daemon, drops the database and
 * deletes the zone folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using EmbeddedHttpServer.Utils;
using ICSharpCode.SharpZipLib.Zip;
using IOLicence;
using LoadResources;
using NetworkLayer.Utilitaires;
using norroZo.Core;
using Npgsql;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour;
using RepDaemon.WebService2;
using RepGestionBase;
using RepGestionSQL;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The daemon's web service, through a daemon running on loopback over a base of its own: the
    /// REST API, the legacy API /core/api, the pages, downloads, UI resources and web
    /// apps.
    /// </summary>
    public class P041_WebServiceTests : IClassFixture<P041_WebServiceTests.RunningDaemon>
    {
        /// <summary>
        /// A base made from the service's system tables (baseSOS.sql) on the server named by
        /// PGHOST/PGPORT/PGUSER, and a daemon over it listening on a free loopback port.
        /// </summary>
        public class RunningDaemon : IDisposable
        {
            /// <summary>
            /// The GUID in "N" format (hex digits, no dashes) keeps runs apart and leaves a
            /// lowercase name that is valid unquoted, as CREATE DATABASE and DROP DATABASE below
            /// need.
            /// </summary>
            public readonly string DbName = "repdaemon_ws_" + Guid.NewGuid().ToString("N");
            /// <summary>
            /// The trailing separator matters: later code appends relative paths straight onto
            /// Zone, as in Zone + "repdconf.xml" or _Run.Zone + file.Substring(1).
            /// </summary>
            public readonly string Zone = Path.Combine(Path.GetTempPath(), "ws-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            public readonly RepDaemon Daemon;
            /// <summary>
            /// The same port is written into the rep_replicateur row, put in the configuration, and
            /// expected in the /idialog page.
            /// </summary>
            public readonly int Port;

            public RunningDaemon()
            {
                // The new database cannot be its own connection target yet, so it is created from
                // the "postgres" database.
                using (var conn = Open("postgres"))
                    Execute(conn, "CREATE DATABASE " + DbName);
                // Binding to port 0 lets the system pick a free loopback port. The listener is
                // stopped right after reading it, so the daemon can bind that port itself.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // Before the boot: the rows an installed base holds, the service as a replicator
                // of store 1 and the administrator profile.
                using (var conn = Open(DbName))
                {
                    // The system tables come from the SQL script embedded in the assembly of
                    // SqlConnectionsPool.
                    Execute(conn, Resource(typeof(SqlConnectionsPool).Assembly, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql"));
                    // These rows must exist before the boot. Replicator 16389 points at this
                    // loopback port for store 1, store 1 gets the city that DetailErrorOperation
                    // later reports, and profile 16384 is the number AdminCookie and the ACL files
                    // use.
                    Execute(conn, P041_CommandsTests.Service.BootRows
                        + "INSERT INTO rep_replicateur (no_rep_replicateur, url, port, no_magasin) VALUES (16389, '127.0.0.1', " + Port + ", 1);"
                        + "INSERT INTO magasin (no_magasin, code_magasin, nom, ville) VALUES (1, 1, 'Boutique', 'Lyon');"
                        + "INSERT INTO profil (no_profil, utilisateur, password, no_magasin) VALUES (16384, 'admin', 'secret', 1)");
                }

                Directory.CreateDirectory(Zone);
                // Both the read-write and the read-only SQL URLs point at the test database, and
                // the zone also serves as licence path.
                var config = new RepConfig { Active = true, HostName = "127.0.0.1", ListenAddress = "127.0.0.1", ListenPort = (ushort)Port, ZonePath = Zone, LicencePath = Zone, IsMasterRep = true, SQLServerURL = Url(DbName), SQLServerROURL = Url(DbName) };
                // The configuration is saved to repdconf.xml, the path the daemon is constructed
                // with.
                new RepConfigsCollection { RepServices = { config } }.SaveToHumanXmlFile(Zone + "repdconf.xml");
                Daemon = new RepDaemon(Zone + "repdconf.xml", config);
                Daemon.SqlPool.DbURL = Url(DbName);
                // If Start fails, the fixture constructor throws and every test of the class fails
                // with it.
                Assert.True(Daemon.Start());

                // The licence check refuses here: what a successful LoadLicence leaves is set as it
                // sets it (keeper of NUR 5, installed, authorised), then the first connection boots
                // the base and the service is ready.
                typeof(ReplicationDaemon).GetField("_environment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Daemon, new IOLicenceKeeper(Daemon.Licence, 5));
                // Without the installed flag and the keeper, the service would treat the base as
                // not installed, since the licence check never succeeds here.
                typeof(ReplicationDaemon).GetField("_Installed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Daemon, true);
                Daemon.LicenceAuthorized = true;
                // The audit journal is opened under zone/audit-nf525/5, with 5 matching the NUR
                // given to the keeper. Logs.AuditNF525 writes into it.
                Daemon.Logs.LogSystem.OpenAuditNF525(new logger.GestionnaireAuditNF525(5, Path.Combine(Zone, "audit-nf525", "5")));
                Daemon.InitPersistentData();
                var tt = new ProgressTraitment();
                // Existing connections are closed first, so the next GetConnection is the first
                // one, the one that boots the base.
                Daemon.SqlPool.CloseConnections(tt);
                var booted = Daemon.SqlPool.GetConnection(tt);
                ((Thread)typeof(ConversionTable).GetField("traidDelayed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Join();
                // After the boot: the tests' own rows; a photo still in the base; the revisions of
                // the administrator, with the column Revision compares; an operation that failed
                // here.
                using (var conn = Open(DbName))
                {
                    // From here on, rows go in after the boot, starting with the test assembly's
                    // embedded P041_Commands.sql.
                    Execute(conn, Resource(typeof(RunningDaemon).Assembly, "P041_Commands.sql"));
                    // Revisions 1 and 2 carry no_vendeur 7 and 8, and the profile points at
                    // revision 2, so ListeRevisions reports 7 as the old value. Operation 9000005
                    // carries an error text and the store array {1}.
                    Execute(conn, "INSERT INTO photo (no_photo, data) VALUES (16390, '" + Png() + "');"
                        + "INSERT INTO rev_user (no_rev_user, no_profil, no_vendeur, date_modif) VALUES (1, 16384, 7, '2024-01-01'), (2, 16384, 8, '2024-02-01');"
                        + "UPDATE profil SET no_rev_user = 2 WHERE no_profil = 16384;"
                        + "INSERT INTO operations (op_id, priority, instruction, erreur, flag, no_magasins) VALUES (9000005, 0, '<x/>', 'clé en double', 1, '{1}')");
                }
                // The schema is reloaded on the boot connection so the pool sees the tables
                // created after boot. Delock then releases that connection.
                Daemon.SqlPool.ReloadSchema(booted);
                Daemon.SqlPool.Delock(booted);
            }

            /// <summary>
            /// Encodes a blank 4×4 bitmap as PNG in base64. The PNG signature puts the letters
            /// "PNG" in the first bytes, which the FetchPhoto test looks for in the body.
            /// </summary>
            private static string Png()
            {
                using (var image = new System.Drawing.Bitmap(4, 4))
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }

            private static string Resource(Assembly assembly, string name)
            {
                // GetManifestResourceStream returns null for an unknown name, and the StreamReader
                // constructor then throws.
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    return reader.ReadToEnd();
            }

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

            public static NpgsqlConnection Open(string database)
            {
                // The returned connection is open, and the caller must dispose it.
                var conn = StringSQL.CreateConnection(Url(database));
                conn.Open();
                return conn;
            }

            public static void Execute(NpgsqlConnection conn, string sql)
            {
                // The SQL may hold several statements separated by semicolons, run as one command.
                using (var command = new NpgsqlCommand(sql, conn))
                    command.ExecuteNonQuery();
            }

            /// <summary>Cookie of a session opened as the daemon's own code opens it</summary>
            public string Open(HttpSession session)
            {
                // The session becomes valid for the HTTP server only once registered. The cookie
                // is "<cookie name>=<session ID>".
                Daemon.SessionsManager.RegisterSession(session);
                return HttpSessionsManager.COOKIE_NAME + "=" + session.ID;
            }

            /// <summary>x-api-token header of a session opened as the daemon's own code opens it</summary>
            public string Token(HttpSession session)
            {
                // The session is registered the same way, but the credential is returned as a
                // header line whose prefix Call recognises.
                Daemon.SessionsManager.RegisterSession(session);
                return "x-api-token: " + session.ID;
            }

            public (HttpStatusCode code, string body) Call(string method, string pathAndQuery, string cookie = null, string body = null)
            {
                var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{Port}{pathAndQuery}");
                request.Method = method;
                // Redirects are not followed, so the test of "/" sees 302 Found rather than the
                // target page.
                request.AllowAutoRedirect = false;
                // The cookie parameter carries either credential: the "x-api-token: " prefix
                // becomes that header, and anything else is sent as the Cookie header.
                if (cookie != null && cookie.StartsWith("x-api-token: "))
                    request.Headers["x-api-token"] = cookie.Substring("x-api-token: ".Length);
                else if (cookie != null)
                    request.Headers[HttpRequestHeader.Cookie] = cookie;
                // Only the POST calls pass a body, sent as UTF-8 JSON. HttpWebRequest refuses a
                // request body on GET.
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
                    // GetResponse throws WebException on 4xx and 5xx statuses. The filter below
                    // keeps those that carry a response, so their status and body are returned,
                    // while failures without a response, such as a refused connection, propagate.
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }

            /// <summary>
            /// The daemon is stopped before the drop, and WITH (FORCE) ends any session still
            /// connected to the database.
            /// </summary>
            public void Dispose()
            {
                Daemon.Stop();
                using (var conn = Open("postgres"))
                    Execute(conn, "DROP DATABASE " + DbName + " WITH (FORCE)");
                Directory.Delete(Zone, true);
            }
        }

        private readonly RunningDaemon _Run;

        public P041_WebServiceTests(RunningDaemon run)
        {
            _Run = run;
        }

        private string ServiceCookie()
        {
            // A new service session is made on each call. Its "service de test" label is what
            // ACL.WhoAmI reports, and the ACL line "service:2" in the downloads test grants it
            // read access.
            return _Run.Open(new WebServiceSessionService("service-test", "2", "service de test", 2));
        }

        /// <summary>Cookie of the administrator's profile session, as a login opens it</summary>
        private string AdminCookie()
        {
            // The profile session for user admin, profile 16384, is built in a daemon context that
            // is disposed once Result has returned the session.
            using (var ctx = _Run.Daemon.CreateContext(new ProgressTraitment()))
                return _Run.Open(WebServiceSessionProfil.CreateAsync(ctx, "admin", "16384", null).Result);
        }

        [Fact]
        public void RestApiAnswersFromTheReplicationApi()
        {
            // Operation 1 does not exist, so the REST API answers 404 with its French message. The
            // bare /api page, asked without credentials, links to the Replication documentation.
            var service = _Run.Token(new WebServiceSessionService("service-test", "2", "service de test", 2));
            var (code, body) = _Run.Call("GET", "/api/Replication/Api/Replication/Operation?noOperation=1", service);
            Assert.Equal(HttpStatusCode.NotFound, code);
            Assert.Contains("Opération non trouvée", body);
            Assert.Contains("/api?doc=Replication", _Run.Call("GET", "/api").body);
        }

        [Fact]
        public void RestApiRefusesSessionsNotGrantedTheReplicationApiAndCallsWithoutSession()
        {
            string dialog = _Run.Token(new WebServiceSessionIDialogAccess());
            // A registered session without the Replication API gets 403, while a call with no
            // credential at all gets 401.
            Assert.Equal(HttpStatusCode.Forbidden, _Run.Call("POST", "/api/Replication/Api/Replication/BddSync", dialog, "{}").code);
            Assert.Equal(HttpStatusCode.Unauthorized, _Run.Call("GET", "/api/Replication/Api/Replication/Operation?noOperation=1").code);
        }

        /// <summary>
        /// Each case calls /core/api/Class.Method with a service session and needs 200 plus the
        /// expected fragment in the body. The empty fragment of Bdd.GetCurrentBackup only checks
        /// the status.
        /// </summary>
        [Theory]
        [InlineData("ACL.WhoAmI", "service de test")]
        [InlineData("ACL.UsersList?output=json", "\"admin\"")]
        [InlineData("Files.GetTmpFilename", "/xfers/tmp/")]
        [InlineData("Process.GetProgress?process_name={core}", "<Progress")]
        [InlineData("Health.HttpStatus", "<ArrayOfHttpUsage")]
        [InlineData("Health.EnvironmentInfo?output=json", "\"pid\"")]
        [InlineData("Logs.List", "<LogsList")]
        [InlineData("Replication.Infos", "<RepInfos")]
        [InlineData("Bdd.GetCurrentBackup", "")]
        [InlineData("Maintenance.DumpEnums", "<ArrayOfEnumDesc")]
        [InlineData("Medias.GetDiapoContain?noDiaporama=1", "<ArrayOfPhotoInfos")]
        [InlineData("Revision.ListeTables", "<ArrayOfHistoriqueRevision")]
        public void LegacyApiClassesAnswerAServiceSession(string call, string expected)
        {
            // The core treatment's ID is known only at run time, so it is substituted into the
            // query here.
            call = call.Replace("{core}", _Run.Daemon.CoreTraitment.ID.ToString());
            var (code, body) = _Run.Call("GET", "/core/api/" + call, ServiceCookie());
            // The message carries code and body so that a failure shows what the server answered.
            Assert.True(code == HttpStatusCode.OK && body.Contains(expected), code + " " + body);
        }

        [Fact]
        public void FilesAreUploadedReadAndDeletedUnderTheirAcl()
        {
            string admin = AdminCookie();
            // Upload answers a JSON string, and Trim removes its quotes to leave the zone-relative
            // path.
            string file = _Run.Call("POST", "/core/api/Files.Upload?output=json", admin, "contenu").body.Trim('"');
            Assert.StartsWith("/xfers/tmp/", file);
            // An .acl file is written beside the upload, granting everything to the uploading
            // profile 16384.
            Assert.Contains("allow all for user:16384", File.ReadAllText(_Run.Zone + file.Substring(1) + ".acl"));
            // The size is 7 because "contenu" is 7 ASCII characters, so 7 bytes in UTF-8.
            Assert.Equal((HttpStatusCode.OK, "7"), _Run.Call("GET", "/core/api/Files.FileSize?output=json&file=" + file, admin));
            Assert.Equal((HttpStatusCode.OK, "contenu"), _Run.Call("GET", "/core/api/Files.Download?file=" + file, admin));
            Assert.Equal(HttpStatusCode.OK, _Run.Call("GET", "/core/api/Files.Delete?file=" + file, admin).code);
            // Delete removes the .acl file along with the file, so a later download answers 404.
            Assert.False(File.Exists(_Run.Zone + file.Substring(1) + ".acl"));
            Assert.Equal(HttpStatusCode.NotFound, _Run.Call("GET", "/core/api/Files.Download?file=" + file, admin).code);

            // a file whose .acl does not let the session delete it
            Directory.CreateDirectory(Path.Combine(_Run.Zone, "archives"));
            File.WriteAllText(Path.Combine(_Run.Zone, "archives", "a.txt"), "a");
            File.WriteAllText(Path.Combine(_Run.Zone, "archives", "a.txt.acl"), "allow read for user:16384\n");
            // The ACL grants only read, so Delete answers 403 and the file stays.
            Assert.Equal(HttpStatusCode.Forbidden, _Run.Call("GET", "/core/api/Files.Delete?file=archives/a.txt", admin).code);
            Assert.True(File.Exists(Path.Combine(_Run.Zone, "archives", "a.txt")));
        }

        [Fact]
        public void MaintenanceSqlAnswersAProfileWithTheRight()
        {
            var (code, body) = _Run.Call("GET", "/core/api/Maintenance.SQL?output=json&queries=" + Uri.EscapeDataString("SELECT nom FROM magasin"), AdminCookie());
            Assert.True(code == HttpStatusCode.OK && body.Contains("Boutique"), code + " " + body);
        }

        [Fact]
        public void MaintenanceSqlOfAProfileWithoutTheUpdateLevelWritesNothingThroughASelect()
        {
            // SELECT INTO would create a table. For this profile the query fails, and to_regclass
            // then confirms that no copie_magasin table exists.
            var (code, body) = _Run.Call("GET", "/core/api/Maintenance.SQL?output=json&queries=" + Uri.EscapeDataString("SELECT nom INTO copie_magasin FROM magasin"), AdminCookie());
            Assert.True(code == HttpStatusCode.OK && body.Contains("Erreur de requête"), code + " " + body);
            using (var conn = RunningDaemon.Open(_Run.DbName))
            using (var command = new NpgsqlCommand("SELECT to_regclass('copie_magasin') IS NULL", conn))
                Assert.True((bool)command.ExecuteScalar());
        }

        [Fact]
        public void ReplicationListsAndDetailsTheOperationsInError()
        {
            string service = ServiceCookie();
            var list = _Run.Call("GET", "/core/api/Replication.RepOperationsOnError", service);
            // The list shows operation 9000005, inserted in error by the fixture.
            Assert.True(list.code == HttpStatusCode.OK && list.body.Contains("<Id>9000005</Id>"), list.code + " " + list.body);
            var detail = _Run.Call("GET", "/core/api/Replication.DetailErrorOperation?output=json&Id=9000005", service);
            // "1 : Lyon" comes from store 1's city, resolved from the operation's no_magasins
            // array.
            Assert.True(detail.code == HttpStatusCode.OK && detail.body.Contains("clé en double") && detail.body.Contains("1 : Lyon"), detail.code + " " + detail.body);
        }

        [Fact]
        public void LogsRecordASignedNF525AuditLineAndRefuseAnUnsignedOne()
        {
            X509Certificate2 key;
            // The key is read from the PEM resource embedded in the daemon's assembly.
            using (var pem = new StreamReader(typeof(RepDaemon).Assembly.GetManifestResourceStream("RepDaemon.logs.key")))
                key = logger.Chiffrement.PEMUtils.LoadPEMCertificate(pem);
            string[] fields = { "ExportationDonnees", "export test", "infos", "notes" };
            // The fields joined by commas are signed with SHA-256 and PKCS#1 v1.5, then
            // base64url-encoded without padding ('+' becomes '-', '/' becomes '_', trailing '='
            // removed).
            string signature = Convert.ToBase64String(((RSA)key.PrivateKey).SignData(Encoding.UTF8.GetBytes(string.Join(",", fields)), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            string query = "/core/api/Logs.AuditNF525?operation=ExportationDonnees&descriptif=export%20test&informations=infos&notes=notes&signature=";
            string admin = AdminCookie();
            // A signature that does not verify is refused with 403 before anything is journaled.
            Assert.Equal(HttpStatusCode.Forbidden, _Run.Call("GET", query + "AAAA", admin).code);
            Assert.Equal(HttpStatusCode.OK, _Run.Call("GET", query + signature, admin).code);
            // The view starts today, so the line just written is inside its range.
            var view = _Run.Call("GET", "/core/api/Logs.ViewAuditNF525?output=json&dateDebut=" + DateTime.Today.ToString("yyyy-MM-dd"), admin);
            Assert.True(view.code == HttpStatusCode.OK && view.body.Contains("export test"), view.code + " " + view.body);
        }

        [Fact]
        public void MediasServeAPhotoFromTheBaseAndKeepAttachmentsFromOtherSessions()
        {
            // Photo 16390 is the PNG the fixture stored, and the body holds the PNG signature
            // letters.
            var photo = _Run.Call("GET", "/core/api/Medias.FetchPhoto?noPhoto=16390&photoSize=ORIGINAL", ServiceCookie());
            Assert.True(photo.code == HttpStatusCode.OK && photo.body.Contains("PNG"), photo.code + " " + photo.body);
            Assert.Equal(HttpStatusCode.NotFound, _Run.Call("GET", "/core/api/Medias.FetchPhoto?noPhoto=1&photoSize=ORIGINAL", ServiceCookie()).code);
            // An attachment asked by a session of another kind is refused, not served.
            Assert.Equal(HttpStatusCode.Forbidden, _Run.Call("GET", "/core/api/Medias.FetchAttachment?noAttachment=1", _Run.Open(new WebServiceSessionIDialogAccess())).code);
        }

        [Fact]
        public void RevisionListsRecordsAndTheirChanges()
        {
            var records = _Run.Call("GET", "/core/api/Revision.ListeEnregistrement?output=json&cle_table=users", ServiceCookie());
            // Key "users" lists profile records, and 16384 is the admin profile.
            Assert.True(records.code == HttpStatusCode.OK && records.body.Contains("\"ID\": \"16384\""), records.code + " " + records.body);
            var revisions = _Run.Call("GET", "/core/api/Revision.ListeRevisions?output=json&cle_table=users&id_enregistrement=16384", ServiceCookie());
            Assert.True(revisions.code == HttpStatusCode.OK && revisions.body.Contains("\"ancienne\": \"7\""), revisions.code + " " + revisions.body);
            Assert.NotEqual(HttpStatusCode.OK, _Run.Call("GET", "/core/api/Revision.ListeEnregistrement?cle_table=inconnue", ServiceCookie()).code);
        }

        [Fact]
        public void BddLaunchesABackupIntoTheZone()
        {
            // LaunchBackup answers at once with the archive name in NomArchive, and the backup
            // itself runs after.
            var (code, body) = _Run.Call("GET", "/core/api/Bdd.LaunchBackup?output=json", AdminCookie());
            Assert.True(code == HttpStatusCode.OK, code + " " + body);
            string name = Newtonsoft.Json.Linq.JObject.Parse(body)["NomArchive"].ToString();
            // The test waits up to 60 s for the archive's .acl file to appear in the zone, then
            // checks that the archive is not empty.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(_Run.Zone + name + ".acl"), 60000), body);
            Assert.True(new FileInfo(_Run.Zone + name).Length > 0);
        }

        [Fact]
        public void LegacyApiAsksForALoginWithoutSessionAndRefusesAMissingRight()
        {
            // With no session the legacy API answers 401. A session lacking the right for
            // Maintenance.SQL gets 403.
            Assert.Equal(HttpStatusCode.Unauthorized, _Run.Call("GET", "/core/api/Files.List").code);
            string dialog = _Run.Open(new WebServiceSessionIDialogAccess());
            Assert.Equal(HttpStatusCode.Forbidden, _Run.Call("GET", "/core/api/Maintenance.SQL?queries=SELECT%201", dialog).code);
        }

        [Fact]
        public void ACLLogoutClosesTheSession()
        {
            string admin = AdminCookie();
            Assert.Contains("admin", _Run.Call("GET", "/core/api/ACL.WhoAmI", admin).body);
            // After Logout the same cookie no longer opens a session, so Files.List answers 401.
            _Run.Call("GET", "/core/api/ACL.Logout", admin);
            Assert.Equal(HttpStatusCode.Unauthorized, _Run.Call("GET", "/core/api/Files.List", admin).code);
        }

        [Fact]
        public void WithNoLicenceTheInterfaceDialogLoginTakesAnyPassword()
        {
            // the keeper the service runs with when no licence is loaded
            FieldInfo environment = typeof(ReplicationDaemon).GetField("_environment", BindingFlags.NonPublic | BindingFlags.Instance);
            // The current keeper is saved because the fixture is shared, and the finally block
            // puts it back.
            object keeper = environment.GetValue(_Run.Daemon);
            environment.SetValue(_Run.Daemon, new IOLicenceKeeper());
            try
            {
                // With an empty keeper, the login of user "!id-only!" is accepted whatever the
                // password.
                Assert.Equal((HttpStatusCode.OK, "OK"), _Run.Call("GET", "/core/api/ACL.Login?user=!id-only!&password=anything"));
            }
            finally
            {
                environment.SetValue(_Run.Daemon, keeper);
            }
        }

        [Fact]
        public void AMaintenanceLoginAsksTheMaintenanceAccessServerAndJournalsItsRefusal()
        {
            // The parameter is declared first and its value then written to params_base. The loop
            // waits up to 30 s for the global parameters to pick it up.
            _Run.Daemon.ParamsSet.AddParam(new Param("Test", "ParamsRemoteMaintenance", "", ParamType.Bool, false, ParamLocation.RepMagasin, ""));
            using (var conn = RunningDaemon.Open(_Run.DbName))
                RunningDaemon.Execute(conn, "INSERT INTO params_base (no_params_base, params_key, params_value) VALUES (16391, 'ParamsRemoteMaintenance', 'True')");
            Assert.True(SpinWait.SpinUntil(() => _Run.Daemon.CurrentGlobalParams.GetBool("ParamsRemoteMaintenance"), 30000));
            FieldInfo url = typeof(RepDaemon).Assembly.GetType("RepDaemon.Cmds.CmdPASS").GetField("MaintenanceAccessURL");
            object address = url.GetValue(null);
            using (var server = new MaintenanceAccess.MaintenanceAccessServer())
            {
                url.SetValue(null, server.Url);
                try
                {
                    // A user with the {maintenance} prefix is checked against the access server,
                    // which refuses, so the login answers 401.
                    Assert.Equal(HttpStatusCode.Unauthorized, _Run.Call("GET", "/core/api/ACL.Login?user={maintenance}admin&password=code").code);
                }
                finally
                {
                    url.SetValue(null, address);
                }
            }
            // The journal is flushed so the rejection line is on disk before the log files are
            // searched.
            _Run.Daemon.Logs.LogSystem.Flush();
            Assert.Contains(Directory.EnumerateFiles(Path.Combine(_Run.Zone, "logs"), "*.log", SearchOption.AllDirectories), f => Journal(f).Contains("«{maintenance}admin» rejetée avec le motif suivant : accès maintenance refusé"));
        }

        private static string Journal(string file)
        {
            // The log files stay open in the daemon, so they are read with ReadWrite and Delete
            // sharing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void UiResourcesAndDownloadsAreServedFromTheZone()
        {
            Directory.CreateDirectory(Path.Combine(_Run.Zone, "addresource", "ui"));
            File.WriteAllText(Path.Combine(_Run.Zone, "addresource", "ui", "theme.css"), "body{}");
            // Files under zone/addresource are served at /resource without a session.
            Assert.Equal((HttpStatusCode.OK, "body{}"), _Run.Call("GET", "/resource/ui/theme.css"));

            Directory.CreateDirectory(Path.Combine(_Run.Zone, "backups"));
            File.WriteAllText(Path.Combine(_Run.Zone, "backups", "b.txt"), "sauvegarde");
            // Without an .acl file a download is refused even to a valid session, and adding the
            // ACL line for service:2 allows it.
            Assert.Equal(HttpStatusCode.Forbidden, _Run.Call("GET", "/downloads/backups/b.txt", ServiceCookie()).code);
            File.WriteAllText(Path.Combine(_Run.Zone, "backups", "b.txt.acl"), "allow read for service:2\n");
            Assert.Equal((HttpStatusCode.OK, "sauvegarde"), _Run.Call("GET", "/downloads/backups/b.txt", ServiceCookie()));
        }

        [Fact]
        public void AZipWebAppShowsTheLoadingPageThenIsServedOnceDeployed()
        {
            // Zip web apps are taken from the WebApps folder beside the assembly of WebApp.
            string dir = Path.Combine(Path.GetDirectoryName(typeof(WebApp).Assembly.Location), "WebApps");
            Directory.CreateDirectory(dir);
            using (var zip = new ZipOutputStream(File.Create(Path.Combine(dir, "demo-ws.zip"))))
            {
                zip.PutNextEntry(new ZipEntry("index.html"));
                byte[] page = Encoding.UTF8.GetBytes("<p>demo</p>");
                zip.Write(page, 0, page.Length);
            }
            // The app must be listed in the app store description before ReloadWebApps picks up
            // its zip.
            MetierAppAccess.GetAppStoreDescription().Products.Add(new AppInfo { Id = "demo-ws", Url = "/apps/demo-ws", Type = AppInfo.AppType.Zip });
            _Run.Daemon.WebService.ReloadWebApps();

            var first = _Run.Call("GET", "/apps/demo-ws/index.html");
            // Until the zip is deployed, the app may answer 503 with a loading page that names it.
            if (first.code == HttpStatusCode.ServiceUnavailable)
                Assert.Contains("demo-ws", first.body);
            // The state is polled up to 300 × 100 ms, that is 30 s, for Deployed.
            for (int i = 0; i < 300 && _Run.Daemon.WebService.WebApps.Single(a => a.Name == "demo-ws").State != WebApp.WebAppStates.Deployed; i++)
                Thread.Sleep(100);
            Assert.Equal((HttpStatusCode.OK, "<p>demo</p>"), _Run.Call("GET", "/apps/demo-ws/index.html"));
            File.Delete(Path.Combine(dir, "demo-ws.zip"));
        }

        [Fact]
        public void PageControllersServeTheirPageAndTheirBrowseApi()
        {
            // The page controller is attached to the running web service before its page is asked
            // for.
            new PluginWebControler("fichephoto", typeof(WebService2.WebControleur.FichePhoto), IOLicence.CSTRights.Visualisation).Attach(_Run.Daemon.WebService);
            var (code, body) = _Run.Call("GET", "/fichephoto");
            Assert.True(code == HttpStatusCode.OK && body.Contains("kendo"), code + " " + body);
            var info = _Run.Call("GET", "/core/api/Home.InfoBrowse?guid=" + Uri.EscapeDataString("{77CA8F7D-2127-44F3-99E8-F4FA17708C06}"), ServiceCookie());
            Assert.Equal(HttpStatusCode.OK, info.code);
            // InfoBrowse answers a JSON array of strings for this browse GUID.
            Assert.StartsWith("[\"", info.body);
        }

        [Fact]
        public void AdminPagesRenderTheirSkeletonOnLoopback()
        {
            // "/" answers 302 Found, seen as such because Call does not follow redirects.
            Assert.Equal(HttpStatusCode.Found, _Run.Call("GET", "/").code);
            var (code, body) = _Run.Call("GET", "/idialog");
            Assert.Equal(HttpStatusCode.OK, code);
            // The page carries the host and port of the listener, and its {SERVICE_NAME}
            // placeholder has been replaced.
            Assert.Contains("127.0.0.1:" + _Run.Port, body);
            Assert.DoesNotContain("{SERVICE_NAME}", body);
            Assert.DoesNotContain("{NURID}", _Run.Call("GET", "/ijournaux?nurid=3").body);
        }

        [Fact]
        public void HealthListsACronTaskThatNeverRan()
        {
            using (var conn = RunningDaemon.Open(_Run.DbName))
                RunningDaemon.Execute(conn, "INSERT INTO crontab (no_crontab, no_rep_replicateur, no_profil, libelle, minutes, heures, operation, args) VALUES (81990, 16389, 16384, 'Jamais lancée', '0', '0', 'RepDaemon|RepDaemon.TachesCron.RepostOperations', '')");
            var (code, body) = _Run.Call("GET", "/core/api/Health.CronTasksList?output=json", ServiceCookie());
            Assert.True(code == HttpStatusCode.OK && body.Contains("Jamais lancée"), code + " " + body);
        }

        [Fact]
        public void LogsViewAsTextKeepsOneJournalLineALine()
        {
            var (code, body) = _Run.Call("GET", "/core/api/Logs.View?NUR=0&date=" + DateTime.Today.ToString("yyyy-MM-dd"), AdminCookie());
            // The text view must have more than one line holding a tab, so journal entries are not
            // run together on one line.
            Assert.True(code == HttpStatusCode.OK && body.Split('\n').Count(l => l.Contains("\t")) > 1, code + " " + body);
        }
    }
}
