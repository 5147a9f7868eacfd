/*
 * Registers the index step at version 8.020, which runs the embedded script
 * V8.V8_02.index_8.02.sql inside a transaction as its single unit of work.
 */
using RepGestionBase;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Index_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "index";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.020m;
            }
        }
        protected override bool DoTransaction()
        {
            return true;
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // All index work for this step lives in the script; no index statement is issued from
            // C#.
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.index_8.02.sql");
        }

    }
}
