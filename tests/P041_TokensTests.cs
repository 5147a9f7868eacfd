using System;
using System.Reflection;
using System.Threading;
using IOLicence;
using RepClient.RepMessaging;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The seat tokens of a running service, given to the tills that log in.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_TokensTests : IClassFixture<P041_CommandsTests.Service>
    {
        private readonly P041_CommandsTests.Service _Service;

        public P041_TokensTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        /// <summary>
        /// One till seat (what a licence of one seat leaves once loaded; the licence check refuses
        /// here): the first till gets it, the second none until the first logs out.
        /// </summary>
        [Fact]
        public void ASeatTokenIsGivenAtLoginAndTakenBackAtLogout()
        {
            var seats = new TokensCollection(_Service.Daemon.Licence);
            seats.Add(new Token(new OriginalToken { Kind = TokenKind.CAISSE, Uid = "seat-1" }));
            typeof(RepDaemon).GetField("_LTokens", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_Service.Daemon, seats);
            _Service.Scalar("UPDATE profil SET type_prog = " + (int)TokenKind.CAISSE + ", flag = 1 WHERE no_profil = 2");
            // A till registered, its machine's login asked next.
            Func<int, P041_CommandsTests.Link> till = no =>
            {
                var link = new P041_CommandsTests.Link(_Service);
                link.Q("HELLO", "3");
                link.Q("USER", "vendeur *caisse-" + no + "*");
                link.Q("PASS", "plaintext vente");
                link.Q("USER", "vendeur *caisse-" + no + "*");
                link.Q("REGISTER", no.ToString());
                return link;
            };
            using (var first = till(3))
            {
                Assert.Equal(RepProtocol.CommandOk, first.Q("PASS", "plaintext vente").AnswerCode);
                using (var second = till(4))
                    Assert.Equal(RepProtocol.TokenNotFound, second.Q("PASS", "plaintext vente").AnswerCode);
            }
            Assert.True(SpinWait.SpinUntil(() =>
            {
                using (var again = new P041_CommandsTests.Link(_Service))
                {
                    again.Q("HELLO", "3");
                    again.Q("USER", "vendeur *caisse-4*");
                    return again.Q("PASS", "plaintext vente").AnswerCode == RepProtocol.CommandOk;
                }
            }, 10000));
        }
    }
}
