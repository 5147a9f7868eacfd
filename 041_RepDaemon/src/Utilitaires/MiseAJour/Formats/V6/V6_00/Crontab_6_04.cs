/*
 * Adds the lastexecution_we timestamp column to the crontab table as the single step of the
 * version 6.04 conversion, with no transaction, delay or cleanup requested.
 */
using System;
using norroZo;
using RepDaemon.Utilitaires.MiseAJour.Formats.V6;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00 {
    class Crontab_6_04 : ConversionTable {
        protected override string Table {
            get { return "crontab"; }
        }

        protected override decimal Version {
            get { return 6.04M; }
        }

        public override bool DoDelayed() {
            return false;
        }

        protected override bool DoTransaction() {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment) {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress) {
            Progress.Todo = 1;

            // This is a plain ADD COLUMN without IF NOT EXISTS, so PostgreSQL rejects it when the
            // column is already present.
            SQLExecute("ALTER TABLE crontab ADD COLUMN lastexecution_we timestamp without time zone;");
        }
    }
}
