/*
 * Delegates the rebuild of materialized views to MaterialView.traitement, passing it this
 * conversion's business context. The conversion is delayed and runs without a transaction. Its
 * cleanup drops eleven materialized views by name: five showroom views, five with a _view_ prefix,
 * and _view_showroom_vte_taille.
 */
using norteRo.Utilitaire;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class diffmaterielle_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "diff.materielle";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 14.0216m;
            }

        }

        protected override bool DoTransaction()
        {
            return false;
        }

        /// <summary>
        /// Returns true, which marks this conversion for the delayed path.
        /// </summary>
        public override bool DoDelayed()
        {
            return true;
        }
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // These DROP statements have no IF EXISTS. Unquoted names are folded to lower case by
            // PostgreSQL, so the mixed case in N_Cde and the other names does not change which
            // view is matched.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW _view_showroom_commande_N_Cde");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW _view_showroom_commande_N_Liv");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW _view_showroom_Hierarchie_stock");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW _view_showroom_Hierarchie_liv");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW _view_showroom_Hierarchie_vte");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW showroom_commande_N_Cde");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW showroom_commande_N_Liv");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW showroom_Hierarchie_stock");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW showroom_Hierarchie_liv");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW showroom_Hierarchie_vte");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP  MATERIALIZED VIEW _view_showroom_vte_taille");

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The only conversion step. Which views get built depends entirely on
            // MaterialView.traitement.
            MaterialView.traitement(GetContexteMetier(ConversionTraitment));
        }
    }
}
