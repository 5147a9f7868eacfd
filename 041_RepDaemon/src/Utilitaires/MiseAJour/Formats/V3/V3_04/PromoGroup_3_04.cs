/*
 * Adds a boolean isnonlimite column, defaulting to false, to the promogroup table, while the Table
 * property returns promogroupx; the work counts as one unit of progress.
 */
using RepDaemon;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    class PromoGroup_3_04 : ConversionTable
    {
        protected override string Table { get { return "promogroupx"; } }
        protected override decimal Version { get { return 3.0400M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("promogroup", "isnonlimite", "boolean", "false", true, true);

            Progress.Done++;
        }
    }
}
