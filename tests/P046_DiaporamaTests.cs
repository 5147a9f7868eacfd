/*
 * Tests the photo slideshow on a booted base whose service moves saved photos out to files. It
 * writes three one-colour images to a temporary folder and adds them to a slideshow, then waits
 * for the service to empty the photos' data column. It reads the slideshow back into a second
 * control, checks the images and the zoom window, and reorders the photos through the order
 * window. Windows opened modally are driven by WhenShown, whose timer ticks inside their message
 * loop. The static connection list and replicator are saved before the test and restored in
 * finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using SqlPhotosCollection;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The slideshow (046) on a booted base whose service moves each photo saved to the files of
    /// its zone, the front end linked to the service's web API.
    /// </summary>
    [Collection("BusinessBase")]
    public class P046_DiaporamaTests
    {
        /// <summary>
        /// The BusinessBase collection fixture, shared by the tests of that collection.
        /// </summary>
        private readonly BusinessBase _Base;

        public P046_DiaporamaTests(BusinessBase Base)
        {
            _Base = Base;
        }

        /// <summary>
        /// Runs Faire once a window of the class named Nom is shown (by a modal loop).
        /// </summary>
        static void WhenShown(string Nom, Action<Form> Faire)
        {
            // Polls every 50 ms; the timer runs on the message loop of whatever window is modal,
            // so it works while the caller is blocked in ShowDialog.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == Nom);
                if (form == null || !form.Visible)
                    return;
                // Disposed before the callback so Faire runs only once, even if the window stays
                // open while it runs.
                timer.Dispose();
                Faire(form);
            };
            timer.Start();
        }

        [Fact]
        public void SlideshowReadBackShowsItsPhotosZoomsAndKeepsANewOrder()
        {
            // A folder unique to this run, deleted with its files in finally.
            string dossier = Path.Combine(Path.GetTempPath(), "diaporama-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            // Each image is 40 by 30 and filled with one colour, named by its index, so the first
            // photo read back can be recognised by its red pixels.
            var fichiers = new[] { Color.Red, Color.Green, Color.Blue }.Select((c, i) =>
            {
                using (var b = new Bitmap(40, 30))
                {
                    using (var g = Graphics.FromImage(b))
                        g.Clear(c);
                    b.Save(Path.Combine(dossier, i + ".png"), ImageFormat.Png);
                }
                return Path.Combine(dossier, i + ".png");
            }).ToArray();
            // Both statics are replaced for the test and put back in finally, even if an assertion
            // fails.
            var avant = (SGBDM.ListeConnexions, SGBDM.Replicateur);
            SGBDM.ListeConnexions = _Base.Daemon.SqlPool;
            // Passes the part of the profile cookie after its '=' to the service's web API client.
            SGBDM.Replicateur = new LienReplicateur { Host = "127.0.0.1", WebAPI = new RepClient.WebAPI("127.0.0.1", _Base.Port, _Base.ProfileCookie().Split('=')[1]) };
            try
            {
                P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
                {
                    using (var form = new Form { ClientSize = new Size(200, 150) })
                    {
                        WindowsManager.Manager.MainWindow = form;
                        var diaporama = new Diaporama { Dock = DockStyle.Fill, Modifiable = DiaporamaModifiableState.Modifiable, TitleDiaporamaByDefault = "Veste" };
                        form.Controls.Add(diaporama);
                        form.Show();
                        // Set by the DiaporamaBinded event once the slideshow is saved and has its
                        // number; the test waits on it.
                        long lie = 0;
                        diaporama.DiaporamaBinded += d => lie = d.NoDiaporama;
                        diaporama.AjouterFichiers(fichiers);
                        UiTest.PumpUntil(() => lie != 0);
                        // Shared tail of the queries on the sequence's photos; ordering by l.index
                        // gives the slideshow order.
                        string photos = "FROM listesequencephoto AS l JOIN photo AS p ON p.no_photo = l.no_photo WHERE l.no_sequencephoto = " + lie;
                        // Hashes taken in the saved order, used at the end to check the new order.
                        string[] md5 = ((string)_Base.Scalar("SELECT string_agg(p.md5, ',' ORDER BY l.index) " + photos)).Split(',');
                        // The service moves the photos saved to its files.
                        UiTest.PumpUntil(() => (long)_Base.Scalar("SELECT count(*) " + photos + " AND p.data = ''") == 3);

                        // Read back, the slideshow shows its photos and a click zooms on the one shown.
                        var relu = new Diaporama { Dock = DockStyle.Fill, Modifiable = DiaporamaModifiableState.Modifiable };
                        // A second control reads the same slideshow back from its number.
                        form.Controls.Add(relu);
                        relu.BringToFront();
                        long relie = 0;
                        relu.DiaporamaBinded += d => relie = d.NoDiaporama;
                        // Setting the number starts the read, and the test waits until all three
                        // photos are loaded.
                        relu.NoDiaporama = lie;
                        UiTest.PumpUntil(() => relu.Photos.Count == 3);
                        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)relu.Photos[0].Image).GetPixel(5, 5).ToArgb());
                        // No size limit is set (slideshow or user setting): the photos keep their size.
                        Assert.All(relu.Photos, p => Assert.Equal(new Size(40, 30), p.Image.Size));
                        // The single picture box showing the current photo, clicked below to open
                        // the zoom window.
                        var image = relu.Controls.OfType<PictureBox>().Single();
                        Assert.NotNull(image.Image);
                        Image zoom = null;
                        WhenShown("PhotoZoomForm", f => { zoom = f.Controls.OfType<PictureBox>().Single().Image; f.Close(); });
                        // OnClick is protected, so it is called through reflection to raise the
                        // click as a user would.
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(image, new object[] { EventArgs.Empty });
                        // The zoom window's image was captured in the WhenShown callback before it
                        // closed the window.
                        Assert.NotNull(zoom);

                        // The last photo moved to the top in the order window: the sequence keeps
                        // that order.
                        WhenShown("OrdrePhoto", ordre =>
                        {
                            ((Listes.BListView)ordre.Controls.Find("listPhotos1", true).Single()).SelectedIndex = 2;
                            // Two moves up take the selected third photo to the top.
                            var swap = (Listes.DragDroppers.BoutonSwap)ordre.Controls.Find("boutonSwap1", true).Single();
                            swap.Deplacer(-1);
                            swap.Deplacer(-1);
                            ((Button)ordre.Controls.Find("vOk", true).Single()).PerformClick();
                        });
                        // ChangerOrdre opens the order window modally; the WhenShown callback
                        // above makes the changes and confirms them with OK.
                        relu.ChangerOrdre();
                        UiTest.PumpUntil(() => relie != 0);
                        // Saving the new order keeps the same slideshow number instead of making a
                        // new one.
                        Assert.Equal(lie, relie);
                        // Starting from the hashes in order 0, 1, 2, the third photo is now first:
                        // 2, 0, 1.
                        Assert.Equal(md5[2] + "," + md5[0] + "," + md5[1], _Base.Scalar("SELECT string_agg(p.md5, ',' ORDER BY l.index) " + photos));
                        form.Close();
                    }
                });
            }
            finally
            {
                (SGBDM.ListeConnexions, SGBDM.Replicateur) = avant;
                // Removes the temporary images even when the test fails.
                Directory.Delete(dossier, true);
            }
        }
    }
}
