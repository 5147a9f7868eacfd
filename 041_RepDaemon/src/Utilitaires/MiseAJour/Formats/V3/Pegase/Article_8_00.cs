/*
 * Upgrades the "article" table to version 8.00000 by running the embedded SQL script
 * V8.V8_00.Article_8_00.sql; DoTransaction returns false and the cleanup step does nothing.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_8_00 : ConversionTable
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
                return 8.00000M;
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
            // The whole conversion counts as a single progress step, since its only work is the
            // one script call below.
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V8.V8_00.Article_8_00.sql");
        }
    }
}
