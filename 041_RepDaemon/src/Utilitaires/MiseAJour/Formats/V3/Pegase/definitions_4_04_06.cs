/*
 * Version marker for definitions at 4.0406. The conversion runs no SQL and reports one unit of
 * progress, and here DoTransaction returns true, unlike in definitions_4_04_05.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class definitions_4_04_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "definitions"; }
        }

        protected override decimal Version
        {
            get { return 4.0406m; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            Progress.Done++;
        }
    }
}
