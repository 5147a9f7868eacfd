using NetworkLayer.Utilitaires;
using RepDaemon.Utilitaires;
using TemplateObjet;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Arguments de la tâche SaveBDD : what to save, and where (a "file" URL is a folder, any other
    /// an FTP server) under which name.
    /// </summary>
    public class CronArgsSaveBDD : SerializableXml<CronArgsSaveBDD>
    {
        public SauvegardeConfig SaveCfg = SauvegardeConfig.AllCold;
        public VNWURL FTP_URL = new VNWURL();
        public string FileName = "";
    }
}
