namespace RepCommon
{
	/// <summary>
	/// Index d'une table
	/// </summary>
	public class DescriptionIndex
	{
		public string Nom { get; internal set; }

		public override string ToString()
		{
			return Nom;
		}
	}
}
