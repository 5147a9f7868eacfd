/*
 * Adds a percentage column to the bon table as one conversion step tied to table bon and version
 * 5.16. Conversion reports a single unit of work, and CleanUp is empty, so nothing this step adds
 * is ever removed by it.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Bon_5_16 : ConversionTable
    {
        protected override string Table { get { return "bon"; } }
        protected override decimal Version { get { return 5.16m; } }

        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // rien
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // numeric(5,2) holds values up to 999.99, so any percentage up to 100 fits.
            SQLCreateColumn("bon", "pourcentage", "numeric(5,2)");
        }
    }
}
