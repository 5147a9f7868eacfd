/*
 * Holds data in memory until the first write that would pass the limit, then copies everything
 * into a temporary file and carries on there. Reads, seeks and lengths all go to whichever store
 * is current. The switch happens at most once and never goes back.
 */
using System.IO;

namespace TemplateObjet
{
    /// <summary>
    /// Flux temporaire en mémoire qui passe dans un fichier temporaire (deleted on close) dès qu'il
    /// dépasse sa limite.
    /// </summary>
    public class TmpStream : Stream
    {
        private readonly long _MemoryLimit;
        private Stream _Inner = new MemoryStream();

        private TmpStream(long memoryLimit)
        {
            _MemoryLimit = memoryLimit;
        }

        public static TmpStream CreateWithMb(int mb)
        {
            // 1024L keeps the product in long: 3000 MB gives 3145728000 bytes, which is beyond the
            // int range.
            return new TmpStream(mb * 1024L * 1024L);
        }

        public static TmpStream CreateWith(long bytes)
        {
            return new TmpStream(bytes);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The test is on where this write ends, not on the current length. With a 1 MB limit
            // (1048576 bytes), writing 1000 bytes at position 1048000 ends at 1049000, so the data
            // moves to a file first.
            if (_Inner is MemoryStream && _Inner.Position + count > _MemoryLimit)
            {
                // GetTempFileName creates an empty file, FileMode.Create reopens it, and
                // DeleteOnClose removes it when the stream is disposed.
                var file = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 65536, FileOptions.DeleteOnClose);
                long position = _Inner.Position;
                _Inner.Position = 0;
                _Inner.CopyTo(file);
                // The position is restored so the write lands where it would have landed in
                // memory.
                file.Position = position;
                _Inner.Dispose();
                _Inner = file;
            }
            _Inner.Write(buffer, offset, count);
        }

        public override int Read(byte[] buffer, int offset, int count) => _Inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => _Inner.Seek(offset, origin);
        public override void SetLength(long value) => _Inner.SetLength(value);
        public override void Flush() => _Inner.Flush();
        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => true;
        public override long Length => _Inner.Length;
        public override long Position { get => _Inner.Position; set => _Inner.Position = value; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
