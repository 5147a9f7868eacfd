/*
 * Runs the embedded script V2.V2_1.ListeSequencePhoto_2_01.sql for listesequencephoto at version
 * 2.0109, with false as the last argument, and counts one unit of progress when it returns.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class ListeSequencePhoto_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "listesequencephoto";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0109M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.ListeSequencePhoto_2_01.sql", false);

            Progress.Done++;
        }
    }
}
