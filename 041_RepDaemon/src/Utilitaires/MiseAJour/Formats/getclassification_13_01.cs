/*
 * Applies the 13.01 classification script and then the article script, in that order, and attaches
 * two row-level triggers; DoTransaction returns false and cleanup does nothing.
 */
using IOLicence;
using RepDaemon.Utilitaires.MiseAJour;
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;
using static TemplateObjet.ProgressTraitment;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class getclassification_13_01 : ConversionTable
    {
        protected override string Table { get { return "getclassification"; } }
        protected override decimal Version { get { return 13.01030m; } }

        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, $"V13.V13_01.getclassification_13_01.sql");
            ExecuteSQLScript(ConversionTraitment, $"V13.V13_01.Article_13_01.sql");

            // CREATE TRIGGER needs the function ilastmodifcritmod to exist at this point; the
            // trigger fires before each row inserted or updated in listesequencephoto.
            SQLExecuteNoError($"CREATE TRIGGER tglistesequencephotocritmod BEFORE INSERT OR UPDATE  ON listesequencephoto FOR EACH ROW EXECUTE FUNCTION ilastmodifcritmod();");
            // Fires only on insert, not update; EXECUTE PROCEDURE is the older PostgreSQL spelling
            // of EXECUTE FUNCTION.
            SQLExecuteNoError($"CREATE TRIGGER idateinsertarticle BEFORE INSERT ON article FOR EACH ROW EXECUTE PROCEDURE idateinsertarticle();");
        }

	}
}
