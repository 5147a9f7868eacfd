/*
 * Registers a step for diff.article at version 8.0208 that runs without a transaction and answers
 * true to DoDelayed. Its conversion only sets the progress total to one and issues no SQL.
 */
using System;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_convert_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "diff.article";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0208m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        public override bool DoDelayed()
        {
            return true;
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

        }
    }
}
