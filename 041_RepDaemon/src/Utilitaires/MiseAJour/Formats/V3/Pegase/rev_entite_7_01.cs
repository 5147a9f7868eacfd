/*
 * Conversion step for rev_entite at version 7.01 that adds two character varying(50) columns,
 * codefederal and codeprovinciale.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rev_entite_7_01 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "rev_entite"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.01M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// <summary>
        /// Each column comes from its own SQLCreateColumn call with the same type and flags, and
        /// both are counted as the single unit of progress.
        /// </summary>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLCreateColumn("rev_entite", "codefederal", "character varying(50)", "", true, true);
            this.SQLCreateColumn("rev_entite", "codeprovinciale", "character varying(50)", "", true, true);
        }
    }
}
