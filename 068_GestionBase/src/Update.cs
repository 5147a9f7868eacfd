using RepGestionBase.Replication;

namespace GestionBase
{
	/// <summary>
	/// Instructions de mise à jour des tables de gestion, for the replication.
	/// </summary>
	public static class Update
	{
		/// <summary>
		/// Update of the saved filter no_mr_filtre: its profile, name, XML definition and the tables
		/// it names.
		/// </summary>
		public static Instruction Filtre(string NoMrFiltre, string NoProfil, string Nom, string XmlDef, string ConcernedTables)
		{
			return new InsUpdateMagic("mr_filtre", new Field[]
			{
				new Field("no_profil", NoProfil),
				new Field("nom", Nom),
				new Field("xml_def", XmlDef),
				new Field("concerned_tables", ConcernedTables)
			}, NoMrFiltre);
		}
	}
}
