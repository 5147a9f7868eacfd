/*
 * At version 4.040, resets the internal value LAST_REPLICATOR_ID to "0" through _RepDaemon, using
 * a replication context from GetContexteMetier.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class InteralDatas_4_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "internaldatas"; }
        }

        protected override decimal Version
        {
            get { return 4.040m; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

			// The using block disposes the context as soon as the value is written, before
			// progress is reported.
			using (ContexteReplicateur GVCS = GetContexteMetier(ConversionTraitment))
			{
				_RepDaemon.SetInternalValue(GVCS, InternalDataTypes.LAST_REPLICATOR_ID, "0");
			}	

            Progress.Done++;
        }
    }
}
