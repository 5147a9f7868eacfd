// Stand-in for the card payment terminal on the till's serial line. It speaks the Concert
// protocol from the terminal's side, answering from the bytes it receives: ACK to the till's
// ENQ; ACK or NAK to the payment frame after checking its LRC; on the till's EOT it takes the
// line (ENQ), sends its answer frame for the till, amount and currency received, with status 0
// (accepted), and ends with EOT. The line can corrupt frames (Parasites), and a terminal out of
// service answers nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace Port
{
    /// <summary>
    /// Terminal de paiement Concert sur une liaison série. Trames holds the payment frames it
    /// accepted (the text between STX and ETX).
    /// </summary>
    public class TerminalConcert : IPort
    {
        private const byte ENQ = 0x05, ACK = 0x06, NAK = 0x15, STX = 0x02, ETX = 0x03, EOT = 0x04;

        private enum Etat { Repos, Ligne, AttenteEOT, AttenteAckENQ, AttenteAckReponse }

        private readonly BlockingCollection<byte> _Emis = new BlockingCollection<byte>();
        private readonly object _Lock = new object();
        private int _Timeout = -1;
        private Etat _Etat = Etat.Repos;
        private List<byte> _Trame;
        private bool _AttenteLRC;
        private byte[] _Reponse;

        /// <summary>
        /// False: the terminal is off and answers nothing.
        /// </summary>
        public bool EnService = true;

        /// <summary>
        /// Nombre de trames que la ligne altère encore (one bit of one byte flipped), before the
        /// terminal reads them.
        /// </summary>
        public int Parasites;

        public readonly List<string> Trames = new List<string>();

        public bool IsOpen { get; private set; }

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
            _Timeout = Value;
        }

        public byte ReadByte()
        {
            if (!IsOpen)
                throw new InvalidOperationException("Le port est fermé");
            byte value;
            if (!_Emis.TryTake(out value, _Timeout))
                throw new TimeoutException();
            if (!IsOpen)
                throw new InvalidOperationException("Le port est fermé");
            return value;
        }

        public void Write(byte Value)
        {
            Recoit(Value);
        }

        public void Write(char[] Buffer)
        {
            foreach (char c in Buffer)
                Recoit((byte)c);
        }

        public void Write(byte[] Buffer, int Offset, int Count)
        {
            for (int i = Offset; i < Offset + Count; i++)
                Recoit(Buffer[i]);
        }

        private void Recoit(byte Value)
        {
            if (!IsOpen)
                throw new InvalidOperationException("Le port est fermé");
            if (!EnService)
                return;
            lock (_Lock)
            {
                if (_Trame != null)
                {
                    if (!_AttenteLRC)
                    {
                        _Trame.Add(Value);
                        _AttenteLRC = Value == ETX;
                        return;
                    }
                    RecoitTrame(_Trame, Value);
                    _Trame = null;
                    _AttenteLRC = false;
                    return;
                }
                switch (Value)
                {
                    case ENQ:
                        if (_Etat == Etat.Repos)
                        {
                            _Etat = Etat.Ligne;
                            Emet(ACK);
                        }
                        break;
                    case STX:
                        if (_Etat == Etat.Ligne)
                            _Trame = new List<byte> { STX };
                        break;
                    case EOT:
                        if (_Etat == Etat.AttenteEOT)
                        {
                            _Etat = Etat.AttenteAckENQ;
                            Emet(ENQ);
                        }
                        else
                            _Etat = Etat.Repos;
                        break;
                    case ACK:
                        if (_Etat == Etat.AttenteAckENQ)
                        {
                            _Etat = Etat.AttenteAckReponse;
                            Emet(_Reponse);
                        }
                        else if (_Etat == Etat.AttenteAckReponse)
                        {
                            _Etat = Etat.Repos;
                            Emet(EOT);
                        }
                        break;
                    case NAK:
                        if (_Etat == Etat.AttenteAckReponse)
                            Emet(_Reponse);
                        break;
                }
            }
        }

        /// <summary>
        /// Trame du TPV, STX to ETX, and its LRC: the XOR of the bytes after STX up to ETX.
        /// </summary>
        private void RecoitTrame(List<byte> Trame, byte LRC)
        {
            if (Parasites > 0)
            {
                Parasites--;
                Trame[1] ^= 0x01;
            }
            if (Lrc(Trame) != LRC)
            {
                Emet(NAK);
                return;
            }
            // Till (2), amount in hundredths (8), answer wanted, mode, type, currency (3), private
            // data (10).
            string requete = Encoding.ASCII.GetString(Trame.ToArray(), 1, Trame.Count - 2);
            Trames.Add(requete);
            string reponse = requete.Substring(0, 2) + "0" + requete.Substring(2, 8) + requete.Substring(11, 1) + requete.Substring(13, 3) + "          ";
            List<byte> trame = new List<byte> { STX };
            trame.AddRange(Encoding.ASCII.GetBytes(reponse));
            trame.Add(ETX);
            trame.Add(Lrc(trame));
            _Reponse = trame.ToArray();
            _Etat = Etat.AttenteEOT;
            Emet(ACK);
        }

        private static byte Lrc(List<byte> Trame)
        {
            byte lrc = 0;
            for (int i = 1; i < Trame.Count && Trame[i - 1] != ETX; i++)
                lrc ^= Trame[i];
            return lrc;
        }

        private void Emet(params byte[] Octets)
        {
            foreach (byte b in Octets)
                _Emis.Add(b);
        }
    }
}
