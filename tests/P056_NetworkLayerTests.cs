/*
 * Tests of the VNW request and response layer over a real loopback socket. Loopback starts a
 * VNWDaemon with TestQuery commands, accepts sockets on its own thread, reads one byte and hands
 * it with the socket to a new VNWSlot, then opens a VNWClient to that port. Each test sends a
 * command line and checks the returned packets: data lines before the final one, unknown commands,
 * a DES key exchange followed by crypted packets, zipping, notices, per-slot context and kicking.
 * A last test checks VNWURL parsing and printing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using logger.Chiffrement;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using RepClient.RepMessaging;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    public class P056_NetworkLayerTests
    {
        /// <summary>
        /// A command written as the daemon's are: Validate, then Execute returns the final line.
        /// </summary>
        class TestQuery : IVNWQuery
        {
            readonly string _Name;
            readonly Func<VNWSlot, VNWPacket, VNWPacket> _Execute;

            public TestQuery(string name, Func<VNWSlot, VNWPacket, VNWPacket> execute)
            {
                _Name = name;
                _Execute = execute;
            }

            /// <summary>
            /// Matched against the command line's first word without regard to case, since "LINES"
            /// reaches the command named "lines".
            /// </summary>
            public string GetQueryCmd() { return _Name; }
            public bool Cancelable { get { return false; } }

            public VNWPacket ValidateQuery(VNWSlot slot, ProgressTraitment tt, VNWPacket packet, out object[] args)
            {
                args = null;
                return null;
            }

            public VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment tt, VNWPacket packet, object[] args)
            {
                return _Execute(slot, packet);
            }
        }

        /// <summary>
        /// A daemon on loopback whose accepted connections are handed to VNWSlot the way the web
        /// server hands over the connections that are not HTTP: with the first byte already read.
        /// </summary>
        class Loopback : IDisposable
        {
            public readonly VNWDaemon Daemon = new VNWDaemon();
            public readonly VNWClient Client = new VNWClient();
            /// <summary>
            /// Port 0 lets the system pick a free port.
            /// </summary>
            readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);

            public Loopback(params IVNWQuery[] queries) : this(null, queries) { }

            /// <summary>
            /// setup runs before Start, so handlers such as CreationContext are attached before any
            /// slot exists.
            /// </summary>
            public Loopback(Action<VNWDaemon> setup, params IVNWQuery[] queries)
            {
                setup?.Invoke(Daemon);
                Daemon.Queries.Add(queries, true);
                Daemon.Start();
                _Listener.Start();
                // Background, so the accept thread never keeps the process alive. Stopping the
                // listener makes AcceptSocket throw SocketException, which ends the loop.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var socket = _Listener.AcceptSocket();
                            // true gives the stream ownership of the socket.
                            var stream = new NetworkStream(socket, true);
                            var sniffed = new byte[1];
                            // That byte is gone from the socket, so VNWSlot receives it to treat
                            // as the start of the stream.
                            stream.Read(sniffed, 0, 1);
                            new VNWSlot(Daemon, socket, stream, sniffed).Start();
                        }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
                int port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
                // The client connects to the port the listener was given.
                Client.Open(new OpenConfig(VNWURL.FromString("null://127.0.0.1:" + port)));
            }

            public List<VNWPacket> Query(string commandLine)
            {
                // Returns every packet of the answer, data lines and final line together.
                return Client.Query(null, VNWPacket.BuildQuery(commandLine));
            }

            public void Dispose()
            {
                // The client closes first, then the listener stops, which ends the accept thread,
                // and the daemon stops last.
                Client.Close();
                _Listener.Stop();
                Daemon.Stop();
            }
        }

        static X509Certificate2 ServiceCertificate()
        {
            // The certificate is loaded as PEM from a resource of the VNWDaemon assembly, and the
            // reader is disposed after loading.
            using (var pem = new StreamReader(typeof(VNWDaemon).Assembly.GetManifestResourceStream("logger.Keys.logs.key")))
                return PEMUtils.LoadPEMCertificate(pem);
        }

        [Fact]
        public void DataLinesComeBeforeTheFinalLine()
        {
            var lines = new TestQuery("lines", (slot, q) =>
            {
                // Both lines go out through SendPacket before the final packet is returned. q.Data
                // is the text after the command word, so "LINES x y" gives "x y".
                slot.SendPacket(VNWPacket.BuildResponse(q, RepProtocol.InBounding, "a"));
                slot.SendPacket(VNWPacket.BuildResponse(q, RepProtocol.OkCompleted, "b"));
                return VNWPacket.BuildResponse(q, RepProtocol.CmdOK, "done " + q.Data);
            });
            using (var link = new Loopback(lines))
            {
                // RepMessage takes its code and StrErr from the final packet, and StringDatas from
                // the earlier lines in order.
                var answer = new RepMessage(link.Query("LINES x y"));

                Assert.Equal(RepProtocol.CommandOk, answer.AnswerCode);
                Assert.Equal("done x y", answer.StrErr);
                Assert.Equal(new[] { "a", "b" }, answer.StringDatas);
            }
        }

        [Fact]
        public void AnUnknownCommandIsAnsweredNotKnown()
        {
            using (var link = new Loopback())
            {
                // With no commands registered, the daemon answers alone.
                var answer = link.Query("nosuch");

                Assert.Single(answer);
                Assert.Equal((int)RepProtocol.COMMAND_NOT_KNOW, answer[0].Code);
            }
        }

        [Fact]
        public void AfterTheKeyExchangePacketsAreCrypted()
        {
            // The command does what DESKEY does: the key comes crypted with the service's public key.
            var deskey = new TestQuery("deskey", (slot, q) =>
            {
                var rsa = (RSACryptoServiceProvider)slot.ParentDaemon.ServiceCertificate.PrivateKey;
                // The service's private key decrypts the base64 key, and this slot then crypts
                // with DES under it.
                slot.EndPointCaps.SetCryptingMethod(VNWCryptingMethod.Des, rsa.Decrypt(Convert.FromBase64String(q.Data), false));
                var ok = VNWPacket.BuildResponse(q, RepProtocol.OkReadyForCmds, "");
                // ForceNone keeps this reply from being crypted with the key just set.
                ok.SetEncryption(VNWCrypting.ForceNone);
                return ok;
            });
            var secret = new TestQuery("secret", (slot, q) =>
                VNWPacket.BuildResponse(q, RepProtocol.OK, q.Properties.ToString() + " " + q.Data));
            using (var link = new Loopback(deskey, secret))
            {
                // Set after Start but before any exchange needs it.
                link.Daemon.ServiceCertificate = ServiceCertificate();
                byte[] key = DES.Create().Key;
                var publicKey = (RSACryptoServiceProvider)link.Daemon.ServiceCertificate.PublicKey.Key;
                // A fresh DES key is encrypted with the public key; false selects PKCS#1 v1.5
                // padding, not OAEP.
                var exchange = VNWPacket.BuildQuery("DESKEY", Convert.ToBase64String(publicKey.Encrypt(key, false)));
                // ClearOnly sends the exchange itself unencrypted, since the daemon does not know
                // the key yet.
                exchange.SetEncryption(VNWCrypting.ClearOnly);
                // Both ends now hold the same key, so later packets in both directions are
                // crypted.
                link.Client.EndPointCaps.SetCryptingMethod(VNWCryptingMethod.Des, key);
                Assert.True(link.Client.Query(null, exchange)[0].IsFinal);

                var answer = link.Query("secret 1234")[0];

                Assert.Equal(VNWPacket.PacketProperty.Crypted, answer.Properties);
                // "Crypted 1234" shows the query arrived crypted too, and each end decrypted the
                // other's data.
                Assert.Equal("Crypted 1234", answer.Data);
            }
        }

        [Fact]
        public void DataAboveTheAgreedSizeIsZipped()
        {
            var big = new TestQuery("big", (slot, q) =>
            {
                // 1000 characters exceed the limit of 100, so the answer is zipped, and the client
                // unzips it back to full length.
                slot.EndPointCaps.SupportZipping = 100;
                return VNWPacket.BuildResponse(q, RepProtocol.OK, new string('x', 1000));
            });
            using (var link = new Loopback(big))
            {
                var answer = link.Query("big")[0];

                Assert.Equal(VNWPacket.PacketProperty.Zipped, answer.Properties);
                Assert.Equal(1000, answer.Data.Length);
            }
        }

        [Fact]
        public void NoticesGoToTheirInterceptor()
        {
            var notify = new TestQuery("notify", (slot, q) =>
            {
                // The notice carries q.Data, "hello", and goes out before the final response.
                slot.SendPacket(VNWPacket.BuildNotice("NEWMSG", q.Data));
                return VNWPacket.BuildResponse(q, RepProtocol.OK, "");
            });
            using (var link = new Loopback(notify))
            {
                string received = null;
                // The handler is expected to have run by the time Query returns.
                link.Client.InterceptNotice("NEWMSG", (client, head, data) => { received = data; return true; });

                link.Query("notify hello");

                Assert.Equal("hello", received);
            }
        }

        [Fact]
        public void EachSlotGetsItsContextBeforeItsFirstQuery()
        {
            var whoami = new TestQuery("whoami", (slot, q) => VNWPacket.BuildResponse(q, RepProtocol.OK, (string)slot.ContextData));
            // CreationContext runs per slot as it is made, storing "session " + its Id for whoami
            // to read.
            using (var link = new Loopback(d => d.CreationContext += (daemon, slot) => slot.ContextData = "session " + slot.Id, whoami))
            {
                Assert.StartsWith("session ", link.Query("whoami")[0].Data);
            }
        }

        [Fact]
        public void AKickedClientIsToldWhyAndDisconnected()
        {
            var wait = new TestQuery("wait", (slot, q) => VNWPacket.BuildResponse(q, RepProtocol.OK, ""));
            using (var link = new Loopback(wait))
            {
                string reason = null;
                link.Client.InterceptNotice("KICKED", (client, head, data) => { reason = data; return true; });
                // One query first makes the slot exist in Daemon.Slots.
                link.Query("wait");

                // The client is expected to get a KICKED notice whose data is the action name,
                // then lose its connection.
                link.Daemon.KickSlots(null, VNWDaemonAction.SilentClose, link.Daemon.Slots);

                // Waits up to 5000 ms for the disconnect.
                Assert.True(SpinWait.SpinUntil(() => !link.Client.Connected, 5000));
                Assert.Equal("SilentClose", reason);
                // A closed link makes a later query throw IOException.
                Assert.Throws<IOException>(() => link.Query("wait"));
            }
        }

        [Fact]
        public void AddressesKeepEscapedCredentialsAndReadBackWithoutProtocol()
        {
            // The password holds @, : and /, which are address delimiters and must be escaped to
            // read back unchanged.
            var db = new VNWURL { Protocol = "pgsql", User = "po", Password = "p@:/s", Host = "db", Port = 5433, Path = "base" };
            var read = VNWURL.FromString(db.ToString());
            // ToString(false) leaves out the protocol, so a scheme is put in front before parsing.
            var redirect = VNWURL.FromString("null://" + new VNWURL { Host = "h", Port = 9 }.ToString(false));

            Assert.Equal(new object[] { "pgsql", "po", "p@:/s", "db", (ushort)5433, "base" },
                new object[] { read.Protocol, read.User, read.Password, read.Host, read.Port, read.Path });
            // ToSecureString masks the password with ****.
            Assert.Equal("pgsql://po:****@db:5433/base", db.ToSecureString());
            Assert.Equal("h", redirect.Host);
            Assert.Equal(9, redirect.Port);
            // Three slashes mean an empty host, so the path keeps its leading slash.
            Assert.Equal("/var/zone", VNWURL.FromString("file:///var/zone").Path);
        }
    }
}
