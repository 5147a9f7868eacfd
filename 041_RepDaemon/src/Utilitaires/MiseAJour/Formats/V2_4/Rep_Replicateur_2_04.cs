/*
 * Adds map_point_date and map_point to rep_replicateur at version 2.0401 and counts both as one
 * progress unit. The cleanup phase later drops map_point again, so only map_point_date stays.
 */
using System;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_4
{
    class Rep_Replicateur_2_04 : ConversionTable
    {
        protected override string Table => "rep_replicateur";
        protected override decimal Version => 2.0401M;

        protected override bool DoTransaction() => true;

        /// <summary>
        /// The base cleanup runs first. Then the map_point column that Conversion added is dropped,
        /// while map_point_date is left in place.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            base.CleanUp(CleanUpTraitment);
            SQLExecuteNoError("ALTER TABLE rep_replicateur DROP COLUMN map_point;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // NOT NULL needs a default here: existing rows get 2000-01-01 00:00:00 as their date.
            SQLExecute("ALTER TABLE rep_replicateur ADD COLUMN map_point_date TIMESTAMP NOT NULL DEFAULT '2000-01-01 00:00:00';");
            SQLExecute("ALTER TABLE rep_replicateur ADD COLUMN map_point TEXT NOT NULL DEFAULT '';");
            Progress.Done += 1;
        }
    }
}
