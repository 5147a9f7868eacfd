/*
 * Adds a nullable integer column typemedia to the photo table, with no default. It is the only
 * step of this conversion, which reports version 12.0262 and asks for a transaction.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class Photo_12_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "photo";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0262m;
            }
        }


        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The default argument is null, so existing photo rows get NULL in typemedia.
            SQLCreateColumn("photo", "typemedia", "integer", null, false, true);
        }
    }
}
