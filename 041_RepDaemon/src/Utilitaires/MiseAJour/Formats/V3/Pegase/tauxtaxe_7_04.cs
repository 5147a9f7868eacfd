/*
 * Version 7.04070 of "tauxtaxe" runs the embedded script V7.V7_05.tauxtaxe_7_05.sql; DoTransaction
 * returns false and the cleanup step is empty.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class tauxtaxe_7_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "tauxtaxe";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 7.04070M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Progress counts one step for this single script call.
            ExecuteSQLScript(ConversionTraitment, "V7.V7_05.tauxtaxe_7_05.sql");
        }
    }
}
