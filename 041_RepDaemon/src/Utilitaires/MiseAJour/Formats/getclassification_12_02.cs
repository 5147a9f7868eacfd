/*
 * Runs the embedded getclassification script, then adds self-referencing foreign keys that tie
 * each clone column of entmvt, entcde and mvtmagasin to a row of the same table. DoTransaction
 * returns false here, unlike the serialrfid 12.02 step, and cleanup drops the function
 * getoptionsclassification(bigint).
 */
using IOLicence;
using RepDaemon.Utilitaires.MiseAJour;
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;
using static TemplateObjet.ProgressTraitment;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class getclassification_12_02 : ConversionTable
    {
        protected override string Table { get { return "getclassification"; } }
        protected override decimal Version { get { return 12.02099m; } }

        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION IF EXISTS getoptionsclassification(bigint);");

        }
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, $"V12.V12_02.getclassification_12_02.sql");

            // With ON DELETE CASCADE, deleting an original row also deletes the rows that name it
            // as their clone source, and key changes propagate the same way; the next two
            // statements apply the same rule to entcde and mvtmagasin.
            SQLExecuteNoError($"alter table entmvt add CONSTRAINT entmvt_no_entmvtclone_fkey foreign key(no_entmvtclone) references entmvt(no_entmvt) on update cascade on delete cascade;");
            SQLExecuteNoError($"alter table entcde add CONSTRAINT entcde_no_entcdeclone_fkey foreign key(no_entcdeclone) references entcde(no_entcde) on update cascade on delete cascade;");
            SQLExecuteNoError($"alter table mvtmagasin add CONSTRAINT mvtmagasin_no_mvtmagasinclone_fkey foreign key(no_mvtmagasinclone) references mvtmagasin(no_mvtmagasin) on update cascade on delete cascade;");
        }
	}
}
