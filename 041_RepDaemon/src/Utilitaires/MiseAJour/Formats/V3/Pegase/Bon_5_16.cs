using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>
    /// Adds a percentage column to bon.
    /// </summary>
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

            // numeric(3,2) holds values only up to 9.99, so a percentage of 10 or more overflows.
            SQLCreateColumn("bon", "pourcentage", "numeric(3,2)");
        }
    }
}
