using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire.IMessage;

namespace norroZo.IMail
{
    /// <summary>
    /// Message de la messagerie interne écrit par le service : a subject, an HTML body built by
    /// the Append* calls (or given as MessageBody), profiles as recipients, attachments; Send
    /// writes it (see UMessage) in each recipient's TargetDirectory.
    /// </summary>
    public partial class MetierMsg
    {
        public const string DirectoryINBOX = "INBOX";
        public const string DirectorySENT = "SENT";
        public const string DirectoryTRASH = "TRASH";
        public const string DirectoryANNOUNCE = "ANNOUNCE";

        private readonly StringBuilder _Body = new StringBuilder();
        private readonly UMessage _Message = new UMessage();

        /// <summary>
        /// Message du service lui-même
        /// </summary>
        public MetierMsg(string Subject)
            : this(LoadPack.Translate("Service de réplication"), Subject)
        {
        }

        public MetierMsg(string From, string Subject)
        {
            _Message.SystemName = From;
            _Message.Subject = Subject;
        }

        public string TargetDirectory
        {
            get { return _Message.TargetDirectory; }
            set { _Message.TargetDirectory = value; }
        }

        public IMailPriorities Priority
        {
            get { return _Message.Priority; }
            set { _Message.Priority = value; }
        }

        /// <summary>
        /// Corps du message, en HTML ; setting it replaces what was appended.
        /// </summary>
        public string MessageBody
        {
            get { return _Body.ToString(); }
            set { _Body.Clear().Append(value); }
        }

        /// <summary>
        /// Ajoute du texte (HTML encoded)
        /// </summary>
        public void Append(string Texte)
        {
            _Body.Append(WebUtility.HtmlEncode(Texte ?? "").Replace("\r\n", "<br/>").Replace("\n", "<br/>"));
        }

        public void AppendLine(string Texte = "")
        {
            Append(Texte);
            _Body.Append("<br/>");
        }

        /// <summary>
        /// Salutation, followed by an empty line
        /// </summary>
        public void AppendSalutation(string Texte)
        {
            AppendLine(Texte);
            AppendLine();
        }

        /// <summary>
        /// Signature, after an empty line
        /// </summary>
        public void AppendSignature(string Texte)
        {
            AppendLine();
            AppendLine(Texte);
        }

        /// <summary>
        /// Destinataires, by profile number, separated by ';' (replacing those given before)
        /// </summary>
        public void SetDestinataires(string Destinataires)
        {
            var recipients = new List<string>(_Message.Recipients);
            foreach (string no in recipients)
                _Message.RemoveRecipient(no);
            _Message.AddRecipients((Destinataires ?? "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public void AddDestinataireNos(params string[] NoProfils)
        {
            _Message.AddRecipients(NoProfils);
        }

        public void AddAttachment(MetierMsgAttachement Attachement)
        {
            _Message.AddAttachment(Attachement);
        }

        public void AddAttachment(IEnumerable<MetierMsgAttachement> Attachements)
        {
            foreach (MetierMsgAttachement attachement in Attachements)
                _Message.AddAttachment(attachement);
        }

        /// <summary>
        /// Envoie le message à ses destinataires.
        /// </summary>
        public NoReturns Send(ContexteMetier ContexteMetier)
        {
            string body = _Body.ToString();
            _Message.BigBody = body;
            string text = UMessage.ConvertHtmlMsg(body);
            _Message.SmallBody = text.Length > 160 ? text.Substring(0, 160) : text;
            return _Message.Send(ContexteMetier);
        }

        /// <summary>
        /// Enregistre le message : it is sent.
        /// </summary>
        public NoReturns Sauvegarde(ContexteMetier ContexteMetier)
        {
            return Send(ContexteMetier);
        }

        /// <summary>
        /// Envoie le message à ce profil (or these profiles)
        /// </summary>
        public NoReturns SendToNoProfil(ContexteMetier ContexteMetier, params string[] NoProfils)
        {
            AddDestinataireNos(NoProfils);
            return Send(ContexteMetier);
        }

        /// <summary>
        /// Envoie le message aux profils abonnés à cette notification système (the group named
        /// after it).
        /// </summary>
        public NoReturns SystemSend(ContexteMetier ContexteMetier, TypeInfoSyst Type)
        {
            AddDestinataireNos(ContexteMetier.SqlList<string>(
                "SELECT c.no_profil FROM groupe_profils_composition AS c JOIN groupe_profils AS g ON (g.no_groupe_profils = c.no_groupe_profils) WHERE g.groupname = {0}",
                Type.ToString()).ToArray());
            return Send(ContexteMetier);
        }

        /// <summary>
        /// Nombre de messages non lus de chaque profil de Dic (outside the sent and trashed ones).
        /// </summary>
        public static void LookMsgNbByProfils(ContexteMetier ContexteMetier, Dictionary<string, int> Dic)
        {
            var profils = new List<string>(Dic.Keys);
            foreach (string no in profils)
                Dic[no] = ContexteMetier.SqlGet<int>("SELECT count(*) FROM imessageprofil WHERE no_profil = {0} AND shown = 0 AND directory NOT IN ({1}, {2})", no, DirectorySENT, DirectoryTRASH);
        }

        /// <summary>
        /// Profils destinataires de ces messages, each with its number of unread messages.
        /// </summary>
        public static void LookMsgForMsgReceiver(ContexteMetier ContexteMetier, IEnumerable<string> NoMsg, Dictionary<string, int> Dic)
        {
            foreach (string no in NoMsg)
            {
                foreach (string profil in ContexteMetier.SqlList<string>("SELECT no_profil FROM imessageprofil WHERE no_imessage = {0}::bigint AND directory NOT IN ({1}, {2})", no, DirectorySENT, DirectoryTRASH))
                    Dic[profil] = 0;
            }
            LookMsgNbByProfils(ContexteMetier, Dic);
        }
    }
}
