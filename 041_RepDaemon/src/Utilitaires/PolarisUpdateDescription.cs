using TemplateObjet;

namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Notes d'une version ("&lt;package&gt;.ChangeLog" on the release server).
    /// </summary>
    public class PolarisUpdateDescription : SerializableXml<PolarisUpdateDescription>
    {
        public string Version = "";
        public string Title = "";
        public string Description = "";
        public PolarisUpdateFix[] Fix = new PolarisUpdateFix[0];
    }
}
