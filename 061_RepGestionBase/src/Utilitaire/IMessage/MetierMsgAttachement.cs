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

        /// <summary>
        /// Number of the piece_jointe row of an attachment read from the base; "" for one being
        /// written.
        /// </summary>
        public string NoAttachment = "";

        /// <summary>
        /// File an attachment being written was taken from, "" for none.
        /// </summary>
        public string AttachmentDataSourceFilename = "";

        /// <summary>
        /// Size in bytes: the stored size of an attachment read from the base, else the length of
        /// its content.
        /// </summary>
        public long Size
        {
            get { return _Size ?? (Content == null ? 0 : Content.LongLength); }
            set { _Size = value; }
        }
        private long? _Size;
    }
}
