namespace IDaemon
{
    /// <summary>
    /// Factory that the service host finds by type name and asks for the engine.
    /// </summary>
    public interface IServiceCreateRepDaemon
    {
        IServiceDaemon CreateServiceDaemon(string configFileName);
    }
}
