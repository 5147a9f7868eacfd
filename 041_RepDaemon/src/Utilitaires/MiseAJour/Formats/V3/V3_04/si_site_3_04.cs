/*
 * Defines the SQL function ConvertToDate, which turns text into a timestamp without ever raising
 * an error.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    class si_site_3_04 : ConversionTable
    {

        protected override string Table { get { return "si_site"; } }
        protected override decimal Version { get { return 3.0401M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // NULL input returns NULL. Text that cannot be cast, such as 'abc', is caught by the
            // EXCEPTION block and also returns NULL instead of failing the calling query.
            SQLExecute("CREATE OR REPLACE FUNCTION ConvertToDate(mydate text) RETURNS TIMESTAMP AS\n$$\nDECLARE\n"
            + "     a timestamp;\nBEGIN\n"
            + "     if mydate is NULL then    \n"
            + "    RETURN NULL;\n"
            + "     end if;\n"
            + "     \n"
            + "    a := mydate::timestamp;\n"
            + "    RETURN a;\n\n\n"
            + "EXCEPTION\n"
            + "     WHEN others THEN RETURN NULL;\nEND;\n$$ LANGUAGE 'plpgsql';");
            Progress.Done++;
        }
    }
}
