/*
 * Upgrades the code table at version 11.011. Its only work is running the embedded script
 * V11.V11_01.code_11_01.sql as a single progress step; DoTransaction returns false and CleanUp is
 * empty.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class code_11_01 : ConversionTable
    {
        protected override string Table => "code";

        protected override decimal Version => 11.011M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V11.V11_01.code_11_01.sql");
        }
    }
}
