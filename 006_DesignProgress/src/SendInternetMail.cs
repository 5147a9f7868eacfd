using System;
using System.ComponentModel;
using AvForm;
using System.Net.Mail;
using System.Windows.Forms;
using TemplateObjet;

namespace DesignProgress
{
    /// <summary>
    /// Cette classe permet d'envoyer un courrier sur internet
    /// </summary>
    public class SendInternetMail
    {
        #region Variables privées

        /// <summary>
        /// Indique le serveur SMTP
        /// </summary>
        string _SMTPHost = "mail.sample-host.example";
        /// <summary>
        /// Indique l'adresse mail de l'expéditeur en cas de réponse
        /// </summary>
        string _SMTPEmail = "";
        /// <summary>
        /// Indique le gestionnaire d'envoi de courrier
        /// </summary>
        SmtpClient _Client = new SmtpClient();
        /// <summary>
        /// Indique si on a terminé l'envoi du courrier
        /// </summary>
        bool _Finished = false;
        /// <summary>
        /// Indique l'erreur éventuelle survenue lors de l'envoi du courrier
        /// </summary>
        Exception _SendError = null;

        #endregion

        #region Constructeur de la classe

        /// <summary>
        /// Cette procédure permet d'initialiser la classe
        /// </summary>
        /// <param name="Host">Serveur SMTP à utiliser</param>
        /// <param name="Email">Email pour les réponses</param>
        public SendInternetMail(string Host, string Email)
        {
            // No check is made on Host; an empty or null value reaches the SmtpClient unchanged.
            _SMTPHost = Host;
            _SMTPEmail = Email;

            // An empty reply address is replaced because MailAddress rejects an empty string in
            // Send.
            if (_SMTPEmail == "")
                _SMTPEmail = "nobody@sample-mail.example";
        }

        #endregion

        #region Evenements

        /// <summary>
        /// Indique la fin de l'envoi du courrier
        /// </summary>
        public event Traitment.TraitmentCompleteEventHandler Finish;

        #endregion

        #region Procédures publiques

        /// <summary>
        /// Cette procédure permet d'envoyer un courrier électronique en interne
        /// </summary>
        /// <param name="Window">Fenêtre de communication</param>
        /// <param name="Message">Message à envoyer</param>
        public void Send(Form Window, MailMessage Message)
        {
            // Overwrites any sender already set on the message.
            Message.From = new MailAddress(_SMTPEmail);
            Traitment Progress = new Traitment();

            Progress.Title = "Envoi du courrier électronique";
            Progress.Stats.AddStep(new ProgressStep("Envoi...", "Le programme est en train de réaliser les étapes pour envoyer votre courrier.", false));

            Progress.TraitmentProc += new Traitment.TraitmentEventHandler(SendingMail_TraitmentProc);
            Progress.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(SendingMail_TraitmentComplete);

            _Client.Host = _SMTPHost;
            // The handler is added on every call, so each Send on the same instance adds one more
            // subscription.
            _Client.SendCompleted += new SendCompletedEventHandler(_Client_SendCompleted);

            // The message reaches the worker through ContextData and is cast back in
            // SendingMail_TraitmentProc.
            Progress.ContextData = Message;
            Progress.BeginExecute(Window);
        }
        #endregion

        #region Procédures privées

        void _Client_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Set whether the send succeeded, failed or was cancelled; the error, if any, is kept
            // so the worker can report it.
            _SendError = e.Error;
            _Finished = true;
        }

        /// <summary>
        /// TErminaison du processus de mail
        /// </summary>
        /// <param name="Source">Source de l'envoi du courrier</param>
        /// <param name="Error">Erreur éventuelle</param>
        /// <param name="ExceptionHandled">Indique si on a traîté l'exception maintenant</param>
        private void SendingMail_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            // When the user cancels, the pending send is aborted and _Finished is set so the
            // waiting loop cannot stay blocked.
            if (Error is CancelException)
            {
                _Client.SendAsyncCancel();
                _Finished = true;
            }

            if (Finish != null)
                Finish(Source, Error, ref ExceptionHandled);
        }
        
        /// <summary>
        /// Traîtement de l'envoi du courrier
        /// </summary>
        /// <param name="Source">Source de l'envoi</param>
        /// <param name="Stats">Statistique de l'envoi</param>
        private void SendingMail_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            Stats.ChangeToStep(0, 3);
            Stats.CurrentNbMade++;
            // Reset before SendAsync so a completion left over from an earlier send cannot end
            // this wait at once.
            _Finished = false;
            _SendError = null;

            _Client.SendAsync((MailMessage)Source.ContextData, null);

            // Polls every 50 ms, keeping the worker alive until SendCompleted fires while
            // CancelCheck gives the user a chance to cancel.
            while (!_Finished)
            {
                Source.CancelCheck();
                System.Threading.Thread.Sleep(50);
            }

            if (_SendError != null)
                throw _SendError;
        }

        #endregion
    }
}
