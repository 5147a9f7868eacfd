/*
 * Conversion step for entcde (version 9.009) that backfills the date and type of outstanding
 * detcde lines from their order headers. On IsTLR contexts it also queues one article.cde
 * correction per mismatching article to the replicator. It then runs two SQL scripts and recreates
 * the idetmvt trigger on detmvt, which CleanUp removes.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class entcde_8_06 : ConversionTable
    {
        protected override string Table => "entcde";

	    protected override decimal Version => 9.009m;

	    protected override bool DoTransaction()
	    {
		    return false;
	    }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // The trigger is dropped before its function because PostgreSQL refuses to drop a
            // function that a trigger still uses unless CASCADE is given.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER idetmvt ON public.detmvt;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION public.idetmvt();");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

			// Only lines still outstanding that have no t_datevaleur are filled, taking date_ent
			// from the header reached through ligcde. Example: 10 ordered, 2 cancelled and 5
			// delivered leaves 3, so the line is updated.
			SQLExecuteNoError("UPDATE detcde as d set t_datevaleur = (SELECT date_ent FROM entcde LEFT JOIN ligcde as l USING(no_entcde) WHERE l.no_ligcde = d.no_ligcde) WHERE t_datevaleur is null and qt_cde - qt_ann - qt_liv > 0;");

			// Same outstanding-line filter and the same header lookup, here copying flag_type.
			SQLExecuteNoError("UPDATE detcde as d set t_flag_type = (SELECT flag_type FROM entcde LEFT JOIN ligcde as l USING(no_entcde) WHERE l.no_ligcde = d.no_ligcde) WHERE t_flag_type is null and qt_cde - qt_ann - qt_liv > 0;");

            var ctx = GetContexteMetier(ConversionTraitment);

			if (ctx.IsTLR)
			{
				// Produces one UPDATE text per article whose cde differs from the outstanding
				// quantity summed over its detcde rows with t_maj = 2; FORMAT's %s inserts
				// no_article. An article with no such rows gets a null sum, cde != null is not
				// true, so it yields no statement.
				var statement = ctx.SqlList<string>(@"select FORMAT('UPDATE article SET cde = (select sum(qt_cde-qt_liv-qt_ann) FROM detcde as d WHERE t_maj = 2 and d.no_article = article .no_article) WHERE no_article = %s;', no_article) from article as a
WHERE cde != (select sum(qt_cde - qt_liv - qt_ann) FROM detcde as d WHERE t_maj = 2 and d.no_article = a.no_article)");
				var list = new RepGestionBase.Replication.Instructions();

				foreach (var line in statement)
				{
					list.Add(new RepGestionBase.Replication.InstSQL(line));
				}

				ctx.SendToReplicateur(200, list, RepCommon.Constantes.RepPriorities.daemon, RepCommon.Constantes.JobTypes.RDM);
			}

            // The CREATE TRIGGER below calls idetmvt(), which has to exist once these scripts have
            // run.
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.EntCde_8.02.sql");
            ExecuteSQLScript(ConversionTraitment, "V8.V8_06.mvtdet_8_06.sql");

            SQLExecute(@"CREATE TRIGGER idetmvt
    BEFORE INSERT OR DELETE OR UPDATE
    ON public.detmvt
    FOR EACH ROW
    EXECUTE PROCEDURE idetmvt();");
        }
    }
}
