/*
 * Version 9.0003 step reported against memo. It adds a text memo column to entcde and entmvt,
 * re-applies write rights for everyone, and gives modreg.transacid an empty-string default.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class meemo_9_00 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "memo";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 9.0003M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // PostgreSQL rejects a plain ADD COLUMN without IF NOT EXISTS when the column already
            // exists, so these statements go through SQLExecuteNoError.
            SQLExecuteNoError("ALTER TABLE entcde ADD COLUMN memo text");
            SQLExecuteNoError("ALTER TABLE entmvt ADD COLUMN memo text");
            // Runs after the new columns exist, passing true and CSTRights.Write to the base
            // class's rights helper.
            ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.Write);
            SQLExecuteNoError("ALTER TABLE modreg ALTER COLUMN transacid SET DEFAULT ''");
        }
    }
}
