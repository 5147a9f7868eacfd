/*
 * Keeps a serializable list whose items must be of one type, on top of CollectionBase's untyped
 * storage. The typed methods forward to List, and CollectionBase runs the checks below on every
 * change made through List, even when callers treat the collection as a plain IList.
 */
using System;
using System.Collections;

namespace RepCommon
{
	[Serializable]
	public class CollectionClass<TypeCollection> : System.Collections.CollectionBase
	{
		public TypeCollection this[int index]
		{
			get
			{
				return (TypeCollection) (this.List[index]);
			}
			set
			{
				this.List[index] = (object) value;
			}
		}

		/// <summary>
		/// Returns the zero-based slot the value landed in, e.g. 2 when two items were already
		/// stored.
		/// </summary>
		public int Add(TypeCollection value)
		{
			return List.Add(value);
		}

		public int IndexOf(TypeCollection value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, TypeCollection value)
		{
			List.Insert(index,value);
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
		}

		public void Remove(TypeCollection value)
		{
			List.Remove(value);
		}

		public bool Contains(TypeCollection value)
		{
			return List.Contains(value);
		}

		protected override void OnInsert(int index, object value)
		{
			if ( !(value is TypeCollection) )
				throw new ArgumentException(String.Format("Le type {0} n'est pas pris en compte dans le type {1}",value.GetType().ToString(), this.GetType().ToString()));
		}

		protected override void OnRemove(int index, object value)
		{
			if ( !(value is TypeCollection) )
				throw new ArgumentException(String.Format("Le type {0} n'est pas pris en compte dans le type {1}",value.GetType().ToString(), this.GetType().ToString()));
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if ( !(newValue is TypeCollection) )
				throw new ArgumentException(String.Format("Le type {0} n'est pas pris en compte dans le type {1}",newValue.GetType().ToString(), this.GetType().ToString()));
		}

		/// <summary>
		/// A null value fails the is test, so value.GetType() in the message throws
		/// NullReferenceException rather than the ArgumentException.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if ( !(value is TypeCollection) )
				throw new ArgumentException(String.Format("Le type {0} n'est pas pris en compte dans le type {1}",value.GetType().ToString(), this.GetType().ToString()));
		}
	}
}
