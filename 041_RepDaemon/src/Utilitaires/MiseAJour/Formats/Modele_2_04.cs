/*
 * Conversion step for modele at version 2.04. It reports one unit of work and runs the script
 * V2.V2_2.Modele_2_02.sql with a false third argument.
 */
using TemplateObjet;
using RepGestionSQL;
using RepCommon;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Modele_2_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "modele"; }
        }
        protected override decimal Version
        {
            get { return 2.04M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_2.Modele_2_02.sql", false);

            Progress.Done++;
        }
    }
}
