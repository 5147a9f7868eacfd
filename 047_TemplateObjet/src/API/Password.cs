/*
 * Builds a random password of the given length. Each character comes from a 60-character alphabet
 * (letters without 'l' and 'I', plus digits), chosen by a cryptographic random 32-bit value taken
 * modulo the alphabet size.
 */
using System;
using System.Security.Cryptography;

namespace TemplateObjet.API
{
	public class Password
	{

		public static string CreateRandomPassword(int passwordLength)
		{
			string _allowedChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ0123456789";
			char[] chars = new char[passwordLength];

			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				byte[] buffer = new byte[4];
				for (int i = 0; i < passwordLength; i++)
				{
					rng.GetBytes(buffer);
					uint value = BitConverter.ToUInt32(buffer, 0);
					chars[i] = _allowedChars[(int)(value % (uint)_allowedChars.Length)];
				}
			}

			return new string(chars);
		}
	}
}
