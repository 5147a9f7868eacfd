/*
 * Upgrades the code table at version 11.030 by running the embedded script
 * V11.V11_03.code_11_03.sql as one progress step. DoTransaction returns false and CleanUp is
 * empty.
 */
using System;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class code_11_03 : ConversionTable
    {
        protected override string Table => "code";

        protected override decimal Version => 11.030M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V11.V11_03.code_11_03.sql");
        }
    }
}
