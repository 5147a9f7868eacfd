/*
 * Starts the service the way its host does and checks what clients see. WriteConfig writes a
 * repdconf.xml into a fresh temporary folder, with an inactive entry and an active master entry on
 * a loopback port. The service is built from that file by the factory and bracketed by Start and
 * Stop. The second class shares one running service across all its tests through an xUnit class
 * fixture, built before the first test and stopped in its Dispose. Those tests talk to the service
 * over the binary protocol and the REST API on the same port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IDaemon;
using IOLicence;
using LoadResources;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using RepClient.RepMessaging;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The service as the host (036_AlleTra) starts it: a repdconf.xml in a folder of its own, the
    /// daemon built by ServiceCreateRepDaemon, Start, Stop. No licence can be loaded here, so it
    /// runs unlicensed.
    /// </summary>
    public class P041_DaemonStartTests
    {
        /// <summary>
        /// A configuration file with one active service listening on 127.0.0.1 (a free port), its
        /// zone and licence folders under a new temporary folder, its base on the PostgreSQL named
        /// by PGHOST/PGPORT/PGUSER (never reached without a licence).
        /// </summary>
        public static string WriteConfig(out string root, out int port)
        {
            // The GUID gives each call its own folder, so zone, logs and tmp are never shared
            // between tests.
            root = Path.Combine(Path.GetTempPath(), "p041-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the service can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string zone = Path.Combine(root, "zone") + Path.DirectorySeparatorChar;
            string file = Path.Combine(root, "repdconf.xml");
            File.WriteAllText(file, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<RepConfigsCollection>
  <RepServices>
    <RepConfig>
      <ServiceId>1</ServiceId>
      <Active>false</Active>
    </RepConfig>
    <RepConfig>
      <ServiceId>2</ServiceId>
      <Active>true</Active>
      <IsMasterRep>true</IsMasterRep>
      <HostName>localhost</HostName>
      <ListenAddress>127.0.0.1</ListenAddress>
      <ListenPort>{port}</ListenPort>
      <ZonePath>{zone}</ZonePath>
      <LicencePath>{zone}</LicencePath>
      <TmpExePath>{Path.Combine(root, "tmp")}{Path.DirectorySeparatorChar}</TmpExePath>
      <SQLServerURL>postgres://{Environment.GetEnvironmentVariable("PGUSER") ?? "postgres"}@{Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1"}:{Environment.GetEnvironmentVariable("PGPORT") ?? "5432"}/p041_start</SQLServerURL>
    </RepConfig>
  </RepServices>
</RepConfigsCollection>");
            return file;
        }

        [Fact]
        public void TheHostFactoryStartsTheActiveServiceUnlicensedAndStopsIt()
        {
            string file = WriteConfig(out string root, out int port);
            // The factory is reached by its assembly-qualified type name and the
            // IServiceCreateRepDaemon interface, not by a direct reference as in the second test.
            IServiceCreateRepDaemon factory = (IServiceCreateRepDaemon)Activator.CreateInstance(Type.GetType("RepDaemon.ServiceCreateRepDaemon, RepDaemon"));
            var daemon = (RepDaemon)factory.CreateServiceDaemon(file);
            try
            {
                // Start returns true even though no licence can be loaded.
                Assert.True(((IServiceDaemon)daemon).Start());

                // the second entry, the active one, was taken; its zone folders are where the
                // configuration says (an absolute path), and the licence was refused
                Assert.Equal(port, daemon.Config.ListenPort);
                Assert.True(Directory.Exists(Path.Combine(root, "zone", "logs")));
                Assert.False(daemon.Installed);
                Assert.False(daemon.LicenceAuthorized);
                // No licence.xml exists in the zone, so loading it throws LException.
                Assert.Throws<LException>(() => daemon.Licence.LoadLicenceFromDisk(daemon.Config.LicencePath + "licence.xml"));

                using (var web = new WebClient())
                    Assert.Contains("/api", web.DownloadString($"http://127.0.0.1:{port}/api"));
            }
            finally
            {
                daemon.Stop();
            }
            // After Stop the port no longer answers and the download throws WebException; this
            // line is reached only when the try block passed.
            Assert.Throws<WebException>(() => new WebClient().DownloadString($"http://127.0.0.1:{port}/api"));
        }

        [Fact]
        public void AListenAddressListWrittenWithCommaAndSpaceIsListenedOnEachAddress()
        {
            string file = WriteConfig(out _, out int port);
            File.WriteAllText(file, File.ReadAllText(file).Replace("<ListenAddress>127.0.0.1</ListenAddress>", "<ListenAddress>127.0.0.1, 127.0.0.2</ListenAddress>"));
            var daemon = (RepDaemon)new ServiceCreateRepDaemon().CreateServiceDaemon(file);
            try
            {
                Assert.True(((IServiceDaemon)daemon).Start());
                using (var web = new WebClient())
                {
                    Assert.Contains("/api", web.DownloadString($"http://127.0.0.1:{port}/api"));
                    Assert.Contains("/api", web.DownloadString($"http://127.0.0.2:{port}/api"));
                }
            }
            finally
            {
                daemon.Stop();
            }
        }
    }

    /// <summary>
    /// Clients of a running service, unlicensed: the binary protocol on the HTTP port and the REST
    /// API.
    /// </summary>
    public class P041_DaemonClientsTests : IClassFixture<P041_DaemonClientsTests.RunningService>
    {
        /// <summary>
        /// xUnit builds this fixture once for the class, so every test talks to the same started
        /// service.
        /// </summary>
        public class RunningService : IDisposable
        {
            public readonly RepDaemon Daemon;
            public readonly int Port;

            public RunningService()
            {
                // Port is a readonly field, assigned here through the out argument; the root
                // folder is discarded.
                string file = P041_DaemonStartTests.WriteConfig(out _, out Port);
                Daemon = (RepDaemon)new ServiceCreateRepDaemon().CreateServiceDaemon(file);
                Assert.True(((IServiceDaemon)Daemon).Start());
            }

            public void Dispose()
            {
                Daemon.Stop();
            }
        }

        readonly RunningService _Service;

        public P041_DaemonClientsTests(RunningService service)
        {
            _Service = service;
        }

        [Fact]
        public void ABinaryClientGetsTheAnswersOfThePreLoginCommands()
        {
            var client = new VNWClient();
            // The binary client uses a vnw URL on the same port as the HTTP API.
            client.Open(new OpenConfig(VNWURL.FromString("vnw://127.0.0.1:" + _Service.Port)));
            try
            {
                // not installed: the banner, the magic ID, then «installation required»
                var hello = client.Query(null, VNWPacket.BuildQuery("hello", "3"));
                // "hello" with version 3 gets several packets: one of them starts with "Magic
                // ID:", and the last one carries ServiceInInstall because the service is not
                // installed.
                Assert.Contains(hello, p => p.Data.StartsWith("Magic ID:"));
                Assert.Equal((int)RepProtocol.ServiceInInstall, hello.Last().Code);

                // A non-numeric version is refused with ReqParamsError.
                Assert.Equal((int)RepProtocol.ReqParamsError, client.Query(null, VNWPacket.BuildQuery("hello", "three")).Last().Code);

                Assert.Equal((int)RepProtocol.CST_REP_OK, client.Query(null, VNWPacket.BuildQuery("options", "Notices=1")).Last().Code);
                // An empty options string is refused with CST_REP_BADINPUT.
                Assert.Equal((int)RepProtocol.CST_REP_BADINPUT, client.Query(null, VNWPacket.BuildQuery("options", "")).Last().Code);

                // quit closes the link, with no answer
                client.Send(VNWPacket.BuildQuery("quit", ""));
                // "quit" gets no answer, so Send is used rather than Query, and the test waits up
                // to 10 seconds for the link to drop.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => !client.Connected, 10000));
            }
            finally
            {
                client.Close();
            }
        }

        [Fact]
        public void TheRestApiAnswersFromTheReplicationClass()
        {
            string api = $"http://127.0.0.1:{_Service.Port}/api/Replication/Api/Replication/";
            // the operation and the test both need a session
            var needsSession = Assert.Throws<WebException>(() => new WebClient().DownloadString(api + "Operation?noOperation=1"));
            // The WebException's Response is cast to HttpWebResponse to read the 401 status.
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)needsSession.Response).StatusCode);
            var testNeedsSession = Assert.Throws<WebException>(() => new WebClient().DownloadString(api + "Test?priority=Normal"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)testNeedsSession.Response).StatusCode);
        }

        [Fact]
        public void TheRestApiDocumentationServesSwaggerUi()
        {
            string doc = $"http://127.0.0.1:{_Service.Port}/api/Replication/";
            using (var web = new WebClient())
            {
                // The documentation page refers to swagger-ui-bundle.js, and that file is fetched
                // next to check it is served too.
                Assert.Contains("swagger-ui-bundle.js", web.DownloadString(doc));
                Assert.Contains("SwaggerUIBundle", web.DownloadString(doc + "swagger-ui-bundle.js"));
            }
        }
    }
}
