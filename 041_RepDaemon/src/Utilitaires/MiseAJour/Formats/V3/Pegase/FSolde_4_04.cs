/*
 * Converts soldeentete to version 4.0515 by running the FSolde_4_04 script as one unit of
 * progress. CleanUp does nothing.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class FSolde_4_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "soldeentete"; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override decimal Version
        {
			get { return 4.0515m; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The script name sits under V4.V4_04, the same prefix used by the TopVente and
            // CartePointFlottant scripts.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_04.FSolde_4_04.sql");
            Progress.Done++;
        }
    }
}
