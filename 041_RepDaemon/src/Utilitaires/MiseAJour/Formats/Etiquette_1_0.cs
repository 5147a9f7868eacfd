/*
 * Adds an integer typeetiquette column to etiquette, defaulting to 0, and defines EmpileStr, which
 * joins two bpchar values with a newline between them. Progress counts one unit.
 */
using System;
using Npgsql;
using System.Data.Common;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Etiquette_1_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "etiquette";
            }
        }

        protected override decimal Version
        {
            get { return (decimal)1.0500; }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("etiquette", "typeetiquette", "integer", "0", true, true);
            // When one side is null or empty, the other is returned as is: ('A','B') gives 'A'
            // newline 'B', and ('A', null) gives 'A'.
            SQLExecuteNoError("CREATE OR REPLACE FUNCTION EmpileStr(bpchar, bpchar) RETURNS character AS $BODY$select case when ($2 is null or $2 = '') then $1 else case when ($1 is null or $1 = '') then $2 else $1||'\n'||$2 end end as result;$BODY$ LANGUAGE 'sql' VOLATILE;");
            Progress.Done++;
        }
    }
}
