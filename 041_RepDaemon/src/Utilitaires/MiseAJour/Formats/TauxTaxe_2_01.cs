/*
 * Runs the V2.V2_1.TauxTaxe_2_01.sql script for tauxtaxe at version 2.0100, with true as the last
 * argument, then normalises the earliest start dates.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class TauxTaxe_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "tauxtaxe";
            }
        }

        protected override decimal Version
        {
            get { return 2.0100M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.TauxTaxe_2_01.sql", true);

            // Any date_debut at or before 0001-01-01 is set to exactly 0001-01-01. Later dates are
            // untouched.
            this.SQLExecute("UPDATE tauxtaxe SET date_debut = '0001-01-01' WHERE date_debut <= '0001-01-01'");

            Progress.Done++;
        }
    }
}
