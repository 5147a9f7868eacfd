/*
 * Brings "carte" to version 8.01000 by adding an integer column named cptbonus, with no default
 * value given, to three tables: carte, his_carte and ligvte.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Carte_8_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "carte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 8.01000M;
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
            // The three calls use the same column name and type on different tables and do not
            // depend on each other, so their order can change without effect.
            SQLCreateColumn("carte", "cptbonus", "integer", null, false, true);
            SQLCreateColumn("his_carte", "cptbonus", "integer", null, false, true);
            SQLCreateColumn("ligvte", "cptbonus", "integer", null, false, true);
        }
    }
}
