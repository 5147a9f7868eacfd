/*
 * Upgrades colis to version 4.042 by adding columns no_colisgrille and vrac (default true) to
 * critmod, then running script V4.V4_04.Colis_4_04.sql. CleanUp ignores its argument and issues
 * plain drops of critmod columns no_colisgrille, varc and vrac, and of tables colisgrille and
 * colistaille.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V4.v4_04
{
    class Colis_4_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "colis"; }
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteNoError("ALTER TABLE critmod DROP COLUMN no_colisgrille;");
            SQLExecuteNoError("ALTER TABLE critmod DROP COLUMN varc;");
            SQLExecuteNoError("ALTER TABLE critmod DROP COLUMN vrac;");
            // CASCADE also drops objects that depend on the table, such as foreign keys that
            // reference it.
            SQLExecuteNoError("DROP TABLE colisgrille CASCADE;");
            SQLExecuteNoError("DROP TABLE colistaille CASCADE;");
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(4042, 0, 0, false, 3);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;
            
            SQLCreateColumn("critmod", "no_colisgrille", "bigint", null, false, false);
            SQLCreateColumn("critmod", "vrac", "boolean", "true", true, false);

            ExecuteSQLScript(ConversionTraitment, "V4.V4_04.Colis_4_04.sql");

            Progress.Done++;
        }
    }
}
