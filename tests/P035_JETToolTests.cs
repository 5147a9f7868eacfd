/*
 * Checks the JET tool's verifiers on an audit trail, a fiscal archive and a signed PDF. Each
 * accepts the input as built and rejects it once one line or byte changes. The constructor makes a
 * temporary directory for each test, and Dispose deletes it with everything in it. Trail writes
 * four logger lines over two days through GestionnaireAuditNF525, and ExtrairePiste gzips what
 * LecteurPisteAuditNF525 reads for a period. FiscalArchive zips files with a signed list of their
 * sizes and hashes, and SignPdf appends a signed size and hash to a PDF.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using logger;
using logger.Chiffrement;
using piu_Ventes;
using PolarisJETUtils;
using VReport;
using VReport.Configuration;
using VReport.Constantes;
using VReport.Formaters;
using Xunit;

namespace RepDaemon.Tests
{
    public class P035_JETToolTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form gives every test instance its own folder, so the trails and archives
        /// of different tests never share files.
        /// </summary>
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "p035-" + Guid.NewGuid().ToString("N"));

        public P035_JETToolTests()
        {
            Directory.CreateDirectory(_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        /// <summary>
        /// A trail of the logger: two lines on a past day (its file renamed to that day), then two today.
        /// </summary>
        string Trail()
        {
            // The trail folder sits under _Dir, so Dispose removes it with the rest.
            string trail = Path.Combine(_Dir, "audit-nf525", "7");
            var manager = new GestionnaireAuditNF525(7, trail);
            manager.EnregistrementPiste(OperationAuditNF525.DemarrageApplicatif, "démarrage", "rep:7", "poste", null, null);
            manager.EnregistrementPiste(OperationAuditNF525.Sauvegarde, "sauvegarde", "rep:7", "poste", null, null);
            // The manager is closed before its file is moved, and a second manager is opened
            // afterwards; the tests expect IDs 1 and 2 in the past file and 3 and 4 today.
            manager.Close();
            var day = DateTime.Today.AddDays(-3);
            // Single throws unless the first manager left exactly one log file, so the move always
            // renames that file.
            string file = Directory.GetFiles(trail, "*.log", SearchOption.AllDirectories).Single();
            // The past file is named audit-nf525-yyyyMMdd-NUR7.log under a year folder, three days
            // back; the extraction tests rely on it being read as that day's file.
            string past = Path.Combine(trail, day.ToString("yyyy"), "audit-nf525-" + day.ToString("yyyyMMdd") + "-NUR7.log");
            Directory.CreateDirectory(Path.GetDirectoryName(past));
            File.Move(file, past);
            manager = new GestionnaireAuditNF525(7, trail);
            manager.EnregistrementPiste(OperationAuditNF525.OperationMaintenance, "maintenance", "user:1", "poste", "infos", null);
            manager.EnregistrementPiste(OperationAuditNF525.ArretApplicatif, "arrêt", "rep:7", "poste", null, null);
            manager.Close();
            return trail;
        }

        /// <summary>
        /// Hashes only the first length bytes and returns Base64, the form written to every
        /// "Empreinte" attribute.
        /// </summary>
        static string Sha256(byte[] data, int length)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(data, 0, length));
        }

        /// <summary>
        /// A fiscal archive as the JET tool reads it: the files and "signature.xml", their list
        /// with size and SHA-256, signed with the journal key.
        /// </summary>
        static void FiscalArchive(string archive, params string[] files)
        {
            // PreserveWhitespace keeps whitespace nodes as written, so OuterXml after signing
            // gives the text that was signed.
            var list = new XmlDocument { PreserveWhitespace = true };
            list.AppendChild(list.CreateElement("ArchiveFiscale"));
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(archive)))
            {
                foreach (string file in files)
                {
                    byte[] data = File.ReadAllBytes(file);
                    XmlElement entry = list.CreateElement("Fichier");
                    entry.SetAttribute("Nom", Path.GetFileName(file));
                    entry.SetAttribute("Taille", data.Length.ToString());
                    entry.SetAttribute("Empreinte", Sha256(data, data.Length));
                    list.DocumentElement.AppendChild(entry);
                    Write(zip, Path.GetFileName(file), data);
                }
                // The list is signed only after every file has its entry, so the signature covers
                // all names, sizes and hashes; signature.xml is then the last zip entry.
                VegaSigneXML.Signe(list);
                // UTF8Encoding(false) writes no byte-order mark, so the entry holds only the XML
                // text.
                Write(zip, "signature.xml", new System.Text.UTF8Encoding(false).GetBytes(list.OuterXml));
            }
        }

        static void Write(ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip, string name, byte[] data)
        {
            zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name) { Size = data.Length });
            zip.Write(data, 0, data.Length);
            zip.CloseEntry();
        }

        /// <summary>
        /// Signs a PDF as the JET tool checks it: a "%VegaSigneXML:" line with the signed size and
        /// SHA-256 of the content, then the PDF's startxref and %%EOF.
        /// </summary>
        static void SignPdf(string pdf)
        {
            byte[] data = File.ReadAllBytes(pdf);
            // Latin-1 maps each byte to one character, so the regex can scan binary PDF bytes;
            // Last takes the final startxref, and it throws if the PDF has none.
            string startxref = System.Text.RegularExpressions.Regex.Matches(System.Text.Encoding.GetEncoding("iso-8859-1").GetString(data), @"startxref\s+(\d+)")
                .Cast<System.Text.RegularExpressions.Match>().Last().Groups[1].Value;
            var signed = new XmlDocument { PreserveWhitespace = true };
            XmlElement root = signed.CreateElement("PDFSigne");
            // Size and hash cover the PDF as it stood before the append, so they describe the
            // leading bytes of the signed file.
            root.SetAttribute("Taille", data.Length.ToString());
            root.SetAttribute("Empreinte", Sha256(data, data.Length));
            signed.AppendChild(root);
            VegaSigneXML.Signe(signed);
            // The startxref value and %%EOF are repeated after the signature line, so the file
            // still ends like a PDF pointing to the same cross-reference table.
            File.AppendAllText(pdf, "\n%VegaSigneXML:" + signed.OuterXml + "\nstartxref\n" + startxref + "\n%%EOF\n");
        }

        /// <summary>
        /// What the tool's extraction button writes: the trail's reader copied into a .audit.gz.
        /// </summary>
        static void ExtrairePiste(string dossier, DateTime debut, DateTime fin, string fichier)
        {
            // The reader is disposed before the gzip stream, whose disposal then writes the gzip
            // trailer to the file.
            using (var gzip = new GZipStream(File.Create(fichier), CompressionMode.Compress))
            using (var lecteur = new LecteurPisteAuditNF525(dossier, debut, fin))
                lecteur.CopyTo(gzip);
        }

        [Fact]
        public void ExtractingAPeriodWritesItsAuditGzFromTheLastLineBefore()
        {
            string archive = Path.Combine(_Dir, "jet.audit.gz");
            // Only today is asked for, yet the output starts with ID 2, the past day's last line,
            // before today's 3 and 4.
            ExtrairePiste(Trail(), DateTime.Today, DateTime.Today, archive);

            // TrimEnd drops the final newline so Split yields no empty last element, and each line
            // is parsed only to read its ID.
            using (var reader = new StreamReader(new GZipStream(File.OpenRead(archive), CompressionMode.Decompress)))
                Assert.Equal(new[] { 2, 3, 4 }, reader.ReadToEnd().TrimEnd('\n').Split('\n').Select(l => new LigneAuditNF525(l).ID));
        }

        [Fact]
        public void VerifyingAnExtractedTrailReportsItSoundAndThenTheChangedLine()
        {
            string trail = Trail(), archive = Path.Combine(_Dir, "jet.audit.gz");
            ExtrairePiste(trail, DateTime.Today.AddDays(-7), DateTime.Today, archive);
            // Seven days back take in all four lines; new string[4] is four nulls, meaning no line
            // reports an error.
            Assert.Equal(new string[4], VerificationArchive.Verification(archive).Select(l => l.Erreur));

            // Max must pick the file holding today's lines, where the maintenance line is.
            string file = Directory.GetFiles(trail, "*.log", SearchOption.AllDirectories).Max();
            File.WriteAllText(file, File.ReadAllText(file).Replace("\tmaintenance\t", "\tMaintenance\t"));
            ExtrairePiste(trail, DateTime.Today.AddDays(-7), DateTime.Today, archive);
            var lines = VerificationArchive.Verification(archive);
            Assert.Equal(new[] { 3 }, lines.Where(l => l.Erreur != null).Select(l => l.Ligne.ID));
            // lines[2] is the third line, ID 3, the one edited.
            Assert.StartsWith("Signature invalide", lines[2].Erreur);
        }

        [Fact]
        public void FiscalArchiveIsSoundUntilAFileInItChanges()
        {
            string gt = Path.Combine(_Dir, "grandtotalperiode.csv"), tickets = Path.Combine(_Dir, "tickets.csv");
            File.WriteAllText(gt, "20240115;1200.50;150.00\n");
            File.WriteAllText(tickets, "T1;150.00\n");
            string archive = Path.Combine(_Dir, "Archive20240115-NUR7.zip");
            FiscalArchive(archive, gt, tickets);
            Assert.True(MetierGrandTotalPeriode.VerificationGrandTotalPeriode(archive));

            // "9200.50" has the same length as "1200.50", so the size recorded in signature.xml
            // still matches and only the hash can catch the change.
            File.WriteAllText(gt, "20240115;9200.50;150.00\n");
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(archive))
            {
                // The update rewrites the zip with the new grandtotalperiode.csv replacing the
                // entry of that name, while signature.xml stays as signed.
                zip.BeginUpdate();
                zip.Add(gt, "grandtotalperiode.csv");
                zip.CommitUpdate();
            }
            Assert.False(MetierGrandTotalPeriode.VerificationGrandTotalPeriode(archive));
        }

        [Fact]
        public void SignedPdfIsSoundUntilAByteChanges()
        {
            // One level "Article" and one money column "Montant" give a one-row ticket: "Robe",
            // 150.
            var data = new DataSet { Title = "Ticket" };
            data._LevelsDef.Add(new LevelParameter("Article", ElementFieldType.Reference));
            data._ColumnsDef.Add(new ColumnParameter("Montant", ElementFieldType.Money, 0));
            data.AddRow(new object[] { "Robe" }, 150m);
            var formater = new PrintableFormater();
            formater.Render(data);
            string pdf = Path.Combine(_Dir, "ticket.pdf");
            new VReport.Renderer.PDF(formater).Render(null, null, pdf, "");
            // Before SignPdf the PDF carries no signature line, so verification fails.
            Assert.False(VegaSigneXML.VerificationSignePDF(pdf));

            SignPdf(pdf);
            Assert.True(VegaSigneXML.VerificationSignePDF(pdf));

            var latin1 = System.Text.Encoding.GetEncoding("iso-8859-1");
            // Latin-1 round-trips every byte, so only "Robe" becomes "Rose"; the length is the
            // same, so only the hash detects it.
            File.WriteAllText(pdf, File.ReadAllText(pdf, latin1).Replace("(Robe)", "(Rose)"), latin1);
            Assert.False(VegaSigneXML.VerificationSignePDF(pdf));
        }
    }
}
