/*
 * Exercises TemplateObjet helpers: EAN-13 check digits and SGTIN-96 RFID tags, and CRC-64 with the
 * codes built on it. It also covers culture-dependent date reading, ProcessCaller, and nested
 * ProgressTraitment with cancellation. The last test covers XML serialisation and a string type
 * converter. Tests that change the culture set both the thread culture and
 * LoadPack.CurrentCulture, then put the thread culture back in finally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using LoadResources;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl.TypeParametre;
using Xunit;

namespace RepDaemon.Tests
{
    public class P047_TemplateObjetTests
    {
        [Fact]
        public void Ean13Crc64AndFormatDateHelpers()
        {
            // CalculEan appends the check digit to the twelve digits given, here 1.
            Assert.Equal("4006381333931", Ean13.CalculEan("400638133393"));
            // The same code with its check digit changed from 1 to 2 fails verification.
            Assert.False(Ean13.VerificationKey("4006381333932"));
            // SGTIN-96: header 0x30, filter 1, partition 6, prefix 400638, item 0133393, serial 1.
            byte[] epc = Ean13.GenerateEPCRFIDCode("4006381333931", "1");
            Assert.Equal("3039873F8082444000000001", BitConverter.ToString(epc).Replace("-", ""));
            // Decoding gives a 14-digit GTIN: the EAN-13 with a leading zero.
            Assert.Equal("04006381333931", Ean13.GetEPCtoGTIN("3039873F8082444000000001"));

            // CRC-64/XZ check value.
            Assert.Equal(0x995DC9BBDF1939FAUL, Crc64.Compute("123456789"));
            // Code builds a checked code from a number, and CheckCode still accepts it once
            // FormatCode has laid it out.
            string code = Crc64.Code(123456);
            Assert.True(Crc64.CheckCode(Crc64.FormatCode(code)));
            // Everything after the first 13 characters is read as a number and replaced by that
            // number plus one modulo 97, in two digits (96 becomes 00), so the check part no
            // longer matches.
            Assert.False(Crc64.CheckCode(code.Substring(0, 13) + ((int.Parse(code.Substring(13)) + 1) % 97).ToString("00")));

            var before = Thread.CurrentThread.CurrentCulture;
            // French culture, where dates are written day before month.
            Thread.CurrentThread.CurrentCulture = LoadPack.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
            try
            {
                // Read as day.month.two-digit year: 28 February 2024.
                Assert.Equal(new DateTime(2024, 2, 28), FormatDate.GetDate("28.2.24"));
                // With no year given, the current year is used: 5 March.
                Assert.Equal(new DateTime(DateTime.Now.Year, 3, 5), FormatDate.GetDate("5/3"));
                // EndDay is the last day of the reference date's month; February 2024 is in a leap
                // year, so it is the 29th.
                Assert.Equal(new DateTime(2024, 2, 29), FormatDate.ScriptDate(new DateTime(2024, 2, 10), "<EndDay>/<Month>/<Year>"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void RfidTagOfAGtin14DecodesBackToTheSameGtin()
        {
            // Indicator digit 1 in front of the EAN's company prefix.
            byte[] epc = Ean13.GenerateEPCRFIDCode("14006381333938", "1");
            // A GTIN-14 with indicator digit 1 must come back with that digit, not with the
            // leading zero of the EAN-13 case above.
            Assert.Equal("14006381333938", Ean13.DecodeEPCRFIDCode(epc));
        }

        [Fact]
        public void ScriptDateReadsTheDayFirstWhateverTheCulture()
        {
            var before = Thread.CurrentThread.CurrentCulture;
            var beforePack = LoadPack.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = LoadPack.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                // Under en-US, which writes month first, the script date is still read day first.
                Assert.Equal(new DateTime(2024, 2, 29), FormatDate.ScriptDate(new DateTime(2024, 2, 10), "<EndDay>/<Month>/<Year>"));
                // 5/3 gives 5 March, not 3 May.
                Assert.Equal(new DateTime(2024, 3, 5), FormatDate.ScriptDate(new DateTime(2024, 2, 10), "5/3/<Year>"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
                LoadPack.CurrentCulture = beforePack;
            }
        }

        [Fact]
        public void ProcessCallerDeliversAllOutputBeforeReturning()
        {
            var lines = new List<string>();
            // Runs /bin/echo, so the test needs a system that has it.
            using (var caller = new ProcessCaller("/bin/echo", "bonjour", null))
            {
                // A slow reader: the child has long exited when the line is handled.
                caller.StdOutReceived += (c, text) => { Thread.Sleep(700); lock (lines) lines.Add(text); };
                caller.Execute();
                Assert.Equal(0, caller.ExitCode);
            }
            // Checked after disposal: the slow handler must have added its line by the time the
            // caller is done.
            Assert.Equal(new[] { "bonjour" }, lines);
        }

        [Fact]
        public void ProgressTraitmentStacksStepsAndSpreadsCancel()
        {
            using (var parent = new ProgressTraitment(LString.From("Import")))
            using (var child = new ProgressTraitment(LString.From("Lecture"), parent))
            {
                using (parent.Doing("Fichier {0}", "a.txt"))
                {
                    // While the step is open the log holds it on top of one other entry, and its
                    // name has the argument filled in.
                    Assert.Equal(2, parent.DumpProcessLog().Length);
                    Assert.Equal("Fichier a.txt", parent.CurrentProcess.Name.Translate());
                }
                // Disposing the handle returned by Doing removes the step again.
                Assert.Single(parent.DumpProcessLog());
                Assert.Equal("Import", parent.Title);

                // After NoUserCancel, a user cancel on the child throws an LException.
                child.NoUserCancel();
                Assert.Throws<LException>(() => child.UserCancel());
                // A user cancel on the parent reaches the child, whose CancelCheck throws with
                // SystemAbort false.
                parent.UserCancel();
                var ex = Assert.Throws<CancelException>(() => child.CancelCheck());
                Assert.False(ex.SystemAbort);
                // After ResetCancel, CancelCheck passes without throwing.
                parent.ResetCancel();
                parent.CancelCheck();
            }
        }

        [Fact]
        public void ASystemCancelAfterTheTokenWasTakenIsReportedAsASystemAbort()
        {
            using (var traitment = new ProgressTraitment(LString.From("Sauvegarde")))
            {
                // The token is taken before the cancel and still sees it.
                CancellationToken token = traitment.CancellationToken;
                traitment.SystemCancel();
                Assert.True(token.IsCancellationRequested);
                var ex = Assert.Throws<CancelException>(() => traitment.CancelCheck());
                // SystemAbort true tells a system cancel apart from a user one.
                Assert.True(ex.SystemAbort);
            }
        }

        public class Sample : SerializableXml<Sample>
        {
            public string Nom;
            public decimal Montant;
            /// <summary>
            /// Starts empty; the initialiser below adds 3 and 4 to this list.
            /// </summary>
            public List<int> Lignes = new List<int>();
        }

        [Fact]
        public void SerializableXmlRoundTripsAndConvertsFromString()
        {
            var s = new Sample { Nom = "Caisse 1", Montant = 12.5m, Lignes = { 3, 4 } };
            // The public fields, decimal and list included, survive the round trip through XML.
            Sample back = SerializableXml<Sample>.LoadFromXML(s.ToXml());
            Assert.Equal("Caisse 1", back.Nom);
            Assert.Equal(12.5m, back.Montant);
            Assert.Equal(new[] { 3, 4 }, back.Lignes);
            // Malformed XML gives null from LoadFromXML, while LoadFromXMLWithError lets the error
            // through.
            Assert.Null(Sample.LoadFromXML("<pas du xml"));
            Assert.ThrowsAny<Exception>(() => Sample.LoadFromXMLWithError("<pas du xml"));

            // ParamCaisse has a TypeConverter that reads back the string it writes.
            var converter = TypeDescriptor.GetConverter(typeof(ParamCaisse));
            Assert.True(converter.CanConvertFrom(typeof(string)));
            Assert.IsType<ParamCaisse>(converter.ConvertFrom(converter.ConvertToString(new ParamCaisse())));
        }
    }
}
