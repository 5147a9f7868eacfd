/*
 * Feeds each people-counter format a small sample through its ACompterFichier reader on a
 * replication context, then checks the rows and the total passage that compterpassage holds for
 * that store. The fixture boots a base with stores 1 to 20, and each case writes to a store of its
 * own so counts never mix. Read writes the sample to a temporary file, builds options with two
 * sensors and creates the format's reader from the options and context before calling Lecture.
 * Counts reads the result back as "rows sum".
 */
using System;
using System.Collections.Generic;
using System.IO;
using melnoZo.TypeCompter;
using norteRo.Metier;
using Npgsql;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The people counters' files: each of the 11 formats reads a sample written from its
    /// parser, and the counts land in compterpassage through the replication.
    /// </summary>
    public class P029_TypeCompterTests : IClassFixture<P029_TypeCompterTests.Database>
    {
        /// <summary>
        /// A base booted by the program, with the stores the samples count for.
        /// </summary>
        public class Database : P041_MiseAJourTests.BootedBase
        {
            public Database()
            {
                // Stores 1 to 20 share their number and code; the cases use 1 to 12 and 20.
                Scalar("INSERT INTO magasin (no_magasin, code_magasin) SELECT n, n FROM generate_series(1, 20) n");
            }

            /// <summary>
            /// Every call opens a new connection, which the caller must dispose.
            /// </summary>
            public NpgsqlConnection Open()
            {
                var conn = StringSQL.CreateConnection(Url(DbName));
                conn.Open();
                return conn;
            }
        }

        private readonly Database _Db;

        public P029_TypeCompterTests(Database db)
        {
            _Db = db;
        }

        /// <summary>
        /// Reads the sample with the format's reader for store Magasin; sensors 0 and 1 count
        /// entries and exits.
        /// </summary>
        private void Read(Type format, long magasin, string sample)
        {
            // GetTempFileName creates an empty file that WriteAllText overwrites; the finally
            // block removes it even when the reader throws.
            string file = Path.GetTempFileName();
            // Samples write tabs as | so they stay readable, and the replacement restores the tabs
            // before the reader sees them.
            File.WriteAllText(file, sample.Replace("|", "\t"));
            // NbCapteur is 4, but only two sensor options are added, in sensor order: index 0
            // counts entries, index 1 exits.
            var options = new OptionCompter { No_Magasin = magasin.ToString(), NbCapteur = 4 };
            options.OptionsCapteurs.Add(new OptionCompter.OptionCapteur { Sens = MetierCompteurPassage.TSens.ENTREE });
            options.OptionsCapteurs.Add(new OptionCompter.OptionCapteur { Sens = MetierCompteurPassage.TSens.SORTIE });
            try
            {
                using (var conn = _Db.Open())
                using (var ctx = new ContexteReplicateur(new ProgressTraitment(), new RepEnvironment(null) { NUR = 5 }, conn))
                    ((ACompterFichier)Activator.CreateInstance(format, options, ctx)).Lecture(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private string Counts(long magasin)
        {
            // count and coalesce keep the text non-null, so a store without rows gives "0 0".
            return Convert.ToString(_Db.Scalar($"SELECT count(*) || ' ' || coalesce(sum(passage), 0) FROM compterpassage WHERE no_magasin = {magasin}"));
        }

        // Samples: "|" is a tab. Expected: rows, then the sum of the counts (exits negative,
        // two-way counts halved, as each parser codes it).
        [Theory]
        [InlineData(typeof(FichierICEV2), 1, "000010503202114:3000012\n", "1 12")]
        [InlineData(typeof(FichierCC4), 2, "#TCC4\nMagasin 2\nCapteurs\nC|05/03/2021|14:30|1|2|3|4\n", "4 10")]
        [InlineData(typeof(FichierCC4V2), 3, "#TCC4\nMagasin 3\nCapteurs\nC|05/03/2021|14:30|10|4|6|1\n", "4 10")]
        [InlineData(typeof(FichierTimless), 4, "7|05/03/2021|14:30|5|3\n", "2 -2")]
        [InlineData(typeof(FichierTCGroup), 5, "7.05/03/2021.14:30.9\n", "1 9")]
        [InlineData(typeof(FichierShoppertrack), 6, "05032021.14:30.7.12.9\n", "2 21")]
        [InlineData(typeof(FichierShoppertrack2), 7, "7|05/03/2021|14:30|12|9\n", "2 3")]
        [InlineData(typeof(FichierAES), 8, "id;site;machine;date;jour;heure;in;out\n1;x;7;2021-03-05;v;14:30;8;5\n", "2 3")]
        [InlineData(typeof(FichieriComptipixSansEntete), 9, "05/03/2021;14:30:15;4;2\n", "2 2")]
        [InlineData(typeof(FichieriComptipix), 10, "Compteur;1\ndate;heure;in;out\n05/03/2021;14:30:15;3;2\n", "2 1")]
        [InlineData(typeof(FichierAxper), 11, "site.porte.date.heure.in.out\na.b.2021-03-05.14:30.6.4\n", "2 2")]
        public void EachFormatReadsItsFileAndItsCountsLandInTheBase(Type format, long magasin, string sample, string counts)
        {
            // Only this case writes to its store, so Counts sees nothing but the rows this sample
            // produced.
            Read(format, magasin, sample);
            Assert.Equal(counts, Counts(magasin));
        }

        [Fact]
        public void AFileReadAgainUpdatesItsCountsInsteadOfAddingThem()
        {
            Read(typeof(FichierTCGroup), 20, "7.05/03/2021.14:30.9\n");
            Read(typeof(FichierTCGroup), 20, "7.05/03/2021.14:30.11\n7.05/03/2021.15:00.2\n");
            // The second file gives the 14:30 slot 11 and adds 2 at 15:00; 2 rows summing to 11 +
            // 2 = 13 show the first 9 was replaced, where adding would give 22.
            Assert.Equal("2 13", Counts(20));
        }

        [Fact]
        public void AShoppertrackFileEndingWithABlankLineKeepsItsCounts()
        {
            // The trailing blank line must not cost the counts: the result matches the store 6
            // case, 2 rows summing to 21.
            Read(typeof(FichierShoppertrack), 12, "05032021.14:30.7.12.9\n\n");
            Assert.Equal("2 21", Counts(12));
        }
    }
}
