/*
 * Declared for table magcrontab at version 3.05. It adds column horaires to magasin with default
 * 7h-19h. It also sets bit 128 in the options of the crontab row whose operation names the
 * SearchUpdate task.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    class MagasinCrontab_3_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "magcrontab"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(3.05);
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("magasin", "horaires", "varchar", "7h-19h", false, false);
            // The bitwise OR is idempotent: options 5 becomes 133, and 133 stays 133. A NULL
            // options stays NULL.
            SQLExecuteNoError("UPDATE crontab SET options = options|128 WHERE operation = 'RepDaemon|RepDaemon.TachesCron.SearchUpdate'");
            Progress.Done++;
        }
    }
}
