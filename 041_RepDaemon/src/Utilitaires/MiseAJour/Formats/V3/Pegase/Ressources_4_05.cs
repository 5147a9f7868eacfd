/*
 * Converts ressources to version 4.05040 by running the Ressources_4_05 script, with DoTransaction
 * returning true and no CleanUp override.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Ressources_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "ressources"; }
        }

        protected override decimal Version
        {
            get { return 4.05040m; }
        }

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V4.V4_05.Ressources_4_05.sql");

            Progress.Done++;
        }
    }
}
