/*
 * Version 8.01000 of "vendeur" adds a boolean desactiver column with default false to the vendeur
 * table and does nothing else.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class vendeur_8_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "vendeur";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 8.01000M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // No data update follows the column creation, so existing rows are left to the
            // column's default.
            SQLCreateColumn("vendeur", "desactiver", "boolean", "false", true, true);
        }
    }
}
