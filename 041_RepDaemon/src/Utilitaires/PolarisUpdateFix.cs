namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Problème corrigé par une version.
    /// </summary>
    public class PolarisUpdateFix
    {
        public string NoFix = "";
        public string Category = "";
        public string Title = "";
    }
}
