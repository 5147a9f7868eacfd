/*
 * Adds two columns to promogroup: isfixe, a boolean defaulting to false, and pvfixe, a
 * numeric(12,4) defaulting to 0. The whole step counts as one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class PromoGroup_3_50 : ConversionTable
    {
        protected override String Table { get { return "promogroup"; } }

        /// <summary>
        /// IPSREV ACTUEL = 35.00.000508
        /// Que l'on considere comme la version 3.5.00.0005
        /// </summary>
        protected override decimal Version { get { return new decimal(35000, 0, 0, false, 4); } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // numeric(12,4) keeps four decimal places and at most eight integer digits.
            SQLCreateColumn("promogroup", "isfixe", "boolean", "false", true, false);
            SQLCreateColumn("promogroup", "pvfixe", "numeric(12,4)", "0", true, false);

            Progress.Done++;
        }
    }
}
