using System.Text;

namespace Port
{
    /// <summary>
    /// Périphérique de caisse sur une liaison (a label printer, ...). Its link is Liaison, or the
    /// serial port of OptionPort. Between Open and Close, what it writes goes through Port, its
    /// block of bytes; text is sent in code page 850, the printers' own.
    /// </summary>
    public abstract class CodePos
    {
        private static readonly Encoding _Encoding = Encoding.GetEncoding(850);

        /// <summary>
        /// Port série du périphérique, used when no Liaison is given
        /// </summary>
        public TOptionPort OptionPort;

        /// <summary>
        /// Liaison avec le périphérique
        /// </summary>
        public IPort Liaison;

        /// <summary>
        /// True for a device that shows what it is sent (a customer display); false for the
        /// printers.
        /// </summary>
        public bool AttentAfficheur { get; set; } = true;

        /// <summary>
        /// Bloc en cours, from Open on
        /// </summary>
        public BlockPort Port { get; private set; }

        /// <summary>
        /// True when the device has a link: the one given, or the port its setting names.
        /// </summary>
        public bool IsPort()
        {
            if (Liaison == null && OptionPort != null)
                Liaison = OptionPort.CreatePort();
            return Liaison != null;
        }

        public void Open()
        {
            Port = new BlockPort(Liaison);
            Liaison.Open();
        }

        /// <summary>
        /// Ferme la liaison ; what was not flushed is not sent.
        /// </summary>
        public void Close()
        {
            Liaison.Close();
        }

        protected void Write(string Texte)
        {
            Port.Write(_Encoding.GetBytes(Texte));
        }

        protected void Write(byte Value)
        {
            Port.Write(new byte[] { Value });
        }
    }
}
