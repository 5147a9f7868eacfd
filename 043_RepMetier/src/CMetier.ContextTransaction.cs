/*
 * Holds the state of one save: its business context, whether a database transaction is used, the
 * reload and force-save flags, the save context and the numbers collected in Ret. It also counts
 * how often it has taken the read lock, so that the several exit paths of a save cannot release it
 * more often than it was taken.
 */
using System.Threading;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using logger;
using LoadResources;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepMetier
{
	public abstract partial class CMetier : IMetier
	{
		public class ContextTransaction
		{
			internal bool Transaction;
			internal ContexteDeSauvegarde ContextedeSauvegarde;
			internal RepGestionBase.ContexteMetier ContexteMetier;
			internal bool Reload;
			internal bool ForceSauve;
			public RepGestionBase.ContexteMetier.ContexteTransaction InterContexteTransaction;

			private int _CptMutex;
			private object _OCptMutex = new object();

			public void EnterMonitor(ProgressTraitment ProgressTraitment, object MutexRead)
			{
				ProgressTraitment.CancelableEnterMonitor(MutexRead);
				lock (_OCptMutex)
				{
					_CptMutex++;
				}
			}

			public void ExitMonitor(object MutexRead)
			{
				lock (_OCptMutex)
				{
					_CptMutex--;
					// Only a count still at zero or above releases the lock; an extra exit finds
					// -1, resets to 0 and releases nothing. Example: one EnterMonitor, then
					// ExitMonitor from BlockSauvegarde and again from RollBack gives 0 then -1.
					if (_CptMutex >= 0)
					{
						Monitor.Exit(MutexRead);
					}
					else
					{
						_CptMutex = 0;
					}
				}
			}

			internal NoReturns Ret = new NoReturns();
		}
	}
}
