/*
 * Takes a record file through its whole cycle on a temporary file: add three records of two kinds,
 * read them back, update in place, delete, and truncate. dernier_lu holds the record of the last
 * Get, and Put and Delete act on it, so each one is preceded by a Get.
 */
using System.IO;
using GFiles;
using Xunit;

namespace RepDaemon.Tests
{
    public class P014_GFilesTests
    {
        [Fact]
        public void GestFileAddsGetsPutsDeletesAndTruncatesRecords()
        {
            string path = Path.GetTempFileName();
            try
            {
                var file = new GestFile(path);
                file.Add(new GFRecordCoupleMag { MagDeb = 5, MagCred = 12 });
                file.Add(new GFRecordEan { Ean = "4006381333931", Qte = 3 });
                file.Add(new GFRecordEan { Ean = "abc", Qte = -2 });
                // Records are addressed by index, and 45 bytes for three records gives 15 bytes
                // each.
                Assert.Equal(45, new FileInfo(path).Length);

                // The store-pair marker routes the first record to GFRecordCoupleMag.
                file.Get(0);
                Assert.Equal("D005C012", file.dernier_lu.ToString());

                file.Get(1);
                ((GFRecordEan)file.dernier_lu).Qte = 7;
                file.Put();
                file.Get(1);
                // The new quantity follows the Q and the code is unchanged.
                Assert.Equal("4006381333931Q7", file.dernier_lu.ToString());

                file.Get(0);
                // Removing record 0 shifts the two Ean records down to indexes 0 and 1.
                file.Delete();
                Assert.Equal(2, file.Records());
                file.Get(1);
                // The code is read back in upper case.
                Assert.Equal("ABC", ((GFRecordEan)file.dernier_lu).Ean);

                file.Truncate(1);
                Assert.Equal(1, file.Records());
                // With one record left, index 1 is past the end.
                Assert.Throws<GFRecordNotFoundException>(() => file.Get(1));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
