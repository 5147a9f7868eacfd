/*
 * Computes and checks the mod-10 check digit of EAN-style codes, encodes a zero-padded 13-digit
 * code as a 16-character ASCII string, and converts a 14-digit GTIN plus serial number to and from
 * a 12-byte, 96-bit EPC layout. CalCulKey is the shared core: VerificationKey, CalculEan and
 * DecodeEPCRFIDCode all call it, and Numeric screens its input. Hex text reaches the decoder
 * through RFIDStringToBytes via GetEPCtoGTIN, while CleRLMC is a separate modulo-97 key.
 */
namespace TemplateObjet.API
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class Ean13
    {
        /// <summary>
        /// Controle la validité d'un EAN13 ou EAN8
        /// </summary>
        /// <param name="Ean">EAN 13 ou 8</param>
        /// <returns>si EAN valide = true </returns>
        public static bool VerificationKey(string Ean)
        {
            // The last character is compared with the key recomputed from the rest, so a
            // non-numeric body (empty key) never matches; an empty string throws on the index.
            Ean = Ean.Trim();
            return (Ean[Ean.Length - 1].ToString() == CalCulKey(Ean.Substring(0, Ean.Length - 1)));
        }

        /// <summary>
        /// Calcul la clé d'un code Ean13
        /// </summary>
        /// <param name="EanSansKey">Code EAN moins la derniere lettre</param>
        /// <returns>Clé Calculée</returns>
        public static string CalCulKey(string EanSansKey)
        {
            // The added zero adds nothing to either sum; Numeric checks only the caller's text, so
            // an empty or non-digit body yields an empty key.
            EanSansKey = "0" + EanSansKey.Trim();
            if (!Numeric(EanSansKey.Substring(1)))
                return "";
            int Total = 0;

            // Weights alternate from the right, 3 on the last digit and 1 on the one before: "12"
            // gives 1 + 2 × 3 = 7, so the key is 10 − 7 = 3.
            for (int I = EanSansKey.Length - 2; I >= 0; I -= 2)
                Total += Convert.ToInt32(EanSansKey[I].ToString());

            for (int I = EanSansKey.Length - 1; I >= 0; I -= 2)
                Total += Convert.ToInt32(EanSansKey[I].ToString()) * 3;

            // A total divisible by 10 would yield 10, which is folded to 0 so the key stays one
            // digit; adding 48 maps 0–9 to '0'–'9'.
            Total = (10 - (Total % 10));
            if (Total == 10)
                Total = 0;

            return ((char)(Total + 48)).ToString();
        }

        /// <summary>
        /// Gerere un EAN13 à partir d'un chiffre pas valide
        /// </summary>
        /// <param name="EanSansKey">Code EAN moins la derniere lettre</param>
        /// <returns>Code Ean valid</returns>
        public static string CalculEan(string EanSansKey)
        {
            EanSansKey = EanSansKey.Trim();

            // Over 14 characters the input returns unchanged; a non-numeric input gets an empty
            // key and so also comes back unchanged.
            if (EanSansKey.Length > 14)
                return EanSansKey;
            else
                return EanSansKey + CalCulKey(EanSansKey);
        }

        public static bool Numeric(string chaine)
        {
            chaine = chaine.Trim();
            if (chaine.Length == 0)
                return false;

            bool result = true;
            for (int i = 0; i < chaine.Length; i++)
            {
                if (!char.IsNumber(chaine, i))
                    result = false;
            }
            return result;
        }

        /// <summary>
        /// Transforme un EAN en code aimentaire
        /// </summary>
        /// <param name="Ean">Code ean moins la derniere lettre</param>
        /// <returns>Code Alimentaire</returns>
        public static string FormatEan(string Ean)
        {
            #region variables
            // Shorter codes are left-padded with zeros to 13 below, and all 13 digits, including
            // the last, are encoded.
            Ean = Ean.Trim();
            if (Ean.Length > 13)
                return Ean;
            int Base = 0;
            byte[] Result = new byte[16];
            // Indexed [first digit + 1, column]; row 0 and column 0 are unused. Column 1 gives the
            // leading character, columns 2–7 the base ('0' or 'A') added to digits 2–7.
            byte[,] Equiv = new byte[11, 8];
            Equiv[0 + 1, 0 + 1] = (byte)('#');
            Equiv[1 + 1, 0 + 1] = (byte)('$');
            Equiv[2 + 1, 0 + 1] = (byte)('%');
            Equiv[3 + 1, 0 + 1] = (byte)('&');
            Equiv[4 + 1, 0 + 1] = (byte)('\'');
            Equiv[5 + 1, 0 + 1] = (byte)('(');
            Equiv[6 + 1, 0 + 1] = (byte)(')');
            Equiv[7 + 1, 0 + 1] = (byte)('*');
            Equiv[8 + 1, 0 + 1] = (byte)('+');
            Equiv[9 + 1, 0 + 1] = (byte)(',');

            Equiv[0 + 1, 0 + 2] = (byte)('0');
            Equiv[0 + 1, 0 + 3] = (byte)('0');
            Equiv[0 + 1, 0 + 4] = (byte)('0');
            Equiv[0 + 1, 0 + 5] = (byte)('0');
            Equiv[0 + 1, 0 + 6] = (byte)('0');
            Equiv[0 + 1, 0 + 7] = (byte)('0');

            Equiv[1 + 1, 0 + 2] = (byte)('0');
            Equiv[1 + 1, 0 + 3] = (byte)('0');
            Equiv[1 + 1, 0 + 4] = (byte)('A');
            Equiv[1 + 1, 0 + 5] = (byte)('0');
            Equiv[1 + 1, 0 + 6] = (byte)('A');
            Equiv[1 + 1, 0 + 7] = (byte)('A');

            Equiv[2 + 1, 0 + 2] = (byte)('0');
            Equiv[2 + 1, 0 + 3] = (byte)('0');
            Equiv[2 + 1, 0 + 4] = (byte)('A');
            Equiv[2 + 1, 0 + 5] = (byte)('A');
            Equiv[2 + 1, 0 + 6] = (byte)('0');
            Equiv[2 + 1, 0 + 7] = (byte)('A');

            Equiv[3 + 1, 0 + 2] = (byte)('0');
            Equiv[3 + 1, 0 + 3] = (byte)('0');
            Equiv[3 + 1, 0 + 4] = (byte)('A');
            Equiv[3 + 1, 0 + 5] = (byte)('A');
            Equiv[3 + 1, 0 + 6] = (byte)('A');
            Equiv[3 + 1, 0 + 7] = (byte)('0');

            Equiv[4 + 1, 0 + 2] = (byte)('0');
            Equiv[4 + 1, 0 + 3] = (byte)('A');
            Equiv[4 + 1, 0 + 4] = (byte)('0');
            Equiv[4 + 1, 0 + 5] = (byte)('0');
            Equiv[4 + 1, 0 + 6] = (byte)('A');
            Equiv[4 + 1, 0 + 7] = (byte)('A');

            Equiv[5 + 1, 0 + 2] = (byte)('0');
            Equiv[5 + 1, 0 + 3] = (byte)('A');
            Equiv[5 + 1, 0 + 4] = (byte)('A');
            Equiv[5 + 1, 0 + 5] = (byte)('0');
            Equiv[5 + 1, 0 + 6] = (byte)('0');
            Equiv[5 + 1, 0 + 7] = (byte)('A');

            Equiv[6 + 1, 0 + 2] = (byte)('0');
            Equiv[6 + 1, 0 + 3] = (byte)('A');
            Equiv[6 + 1, 0 + 4] = (byte)('A');
            Equiv[6 + 1, 0 + 5] = (byte)('A');
            Equiv[6 + 1, 0 + 6] = (byte)('0');
            Equiv[6 + 1, 0 + 7] = (byte)('0');

            Equiv[7 + 1, 0 + 2] = (byte)('0');
            Equiv[7 + 1, 0 + 3] = (byte)('A');
            Equiv[7 + 1, 0 + 4] = (byte)('0');
            Equiv[7 + 1, 0 + 5] = (byte)('A');
            Equiv[7 + 1, 0 + 6] = (byte)('0');
            Equiv[7 + 1, 0 + 7] = (byte)('A');

            Equiv[8 + 1, 0 + 2] = (byte)('0');
            Equiv[8 + 1, 0 + 3] = (byte)('A');
            Equiv[8 + 1, 0 + 4] = (byte)('0');
            Equiv[8 + 1, 0 + 5] = (byte)('A');
            Equiv[8 + 1, 0 + 6] = (byte)('A');
            Equiv[8 + 1, 0 + 7] = (byte)('0');

            Equiv[9 + 1, 0 + 2] = (byte)('0');
            Equiv[9 + 1, 0 + 3] = (byte)('A');
            Equiv[9 + 1, 0 + 4] = (byte)('A');
            Equiv[9 + 1, 0 + 5] = (byte)('0');
            Equiv[9 + 1, 0 + 6] = (byte)('A');
            Equiv[9 + 1, 0 + 7] = (byte)('0');
            #endregion

            Ean = "0000000000000".Substring(0, 13 - Ean.Length) + Ean;

            // A non-digit first character gives a row outside 1–10 and the table access throws.
            Base = Ean[0] - 48 + 1;

            // Layout: leading character, '!', six digits offset by the row's bases, '-', six
            // digits offset from 'a', closing '!'. E.g. "5" pads to "0000000000005", row 1, giving
            // "#!000000-aaaaaf!".
            Result[0] = Equiv[Base, 1];
            Result[1] = (byte)('!');
            Result[2] = (byte)(Equiv[Base, 2] + (Ean[1] - 48));
            Result[3] = (byte)(Equiv[Base, 3] + (Ean[2] - 48));
            Result[4] = (byte)(Equiv[Base, 4] + (Ean[3] - 48));
            Result[5] = (byte)(Equiv[Base, 5] + (Ean[4] - 48));
            Result[6] = (byte)(Equiv[Base, 6] + (Ean[5] - 48));
            Result[7] = (byte)(Equiv[Base, 7] + (Ean[6] - 48));
            Result[8] = (byte)('-');
            Result[9] = (byte)((byte)'a' + (Ean[7] - 48));
            Result[10] = (byte)((byte)'a' + (Ean[8] - 48));
            Result[11] = (byte)((byte)'a' + (Ean[9] - 48));
            Result[12] = (byte)((byte)'a' + (Ean[10] - 48));
            Result[13] = (byte)((byte)'a' + (Ean[11] - 48));
            Result[14] = (byte)((byte)'a' + (Ean[12] - 48));
            Result[15] = (byte)('!');

            return Encoding.ASCII.GetString(Result);
        }

        ///<summary>
        /// Modification de l'ean peut calculée par une code RFID
        /// </summary>
        public static byte[] GenerateEPCRFIDCode(string gtin, string serialNumber)
        {
            // Digit 0 and digits 7–12 form the second field, digits 1–6 the first; digit 13, the
            // check digit, is not stored and is recomputed on decoding.
            gtin = gtin.PadLeft(14, '0');
            string position1 = gtin.Substring(1, 6);
            //position 2 is 6 numbers from the GTIN starting from number 8 of the GTIN (skipping key no:14)
            string position2 = gtin[0] + gtin.Substring(7, 6);

            string header = "00110000"; //accepted as the SGTIN-96 header
            string filterValue = "001"; //all retail rfid tags need to be set to 1
            string partition = "110"; //3 bits

            // Widths sum to 8 + 3 + 3 + 20 + 24 + 38 = 96 bits; six digits fit in 20 bits (999999
            // < 1048576), seven in 24 (9999999 < 16777216). long.Parse throws on non-digits.
            string position1GTIN = Convert.ToString(long.Parse(position1), 2).PadLeft(20, '0');
            string position2GTIN = Convert.ToString(long.Parse(position2), 2).PadLeft(24, '0');
            string position3SerialNumber = Convert.ToString(long.Parse(serialNumber), 2).PadLeft(38, '0');
            string sgtin = header + filterValue + partition + position1GTIN + position2GTIN + position3SerialNumber;

            List<byte> lst = new List<byte>();
            // The bit string is cut into twelve 8-bit slices, most significant bit first.
            for (int i = 0; i < 12; i++)
            {
                byte b = Convert.ToByte((sgtin.Substring(i * 8, 8)), 2);
                lst.Add(b);
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Transforme un code bar Rfid en code EAN13  
        /// </summary>
        public static string DecodeEPCRFIDCode(byte[] epcRfidCode)
        {
            // Anything but 12 bytes gives an empty string.
            if (epcRfidCode.Length != 12)
                return "";

            string SGTIN = "";
            foreach (byte b in epcRfidCode)
            {
                SGTIN += Convert.ToString(b, 2).PadLeft(8, '0');
            }

            string header = SGTIN.Substring(0, 8);
            string filterValue = SGTIN.Substring(8, 3);
            string partition = SGTIN.Substring(11, 3);
            // Fields are read at the fixed offsets written by GenerateEPCRFIDCode; the 38-bit
            // serial number at the end is not part of the result.
            string position1GTIN = SGTIN.Substring(14, 20);
            string position2GTIN = SGTIN.Substring(34, 24);


            long ePC1 = Convert.ToInt64(position1GTIN, 2);
            long ePC2 = Convert.ToInt64(position2GTIN, 2);

            string p1 = ePC1.ToString().PadLeft(6, '0');
            // ePC2 holds the indicator digit followed by 6 digits. The indicator is moved back
            // in front of the company prefix.
            string p2 = ePC2.ToString().PadLeft(7, '0');
            // Thirteen digits are rebuilt and CalCulKey appends the check digit dropped on
            // encoding, giving a 14-digit GTIN.
            return p2.Substring(0, 1) + p1 + p2.Substring(1) + CalCulKey(p2.Substring(0, 1) + p1 + p2.Substring(1));
        }

        public static byte[] RFIDStringToBytes(string rfid)
        {
            // Two hex characters make one byte, so an odd length returns an empty array, which the
            // decoder turns into an empty string; non-hex characters throw.
            if (rfid.Length % 2 != 0)
                return new byte[0];

            byte[] buffer = new byte[rfid.Length / 2];

            for (int i = 0; i < rfid.Length; i += 2)
            {
                buffer[i / 2] = Convert.ToByte(rfid.Substring(i, 2), 16);
            }

            return buffer;
        }

        public static string GetEPCtoGTIN(string epc)
        {
            // A 24-character hex EPC yields 12 bytes and then a 14-digit GTIN.
            return DecodeEPCRFIDCode(RFIDStringToBytes(epc));
        }

        #region generation et verification code rlmc

        /// <summary>
        /// calcule la clé d'un formulaire pour code RLMC
        /// </summary>
        /// <param name="chaine">chaine ou l'on desire connaitre la clé</param>
        /// <returns>clef</returns>
        public static int CleRLMC(string chaine)
        {
            // Empty input returns 0 and one character returns −1; otherwise the digits are read as
            // a decimal number reduced modulo 97 at each step, so length never overflows: "123"
            // gives 1, 12, then 123 % 97 = 26. A non-digit makes Convert.ToInt32 throw.
            chaine = chaine.Trim();
            if (chaine.Length == 0)
                return 0;
            if (chaine.Length < 2)
                return -1;
            int cle = 0;
            for (int i = 0; i < chaine.Length; i++)
                cle = ((cle * 10) + Convert.ToInt32(chaine[i].ToString())) % 97;

            return cle;
        }

        #endregion
    }
}
