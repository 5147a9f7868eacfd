using System;
using System.IO;
using TemplateObjet;

namespace Port
{
    /// <summary>
    /// Ce qu'un périphérique écrit, gardé en bloc et envoyé à la liaison : by FlushBlock, or as
    /// soon as TailleBlock bytes are waiting. A link error stops the sending: IsErreur becomes
    /// true, and what is written after it is dropped.
    /// </summary>
    public class BlockPort
    {
        public const int TailleBlock = 4096;

        private readonly IPort _Liaison;
        private readonly MemoryStream _Block = new MemoryStream();
        private long _Envoyes;

        public BlockPort(IPort Liaison)
        {
            _Liaison = Liaison;
        }

        public bool IsErreur { get; private set; }

        /// <summary>
        /// Erreur de la liaison, when IsErreur
        /// </summary>
        public Exception Erreur { get; private set; }

        public void Write(byte[] Buffer)
        {
            if (IsErreur)
                return;
            _Block.Write(Buffer, 0, Buffer.Length);
            if (_Block.Length >= TailleBlock)
                Send(null);
        }

        /// <summary>
        /// Envoie le bloc, by pieces of TailleBlock bytes, the traitment being checked for a
        /// cancel before each. Fin marks the last block of the job: what was sent is logged.
        /// </summary>
        public void FlushBlock(ProgressTraitment Traitment, bool Fin)
        {
            Send(Traitment);
            if (Fin && !IsErreur && Traitment != null && Traitment.Logs != null)
                Traitment.Logs.Info("{0} octets envoyés au périphérique", _Envoyes);
        }

        private void Send(ProgressTraitment Traitment)
        {
            byte[] data = _Block.ToArray();
            _Block.SetLength(0);
            if (IsErreur)
                return;
            try
            {
                for (int offset = 0; offset < data.Length; offset += TailleBlock)
                {
                    if (Traitment != null)
                        Traitment.CancelCheck();
                    int count = Math.Min(TailleBlock, data.Length - offset);
                    _Liaison.Write(data, offset, count);
                    _Envoyes += count;
                }
            }
            catch (CancelException)
            {
                throw;
            }
            catch (Exception ex)
            {
                IsErreur = true;
                Erreur = ex;
                if (Traitment != null && Traitment.Logs != null)
                    Traitment.Logs.Warning(ex, "Erreur d'écriture sur le port");
            }
        }
    }
}
