/*
 * Treats a file as an array of 15-byte records addressed by index. Get, Add, Next and Previous
 * store the last record touched in dernier_lu and index_dernier_lu. Put writes dernier_lu back at
 * that index and Delete removes the record there, so both rely on an earlier Get or Add. Each
 * operation opens and closes its own FileStream, and failures come back wrapped in a plain
 * Exception that names the operation.
 */
using System;
using System.IO;

namespace GFiles {

    public class GestFile {
        private string _filename;

        public GFRecord dernier_lu;
        public int index_dernier_lu;

        private int current_pos;

        public string Filename {
            get => _filename;
        }

        public int Current_Pos {
            get => current_pos;
        }

        public GestFile ( string filename ) {
            _filename = filename;
            current_pos = 0;
        }

        /// <summary>
        /// Tries GFRecordEan first. Its constructor throws on the short.MinValue marker that
        /// GFRecordCoupleMag writes at offset 13, and any exception hands the same bytes to
        /// GFRecordCoupleMag instead.
        /// </summary>
        protected GFRecord CreateBuffer ( byte[] array ) {
            GFRecord r = null;
            try {
                r = new GFRecordEan( array );
            }
            catch {
                r = new GFRecordCoupleMag( array );
            }
            return r;
        }

        // ********************************************

        public int Records () {
            try {
                FileInfo info = new FileInfo( _filename );
                // Integer division drops a trailing partial record: a 47-byte file counts as 3
                // records.
                return (int) (info.Length / GFRecord.SizeOf);
            } catch ( Exception e ) {
                throw new Exception( string.Format( "Err. Records sur {0} : {1}", _filename, e.Message ), e );
            }
        }

        // ********************************************

        public void Add ( GFRecord record ) {
            FileStream stream = null;

            try {
                stream = new FileStream( _filename, FileMode.Append, FileAccess.Write );
                stream.Write( record.ToArray(), 0, GFRecord.SizeOf );
                stream.Flush();
                // Counted after the flush, so this is the new record's index: appending to a file
                // of 3 records gives 3.
                index_dernier_lu = Records() - 1;
                dernier_lu = record;
            } catch ( Exception e ) {
                throw new Exception( string.Format ( "Err. Add -> File sur {0} : {1}", _filename, e.Message), e);
            }
            finally {
                stream?.Close();
            }
        }

        public void Put () {
            FileStream stream = null;

            try {
                stream = new FileStream( _filename, FileMode.Open );
                // Needs dernier_lu to be set; if it is null the call fails and the error comes
                // back wrapped.
                stream.Seek( (long) index_dernier_lu * GFRecord.SizeOf, SeekOrigin.Begin );
                stream.Write( dernier_lu.ToArray(), 0, GFRecord.SizeOf );
                stream.Flush();
            }
            catch ( Exception e ) {
                throw new Exception( string.Format( "Err. Put : {0}", e.Message ), e );
            } finally {
                stream?.Close();
            }
        }

        public void Get ( int pos ) {
            // This check sits outside the try, so callers get GFRecordNotFoundException itself
            // rather than a wrapped Exception.
            if ( ( pos < 0 ) || ( pos >= Records() ) ) {
                throw new GFRecordNotFoundException( "Record not found" );
            }

            FileStream stream = null;
            try {
                stream = new FileStream( _filename, FileMode.Open );
                stream.Seek( (long) pos * GFRecord.SizeOf, SeekOrigin.Begin );
                byte[] array = new byte[GFRecord.SizeOf];
                stream.Read( array, 0, GFRecord.SizeOf );
                dernier_lu = CreateBuffer( array );
                index_dernier_lu = pos;
            } catch ( Exception e ) {
                throw new Exception( string.Format( "Err. Get : {0}", e.Message ), e );
            }
            finally {
                stream?.Close();
            }
        }

        public void Set () {
            Set( 0 );
        }
        public void Set ( int pos ) {
            current_pos = pos;
        }
        public void Next () {
            // Get runs before the move, so a failed read leaves current_pos unchanged. After
            // Set(), the first Next reads index 0.
            Get( current_pos );
            current_pos++;
        }
        public void Previous () {
            Get( current_pos );
            current_pos--;
        }

        public void Delete () {
            // An index outside the file returns without doing anything.
            if ( ( index_dernier_lu < 0 ) || ( index_dernier_lu >= Records() ) ) {
                return;
            }

            FileStream stream = null;

            try {
                stream = new FileStream( _filename, FileMode.Open );
                // Each pass copies record i+1 over record i, shifting every later record down one
                // slot. Deleting index 1 of 4 moves 2 to 1 and 3 to 2, then the file is cut to 45
                // bytes. dernier_lu and index_dernier_lu are left as they were.
                for ( long i = index_dernier_lu; i < Records(); i++ ) {
                    stream.Seek( ( i + 1 ) * GFRecord.SizeOf, SeekOrigin.Begin );
                    byte[] array = new byte[GFRecord.SizeOf];
                    stream.Read( array, 0, GFRecord.SizeOf );

                    stream.Seek( ( i ) * GFRecord.SizeOf, SeekOrigin.Begin );
                    stream.Write( array, 0, GFRecord.SizeOf );
                }
                stream.SetLength( ( Records() - 1 ) * GFRecord.SizeOf );
            } catch ( Exception e ) {
                throw new Exception( string.Format( "Err. Delete : {0}", e.Message ), e );
            }
            finally {
                stream?.Close();
            }
        }

        public void Truncate ( int pos ) {
            FileStream stream = null;

            try {
                stream = new FileStream( _filename, FileMode.Open );
                // Keeps the first pos records; pos 0 empties the file.
                stream.SetLength( pos * GFRecord.SizeOf );
            } catch ( Exception e ) {
                throw new Exception( string.Format ( "Err. Truncate : {0}", e.Message ), e );
            }
            finally {
                stream?.Close();
            }
        }
    }

    public class GFRecordNotFoundException : Exception {
        public GFRecordNotFoundException ( string Message ) : base( Message ) { }
    }
}
