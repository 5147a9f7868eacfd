/*
 * Adds an integer quarantaine column with default 0 to si_template at version 2.0402, counted as
 * one progress unit.
 */
using TemplateObjet;
using RepGestionSQL;
using RepCommon;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Si_Template_2_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_template"; }
        }
        protected override decimal Version
        {
            get { return 2.0402M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The two trailing flags are true, false here, whereas the V2_6 column additions pass
            // true, true.
            SQLCreateColumn("si_template", "quarantaine", "integer", "0", true, false);

            Progress.Done++;
        }
    }
}
