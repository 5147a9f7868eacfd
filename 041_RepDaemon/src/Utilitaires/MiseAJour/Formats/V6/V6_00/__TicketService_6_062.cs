/*
 * Upgrade step at version 6.0622 on the ticket-service tables. It makes ts_params.no_critmod
 * mandatory, then links ts_suivis to detvte through a new column, an index and a foreign key.
 * Every statement is sent through SQLExecuteNoError.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class TicletService_6_062 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "ticletservice";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.0622M;
            }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progresion</param>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // PostgreSQL refuses SET NOT NULL while any ts_params row still holds NULL in
            // no_critmod.
            SQLExecuteNoError("ALTER TABLE ts_params\r\n   ALTER COLUMN no_critmod SET NOT NULL;");
            // The column is added first because both the index and the foreign key below refer to
            // it.
            SQLExecuteNoError("ALTER TABLE ts_suivis\r\n   ADD COLUMN no_detvte bigint;");
            SQLExecuteNoError("create index ix_detvte_ts_suivis_ts_suivis on ts_suivis(no_detvte);");
            // Deleting a detvte row that ts_suivis still references is refused, while a change of
            // its no_detvte is carried into ts_suivis. A NULL no_detvte references nothing.
            SQLExecuteNoError("alter table ts_suivis add  foreign key (no_detvte) references detvte(no_detvte) on update cascade on delete restrict;");
        }
    }
}
