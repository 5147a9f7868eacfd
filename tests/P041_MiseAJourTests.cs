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
using NetworkLayer.Utilitaires;
using Npgsql;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Database boot and schema upgrade: the daemon's first pool connection over a base made
    /// from the shipped baseSOS.sql runs every upgrade step, then the views, grants, indexes and
    /// scheduled tasks; ConversionTable.ConversionBase is then called again as the boot calls it.
    /// </summary>
    public class P041_MiseAJourTests : IClassFixture<P041_MiseAJourTests.BootedBase>
    {
        /// <summary>
        /// A base of its own holding what baseSOS.sql makes, the first rows of an installed base
        /// and the row of the service (a master),
        /// booted by a daemon in the state a loaded licence leaves it in (the licence check
        /// refuses here). The upgrade steps that run in the background are waited for.
        /// </summary>
        public class BootedBase : IDisposable
        {
            public readonly string DbName = "repdaemon_maj_" + Guid.NewGuid().ToString("N");
            public readonly string Zone = Path.Combine(Path.GetTempPath(), "maj-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            public readonly RepDaemon Daemon;

            public BootedBase() : this("")
            {
            }

            /// <summary>A base that also holds these rows of the baseSOS.sql tables when it boots.</summary>
            internal BootedBase(string Rows)
            {
                int port = FreePort();
                Execute("postgres", "CREATE DATABASE " + DbName);
                using (var reader = new StreamReader(typeof(SqlConnectionsPool).Assembly.GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql")))
                    Execute(DbName, reader.ReadToEnd());
                // The rows an installed base holds and the steps take for granted, the
                // administrator, and the row of the service.
                Execute(DbName, P041_CommandsTests.Service.BootRows + "INSERT INTO profil (no_profil, utilisateur) VALUES (16384, 'admin');"
                    + "INSERT INTO rep_replicateur (no_rep_replicateur, url, port) VALUES (16389, '127.0.0.1', " + port + ");" + Rows);

                Daemon = StartDaemon(DbName, Zone, port);
                var tt = new ProgressTraitment();
                Daemon.SqlPool.Delock(Daemon.SqlPool.GetConnection(tt));
                WaitDelayedSteps();
            }

            public static int FreePort()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            /// <summary>
            /// A master daemon over the base, in the state a loaded licence leaves it in; its first
            /// pool connection boots the base.
            /// </summary>
            public static RepDaemon StartDaemon(string DbName, string Zone, int port)
            {
                Directory.CreateDirectory(Zone);
                var config = new RepConfig { Active = true, HostName = "127.0.0.1", ListenAddress = "127.0.0.1", ListenPort = (ushort)port, ZonePath = Zone, LicencePath = Zone, IsMasterRep = true, SQLServerURL = Url(DbName), SQLServerROURL = Url(DbName) };
                new RepConfigsCollection { RepServices = { config } }.SaveToHumanXmlFile(Zone + "repdconf.xml");
                var daemon = new RepDaemon(Zone + "repdconf.xml", config);
                daemon.SqlPool.DbURL = Url(DbName);
                Assert.True(daemon.Start());
                typeof(ReplicationDaemon).GetField("_environment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(daemon, new IOLicenceKeeper(daemon.Licence, 5));
                typeof(ReplicationDaemon).GetField("_Installed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(daemon, true);
                daemon.LicenceAuthorized = true;
                daemon.InitPersistentData();
                daemon.SqlPool.CloseConnections(new ProgressTraitment());
                return daemon;
            }

            /// <summary>Waits for the thread of the steps put off to after the start.</summary>
            public void WaitDelayedSteps()
            {
                var thread = (Thread)typeof(ConversionTable).GetField("traidDelayed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                thread?.Join();
            }

            /// <summary>Runs the upgrade as the boot does, on a connection of the pool.</summary>
            public bool Convert()
            {
                var tt = new ProgressTraitment();
                DbConnection conn = Daemon.SqlPool.GetConnection(tt);
                try
                {
                    return ConversionTable.ConversionBase(Daemon, tt, conn);
                }
                finally
                {
                    Daemon.SqlPool.Delock(conn);
                    WaitDelayedSteps();
                }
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

            /// <summary>A pool of its own on the booted base, for the tests of a part's classes.</summary>
            public SqlConnectionsPool CreatePool(int maxConnections = 1)
            {
                return new SqlConnectionsPool { DbURL = Url(DbName), MaxConcurrentConnect = maxConnections };
            }

            /// <summary>Version recorded for each table</summary>
            public Dictionary<string, decimal> Versions()
            {
                var versions = new Dictionary<string, decimal>();
                using (var conn = StringSQL.CreateConnection(Url(DbName)))
                {
                    conn.Open();
                    using (var command = new NpgsqlCommand("SELECT nomtable, version FROM tableversion", conn))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            versions.Add(reader.GetString(0), reader.GetDecimal(1));
                }
                return versions;
            }

            public void Dispose()
            {
                Daemon.Stop();
                NpgsqlConnection.ClearAllPools();
                Execute("postgres", "DROP DATABASE IF EXISTS " + DbName + " WITH (FORCE)");
                Directory.Delete(Zone, true);
            }
        }

        [Fact]
        public void StoredVersionsWrittenAsWholeNumbersAreReadBack()
        {
            // Version_12_01 (12.014) reads a stored version of 10000 or more as thousandths and
            // one below as hundredths: 13015 is 13.015, 1302 is 13.02.
            _Base.Scalar("INSERT INTO tableversion (nomtable, version) VALUES ('stored_in_thousandths', 13015), ('stored_in_hundredths', 1302); UPDATE tableversion SET version = 12.0 WHERE nomtable = 'version'");
            try
            {
                Assert.True(_Base.Convert());
                Dictionary<string, decimal> versions = _Base.Versions();
                Assert.Equal(13.015m, versions["stored_in_thousandths"]);
                Assert.Equal(13.02m, versions["stored_in_hundredths"]);
                Assert.Equal(12.014m, versions["version"]);
            }
            finally
            {
                _Base.Scalar("DELETE FROM tableversion WHERE nomtable IN ('stored_in_thousandths', 'stored_in_hundredths')");
            }
        }

        private readonly BootedBase _Base;

        public P041_MiseAJourTests(BootedBase Base)
        {
            _Base = Base;
        }

        /// <summary>
        /// Last version of each table, as the upgrade steps of the start declare them (the steps put
        /// off to after the start may stay behind: some wait until the base is old enough).
        /// </summary>
        private static Dictionary<string, decimal> LastVersions()
        {
            PropertyInfo table = typeof(ConversionTable).GetProperty("Table", BindingFlags.NonPublic | BindingFlags.Instance);
            PropertyInfo version = typeof(ConversionTable).GetProperty("Version", BindingFlags.NonPublic | BindingFlags.Instance);
            return typeof(ConversionTable).Assembly.GetTypes()
                .Where(t => t.FullName.StartsWith("RepDaemon.Utilitaires.MiseAJour.Formats.") && typeof(ConversionTable).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (ConversionTable)Activator.CreateInstance(t, true))
                .Where(s => !s.DoDelayed())
                .GroupBy(s => ((string)table.GetValue(s)).ToLower())
                .ToDictionary(g => g.Key, g => g.Max(s => (decimal)version.GetValue(s)));
        }

        /// <summary>Lines of a journal file that the service may still be writing.</summary>
        private static IEnumerable<string> ReadLines(string file)
        {
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split('\n');
        }

        [Fact]
        public void Boot_TakesTheBaseToTheLastVersion_ThenRunsOnlyWhatIsBehind()
        {
            // The boot has run every step: each table is recorded at its last version, and the two
            // maintenance tasks of the service are scheduled.
            Dictionary<string, decimal> expected = LastVersions();
            Dictionary<string, decimal> recorded = _Base.Versions();
            Assert.Empty(expected.Where(kv => !recorded.ContainsKey(kv.Key) || recorded[kv.Key] < kv.Value).Select(kv => kv.Key));
            Assert.Equal(2L, _Base.Scalar("SELECT count(*) FROM crontab WHERE no_rep_replicateur = 16389 AND operation IN ('RepDaemon|RepDaemon.TachesCron.RepostOperations', 'RepDaemon|RepDaemon.TachesCron.BDDMaintenance')"));
            // Its journal has no error but the refusal of the connection tried before the
            // licensed state was set.
            Assert.Empty(Directory.GetFiles(_Base.Zone + "logs", "*.log", SearchOption.AllDirectories).SelectMany(ReadLines)
                .Where(l => l.Contains("\tERR\t") && !l.Contains("le service n'est pas licencié")));

            // A second run does nothing.
            Assert.False(_Base.Convert());
            Assert.Equal(recorded, _Base.Versions());

            // detcde's last step (DetCde_1_1, 1.1) adds detcde.qtegratuite; regech's (RegEch_2_0)
            // adds regech.quarantaine. Both columns go, only detcde is put back one step: just
            // that step runs.
            _Base.Scalar("ALTER TABLE detcde DROP COLUMN qtegratuite; ALTER TABLE regech DROP COLUMN quarantaine; UPDATE tableversion SET version = 1.0 WHERE nomtable = 'detcde'");
            Assert.True(_Base.Convert());
            Assert.Equal(recorded, _Base.Versions());
            Assert.Equal(1L, _Base.Scalar("SELECT count(*) FROM information_schema.columns WHERE table_name = 'detcde' AND column_name = 'qtegratuite'"));
            Assert.Equal(0L, _Base.Scalar("SELECT count(*) FROM information_schema.columns WHERE table_name = 'regech' AND column_name = 'quarantaine'"));
        }

        [Fact]
        public void FailingStep_StopsTheUpgradeAndKeepsItsVersion()
        {
            // operations as it was at 2.0204 (before typeop and erreur). Operations_2_03 (2.0304,
            // the first step to run: operations goes first) runs its script in a transaction;
            // without the column oa it fails, the upgrade throws and operations stays at 2.0204.
            _Base.Scalar("ALTER TABLE operations DROP COLUMN typeop, DROP COLUMN erreur; ALTER TABLE operations RENAME COLUMN oa TO oa_old; UPDATE tableversion SET version = 2.0204 WHERE nomtable = 'operations'");
            Assert.ThrowsAny<Exception>(() => _Base.Convert());
            Assert.Equal(2.0204m, _Base.Versions()["operations"]);

            // Put back, the base goes up to the current version.
            _Base.Scalar("ALTER TABLE operations RENAME COLUMN oa_old TO oa");
            Assert.True(_Base.Convert());
            Assert.Equal(2.0401m, _Base.Versions()["operations"]);
            Assert.Equal(2L, _Base.Scalar("SELECT count(*) FROM information_schema.columns WHERE table_name = 'operations' AND column_name IN ('typeop', 'erreur')"));
        }

        [Fact]
        public void EmptyBase_GetsTheSystemTablesAndWaitsForADownload()
        {
            string db = "repdaemon_sos_" + Guid.NewGuid().ToString("N");
            string zone = Path.Combine(Path.GetTempPath(), "sos-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            BootedBase.Execute("postgres", "CREATE DATABASE " + db);
            RepDaemon daemon = BootedBase.StartDaemon(db, zone, BootedBase.FreePort());
            try
            {
                // The boot makes the base from baseSOS.sql, marks it to be downloaded and refuses it.
                Assert.ThrowsAny<Exception>(() => daemon.SqlPool.GetConnection(new ProgressTraitment()));
                Assert.Equal("need-download", BootedBase.Execute(db, "SELECT data_value FROM internaldatas WHERE data_name = 'TagBoot'"));
                Assert.Equal(2.0401m, BootedBase.Execute(db, "SELECT version FROM tableversion WHERE nomtable = 'operations'"));
            }
            finally
            {
                daemon.Stop();
                NpgsqlConnection.ClearAllPools();
                BootedBase.Execute("postgres", "DROP DATABASE IF EXISTS " + db + " WITH (FORCE)");
                Directory.Delete(zone, true);
            }
        }

        [Fact]
        public void OperationsStepGoesOnWhenDateInsertIsThereAlready()
        {
            // operations_1_8 (1.0808) only adds date_insert to a base at 1.0801 or above, in its
            // transaction; the column is there already, and the step and the ones after it run.
            // The base is put back as it was then: with the old keys that Operations_2_02 drops,
            // without the typeop that Operations_2_04 adds.
            _Base.Scalar("ALTER TABLE operations ADD COLUMN numoperation_date DATE, ADD COLUMN numoperation_time TIME, ADD COLUMN numoperation_id INTEGER, ADD COLUMN numoperation_cpt INTEGER, DROP COLUMN typeop;"
                + "UPDATE tableversion SET version = 1.0801 WHERE nomtable = 'operations'");
            Assert.True(_Base.Convert());
            Assert.Equal(2.0401m, _Base.Versions()["operations"]);
        }

        [Fact]
        public void TaxRateStepKeepsOneOfThreeRatesOfADateAndMakesItsIndex()
        {
            // tauxtaxe_7_02 (7.02) deletes the rates that repeat a tax and a date, then makes the
            // unique index of the two. Put back before it, with three rates of one tax on a date.
            _Base.Scalar("DROP INDEX IF EXISTS k_taux_date; INSERT INTO taxe (no_taxe) VALUES (9001); INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, date, taux) VALUES (900001, 9001, '2024-01-01', 0.2), (900002, 9001, '2024-01-01', 0.2), (900003, 9001, '2024-01-01', 0.2);"
                + "UPDATE tableversion SET version = 7.01 WHERE nomtable = 'tauxtaxe'");
            Assert.True(_Base.Convert());
            Assert.Equal(1L, _Base.Scalar("SELECT count(*) FROM tauxtaxe WHERE no_taxe = 9001"));
            Assert.Equal(1L, _Base.Scalar("SELECT count(*) FROM pg_indexes WHERE indexname = 'k_taux_date'"));
        }

        [Fact]
        public void MovementDateStepGivesTheLastDateOfEachDetailItsQuantity()
        {
            // MvtDetDate_4_08_1 (4.0810) copies the qt_a of each movement detail onto its latest
            // dated row. Put back before it, with two details, one of them on two dates.
            _Base.Scalar("INSERT INTO mvtent (no_mvtent) VALUES (900031); INSERT INTO mvtmagasin (no_mvtmagasin, no_mvtent, no_magasin) VALUES (900032, 900031, 16384); INSERT INTO mvtlig (no_mvtlig, no_mvtmagasin) VALUES (900033, 900032);"
                + "INSERT INTO mvtdet (no_mvtdet, no_mvtlig, qt_a) VALUES (900011, 900033, 4), (900012, 900033, 7);"
                + "INSERT INTO mvtdetdate (no_mvtdetdate, no_mvtdet, datevaleur) VALUES (900021, 900011, '2024-01-01'), (900022, 900011, '2024-02-01'), (900023, 900012, '2024-01-15');"
                + "UPDATE tableversion SET version = 4.08 WHERE nomtable = 'mvtdetdate'");
            Assert.True(_Base.Convert());
            Assert.Equal("0,4,7", _Base.Scalar("SELECT string_agg(qt_a::text, ',' ORDER BY no_mvtdetdate) FROM mvtdetdate WHERE no_mvtdetdate IN (900021, 900022, 900023)"));
        }

        [Fact]
        public void CountryStepGivesTheOverseasDepartmentsTheirMobilePrefixes()
        {
            // pays_6_00 (6.02) makes Martinique and the other overseas departments, with their ISO
            // codes and phone prefixes, the mobile ones too. Put back before it, it runs again, its
            // business objects on the schema of this base (another test may start a service).
            RepMetier.Comportement.SchemaPool = _Base.Daemon.SqlPool;
            _Base.Scalar("UPDATE pays SET mobile_prefix = ''; UPDATE tableversion SET version = 6.01 WHERE nomtable = 'pays'");
            Assert.True(_Base.Convert());
            Assert.Equal("06,07", _Base.Scalar("SELECT mobile_prefix FROM pays WHERE iso_3166a2 = 'mq'"));
        }

        [Fact]
        public void SaleLineStepFollowsTheModelCriterionSetOrTakenOffALine()
        {
            // DetVte_1_0 (1.00005) makes the trigger that gives a sale line the subfamily of its
            // criterion's model; a line written without a criterion gets one later, then loses it.
            _Base.Scalar("INSERT INTO sous_famille (no_sous_famille) VALUES (900062); INSERT INTO modele (no_modele, no_sous_famille) VALUES (900061, 900062); INSERT INTO critmod (no_critmod, no_modele) VALUES (900063, 900061);"
                + "INSERT INTO entvte (no_entvte) VALUES (900065); INSERT INTO ligvte (no_ligvte, no_entvte) VALUES (900066, 900065); INSERT INTO detvte (no_detvte, no_ligvte, qt_vte) VALUES (900064, 900066, 1);"
                + "UPDATE detvte SET no_critmod = 900063 WHERE no_detvte = 900064");
            Assert.Equal(900062L, _Base.Scalar("SELECT no_sous_famille FROM detvte WHERE no_detvte = 900064"));
            _Base.Scalar("UPDATE detvte SET no_critmod = NULL WHERE no_detvte = 900064");
            Assert.Equal(DBNull.Value, _Base.Scalar("SELECT no_sous_famille FROM detvte WHERE no_detvte = 900064"));
        }

        [Fact]
        public void PriceStepGivesFiveOfSixPriceListsAColumnAndBootsTheBase()
        {
            // Article_3_03 (3.03) moves the prices of the default list (16384) into pva and those
            // of the other lists into pvb to pvf. A base made with an article priced in the
            // default list and six others boots; the five columns get prices.
            string rows = "INSERT INTO article (no_article, no_critmod) VALUES (900041, 16384);"
                + "INSERT INTO tarification (no_tarification, libelle) SELECT 16384 + n, 'tarif ' || n FROM generate_series(0, 6) AS n;"
                + "INSERT INTO prix_tarification (no_prix_tarification, no_tarification, no_article, pv) SELECT 900050 + n, 16384 + n, 900041, 10 * (n + 1) FROM generate_series(0, 6) AS n;";
            using (var priced = new BootedBase(rows))
            {
                Assert.Equal(14.004m, priced.Versions()["article"]);
                Assert.Equal("10.0000 true", priced.Scalar("SELECT pva || ' ' || (pvb > 0 AND pvc > 0 AND pvd > 0 AND pve > 0 AND pvf > 0) FROM article WHERE no_article = 900041"));
            }
        }

        [Fact]
        public void CountryStepChecksGermanNumbersWrittenWithTheirLeadingZero()
        {
            // pays_6_07 (6.0804) writes the patterns numbers are checked with, the other and fax
            // ones (regexatel1, regexafax) among them. Put back before it, with Germany.
            RepMetier.Comportement.SchemaPool = _Base.Daemon.SqlPool;
            _Base.Scalar("INSERT INTO pays (no_pays, pays, iso_3166a2) VALUES (81920, 'allemagne', 'de'); UPDATE tableversion SET version = 6.08 WHERE nomtable = 'pays'");
            try
            {
                Assert.True(_Base.Convert());
                Assert.Matches((string)_Base.Scalar("SELECT regexatel1 FROM pays WHERE no_pays = 81920"), "030123456789");
                Assert.DoesNotMatch((string)_Base.Scalar("SELECT regexafax FROM pays WHERE no_pays = 81920"), "+4930123456789 poste 12");
            }
            finally
            {
                _Base.Scalar("DELETE FROM pays WHERE no_pays = 81920");
            }
        }

        [Fact]
        public void CountryFormatStepGivesTheOverseasDepartmentsTheirLandlineAndMobileFormats()
        {
            // pays_8_06 (9.008) gives Martinique and the other overseas departments the formats of
            // France, landline (formattel) and mobile (formattelmobile); pays_9_00 then makes the
            // landline pattern (regextel2) from the first. Put back before it.
            RepMetier.Comportement.SchemaPool = _Base.Daemon.SqlPool;
            _Base.Scalar("UPDATE pays SET formattel = NULL, formattelmobile = NULL, regextel1 = NULL, regextel2 = NULL; UPDATE tableversion SET version = 9.0 WHERE nomtable = 'pays'");
            Assert.True(_Base.Convert());
            Assert.Equal("+33 C CC CC CC CC|+33 [6|7] CC CC CC CC", _Base.Scalar("SELECT formattel || '|' || formattelmobile FROM pays WHERE iso_3166a2 = 'mq'"));
            Assert.Matches((string)_Base.Scalar("SELECT regextel2 FROM pays WHERE iso_3166a2 = 'mq'"), "0596123456");
        }
    }
}
