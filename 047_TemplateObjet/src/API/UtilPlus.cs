/*
 * Byte-level helpers for a serial protocol whose frames end with byte 13. AddCheckSum appends a
 * two-byte sum and that terminator, ReadTo reads a frame up to the terminator, and CheckSum or
 * CheckSum8 check the trailing check bytes. The remaining helpers convert hex text and ASCII
 * payloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

using System.Text;

namespace TemplateObjet.API
{
	public class UtilPlus
	{
		public static string ToHexa2(byte hex) // 74 -> 74
		{
			string val = "";
			// Takes the low nibble and then the high one, putting each in front. Since '7' + 10 is
			// 'A', 0x4A gives "4A".
			for (int i = 0; i < 2; i++)
			{
				byte chifHexa = (byte)(hex & 0xF);
				if ((chifHexa >= 0) && (chifHexa <= 9))
					val = ((char)('0' + chifHexa)).ToString() + val;
				else
					val = ((char)('7' + chifHexa)).ToString() + val;
				hex >>= 4;
			}
			return val;
		}

		public static int ToStringHexa(string Hex)
		{
			int val = 0;
			Hex = Hex.ToUpper();
			// Each digit shifts the total left four bits, so "1F" gives 31. Any non-hex character
			// makes the whole result 0.
			for (int i = 0; i < Hex.Length; i++)
			{
				val <<= 4;
				switch (Hex[i])
				{
					case '0':
						break;
					case '1':
						val += 1;
						break;
					case '2':
						val += 2;
						break;
					case '3':
						val += 3;
						break;
					case '4':
						val += 4;
						break;
					case '5':
						val += 5;
						break;
					case '6':
						val += 6;
						break;
					case '7':
						val += 7;
						break;
					case '8':
						val += 8;
						break;
					case '9':
						val += 9;
						break;
					case 'A':
						val += 10;
						break;
					case 'B':
						val += 11;
						break;
					case 'C':
						val += 12;
						break;
					case 'D':
						val += 13;
						break;
					case 'E':
						val += 14;
						break;
					case 'F':
						val += 15;
						break;
					default:
						return 0;
				}
			}
			return val;
		}


		public static bool CheckSum(List<byte> Info)
		{
			uint val = 0;
			byte b1, b2;
			for (int i = 0; i < Info.Count - 2; i++)
			{
				val += Info[i];
			}
			b1 = (byte)(val & 0xFF);
			b2 = (byte)((val >> 8) & 0xFF);
			// A checksum byte equal to 13 is raised to 14 so it can't be mistaken for the frame
			// terminator; AddCheckSum does the same.
			if (b1 == 13) b1++;
			if (b2 == 13) b2++;
			return ((b1 == Info[Info.Count - 2]) && (b2 == Info[Info.Count - 1]));
		}

		public static void AddCheckSum(List<byte> Info)
		{
			uint val = 0;
			byte b1, b2;
			for (int i = 0; i < Info.Count; i++)
			{
				val += Info[i];
			}
			b1 = (byte)(val & 0xFF);
			b2 = (byte)((val >> 8) & 0xFF);
			if (b1 == 13) b1++;
			if (b2 == 13) b2++;
			// For example, the payload 0x41 0x42 sums to 0x83, so 0x83, 0x00 and 13 are appended.
			Info.Add(b1); Info.Add(b2);
			Info.Add(13);
		}

		public static bool CheckSum8(List<byte> Info)
		{
			if (Info.Count <= 2) return false;
			int val = 0;
			for (int i = 0; i < Info.Count - 2; i++)
			{
				val += Info[i];
			}
			string value = ToHexa2((byte)(val & 0xFF));
			// Here the last two bytes are the low byte of the sum written as two uppercase ASCII
			// hex digits by ToHexa2.
			return ((value[0] == Info[Info.Count - 2]) && (value[1] == Info[Info.Count - 1]));
		}

		public static byte CheckSum8(string Chaine)
		{
			int val = 0;
			for (int i = 0; i < Chaine.Length; i++)
			{
				val += Chaine[i];
			}
			return (byte)(val & 0xFF);
		}

		public static List<byte> ReadTo(SerialPort Port, int Char)
		{
			List<byte> str = new List<byte>();
			byte _read = 0;
			do
			{
				// Blocks on the port until the terminator arrives; the terminator is not kept in
				// the result.
				_read = (byte)Port.ReadByte();
				if (_read != Char)
					str.Add(_read);
			}
			while (_read != Char);
			return str;
		}

		public static string ConvertChaine(List<byte> ListeB)
		{

			if (ListeB.Count < 3) return "";
			// Changes the caller's list: it drops the first byte and the last two, then decodes
			// ASCII up to the first NUL.
			ListeB.RemoveAt(0);
			ListeB.RemoveRange(ListeB.Count - 2, 2);
			ASCIIEncoding x = new ASCIIEncoding();
			string etiq = "";

			foreach (char c in x.GetChars(ListeB.ToArray()))
			{
				if ((byte)c == 0) break;
				etiq += c.ToString();
			}
			return etiq;
		}

		public static string ConvertChaineCommande(List<byte> ListeB)
		{
			ASCIIEncoding x = new ASCIIEncoding();
			string chaine = "";

			foreach (char c in x.GetChars(ListeB.ToArray()))
			{
				if ((byte)c == 0) break;
				chaine += c.ToString();
			}
			return chaine;
		}

		static public string PatchExe()
		{
			// Uses the command line's leading quoted path, so the executable path must be quoted.
			int indname = System.Environment.CommandLine.IndexOf('"', 1);
			FileInfo nameExe = new FileInfo(System.Environment.CommandLine.Substring(1, indname - 1));
			return nameExe.DirectoryName;
		}

	}
}
