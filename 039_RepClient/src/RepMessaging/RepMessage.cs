using System.Collections.Generic;
using NetworkLayer.Comm;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Réponse complète d'un service à une commande : les lignes de données reçues en cours de
    /// commande puis la ligne finale.
    /// </summary>
    public class RepMessage
    {
        /// <summary>
        /// Code of the final line.
        /// </summary>
        public readonly RepProtocol AnswerCode;

        /// <summary>
        /// Text of the final line.
        /// </summary>
        public readonly string StrErr;

        /// <summary>
        /// Texts of the data lines (code 200) in the order received; acknowledgements are not
        /// included.
        /// </summary>
        public readonly List<string> StringDatas = new List<string>();

        /// <summary>
        /// Builds the message from the packets a query received, the final one last.
        /// </summary>
        public RepMessage(IList<VNWPacket> responses)
        {
            var final = responses[responses.Count - 1];
            AnswerCode = (RepProtocol)final.Code;
            StrErr = final.Data;
            for (int i = 0; i < responses.Count - 1; i++)
                if (responses[i].Code == (int)RepProtocol.OkCompleted)
                    StringDatas.Add(responses[i].Data);
        }

        public override string ToString()
        {
            return ((int)AnswerCode).ToString() + " - " + StrErr;
        }
    }
}
