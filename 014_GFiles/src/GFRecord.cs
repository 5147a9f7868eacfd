/*
 * Defines fixed 15-byte records that are turned into byte arrays and back. The abstract base fixes
 * the size, gives each subclass's protected ToArray a zeroed buffer, and sends the array given to
 * a constructor straight to FromArray. GFRecordCoupleMag holds two shorts, MagDeb and MagCred, and
 * marks its last two bytes with short.MinValue, which lets a reader tell it apart from an EAN
 * record.
 */
using System;

namespace GFiles {

    public abstract class GFRecord {
        public static readonly int SizeOf = 15;

        public abstract void FromArray ( byte[] array );
        protected abstract void ToArray ( byte[] array );
        public GFRecord () { }
        public GFRecord ( byte[] array ) {
            FromArray( array );
        }
        public byte[] ToArray () {
            byte[] array = new byte[SizeOf];
            // The buffer starts at zero, so any byte a subclass does not write, such as the tail
            // of a short EAN, reads back as zero.
            Array.Clear( array, 0, array.Length );
            ToArray( array );
            return array;
        }

        public abstract bool IsSame ( GFRecord record );
    }


    public class GFRecordCoupleMag : GFRecord {

        private short _MagCred;
        private short _MagDeb;
        public short MagCred {
            get => _MagCred;
            set {
                if ( ( value < 0 ) || ( value > 999 ) ) {
                    throw new Exception( "Magasin invalide!" );
                } else {
                    _MagCred = value;
                }
            }
        }
        public short MagDeb {
            get => _MagDeb;
            set {
                if ( ( value < 0 ) || ( value > 999 ) ) {
                    throw new Exception( "Magasin invalide!" );
                } else {
                    _MagDeb = value;
                }
            }
        }


        public GFRecordCoupleMag () { }
        public GFRecordCoupleMag ( byte[] array ) : base( array ) { }


        public static string FormatMag ( short MagD, short MagC ) {
            // MagD 5 and MagC 42 give "D005C042", which fits the 0 to 999 range the setters
            // enforce.
            return string.Format( "D{0:000}C{1:000}", MagD, MagC );
        }


        /// <summary>
        /// Reads MagDeb from bytes 0-1 and MagCred from bytes 2-3 straight into the fields, so
        /// stored values skip the 0 to 999 check.
        /// </summary>
        public override void FromArray ( byte[] array ) {
            _MagCred = BitConverter.ToInt16( array, 2 );
            _MagDeb = BitConverter.ToInt16( array, 0 );
        }

        protected override void ToArray ( byte[] array ) {
            Array.Copy( BitConverter.GetBytes( _MagDeb ), 0, array, 0, 2 );
            Array.Copy( BitConverter.GetBytes( _MagCred ), 0, array, 2, 2 );
            // Puts short.MinValue in bytes 13-14. GFRecordEan's Qte setter refuses that value, so
            // an attempt to read these bytes as an EAN throws.
            Array.Copy( BitConverter.GetBytes( (short) short.MinValue ), 0, array, GFRecord.SizeOf - 2, 2 );
        }

        public override string ToString () {
            return FormatMag( _MagDeb, _MagCred );
        }

        public override bool IsSame ( GFRecord record ) {
            if ( record is GFRecordCoupleMag && _MagCred == ( (GFRecordCoupleMag) record )._MagCred && _MagDeb == ( (GFRecordCoupleMag) record )._MagDeb ) {
                return true;
            }
            return false;
        }

    }
}
