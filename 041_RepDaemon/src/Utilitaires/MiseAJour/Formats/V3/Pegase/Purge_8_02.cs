/*
 * Registers the purge step at version 8.023, which as a decimal equals 8.0230. Without a
 * transaction, it drops video_category, video and modcrit, then runs a script from the V7.V7_04
 * folder.
 */
using RepGestionBase;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Purge_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "purge";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.023m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // CASCADE makes PostgreSQL also drop the objects that depend on each table, such as
            // foreign keys or views that point at it.
            SQLExecuteNoError("DROP TABLE video_category cascade;");
            SQLExecuteNoError("DROP TABLE video cascade;");
            SQLExecuteNoError("DROP TABLE modcrit cascade;");

            ExecuteSQLScript(ConversionTraitment, "V7.V7_04.Modele_7_04.sql");
        }

    }
}
