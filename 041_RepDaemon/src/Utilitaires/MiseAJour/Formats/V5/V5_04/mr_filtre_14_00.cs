/*
 * Makes no_profil optional in mr_filtre. The cleanup step does nothing.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class mr_filtre_14_00 : ConversionTable
    {
        protected override string Table => "mr_filtre";

        protected override decimal Version => (decimal)14.04;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // After this, mr_filtre rows can have a null no_profil. IF EXISTS skips the statement
            // when the table is missing.
            this.SQLExecuteNoError("ALTER TABLE IF EXISTS mr_filtre ALTER COLUMN no_profil DROP NOT NULL;");
        }
    }
}
