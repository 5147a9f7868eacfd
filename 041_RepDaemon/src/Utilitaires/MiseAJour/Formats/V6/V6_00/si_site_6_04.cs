/*
 * Adds a text column named checkpoint to si_site as the single step of the version 6.04
 * conversion.
 */
using System;
using norroZo;
using RepDaemon.Utilitaires.MiseAJour.Formats.V6;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class si_site_6_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 6.04M; }
        }

        public override bool DoDelayed()
        {
            return false;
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

            // Combining NOT NULL with a DEFAULT lets PostgreSQL add the column to a table that
            // already has rows, giving each row the default. Without IF NOT EXISTS, a second run
            // fails.
            SQLExecute("ALTER TABLE si_site ADD COLUMN checkpoint TEXT NOT NULL DEFAULT '';");
		}
    }
}
