using TemplateObjet;

namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Mises à jour trouvées sur le serveur des versions, with their change notes.
    /// </summary>
    public class PolarisUpdatesDescriptions : SerializableXml<PolarisUpdatesDescriptions>
    {
        public PolarisUpdateDescription[] Updates = new PolarisUpdateDescription[0];

        public PolarisUpdatesDescriptions()
        {
        }

        public PolarisUpdatesDescriptions(PolarisUpdateDescription[] Updates)
        {
            this.Updates = Updates;
        }
    }
}
