/*
 * Adds what the version 6.032 conversion needs: a 12-character hscode on sous_famille, famille and
 * rayon, an integer poids on si_colis created with "0" and true, and a no_pays reference on
 * modele.
 */
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class colissimo_6_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "colissimo"; }
        }

        protected override decimal Version
        {
            get { return 6.032M; }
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
			SQLCreateColumn("sous_famille", "hscode", "varchar(12)");
			SQLCreateColumn("famille", "hscode", "varchar(12)");
			SQLCreateColumn("rayon", "hscode", "varchar(12)");
			SQLCreateColumn("si_colis", "poids", "integer", "0", true);
			SQLCreateColumn("modele", "no_pays", "bigint");
			// The constraint must follow the creation of no_pays. ON DELETE RESTRICT then blocks
			// deleting a pays that a modele still uses.
			SQLExecute("ALTER TABLE modele ADD CONSTRAINT modele_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays (no_pays) ON UPDATE CASCADE ON DELETE RESTRICT");
		}
    }
}
