/*
 * A window for writing an internal message: recipients, subject, text and attachments. Send turns
 * these into a message delivered to each recipient's profile, plus a copy in the sender's sent
 * folder. The second constructor runs the first, then fills the form from an existing message as a
 * reply or a forward. Send checks the form at once, then does the lookups and writing in a
 * processing that closes the window only when it ends without error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvControl;
using AvForm;
using DesignProgress;
using LienSGBDM;
using LoadResources;
using MelnoBex;
using norroZo.IMail;
using TemplateObjet;

namespace IMailer
{
    /// <summary>
    /// Rédaction d'un message : recipients by user name, subject, text and attachments; Send
    /// writes it to the recipients' inboxes and the sender's sent folder. Made from a message, it
    /// answers its sender (and, for all, its other recipients) or sends it on.
    /// </summary>
    public class IMailCompose : VForm
    {
        private readonly IMailDestinataires _Destinataires = new IMailDestinataires { Dock = DockStyle.Top };
        private readonly VTextBox _Sujet = new VTextBox { Dock = DockStyle.Top };
        private readonly TextBox _Texte = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly ListePJ _PJ = new ListePJ { Dock = DockStyle.Bottom, Height = 90 };
        private readonly VButton _Envoyer = new VButton { Dock = DockStyle.Bottom };

        public IMailCompose()
        {
            Text = LoadPack.Translate("Nouveau message");
            Size = new System.Drawing.Size(600, 450);
            _Sujet.TextInterieur = LoadPack.Translate("Sujet");
            _Envoyer.Text = LoadPack.Translate("Envoyer");
            _Envoyer.Click += (s, e) => Envoyer();
            Controls.Add(_Texte);
            Controls.Add(_Sujet);
            Controls.Add(_Destinataires);
            Controls.Add(_PJ);
            Controls.Add(_Envoyer);
            _Destinataires.Init(this, null, false);
        }

        public IMailCompose(MetierMsg Message, bool AnswerAll, bool Reexpedition)
            : this()
        {
            // TR: marks a forward and RE: a reply. A subject that already starts with the prefix
            // keeps it only once, so replying to "RE: Stock" gives "RE: Stock", not "RE: RE:
            // Stock".
            string prefixe = Reexpedition ? "TR: " : "RE: ";
            _Sujet.Text = Message.Subject.StartsWith(prefixe) ? Message.Subject : prefixe + Message.Subject;
            // The old body, converted by UMessage.ConvertHtmlMsg, is quoted under a line with the
            // sender's name, after two empty lines left for the answer.
            _Texte.Text = "\r\n\r\n----- " + Message.SenderName + " -----\r\n" + UMessage.ConvertHtmlMsg(Message.HTMLMessageBody);
            // A forward takes the attachments and no recipient; a reply takes no attachment.
            if (Reexpedition)
                _PJ.AddPiecesJointes(Message.Attachments);
            else
            {
                // The sender comes first. For answer all, each number in the original To list is
                // added to the recipients control, whose whole list is then appended after the
                // sender and set back, joined with semicolons.
                List<string> names = new List<string> { Message.SenderName };
                if (AnswerAll)
                    foreach (string no in Message.GetOriginalToName().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        _Destinataires.AddDestinataireWithNo(no);
                names.Add(_Destinataires.GetDestinatairesList());
                _Destinataires.SetDestinatairesList(string.Join(";", names));
            }
        }

        /// <summary>
        /// Sends the message; a message without a known recipient or subject is refused.
        /// </summary>
        public void Envoyer()
        {
            // Form values are read here, before the processing starts, so the processing works on
            // these copies and never touches the controls.
            string destinataires = _Destinataires.GetDestinatairesList();
            string sujet = _Sujet.Text.Trim();
            string texte = _Texte.Text;
            List<RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement> pjs = _PJ.GetAttachments();
            // Only the subject is trimmed. An empty recipient list or a blank subject stops here
            // with a warning, and nothing is sent.
            if (destinataires == "" || sujet == "")
            {
                MessageBox.Show(this, LoadPack.Translate("Indiquez les destinataires et le sujet du message."), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Traitment traitment = new Traitment(LoadPack.Translate("Envoi du message"));
            traitment.TraitmentProc += (Source, Stats) =>
            {
                using ContexteFrontEnd ctx = new ContexteFrontEnd((ProgressTraitment)Source);
                List<string> nos = new List<string>();
                // Each name is looked up by exact user name. A name with no profile adds nothing,
                // and several profiles with the same user name all get the message.
                foreach (string name in destinataires.Split(';'))
                    nos.AddRange(ctx.SqlList<string>("SELECT no_profil::text FROM profil WHERE utilisateur = {0}", name));
                // Throwing fails the processing, so TraitmentComplete gets an Error and the window
                // stays open.
                if (nos.Count == 0)
                    throw new Exception(LoadPack.Translate("Aucun destinataire connu"));
                // With no replicator or no current user, the sender name is empty.
                string expediteur = SGBDM.Replicateur?.CurrentUser?.Name ?? "";
                MetierMsg msg = new MetierMsg(expediteur, sujet);
                // The text is HTML-encoded first. CRLF is replaced before lone LF, so a Windows
                // line break gives one <br/>, not two: "a<b\r\nc" becomes "a&lt;b<br/>c".
                msg.MessageBody = System.Net.WebUtility.HtmlEncode(texte).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
                foreach (var pj in pjs)
                    if (pj.Content == null && pj.AttachmentDataSourceFilename != "")
                        pj.Content = System.IO.File.ReadAllBytes(pj.AttachmentDataSourceFilename);
                msg.AddAttachment(pjs);
                msg.AddDestinataireNos(nos.ToArray());
                msg.Send(ctx);
                // The sent copy is written only when the context has a profile number. It gets the
                // same body, but no attachments and no recipient list.
                if (ctx.NoProfil != null)
                {
                    MetierMsg sent = new MetierMsg(expediteur, sujet) { TargetDirectory = MetierMsg.DirectorySENT, MessageBody = msg.MessageBody };
                    sent.SendToNoProfil(ctx, ctx.NoProfil);
                }
            };
            traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                // The window closes only on success; after an error it keeps what was typed.
                if (Error == null)
                    Close();
            };
            traitment.BeginExecute(this);
        }
    }
}
