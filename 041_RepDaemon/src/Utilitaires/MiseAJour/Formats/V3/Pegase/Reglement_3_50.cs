/*
 * Sets fixed flag values on reglement rows of type_reg 'he' and 'ce', as one progress step;
 * CleanUp drops the same pmagasin, psociete and pmonnaies triggers as Magasin_3_50.
 */
using RepDaemon;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Reglement_3_50:ConversionTable
    {

        protected override string Table => "reglement";

        protected override decimal Version => (decimal)3.50;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteNoError("DROP TRIGGER pmagasin ON magasin;");
            SQLExecuteNoError("DROP TRIGGER psociete ON societe;");
            SQLExecuteNoError("DROP TRIGGER pmonnaies ON monnaies;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Each update overwrites flag outright rather than combining it with the value already
            // stored.
            SQLExecuteNoError("UPDATE reglement SET flag = '2622240' WHERE type_reg = 'he';");
            SQLExecuteNoError("UPDATE reglement SET flag = '3146528' WHERE type_reg = 'ce';");
            Progress.Done++;
        }
    }
}
