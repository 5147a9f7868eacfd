/*
 * Normalises currency codes at version 7.041. It adds a varchar column, code_int_a, then rewrites
 * EUR and CHF rows so that code_int holds a numeric code and code_int_a the three-letter one.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class monnaies_7_04 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "monnaies"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.041M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// *********************************************
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLCreateColumn("monnaies", "code_int_a", "varchar", null, false, true);
            // Order matters here. code_int is switched to 978 first, and the next statement
            // matches both 'EUR' and '978', so rows just converted, including those found by the €
            // symbol, still get 'EUR'.
            this.SQLExecute("UPDATE monnaies SET code_int = 978 WHERE code_int IN ('EUR', 'eur', 'Eur') OR symbole IN ('€')");
            this.SQLExecute("UPDATE monnaies SET code_int_a = 'EUR' WHERE code_int IN ('EUR', '978')");
            // Only the exact spelling 'CHF' is converted, unlike the three EUR spellings above.
            this.SQLExecute("UPDATE monnaies SET code_int = 756 WHERE code_int IN ('CHF')");
            this.SQLExecute("UPDATE monnaies SET code_int_a = 'CHF' WHERE code_int IN ('CHF', '756')");
        }
     }
}
