namespace RepGestionBase.Utilitaire.IMessage
{
    public partial class MetierMsgAttachement
    {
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
