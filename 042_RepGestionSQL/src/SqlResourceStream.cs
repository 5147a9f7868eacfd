/*
 * Finds stored files by name and rewrites a stored file's data as numbered rows in ressource_data.
 * __OpenWrite first deletes the file's existing rows, then returns a write-only stream. The stream
 * buffers bytes in memory and inserts a row each time a block fills, numbering rows from 0. The
 * last partial block is inserted when the stream is disposed. Every command runs on the connection
 * passed in, which must stay open until then.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using TemplateObjet;

namespace RepGestionSQL
{
    /// <summary>
    /// Fichier rangé dans la base : its header in ressource (no_ressource, name, mimetype, size,
    /// md5), its data in ressource_data, in blocks numbered by "position" from 0. Opened for
    /// writing, the stream replaces the file's data, one block each BlockSize bytes.
    /// </summary>
    public class SqlResourceStream : Stream
    {
        private readonly ProgressTraitment _Traitment;
        private readonly DbConnection _Connection;
        private readonly long _NoRessource;
        /// <summary>
        /// Bytes waiting to be inserted; it never holds more than _BlockSize bytes, because Write
        /// sends it as soon as it reaches that size.
        /// </summary>
        private readonly MemoryStream _Block = new MemoryStream();
        private readonly int _BlockSize;
        /// <summary>
        /// Position value of the next row: it starts at 0 and rises by one per inserted block.
        /// </summary>
        private int _Position;
        private long _Length;

        private SqlResourceStream(ProgressTraitment Traitment, SqlDirectConnection Connection, long NoRessource, int BlockSize)
        {
            _Traitment = Traitment;
            _Connection = Connection.SqlConnection;
            _NoRessource = NoRessource;
            // A size of zero or less falls back to 256000 bytes per block.
            _BlockSize = BlockSize > 0 ? BlockSize : 256 * 1000;
        }

        /// <summary>
        /// Numéros des fichiers de ce nom, du plus ancien au plus récent
        /// </summary>
        public static long[] SearchByName(ProgressTraitment Traitment, SqlDirectConnection Connection, string Name)
        {
            var found = new List<long>();
            Traitment?.CancelCheck();
            // Rows come back ordered by no_ressource, so the oldest file is first; an unknown name
            // gives an empty array.
            using (DbCommand command = Command(Connection.SqlConnection, "SELECT no_ressource FROM ressource WHERE name = @p0 ORDER BY no_ressource", Name))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    found.Add(reader.GetInt64(0));
            }
            return found.ToArray();
        }

        /// <summary>
        /// Ouvre en écriture les données du fichier NoRessource (its former data is dropped);
        /// they are written by blocks of BlockSize bytes, the last one when the stream is closed.
        /// </summary>
        public static Stream __OpenWrite(ProgressTraitment Traitment, SqlDirectConnection Connection, long NoRessource, int BlockSize)
        {
            Traitment?.CancelCheck();
            // The old rows are deleted at once, before any new byte arrives, so if writing stops
            // early the file keeps only the blocks inserted so far.
            using (DbCommand command = Command(Connection.SqlConnection, "DELETE FROM ressource_data WHERE no_ressource = @p0", NoRessource))
                command.ExecuteNonQuery();
            return new SqlResourceStream(Traitment, Connection, NoRessource, BlockSize);
        }

        private static DbCommand Command(DbConnection Connection, string Sql, params object[] Values)
        {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = Sql;
            // A timeout of 0 lets the command run without a time limit, so a large block is never
            // cut off.
            command.CommandTimeout = 0;
            for (int i = 0; i < Values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                // Values are bound in order as p0, p1, and so on, matching the @p0 and @p1 names
                // in the SQL text; the caller disposes the command.
                parameter.ParameterName = "p" + i;
                parameter.Value = Values[i];
                command.Parameters.Add(parameter);
            }
            return command;
        }

        private void WriteBlock()
        {
            // An empty block is never inserted, so closing right after a full block, or with
            // nothing written, adds no empty row.
            if (_Block.Length == 0)
                return;
            _Traitment?.CancelCheck();
            using (DbCommand command = Command(_Connection, "INSERT INTO ressource_data (no_ressource, \"position\", data) VALUES (@p0, @p1, @p2)", _NoRessource, _Position, _Block.ToArray()))
                command.ExecuteNonQuery();
            _Position++;
            // SetLength(0) also sets the buffer's position back to 0, so the same MemoryStream is
            // reused for the next block.
            _Block.SetLength(0);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                // Copies only what still fits in the current block. With the default 256000 bytes,
                // one Write of 600000 bytes inserts blocks 0 and 1 and leaves 88000 bytes in the
                // buffer for block 2.
                int n = (int)Math.Min(count, _BlockSize - _Block.Length);
                _Block.Write(buffer, offset, n);
                offset += n;
                count -= n;
                _Length += n;
                if (_Block.Length >= _BlockSize)
                    WriteBlock();
            }
        }

        /// <summary>
        /// There is nothing to flush: data reaches the database only when a block fills or when the
        /// stream is disposed.
        /// </summary>
        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Inserts the final partial block; if the stream is never disposed, those bytes
                // never reach the database.
                WriteBlock();
                _Block.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => _Length;

        public override long Position
        {
            // The stream only appends, so its position is always the number of bytes written.
            get { return _Length; }
            set { throw new NotSupportedException(); }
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
