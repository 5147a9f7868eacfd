/*
 * Upgrades the fonction table at version 11.010. Its only work is running the embedded script
 * V11.V11_01.fonction_11_01.sql as a single progress step; DoTransaction returns false and CleanUp
 * is empty.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class fonction_11_01 : ConversionTable
    {
        protected override string Table => "fonction";

        protected override decimal Version => 11.010M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V11.V11_01.fonction_11_01.sql");
        }
    }
}
