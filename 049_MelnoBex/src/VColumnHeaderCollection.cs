using System;
using System.Collections;
using System.Windows.Forms;
using Win32Types;

namespace MelnoBex
{
	/// <summary>
	///    Encapsulates a collection of <seealso cref="MelnoBex.VColumnHeader"/> objects.
	/// </summary>
	/// <remarks>
    ///    VColumnHeaderCollection object is obtained through the
    ///     <seealso cref="MelnoBex.VListView"/>.Columns property.
	/// </remarks>
	public class VColumnHeaderCollection: ListView.ColumnHeaderCollection {
		/// <summary>
		///		Réference a la listview etendue
		/// </summary>
		public  ListView listview;
		/// <summary>
		///		This event is thrown everytime a ColumnHeader is added to the collection
		/// </summary>
		public event EventHandler ColumnAdded;
		/// <summary>
		///    This event is thrown everytime a ColumnHeader is removed from the collection
		/// </summary>
		public event EventHandler ColumnRemoved;
		/// <summary>
		///    Get the number of columns in the collection (read-only)
		/// </summary>
		public virtual new int Count
		{
			// Count, the indexer and every other member read and write listview.Columns rather
			// than the base collection, so the owner's own column list is the single store and
			// this wrapper keeps no items of its own.
			get { return listview.Columns.Count; }
		}
		/// <summary>
		///    Get the Header handle
		/// </summary>
		public IntPtr Handle = IntPtr.Zero;

		/// <summary>
		///    Initialization Constructor 
		/// </summary>
		/// <param name="owner">
		///    <seealso cref="MelnoBex.VListView"/> classe
		/// </param>
		public VColumnHeaderCollection(ListView owner): base(  owner ) {
			listview = owner;
		}
	
		/// <summary>
		///    Active les icones dans le header, à partir de
		///    <seealso cref="MelnoBex.VListView"/>.HeaderImageList
		/// </summary>
		public virtual void ActiveIcon()
		{
			// Récupère le pointeur du header
			Handle = Win32.SendMessage(listview.Handle, Win32.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero );
					
			// Both checks are needed: HDM_SETIMAGELIST is sent only when an image list is set and
			// LVM_GETHEADER returned a header, which may fail before the list view handle exists.
			// The cast assumes the owner is a VListView and throws otherwise.
			if( ((VListView)listview).HeaderImageList!= null && Handle!= IntPtr.Zero)
			{
				// Attach the imagelist
				Win32.SendMessage( Handle, Win32.HDM_SETIMAGELIST, IntPtr.Zero, ((VListView)listview).HeaderImageList.Handle);
			}
		}

		/// <summary>
		///    Add a new header to the collection
		/// </summary>
		/// <param name="value">
		///    A VColumnHeader object to add 
		/// </param>
		/// <returns>
		///    The index of the added VColumnHeader object
		/// </returns>
		public virtual new int Add( VColumnHeader value)
		{
			// ColumnAdded is raised only after the column is really in the list, so handlers
			// already see the new column in Count and the indexer.
			int i = listview.Columns.Add( value);
			if( ColumnAdded != null) ColumnAdded( this, EventArgs.Empty);
			return i;
		}
		
		/// <summary>
		///    Add a new header to the collection
		/// </summary>
		/// <param name="str">
		///    The Text for the header to add
		/// </param>
		/// <param name="width">
		///    The width of the colonne
		/// </param>
		/// <param name="textAlign">
		///    See <seealso cref="System.Windows.Forms.HorizontalAlignment"/>
		///    <br></br>   (HorizontalAlignment.<seealso cref="System.Windows.Forms.HorizontalAlignment.Left"/>)
		///    <br></br>   (HorizontalAlignment.<seealso cref="System.Windows.Forms.HorizontalAlignment.Center"/>)
		///    <br></br>   (HorizontalAlignment.<seealso cref="System.Windows.Forms.HorizontalAlignment.Right"/>)
		/// </param>
		/// <param name="colAlign">
		///    See <seealso cref="System.Windows.Forms.HorizontalAlignment"/>
		///    <br></br>  (HorizontalAlignment.<seealso cref="System.Windows.Forms.HorizontalAlignment.Left"/>)
		///    <br></br> (HorizontalAlignment.<seealso cref="System.Windows.Forms.HorizontalAlignment.Center"/>)
		///    <br></br>  (HorizontalAlignment.<seealso cref="System.Windows.Forms.HorizontalAlignment.Right"/>)
		/// </param>
		/// <returns>
		///    The header (added).
		/// </returns>
		public virtual VColumnHeader Add(string str, int width, HorizontalAlignment textAlign, HorizontalAlignment colAlign)
		{
			// The four properties are set before the column is added, so ColumnAdded handlers see
			// the final text, width and alignments.
			VColumnHeader ch = new VColumnHeader();
			ch.Text= str;
            ch.Width = width;
            ch.TextAlign = textAlign;
             ch.ColAlign = colAlign;
            this.Add(ch);
            // Returns the last column rather than ch, which relies on Add always appending at the
            // end; the cast in the indexer yields null if that column is not a VColumnHeader.
            return this[Count - 1];
		}

		/// <summary>
		///    Add an array of VColumnHeader objects to the collection
		/// </summary>
		/// <param name="values">
		///    A VColumnHeader object container to add 
		/// </param>
		public virtual new void AddRange( VColumnHeader[] values)
		{
			// Each column goes through Add, so ColumnAdded is raised once per element; a null
			// array throws before any column is added.
			foreach( VColumnHeader ch in values) Add( ch);
		}

		/// <summary>
		///    Get a VColumnHeader in the collection by index
		/// </summary>
		public virtual new VColumnHeader this[int index]
		{
			// Columns that are plain ColumnHeader objects come back as null because of the as
			// cast, not as an exception.
			get { return listview.Columns[index] as VColumnHeader; }
		}

		/// <summary>
		///    Deletes a VColumnHeader in the collection by reference
		/// </summary>
		/// <param name="value">
		///    VColumnHeader object to remove
		/// </param>
		public virtual new void Remove( VColumnHeader value)
		{
			listview.Columns.Remove( value);
			// The sender here is the removed column, not the collection as in ColumnAdded, so
			// handlers can tell which column went away.
			if( ColumnRemoved != null) ColumnRemoved( value, EventArgs.Empty);
		}

		/// <summary>
		///    Deletes a VColumnHeader in the collection by index
		/// </summary>
		/// <param name="index">
		///    lndex of VColumnHeader object to remove
		/// </param>
		public virtual new void RemoveAt( int index)
		{
			// The column is read before removal because after RemoveAt the index points to another
			// column or is out of range.
			VColumnHeader ch = this[index];
			listview.Columns.RemoveAt( index);
			if( ColumnRemoved != null) ColumnRemoved( ch, EventArgs.Empty);
		}

		/// <summary>
		///    Inserts a VColumnHeader object in the collection at the specified index
		///    <p>It uses the listview.Columns.Insert reference</p>
		/// </summary>
		/// <param name="index">
		///    Index of the VColumnHeader within the collection 
		/// </param>
		/// <param name="value">
		///    VColumnHeader object to insert 
		/// </param>
		public virtual new void Insert( int index, VColumnHeader value)
		{
			listview.Columns.Insert( index, value);
			// Same sender as Add; handlers get no index, so they must look up the new column
			// themselves.
			if( ColumnAdded != null) ColumnAdded( this, EventArgs.Empty);
		}

		/// <summary>
		///    Gets the index of VColumnHeader in the collection
		/// </summary>
		/// <param name="value">
		///    VColumnHeader object to get search
		/// </param>
		public virtual new int IndexOf( VColumnHeader value)
		{
			return listview.Columns.IndexOf( value);
		}

		/// <summary>
		///    Checks if a VColumnHeader is in the collection
		///    <p>It uses the listview.Columns.Contains reference</p>
		/// </summary>
		/// <param name="value">
		///    VColumnHeader object to check
		/// </param>
		public virtual new bool Contains( VColumnHeader value)
		{
			return listview.Columns.Contains( value);
		}
		
		/// <summary>
		///    Clears the VColumnHeader collection
		///    <p>It uses the listview.Columns.Clear reference</p>
		/// </summary>
		public virtual new void Clear()
		{
			// No ColumnRemoved event is raised here, so handlers are not told about columns
			// dropped by Clear.
			listview.Columns.Clear();
		}

		/// <summary>
		///    Retrieves a sequential enumerator to walk through the collection
		/// </summary>
		/// <returns>
		///    A IEnumerator object
		/// </returns>
		public virtual new IEnumerator GetEnumerator()
		{
			return listview.Columns.GetEnumerator();
		}

		/// <summary>
		///    Returns whether collection is Read Only or not
		/// </summary>
		public new bool IsReadOnly
		{
			get { return listview.Columns.IsReadOnly; }
		}
	}




}
