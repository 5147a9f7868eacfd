// Stand-in for the message preparation of the analysis task of the ManagedReports report engine
// (ManagedReports.Cron), whose engine is not part of the shipped source.
using System.Linq;
using System.Net;
using norroZo.IMail;

namespace ManagedReports.Cron
{
    /// <summary>
    /// Fait du message de la tâche le message interne à envoyer.
    /// </summary>
    public class MReportMsgSanitizer
    {
        /// <summary>
        /// The text is HTML-encoded with its line breaks as «br» (the message body is HTML); the
        /// recipients are trimmed, empty ones dropped.
        /// </summary>
        public UMessage Sanitize(MReportMessage Message)
        {
            var body = WebUtility.HtmlEncode(Message.Body ?? "").Replace("\r\n", "\n").Replace("\n", "<br/>");
            var message = new UMessage
            {
                Subject = Message.Subject ?? "",
                BigBody = body,
                SmallBody = UMessage.ConvertHtmlMsg(body),
            };
            message.AddRecipients(Message.Destinataires.Select(d => (d ?? "").Trim()));
            return message;
        }
    }
}
