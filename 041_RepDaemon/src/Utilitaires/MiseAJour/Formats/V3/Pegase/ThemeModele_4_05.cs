/*
 * Converts thememodele to version 4.0500 by running the ThemeModele_4_05 script as one unit of
 * progress. CleanUp is empty and DoTransaction returns true.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class ThemeModele_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "thememodele"; }
        }

        protected override decimal Version
        {
            get { return 4.0500m; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // This script is the only database work in the step, and Done is incremented only when
            // it returns.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_05.ThemeModele_4_05.sql");

            Progress.Done++;
        }
    }
}
