/*
 * At version 2.0002, drops the pa_hc and pa columns from si_detcdecli, then runs the
 * Reservation_2_001 script with true as the last argument, and reports one unit of progress.
 */
using RepGestionBase;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Reservation_2_001 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_entcdecli";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0002m;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The two columns are dropped in separate statements, both sent through
            // SQLExecuteNoError, before the script runs.
            this.SQLExecuteNoError("ALTER TABLE si_detcdecli DROP COLUMN pa_hc;");
            this.SQLExecuteNoError("ALTER TABLE si_detcdecli DROP COLUMN pa;");

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_0.Reservation_2_001.sql", true);

            Progress.Done++;
        }
    }
}
