/*
 * Drops topvente during cleanup and leaves the conversion step empty.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class topvente_14_00 : ConversionTable
    {
        protected override string Table => "topvente";

        protected override decimal Version => (decimal)14.04;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also drops the objects that depend on topvente. There is no IF EXISTS,
            // unlike the other cleanup drops.
            this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE  topvente cascade");
        }

        /// <summary>
        /// Left empty, so all of this class's work happens in CleanUp.
        /// </summary>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
        }
    }
}
