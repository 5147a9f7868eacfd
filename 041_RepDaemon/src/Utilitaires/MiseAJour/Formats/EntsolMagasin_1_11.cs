/*
 * Runs the V1.V1_11.EntsolMagasin_1_11.sql script for entsolmagasin at version 1.11000, with false
 * as the last argument. It increments Done once after the script has run.
 */
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class EntsolMagasin_1_11 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "entsolmagasin";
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

            this.ExecuteSQLScript(ConversionTraitment, "V1.V1_11.EntsolMagasin_1_11.sql", false);

            Progress.Done++;
        }
    }
}
