/*
 * Replaces the database functions behind fsolde by running the FSolde_3_50.sql script. CleanUp
 * drops the two returnconcurrencesolde overloads.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class fSolde_3_50 : ConversionTable
    {
        protected override String Table { get { return "fsolde"; } }

        /// <summary>
        /// decimal(350099, 0, 0, false, 5) is 350099 / 10^5 = 3.50099.
        /// </summary>
        protected override decimal Version { get { return new decimal(350099, 0, 0, false, 5); } }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // PostgreSQL tells function overloads apart by their argument types, so each signature
            // needs its own DROP.
            SQLExecuteNoError("DROP FUNCTION returnconcurrencesolde(bigint, date, bigint);");
            SQLExecuteNoError("DROP FUNCTION returnconcurrencesolde(bigint, bigint);");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V3.Pegase.FSolde_3_50.sql");

            Progress.Done++;
        }
    }

}
