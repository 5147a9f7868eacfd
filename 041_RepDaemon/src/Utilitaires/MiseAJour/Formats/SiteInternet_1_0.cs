/*
 * Runs the V1.schema_internet_1_0.sql script for si_site at version 1.0000, with false as the last
 * argument, and counts one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class SiteInternet_1_0 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 1.0000M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.ExecuteSQLScript(ConversionTraitment, "V1.schema_internet_1_0.sql", false);
            Progress.Done++;
        }
    }
}
