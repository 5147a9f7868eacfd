/*
 * Version 7.05020 of "fondcaisse" runs the embedded script V7.V7_05.FondCaisse_7_05.sql; its
 * cleanup step drops the gestioncaisse_his and his_gestioncaisse tables.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class FondCaisse_7_05 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "fondcaisse";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 7.05020M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Both drops go through SQLExecuteCleanUp with the cleanup progress object, apart from
            // the conversion step.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE gestioncaisse_his");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE his_gestioncaisse");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V7.V7_05.FondCaisse_7_05.sql");
        }
    }
}
