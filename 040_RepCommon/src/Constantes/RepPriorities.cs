namespace RepCommon.Constantes
{
	/// <summary>
	/// Priorité d'une opération de réplication : les opérations partent et sont rejouées par
	/// priorité croissante (0 d'abord), puis dans leur ordre d'arrivée. The value is what the
	/// operations table stores; the extra names are those other versions of the callers use.
	/// </summary>
	public enum RepPriorities
	{
		/// <summary>
		/// File urgente
		/// </summary>
		Highest = 0,
		_UNDEFINED = Highest,
		Maximum = Highest,
		Immediately = Highest,
		IMMEDIATE = Highest,
		Urgent = Highest,
		Bloquante = Highest,
		TRESFORTE = Highest,
		Tres_Haute = Highest,
		VeryHigh = Highest,
		Real = Highest,
		Prioritaire = Highest,
		Transactional = Highest,
		PrioCatch = Highest,

		/// <summary>
		/// File haute
		/// </summary>
		High = 1,
		_HIGHT = High,
		high = High,
		HAUTE = High,
		Priority0 = High,
		Internal = High,
		daemon = High,
		Technique = High,
		WEB_STRUCTURE = High,
		REQUEST_PRIORITY = High,
		IncomingPositions = High,
		IncomingMovements = High,

		/// <summary>
		/// File normale
		/// </summary>
		Normal = 2,
		_NORMAL = Normal,
		normal = Normal,
		NORMAL = Normal,
		Normale = Normal,
		priority_normal = Normal,
		None = Normal,
		Medium = Normal,
		ReplicationMoyenne = Normal,
		Secondaire = Normal,
		Priority3 = Normal,
		Stock = Normal,
		Streams = Normal,
		Importation = Normal,
		PreProduction = Normal,
		SEQUENCEPHOTO = Normal,
		PRIO_BASICSILENT = Normal,

		/// <summary>
		/// File basse
		/// </summary>
		Low = 3,
		_LOW = Low,
		LOW_PRIORITY = Low,
		Slow = Low,
		Background = Low,
		delayed = Low,

		/// <summary>
		/// Journaux remontés au parent
		/// </summary>
		Logs = 4,
		SendForLog = Logs,
	}
}
