/*
 * Adds a siret column to magasin, then runs an embedded SQL script for the same table.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class Magasin_10_01 : ConversionTable
    {
        protected override string Table => "Magasin";

        protected override decimal Version => (decimal)10.0110;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The column is created before the script executes, so siret exists whenever the
            // script runs. character varying(20) caps the value at 20 characters.
            this.SQLCreateColumn("magasin", "siret", "character varying(20)", "", true, true);
            this.ExecuteSQLScript(ConversionTraitment, "V10.V10_01.magasin_10_01.sql");
        }
    }
}
