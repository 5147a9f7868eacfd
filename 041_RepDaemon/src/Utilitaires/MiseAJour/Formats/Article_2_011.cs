/*
 * Runs the embedded script V2.V2_1.Article_2_01.sql for the article table and counts one unit of
 * progress. Its version, 2.0110, is lower than the 2.0200 of Article_2_01, despite the class
 * names.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Article_2_011 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "article";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0110M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.Article_2_01.sql", false);

            Progress.Done++;
        }
    }
}
