/*
 * Exercises the journal system against a throwaway folder in the temp directory. Each test sets up
 * a ULogSystem on that folder, writes lines through it and closes it. It may then edit the files
 * on disk, and it reads them back through ULogReader or the NF525 extraction to see how reading
 * and the signature checks react. xUnit builds a new instance for each test, so each test gets its
 * own folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.BZip2;
using logger;
using Xunit;

namespace RepDaemon.Tests
{
    public class P021_LoggerTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID for each instance keeps each test's files apart; Dispose deletes the whole
        /// tree, recursively, only if it was created.
        /// </summary>
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "p021-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_Dir))
                Directory.Delete(_Dir, true);
        }

        [Fact]
        public void JournalGoesToTheNurFolderOneFileADayAndIsReadBackFromMidFileAndFromBz2()
        {
            var sys = new ULogSystem();
            sys.Init(_Dir);
            // The journal for this NUR is written under a subfolder named 5, which is where
            // FetchLogFiles looks below.
            sys.ChangeNUR(5);
            var yesterday = DateTime.Today.AddDays(-1).AddHours(10);
            // Two lines dated yesterday at 10:00 and 10:05 are imported with their own dates, so
            // they go to a file for yesterday. The line written through CreateLog goes to today's
            // file, giving the two files asserted.
            foreach (var (date, text) in new[] { (yesterday, "a"), (yesterday.AddMinutes(5), "b") })
                sys.ImportLogs(5, LogLevel.INFO, date, sys.EncodeLogLine(date, 5, "t", LogLevel.INFO, "-", "-", "-", "-", "-", text), false);
            sys.CreateLog("t").Info("c");
            sys.Close();

            var files = ULogSystem.FetchLogFiles(Path.Combine(_Dir, "5")).ToArray();
            Assert.Equal(2, files.Length);
            // files[0] is taken as yesterday's file and replaced by a bzip2 copy at level 9, so
            // the reader has to open the compressed form.
            using (var src = File.OpenRead(files[0]))
            using (var dst = File.Create(files[0] + ".bz2"))
                BZip2.Compress(src, dst, true, 9);
            File.Delete(files[0]);

            // Starting at 10:02 yesterday skips "a" (10:00) and begins mid-file with "b" (10:05),
            // then crosses into today's file for "c". The third ReadNext returns null at the end,
            // which ?. turns into a null LineBody.
            using (var reader = new ULogReader(sys, new[] { 5 }, yesterday.AddMinutes(2)))
                Assert.Equal(new[] { "b", "c", null }, Enumerable.Range(0, 3).Select(i => reader.ReadNext()?.LineBody));
        }

        [Fact]
        public void AJournalLineCutShortIsSkippedByTheReader()
        {
            var sys = new ULogSystem();
            sys.Init(_Dir);
            sys.ChangeNUR(5);
            var log = sys.CreateLog("t");
            log.Info("a");
            sys.Close();
            var file = ULogSystem.FetchLogFiles(Path.Combine(_Dir, "5")).Single();
            // Appends a line that holds only a timestamp, the NUR and the logger name, with no
            // level or body, like a write cut off partway; Init is then called again to write "b"
            // after it.
            File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzz") + "\t5\tt\n");
            sys.Init(_Dir);
            log.Info("b");
            sys.Close();

            using (var reader = new ULogReader(sys, new[] { 5 }))
                Assert.Equal(new[] { "a", "b", null }, Enumerable.Range(0, 3).Select(i => reader.ReadNext()?.LineBody));
        }

        [Fact]
        public void AuditLinesAreSignedInAChainAndAChangedLineIsReportedBadlySigned()
        {
            var sys = new ULogSystem();
            // InitAudit is called before Init, so the Audit lines below are written signed, each
            // chained to the one before.
            sys.InitAudit();
            sys.Init(_Dir);
            sys.ChangeNUR(7);
            var log = sys.CreateLog("t");
            log.Audit("un");
            log.Audit("deux");
            log.Audit("trois");
            sys.Close();

            Func<bool[]> validity = () =>
            {
                using (var reader = new ULogReader(sys, new[] { 7 }))
                    return Enumerable.Range(0, 3).Select(i => reader.ReadNext().IsValid).ToArray();
            };
            Assert.Equal(new[] { true, true, true }, validity());
            var file = ULogSystem.FetchLogFiles(Path.Combine(_Dir, "7")).Single();
            // Only the middle line's body is altered, so only that line fails its check: true,
            // false, true.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\tdeux\t", "\tDEUX\t"));
            Assert.Equal(new[] { true, false, true }, validity());
        }

        [Fact]
        public void Nf525TrailIsChainedAndSignedAndAChangedLineIsDetected()
        {
            var sys = new ULogSystem();
            var trail = Path.Combine(_Dir, "audit-nf525", "local");
            var manager = new GestionnaireAuditNF525(7, trail);
            sys.OpenAuditNF525(manager);
            var log = sys.CreateLog("t");
            log.NF525.Audit80_DemarrageApplicatif("démarrage");
            log.NF525.Audit230_Sauvegarde("sauvegarde\tcomplète");
            log.NF525.Audit40_ArretApplicatif("arrêt");

            // Read back as the Logs API does: 1 = bad signature, 2 = broken chain.
            Func<int[]> errors = () =>
            {
                var result = new List<int>();
                log.NF525.Extraction(s =>
                {
                    using (var sr = new StreamReader(s))
                    {
                        string report = null, line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            var l = new LigneAuditNF525(line);
                            // Each line scores 1 if its own signature fails. It scores 2 if the
                            // chain is broken: a line that reports a previous signature must match
                            // the one read just before, and a line that reports none must be the
                            // first. Otherwise it scores 0.
                            result.Add(!l.VerifierSignature() ? 1 : (l.ReportSignature ? report != l.DerniereSignature : report != null) ? 2 : 0);
                            report = l.Signature;
                        }
                    }
                }, false, -1, DateTime.Today, DateTime.Today);
                return result.ToArray();
            };
            Assert.Equal(new[] { 0, 0, 0 }, errors());
            manager.Close();
            // Single() requires the trail to be exactly one .log file somewhere under its folder
            // at this point.
            var file = Directory.GetFiles(trail, "*.log", SearchOption.AllDirectories).Single();
            // Only the second line's text changes, so its own signature check fails and it scores
            // 1. The third line still scores 0, because report takes the Signature stored in the
            // second line, which is unchanged, rather than a recomputed one.
            File.WriteAllText(file, File.ReadAllText(file).Replace("sauvegarde", "Sauvegarde"));
            Assert.Equal(new[] { 0, 1, 0 }, errors());
        }
    }
}
