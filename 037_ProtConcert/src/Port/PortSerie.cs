/*
 * Implements IPort on a System.IO.Ports.SerialPort built from the options' port name, speed,
 * parity, data bits and stop bits. Reads and writes go straight to the port, and the read timeout
 * set through Timeout makes a blocked read fail instead of waiting forever.
 */
using System.IO.Ports;

namespace Port
{
    /// <summary>
    /// Liaison sur un port série de la machine.
    /// </summary>
    public class PortSerie : IPort
    {
        private readonly SerialPort _SerialPort;

        public PortSerie(TOptionPort Option)
        {
            _SerialPort = new SerialPort(Option.NomPort, Option.Vitesse, Option.Parite, Option.BitsDonnees, Option.BitsStop);
        }

        public void Open()
        {
            // SerialPort.Open throws on a port that is already open, so calling Open twice is
            // allowed here.
            if (!_SerialPort.IsOpen)
                _SerialPort.Open();
        }

        public void Close()
        {
            _SerialPort.Close();
        }

        public bool IsOpen
        {
            get { return _SerialPort.IsOpen; }
        }

        public void Timeout(int Value)
        {
            // The value is in milliseconds, and ReadByte throws TimeoutException when nothing
            // arrives within it.
            _SerialPort.ReadTimeout = Value;
        }

        public byte ReadByte()
        {
            return (byte)_SerialPort.ReadByte();
        }

        public void Write(byte Value)
        {
            _SerialPort.Write(new byte[] { Value }, 0, 1);
        }

        public void Write(char[] Buffer)
        {
            byte[] bytes = new byte[Buffer.Length];
            // Each char keeps only its low 8 bits: 'A' (65) is sent as 65, and a char above 255
            // loses its high bits.
            for (int i = 0; i < Buffer.Length; i++)
                bytes[i] = (byte)Buffer[i];
            _SerialPort.Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] Buffer, int Offset, int Count)
        {
            _SerialPort.Write(Buffer, Offset, Count);
        }
    }
}
