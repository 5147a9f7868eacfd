/*
 * Adds columns to si_modele, si_detcdecli and membre, drops si_reglement when present, and defines
 * an array_accum aggregate. It then runs an embedded SQL script through ExecuteSQLScript with the
 * ConversionTraitment handler. Progress counts one unit.
 */
using System;
using Npgsql;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class SiteInternet_1_6 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_site";
            }
        }

        protected override decimal Version
        {
            get { return (decimal)1.6; }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("si_modele", "published", "integer", "0", true, true);
            SQLCreateColumn("si_detcdecli", "pvuttc_normal", "numeric(10,2)", "0", true, true);

            SQLCreateColumn("si_detcdecli", "no_external", "bigint", "0", true, true);
            SQLExecuteNoError("DROP TABLE if exists si_reglement");
            SQLCreateColumn("membre", "motdepasse", "varchar", "", true, true);

            // array_accum folds rows into an array with array_append, starting from the empty
            // array, over any element type; values 1, 2 and 3 give {1,2,3}.
            SQLExecuteNoError("CREATE AGGREGATE array_accum (anycompatible) (sfunc = array_append, stype = anycompatiblearray, initcond = '{}');");

            ExecuteSQLScript(ConversionTraitment, "V1.V1_4.addon_schema_internet_1_4.sql", false);
            Progress.Done++;
        }
    }
}
