using System;
using System.IO;
using System.Reflection;
using System.Text;
using LoadResources;
using ManagedReports.Cron;
using ManagedReports.Params;
using NetworkLayer.Utilitaires;
using norroZo.Utilitaire;
using norteRo.Metier.BaseSetup;
using Npgsql;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The cron task «Générer une analyse» (TachesCron.MReport): it computes a stored analysis and
    /// mails it to profiles as an internal message.
    /// </summary>
    [Collection("RepMetier")]
    public class P041_MReportTests : IDisposable
    {
        readonly string _Name = "repdaemon_mreport_" + Guid.NewGuid().ToString("N");
        readonly ReplicationDaemon _Daemon;

        /// <summary>
        /// A base made from baseSOS.sql and P041_Reports.sql with the sales of two stores,
        /// and a service of NUR 5 over it.
        /// </summary>
        public P041_MReportTests()
        {
            Execute("postgres", "CREATE DATABASE " + _Name);
            Execute(_Name, Resource("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql", typeof(SqlConnectionsPool).Assembly));
            Execute(_Name, Resource("P041_Reports.sql", typeof(P041_MReportTests).Assembly));
            Execute(_Name, "INSERT INTO entvte (no_entvte, no_magasin) VALUES (16389, 1001), (32773, 1002); INSERT INTO ligvte (no_ligvte, no_entvte) VALUES (16389, 16389), (32773, 16389), (49157, 32773)");
            _Daemon = new ReplicationDaemon(null);
            _Daemon.SqlPool.DbURL = Url(_Name);
            // As RepDaemon sizes its pool (the report reads definitions on a second connection).
            _Daemon.SqlPool.MaxConcurrentConnect = _Daemon.Config.RemoteConfiguration.MaxSqlConnections;
            _Daemon.Start();
            RepMetier.Comportement.SchemaPool = _Daemon.SqlPool;
        }

        ContexteReplicateur Context()
        {
            return new ContexteReplicateur(_Daemon.CreateTraitment(LString.From("test")), new RepEnvironment(_Daemon) { NUR = 5 });
        }

        CronTache Task(string noEdition)
        {
            var task = CronTache.CreateFromOperation("RepDaemon|RepDaemon.TachesCron.MReport");
            task.Libelle = "Ventes";
            var args = new CronArgsMReport { NoEdition = noEdition, ExportPDF = false, ExportCSV = true };
            args.MsgOut.Subject = "Ventes du jour";
            args.MsgOut.Destinataires.Add("3001");
            args.MsgOut.AttachmentName = "ventes";
            task.Config = args.ToXml();
            return task;
        }

        [Fact]
        public void AnalysisIsMailedAsCsv()
        {
            using (var ctx = Context())
                MetierDefinitions.Import(ctx, new EMEdition
                {
                    EditionUID = "{ventes-magasin}",
                    Title = "Tickets par magasin",
                    Levels = 1,
                    Select = "e.no_magasin AS \"Magasin\", count(*) AS \"Tickets\"",
                    From = "FROM ligvte AS l JOIN entvte AS e USING (no_entvte)",
                    GroupBy = "e.no_magasin",
                    OrderBy = "e.no_magasin",
                });
            using (var ctx = Context())
                Assert.Equal("", Task(Execute(_Name, "SELECT no_definitions FROM definitions").ToString()).Run(ctx, "test"));

            Assert.Equal("Ventes du jour|3001|ventes.csv", Execute(_Name, "SELECT m.subject || '|' || p.no_profil || '|' || j.name FROM imessage AS m JOIN imessageprofil AS p USING (no_imessage) JOIN piece_jointe_imessage USING (no_imessage) JOIN piece_jointe AS j USING (no_piece_jointe)"));
            string csv = Encoding.UTF8.GetString(Convert.FromBase64String((string)Execute(_Name, "SELECT string_agg(data, '' ORDER BY ordre) FROM piece_jointe_data")));
            Assert.Equal("agasinTickets\n0012\n0021\n", csv.Replace("\r\n", "\n").TrimStart('\uFEFF'));
        }

        [Fact]
        public void MissingAnalysisFailsTheTaskAndSendsNothing()
        {
            using (var ctx = Context())
                Assert.Contains("n'a pas été trouvé", Task("404").Run(ctx, "test"));
            Assert.Equal(0L, Execute(_Name, "SELECT count(*) FROM imessage"));
        }

        /// <summary>
        /// The boot's auto-update (AutoUpdateDefinitions, on a master whose build changed) stores
        /// the built-in report elements once: an unchanged build writes nothing.
        /// </summary>
        [Fact]
        public void BuiltInReportElementsAreStoredOnce()
        {
            var checkReports = typeof(RepDaemon).Assembly.GetType("RepDaemon.Utilitaires.MiseAJour.AutoUpdateDefinitions").GetMethod("CheckReports", BindingFlags.NonPublic | BindingFlags.Static);
            using (var ctx = Context())
                checkReports.Invoke(null, new object[] { ctx });
            Assert.Equal(100L, Execute(_Name, "SELECT count(*) FROM definitions WHERE category = 16 AND uid LIKE '{propriete-%'"));

            using (var ctx = Context())
                checkReports.Invoke(null, new object[] { ctx });
            Assert.Equal(100L, Execute(_Name, "SELECT count(*) FROM operations"));
        }

        static string Resource(string name, Assembly assembly)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }

        static VNWURL Url(string database)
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

        static object Execute(string database, string sql)
        {
            using (var conn = StringSQL.CreateConnection(Url(database)))
            {
                conn.Open();
                using (var command = new NpgsqlCommand(sql, conn))
                    return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            _Daemon.Stop();
            Execute("postgres", "DROP DATABASE " + _Name + " WITH (FORCE)");
        }
    }
}
