/*
 * Rewrites every mvtent row whose politiquedesaisie is 1 to 259, the value MtvMagasin_4_01 writes
 * for new headers. Rows with any other value are left as they are.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MtvMagasin_4_02 : ConversionTable
    {
        protected override String Table { get { return "mvtmagasin"; } }

        /// <summary>
        /// IPSREV ACTUEL = 40.0.01.8258
        /// Que l'on considere comme la version 4.0.02.0000
        /// </summary>
        protected override decimal Version { get { return new decimal(40200, 0, 0, false, 4); } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            SQLExecute("UPDATE mvtent SET politiquedesaisie = 259 WHERE politiquedesaisie = 1");
        }
    }
}
