using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire.IMessage;
using TemplateObjet;

namespace norroZo.IMail
{
    /// <summary>
    /// Message de la messagerie interne écrit par le service : a subject, an HTML body built by
    /// the Append* calls (or given as MessageBody), profiles as recipients, attachments; Send
    /// writes it (see UMessage) in each recipient's TargetDirectory.
    /// Message de la messagerie interne tel que la boîte de réception le lit : the imessage row,
    /// one copy (imessageprofil row) per profile that holds it, each in a folder (directory) and
    /// read (shown = 1) or not, and the attachments. Moves and reads change the copies;
    /// Sauvegarde(ctx, Reload) writes the changed copies through the replication.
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

        /// <summary>
        /// Folders every mailbox shows: the description is the directory written in imessageprofil,
        /// the category the name shown.
        /// </summary>
        public enum DefaultBoxes
        {
            [Description(DirectoryINBOX), Category("Boîte de réception")]
            Inbox,
            [Description(DirectorySENT), Category("Eléments envoyés")]
            Sent,
            [Description(DirectoryTRASH), Category("Corbeille")]
            Trash,
        }

        /// <summary>
        /// Copie du message d'un profil
        /// </summary>
        private class Copie
        {
            public string NoIMessageProfil;
            public string NoProfil;
            public string Directory;
            public bool Shown;
            public bool Modifiee;
        }

        private readonly List<Copie> _Copies = new List<Copie>();
        private List<MetierMsgAttachement> _Attachments = new List<MetierMsgAttachement>();

        /// <summary>
        /// Message to be read from the base with Load.
        /// </summary>
        public MetierMsg()
            : this("", "")
        {
        }

        public string NoIMessage { get; private set; } = "";
        public string Subject { get { return _Message.Subject; } }
        public string SenderName { get { return _Message.SystemName; } }
        public DateTime DateSent { get; private set; }
        public string HTMLMessageBody { get { return _Message.BigBody; } }
        public bool HavePJ { get; private set; }
        public List<MetierMsgAttachement> Attachments { get { return _Attachments; } }

        /// <summary>
        /// Reads the message, its copies and its attachments (their names and sizes; the content
        /// is read by DownloadAttachment). An unknown number throws.
        /// </summary>
        public void Load(ContexteMetier ContexteMetier, string NoIMessage)
        {
            bool found = false;
            ContexteMetier.SqlForEach("SELECT subject, fromname, toname, dateposted, priority, havepj, message FROM imessage WHERE no_imessage = {0}::bigint", r =>
            {
                found = true;
                _Message.Subject = r.IsDBNull(0) ? "" : r.GetString(0);
                _Message.SystemName = r.IsDBNull(1) ? "" : r.GetString(1);
                _ToName = r.IsDBNull(2) ? "" : r.GetString(2);
                DateSent = r.IsDBNull(3) ? DateTime.MinValue : DateTime.SpecifyKind(r.GetDateTime(3), DateTimeKind.Utc);
                _Message.Priority = (IMailPriorities)Convert.ToInt32(r.GetValue(4));
                HavePJ = !r.IsDBNull(5) && r.GetBoolean(5);
                _Message.BigBody = r.IsDBNull(6) ? "" : r.GetString(6);
            }, NoIMessage);
            if (!found)
                throw new Exception(LoadResources.LoadPack.StringFormat("Message {0} introuvable", NoIMessage));
            this.NoIMessage = NoIMessage;

            _Copies.Clear();
            ContexteMetier.SqlForEach("SELECT no_imessageprofil::text, no_profil::text, directory, shown FROM imessageprofil WHERE no_imessage = {0}::bigint ORDER BY no_imessageprofil", r =>
                _Copies.Add(new Copie { NoIMessageProfil = r.GetString(0), NoProfil = r.GetString(1), Directory = r.GetString(2), Shown = Convert.ToInt32(r.GetValue(3)) != 0 }), NoIMessage);

            _Attachments = new List<MetierMsgAttachement>();
            ContexteMetier.SqlForEach("SELECT pj.no_piece_jointe::text, pj.name, pj.size FROM piece_jointe AS pj JOIN piece_jointe_imessage AS pji ON (pji.no_piece_jointe = pj.no_piece_jointe) WHERE pji.no_imessage = {0}::bigint ORDER BY pj.no_piece_jointe", r =>
                _Attachments.Add(new MetierMsgAttachement { NoAttachment = r.GetString(0), Name = r.GetString(1), Size = Convert.ToInt64(r.GetValue(2)) }), NoIMessage);
        }

        private string _ToName = "";

        /// <summary>
        /// Recipients as the message was written with them (toname, separated by ';').
        /// </summary>
        public string GetOriginalToName()
        {
            return _ToName;
        }

        /// <summary>
        /// Folder of the copy of this profile, "" when it holds none.
        /// </summary>
        public string GetCurrentDirectory(string NoProfil)
        {
            Copie copie = _Copies.FirstOrDefault(c => c.NoProfil == NoProfil);
            return copie == null ? "" : copie.Directory;
        }

        /// <summary>
        /// Marks the copy of the context's profile as read; true when it was unread, so that the
        /// folders' counts must be read again.
        /// </summary>
        public bool MarkReaded(ContexteMetier ContexteMetier)
        {
            Copie copie = _Copies.FirstOrDefault(c => c.NoProfil == ContexteMetier.NoProfil);
            if (copie == null || copie.Shown)
                return false;
            copie.Shown = true;
            copie.Modifiee = true;
            Sauvegarde(ContexteMetier, false);
            return true;
        }

        /// <summary>
        /// Moves the profile's copy from folder From to folder To (kept until Sauvegarde). A copy
        /// that is not in From stays where it is.
        /// </summary>
        public void SetDirectory(string To, string From, string NoProfil)
        {
            foreach (Copie copie in _Copies.Where(c => c.NoProfil == NoProfil && c.Directory == From))
            {
                copie.Directory = To;
                copie.Modifiee = true;
            }
        }

        /// <summary>
        /// Moves the copy of the context's profile from From to To and saves it.
        /// </summary>
        public void MoveTo(ContexteMetier ContexteMetier, string To, string From)
        {
            SetDirectory(To, From, ContexteMetier.NoProfil);
            Sauvegarde(ContexteMetier, false);
        }

        /// <summary>
        /// Puts every copy of the message, of every profile, in the trash (kept until Sauvegarde).
        /// </summary>
        public void AllCopiesToTrash()
        {
            foreach (Copie copie in _Copies.Where(c => c.Directory != DirectoryTRASH))
            {
                copie.Directory = DirectoryTRASH;
                copie.Modifiee = true;
            }
        }

        /// <summary>
        /// Writes the copies changed since Load; Reload reads the message again afterwards.
        /// </summary>
        public NoReturns Sauvegarde(ContexteMetier ContexteMetier, bool Reload)
        {
            List<Instruction> instructions = new List<Instruction>();
            foreach (Copie copie in _Copies.Where(c => c.Modifiee))
            {
                instructions.Add(new InstructionUpdate("imessageprofil", new[] {
                    new Field("directory", copie.Directory),
                    new Field("shown", copie.Shown ? 1 : 0),
                    new Field("date_modified", DateTime.UtcNow) }, copie.NoIMessageProfil));
                copie.Modifiee = false;
            }
            NoReturns returns = instructions.Count == 0 ? new NoReturns() : ContexteMetier.SendToReplicateur(instructions);
            if (Reload)
                Load(ContexteMetier, NoIMessage);
            return returns;
        }

        /// <summary>
        /// Writes the content of an attachment read from the base (its blocks of base64, in
        /// order) to the file.
        /// </summary>
        public static void DownloadAttachment(ContexteMetier ContexteMetier, MetierMsgAttachement Attachment, string Filename)
        {
            System.Text.StringBuilder data = new System.Text.StringBuilder();
            ContexteMetier.SqlForEach("SELECT data FROM piece_jointe_data WHERE no_piece_jointe = {0}::bigint ORDER BY ordre", r => data.Append(r.IsDBNull(0) ? "" : r.GetString(0)), Attachment.NoAttachment);
            System.IO.File.WriteAllBytes(Filename, Convert.FromBase64String(data.ToString()));
        }

        /// <summary>
        /// Icon (base64 image) of the profile of this user name; "-1" when the user is unknown or
        /// has no icon.
        /// </summary>
        public static string LoadProfilIcon(ContexteMetier ContexteMetier, string Utilisateur)
        {
            string icon = ContexteMetier.SqlGet<string>("SELECT icon FROM profil WHERE utilisateur = {0}", Utilisateur ?? "");
            return string.IsNullOrEmpty(icon) ? "-1" : icon;
        }

        /// <summary>
        /// Moves the context's profile's copies of these messages from folder From to folder To.
        /// </summary>
        public static void MultiMove(ContexteMetier ContexteMetier, string From, string To, List<string> NoIMessages)
        {
            List<Instruction> instructions = new List<Instruction>();
            foreach (string no in NoIMessages)
                instructions.Add(new InstructionUpdateWithCondition("imessageprofil", new[] {
                    new Field("directory", To),
                    new Field("date_modified", DateTime.UtcNow) },
                    "no_imessage = {0} AND no_profil = {1} AND directory = {2}",
                    new Field("no_imessage", Convert.ToInt64(no)), new Field("no_profil", Convert.ToInt64(ContexteMetier.NoProfil)), new Field("directory", From)));
            if (instructions.Count > 0)
                ContexteMetier.SendToReplicateur(instructions);
        }

        /// <summary>
        /// Deletes every copy of the profile in its trash.
        /// </summary>
        public static void EmptyTrash(ContexteMetier ContexteMetier, string NoProfil)
        {
            ContexteMetier.SendToReplicateur(new InstructionDeleteWithCondition("imessageprofil", "no_profil = {0} AND directory = {1}",
                new Field("no_profil", Convert.ToInt64(NoProfil)), new Field("directory", DirectoryTRASH)));
        }

        /// <summary>
        /// Deletes these copies (imessageprofil numbers) of the profile, those in its trash only.
        /// </summary>
        public static void DeleteFromTrash(ContexteMetier ContexteMetier, string NoProfil, List<string> NoIMessageProfils)
        {
            List<Instruction> instructions = new List<Instruction>();
            foreach (string no in NoIMessageProfils)
                instructions.Add(new InstructionDeleteWithCondition("imessageprofil", "no_imessageprofil = {0} AND no_profil = {1} AND directory = {2}",
                    new Field("no_imessageprofil", Convert.ToInt64(no)), new Field("no_profil", Convert.ToInt64(NoProfil)), new Field("directory", DirectoryTRASH)));
            if (instructions.Count > 0)
                ContexteMetier.SendToReplicateur(instructions);
        }
    }
}
