/*
 * Moves entprixbar from its old link to entsol onto a link to soldeentete, and brings the table to
 * version 4.007. The old column goes first. The new columns, index and cascading foreign key
 * follow. Then the entsol table and three functions are dropped, and the shared script runs.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class EntPrixBar_4_00 : ConversionTable
    {
        protected override String Table { get { return "entprixbar"; } }

        /// <summary>
        /// IPSREV ACTUEL = 40.0.3
        /// Que l'on considere comme la version 4.0.07
        /// </summary>
        protected override decimal Version { get { return new decimal(4007, 0, 0, false, 3); } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Dropped with CASCADE, so the objects that depend on no_entsol go with it before
            // entsol itself is dropped.
            SQLExecuteNoError("ALTER TABLE entprixbar DROP COLUMN no_entsol CASCADE");
            SQLCreateColumn("entprixbar", "no_soldeentete", "bigint", null, false, true);
            SQLCreateColumn("entprixbar", "ndemarque", "integer", "1", true, true);


            SQLExecuteNoError("create index ix_soldeentete_entprixbar_entprixbar on entprixbar (no_soldeentete);");
            // With ON DELETE CASCADE, deleting a soldeentete row removes the entprixbar rows that
            // point to it. ON UPDATE CASCADE carries key changes over to them.
            SQLExecuteNoError("alter table entprixbar add  foreign key (no_soldeentete) references soldeentete (no_soldeentete) on update cascade on delete cascade;");

            SQLExecuteNoError("DROP TABLE entsol;");
            SQLExecuteNoError("DROP FUNCTION ipsrevsetprix();");
            SQLExecuteNoError("DROP FUNCTION ipsRevSetEntSol();");
            SQLExecuteNoError("DROP FUNCTION ipsRevSetPrixSolde();");

            ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Critmod_4_0.sql");

            Progress.Done++;
        }
    }
}
