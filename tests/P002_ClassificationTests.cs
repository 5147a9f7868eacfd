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
        /// <summary>
        /// The system tables, the classification tables of the upgrade step RFS_8_02 (over two
        /// empty tables it alters) with the columns of the later steps the screen edits, and a
        /// root classification "Homme" (HOM).
        /// </summary>
        public class Database : P042_RepGestionSQLTests.Database
        {
            public Database()
            {
                Execute("CREATE TABLE cpt_liencomptarfs (no_cpt_liencomptarfs BIGINT PRIMARY KEY); CREATE TABLE si_transporteur (no_si_transporteur BIGINT PRIMARY KEY);");
                using (var reader = new System.IO.StreamReader(typeof(SqlConnectionsPool).Assembly.GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.V8.V8_02.RFS_8_02.sql")))
                    Execute(reader.ReadToEnd());
                Execute(@"
ALTER TABLE classification ADD COLUMN libellecourt VARCHAR(50) NOT NULL DEFAULT '', ADD COLUMN use INTEGER DEFAULT 1, ADD COLUMN options JSON;
INSERT INTO classification (no_classification, code, libelle) VALUES (16384, 'HOM', 'Homme');");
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
            try { return SQLDirectReader.Scalar(_Tt, conn, sql); }
            finally { _Pool.Delock(conn); }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void AClassificationIsCreatedUnderItsParentThenRenamed()
        {
            P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
            {
                var fiche = new ParamRFSRFSModif();
                fiche.SetBrowseContext((long?)16384);
                fiche.Ouvrir(null, null);
                Form window = fiche.FindForm();
                UiTest.PumpUntil(() => Find<Label>(window, "vLabelCRFS").Text == "HOM");
                Find<TextBox>(window, "vTextBoxCodeSF").Text = "CHE";
                Assert.Equal("HOMCHE", Find<Label>(window, "vLabelCRFS").Text);
                // No label yet: refused, nothing written, the window stays.
                ((Button)window.AcceptButton).PerformClick();
                UiTest.Pump(300);
                Assert.False(window.IsDisposed);
                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT count(*) FROM classification WHERE no_classificationlien = 16384")));

                Find<TextBox>(window, "vTextBoxClassification").Text = "Chemises";
                ((Button)window.AcceptButton).PerformClick();
                UiTest.PumpUntil(() => window.IsDisposed);
                long no = Convert.ToInt64(Scalar("SELECT no_classification FROM classification WHERE no_classificationlien = 16384 AND code = 'CHE' AND libelle = 'Chemises'"));

                var modification = new ParamRFSRFSModif();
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
