/*
 * Rewrites every profile's toolbarcompo parameter so its sale-list and auto-sale entries point to
 * the NF525 screens, and only when the context reports IsTLR. Rows are read directly, but each
 * change is queued as a conditional update keyed on no_profil, and the whole batch goes to the
 * replicator at request priority.
 */
using System;
using System.Text;
using norroZo;
using RepDaemon.Utilitaires.MiseAJour.Formats.V6;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class params_profil_6_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "params_profil"; }
        }

        protected override decimal Version
        {
            get { return 6.01M; }
        }

        public override bool DoDelayed()
        {
            return false;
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

			ContexteReplicateur contexte = GetContexteMetier(ConversionTraitment);
            if (contexte.IsTLR) {
				Instructions ins = new Instructions();
				// Each match includes the trailing newline, so "Ventes|Ventes.ListeVentes\n"
				// becomes "Ventes|Ventes.ListeVentesNF525\n", while such an entry at the very end
				// with no newline is left as it is. An update is queued for every row, even when
				// nothing was replaced.
				contexte.SQLReader("SELECT no_profil, params_value FROM params_profil WHERE params_key = 'toolbarcompo'", data =>
					ins.Add(new InstructionUpdateWithCondition("params_profil", new Field[] { new Field("params_value", data.DataReader.GetString(1).Replace("Ventes|Ventes.ListeVentes\n", "Ventes|Ventes.ListeVentesNF525\n").Replace("Ventes|Ventes.AutoVente\n", "Ventes|Ventes.AutoVenteNF525\n")) }, "params_profil.params_key = 'toolbarcompo' and params_profil.no_profil = {0}", new Field("no_profil", data.DataReader.GetString(0)))));
				contexte.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.REQUEST_PRIORITY, RepCommon.Constantes.JobTypes.LAUNCH, null, false);
			}
        }
    }
}
