/*
 * Upgrades the article area: runs a shared SQL script, creates two row triggers, then runs one of
 * two script variants chosen by whether the business context reports IsTLR.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Article_13_01 : ConversionTable
	{
		protected override string Table
		{
			get { return "article"; }
		}

		protected override decimal Version
		{
			get { return 13.015m; }
		}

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
			ExecuteSQLScript(ConversionTraitment, "V13.V13_01.Article_13_01.sql");
			// CREATE TRIGGER has no IF NOT EXISTS here, so PostgreSQL raises an error when the
			// trigger already exists; both trigger creations go through SQLExecuteNoError rather
			// than SQLExecute.
			SQLExecuteNoError(@"CREATE TRIGGER tglistesequencephotocritmod BEFORE INSERT OR UPDATE  ON public.listesequencephoto FOR EACH ROW EXECUTE FUNCTION ilastmodifcritmod();");
			SQLExecuteNoError(@"CREATE TRIGGER idateinsertarticle BEFORE INSERT ON article FOR EACH ROW EXECUTE PROCEDURE idateinsertarticle();");

			if (GetContexteMetier(ConversionTraitment).IsTLR)
			{				
				ExecuteSQLScript(ConversionTraitment, "V13.V13_01.Articlereptlr_13_01.sql");
			}
			else
			{
				ExecuteSQLScript(ConversionTraitment, "V13.V13_01.Articlerep_13_01.sql");
			}
		}
	}
}
