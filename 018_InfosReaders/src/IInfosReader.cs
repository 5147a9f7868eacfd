namespace InfosReaders
{
	/// <summary>
	/// Objet lu de la base que tient une InfosReaderCollection.
	/// </summary>
	public interface IInfosReader
	{
	}
}
