/*
 * Registered for table "his_carte" at version 8.00000, it runs the embedded script
 * V7.V7_05.his_carte_7_05.sql and then renames ligvte.montantcadeaux to montant_cadeaux; its
 * cleanup drops his_carte.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class hiscarte_7_05 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "his_carte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 8.00000M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE his_carte");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V7.V7_05.his_carte_7_05.sql");
            // The rename goes through SQLExecuteNoError and runs after the script has finished.
            SQLExecuteNoError("ALTER TABLE ligvte RENAME montantcadeaux  TO montant_cadeaux;");
        }
    }
}
