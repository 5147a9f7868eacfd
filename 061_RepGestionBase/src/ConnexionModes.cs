using RepCommon.Utilitaires;

namespace RepGestionBase
{
    /// <summary>
    /// Names that other versions of the callers give to session sorts.
    /// </summary>
    public static class ConnexionModes
    {
        /// <summary>
        /// Session d'un réplicateur client
        /// </summary>
        public const SessionType cmRepToRepCli = SessionType.Replication;
    }
}
