/*
 * On the master replicator only, deletes the crontab entry whose operation is the PurgeTempFiles
 * task. It does this by running a replication Operation that holds one conditional-delete
 * instruction, with an environment from _RepDaemon. Other nodes only report the step as done.
 */
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class CronTab_2_02 : ConversionTable
	{
		protected override string Table { get { return "crontab"; } }
		protected override decimal Version { get { return (decimal)2.020000; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			if (_RepDaemon.Config.IsMasterRep)
			{
				RepGestionBase.Replication.Operation ope = new RepGestionBase.Replication.Operation();
				// suppression
				ope.Instructions.Add(new RepGestionBase.Replication.InstructionDeleteWithCondition("crontab", "operation = 'RepDaemon|RepDaemon.TachesCron.PurgeTempFiles'", false));
				ope.TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
			}

			Progress.Done++;
		}
	}
}
