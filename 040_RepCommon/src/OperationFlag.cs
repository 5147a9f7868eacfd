using System;

namespace RepCommon
{
	/// <summary>
	/// État d'une opération, rangé dans la colonne flag des opérations. 0 is an operation applied
	/// without error. The extra names are those other versions of the callers use.
	/// </summary>
	[Flags]
	public enum OperationFlag
	{
		None = 0,

		/// <summary>
		/// L'opération a échoué : elle est gardée pour être repassée
		/// </summary>
		OF_ERROR = 0x1,
		_NeedsBDDImport = OF_ERROR,

		/// <summary>
		/// Opération différée : rangée, puis exécutée plus tard par le service
		/// </summary>
		DifferedOperations = 0x2,

		/// <summary>
		/// Opération reçue d'un autre réplicateur
		/// </summary>
		OPFlag_Received = 0x4,

		/// <summary>
		/// Opération reçue et transmise plus loin
		/// </summary>
		OPFlag_Forward = 0x8,

		/// <summary>
		/// Opération pas encore prête à partir
		/// </summary>
		WaitingSent = 0x10,

		/// <summary>
		/// Opération annulée : elle n'est plus envoyée
		/// </summary>
		Canceled = 0x20,

		/// <summary>
		/// Opération dont l'application ne prévient personne
		/// </summary>
		NoSendMessage = 0x40,

		/// <summary>
		/// Opération appliquée ici seulement
		/// </summary>
		LOCALREPLICATION = 0x80,
	}
}
