/*
 * Wraps another stream and forwards every read, write, seek, length, position and flush call to it
 * unchanged. Close is overridden with an empty body. Stream.Dispose goes through Close, so closing
 * or disposing the wrapper does nothing and the wrapped stream stays open. A wrapping reader or
 * writer that closes its own stream can therefore be given this wrapper, and the inner stream can
 * be used after that wrapper is gone.
 */
using System.IO;


namespace logger.Chiffrement
{
    class NonClosingStream : Stream
	{
		/// <summary>
		/// The wrapped stream. It is set once in the constructor and owned by the caller, who alone
		/// must close it.
		/// </summary>
		private Stream SourceStream;

        public NonClosingStream(Stream SourceStream)
        {
            this.SourceStream = SourceStream;
        }
		
            public override bool CanRead
            {
                get
                {
                    return SourceStream.CanRead;
                }
            }
            public override bool CanSeek
            {
                get
                {
                    return SourceStream.CanSeek;
                }
            }
            public override bool CanWrite
            {
                get
                {
                    return SourceStream.CanWrite;
                }
            }

            public override void Flush()
            {
                SourceStream.Flush();
            }

            public override long Length
            {
                get
                {
                    return SourceStream.Length;
                }
            }

            public override long Position
            {
                get
                {
                    return SourceStream.Position;
                }
                set
                {
                    SourceStream.Position = value;
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return SourceStream.Read(buffer, offset, count);
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return SourceStream.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                SourceStream.SetLength(value);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                SourceStream.Write(buffer, offset, count);
            }

            /// <summary>
            /// The body is empty on purpose, so that neither Close nor Dispose reaches the wrapped
            /// stream.
            /// </summary>
            public override void Close()
            {
            }
    }
}
