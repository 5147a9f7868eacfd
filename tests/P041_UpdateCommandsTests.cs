/*
 * Drives a daemon shared through the P041_CommandsTests.Service fixture over a
 * P041_CommandsTests.Link, sends it update and regression test commands, and checks answer codes,
 * returned lines, files under the fixture's Zone and database rows read back with Scalar. All
 * tests share one daemon, zone and database, so state that a test changes (the static
 * UpdateGrabber.ServerURL, IsMasterRep) is put back in finally blocks. The Collection attribute
 * makes xUnit run these tests one after another with the other tests of that collection, so they
 * never touch the shared daemon at the same time.
 */
using System;
using System.IO;
using System.Linq;
using LoadResources;
using RepClient.RepMessaging;
using RepDaemon.Utilitaires;
using Stubs.UpdateServer;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The update commands (SEARCHFORUPDATE, UPDATE, REGRESSIONTESTS) sent to a daemon on
    /// loopback in the state a loaded licence leaves it in, the release server being its stand-in.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_UpdateCommandsTests : IClassFixture<P041_CommandsTests.Service>
    {
        /// <summary>
        /// Created once by xUnit for the whole class and handed to every test through the
        /// constructor, so changes made to its daemon's Config carry over between tests.
        /// </summary>
        private readonly P041_CommandsTests.Service _Service;

        public P041_UpdateCommandsTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        /// <summary>
        /// Ends with the directory separator so that file names can be appended directly;
        /// downloaded archives land here and UPDATE looks here for the running version's archive.
        /// </summary>
        string Updates => _Service.Zone + "updates" + Path.DirectorySeparatorChar;

        [Fact]
        public void SearchForUpdateFindsAndDownloadsTheNewestRelease()
        {
            // The archive's text is its version, so after the download the test can tell that the
            // file in Updates is this very archive; the ChangeLog beside it carries the title the
            // search must report.
            var packages = _Service.Zone + "releases";
            Directory.CreateDirectory(packages);
            File.WriteAllText(Path.Combine(packages, "polaris_0.3.1.zip"), "0.3.1");
            File.WriteAllText(Path.Combine(packages, "polaris_0.3.1.zip.ChangeLog"), new PolarisUpdateDescription { Version = "0.3.1", Title = "Inventaires" }.ToXml());
            // ServerURL is static and seen by every test, so its value is kept here and put back
            // in the finally block even when an assertion fails.
            var saved = UpdateGrabber.ServerURL;
            using (var server = new UpdateServerStandIn(packages))
            using (var link = new P041_CommandsTests.Link(_Service).Admin())
            {
                UpdateGrabber.ServerURL = server.Url;
                try
                {
                    var found = link.Q("SEARCHFORUPDATE");
                    // StrErr is passed as the failure message, and on success it also holds the
                    // XML list of updates found, which the next line parses.
                    Assert.True(RepProtocol.PROT_RESPONSE_DONE == found.AnswerCode, found.StrErr);
                    // Single also asserts that exactly one release is offered.
                    Assert.Equal("Inventaires", SerializableXml<PolarisUpdatesDescriptions>.LoadFromXMLWithError(found.StrErr).Updates.Single().Title);
                    // The download option copies the archive into Updates under the same file
                    // name, which the next line reads back.
                    Assert.Equal(RepProtocol.PROT_RESPONSE_DONE, link.Q("SEARCHFORUPDATE", "download").AnswerCode);
                    Assert.Equal("0.3.1", File.ReadAllText(Updates + "polaris_0.3.1.zip"));
                    // The advised database server version is declined.
                    Assert.Equal(RepProtocol.PROT_RESPONSE_DONE, link.Q("SEARCHFORUPDATE", "sgbdm_noupdate").AnswerCode);
                    // The declined version is stored as text under SGBDM_NO_UPDATE, so it is
                    // compared with the ToString of the advised version.
                    Assert.Equal(LoadPack.PostgreSQL_Conseillee.ToString(), _Service.Scalar("SELECT data_value FROM internaldatas WHERE data_name = 'SGBDM_NO_UPDATE'"));
                }
                finally
                {
                    UpdateGrabber.ServerURL = saved;
                }
            }
        }

        [Fact]
        public void UpdateGivesTheLinkOfTheRunningVersionsArchive()
        {
            string name = "polaris_" + LoadPack.ProductVersion + ".zip";
            using (var link = new P041_CommandsTests.Link(_Service).Admin())
            {
                // Before the archive exists the command fails with SERV_BROKEN; once the file is
                // written the same request succeeds.
                Assert.Equal(RepProtocol.SERV_BROKEN, link.Q("UPDATE", "1.0").AnswerCode);
                File.WriteAllText(Updates + name, "archive");
                var update = link.Q("UPDATE", "1.0");
                Assert.Equal(RepProtocol.OK, update.AnswerCode);
                Assert.Equal("http://me/updates/" + name, update.StringDatas.Single());
            }
        }

        [Fact]
        public void RegressionTestsListAndRunTheirTests()
        {
            // Left on after the test, so later tests in the class also find regression tests
            // allowed.
            _Service.Daemon.Config.AllowRegressionsTests = true;
            using (var link = new P041_CommandsTests.Link(_Service).Admin())
            {
                var list = link.Q("REGRESSIONTESTS");
                // With no argument the command only lists the available tests, one line each,
                // among them a line starting with "GC : ".
                Assert.Equal(RepProtocol.CmdTerminatedOK, list.AnswerCode);
                Assert.Contains(list.StringDatas, l => l.StartsWith("GC : "));
                // Every priority of internal message is posted to the administrator.
                var run = link.Q("REGRESSIONTESTS", "gc msg1");
                Assert.True(RepProtocol.CmdTerminatedOK == run.AnswerCode, run.StrErr);
                Assert.Contains(run.StringDatas, l => l.StartsWith("Mémoire GC : "));
                // One message per value of IMailPriorities is expected in the INBOX of that
                // profile, so the count is compared with the number of enum values.
                Assert.Equal((long)Enum.GetValues(typeof(RepGestionBase.Utilitaire.IMessage.IMailPriorities)).Length,
                    Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM imessageprofil WHERE no_profil = 16384 AND directory = 'INBOX'")));
            }
        }

        /// <summary>
        /// The names of a list may be parted by a comma and a space, as a person writes them.
        /// </summary>
        [Fact]
        public void RegressionTestsRunAListPartedByCommaAndSpace()
        {
            _Service.Daemon.Config.AllowRegressionsTests = true;
            using (var link = new P041_CommandsTests.Link(_Service).Admin())
            {
                // The name is given twice, so gc runs twice and two memory lines must come back.
                var run = link.Q("REGRESSIONTESTS", "gc, gc");
                Assert.True(RepProtocol.CmdTerminatedOK == run.AnswerCode, run.StrErr);
                Assert.Equal(2, run.StringDatas.Count(l => l.StartsWith("Mémoire GC : ")));
            }
        }

        [Fact]
        public void UpdateCommandsRefuseWithoutLoginRightOrArgument()
        {
            using (var link = new P041_CommandsTests.Link(_Service))
            {
                link.Q("HELLO", "3");
                // After HELLO alone no user has logged in, so UPDATE is unauthorized and
                // REGRESSIONTESTS is refused.
                Assert.Equal(RepProtocol.UNAUTHORIZED, link.Q("UPDATE", "1.0").AnswerCode);
                Assert.Equal(RepProtocol.CmdRefused, link.Q("REGRESSIONTESTS").AnswerCode);
            }
            using (var link = new P041_CommandsTests.Link(_Service))
            {
                link.Q("HELLO", "3");
                link.Q("USER", "vendeur");
                // A user logged in through SOAP without administrator rights is still refused.
                Assert.Equal(RepProtocol.CommandOk, link.Q("SOAP", "soap_login plaintext vente").AnswerCode);
                Assert.Equal(RepProtocol.CmdRefused, link.Q("REGRESSIONTESTS").AnswerCode);
            }
            using (var link = new P041_CommandsTests.Link(_Service).Admin())
            {
                Assert.Equal(RepProtocol.PROT_RESPONSE_INVALID_PARAMETERS, link.Q("SEARCHFORUPDATE", "autre").AnswerCode);
                // An unknown option and a request of two words are both rejected as invalid
                // parameters.
                Assert.Equal(RepProtocol.PROT_RESPONSE_INVALID_PARAMETERS, link.Q("SEARCHFORUPDATE", "install soon").AnswerCode);
                // The database server is not older than the advised version, or that one is declined.
                Assert.Equal(RepProtocol.PROT_SEARCHUPDATE_SGBDM_NOT_AVAILABLE_FOR_DAEMON, link.Q("SEARCHFORUPDATE", "sgbdm_download").AnswerCode);
                _Service.Daemon.Config.AllowRegressionsTests = true;
                // Once tests are allowed, an unknown test name reaches the runner and ends in an
                // internal error rather than a refusal.
                Assert.Equal(RepProtocol.CmdInternalError, link.Q("REGRESSIONTESTS", "inconnu").AnswerCode);
                _Service.Daemon.Config.AllowRegressionsTests = false;
                // The answer code is cast to int here and compared with a plain number.
                Assert.Equal(500, (int)link.Q("REGRESSIONTESTS", "gc").AnswerCode);
                // Changed on the shared daemon, so the finally block sets it back to true for the
                // other tests.
                _Service.Daemon.Config.IsMasterRep = false;
                try
                {
                    Assert.Equal(RepProtocol.PROT_REPLICATE_NOT_CONFIGURED_TO_MASTER, link.Q("SEARCHFORUPDATE", "download").AnswerCode);
                }
                finally
                {
                    _Service.Daemon.Config.IsMasterRep = true;
                }
            }
        }
    }
}
