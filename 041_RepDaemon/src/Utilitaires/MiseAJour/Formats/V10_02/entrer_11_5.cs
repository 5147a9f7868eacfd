/*
 * Widens the price and total columns of entcde, entmvt and mvtmagasin to numeric(18,4), one ALTER
 * COLUMN statement per column. Every statement goes through SQLExecuteNoError. The step has no
 * cleanup work and declares a single unit of progress.
 */
using RepGestionBase;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class entrer_11_5 : ConversionTable
    {
        protected override string Table => "entrer";

        protected override decimal Version => (decimal)11.050100;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // numeric(18,4) keeps 4 decimals and up to 14 digits before the point, so the largest
            // value is 99999999999999.9999. PostgreSQL converts the stored values during ALTER
            // COLUMN TYPE. A value that needs more than 14 integer digits would make that column's
            // change fail.
            this.SQLExecuteNoError("ALTER TABLE entcde ALTER COLUMN pa TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE entcde ALTER COLUMN pv TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE entcde ALTER COLUMN patheo_liv TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE entcde ALTER COLUMN patheo_ann TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE entcde ALTER COLUMN pvht TYPE numeric(18, 4);");

            // entmvt only has its pa and pv columns widened here.
            this.SQLExecuteNoError("ALTER TABLE entmvt ALTER COLUMN pa TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE entmvt ALTER COLUMN pv TYPE numeric(18, 4);");

            // mvtmagasin totals come in three families, t_pa, t_pvttc and t_pvht. Each family has
            // the suffixes cde, mvt, mvtcde and a, which makes twelve columns.
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pa_cde TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pa_mvt TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pa_mvtcde TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pa_a TYPE numeric(18, 4);");
            // This is the t_pvttc family, with the same four suffixes as t_pa above.
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvttc_cde TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvttc_mvt TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvttc_mvtcde TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvttc_a TYPE numeric(18, 4);");
            // The t_pvht family ends the list. Every mvtmagasin total now has the same
            // numeric(18,4) type.
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvht_cde TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvht_mvt TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvht_mvtcde TYPE numeric(18, 4);");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ALTER COLUMN t_pvht_a TYPE numeric(18, 4);");
        }
    }
}
