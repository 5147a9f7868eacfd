/*
 * Prints article labels through EltronBon to an ImprimanteEltron that records the bytes and text
 * it is sent. The data comes from a booted base seeded with one store, one model and criterion,
 * one size m article with codes of types 1 and 14, and label templates 1 and 2. Print gives each
 * call a fresh pool set as the global one and forces French culture. It runs EltronBon in a
 * ContexteMetier for NUR 3 and store 16387, then restores culture and closes the pool. The tests
 * check the exact EPL bytes, the copy count of an order line, the serialized RFID labels and the
 * behaviour when the printer is off line.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ImpressionDirect;
using ImpressionDirect.Eltron;
using ImpressionDirect.ParamIDirect;
using LienSGBDM;
using Port;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Labels of an article printed by EltronBon on the stand-in printer (stubs/Eltron), the
    /// article read from a base booted by the program and a few rows.
    /// </summary>
    public class P017_EltronTests : IClassFixture<P017_EltronTests.Database>
    {
        public class Database : P041_MiseAJourTests.BootedBase
        {
            public Database()
            {
                Scalar(@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (16387, 7, 'Lyon');
INSERT INTO etiquette (no_etiquette, libelle) VALUES (1, 'Type 6'), (2, 'Octo+ 1');
INSERT INTO marque (no_marque, nom) VALUES (1, 'solano');
INSERT INTO collection (no_collection, libelle) VALUES (1, 'Printemps');
INSERT INTO niveau2 (no_niveau2, libelle) VALUES (1, 'marine');
INSERT INTO niveau3 (no_niveau3, libelle) VALUES (1, 'lin');
INSERT INTO classification (no_classification, no_classificationlien, code, libelle) VALUES (1, NULL, '2026', 'Saison 2026'), (2, 1, 'FEM', 'femme'), (3, 2, 'ROB', 'robes');
INSERT INTO modele (no_modele, code_modele, libelle, no_marque, no_classification, no_etiquette, coderef) VALUES (1, 'rb100', 'robe longue', 1, 3, 1, 12);
INSERT INTO critmod (no_critmod, no_modele, libelle, no_niveau2, no_niveau3, no_collection, coderef) VALUES (1, 1, 'bleu nuit', 1, 1, 1, 5);
INSERT INTO libtaille (no_libtaille, libelle, ordre) VALUES (1, 'm', 2);
INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, pa, pva, no_dispotaille) VALUES (10, 1, 16387, 1, 21.40, 49.90, 100);
INSERT INTO code (no_code, no_article, code, type) VALUES (1, 10, '2000000012346', 1), (2, 10, '3000000012343', 14);
INSERT INTO critcode (no_critcode, no_critmod, no_code, no_libtaille) VALUES (1, 1, 1, 1), (2, 1, 2, 1);");
            }
        }

        private readonly Database _Db;

        public P017_EltronTests(Database db)
        {
            _Db = db;
            // These OptionIDirect settings are static and shared by every test, so each test
            // resets them to the same values before printing.
            OptionIDirect.EltronBonActif = false;
            OptionIDirect.EltronX = OptionIDirect.EltronY = OptionIDirect.EltronDelay = OptionIDirect.EltronDelayo1 = 0;
        }

        /// <summary>
        /// Prints the labels of the options with the front end's pool on the test base, in French.
        /// </summary>
        private void Print(ImprimanteEltron Printer, OptionBons Options)
        {
            SqlConnectionsPool pool = _Db.CreatePool(2);
            SGBDM.ListeConnexions = pool;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            var tt = new ProgressTraitment();
            // The French culture is what makes prices print with a comma, as in "49,90" in the
            // expected output.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                // NUR 3 here is the value that RFID serials are built on in the RFID test; the
                // context is disposed before the finally block closes the pool.
                using (var ctx = new ContexteMetier(tt, new RepEnvironment(null) { NUR = 3, NoMagasin = "16387" }, pool.GetConnection(tt)))
                    new EltronBon { Liaison = Printer }.Print(ctx, Options);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                pool.CloseConnections(tt);
            }
        }

        /// <summary>
        /// Builds the expected byte stream: byte parts are added unchanged and string parts are
        /// encoded in code page 850; a part of any other type throws InvalidCastException.
        /// </summary>
        private static byte[] Cp850(params object[] Parts)
        {
            var bytes = new List<byte>();
            foreach (object part in Parts)
            {
                if (part is byte b)
                    bytes.Add(b);
                else
                    bytes.AddRange(Encoding.GetEncoding(850).GetBytes((string)part));
            }
            return bytes.ToArray();
        }

        [Fact]
        public void AnArticleSelectedTwicePrintsItsEplLabelTwice()
        {
            var printer = new ImprimanteEltron();
            // Selecting article 10 twice with Qte 1 yields one label block whose print command is
            // P2, not two separate blocks.
            Print(printer, new OptionBons { Mode = OptionBons.Modes.Articles, Ligne = new List<string> { "10", "10" }, Qte = 1 });

            // Type 6 of the model: the information line (classification code, brand, season,
            // purchase price, store code), model, labels, price with the euro as byte 213, size,
            // barcode and the count.
            byte[] expected = Cp850(
                "N\nD15\noRE\n",
                "A340,260,2,1,1,1,N,\"ROB solano Prin 21    007\"\n",
                "A340,246,2,3,1,1,N,\"RB100\"\n",
                "A340,224,2,2,1,1,N,\"Robe longue\"\n",
                "A340,206,2,2,1,1,N,\"Marine\"\n",
                "A190,206,2,3,1,1,N,\"Lin\"\n",
                "A340,188,2,2,1,1,N,\"Bleu nuit\"\n",
                "A260,170,2,3,2,2,N,\"  49,90", (byte)213, "\"\n",
                "A340,170,2,2,2,2,N,\"M\"\n",
                "B270,106,2,E30,2,1,80,B,\"2000000012346\"\n",
                "P2\n");
            // Recu holds the raw bytes sent, and IsOpen being false shows the printer link was
            // closed once printing ended.
            Assert.Equal(expected, printer.Recu);
            Assert.False(printer.IsOpen);
        }

        [Fact]
        public void TheLineOfAPurchaseOrderPrintsTheQuantityAsked()
        {
            // Purchase order 2 has one line for criterion 1, with a detail row ordering 30 of
            // article 10.
            _Db.Scalar(@"INSERT INTO entcde (no_entcde, no_magasin, code_ent, datevaleur) VALUES (2, 16387, 2, '2026-01-10');
INSERT INTO ligcde (no_ligcde, no_entcde, no_critmod) VALUES (2, 2, 1);
INSERT INTO detcde (no_detcde, no_ligcde, no_article, qt_cde, pa, pv) VALUES (2, 2, 10, 30, 21.40, 49.90);");
            var printer = new ImprimanteEltron();
            Print(printer, new OptionBons { Mode = OptionBons.Modes.Lignes, TypeMvt = norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.commande_achat, Ligne = new List<string> { "2" }, Qte = 3 });

            // Exactly one print command is sent, and its count 3 comes from the options' Qte, not
            // from the detail row's qt_cde of 30.
            Assert.Equal(new[] { "P3" }, printer.Texte.Split('\n').Where(l => l.StartsWith("P")));
        }

        [Fact]
        public void RfidLabelsGetASerialPerCopyWrittenToTheTagAndTheQrCode()
        {
            var printer = new ImprimanteEltron();
            // PrintToEtqNo "2" selects the second label template, which produces the ^XA...^XZ
            // labels checked below, one per copy for Qte 2.
            Print(printer, new OptionBons { Mode = OptionBons.Modes.Articles, Ligne = new List<string> { "10" }, Qte = 2, PrintToEtqNo = "2" });

            // Splitting on each ^XZ terminator and dropping blank pieces leaves one string per
            // printed label.
            string[] labels = printer.Texte.Split(new[] { "^XZ" }, StringSplitOptions.RemoveEmptyEntries).Where(l => l.Trim() != "").ToArray();
            Assert.Equal(2, labels.Length);
            for (int copy = 1; copy <= 2; copy++)
            {
                // The NUR above the GTIN's own count of serials at this NUR.
                string epc = BitConverter.ToString(Ean13.GenerateEPCRFIDCode("3000000012343", ((3L << 24) + copy).ToString())).Replace("-", "");
                string label = labels[copy - 1];
                Assert.StartsWith("^XA", label.TrimStart());
                // The same EPC must be both the QR code's data, after the LA, prefix, and the data
                // written to the tag by ^RFW.
                Assert.Contains("^FH\\^FDLA," + epc + "^FS", label);
                Assert.Contains("^RFW,H^FD" + epc + "^FS", label);
                Assert.Contains("^FT598,380^A0B,92,91^FB300,1,0,C^FH\\^FD49,90^FS", label);
                // The printed 125 equals the model's coderef 12 followed by the criterion's
                // coderef 5.
                Assert.Contains("^FT290,370^A@B,45,40,TT0003M_^FH\\^CI17^F8^FD125^FS^CI0", label);
                // FEMME is the label of the classification above the model's own, in upper case;
                // the next line joins the root classification's code and the collection label with
                // a slash.
                Assert.Contains("^FT430,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FDFEMME^FS^CI0", label);
                Assert.Contains("^FT380,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD2026/PRINTEMPS^FS^CI0", label);
            }
        }

        [Fact]
        public void APrinterOffLineStopsTheRfidLabelsAtTheFirstCopy()
        {
            // The recording printer is made to report itself off line from the start.
            var printer = new ImprimanteEltron { EnLigne = false };
            // The serialrfid row count is read before printing so the assert can measure how many
            // serials the print consumed.
            long before = Count();
            Print(printer, new OptionBons { Mode = OptionBons.Modes.Articles, Ligne = new List<string> { "10" }, Qte = 3, PrintToEtqNo = "2" });

            // One serial taken for the copy that failed, none for the two others.
            Assert.Equal(before + 1, Count());
            // Nothing reaches the printer, yet the serial taken for the first copy stays in the
            // table.
            Assert.Empty(printer.Recu);
        }

        /// <summary>
        /// Opens its own short-lived pool, since Print closes its pool when it returns; returns the
        /// number of serialrfid rows.
        /// </summary>
        private long Count()
        {
            SqlConnectionsPool pool = _Db.CreatePool();
            var tt = new ProgressTraitment();
            try
            {
                return Convert.ToInt64(SQLDirectReader.Scalar(tt, pool.GetConnection(tt), "SELECT count(*) FROM serialrfid"));
            }
            finally
            {
                pool.CloseConnections(tt);
            }
        }
    }
}
