/*
 * Checks the criteria picker against a small database. The fixture adds models, their criteria,
 * one article and its barcode. Each test builds a picker on a shown form with list preloading
 * switched on. The inner scanner turns a barcode into criteria numbers and reports them through
 * EvRechercheTerminee. Lecture loads the list that OnSuivant and OnPrecedent step through.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LectureCodeBarres;
using LienSGBDM;
using RepGestionSQL;
using SelectionUniversel;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// xUnit never runs two tests of one collection at once, so these window tests do not overlap
    /// with the others in WinForms.
    /// </summary>
    [Collection("WinForms")]
    public class P044_SelectionUniverselTests : IClassFixture<P044_SelectionUniverselTests.Database>, IDisposable
    {
        /// <summary>
        /// Three models (one in quarantine) and their criteria, an article and its barcode.
        /// </summary>
        public class Database : P042_RepGestionSQLTests.Database
        {
            /// <summary>
            /// The base constructor runs first, so these rows are added to the database it has
            /// already prepared.
            /// </summary>
            public Database()
            {
                // Model 16512 is in quarantine and owns criterion 16524; the article points at
                // criterion 16522, model xyz9 with level noir.
                Execute(@"
INSERT INTO niveau1 (no_niveau1, libelle) VALUES (16500, 'noir'), (16501, 'blanc');
INSERT INTO modele (no_modele, code_modele, libelle) VALUES (16510, 'abc1', 'Veste'), (16511, 'xyz9', 'Pantalon');
INSERT INTO modele (no_modele, code_modele, libelle, quarantaine) VALUES (16512, 'abc0', 'Gilet', 1);
INSERT INTO critmod (no_critmod, no_modele, no_niveau1, quarantaine) VALUES (16520, 16510, 16501, 0), (16521, 16510, 16500, 0), (16522, 16511, 16500, 0), (16523, 16511, 16501, 0), (16524, 16512, 16501, 0);
INSERT INTO article (no_article, no_critmod) VALUES (16530, 16522);
INSERT INTO code (no_code, no_article, code) VALUES (16540, 16530, '3760001234567');");
            }
        }

        private readonly SqlConnectionsPool _Pool;

        public P044_SelectionUniverselTests(Database db)
        {
            _Pool = db.CreatePool();
            // The picker's queries go through this global connection list, which Dispose sets back
            // to null before closing the pool.
            SGBDM.ListeConnexions = _Pool;
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            _Pool.CloseConnections(new ProgressTraitment());
        }

        [Fact]
        public void ThePickerFindsAModelByBarcodeAndStepsThroughTheModels()
        {
            var user = new P003_BrowseTests.FormatParams();
            // AutoLoad is off, so the test starts the list load itself with Lecture below.
            user.Values["ParamsPreChargementListe"] = true;
            P003_BrowseTests.WithParams(user, () =>
            {
                using (var form = new Form())
                using (var picker = new AvSelectCritere { AutoLoad = false })
                {
                    form.Controls.Add(picker);
                    form.Show();

                    EventArgsSelect found = null;
                    // Each search overwrites found, so the last assertion reads the result of the
                    // second search.
                    picker.EvRechercheTerminee += (s, e) => found = e;
                    // Single throws unless the picker holds exactly one ControlCode.
                    var scanner = picker.Controls.OfType<ControlCode>().Single();
                    picker.CodeBarreText = "3760001234567";
                    scanner.Rechercher();
                    // The barcode resolves to the article's criterion 16522, not to the article
                    // number 16530.
                    Assert.Equal(new[] { "16522" }, found.Nos);
                    // A successful search empties the barcode field.
                    Assert.Equal("", picker.CodeBarreText);
                    picker.Choix = found.Nos[0];
                    // Choix 16522 shows model code xyz9 in upper case and level noir capitalised,
                    // on two lines joined by CRLF.
                    Assert.Equal("XYZ9\r\nNoir", picker.ModeleText);

                    picker.Lecture();
                    // The picker is disabled while its list loads, so being enabled again within
                    // 10 s means the load is over.
                    UiTest.PumpUntil(() => picker.Enabled);
                    // The order the steps below assert is 16520, 16521, 16523, 16522: abc1 blanc,
                    // abc1 noir, xyz9 blanc, xyz9 noir. Criterion 16524 of the quarantined model
                    // abc0 does not head the list.
                    Assert.Equal("16520", picker.Choix);
                    Assert.Equal("ABC1\r\nBlanc", picker.ModeleText);
                    // Three steps forward from 16520 reach 16522, the last entry.
                    picker.OnSuivant();
                    picker.OnSuivant();
                    picker.OnSuivant();
                    Assert.Equal("16522", picker.Choix);
                    // A step past the last entry leaves the choice where it is.
                    picker.OnSuivant();
                    Assert.Equal("16522", picker.Choix);
                    // One step back from the end gives 16523, xyz9 blanc.
                    picker.OnPrecedent();
                    Assert.Equal("16523", picker.Choix);

                    // The code is typed straight into the scanner this time, not through
                    // CodeBarreText.
                    scanner.Text = "0000";
                    scanner.Rechercher();
                    // A code with no match still raises the event, now with Trouve false.
                    Assert.False(found.Trouve);
                }
            });
        }

        /// <summary>A picker whose list of models cannot be read.</summary>
        class UnreadableListPicker : AvSelectCritere
        {
            public override string SQLRecherche()
            {
                // critmod_absent is never created by the fixture, so reading the list fails.
                return "SELECT no_critmod FROM critmod_absent";
            }
        }

        [Fact]
        public void ThePickerComesBackWhenItsListCannotBeRead()
        {
            var user = new P003_BrowseTests.FormatParams();
            user.Values["ParamsPreChargementListe"] = true;
            P003_BrowseTests.WithParams(user, () =>
            {
                using (var form = new Form())
                using (var picker = new UnreadableListPicker { AutoLoad = false })
                {
                    form.Controls.Add(picker);
                    form.Show();
                    picker.Lecture();
                    // Passes only if the picker is enabled again within 10 s despite the failed
                    // query.
                    UiTest.PumpUntil(() => picker.Enabled);
                }
            });
        }
    }
}
