/*
 * Tests the classification editor ParamRFSRFSModif by creating a child under a root classification
 * and then renaming it. The nested Database fixture boots a base and inserts the root HOM under
 * number 1001. The constructor builds an eight-connection pool and makes it both the front end's
 * SGBDM.ListeConnexions and the business schema pool. Dispose puts back the previous schema pool,
 * clears the front-end link and closes the connections. Scalar borrows one connection per check
 * query.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using BaseSetup;
using LienSGBDM;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P002_ClassificationTests : IClassFixture<P002_ClassificationTests.Database>, IDisposable
    {
        /// <summary>A booted base with a root classification "Homme" (HOM).</summary>
        public class Database : P041_MiseAJourTests.BootedBase
        {
            public Database()
            {
                // The fixed number 1001 is passed below as the browse context and searched for as
                // no_classificationlien.
                Scalar("INSERT INTO classification (no_classification, code, libelle) VALUES (1001, 'HOM', 'Homme')");
            }
        }

        private readonly SqlConnectionsPool _Pool;
        private readonly ProgressTraitment _Tt = new ProgressTraitment();
        private readonly RepGestionSQL.ISqlConnectionsPool _SchemaPool;

        public P002_ClassificationTests(Database db)
        {
            // The screen's checks take a context each that keeps its connection (see the report).
            _Pool = db.CreatePool(8);
            SGBDM.ListeConnexions = _Pool;
            // As the front end linked to its base: business objects take their tables' fields from it.
            _SchemaPool = RepMetier.Comportement.SchemaPool;
            RepMetier.Comportement.SchemaPool = _Pool;
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            RepMetier.Comportement.SchemaPool = _SchemaPool;
            _Pool.CloseConnections(_Tt);
        }

        private object Scalar(string sql)
        {
            DbConnection conn = _Pool.GetConnection(_Tt);
            // finally returns the connection with Delock even when the query throws, so a failing
            // check does not keep a pool connection locked.
            try { return SQLDirectReader.Scalar(_Tt, conn, sql); }
            finally { _Pool.Delock(conn); }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // [0] takes the first match, and indexing an empty result throws. Unlike the Find in
            // P001, duplicates are not rejected.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void AClassificationIsCreatedUnderItsParentThenRenamed()
        {
            P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
            {
                var fiche = new ParamRFSRFSModif();
                // Context 1001 makes the new entry a child of HOM. Ouvrir with a null number opens
                // a creation rather than an edit.
                fiche.SetBrowseContext((long?)1001);
                fiche.Ouvrir(null, null);
                Form window = fiche.FindForm();
                // The full-code label only shows the parent code after the loop has run, so the
                // test waits for HOM before typing the child code.
                UiTest.PumpUntil(() => Find<Label>(window, "vLabelCRFS").Text == "HOM");
                Find<TextBox>(window, "vTextBoxCodeSF").Text = "CHE";
                // The label joins the parent and child codes: HOM plus CHE gives HOMCHE.
                Assert.Equal("HOMCHE", Find<Label>(window, "vLabelCRFS").Text);
                // No label yet: refused, nothing written, the window stays.
                ((Button)window.AcceptButton).PerformClick();
                UiTest.Pump(300);
                Assert.False(window.IsDisposed);
                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT count(*) FROM classification WHERE no_classificationlien = 1001")));

                Find<TextBox>(window, "vTextBoxClassification").Text = "Chemises";
                ((Button)window.AcceptButton).PerformClick();
                UiTest.PumpUntil(() => window.IsDisposed);
                // The query matches on parent, code and label together, so it checks that all
                // three were written.
                long no = Convert.ToInt64(Scalar("SELECT no_classification FROM classification WHERE no_classificationlien = 1001 AND code = 'CHE' AND libelle = 'Chemises'"));

                var modification = new ParamRFSRFSModif();
                // Opening with the saved number edits that row. The test waits until the label is
                // loaded before changing it.
                modification.Ouvrir(null, no);
                window = modification.FindForm();
                UiTest.PumpUntil(() => Find<TextBox>(window, "vTextBoxClassification").Text == "Chemises");
                Assert.Equal("HOMCHE", Find<Label>(window, "vLabelCRFS").Text);
                Find<TextBox>(window, "vTextBoxClassification").Text = "Chemises homme";
                ((Button)window.AcceptButton).PerformClick();
                UiTest.PumpUntil(() => window.IsDisposed);
                Assert.Equal("Chemises homme", Scalar("SELECT libelle FROM classification WHERE no_classification = " + no));
            });
        }
    }
}
