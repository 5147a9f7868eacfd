// Stand-in for the thermal label printer (Eltron EPL / Zebra ZPL) at the end of the label
// printing's port: it keeps every byte it is sent, and can be set off line, when writing to it
// fails as a disconnected port does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Port
{
    /// <summary>
    /// Imprimante d'étiquettes sur un port : Recu holds what was written while the port was open,
    /// Texte the same read in code page 850.
    /// </summary>
    public class ImprimanteEltron : IPort
    {
        private readonly List<byte> _Recu = new List<byte>();

        /// <summary>
        /// False: the printer is off line and each write fails.
        /// </summary>
        public bool EnLigne = true;

        public bool IsOpen { get; private set; }

        public byte[] Recu
        {
            get { lock (_Recu) return _Recu.ToArray(); }
        }

        public string Texte
        {
            get { return Encoding.GetEncoding(850).GetString(Recu); }
        }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Timeout(int Value)
        {
        }

        /// <summary>
        /// The printer sends nothing back.
        /// </summary>
        public byte ReadByte()
        {
            throw new TimeoutException();
        }

        public void Write(byte Value)
        {
            Write(new byte[] { Value }, 0, 1);
        }

        public void Write(char[] Buffer)
        {
            byte[] bytes = new byte[Buffer.Length];
            for (int i = 0; i < Buffer.Length; i++)
                bytes[i] = (byte)Buffer[i];
            Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] Buffer, int Offset, int Count)
        {
            if (!IsOpen)
                throw new InvalidOperationException("Le port est fermé");
            if (!EnLigne)
                throw new IOException("L'imprimante ne répond pas");
            lock (_Recu)
            {
                for (int i = Offset; i < Offset + Count; i++)
                    _Recu.Add(Buffer[i]);
            }
        }
    }
}
