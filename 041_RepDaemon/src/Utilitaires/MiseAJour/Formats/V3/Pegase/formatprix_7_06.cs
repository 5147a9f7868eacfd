/*
 * Version 7.06010 of "formatprix" consists of running the embedded script
 * V7.V7_06.formatprix_7_06.sql; DoTransaction returns false and cleanup does nothing.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class formatprix_7_06 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "formatprix";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 7.06010M;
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
            // Progress counts one step because this script call is the whole conversion.
            ExecuteSQLScript(ConversionTraitment, "V7.V7_06.formatprix_7_06.sql");
        }
    }
}
