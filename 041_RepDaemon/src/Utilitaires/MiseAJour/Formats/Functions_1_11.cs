/*
 * Replaces the bpchar overloads of the SQL concat helper with varchar overloads that take two or
 * three arguments.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Functions_1_11 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 5;
            // PostgreSQL treats different argument types as separate functions, so without each
            // DROP the old bpchar overload would stay beside the new varchar one.
            base.SQLExecuteNoError("DROP FUNCTION concat(bpchar, bpchar)");
            base.SQLExecuteNoError("CREATE OR REPLACE FUNCTION concat(varchar, varchar) RETURNS character AS 'select $1||$2 as result;' LANGUAGE 'sql' VOLATILE");
            base.SQLExecuteNoError("DROP FUNCTION concat(bpchar, bpchar, bpchar)");
            // The third argument decides the result: concat('a', ', ', '') gives 'a', and
            // concat('a', ', ', 'b') gives 'a, b'. The quadruple quote becomes an empty string
            // inside the quoted body.
            base.SQLExecuteNoError("CREATE OR REPLACE FUNCTION concat(varchar, varchar, varchar) RETURNS character AS 'select case when ($3 is null or $3 = '''') then $1 else $1||$2||$3 end as result;' LANGUAGE 'sql' VOLATILE");
            Progress.Done++;
        }

        protected override string Table =>
            "functions";

        protected override decimal Version =>
            1.11002M;
    }
}
