using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire.IMessage;

namespace norroZo.IMail
{
    /// <summary>
    /// Message interne envoyé à des profils : one imessage row, one imessageprofil row per
    /// recipient (in TargetDirectory, not yet shown) and its attachments (piece_jointe with the
    /// md5 of its content, one row for a content of the same size and md5, its data in blocks in
    /// piece_jointe_data, linked by piece_jointe_imessage), written through the replication as
    /// one operation.
    /// </summary>
    public class UMessage
    {
        /// <summary>
        /// Taille d'un bloc de données d'une pièce jointe (base64 text)
        /// </summary>
        private const int TailleBlock = 512 * 1024;

        private readonly List<string> _Recipients = new List<string>();
        private readonly List<UMessageAttachment> _Attachments = new List<UMessageAttachment>();

        public string Subject = "";

        /// <summary>
        /// Début du message, en texte
        /// </summary>
        public string SmallBody = "";

        /// <summary>
        /// Message, en HTML
        /// </summary>
        public string BigBody = "";

        /// <summary>
        /// Nom de l'expéditeur
        /// </summary>
        public string SystemName = "";

        public string TargetDirectory = MetierMsg.DirectoryINBOX;
        public IMailPriorities Priority = IMailPriorities.Normal;

        public UMessage()
        {
        }

        /// <summary>
        /// Copie d'un message (a template): its texts, sender, folder, priority, recipients and
        /// attachments; what is added to the copy leaves the model as it is.
        /// </summary>
        public UMessage(UMessage Model)
        {
            Subject = Model.Subject;
            SmallBody = Model.SmallBody;
            BigBody = Model.BigBody;
            SystemName = Model.SystemName;
            TargetDirectory = Model.TargetDirectory;
            Priority = Model.Priority;
            _Recipients.AddRange(Model._Recipients);
            _Attachments.AddRange(Model._Attachments);
        }

        public string[] Recipients
        {
            get { return _Recipients.ToArray(); }
        }

        /// <summary>
        /// Ajoute un destinataire, once.
        /// </summary>
        public void AddRecipient(string Recipient)
        {
            AddRecipients(new[] { Recipient });
        }

        /// <summary>
        /// Ajoute des profils destinataires (by number), each once.
        /// </summary>
        public void AddRecipients(IEnumerable<string> NoProfils)
        {
            foreach (string no in NoProfils)
            {
                if (!string.IsNullOrEmpty(no) && !_Recipients.Contains(no))
                    _Recipients.Add(no);
            }
        }

        internal void RemoveRecipient(string NoProfil)
        {
            _Recipients.Remove(NoProfil);
        }

        public void AddAttachment(UMessageAttachment Attachment)
        {
            _Attachments.Add(Attachment);
        }

        /// <summary>
        /// Ajoute une pièce jointe sous un autre nom ("" keeps its name).
        /// </summary>
        public void AddAttachment(UMessageAttachment Attachment, string Name)
        {
            _Attachments.Add(string.IsNullOrEmpty(Name) ? Attachment : new UMessageAttachment { Name = Name, Content = Attachment.Content });
        }

        /// <summary>
        /// Texte d'un message HTML : tags dropped, line breaks kept, entities decoded.
        /// </summary>
        public static string ConvertHtmlMsg(string Html)
        {
            string text = Regex.Replace(Html ?? "", @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
        }

        /// <summary>
        /// Envoie le message à ses destinataires ; nothing is sent without one.
        /// </summary>
        public NoReturns Send(ContexteMetier ContexteMetier)
        {
            if (_Recipients.Count == 0)
                return new NoReturns();
            var instructions = new Instructions();
            var message = new MagicField("no_imessage");
            instructions.Add(new InsInsertMagic("imessage",
                message,
                new Field("subject", Subject ?? ""),
                new Field("fromname", SystemName ?? ""),
                new Field("toname", string.Join(";", _Recipients)),
                new Field("dateposted", DateTime.UtcNow),
                new Field("priority", (int)Priority),
                new Field("havepj", _Attachments.Count > 0),
                new Field("smallbody", SmallBody ?? ""),
                new Field("message", BigBody ?? "")));
            foreach (string no in _Recipients)
            {
                instructions.Add(new InsInsertMagic("imessageprofil",
                    new MagicField("no_imessage", "", message.MagicID),
                    new Field("no_profil", no),
                    new Field("directory", TargetDirectory ?? MetierMsg.DirectoryINBOX),
                    new Field("shown", 0),
                    new Field("date_modified", DateTime.UtcNow)));
            }
            foreach (UMessageAttachment attachment in _Attachments)
            {
                string data = Convert.ToBase64String(attachment.Content ?? new byte[0]);
                int blocks = Math.Max(1, (data.Length + TailleBlock - 1) / TailleBlock);
                var pieceJointe = new MagicField("no_piece_jointe");
                instructions.Add(new InstInsertToUpdateMagic("piece_jointe", new[] { "size", "md5" },
                    pieceJointe,
                    new Field("name", attachment.Name ?? ""),
                    new Field("size", (attachment.Content ?? new byte[0]).Length),
                    new Field("md5", IOLicence.Md5Hash.HexaHash(attachment.Content ?? new byte[0])),
                    new Field("total_block", blocks)));
                for (int i = 0; i < blocks; i++)
                {
                    instructions.Add(new InstInsertToUpdateMagic("piece_jointe_data", new[] { "no_piece_jointe", "ordre" },
                        new MagicField("no_piece_jointe", "", pieceJointe.MagicID),
                        new Field("ordre", i),
                        new Field("data", data.Substring(i * TailleBlock, Math.Min(TailleBlock, data.Length - i * TailleBlock)))));
                }
                instructions.Add(new InsInsertMagic("piece_jointe_imessage",
                    new MagicField("no_piece_jointe", "", pieceJointe.MagicID),
                    new MagicField("no_imessage", "", message.MagicID)));
            }
            return ContexteMetier.SendToReplicateur(instructions, RepPriorities.Normal, JobTypes.Default);
        }
    }
}
