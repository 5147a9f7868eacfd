/*
 * Schema step for the article table at version 4.0000. It adds two integer columns, qtraem and
 * qtrarep, both defaulting to 0, through the base class's SQLCreateColumn.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_4_00 : ConversionTable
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
                return 4.0000M;
            }
        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One unit of work, marked done once both columns have been created.
            Progress.Todo = 1;
            this.SQLCreateColumn("article", "qtraem", "integer", "0", true, true);
            this.SQLCreateColumn("article", "qtrarep", "integer", "0", true, true);
            Progress.Done++;
        }
    }
}
