/*
 * Removes the app_externe table in the conversion step. There is no cleanup work, and
 * DoTransaction returns false.
 */
using RepGestionBase;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class app_externe_10_01 : ConversionTable
    {
        protected override string Table => "app_externe";

        protected override decimal Version => (decimal)1.0100;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // There is no IF EXISTS clause, unlike the cleanup drops in the other conversions. The
            // statement goes through SQLExecute.
            this.SQLExecute("DROP TABLE app_externe");
        }
    }
}
