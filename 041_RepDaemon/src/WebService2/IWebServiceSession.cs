namespace RepDaemon.WebService2
{
    /// <summary>
    /// Session du service web du dæmon
    /// </summary>
    public interface IWebServiceSession
    {
    }
}
