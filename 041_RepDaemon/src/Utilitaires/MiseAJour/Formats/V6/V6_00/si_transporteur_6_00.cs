/*
 * Version 6.0000 step that adds a text column, webservicecfg, to si_transporteur; it declares
 * itself neither delayed nor transactional and does nothing at clean-up.
 */
using System;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    internal class si_transporteur_6_00 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_transporteur";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.0000M;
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

        /// <summary>
        /// Empty: this step leaves nothing to remove afterwards.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The only schema change of this step, made right after one progress step is set as
            // the work to do.
            SQLCreateColumn("si_transporteur", "webservicecfg", "text", "", true, true);
        }
    }
}
