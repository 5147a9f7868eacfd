/*
 * Version marker for the definitions table at 4.04052. Its conversion runs no SQL and only reports
 * one unit of progress, with DoTransaction returning false.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class definitions_4_04_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "definitions"; }
        }

        protected override decimal Version
        {
            get { return 4.04052m; }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            Progress.Done++;
        }
    }
}
