using System;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Refus ou erreur renvoyé par un service à une commande.
    /// </summary>
    public class RepException : Exception
    {
        public readonly RepMessage Answer;

        public RepException(RepMessage answer)
            : base(answer.AnswerCode.ToString() + " - " + answer.StrErr)
        {
            Answer = answer;
        }
    }
}
