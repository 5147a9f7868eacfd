using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using logger.Chiffrement;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using RepClient.RepMessaging;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The commands a child service sends its master, from login to the operations it pushes
    /// and reads back, sent as RepSynchro sends them to a master daemon on loopback.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_ReplicationLinkTests : IClassFixture<P041_CommandsTests.Service>
    {
        private readonly P041_CommandsTests.Service _Service;

        public P041_ReplicationLinkTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        RepMessage Q(VNWClient client, string command, string data = "")
        {
            return new RepMessage(client.Query(null, VNWPacket.BuildQuery(command, data)));
        }

        [Fact]
        public void AChildServiceLogsInAndExchangesOperations()
        {
            // The child is the service of NUR 7 that the master's rep_replicateur knows by its
            // address and its certificate.
            X509Certificate2 certificate;
            using (var pem = new StreamReader(typeof(VNWDaemon).Assembly.GetManifestResourceStream("logger.Keys.logs.key")))
                certificate = PEMUtils.LoadPEMCertificate(pem);
            string pemCertificate = Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
            _Service.Scalar("INSERT INTO rep_replicateur (no_rep_replicateur, url, port, no_replicateur_maitre, pem_certificate) VALUES (32773, 'child.test', 7000, 16389, '" + pemCertificate + "')");
            // The master takes its new child in (and drops the links of children it does not
            // know) before the child logs in.
            Assert.True(SpinWait.SpinUntil(() => _Service.Daemon.HaveChild, 30000));
            var login = new InterRepLoginParams { HostName = "child.test", Port = 7000, NUR = 7, LicenceSign = _Service.Daemon.Environment.LicenceID, LicenceMD5 = _Service.Daemon.Licence.LicenceMD5, Certificat = pemCertificate };

            var client = new VNWClient();
            client.Open(new OpenConfig(VNWURL.FromString("null://127.0.0.1:" + _Service.Port)));
            try
            {
                Q(client, "HELLO", "3");
                Assert.Equal(RepProtocol.UNAUTHORIZED, Q(client, "ADDJOB", "<RepJob/>").AnswerCode);
                login.NUR = 5;
                Assert.Equal(RepProtocol.ServiceRefused, Q(client, "REPLOGIN", login.ToXml()).AnswerCode);
                login.NUR = 7;
                var challenge = Q(client, "REPLOGIN", login.ToXml());
                Assert.Equal(RepProtocol.OkReadyForCmds, challenge.AnswerCode);
                Assert.Equal(RepProtocol.CmdAuthError, Q(client, "REPPASS", "wrong").AnswerCode);
                challenge = Q(client, "REPLOGIN", login.ToXml());
                var pass = Q(client, "REPPASS", VNWAuthChallengeResponse.ResolveChallenge((RSACryptoServiceProvider)certificate.PrivateKey, challenge.StringDatas[1]));
                Assert.Equal(RepProtocol.CommandOk, pass.AnswerCode);
                Assert.Contains("NUR: 5", pass.StringDatas);
                Assert.Equal(1, _Service.Daemon.NbConnexionsREP);

                Assert.Equal(RepProtocol.OK, Q(client, "PUBLISHREPMAP", "").AnswerCode);
                Assert.Equal(RepProtocol.ACK_CMD, Q(client, "ACKRESYNC", "syncing").AnswerCode);

                // An operation made by the child: applied once, known the second time.
                var job = new RepJob(new InstructionInsert("essai", new Field("no_essai", "114695"), new Field("code", "C7"))) { Id = (9UL << 14) | 7, NUR = 7 };
                Assert.Equal(RepProtocol.OK, Q(client, "ADDJOB", job.ToXml()).AnswerCode);
                Assert.Equal(RepProtocol.OP_ALREADY_EXIST, Q(client, "ADDJOB", job.ToXml()).AnswerCode);
                var present = new PriorityOPID(job.Priority, job.Id);
                var missing = new PriorityOPID(job.Priority, (10UL << 14) | 7);
                Assert.Equal(" " + missing.OpId, Q(client, "CHKJOBS", "chk " + present + " " + missing).StrErr);
                Assert.Contains("C7", Q(client, "RETRJOB", job.Id.ToString()).StrErr);

                // Rows the replication does not carry are copied on request, one JSON row a line.
                var copy = Q(client, "COPY", "essai essai.code = 'C7'");
                Assert.Equal("1", copy.StrErr);
                Assert.Contains("\"no_essai\":114695", copy.StringDatas[0]);
                Assert.Equal(RepProtocol.CmdParamSyntaxError, Q(client, "COPY", "essai;drop true").AnswerCode);

                Assert.Equal(RepProtocol.OK, Q(client, "SIGNAL", "TEST FrontOffice").AnswerCode);
            }
            finally
            {
                client.Close();
            }
            SpinWait.SpinUntil(() => _Service.Daemon.NbConnexionsREP == 0, 5000);
            Assert.Equal(0, _Service.Daemon.NbConnexionsREP);
        }
    }

    /// <summary>
    /// The base download on a master of its own, so that the child's links leave no trace on the other tests.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_ChildReplicationTests : IClassFixture<P041_CommandsTests.Service>
    {
        private readonly P041_CommandsTests.Service _Service;

        public P041_ChildReplicationTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        /// <summary>
        /// A child daemon (NUR 9) on its own base, its parent the master on loopback; its
        /// replication thread logs in and carries the operations both ways.
        /// </summary>
        [Fact]
        public void AChildDaemonReplicatesWithItsMaster()
        {
            X509Certificate2 certificate;
            using (var pem = new StreamReader(typeof(VNWDaemon).Assembly.GetManifestResourceStream("logger.Keys.logs.key")))
                certificate = PEMUtils.LoadPEMCertificate(pem);
            string db = "repdaemon_child_" + Guid.NewGuid().ToString("N");
            string zone = Path.Combine(Path.GetTempPath(), "child-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            string[] sql = P041_CommandsTests.Service.Resource(typeof(P041_CommandsTests).Assembly, "P041_Commands.sql").Split(new[] { "-- @@" }, StringSplitOptions.None);
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _Service.Scalar("INSERT INTO rep_replicateur (no_rep_replicateur, url, port, no_replicateur_maitre, no_magasin, pem_certificate) VALUES (16393, '127.0.0.1', " + port + ", 16389, 1, '" + Convert.ToBase64String(certificate.Export(X509ContentType.Cert)) + "')");
            P041_CommandsTests.Service.Execute("postgres", "CREATE DATABASE " + db);
            RepDaemon child = null;
            try
            {
                P041_CommandsTests.Service.Execute(db, P041_CommandsTests.Service.Resource(typeof(RepGestionSQL.SqlConnectionsPool).Assembly, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql"));
                P041_CommandsTests.Service.Execute(db, "INSERT INTO internaldatas (data_name, data_value) VALUES ('BDDNUR', '9'), ('TagBoot', 'base-test'); INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (1, 1, 'Boutique');"
                    + "INSERT INTO profil (no_profil, utilisateur, password, no_magasin) VALUES (16384, 'admin', 'secret', 1);" + P041_CommandsTests.Service.BootRows
                    + "INSERT INTO rep_replicateur (no_rep_replicateur, url, port, no_replicateur_maitre, no_magasin) VALUES (16389, '127.0.0.1', " + _Service.Port + ", NULL, 1), (16393, '127.0.0.1', " + port + ", 16389, 1)");
                Directory.CreateDirectory(zone);
                var config = new RepClient.RepConfig { Active = true, HostName = "127.0.0.1", ListenAddress = "127.0.0.1", ListenPort = (ushort)port, ZonePath = zone, LicencePath = zone, IsMasterRep = false, MasterAddresses = "127.0.0.1:" + _Service.Port, SQLServerURL = P041_CommandsTests.Service.Url(db), SQLServerROURL = P041_CommandsTests.Service.Url(db) };
                config.RemoteConfiguration.NoMagasin = "1";
                new RepClient.RepConfigsCollection { RepServices = { config } }.SaveToHumanXmlFile(zone + "repdconf.xml");
                child = new RepDaemon(zone + "repdconf.xml", config);
                child.SqlPool.DbURL = config.SQLServerURL;
                Assert.True(child.Start());
                // what a loaded licence and the service start leave: keeper of NUR 9, installed,
                // its certificate; then the first connection boots the base
                typeof(RepGestionBase.ReplicationDaemon).GetField("_environment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(child, new IOLicence.IOLicenceKeeper(child.Licence, 9));
                typeof(RepGestionBase.ReplicationDaemon).GetField("_Installed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(child, true);
                child.LicenceAuthorized = true;
                child.ServiceCertificate = certificate;
                child.InitPersistentData();
                var tt = new TemplateObjet.ProgressTraitment();
                child.SqlPool.CloseConnections(tt);
                var booted = child.SqlPool.GetConnection(tt);
                // the rows its own boot wrote stay here, as on a child whose base came from its master
                P041_CommandsTests.Service.Execute(db, sql[0] + sql[1] + "DELETE FROM operations;");
                child.SqlPool.ReloadSchema(booted);
                child.SqlPool.Delock(booted);

                // the master's certificate, as its start loads it from its zone; the child accepts
                // its parent's certificate on first sight
                _Service.Daemon.ServiceCertificate = certificate;
                child.AutoAcceptCertificateValidating = true;
                child.Synchronoton.AssureStarted(child.CoreTraitment);
                Assert.True(SpinWait.SpinUntil(() => child.Synchronoton.Connected, 30000), child.Synchronoton.LastConnectError);

                // written on the child, applied on the master
                using (var ctx = child.CreateContext(tt))
                    new Operation(new RepJob(new InsInsertMagic("essai", new Field("code", "E9")))).TraitementOperation(ctx);
                Assert.True(SpinWait.SpinUntil(() => Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM essai WHERE code = 'E9'")) == 1, 30000));
                // written on the master, applied on the child
                using (var ctx = _Service.Daemon.CreateContext(tt))
                    new Operation(new RepJob(new InsInsertMagic("essai", new Field("code", "M5")))).TraitementOperation(ctx);
                Assert.True(SpinWait.SpinUntil(() => Convert.ToInt64(P041_CommandsTests.Service.Execute(db, "SELECT count(*) FROM essai WHERE code = 'M5'")) == 1, 30000));
            }
            finally
            {
                child?.Stop();
                P041_CommandsTests.Service.Execute("postgres", "DROP DATABASE " + db + " WITH (FORCE)");
                if (Directory.Exists(zone))
                    Directory.Delete(zone, true);
            }
        }
    }
}
