/*
 * Recomputes each order line's delivered quantity, qtreel_liv, from the movement details linked to
 * it.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Commande_1_4 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Only order lines referenced by some ligmvt are touched. Example: two ligmvt rows for
            // one ligcde with detmvt qt_liv 3 and 4 give 7, and a linked line with no detmvt gets
            // 0.
            base.SQLExecuteNoError("UPDATE ligcde SET qtreel_liv = COALESCE((SELECT SUM(d.qt_liv) FROM detmvt AS d LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) WHERE l.no_ligcde = ligcde.no_ligcde), 0) WHERE no_ligcde IN(SELECT DISTINCT no_ligcde FROM ligmvt)");
            Progress.Done++;
        }

        protected override string Table =>
            "Commande_1_4";

        protected override decimal Version =>
            1.04000M;
    }
}
