/*
 * Adds three columns to entsol at version 2.0111: two booleans, internet and magasin, both
 * defaulting to true, and a varchar code column. Each is created through SQLCreateColumn with both
 * flags true.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class EntSol_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "entsol";
            }
        }

        protected override decimal Version
        {
            // Modele_2_01 uses the same version number, 2.0111, for re_critmod.
            get { return 2.0111M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLCreateColumn("entsol", "internet", "boolean", "true", true, true);
            this.SQLCreateColumn("entsol", "magasin", "boolean", "true", true, true);
            this.SQLCreateColumn("entsol", "code", "varchar", "", true, true);

            Progress.Done++;
        }
    }
}
