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
    /// The commands a child service sends its master (J6), from login to the operations it pushes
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
}
