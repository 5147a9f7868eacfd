/*
 * Conversion step for si_niveau at version 3.0001. It reports one unit of work and runs
 * V3.V3_0.Si_Niveau_3_00.sql with the third ExecuteSQLScript argument set to true.
 */
using System;
using System.Data.Common;
using TemplateObjet;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Si_Niveau_3_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_niveau"; }
        }
        protected override decimal Version
        {
            get { return 3.0001M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V3.V3_0.Si_Niveau_3_00.sql", true);

            Progress.Done++;
        }
    }
}
