/*
 * Starts a daemon over a freshly created PostgreSQL database, opens loopback client links to it
 * and sends protocol commands. The tests check the answer codes, the returned data, the notices
 * received and the rows left in the base. Service builds the base, the configuration and the
 * daemon, then sets through reflection the private state a loaded licence would give. Link wraps a
 * VNWClient, records the notices it intercepts, and offers Q to send one command and Admin to log
 * in. CountArticles, AddArticle and SignalWork are the payloads that TRAITMENT, PLUGIN and ENQUEUE
 * load by name. Each test class gets one Service, so rows one test adds are seen by the later
 * tests of that class.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using IOLicence;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepClient;
using RepClient.RepMessaging;
using RepClient.Utilitaires;
using RepDaemon.Utilitaires.MiseAJour;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaires;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The daemon's network commands, sent over the binary protocol to a daemon
    /// running on loopback over a base of its own, in the state a loaded licence leaves it in.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_CommandsTests : IClassFixture<P041_CommandsTests.Service>
    {
        /// <summary>
        /// A base booted from baseSOS.sql, with P041_Commands.sql run after the boot, where the
        /// service is a replicator, and a daemon over it listening on a free loopback port. The licence check refuses here, so what a successful LoadLicence
        /// does after it is done as LoadLicence and OnStart do it: the keeper (NUR 5), the service
        /// installed and authorised, its persistent data, both command arrays registered; then the
        /// first connection boots the base.
        /// </summary>
        public class Service : IDisposable
        {
            /// <summary>
            /// The GUID suffix gives each Service its own database, which Dispose drops.
            /// </summary>
            public readonly string DbName = "repdaemon_cmd_" + Guid.NewGuid().ToString("N");
            /// <summary>
            /// Zone ends with a directory separator because the paths below are built by plain
            /// concatenation, as in Zone + "repdconf.xml".
            /// </summary>
            public readonly string Zone = Path.Combine(Path.GetTempPath(), "cmd-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            public readonly RepDaemon Daemon;
            public readonly int Port;

            public Service()
            {
                // The database is created from the postgres maintenance database, then the base
                // script from the SqlConnectionsPool assembly is run into it.
                Execute("postgres", "CREATE DATABASE " + DbName);
                Execute(DbName, Resource(typeof(SqlConnectionsPool).Assembly, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql"));
                // The base belongs to the service of NUR 5; store 1; the administrator (profile
                // 16384, several sessions allowed: flag bit 0; the boot gives it every right) and
                // a salesman without rights.
                Execute(DbName, "INSERT INTO internaldatas (data_name, data_value) VALUES ('BDDNUR', '5');"
                    + "INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (1, 1, 'Boutique');"
                    + "INSERT INTO profil (no_profil, utilisateur, password, rights, no_magasin, flag) VALUES (16384, 'admin', 'secret', '', 1, 1), (2, 'vendeur', 'vente', '', 1, 0);"
                    + BootRows);
                // The test SQL is in two parts, split on the "-- @@" marker: sql[0] and sql[1].
                string[] sql = Resource(typeof(Service).Assembly, "P041_Commands.sql").Split(new[] { "-- @@" }, StringSplitOptions.None);
                // sql[0] runs here, before the daemon starts, only when the daemon's assembly has
                // no BDD_0_9 type; both parts run again once the base is booted.
                if (typeof(RepDaemon).Assembly.GetType("RepDaemon.Utilitaires.MiseAJour.Formats.BDD_0_9") == null)
                    Execute(DbName, sql[0]);

                // Binding port 0 lets the system pick a free loopback port. The listener is
                // stopped at once so the daemon can bind that port itself, and the port is also
                // recorded as replicator 16389.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Execute(DbName, "INSERT INTO rep_replicateur (no_rep_replicateur, url, port, no_magasin) VALUES (16389, '127.0.0.1', " + Port + ", 1)");

                Directory.CreateDirectory(Zone);
                // Both SQL URLs point at the test database, and the zone also serves as the
                // licence path, so the files the daemon is pointed to stay under Zone.
                var config = new RepConfig { Active = true, HostName = "127.0.0.1", ListenAddress = "127.0.0.1", ListenPort = (ushort)Port, ZonePath = Zone, LicencePath = Zone, IsMasterRep = true, SQLServerURL = Url(DbName), SQLServerROURL = Url(DbName) };
                config.RemoteConfiguration.NoMagasin = "1";
                config.HandleSOAP = true;
                // The configuration is saved as repdconf.xml in the zone, and the same object is
                // passed to the constructor with that path.
                new RepConfigsCollection { RepServices = { config } }.SaveToHumanXmlFile(Zone + "repdconf.xml");
                Daemon = new RepDaemon(Zone + "repdconf.xml", config);
                Daemon.SqlPool.DbURL = Url(DbName);
                Assert.True(Daemon.Start());

                // _environment and _Installed are private fields of ReplicationDaemon, set here to
                // a keeper for NUR 5 and to true.
                typeof(ReplicationDaemon).GetField("_environment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Daemon, new IOLicenceKeeper(Daemon.Licence, 5));
                typeof(ReplicationDaemon).GetField("_Installed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Daemon, true);
                Daemon.LicenceAuthorized = true;
                Daemon.InitPersistentData();
                Daemon.Queries.Add(Array("SupportedForUkwQueries"), true);
                Daemon.Queries.Add(Array("SupportedQueries"), false);
                var tt = new ProgressTraitment();
                // Closing the pool's connections first makes GetConnection open a new one.
                Daemon.SqlPool.CloseConnections(tt);
                var conn = Daemon.SqlPool.GetConnection(tt);
                // The steps put off to after the start are waited for before the tests' rows.
                ((Thread)typeof(ConversionTable).GetField("traidDelayed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Join();
                // Both parts of the test SQL then run on the booted base. The schema is reloaded
                // on the connection taken above so the daemon knows their tables, and that
                // connection is passed to Delock last.
                Execute(DbName, sql[0] + sql[1]);
                Daemon.SqlPool.ReloadSchema(conn);
                Daemon.SqlPool.Delock(conn);
            }

            /// <summary>
            /// The first rows of an installed base that the upgrade steps of a master take for
            /// granted (currency, store and card type 16384, the empty categories and levels).
            /// </summary>
            public static readonly string BootRows = "INSERT INTO monnaies (no_monnaies, nom, symbole, code_int) VALUES (16384, 'Euro', 'EUR', 'EUR');"
                + "INSERT INTO magasin (no_magasin, code_magasin) VALUES (16384, 16384); INSERT INTO typecarte (no_typecarte) VALUES (16384);"
                + string.Concat(new[] { "categorie1", "categorie2", "categorie3", "categorie4", "niveau1", "niveau2", "niveau3", "niveau4" }.Select(t => "INSERT INTO " + t + " (no_" + t + ", libelle) VALUES (16384, '');"));

            /// <summary>
            /// Reads a private IVNWQuery[] field of RepDaemon by name; a wrong name makes GetField
            /// return null and GetValue throw.
            /// </summary>
            IVNWQuery[] Array(string field)
            {
                return (IVNWQuery[])typeof(RepDaemon).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Daemon);
            }

            public static string Resource(Assembly assembly, string name)
            {
                // GetManifestResourceStream returns null for an unknown name, which makes the
                // StreamReader constructor throw.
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

            /// <summary>
            /// Opens a new connection for each call and returns the first column of the first row,
            /// or null when there is none. Several statements separated by semicolons run as one
            /// command.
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

            public object Scalar(string sql)
            {
                return Execute(DbName, sql);
            }

            public void Dispose()
            {
                Daemon.Stop();
                // WITH (FORCE) ends any sessions still open on the database so the drop goes
                // through after the daemon stops.
                Execute("postgres", "DROP DATABASE " + DbName + " WITH (FORCE)");
                Directory.Delete(Zone, true);
            }
        }

        /// <summary>
        /// A client of the daemon, as a workstation is one.
        /// </summary>
        internal class Link : IDisposable
        {
            public readonly VNWClient Client = new VNWClient();
            public readonly List<string> Notices = new List<string>();

            public Link(Service service)
            {
                Client.Open(new OpenConfig(VNWURL.FromString("null://127.0.0.1:" + service.Port)));
                // Each listed notice is stored as "head data", under the same lock the tests take
                // when they read Notices.
                foreach (string head in new[] { "PLANIFIED_CLOSE", "KICKED", "FREEMSG", "TBL_CHANGED", "NEWMSG" })
                    Client.InterceptNotice(head, (c, h, d) => { lock (Notices) Notices.Add(h + " " + d); return true; });
            }

            public RepMessage Q(string command, string data = "")
            {
                // A null progress is passed, so a query sent through Q can't be cancelled;
                // AbortStopsARunningCommand passes one of its own instead.
                return new RepMessage(Client.Query(null, VNWPacket.BuildQuery(command, data)));
            }

            /// <summary>
            /// Logs the administrator in by the local maintenance way: the only login that needs
            /// no seat token, and the tokens come from the licence.
            /// </summary>
            public Link Admin()
            {
                // HELLO 3 opens the session, USER names the profile, and PASS with the maintenance
                // flag and a plain-text password completes the login. The assert reports the code
                // and the error text if PASS fails.
                Q("HELLO", "3");
                Q("USER", "admin");
                var pass = Q("PASS", "with_enable_maintenance_mode plaintext secret");
                Assert.True(pass.AnswerCode == RepProtocol.CommandOk, pass.AnswerCode + " " + pass.StrErr);
                return this;
            }

            public void Dispose()
            {
                Client.Close();
            }
        }

        /// <summary>
        /// A processing task of a workstation (TRAITMENT): counts the W rows into qte of W1.
        /// </summary>
        public class CountArticles : MAJGeneric
        {
            public override CSTRights[] NeedRights() { return new[] { CSTRights.Write }; }
            public override string GetTraitmentName() { return "Comptage"; }

            public override ULogInfo Execute()
            {
                // Sets qte of W1 to the number of rows whose code starts with W; in
                // FrontOfficeWritesApplyOperations these are W1 and W2, giving 2.
                Contexte.SQLExecute("UPDATE essai SET qte = (SELECT count(*) FROM essai WHERE code LIKE 'W%') WHERE code = 'W1'");
                return null;
            }
        }

        /// <summary>
        /// A plug-in command of a workstation (PLUGIN): adds the row named by its argument.
        /// </summary>
        public class AddArticle : ICmdPlugin
        {
            public CSTRights[] NeedRights() { return new[] { CSTRights.Write }; }
            public string GetTraitmentName() { return "Ajout"; }

            public NoReturns Run(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection, System.Globalization.CultureInfo Culture, string[] Arguments)
            {
                // Arguments[0] is the first word after the type name in the PLUGIN data; the
                // insert runs as an Operation on the connection given.
                return new Operation(new RepJob(new InsInsertMagic("essai", new Field("code", Arguments[0])))).TraitementOperation(tt, Environment, SqlConnection);
            }
        }

        /// <summary>
        /// A queued work (ENQUEUE) that says when it has run.
        /// </summary>
        public class SignalWork : RepQueuedWork
        {
            /// <summary>
            /// Static so the test can wait on it while the daemon runs the work.
            /// </summary>
            public static readonly ManualResetEventSlim Ran = new ManualResetEventSlim();
            public override string GetWorkTitle() { return "test"; }
            public override void Run(ProgressTraitment tt, VNWDaemon Daemon, DateTime ExecutionDate) { Ran.Set(); }
        }

        private readonly Service _Service;

        public P041_CommandsTests(Service service)
        {
            _Service = service;
        }

        static string Job(string code, string transaction = "")
        {
            // Builds a job that inserts one essai row with the given code; NomDeTransation ties it
            // to a name returned by TRANSACTION, and the default "" ties it to none.
            return new RepJob(new InsInsertMagic("essai", new Field("code", code))) { NomDeTransation = transaction }.ToXml();
        }

        /// <summary>
        /// The manager link of a head office service that never had its parameters from the
        /// manager records, as it starts, the date of that first update.
        /// </summary>
        [Fact]
        public void TheManagerLinkOfAHeadOfficeRecordsAParametersUpdateAtItsFirstStart()
        {
            // The value starts empty on the fresh base. OnStarted is private and returns a Task,
            // so it is invoked through reflection and waited on.
            Assert.Equal("", _Service.Daemon.GetInternalValue(InternalDataTypes.ParamsLastUpdate, ""));
            var link = new global::RepDaemon.Manager.ManagerLink(_Service.Daemon);

            ((System.Threading.Tasks.Task)typeof(global::RepDaemon.Manager.ManagerLink).GetMethod("OnStarted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { _Service.Daemon.CreateTraitment(LoadResources.LString.From("test")) })).Wait();

            Assert.NotEqual("", _Service.Daemon.GetInternalValue(InternalDataTypes.ParamsLastUpdate, ""));
        }

        /// <summary>
        /// PROFILES all lists the profiles of every store; without a parameter, those of the
        /// service's own store (1).
        /// </summary>
        [Fact]
        public void ProfilesAllListsTheProfilesOfEveryStore()
        {
            // Profile 3 belongs to store 16384 rather than the service's store 1; the finally
            // block deletes it so the later tests on the shared base don't see it.
            _Service.Scalar("INSERT INTO profil (no_profil, utilisateur, password, rights, no_magasin, flag) VALUES (3, 'caissiere', 'caisse', '', 16384, 0)");
            try
            {
                using (var link = new Link(_Service))
                {
                    // PROFILES is answered after HELLO alone, with no login.
                    link.Q("HELLO", "3");
                    var all = link.Q("PROFILES", "all").StringDatas;
                    Assert.Contains(all, p => p.Contains("caissiere"));
                    Assert.Contains(all, p => p.Contains("vendeur"));
                    Assert.DoesNotContain(link.Q("PROFILES").StringDatas, p => p.Contains("caissiere"));
                }
            }
            finally
            {
                _Service.Scalar("DELETE FROM profil WHERE no_profil = 3");
            }
        }

        [Fact]
        public void UserAndPassLogAProfileInAgainstTheProfilTable()
        {
            using (var link = new Link(_Service))
            {
                link.Q("HELLO", "3");
                // USER answers with a challenge. After a wrong password (CmdAuthError), USER is
                // sent again before the next PASS.
                Assert.StartsWith("Challenge : <", link.Q("USER", "admin").StringDatas.Single());
                Assert.Equal(RepProtocol.CmdAuthError, link.Q("PASS", "with_enable_maintenance_mode plaintext wrong").AnswerCode);
                link.Q("USER", "admin");
                Assert.Equal(RepProtocol.CommandOk, link.Q("PASS", "with_enable_maintenance_mode plaintext secret").AnswerCode);

                Assert.Contains("<Name>admin</Name>", link.Q("USERINFOS", "force clear").StringDatas.Single());
                Assert.Contains(link.Q("PROFILES").StringDatas, p => p.Contains("vendeur"));
                Assert.StartsWith("<tokens><all>", link.Q("TOKENS", "all").StringDatas.Single());
                Assert.Contains("<NUR>5</NUR>", link.Q("SERVERINFOS").StringDatas.Single());
                // PING answers in StrErr. TIME answers with UTC ticks, accepted within a minute
                // either way.
                Assert.Equal("PONG!", link.Q("PING").StrErr);
                Assert.InRange(new DateTime(long.Parse(link.Q("TIME").StringDatas.Single())), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                Assert.Contains("writebase", link.Q("HELP").StringDatas.Single().ToLower());
            }

            // A salesman's machine must be registered, then a seat token is wanted: the licence
            // gives none here.
            using (var link = new Link(_Service))
            {
                link.Q("HELLO", "3");
                // The text between asterisks is the machine name, which ends up as machash. The
                // first PASS gets 508 while the machine is unregistered. REGISTER 3 records it as
                // till 3, and the second PASS then fails for lack of a seat token.
                link.Q("USER", "vendeur *caisse-3*");
                Assert.Equal(508, (int)link.Q("PASS", "plaintext vente").AnswerCode);
                link.Q("USER", "vendeur *caisse-3*");
                Assert.Equal(RepProtocol.CommandOk, link.Q("REGISTER", "3").AnswerCode);
                Assert.Equal(RepProtocol.TokenNotFound, link.Q("PASS", "plaintext vente").AnswerCode);
                Assert.Equal("caisse-3", _Service.Scalar("SELECT machash FROM caisses_log WHERE caisse = 3"));
            }
        }

        [Fact]
        public void FrontOfficeWritesApplyOperations()
        {
            using (var link = new Link(_Service).Admin())
            {
                // Without a transaction name, the job is written at once.
                Assert.Equal(RepProtocol.ACK_CMD, link.Q("WRITEBASE", Job("W1")).AnswerCode);

                string commit = link.Q("TRANSACTION", "True").StrErr;
                // The transaction name comes back in StrErr; a job tied to it stays out of the
                // table until COMMIT.
                Assert.Equal(RepProtocol.ACK_CMD, link.Q("WRITEBASE", Job("W2", commit)).AnswerCode);
                Assert.Equal(0L, Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM essai WHERE code = 'W2'")));
                Assert.Equal(RepProtocol.ACK_CMD, link.Q("COMMIT", commit).AnswerCode);

                string rollback = link.Q("TRANSACTION", "True").StrErr;
                link.Q("WRITEBASE", Job("W3", rollback));
                Assert.Equal(RepProtocol.ACK_CMD, link.Q("ROLLBACK", rollback).AnswerCode);
                // Once rolled back, the name no longer exists, so COMMIT answers WAR_DESC and W3
                // is never written.
                Assert.Equal(RepProtocol.WAR_DESC, link.Q("COMMIT", rollback).AnswerCode);

                // The statement sent by SQL is kept in the operations table, which the last assert
                // counts.
                Assert.Equal(RepProtocol.ACK_CMD, link.Q("SQL", "UPDATE essai SET libelle = 'vu' WHERE code = 'W1'").AnswerCode);
                // The type is given by its assembly-qualified name with the spaces after commas
                // removed, so that the whole name reads as one word and, for PLUGIN, P1 follows as
                // the argument.
                Assert.Equal(RepProtocol.ACK_CMD, link.Q("TRAITMENT", typeof(CountArticles).AssemblyQualifiedName.Replace(", ", ",")).AnswerCode);

                Assert.Equal(RepProtocol.ACK_CMD, link.Q("PLUGIN", typeof(AddArticle).AssemblyQualifiedName.Replace(", ", ",") + " P1").AnswerCode);
                Assert.Equal(1L, Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM essai WHERE code = 'P1'")));

                // W1 has libelle "vu" and qte 2 from the count; W2 has an empty libelle, hence two
                // spaces, and qte 0; W3 was rolled back, and P1 doesn't match W%.
                Assert.Equal("W1 vu 2,W2  0", string.Join(",", (string[])_Service.Scalar("SELECT array_agg(code || ' ' || libelle || ' ' || qte ORDER BY code) FROM essai WHERE code LIKE 'W%'")));
                Assert.Equal(1L, Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM operations WHERE instruction LIKE '%UPDATE essai SET libelle%'")));
            }
        }

        [Fact]
        public void MajVteUpdatesAndClosesATillsDay()
        {
            using (var link = new Link(_Service).Admin())
            {
                var day = new ParameCaisse { CodeMagasin = 1, DateVte = new DateTime(2024, 3, 1), Caisse = 2 };
                // MAJVTE on store code 1, till 2 and 2024-03-01 updates that day's totals without
                // closing it, so cloture stays false.
                Assert.Equal(RepProtocol.CommandOk, link.Q("MAJVTE", day.ToXml()).AnswerCode);
                Assert.Equal("35.0000 false", _Service.Scalar("SELECT ca_reel || ' ' || cloture FROM entvte WHERE no_entvte = 701"));

                // Closing: the grand totals leave the training-mode sale out and go on from the
                // store's last closed day.
                day.Cloture = true;
                var closed = link.Q("MajVteNF525", day.ToXml());
                Assert.Equal(RepProtocol.CommandOk, closed.AnswerCode);
                Assert.False(ULogInfo.LoadFromXMLWithError(closed.StrErr).HasErrors);
                // After closing, gt is 30 and gtp is 130: the day's 30 added to the 100 carried
                // from the last closed day. montantpartaux holds tab-separated rate and amount
                // pairs.
                Assert.Equal("true 30.0000 130.0000 1.055\t10.00\t1.2\t20.00", _Service.Scalar("SELECT cloture || ' ' || gt || ' ' || gtp || ' ' || montantpartaux FROM entvte WHERE no_entvte = 701"));

                day.DateVte = new DateTime(2024, 3, 2);
                Assert.Equal(RepProtocol.CmdInternalError, link.Q("MajVteNF525", day.ToXml()).AnswerCode);
            }
        }

        [Fact]
        public void EnqueueAndLiveQueryDoWhatTheirCallersExpect()
        {
            // SignalWork is registered as a subclass of RepQueuedWork so that its XML can be read
            // back on the daemon side.
            SerializableXml<RepQueuedWork>.AddInheritance(typeof(SignalWork));
            using (var link = new Link(_Service).Admin())
            {
                // ENQUEUE takes the run date in UTC ticks, a space, then the work's XML; the test
                // waits up to ten seconds for Run to set the event.
                var queued = link.Q("ENQUEUE", DateTime.UtcNow.Ticks + " " + new SignalWork().ToXml());
                Assert.Equal(RepProtocol.CommandOk, queued.AnswerCode);
                Assert.True(SignalWork.Ran.Wait(10000));

                link.Q("SQL", "INSERT INTO essai (no_essai, code) VALUES (900, 'L1')");
                var live = link.Q("LIVEQUERY", new LiveQuery("SELECT code, qte FROM essai WHERE code = 'L1'").ToXml());
                // Values come back as text: qte reads "0" for the row inserted without one.
                var rows = LiveQuery.LiveResults.LoadFromXMLWithError(live.StringDatas.Single());
                Assert.Equal(new[] { "code", "qte" }, rows.Columns);
                Assert.Equal(new[] { "L1", "0" }, rows.Rows.Single());

                // The query runs read-only.
                Assert.Equal(RepProtocol.CmdInternalError, link.Q("LIVEQUERY", new LiveQuery("DELETE FROM essai").ToXml()).AnswerCode);
                Assert.Equal(1L, Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM essai WHERE code = 'L1'")));
            }
        }

        [Fact]
        public void AdministrationCommandsDoTheirJob()
        {
            using (var admin = new Link(_Service).Admin())
            using (var other = new Link(_Service).Admin())
            {
                Assert.Equal(3, admin.Q("QUERYCACHE", "essai").StringDatas.Count);
                // The quotes keep the space inside the file name, and the answer begins with that
                // name followed by fields separated by "|".
                Assert.Equal("x y.zip|0||0|0", admin.Q("FILE", "http \"x y.zip\"").StrErr);
                Assert.Equal(RepProtocol.REPOK, admin.Q("LIVEMSG", "yes Bonjour").AnswerCode);
                // LIVEMSG reaches the other admin link as a FREEMSG notice; SpinUntil polls it for
                // up to five seconds under the Notices lock.
                SpinWait.SpinUntil(() => { lock (other.Notices) return other.Notices.Contains("FREEMSG Bonjour"); }, 5000);
                Assert.Contains("FREEMSG Bonjour", other.Notices);

                // The other link's slot number is read from its USERINFOS XML and passed to KICK,
                // after which the daemon drops that link.
                string otherId = System.Text.RegularExpressions.Regex.Match(other.Q("USERINFOS", "force clear").StringDatas.Single(), "<SlotId>(\\d+)</SlotId>").Groups[1].Value;
                Assert.Equal(RepProtocol.CommandOk, admin.Q("KICK", otherId).AnswerCode);
                SpinWait.SpinUntil(() => !other.Client.Connected, 5000);
                Assert.False(other.Client.Connected);

                // RESYNC records the service's replicator, 16389, in rep_sync.
                Assert.Equal(RepProtocol.REPOK, admin.Q("RESYNC").AnswerCode);
                Assert.Equal(16389L, Convert.ToInt64(_Service.Scalar("SELECT no_rep_replicateur FROM rep_sync")));

                // While school mode is on, ISOLATION is refused with CMDFORBIDDEN; once MODEECOLE
                // reset turns it off, ISOLATION is accepted.
                Assert.Equal(RepProtocol.SUCCESS, admin.Q("MODEECOLE", "isolate").AnswerCode);
                Assert.True(_Service.Daemon.ModeEcoleCaisse);
                Assert.Equal(RepProtocol.CMDFORBIDDEN, admin.Q("ISOLATION", "isolate").AnswerCode);
                Assert.Equal(RepProtocol.SUCCESS, admin.Q("MODEECOLE", "reset").AnswerCode);
                Assert.False(_Service.Daemon.ModeEcoleCaisse);

                Assert.Equal(RepProtocol.REPOK, admin.Q("ISOLATION", "isolate").AnswerCode);
                Assert.True(_Service.Daemon.IsIsolated);
                Assert.Equal(RepProtocol.REPOK, admin.Q("ISOLATION", "rejoin").AnswerCode);
                Assert.False(_Service.Daemon.IsIsolated);

                // traiterProfils makes IMPORTSCHREP import the listed profile into profil.
                var schema = new ExportSchema { traiterProfils = true };
                schema.Profils.Add(new RepClient.Utilitaires.ExpSchema.ExpSchemaProfil { No_profil = "99", Utilisateur = "importe", Password = "x", No_magasin = "1", Work = "1", Workhourend = DateTime.Today.AddHours(23) });
                Assert.Equal(RepProtocol.BdOperationSuccessfull, admin.Q("IMPORTSCHREP", schema.ToXml()).AnswerCode);
                Assert.Equal(1L, Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM profil WHERE utilisateur = 'importe'")));

                // SERVICESTOP 3600 is announced to connected links as a PLANIFIED_CLOSE notice
                // carrying the same delay.
                Assert.Equal(RepProtocol.CommandOk, admin.Q("SERVICESTOP", "3600").AnswerCode);
                SpinWait.SpinUntil(() => { lock (admin.Notices) return admin.Notices.Contains("PLANIFIED_CLOSE 3600"); }, 5000);
                Assert.Contains("PLANIFIED_CLOSE 3600", admin.Notices);
            }
        }

        [Fact]
        public void WhoInterceptAndTheControlCommandsAnswer()
        {
            using (var admin = new Link(_Service).Admin())
            using (var other = new Link(_Service).Admin())
            using (var waiting = new Link(_Service))
            using (var soap = new Link(_Service))
            {
                // a workstation at its login screen and a program logged in by SOAP are passed over
                waiting.Q("HELLO", "3");
                waiting.Q("USER", "admin");
                soap.Q("HELLO", "3");
                soap.Q("USER", "vendeur");
                Assert.Equal(RepProtocol.CommandOk, soap.Q("SOAP", "soap_login plaintext vente").AnswerCode);
                // the list of the links goes crypted only: a DES key is agreed first, as RepStream does
                Assert.Equal(RepProtocol.EXCEPTION_RAISED, admin.Q("WHO").AnswerCode);
                // the certificate the service start loads from its zone (none is shipped here)
                using (var pem = new StreamReader(typeof(VNWDaemon).Assembly.GetManifestResourceStream("logger.Keys.logs.key")))
                    _Service.Daemon.ServiceCertificate = logger.Chiffrement.PEMUtils.LoadPEMCertificate(pem);
                byte[] key;
                using (var des = System.Security.Cryptography.DES.Create())
                    key = des.Key;
                // The DES key is encrypted with the certificate's RSA public key using PKCS#1 v1.5
                // padding (false) and sent as base64. The DESKEY query itself goes in the clear,
                // then the client switches to DES with the same key.
                var deskey = VNWPacket.BuildQuery("DESKEY", Convert.ToBase64String(((System.Security.Cryptography.RSACryptoServiceProvider)_Service.Daemon.ServiceCertificate.PublicKey.Key).Encrypt(key, false)));
                deskey.SetEncryption(VNWCrypting.ClearOnly);
                admin.Client.EndPointCaps.SetCryptingMethod(VNWCryptingMethod.Des, key);
                Assert.Equal(RepProtocol.CommandOk, new RepMessage(admin.Client.Query(null, deskey)).AnswerCode);
                var who = admin.Q("WHO");
                Assert.True(RepProtocol.CmdTerminatedOK == who.AnswerCode, who.StrErr);
                Assert.Contains(who.StringDatas, d => d.Contains("<Name>admin</Name>"));

                // a link that intercepts a table hears of its changes
                Assert.Equal(RepProtocol.GENERIC_OK, admin.Q("INTERCEPT", "ON essai").AnswerCode);
                // INTERCEPT needs ON before the table name; without it the parameters are refused.
                Assert.Equal(RepProtocol.INVALID_CMM_PARAMETERS, admin.Q("INTERCEPT", "essai").AnswerCode);
                other.Q("SQL", "INSERT INTO essai (no_essai, code) VALUES (950, 'I1')");
                SpinWait.SpinUntil(() => { lock (admin.Notices) return admin.Notices.Contains("TBL_CHANGED essai"); }, 10000);
                Assert.Contains("TBL_CHANGED essai", admin.Notices);

                // BANDWIDTHTEST receivecontrol answers with the MD5 hex hash of the bytes sent,
                // checked against the hash of "abc".
                Assert.Equal(IOLicence.Md5Hash.HexaHash(System.Text.Encoding.ASCII.GetBytes("abc")), admin.Q("BANDWIDTHTEST", "receivecontrol abc").StrErr);
                Assert.Equal(RepProtocol.OK, admin.Q("CTRLBASE").AnswerCode);
                // EXECUTENOW accepts fianetsac and answers RESOURCENOTREACHABLE for any other name
                // tried here.
                Assert.Equal(RepProtocol.OK, admin.Q("EXECUTENOW", "fianetsac").AnswerCode);
                Assert.Equal(RepProtocol.RESOURCENOTREACHABLE, admin.Q("EXECUTENOW", "autre").AnswerCode);
                // the supervising service holds the reference base: it has no parent to resync from
                Assert.Equal(500, (int)admin.Q("LOCALRESYNC", "check").AnswerCode);
            }
        }

        [Fact]
        public void AMessageWrittenToALoggedInProfileIsAnnouncedOnItsLinkAlone()
        {
            using (var admin = new Link(_Service).Admin())
            {
                var tt = new ProgressTraitment();
                var conn = _Service.Daemon.SqlPool.GetConnection(tt);
                try
                {
                    // A context on a connection taken from the pool, which the finally block
                    // always passes to Delock.
                    using (var ctx = new ContexteReplicateur(tt, _Service.Daemon.CreateEnvironment(), conn))
                    {
                        // One message goes to profile 2, which has no open link, and one to 16384,
                        // the admin logged in here.
                        new norroZo.IMail.MetierMsg("paul", "Caisse").SendToNoProfil(ctx, "2");
                        new norroZo.IMail.MetierMsg("paul", "Inventaire").SendToNoProfil(ctx, "16384");
                    }
                }
                finally { _Service.Daemon.SqlPool.Delock(conn); }
                SpinWait.SpinUntil(() => { lock (admin.Notices) return admin.Notices.Any(n => n.StartsWith("NEWMSG")); }, 10000);
                // The extra half second lets any further NEWMSG notice arrive before the test
                // checks there is only one.
                Thread.Sleep(500);
                // The notice carries the admin's count of unshown messages outside SENT and TRASH,
                // so the expected text is built from the base.
                long unread = (long)_Service.Scalar("SELECT count(*) FROM imessageprofil WHERE no_profil = 16384 AND shown = 0 AND directory NOT IN ('SENT', 'TRASH')");
                lock (admin.Notices)
                    Assert.Equal(new[] { "NEWMSG " + unread }, admin.Notices.Where(n => n.StartsWith("NEWMSG")));
            }
        }

        [Fact]
        public void CommandsRefuseSessionsWithoutLoginRightOrArgument()
        {
            using (var link = new Link(_Service))
            {
                link.Q("HELLO", "3");
                // Before login, the writing commands and USERINFOS answer UNAUTHORIZED, and KICK
                // answers CST_REP_NOTPERMISSION.
                Assert.Equal(RepProtocol.UNAUTHORIZED, link.Q("WRITEBASE", Job("R1")).AnswerCode);
                Assert.Equal(RepProtocol.UNAUTHORIZED, link.Q("SQL", "DELETE FROM essai").AnswerCode);
                Assert.Equal(RepProtocol.UNAUTHORIZED, link.Q("MajVteNF525", "<ParameCaisse />").AnswerCode);
                Assert.Equal(RepProtocol.CST_REP_NOTPERMISSION, link.Q("KICK", "1").AnswerCode);
                Assert.Equal(RepProtocol.UNAUTHORIZED, link.Q("USERINFOS").AnswerCode);
            }
            // A user logged in by SOAP, needing no seat token, holds only its profile's rights.
            using (var link = new Link(_Service))
            {
                link.Q("HELLO", "3");
                link.Q("USER", "vendeur");
                Assert.Equal(RepProtocol.CommandOk, link.Q("SOAP", "soap_login plaintext vente").AnswerCode);
                // The salesman's profile was created with empty rights, so LIVEMSG answers
                // REPNOTALLOWED.
                Assert.Equal(RepProtocol.REPNOTALLOWED, link.Q("LIVEMSG", "yes Bonjour").AnswerCode);
                Assert.Equal(RepProtocol.CST_REP_NOTPERMISSION, link.Q("KICK", "1").AnswerCode);
            }
            using (var link = new Link(_Service).Admin())
            {
                // Even with the admin's rights, malformed arguments are refused: a slot that isn't
                // a number, an unknown TOKENS mode, a type that isn't a processing task, and an
                // ENQUEUE date that isn't ticks.
                Assert.Equal(RepProtocol.CmdParamSyntaxError, link.Q("KICK", "one").AnswerCode);
                Assert.Equal(RepProtocol.CmdParamSyntaxError, link.Q("TOKENS", "some").AnswerCode);
                Assert.Equal(RepProtocol.ERR_BAD_PARAMETERS, link.Q("TRAITMENT", "System.String").AnswerCode);
                Assert.Equal(RepProtocol.ERR_BAD_PARAMETERS, link.Q("ENQUEUE", "soon <x/>").AnswerCode);
            }
        }

        [Fact]
        public void AbortStopsARunningCommand()
        {
            using (var link = new Link(_Service).Admin())
            {
                // ABORT on an id that matches no running command answers RESOURCENOTREACHABLE.
                Assert.Equal(RepProtocol.RESOURCENOTREACHABLE, link.Q("ABORT", "0-nothing").AnswerCode);
                var cancel = new ProgressTraitment();
                // The IMPORTSCHREP that deletes profiles runs on its own task with a cancellable
                // progress. Cancelling after 300 ms makes Query throw, and Wait reports it as an
                // AggregateException.
                var import = new System.Threading.Tasks.Task(() => link.Client.Query(cancel, VNWPacket.BuildQuery("IMPORTSCHREP", new ExportSchema { DelProfils = true }.ToXml())));
                import.Start();
                Thread.Sleep(300);
                cancel.UserCancel();

                Assert.Throws<AggregateException>(() => import.Wait());
                Thread.Sleep(3000);
                // Three seconds later no profile is left with a non-zero quarantaine, and the same
                // link still answers PING.
                Assert.Equal(0L, Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM profil WHERE quarantaine <> 0")));
                Assert.Equal("PONG!", link.Q("PING").StrErr);
            }
        }
    }

    /// <summary>
    /// RESTORE on a daemon of its own: the base it stages is restored at the next connection.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_RestoreCommandTests : IClassFixture<P041_CommandsTests.Service>
    {
        private readonly P041_CommandsTests.Service _Service;

        public P041_RestoreCommandTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        [Fact]
        public void RestoreHandsItsFileToRestoreBdd()
        {
            // The backup is written into the zone, where RESTORE looks for the name it is given.
            File.WriteAllText(_Service.Zone + "sauvegarde.sav", "dump");
            using (var link = new P041_CommandsTests.Link(_Service).Admin())
            {
                // An absent file and a path that leaves the zone through ../ both answer
                // REPUNKNOWNFILE, although the second names the real file.
                Assert.Equal(RepProtocol.REPUNKNOWNFILE, link.Q("RESTORE", "absente.sav").AnswerCode);
                Assert.Equal(RepProtocol.REPUNKNOWNFILE, link.Q("RESTORE", "../" + Path.GetFileName(_Service.Zone.TrimEnd(Path.DirectorySeparatorChar)) + "/sauvegarde.sav").AnswerCode);

                // A valid RESTORE answers REPOK, and the daemon then drops the link.
                Assert.Equal(RepProtocol.REPOK, link.Q("RESTORE", "sauvegarde.sav").AnswerCode);
                SpinWait.SpinUntil(() => !link.Client.Connected, 10000);
                Assert.False(link.Client.Connected);
            }
            // The staged file is named from the licence ID and the NUR 5. The test polls its
            // .properties file, treating an IOException as not ready, until it contains
            // restore-type.
            string staged = _Service.Zone + "bdd-restore-file-" + _Service.Daemon.Environment.LicenceID + "-5";
            SpinWait.SpinUntil(() => { try { return File.ReadAllText(staged + ".properties").Contains("restore-type"); } catch (IOException) { return false; } }, 10000);
            // The backup is moved rather than copied: it is gone from the zone, and its text
            // "dump" is in the staged file.
            Assert.False(File.Exists(_Service.Zone + "sauvegarde.sav"));
            Assert.Equal("dump", File.ReadAllText(staged));
            Assert.Contains("restore-type = Standard", File.ReadAllText(staged + ".properties"));
        }
    }
}
