using System;

namespace RepCommon.Utilitaires
{
	/// <summary>
	/// Sorte d'une session ouverte sur le service, en bits, pour désigner les sessions à
	/// prévenir ou à déconnecter. The extra names are those other versions of the callers use.
	/// </summary>
	[Flags]
	public enum SessionType
	{
		/// <summary>
		/// Session pas encore identifiée
		/// </summary>
		NOK = 0,

		/// <summary>
		/// Poste de travail d'un utilisateur
		/// </summary>
		FrontOffice = 0x1,
		FrontEnd = FrontOffice,
		External = FrontOffice,

		/// <summary>
		/// Autre réplicateur
		/// </summary>
		Replication = 0x2,
		ISREPLICATION = Replication,
		InterRep = Replication,
		Service = Replication,
		DaemonReplicateur_Local = Replication,
		RepGestionRep = Replication,

		/// <summary>
		/// Connexion avant identification
		/// </summary>
		GuestConnexion = 0x4,
		Anonymous = GuestConnexion,

		/// <summary>
		/// Programme externe parlant le protocole
		/// </summary>
		Protocol = 0x8,

		Administration = 0x10,
		Admin = Administration,

		Maintenance = 0x20,

		MobileTerminal = 0x40,

		Monitor = 0x80,

		/// <summary>
		/// Composant du service à l'écoute de ses notifications
		/// </summary>
		Daemon = 0x100,
		SessionSystem = Daemon,

		Adaptation = 0x200,

		ListingProfile = 0x400,

		Reserved = 0x800,

		Compute = 0x1000,

		ISUPDATER = 0x2000,

		/// <summary>
		/// Session déconnectée
		/// </summary>
		OFFLINE = 0x4000,

		/// <summary>
		/// Connexions internes au réseau de réplication
		/// </summary>
		Connexion_Interne = Replication | Protocol,

		/// <summary>
		/// Sessions qui reçoivent les notifications
		/// </summary>
		ISDIFFUSION = FrontOffice | Protocol | Administration | Maintenance | MobileTerminal | Monitor | Daemon | Adaptation | Reserved | Compute,

		ALL = 0x7FFF,
		AllUsers = ALL,
		Tous = ALL,
	}
}
