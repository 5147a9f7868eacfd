using TemplateObjet;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Arguments de la tâche LiveMessage.
    /// </summary>
    public class CronArgsMessage : SerializableXml<CronArgsMessage>
    {
        public string Message = "";
        public bool SendToAllNetwork;
    }
}
