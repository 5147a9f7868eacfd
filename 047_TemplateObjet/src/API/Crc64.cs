/*
 * Turns a number into a check-protected text code and decodes it again. The number's decimal text
 * is hashed with a table-driven 64-bit CRC, and the hash is written as 13 base-32 digits. A
 * two-digit key is appended, taken from Ean13.CleRLMC over the hash's decimal text. CheckCode and
 * GetKey decode the base-32 part and recompute that key, so the key depends only on the hash.
 */
using System;
using System.Text;

namespace TemplateObjet.API
{
	public static class Crc64
	{
		const ulong Poly = 14514072000185962306UL;

		private static readonly ulong[] Table;
		private const string Base32Alphabet = "0123456789abcdefghjkmnprstuvwxyz";

		/// <summary>
		/// Builds the 256-entry table once. Each entry is the byte value shifted right eight times,
		/// with Poly XORed in whenever the bit shifted out is 1.
		/// </summary>
		static Crc64()
		{
			Table = new ulong[256];

			for (ulong i = 0; i < 256; ++i)
			{
				ulong res = i;
				for (int t = 0; t < 8; ++t)
				{
					res = (res & 1) == 1 ? Poly ^ (res >> 1) : (res >> 1);
				}
				Table[i] = res;
			}
		}
		public static ulong Compute(byte[] bytes)
		{
			// The register starts with all bits set and is inverted at the end. Each byte indexes
			// the table with the low 8 bits of register XOR byte.
			ulong crc = ~0UL;

			foreach (var b in bytes)
			{
				crc = Table[(crc ^ b) & 0xff] ^ (crc >> 8);
			}
			return ~crc;
		}

		public static ulong Compute(string text)
		{
			return Compute(Encoding.UTF8.GetBytes(text));
		}

		public static string ToBase32(ulong value)
		{
			// Thirteen digits always suffice because 32^13 = 2^65, which exceeds any ulong. Digits
			// fill from the right, so 0 becomes one '0' that PadLeft widens to thirteen zeros.
			char[] buffer = new char[13];
			int pos = buffer.Length;

			do
			{
				buffer[--pos] = Base32Alphabet[(int)(value % 32)];
				value /= 32;

			} while (value > 0 && pos > 0);

			var result = new string(buffer, pos, buffer.Length - pos);
			return result.PadLeft(13, '0');

		}

		public static ulong FromBase32(string base32)
		{
			if (string.IsNullOrEmpty(base32))
				throw new ArgumentException("La chaîne base32 ne peut pas être vide.", nameof(base32));

			// normaliser en minuscules pour accepter majuscules/minuscules
			base32 = base32.ToLowerInvariant();

			// Accumulates in base 32. The checked arithmetic makes a string worth more than a
			// ulong throw OverflowException instead of wrapping.
			ulong result = 0;

			foreach (char c in base32)
			{
				int index = Base32Alphabet.IndexOf(c);
				if (index < 0)
					throw new ArgumentException($"Caractère invalide '{c}' dans la chaîne base32.", nameof(base32));

				// result = result * 32 + index
				result = checked(result * 32 + (ulong)index);
			}

			return result;
		}

		public static string Code(long no_code)
		{
			var crc = Crc64.Compute(no_code.ToString());
			var _crc = Crc64.ToBase32(crc);
			var key = Ean13.CleRLMC($"{crc}");

			return _crc.ToUpper() + key.ToString("00");
		}
		public static bool CheckCode(string code)
		{
			if (string.IsNullOrEmpty(code) || code.Trim().Length < 3)
				return false;

			code = code.Trim().Replace(" ", "").Replace("-", "");
			// The last two characters are the key and the rest is the base-32 hash. Any decoding
			// failure, including an empty hash part, returns false.
			var key = code.Substring(code.Length - 2, 2);
			var base32 = code.Substring(0, code.Length - 2);
			ulong crc;

			try
			{
				crc = Crc64.FromBase32(base32.ToLowerInvariant());
			}
			catch
			{
				return false;
			}

			var cle = Ean13.CleRLMC($"{crc}");

			if (!int.TryParse(key, out int key2))
				return false;

			return cle == key2;
		}
		public static int? GetKey(string code)
		{
			if (string.IsNullOrEmpty(code) || code.Trim().Length < 3)
				return null;

			code = code.Trim().Replace(" ", "").Replace("-", "");
			var key = code.Substring(code.Length - 2, 2);
			var base32 = code.Substring(0, code.Length - 2);
			ulong crc;

			try
			{
				crc = Crc64.FromBase32(base32.ToLowerInvariant());
			}
			catch
			{
				return null;
			}

			// Returns the key recomputed from the hash, not the two digits written in the code.
			return (int)(Ean13.CleRLMC($"{crc}"));
		}
		public static string FormatCode(string code)
		{
			if (string.IsNullOrWhiteSpace(code))
				return string.Empty;

			// Supprime les espaces/tirets déjà existants
			code = code.Replace(" ", "").Replace("-", "").ToUpper().PadLeft(15, '0');

			// Longueur totale attendue (15 caractères sans espace)
			var result = new System.Collections.Generic.List<string>();

			// Les groupes à appliquer
			int[] chunks = { 4, 4, 4, 1, 2 };
			// The groups 4, 4, 4, 1, 2 cover exactly 15 characters, e.g. ABCDEFGHJKMNP07 becomes
			// "ABCD EFGH JKMN P 07".
			int pos = 0;

			foreach (var chunk in chunks)
			{
				if (pos >= code.Length)
					break;

				int len = Math.Min(chunk, code.Length - pos);
				result.Add(code.Substring(pos, len));
				pos += len;
			}

			return string.Join(" ", result);
		}

	}
}
