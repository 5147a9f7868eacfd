/*
 * Drops one unique constraint per table listed in _InfoTables, with each constraint name built
 * from the lowercased table name, at version 1.11000.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class GeneralUnique_1_11 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "GeneralUnique";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.11000M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 5;
            // For example, a table named Article gives "ALTER TABLE article DROP CONSTRAINT
            // article_no_article_key;". Each statement goes through SQLExecuteNoError.
            foreach (RepCommon.InfoTable table in _InfoTables)
                this.SQLExecuteNoError(string.Format("ALTER TABLE {0} DROP CONSTRAINT {0}_no_{0}_key;",table.Table.ToLower()));

            Progress.Done++;
        }
    }
}
