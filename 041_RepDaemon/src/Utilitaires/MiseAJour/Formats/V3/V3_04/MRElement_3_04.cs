/*
 * Deletes the one mr_element row whose uid matches the fixed value below and counts this as one
 * unit of progress.
 */
using RepDaemon;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    class MRElement_3_04 : ConversionTable
    {
        protected override string Table { get { return "mr_element"; } }
        protected override decimal Version { get { return 3.0400M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // If no row has that uid, the DELETE removes nothing.
            SQLExecuteNoError(@"DELETE FROM mr_element WHERE uid = '{ccbb413d-7183-4e50-9869-fdabb6ce0e71}'");

            Progress.Done++;
        }
    }
}
