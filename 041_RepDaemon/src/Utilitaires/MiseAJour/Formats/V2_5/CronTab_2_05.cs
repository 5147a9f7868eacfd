/*
 * Adds the integer column quarantaine to crontab at version 2.0503, passing 0 alongside the type.
 * No progress counts are set.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_5
{
    class CronTab_2_05 : ConversionTable
    {
        protected override string Table => "crontab";
        protected override decimal Version => 2.0503M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            SQLCreateColumn("crontab", "quarantaine", "INTEGER", "0", true, true);
        }
    }
}
