/*
 * Tests three RepClient parts. A sample service configuration loads and saves back without loss,
 * and LogsPipeline posts queued lines to a parent's WebAPI with the session cookie. NewAnnouncer
 * answers a UDP discovery request with the service's announce. The network peers listen only on
 * loopback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using logger;
using RepClient;
using Xunit;

namespace RepDaemon.Tests
{
    public class P039_RepClientTests
    {
        static string RepoFile(string relative, [CallerFilePath] string here = "")
        {
            // CallerFilePath gives this source file's path; two GetDirectoryName calls climb to
            // the folder above tests, from which relative is resolved.
            return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(here)), relative);
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener stops at once, so the port
            // is free but not reserved.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void SampleServiceConfigLoadsAndSavesBack()
        {
            var file = RepoFile("036_AlleTra/conf/repdconf.xml");
            var config = RepConfigsCollection.LoadFromXmlFileWithError(file).RepServices.First(c => c.Active);
            Assert.True(config.IsMasterRep);
            Assert.StartsWith("/tmp/repdaemon/", config.ZonePath);
            Assert.Equal("postgres", config.SQLServerURL.User);
            Assert.Equal(55432, config.SQLServerURL.Port);

            var copy = Path.GetTempFileName();
            try
            {
                RepConfigsCollection.LoadFromXmlFileWithError(file).SaveToHumanXmlFile(copy);
                var again = RepConfigsCollection.LoadFromXmlFileWithError(copy);
                // Comparing ToXml of the original and of the reloaded copy shows the
                // human-readable save keeps everything ToXml carries.
                Assert.Equal(RepConfigsCollection.LoadFromXmlFileWithError(file).ToXml(), again.ToXml());
                // The SQL server URL is written as one string holding user, host, port and
                // database.
                Assert.Contains("<SQLServerURL>postgres://postgres@127.0.0.1:55432/repdaemon</SQLServerURL>", File.ReadAllText(copy));
            }
            finally { File.Delete(copy); }
        }

        [Fact]
        public void LogsPipelinePushesQueuedLinesToTheParentWithItsSession()
        {
            var port = FreePort();
            var received = new List<string>();
            var cookies = new List<string>();
            using (var http = new HttpListener())
            {
                http.Prefixes.Add($"http://127.0.0.1:{port}/core/api/");
                http.Start();
                // A background thread does not keep the process alive; once the using disposes the
                // listener, GetContext throws and the empty catch ends the loop.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var ctx = http.GetContext();
                            using (var body = new StreamReader(ctx.Request.InputStream))
                                lock (received)
                                {
                                    received.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath);
                                    // The body is split into non-empty lines, accepting CRLF and
                                    // LF endings.
                                    received.AddRange(body.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                                    cookies.Add(ctx.Request.Headers["Cookie"]);
                                }
                            ctx.Response.Close();
                        }
                    }
                    catch { }
                }) { IsBackground = true }.Start();

                // RepStream sets its WebAPI when it opens the link with a parent daemon; here it
                // is pointed at the loopback peer directly.
                var stream = new RepStream();
                // The session ID sess42 is the one the cookie assertion below expects.
                typeof(RepStream).GetProperty("WebAPI").SetValue(stream, new WebAPI("127.0.0.1", port, "sess42"));
                var type = typeof(Announce).Assembly.GetType("RepClient.LogsPipeline");
                // LogsPipeline is looked up by name in the RepClient assembly and built through
                // its constructor taking the stream, public or not.
                var pipeline = (IDisposable)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { stream }, null);
                var queue = type.GetMethod("QueueLog");
                queue.Invoke(pipeline, new object[] { "line one" });
                queue.Invoke(pipeline, new object[] { "line two" });
                // No wait follows Dispose, so the test relies on it having sent the queued lines
                // by the time it returns.
                pipeline.Dispose();

                lock (received)
                {
                    // The lines must arrive in queue order, whether in one POST or several, and
                    // every request line must be the Logs.Propagate POST.
                    Assert.Equal(new[] { "line one", "line two" }, received.Where(l => l.StartsWith("line")));
                    Assert.All(received.Where(l => !l.StartsWith("line")), l => Assert.Equal("POST /core/api/Logs.Propagate", l));
                    Assert.All(cookies, c => Assert.Equal("SESSION_ID=sess42", c));
                }
            }
        }

        [Fact]
        public void AnnouncerAnswersADiscoveryWithTheServiceAnnounce()
        {
            var config = new RepConfig { HostName = "localhost", ListenPort = 8580, ListenAddress = "0.0.0.0" };
            config.RemoteConfiguration.RepAlias = "Boutique";
            var announcer = new NewAnnouncer(ULog.AppLog);
            announcer.AddService(null, config);
            announcer.Start();
            try
            {
                using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // A five-second timeout makes a missing answer throw instead of blocking the
                    // test.
                    client.Client.ReceiveTimeout = 5000;
                    var ask = Encoding.UTF8.GetBytes(Announce.announce);
                    // The request goes to the announcer's discovery port on loopback; the answer
                    // comes back to the client's system-chosen port.
                    client.Send(ask, ask.Length, new IPEndPoint(IPAddress.Loopback, NewAnnouncer.DiscoveryPort));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var announce = Announce.LoadFromXMLWithError(Encoding.UTF8.GetString(client.Receive(ref from)));

                    Assert.Equal("Boutique", announce.ToString());
                    // "LOCALHOST " with upper case and a trailing space still matches localhost at
                    // 8580.
                    Assert.True(announce.IsSameHost(new Announce("LOCALHOST ", 8580)));
                    Assert.Equal("localhost:8580", announce.GetHostsList());
                }
            }
            finally { announcer.Stop(); }
        }
    }
}
