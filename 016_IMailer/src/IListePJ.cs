using System.Collections.Generic;
using RepGestionBase.Utilitaire.IMessage;

namespace IMailer
{
    /// <summary>
    /// Liste des pièces jointes d'un message : the files attached, their total size in bytes.
    /// </summary>
    public interface IListePJ
    {
        long MessageTotalSize { get; }
        List<MetierMsgAttachement> GetAttachments();
        void ClearAttachments();
        void AddPieceJointe(MetierMsgAttachement pj);
        void AddPiecesJointes(List<MetierMsgAttachement> pjs);

        /// <summary>
        /// Number of the image of this kind of file ("html", "jpg", ...) in the list's images,
        /// added on first use.
        /// </summary>
        int _LookOrCreateIndexFor(string id);
    }
}
