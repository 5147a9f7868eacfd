/*
 * Upgrade step for detvte at version 13.0400 that adds one numeric column with a zero default. The
 * cleanup is empty.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon.Constantes;
using RepGestionSQL;
using RepMetier;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class detvte_13_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detvte";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0400M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            
        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progression</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // numeric(10,2) keeps two decimals and at most eight digits before the point, so
            // 99999999.99 is the largest value that fits. PostgreSQL rejects larger amounts.
            SQLCreateColumn("detvte", "remiseretour", "numeric(10,2)", "0", true, true);
            Progress.Done++;
        }

      
    }
}
