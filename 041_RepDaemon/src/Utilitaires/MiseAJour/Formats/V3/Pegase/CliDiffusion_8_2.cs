/*
 * Migration step for clidiffusion at version 8.0203. It runs the V8_02 script, then seeds five
 * protected diffusion entries whose ids are n << 14 for n from 1 to 5 and whose canal values are
 * 1, 2, 3, 2 and 4. CleanUp drops clidiffusion and clidiffusionlien with cascade.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class CliDiffusion_8_2 : ConversionTable
    {
        protected override string Table =>
            "clidiffusion";

        protected override decimal Version =>
            8.0203m;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE clidiffusion cascade;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE clidiffusionlien cascade");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.CliDiffusion_8_02.sql");
            // Worked ids: 1 << 14 = 16384, 2 << 14 = 32768, up to 5 << 14 = 81920.
            // CliDiffusion_convert_8_02 links members to the first four of these same values.
            SQLExecuteNoError("INSERT INTO clidiffusion (no_clidiffusion, libelle, protected, canal) VALUES(1 << 14, 'Publicité par courrier', true, 1)");
            SQLExecuteNoError("INSERT INTO clidiffusion (no_clidiffusion, libelle, protected, canal) VALUES(2 << 14, 'Publicité par courriel (e-mail)', true, 2)");
            SQLExecuteNoError("INSERT INTO clidiffusion (no_clidiffusion, libelle, protected, canal) VALUES(3 << 14, 'Publicité par SMS/MMS', true, 3)");
            // This entry shares canal 2 with the e-mail advertising entry above.
            SQLExecuteNoError("INSERT INTO clidiffusion (no_clidiffusion, libelle, protected, canal) VALUES(4 << 14, 'Le client souhaite recevoir ses tickets de caisse par e-mail', true, 2)");
            SQLExecuteNoError("INSERT INTO clidiffusion (no_clidiffusion, libelle, protected, canal) VALUES(5 << 14, 'Publicité par appel téléphonique', true, 4)");
        }
    }
}
