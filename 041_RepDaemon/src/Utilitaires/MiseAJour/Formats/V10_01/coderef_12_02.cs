/*
 * Runs the bundled script V12.V12_02.coderef_12_02.sql for the coderef table at version 12.0207.
 * This conversion asks for a transaction, and its cleanup does nothing.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class coderef_12_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "coderef";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0207m;
            }
        }


        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Everything this conversion changes lives in the script, so the C# code holds no
            // schema details for coderef.
            ExecuteSQLScript(ConversionTraitment, "V12.V12_02.coderef_12_02.sql");
        }
    }
}
