/*
 * Drives the Proprieter property editor and the slideshow photo ordering against a booted
 * database. Each test swaps in its own user parameters through P003_BrowseTests.WithParams. The
 * constructor points RepMetier.Comportement.SchemaPool at the fixture's daemon pool, so business
 * objects such as MetierModele read their fields from that database. The Proprieter tests set the
 * type and name parameters for one property index, bind a model, and check that only the model row
 * writes edits back. The photo test reorders three generated images in OrdrePhoto, hands that
 * order to a Diaporama that saves it, and reads it back through a second Diaporama.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using AvForm;
using AvSaisie;
using LienSGBDM;
using norroZo.Utilitaire;
using norteRo.Metier.Mouvement;
using SqlPhotosCollection;
using TemplateObjet.ParamsControl;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The property editor (001) and the slideshow's photo order (046), on business objects
    /// whose fields come from the shipped schema.
    /// </summary>
    [Collection("WinForms")]
    public class P001_ProprieterTests : IClassFixture<P030_033_BusinessCoreTests.Database>
    {
        private readonly P030_033_BusinessCoreTests.Database _Db;

        public P001_ProprieterTests(P030_033_BusinessCoreTests.Database db)
        {
            _Db = db;
            // This is set in the constructor, and xUnit builds a new instance for each test, so
            // every MetierModele is created after the schema pool is in place. The previous pool
            // is never restored by this class.
            RepMetier.Comportement.SchemaPool = db.Daemon.SqlPool;
        }

        /// <summary>
        /// Single throws unless exactly one control of that name exists anywhere below parent. A
        /// duplicated or renamed designer control therefore fails here rather than at a later
        /// assertion.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ProprieterShowsTheModelPropertyAndSavesTheEdit()
        {
            var user = new P003_BrowseTests.FormatParams();
            // The index 3 in the parameter keys matches the index given to Proprieter and to
            // SetModelePropriete. The Text type is what makes the text box the visible editor.
            user.Values["ParamsModTypePropriete3"] = (int)LocalComportement.TypePropriete.Text;
            user.Values["ParamsModNamePropriete3"] = "Doublure";
            P003_BrowseTests.WithParams(user, () =>
            {
                var modele = new MetierModele();
                modele.SetModelePropriete(3, "coton", false);
                using (var form = new Form { ClientSize = new Size(650, 40) })
                {
                    // The true argument makes a model row, read from the ParamsMod parameters. The
                    // next test contrasts it with a criteria row built with false.
                    var propriete = new Proprieter(true, 3) { Dock = DockStyle.Fill };
                    form.Controls.Add(propriete);
                    form.Show();
                    propriete.MetierModele = modele;
                    var texte = Find<TextBox>(propriete, "vTextpropriete");
                    Assert.Equal("Doublure", Find<Label>(propriete, "vLabelPropriete").Text);
                    Assert.True(texte.Visible);
                    Assert.Equal("coton", texte.Text);
                    // The field name is derived from the index: property 3 gives propriete3.
                    Assert.Equal("propriete3", propriete.GetChamp());

                    // Setting the text is enough, with no save call: the next assertion shows the
                    // model already holds the new value.
                    texte.Text = "lin";
                    Assert.Equal("lin", modele.GetModelePropriete(3));
                    form.Close();
                }
            });
        }

        [Fact]
        public void ProprieterWritesDecimalsWithADotAndKeepsCriteriaRowsUnsaved()
        {
            var user = new P003_BrowseTests.FormatParams();
            // Both the model and the criteria parameters give property 4 the Decimal type, so each
            // row edits it with a NumericUpDown.
            user.Values["ParamsModTypePropriete4"] = (int)LocalComportement.TypePropriete.Decimal;
            user.Values["ParamsCritTypePropriete4"] = (int)LocalComportement.TypePropriete.Decimal;
            P003_BrowseTests.WithParams(user, () =>
            {
                var modele = new MetierModele();
                modele.SetModelePropriete(4, "2", false);
                using (var form = new Form())
                {
                    var mod = new Proprieter(true, 4);
                    var crit = new Proprieter(false, 4);
                    form.Controls.AddRange(new Control[] { mod, crit });
                    form.Show();
                    mod.MetierModele = modele;
                    crit.MetierModele = modele;
                    Find<NumericUpDown>(mod, "vNPropriete").Value = 12.5m;
                    // 12.5m is stored as the string 12.5 with a dot, even though the profile
                    // culture from FormatParams is fr-FR.
                    Assert.Equal("12.5", modele.GetModelePropriete(4));
                    // A criteria row neither loads nor writes the model.
                    var n = Find<NumericUpDown>(crit, "vNPropriete");
                    Assert.Equal(0m, n.Value);
                    n.Value = 7m;
                    // GetValue returns the criteria row's own value, 7 as the string 7. The model
                    // keeps the 12.5 written by the model row.
                    Assert.Equal("7", crit.GetValue());
                    Assert.Equal("12.5", modele.GetModelePropriete(4));
                    form.Close();
                }
            });
        }

        static Bitmap Image(Color color)
        {
            // Solid bitmaps of different colours give three photos with different content, hence
            // different MD5 values that track the order.
            var b = new Bitmap(40, 30);
            using (var g = Graphics.FromImage(b))
                g.Clear(color);
            return b;
        }

        [Fact]
        public void OrdrePhotoReordersTheSlideshowWhichIsSaved()
        {
            var user = new P003_BrowseTests.FormatParams();
            P003_BrowseTests.WithParams(user, () =>
            {
                var sequence = new MetierSequencePhoto(user) { PhotosSizeMax = 64 };
                foreach (var c in new[] { Color.Red, Color.Green, Color.Blue })
                    sequence.AddPhoto(Image(c), ImageFormat.Png);
                var photos = sequence.GetPhotos();
                // The MD5 values are captured before reordering, so the expected stored order can
                // be written by index as 1, 0, 2.
                var md5 = photos.Select(p => p.MD5).ToArray();
                List<MetierSequencePhoto.Photo> ordre;
                using (var fenetre = new OrdrePhoto(photos))
                {
                    fenetre.Show();
                    var liste = (Listes.BrowseMem<MetierSequencePhoto.Photo>)fenetre.Controls.Find("listPhotos1", true).Single();
                    // Each row shows its photo as a thumbnail.
                    Assert.NotNull(liste.StyleCase[liste.Items[0].data[0].Apparence].Image);
                    // Selecting the first row and moving it down by one swaps the first two
                    // photos, giving the order photos[1], photos[0], photos[2].
                    liste.SelectedIndex = 0;
                    ((Listes.DragDroppers.BoutonSwap)fenetre.Controls.Find("boutonSwap1", true).Single()).Deplacer(1);
                    ((Button)fenetre.Controls.Find("vOk", true).Single()).PerformClick();
                    Assert.Equal(DialogResult.OK, fenetre.DialogResult);
                    // Photos is read after OK and kept outside the using block, because Ordonner
                    // needs it below.
                    ordre = fenetre.Photos;
                    Assert.Equal(new[] { photos[1], photos[0], photos[2] }, ordre);
                }

                // The slideshow saves the new sequence in that order and tells its host.
                var before = SGBDM.ListeConnexions;
                SGBDM.ListeConnexions = _Db.Daemon.SqlPool;
                try
                {
                    using (var form = new Form())
                    {
                        var diaporama = new Diaporama { Dock = DockStyle.Fill, Modifiable = DiaporamaModifiableState.Modifiable, TitleDiaporamaByDefault = "Veste" };
                        form.Controls.Add(diaporama);
                        form.Show();
                        WindowsManager.Manager.MainWindow = form;
                        long lie = 0;
                        // DiaporamaBinded reports the slideshow's number. lie stays 0 until the
                        // event fires, which is what the pump below waits for.
                        diaporama.DiaporamaBinded += d => lie = d.NoDiaporama;
                        diaporama.Montrer(sequence);
                        diaporama.Ordonner(ordre);
                        UiTest.PumpUntil(() => lie != 0);
                        // string_agg ordered by l.index rebuilds the saved sequence as a
                        // comma-separated list of MD5 values, in the order chosen in the dialog.
                        Assert.Equal(md5[1] + "," + md5[0] + "," + md5[2], _Db.Scalar(
                            "SELECT string_agg(p.md5, ',' ORDER BY l.index) FROM listesequencephoto AS l JOIN photo AS p ON p.no_photo = l.no_photo WHERE l.no_sequencephoto = " + lie));

                        // Another slideshow given that number reads the photos in that order.
                        var relu = new Diaporama();
                        form.Controls.Add(relu);
                        // Setting NoDiaporama alone starts the read. The pump then waits until all
                        // three photos are loaded.
                        relu.NoDiaporama = lie;
                        UiTest.PumpUntil(() => relu.Photos.Count == 3);
                        Assert.Equal(new[] { md5[1], md5[0], md5[2] }, relu.Photos.Select(p => p.MD5));
                        form.Close();
                    }
                }
                finally { SGBDM.ListeConnexions = before; }
            });
        }
    }
}
