namespace RepCommon
{
    /// <summary>
    /// Réglage d'une application externe, rangé dans le dictionnaire d'options de son accès
    /// (stored as JSON with its type name).
    /// </summary>
    public interface IAppConfig
    {
    }
}
