namespace Port
{
    /// <summary>
    /// Liaison avec un périphérique (card terminal, label printer) byte by byte: a serial port, or
    /// whatever stands in for one. ReadByte waits at most the time given to Timeout and then
    /// throws a TimeoutException; on a closed link it throws an InvalidOperationException.
    /// </summary>
    public interface IPort
    {
        void Open();

        void Close();

        bool IsOpen { get; }

        /// <summary>
        /// Délai de lecture, en millisecondes
        /// </summary>
        void Timeout(int Value);

        byte ReadByte();

        void Write(byte Value);

        /// <summary>
        /// Chaque caractère part comme l'octet de même code (0 to 255), without text encoding.
        /// </summary>
        void Write(char[] Buffer);

        void Write(byte[] Buffer, int Offset, int Count);
    }
}
