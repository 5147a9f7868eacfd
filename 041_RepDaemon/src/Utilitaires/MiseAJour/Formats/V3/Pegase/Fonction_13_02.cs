/*
 * Relaxes a NOT NULL rule on userguid, runs the function script, and on an IsTLR context queues
 * two replication instructions for reglement.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using RepCommon.Constantes;
using Constantes = RepCommon.Constantes;
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Fonction_13_02 : ConversionTable
	{
		protected override string Table
		{
			get { return "Fonction"; }
		}

		protected override decimal Version
		{
			get { return 13.02840m; }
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
			// After this, userguid rows may carry a null no_profil.
			SQLExecuteNoError("ALTER TABLE IF EXISTS userguid ALTER COLUMN no_profil DROP NOT NULL;");
			ExecuteSQLScript(ConversionTraitment, "V13.V13_02.fonction_13_02.sql");
			ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
			if (ctx.IsTLR)
			{				
				// Both instructions name the same key, 589824, so the upsert of the libelle fields
				// and the InsRevReglement act on one reglement row; each is sent with NORMAL
				// priority and INSTRUCTION job type.
				ctx.SendToReplicateur(new InsUpdateMagic("reglement", new Field[] { new Field("libelle", "Ajustement espèces"), new Field("libellecourt", "Ajust espèces") }, 589824L),
					Constantes.RepPriorities.NORMAL, Constantes.JobTypes.INSTRUCTION, null, false);
				ctx.SendToReplicateur(new InsRevReglement(new Field("no_reglement", 589824)),
					Constantes.RepPriorities.NORMAL, Constantes.JobTypes.INSTRUCTION, null, false);	
			}
		}
	}
}
