/*
 * Runs a single embedded SQL script for the mvtdet table and reports it as one unit of progress;
 * cleanup does nothing.
 */
using RepDaemon;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class mvtdet_10_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "mvtdet"; }
        }

        protected override decimal Version
        {
            get { return 10.007M; }
        }

        protected override bool DoTransaction()
        {
            // On modifie la récurrence d'un enregistrement déjà créé, pour ce faire on release la transaction
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            return;
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The script name points into the V8.V8_06 folder rather than V10. This is the only
            // ExecuteSQLScript call in these classes that passes a third argument, true.
            ExecuteSQLScript(ConversionTraitment, "V8.V8_06.mvtdet_8_06.sql", true);
        }
    }
}
