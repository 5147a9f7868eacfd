/*
 * Upgrade step for membre at version 6.03, the same value as the magasin step, that adds one
 * boolean column. The cleanup is empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class membre_6_03 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "membre";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.03M;
            }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }
        
        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progresion</param>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // okmail defaults to false, so a row that never sets it reads false.
            SQLCreateColumn("membre", "okmail", "boolean", "false", true, true);
        }
    }
}
