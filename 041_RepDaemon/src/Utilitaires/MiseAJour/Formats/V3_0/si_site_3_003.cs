/*
 * For si_site at version 3.003, runs V3.V3_0.si_site_3_003.sql as one progress unit. Its cleanup
 * defines the SQL function ArticlesConnexes.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3_0
{
    class si_site_3_003 : ConversionTable
    { 
        protected override string Table => "si_site";
        protected override decimal Version => 3.003M;

        protected override bool DoTransaction() => true;
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // The function returns every article that shares no_critmod and no_libtaille with any
            // article whose id is in the input array, so each input article is returned too. For
            // example, input {5}, where article 9 has the same pair as article 5, yields 5 and 9.
            // A NULL array yields no rows, and CREATE OR REPLACE lets repeated runs overwrite the
            // function.
            SQLExecuteNoError(@"CREATE OR REPLACE FUNCTION ArticlesConnexes(BIGINT[]) RETURNS TABLE(no_article BIGINT) AS 'SELECT no_article FROM (SELECT no_critmod, no_libtaille FROM article WHERE no_article IN (SELECT unnest($1))) AS c LEFT JOIN article AS a ON (a.no_critmod = c.no_critmod AND a.no_libtaille = c.no_libtaille);' LANGUAGE sql STABLE RETURNS NULL ON NULL INPUT;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V3.V3_0.si_site_3_003.sql");
            Progress.Done += 1;
        }
    }
}
