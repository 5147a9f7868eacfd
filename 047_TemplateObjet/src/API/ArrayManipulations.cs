using System;

namespace TemplateObjet.API
{
	public static class ArrayManipulations<T>
	{
		/// <summary>
		/// Concats two or more arrays into one array.
		/// </summary>
		/// <param name="arrays">Arrays to concat.</param>
		/// <returns>Concated array.</returns>
		public static T[] Concat(params T[][] arrays)
		{
			// Null inner arrays are skipped, so Concat(null, a) returns a copy of a.
			if (null == arrays || arrays.Length <= 0)
				return new T[0];

			int length = 0;
			foreach (T[] array in arrays)
			{
				if (null == array)
					continue;

				length += array.Length;
			}

			T[] both = new T[length];
			int offset = 0;
			foreach (T[] array in arrays)
			{
				if (null == array || array.Length <= 0)
					continue;

				array.CopyTo(both, offset);
				offset += array.Length;
			}

			return both;
		}
	}
}
