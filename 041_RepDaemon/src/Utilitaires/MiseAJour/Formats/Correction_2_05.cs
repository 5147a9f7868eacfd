/*
 * Conversion step for the correctionent table at version 2.0600. Conversion makes a single
 * ExecuteSQLScript call and sets no progress counts, the same shape as Article_2_05 and
 * Correction_2_05bis.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Correction_2_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "correctionent"; }
        }

        protected override decimal Version
        {
            get
            {
                // 2.0600 rather than a 2.05xx value, the same number Correction_2_05bis gives.
                return 2.0600M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            ExecuteSQLScript(ConversionTraitment, "V2.V2_5.Correction_2_05.sql");
        }
    }
}
