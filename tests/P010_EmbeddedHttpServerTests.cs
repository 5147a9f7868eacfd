/*
 * Starts the embedded HTTP server on a loopback port picked by the system and checks two paths.
 * The first is a registered resource answering a GET. The second is a connection that doesn't
 * speak HTTP being handed to the CompatibilityRequired event together with the bytes already read.
 * Each test stops the server in finally, so the port is released even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using LoadResources;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    public class P010_EmbeddedHttpServerTests
    {
        static HttpServer StartServer()
        {
            var server = new HttpServer("test-http", new ProgressTraitment(LString.From("Serveur HTTP de test")));
            // Port 0 lets the system pick a free port, which the tests read back from
            // CurrentlyListenOn.
            server.Configuration.BindAddressesList = "http://127.0.0.1:0/";
            server.Start();
            return server;
        }

        [Fact]
        public async Task ServesARegisteredResourceOnLoopback()
        {
            var server = StartServer();
            // The callback echoes the nom query value and adds " en local" when the request
            // arrives over a local link, which the loopback call is expected to be.
            server.AddResource(new HttpResourceFromCallback("/bonjour", response =>
                response.ConfigureResponseString("bonjour " + response.Request.QueryData["nom"] + (response.Request.LinkType == LinkType.Local ? " en local" : ""), "text/plain")));
            try
            {
                int port = server.CurrentlyListenOn.Single().Port;
                using (var client = new WebClient())
                {
                    Assert.Equal("bonjour Alice en local", client.DownloadString($"http://127.0.0.1:{port}/bonjour?nom=Alice"));
                }
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task HandsANonHttpConnectionToCompatibilityRequired()
        {
            var server = StartServer();
            // RunContinuationsAsynchronously keeps the test's continuation off the server thread
            // that calls SetResult inside the handler.
            var handedOver = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            server.CompatibilityRequired += args =>
            {
                handedOver.SetResult(Encoding.ASCII.GetString(args.BufferRead));
                // 7 is the byte length of "250 OK\n". The handler replies and then closes the link
                // itself.
                args.NetStream.Write(Encoding.ASCII.GetBytes("250 OK\n"), 0, 7);
                args.TcpLnk.Close();
            };
            try
            {
                using (var tcp = new TcpClient("127.0.0.1", server.CurrentlyListenOn.Single().Port))
                {
                    var stream = tcp.GetStream();
                    // 10 bytes is the whole line, so BufferRead is expected to hold exactly it.
                    stream.Write(Encoding.ASCII.GetBytes("hello 3.0\n"), 0, 10);
                    Assert.Equal("hello 3.0\n", await handedOver.Task);
                    Assert.Equal("250 OK", new StreamReader(stream).ReadLine());
                }
            }
            finally
            {
                await server.StopAsync();
            }
        }
    }
}
