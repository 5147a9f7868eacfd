/*
 * Adds the numeric(12,4) column pampref to table article and then runs the SQL script
 * V14.V14_00.Article_14_00.sql, as the ConversionTable step for table article at version 14.0040;
 * CleanUp removes nothing.
 */
using RepMetier;
using System;
using System.ComponentModel.DataAnnotations;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;

using RepCommon.Constantes;
using RepGestionBase.Replication;
using ICSharpCode.SharpZipLib.Zip;
using System.Web;
using RepGestionBase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_14_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "article"; }
        }

        protected override decimal Version
        {
            get
            {
                return 14.0040M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // numeric(12,4) keeps four digits after the point and eight before it, so 1234.56789
            // is stored as 1234.5679. The column is created before the script runs, so script
            // statements that use pampref find it.
            SQLCreateColumn("article", "pampref", "numeric(12,4)", null, false, true);

            ExecuteSQLScript(ConversionTraitment, @"V14.V14_00.Article_14_00.sql");
        }
    }
}
