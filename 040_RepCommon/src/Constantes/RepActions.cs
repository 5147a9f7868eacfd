using System;

namespace RepCommon.Constantes
{
	/// <summary>
	/// Actions attendues d'un réplicateur, rangées dans rep_replicateur.action.
	/// </summary>
	[Flags]
	public enum RepActions
	{
		/// <summary>
		/// Service provisoirement suspendu
		/// </summary>
		Unlocked = 0x1,
		/// <summary>
		/// Base vierge : le service doit recevoir une base
		/// </summary>
		Virgin = 0x2,
		/// <summary>
		/// Base en cours d'ouverture
		/// </summary>
		OpenBase = 0x4,
		/// <summary>
		/// Le service se synchronise à partir d'une date
		/// </summary>
		SyncDate = 0x8,
		NeedSync = 0x10,
		NeedRepair = 0x20,
		Syncing = 0x40,
		Repairing = 0x80,
		NeedResync = 0x100,
		NeedSyncDB = 0x200,
		ReloadDB = 0x400,
		Restoration = 0x800,
		PublishReplicationRegles = 0x1000,
		PublishPlanning = 0x2000,
	}
}
