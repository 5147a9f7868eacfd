using TemplateObjet;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Arguments de la tâche RepCtrl : the action on the upward replication.
    /// </summary>
    public class CronArgsCtrlRep : SerializableXml<CronArgsCtrlRep>
    {
        public enum TypeCtrlRep
        {
            PauseSend,
            PauseRecv,
            PauseRecvSend,
            ResumeRecv,
            ResumeSend,
            ResumeRecvSend,
        }

        public TypeCtrlRep TypeCtrl;
    }
}
