/*
 * Holds loaded reader objects in a collection that keeps their order and indexes them by number,
 * and specialises it for sellers. The base constructor asks the subclass for each item's number
 * through ReturnNoForReader. It keeps only the first item per number, in a dictionary for lookup
 * and in a list that sets enumeration and index order. InfosVendeurs keys sellers by NoVendeur and
 * adds filters by quarantine, store and code, each of which walks that list in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
namespace InfosReaders
{
	public abstract class InfosReaderCollection<T> : System.Collections.Generic.IEnumerable<T>
		where T : IInfosReader, new()
	{
		private List<T> _Sorted_Readers = new List<T>();
		private Dictionary<string, T> _Readers = new Dictionary<string, T>();

		protected abstract string ReturnNoForReader(T Reader);

		internal InfosReaderCollection(IEnumerable<T> readers)
		{
			if (readers != null)
			{
				foreach (T reader in readers)
				{
					// This override runs during base construction, before any subclass constructor
					// body, so it must rely only on the item passed in.
					string No = this.ReturnNoForReader(reader);
					// The first item per number wins: items A("1"), B("1") and C("2") give Count
					// 2, in the order A, C.
					if (!this._Readers.ContainsKey(No))
					{
						this._Readers.Add(No, reader);
						this._Sorted_Readers.Add(reader);
					}
				}
			}
		}
		public T GetByNo(string No)
		{
			if (this._Readers.ContainsKey(No))
				return this._Readers[No];
			// Unknown numbers give default(T), which is null for reference types, while
			// GetByNoSafe gives a new T() instead.
			return default(T);
		}
		public T GetByNoSafe(string No)
		{
			if (this._Readers.ContainsKey(No))
				return this._Readers[No];
			return new T();
		}
		public T[] GetByNos(params string[] Nos)
		{
			System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
			// Unknown numbers are skipped, so the result can be shorter than Nos. The order
			// follows Nos, and a number repeated in Nos appears twice.
			foreach (string No in Nos)
			{
				if (this._Readers.ContainsKey(No))
					list.Add(this._Readers[No]);
			}
			return list.ToArray();
		}
		public int Count
		{
			get { return this._Sorted_Readers.Count; }
		}
		public T this[int index]
		{
			get { return this._Sorted_Readers[index]; }
		}
		public IEnumerator<T> GetEnumerator()
		{
			return this._Sorted_Readers.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this._Sorted_Readers.GetEnumerator();
		}
	}

	public class InfosVendeurs : InfosReaderCollection<InfosVendeur>
	{
		public InfosVendeurs(IEnumerable<InfosVendeur> vendeurs)
			: base(vendeurs)
		{
		}
		public InfosVendeurs()
			: base(new InfosVendeur[] {})
		{
		}
		protected override string ReturnNoForReader(InfosVendeur Reader)
		{
			return Reader.NoVendeur;
		}
		public InfosVendeur[] GetWithoutQuarantaine()
		{
			System.Collections.Generic.List<InfosVendeur> list = new System.Collections.Generic.List<InfosVendeur>();
			foreach (InfosVendeur v in this)
			{
				if (!v.EnQuarantaine)
					list.Add(v);
			}
			return list.ToArray();
		}
		public InfosVendeur[] GetByMagasin(InfosMagasin mag)
		{
			System.Collections.Generic.List<InfosVendeur> list = new System.Collections.Generic.List<InfosVendeur>();
			foreach (InfosVendeur v in this)
			{
				// A null store matches the sellers that have no store. Otherwise sellers match on
				// NoMagasin rather than on the object reference.
				if ((mag == null && v.Magasin == null) ||
					(mag != null && v.Magasin != null && mag.NoMagasin == v.Magasin.NoMagasin))
				{
					list.Add(v);
				}
			}
			return list.ToArray();
		}

		public InfosVendeur[] GetWithAffectedMagasin()
		{
			System.Collections.Generic.List<InfosVendeur> list = new System.Collections.Generic.List<InfosVendeur>();
			foreach (InfosVendeur v in this)
			{
				if (v.Magasin != null)
				{
					list.Add(v);
				}
			}
			return list.ToArray();
		}
		public InfosVendeur[] GetWithoutAffectedMagasin()
		{
			System.Collections.Generic.List<InfosVendeur> list = new System.Collections.Generic.List<InfosVendeur>();
			foreach (InfosVendeur v in this)
			{
				if (v.Magasin == null)
				{
					list.Add(v);
				}
			}
			return list.ToArray();
		}
		/// <summary>
		/// Store sellers come first, then the storeless ones if notAffected is set. With A in store
		/// 1, B in store 2 and C in none, Get(true, store 1) gives A, C and Get(false, null) gives
		/// A, B.
		/// </summary>
		public InfosVendeur[] Get(bool notAffected, InfosMagasin magasin)
		{
			List<InfosVendeur> res = new List<InfosVendeur>();
			if (magasin == null)
			{
				foreach (InfosVendeur v in GetWithAffectedMagasin())
				{
					if (!res.Contains(v))
						res.Add(v);
				}
			}
			else
			{
				foreach (InfosVendeur v in GetByMagasin(magasin))
				{
					if (!res.Contains(v))
						res.Add(v);
				}
			}
			if (notAffected)
			{
				foreach (InfosVendeur v in GetWithoutAffectedMagasin())
				{
					if (!res.Contains(v))
						res.Add(v);
				}
			}
			return res.ToArray();
		}
		public InfosVendeur GetByCodeVendeur(int Code)
		{
			foreach (InfosVendeur v in this)
			{
				// Returns the first match in list order, or null.
				if (v.CodeVendeur == Code)
					return v;
			}
			return null;
		}
		public InfosVendeur GetByCodeEANVendeur(string Code)
		{
			// Only the argument is trimmed; both sides are lowercased before comparing, and the
			// first match in list order is returned.
			string vl = Code.Trim().ToLower();
			foreach (InfosVendeur v in this)
			{
				if (v.CodeEANVendeur.ToLower() == vl)
					return v;
			}
			return null;
		}
	}
}
