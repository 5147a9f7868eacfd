/*
 * Declares the version step for _view_d_entmail_achat. Its Conversion runs no SQL and only records
 * one unit of progress, so reaching this version changes no schema.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class _view_d_entmail_achat_1_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "_view_d_entmail_achat";
            }
        }

        protected override decimal Version
        {
            get { return (decimal)1.00003; }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            Progress.Done++;
        }
    }
}
