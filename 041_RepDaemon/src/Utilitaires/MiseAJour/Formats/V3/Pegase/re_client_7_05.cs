/*
 * Version 7.05100 of "re_client" runs the embedded script V7.V7_05.re_client_7_05.sql, then drops
 * the ligvtefacture_fkey_facture constraint from ligvtefacture.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class re_client_7_05 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "re_client";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 7.05100M;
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
            ExecuteSQLScript(ConversionTraitment, "V7.V7_05.re_client_7_05.sql");
            // The drop uses SQLExecuteNoError; the same statement also appears in ModeEcole_7_05's
            // conversion.
            SQLExecuteNoError("ALTER TABLE ligvtefacture DROP CONSTRAINT ligvtefacture_fkey_facture;");
        }
    }
}
