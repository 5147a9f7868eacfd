using System.IO;

namespace RepGestionBase.Utilitaire.IMessage
{
    /// <summary>
    /// Pièce jointe d'un message interne, read when it is made.
    /// </summary>
    public partial class MetierMsgAttachement : UMessageAttachment
    {
        /// <summary>
        /// Pièce jointe du contenu d'un fichier, sous ce nom ; with Delete the file is deleted once read.
        /// </summary>
        public static MetierMsgAttachement CreateFromFile(string FileName, string Name, bool Delete)
        {
            var attachement = new MetierMsgAttachement { Name = string.IsNullOrEmpty(Name) ? Path.GetFileName(FileName) : Name, Content = File.ReadAllBytes(FileName) };
            if (Delete)
                File.Delete(FileName);
            return attachement;
        }

        /// <summary>
        /// Pièce jointe du contenu d'un flux, read from its current position.
        /// </summary>
        public static MetierMsgAttachement CreateFromStream(Stream Stream, string Name)
        {
            using (var memory = new MemoryStream())
            {
                Stream.CopyTo(memory);
                return new MetierMsgAttachement { Name = Name, Content = memory.ToArray() };
            }
        }
    }
}
