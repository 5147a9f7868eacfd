/*
 * Adds an integer column use, defaulting to 1, to grille_taille if that table exists, and sets it
 * to 1 on every row.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class GrilleTaille_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "grille_taille";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0300m;
            }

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
            // The column is added without IF NOT EXISTS, so this statement errors when use is
            // already there. That is why it goes through SQLExecuteNoError.
            SQLExecuteNoError("ALTER TABLE IF EXISTS grille_taille ADD COLUMN use int DEFAULT 1;");
            // This runs whether or not the column was just added, so values already stored in an
            // existing use column are also overwritten with 1.
            SQLExecuteNoError("UPDATE grille_taille set use = 1;");

        }
    }
}
