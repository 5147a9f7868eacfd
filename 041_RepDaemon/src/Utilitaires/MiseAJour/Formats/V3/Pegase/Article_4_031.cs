/*
 * Runs the embedded SQL script V4.V4_03.Article_4_031.sql for the article table, which holds all
 * the work of this step; DoTransaction answers true.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_4_031 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "article";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                // As a decimal, 4.039000M is equal to 4.039M; the trailing zeros only change the
                // scale, not the value.
                return 4.039000M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment,"V4.V4_03.Article_4_031.sql");
            Progress.Done++;
        }
    }
}
