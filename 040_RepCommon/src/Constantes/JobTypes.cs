using System;

namespace RepCommon.Constantes
{
	/// <summary>
	/// Sorte d'une opération (colonne typeop des opérations). A child receives only the
	/// operations of the sorts its filter names; without a filter, neither local nor
	/// inter-replicator ones. The parent receives all but the local ones. The extra names are
	/// those other versions of the callers use.
	/// </summary>
	[Flags]
	public enum JobTypes
	{
		/// <summary>
		/// Opération ordinaire, répliquée partout
		/// </summary>
		Default = 1,
		Standard = Default,
		NORMAL = Default,
		Update = Default,
		Insert = Default,
		IU = Default,
		Db = Default,
		Object = Default,
		Export = Default,
		RDM = Default,
		Logiciel = Default,
		JobREPBase = Default,
		JobJournal = Default,
		High = Default,
		Prioritaire = Default,
		MajReplique = Default,
		LibrePublication = Default,
		Command_Instruction = Default,
		Replicator = Default,
		LAUNCH = Default,
		INSTRUCTION = Default,
		REQ_REPLIC = Default,
		SQLTransaction = Default,
		Transaction = Default,
		Traitment = Default,
		Batch = Default,
		PourGestion = Default,
		Ordered_Paquet = Default,
		MustSucceed = Default,
		Server = Default,
		jobtypes_category_createupdate = Default,
		JOB_UPDATEDB = Default,

		/// <summary>
		/// Opération locale : elle ne remonte pas au parent et ne descend pas aux enfants
		/// </summary>
		LocalReplication = 2,

		/// <summary>
		/// Opération entre réplicateurs : elle remonte au parent, mais ne descend pas aux enfants
		/// </summary>
		InterReplicateur = 4,

		/// <summary>
		/// Opération qui reste ici ou descend aux enfants, sans remonter au parent
		/// </summary>
		LocalOrChild = LocalReplication,
	}
}
