/*
 * Holds a code of up to 13 characters and a signed quantity, and packs them into a 15-byte record:
 * the code goes in bytes 0-12 and the quantity in bytes 13-14. Static helpers pad a code to 13
 * characters and compute or check its EAN-13 check digit. GetFormattedEan feeds both ComputeEanKey
 * and CheckKey, so digit positions always count from the padded 13-character string.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace GFiles {

    public class GFRecordEan : GFRecord {
        public const int EanType = 13;

        private string _Ean = "";
        private short _Qte;

        public static bool IsNumeric ( string Ean ) {
            Regex regEx = new Regex( "^([0-9]+)$" );
            return regEx.IsMatch( Ean );
        }    // fin IsNumeric

        public static bool CheckKey ( string Ean ) {
            string tmp = GetFormattedEan( Ean );
            // Compares the computed key with the 13th character of the padded code.
            return ComputeEanKey( Ean ) == Convert.ToByte( tmp[12].ToString() );
        } // fin CheckKey

        /// <summary>
        /// Adds the first 12 digits with weights 1,3,1,3 and so on, takes 10 minus the sum mod 10,
        /// and turns 10 into 0. For "4006381333931": 4+0+3+1+3+9=20, (0+6+8+3+3+3)*3=69, total 89,
        /// 10-9=1. The largest possible sum, 216, still fits in a byte.
        /// </summary>
        public static byte ComputeEanKey ( string CodeEan13 ) {
            string tmp = GetFormattedEan( CodeEan13 );
            byte iKey = 0;

            for ( int i = 0; i < 12; i += 2 ) {
                iKey += Convert.ToByte( tmp[i].ToString() );
            }

            for ( int i = 1; i < 12; i += 2 ) {
                iKey += (byte) ( Convert.ToByte( tmp[i].ToString() ) * 3 );
            }

            iKey = (byte) Math.Abs( 10 - ( iKey % 10 ) );
            if ( iKey == 10 ) { iKey = 0; }
            return iKey;
        }    // fin ComputeEanKey

        public static string GetFormattedEan ( string unformat_ean ) {
            string tmp;

            if ( IsNumeric( unformat_ean ) ) {
                // Numeric codes are right-aligned and zero-padded, so "12345" becomes
                // "0000000012345". Other codes get trailing spaces.
                tmp = String.Format( "{0,13}", unformat_ean ).Replace( " ", "0" );
            } else {
                tmp = String.Format( "{0,-13}", unformat_ean );
            }

            return tmp;
        }    // fin GetFormattedEan

        public bool IsEan13 { get => IsNumeric( _Ean ); }
        public string EanFormatted { get => GetFormattedEan( _Ean ); }
        
        public GFRecordEan() { }
        public GFRecordEan ( byte[] array ) : base( array ) { }

        public string Ean {
            get => _Ean;
            set {
                string tmp = value.ToUpper();
                // Uppercases the code and allows at most 13 characters, the width of bytes 0-12.
                if ( ( tmp.Length < 0 ) || ( tmp.Length > GFRecordEan.EanType ) ) {
                    throw new Exception( "Code EAN invalide" );
                } else {
                    _Ean = tmp;
                }
            }
        }
        
        public short Qte {
            get => _Qte;
            set {
                // short.MinValue is refused because GFRecordCoupleMag stores it at this same
                // offset as its marker.
                if ( value == short.MinValue ) {
                    throw new Exception( "Quantité invalide!" );
                } else {
                    _Qte = value;
                }
            }
        }

        public override void FromArray ( byte[] array ) {
            // Goes through the Qte setter, so bytes carrying the GFRecordCoupleMag marker throw
            // here before any code is read.
            Qte = BitConverter.ToInt16( array, GFRecord.SizeOf - 2 );

            int lfc;
            // The code ends at the first zero byte in bytes 0 to 12, or takes all 13 bytes if none
            // is zero.
            for ( lfc = 0; lfc < array.Length - 2; lfc++ ) {
                if ( array[lfc] == 0 ) {
                    break;
                }
            }
            Ean = Encoding.ASCII.GetString( array, 0, lfc );
        }
        
        protected override void ToArray ( byte[] TByte ) {
            byte[] data = Encoding.ASCII.GetBytes( _Ean );
            Array.Copy( data, 0, TByte, 0, data.Length );
            Array.Copy( BitConverter.GetBytes( Qte ), 0, TByte, GFRecord.SizeOf - 2, 2 );
        }

        public override string ToString () {
            return String.Format( "{0}Q{1}", EanFormatted, _Qte );
        }        // fin ToString

        public override bool IsSame ( GFRecord record ) {
            // Only the codes are compared; the quantity is ignored.
            if ( record is GFRecordEan && _Ean == ( (GFRecordEan) record )._Ean ) {
                return true;
            }
            return false;
        }

    }
}
