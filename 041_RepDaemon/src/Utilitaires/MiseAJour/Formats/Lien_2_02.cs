/*
 * Listed under the tfs table at version 2.029, runs three steps in order as one progress step: the
 * Lien_2_02 clean script, the main Lien_2_02 script, and the drop of re_client_no_membre_fkey1.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Lien_2_02 : ConversionTable
    {
        protected override string Table { get { return "tfs"; } }
        protected override decimal Version { get { return 2.029M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Runs before the main script, within the same step.
            ExecuteSQLCleanScript(ConversionTraitment, "V2.V2_2.Lien_2_02_clean.sql");

            ExecuteSQLScript(ConversionTraitment, "V2.V2_2.Lien_2_02.sql", false);

            // Suppression de la relation found - references sur les membres nationaux dans les magasins
            SQLExecuteNoError("ALTER TABLE re_client DROP CONSTRAINT re_client_no_membre_fkey1");

            Progress.Done++;
        }
    }
}
