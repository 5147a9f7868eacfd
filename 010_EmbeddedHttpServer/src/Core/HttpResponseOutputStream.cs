/*
 * A write-only stream for a response body of unknown length. Before any body byte it asks the
 * HttpResponse to send its headers, then writes each buffer as one chunk when chunked, or raw
 * otherwise. Disposing it ends the body and writes the closing zero chunk when chunked; the
 * headers still go out for an empty body. After disposal, writes throw and Flush does nothing.
 */
namespace EmbeddedHttpServer.Core
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Flux d'écriture du corps d'une réponse dont la longueur n'est pas connue d'avance : l'en-tête de la réponse
    /// part à la première écriture (ou à la fermeture), puis les données partent par morceaux (chunked) ; en HTTP/1.0
    /// elles partent telles quelles et la connexion est fermée ensuite.
    /// </summary>
    internal class HttpResponseOutputStream : Stream
    {
        private readonly HttpResponse _Response;
        private readonly Stream _Output;
        private readonly bool _Chunked;
        private bool _Closed;

        public HttpResponseOutputStream(HttpResponse response, Stream output, bool chunked)
        {
            _Response = response;
            _Output = output;
            _Chunked = chunked;
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => !_Closed;

        public override long Length => throw new NotSupportedException();

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_Closed)
            {
                throw new ObjectDisposedException(nameof(HttpResponseOutputStream));
            }
            // Skipped because an empty chunk would be read as the end of the body.
            if (count == 0)
            {
                return;
            }
            _Response.SendHeaders();
            if (_Chunked)
            {
                // Each chunk is its size in hex, CRLF, the data, then CRLF: 300 bytes go out as
                // "12C\r\n", the bytes, then "\r\n".
                byte[] size = Encoding.ASCII.GetBytes(count.ToString("X") + "\r\n");
                _Output.Write(size, 0, size.Length);
                _Output.Write(buffer, offset, count);
                _Output.Write(HttpResponse.CRLF, 0, 2);
            }
            else
            {
                _Output.Write(buffer, offset, count);
            }
        }

        public override void Flush()
        {
            if (!_Closed)
            {
                _Output.Flush();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Guarded so a second Dispose writes nothing more.
            if (!_Closed)
            {
                _Closed = true;
                // Covers a body that was never written, so the headers still leave.
                _Response.SendHeaders();
                if (_Chunked)
                {
                    // The zero-size chunk and the empty line tell the client the body is complete.
                    byte[] end = Encoding.ASCII.GetBytes("0\r\n\r\n");
                    _Output.Write(end, 0, end.Length);
                }
                _Output.Flush();
            }
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
