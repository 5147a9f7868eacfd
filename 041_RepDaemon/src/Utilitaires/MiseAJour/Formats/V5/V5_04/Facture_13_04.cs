/*
 * Schema step at version 13.0440 touching facture, facturelig, detvte, tvavte and tvafacture. The
 * conversion adds guarantee and service columns, changes code_tva to varchar(2) in four tables,
 * then runs an embedded SQL script. The cleanup drops the dcounttypechar type.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon.Constantes;
using RepGestionSQL;
using RepMetier;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class Facture_13_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "Facture";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0440M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also drops any database object that depends on the type.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TYPE IF EXISTS public.dcounttypechar CASCADE;");
        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progression</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Both guarantee columns hold text of up to 50 characters and have no default.
            SQLCreateColumn("facturelig", "garantielegale", "varchar(50)", null, false, true);
            SQLCreateColumn("facturelig", "garantiedure", "varchar(50)", null, false, true);
            // service defaults to false on detvte and facturelig. typeservice defaults to 0 on
            // facture.
            SQLCreateColumn("detvte", "service", "boolean", "false", true, true);
            SQLCreateColumn("facturelig", "service", "boolean", "false", true, true);
            SQLCreateColumn("facture", "typeservice", "integer", "0", true, true);
            // These four statements give code_tva the same type, varchar(2), in tvavte,
            // tvafacture, detvte and facturelig.
            SQLExecute("ALTER TABLE tvavte ALTER COLUMN code_tva TYPE varchar(2);");
            SQLExecute("ALTER TABLE tvafacture ALTER COLUMN code_tva TYPE varchar(2);");
            SQLExecute("ALTER TABLE detvte ALTER COLUMN code_tva TYPE varchar(2);");
            SQLExecute("ALTER TABLE facturelig ALTER COLUMN code_tva TYPE varchar(2);");
            // The script runs after the column changes above, so it sees the new columns and
            // types.
            ExecuteSQLScript(ConversionTraitment, "V13.V13_04.Facture_13_04.sql");
            Progress.Done++;
        }

      
    }
}
