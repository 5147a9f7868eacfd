/*
 * Adds a tag column to critmod at version 4.04001, typed character varying(50) with an empty
 * default.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class critmod_4_040 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "critmod";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.040010M;
            }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CleanUp drops the same tag column that Conversion creates, and it goes through
            // SQLExecuteNoError rather than SQLExecute.
            SQLExecuteNoError("ALTER TABLE critmod DROP COLUMN tag;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("critmod", "tag", "character varying(50)", "",true,false);
            Progress.Done++;
        }
    }
}
