/*
 * Upgrades the article table to version 4.04110 by running one SQL script, and reports it as a
 * single unit of progress.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_4_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "article"; }
        }

        protected override decimal Version
        {
            get { return 4.04110m; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V4.V4_03.Article_4_031.sql");
            Progress.Done++;
        }
    }
}
