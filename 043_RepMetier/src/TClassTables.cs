using System;
using System.Collections;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using logger;

namespace RepMetier
{
	/// <summary>
	/// Description résumée de TClassTables.
	/// </summary>
		public class TClassTables : TClassTable, IEnumerable<TClassTable>
		{
			internal TClassTables (){}

			public TClassTables ( TClassTable Parent, TRefTable RefTable ) : base (Parent, RefTable){}
			public TClassTables ( TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier ) : base ((TClassTables)null, null, RefTable, ContexteCMetier){}
			public TClassTables ( TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier ) : base ((TClassTables)null, Parent, RefTable, Parent == null ? ContexteCMetier : Parent._ContexteCMetier){}

			#region Variables
			private Dictionary<long, TClassTable> _DicClass = new Dictionary<long, TClassTable>();
			private Dictionary<long, TClassTable> _DicNoClass = new Dictionary<long, TClassTable>();

			#endregion

			#region Read & lien
			/// <summary>
			/// Lecture des champs sans provoquer des lectures automatiques lors du parcours des colection d'objets de liaison.
			/// </summary>
			/// <param name="Reader"></param>
			public override void Read( SQLDirectReader Reader, ContexteDeLecture ContexteDeLecture, List<ChampWhere> ChampWheres )
			{
				// Reading is skipped entirely unless the Read flag is set; a write-only collection
				// stays as it is.
				if ( (TypeRW & TypeRW.RWR) != TypeRW.RWR )
					return;
				ContexteDeLecture.InitRead();

				string sXSQL = _CalculSql(ChampWheres, ContexteDeLecture);
				// A separate reader runs this collection's query on the same connection as the
				// caller's reader, so the rows are added under the caller's execution.
				SQLDirectReader MyReader = new SQLDirectReader(
				                               Reader.SQLConnection
				                               , sXSQL );
				// Implementation de chaque TClassTable
				MyReader.DatasTraitment += delegate( SQLDirectReader iReader , SQLReaderResult SqlDataResult )
				{
					ContexteDeLecture.ContexteDeLectureEventArgs args = new ContexteDeLecture.ContexteDeLectureEventArgs( ContexteDeLecture );
					while ( SqlDataResult.DataReader.Read() )
					{
						// Cancellation is checked once per row, so a cancelled read stops between
						// records and keeps the ones already added.
						iReader.CancelCheck();
						// Each row gets a new record that is already in the position list and in
						// the id dictionary before its fields are filled in.
						TClassTable TClass = AddNewClassTable();
						TClass._Implementation( SqlDataResult.DataReader, ContexteDeLecture );
						// The primary key is only known after the fields are filled in, so the key
						// index is updated here rather than inside the add.
						_AddNo( TClass );
						OnEvImplementation( TClass, args );
					}
				};
				MyReader.Execute( Reader );
				// Dependent collections are read only after all rows of this collection exist, so
				// they can attach to them.
				LectureMultiple(Reader, ContexteDeLecture, ChampWheres);
			}
			// Recopie des TClassTable à partir de la liste issue de la lecture
			public override void LienTClassTableFull( TClassTable ClassTableRead )
			{
				// Each record read elsewhere is copied into a new record of this collection; the
				// records already present are kept.
				foreach ( TClassTable iClassTable in ClassTableRead )
				{
					AddNewClassTable().LienTClassTableFull( iClassTable );
				}
			}
		#endregion

			#region Propriétés
			/// <summary>
			/// Objet modifié, nécessitant sa sauvegarde.
			/// </summary>
			public override bool IsModification { get { foreach ( TClassTable TClass in _ClassTables ) if ( TClass.IsModification ) return true; return false; } }
			/// <summary>
			/// Changement de champs (Sans concerner les collection d'objets annexes)
			/// </summary>
			public override bool IsModificationChamps { get { foreach ( TClassTable TClass in _ClassTables ) if ( TClass.IsModificationChamps ) return true; return false; } }

			/// <summary>
			///  Retourne un enregistrement par son index.
			/// </summary>
			/// <param name="Index"></param>
			/// <returns></returns>
			public override TClassTable this[int Index]
			{
				get
				{
					return _ClassTables[Index];
				}

			}
			/// <summary>
			/// Retourne un enregistrement en fonction de son magic number.
			/// </summary>
			/// <param name="MagicNumber"></param>
			/// <returns></returns>
			public override TClassTable this[MagicNumber MagicNumber]
			{
				get
				{
					// An unknown magic number gives null rather than throwing.
					if (_DicClass.ContainsKey(MagicNumber.Magic))
						return _DicClass[MagicNumber.Magic];
					else
						return null;
				}
			}
			#endregion

			#region Méthodes
		#endregion


			/// <summary>
			/// Donne une nouvelle instance de TClassTable mais sans la chaîner.
			/// </summary>
			/// <returns></returns>
			public virtual TClassTable NewClassTable()
			{
				try
				{
				return new TClassTable(this, Parent, _RefTable, _ContexteCMetier );
					
				}
				catch
				{
					// Any failure while building the record is replaced by this logged exception,
					// so the original exception is lost.
					throw new logger.UEG_Exception(16777371);
				}
			}
			/// <summary>
			/// Ajoute un nouvel objet TClassTable après avoir caché une collection d'autres objet TClassTable.
			/// </summary>
			/// <param name="Champs"></param>
			/// <returns></returns>
			/// 
			public delegate void AddNew(TClassTable ClassTable, params object[] Champs );
			public virtual TClassTable AddNewClassTable(params object[] Champs)
			{
				TClassTable ClassTable = NewClassTable();
				// The record is indexed and listed before the table fills in the supplied fields,
				// so it is already findable while those fields are applied.
				Add( ClassTable );
				_RefTable.AddNewClassTable( ClassTable, Champs );
				return ClassTable;
			}
			/// <summary>
			/// Ajoute un nouvel objet TClassTable.
			/// </summary>
			/// <returns></returns>
			public virtual TClassTable AddNewClassTable()
			{
				TClassTable ClassTable = NewClassTable();
				Add( ClassTable );
				return ClassTable;
			}
			/// <summary>
			/// Ajoute un nouvel objet TClassTable.
			/// </summary>
			/// <returns></returns>
			public virtual TClassTable AddNewClassTable(out MagicNumber MagicNumber)
			{
				TClassTable ClassTable = NewClassTable();
				Add(ClassTable);
				MagicNumber = ClassTable.MagicNumber;
				return ClassTable;
			}


			#region Methods

			/// <summary>
			/// Récupère l'enregistrement correspondant au champs/donnée.
			/// </summary>
			/// <param name="Champ"></param>
			/// <param name="Donnee"></param>
			/// <returns></returns>
			public override void SetLecture(string Champ, object Donnee)
			{
				// A field unknown to this table is ignored, and then neither the collection nor
				// its records change.
				if (_Comportement.IsChampExist(Champ))
				{
					base.SetLecture(Champ, Donnee);
					foreach (TClassTable TClass in _ClassTables)
						TClass.SetLecture(Champ, Donnee);
				}
			}
			public override void SetLecture(string[] Champs, object[] Donnees)
			{
				base.SetLecture(Champs, Donnees);
				foreach (TClassTable TClass in _ClassTables)
				{
					// The index pairs each field name with its value by position, so both arrays
					// must have the same order, and Donnees must be at least as long as Champs.
					int i = 0;
					foreach (string Champ in Champs)
					{
						if (_Comportement.IsChampExist(Champ))
							TClass._TableDonnee[Champ].Lecture = Donnees[i];
						i++;
					}
				}
			}
			/// <summary>
			/// On a manipulé avec une instance, additionner avec celle du magasin.
			/// </summary>
			public override void SetLectureAll()
			{
				foreach (TClassTable iClass in _ClassTables)
				{
					foreach (Lecteur.ChampDonnee ChampDonnee in iClass._TableDonnee.Values)
						ChampDonnee.SetLecture();
					iClass._SetExisteBase();
				}
			}

			public override void SetLectureAllCascade(HashSet<TClassTable> HClass)
			{
				// The set guards against cycles and repeats: a collection already visited is not
				// walked again.
				if (HClass.Contains(this) == false)
					HClass.Add(this);
				else
					return;
				foreach (TClassTable iClass in _ClassTables)
				{
					iClass.SetLectureAllCascade(HClass);
				}
			}
			public override void SetTableRead(string Nom, TClassTable TClass)
			{
			}
			/// <summary>
			/// Retourne un enregistrement en fonction de son no.
			/// </summary>
			/// <param name="Index"></param>
			/// <returns></returns>
			public override TClassTable GetNo ( Int64 Index)
			{
				if (_DicNoClass.ContainsKey(Index))
					return _DicNoClass[Index];
				else
					return null;
			}
			public override TClassTable GetNo ( string Index)
			{
				// Convert.ToInt64 throws on text that is not a number; a null string becomes 0.
				Int64 _Index = Convert.ToInt64(Index);
				if (_DicNoClass.ContainsKey(_Index))
					return _DicNoClass[_Index];
				else
					return null;
			}

			/// <summary>
			/// Marque l'enregistrement pour effacement dans la base de donnée en cours d'édition.
			/// </summary>
			public override void Delete()
			{
				Delete(false);
			}
			/// <summary>
			/// Marque les enregistrements encore utilisé pour effacement dans la base de donnée en cours d'édition
			/// et efface les autres des instances.
			/// </summary>
			public override void Delete(bool Inexistant)
			{
				// Records never saved are taken out of the collection outright, since there is
				// nothing in the database to delete. Saved records are marked for deletion unless
				// Inexistant is true, and then they stay as they are.
				List<TClassTable> List = new List<TClassTable>();
				foreach (TClassTable TClass in this)
				{
					if (!TClass._TableDonnee._ExistBase)
						List.Add(TClass);
					else if (!Inexistant)
						TClass.Delete();
				}
				// Removal is deferred to this point because the collection cannot change while it
				// is being enumerated.
				RemoveRange(List);
			}
			public void RemouveInutile()
			{
				List<TClassTable> List = new List<TClassTable>();
				foreach (TClassTable TClass in this)
				{
					// Only records that are both unsaved and flagged for deletion are dropped;
					// saved records marked for deletion stay so the delete can be written.
					if (!TClass._TableDonnee._ExistBase)
						if (TClass.A_Supprimer)
							List.Add(TClass);
				}
				RemoveRange(List);
			}
			/// <summary>
			/// Annule l'effacement pour chaque enregistrement de la liste.
			/// </summary>
			public override void Restore()
			{
				foreach (TClassTable TClass in this)
				{
					TClass.Restore();
				}
			}

			/// <summary>
			/// Marque l'enregistrement (par MagicNumber) pour effacement dans la base de donnée en cours d'édition.
			/// </summary>
			/// <param name="MagicNumber"></param>
			public override void Delete(MagicNumber MagicNumber)
			{
				if (_DicClass.ContainsKey(MagicNumber.Magic))
				{
					TClassTable TClass = _DicClass[MagicNumber.Magic];
					// An unsaved record is removed at once; a saved record is only flagged so that
					// its delete can be written.
					if (!TClass._TableDonnee._ExistBase)
						Remove(TClass);
					else
						TClass.Delete();
				}
			}
			/// <summary>
			/// Annule l'effacement pour l'enregistrement par MagicNumber.
			/// </summary>
			/// <param name="MagicNumber"></param>
			public override void Restore(MagicNumber MagicNumber)
			{
				if (_DicClass.ContainsKey(MagicNumber.Magic))
					_DicClass[MagicNumber.Magic].Restore();
			}



			/// <summary>
			/// Clone les enregistrements afin de faire une nouvelle écriture.
			/// </summary>
			public override void CloneNew()
			{
				if (_RefTable.TypeInsWrite != RepMetier.TypeInsWrite.Lien)
					SetLecture(_Comportement.NomNo_Interne, null);
				this._TableDonnee._ExistBase = false;
				if ((_RefTable.TypeRW & TypeRW.RWW) == TypeRW.RWW)
					_DicNoClass.Clear();
				foreach (TClassTable OrigCTable in _ClassTables)
				{
					// Each record is taken out of the id dictionary before it is cloned and put
					// back after, because CloneNew may give it a new magic number.
					_DicClass.Remove(OrigCTable.MagicNumber.Magic);
					OrigCTable.CloneNew();
					_DicClass.Add(OrigCTable.MagicNumber.Magic, OrigCTable);
				}
			}
			/// <summary>
			/// Annule les marquages pour appliquer la base original lors d'une sauvegarde sur les instance existantes.
			/// </summary>
			public override void AnnuleExist()
			{
				foreach (TClassTable iTClass in this)
				{
					iTClass.AnnuleExist();
				}
			}



			#endregion

			#region interrogation
			/// <summary>
			/// Indique si c'est une création.
			/// </summary>
			public override bool IsCreation { get { foreach (TClassTable TClass in this) if (TClass.IsCreation) return true; return false; } }
			/// <summary>
			/// Indique s'il y a un numéro d'index récupéré.
			/// </summary>
			public override bool IsPrimaryKey
			{
				get
				{
					foreach (TClassTable TClass in this)
						if (TClass.IsRefExist(_Comportement.NomNo_Interne))
							return true;
					return false;
				}
			}
			public override Int64? PrimaryKey
			{
				get
				{
					foreach (TClassTable TClass in this)
						if (TClass.IsPrimaryKey)
							return (Int64?)TClass[_Comportement.NomNo_Interne];
					return null;
				}
			}
			public override List<long> PrimaryKeys
			{
				get
				{
					List<long> PrimaryKeys = new List<long>();
					foreach (TClassTable TClass in this)
						if (TClass.IsPrimaryKey)
							PrimaryKeys.Add((long)TClass[_Comportement.NomNo_Interne]);
					return PrimaryKeys;
				}
			}
			#endregion

			#region Protected
			/// <summary>
			/// Si une clef primaire existe, l'affecte à la liste de dictionnaire.
			/// </summary>
			/// <param name="ClassTable"></param>
			internal void _AddNo( TClassTable ClassTable )
			{
				// A record with no primary key yet is left out of the key index. If the key is a
				// duplicate, the first record keeps the slot.
				object TestNo = ClassTable.GetValue( ClassTable._Comportement._NomNo_Interne );
				if ( TestNo != null )
				{
					// The unboxing cast requires the stored value to be a boxed Int64; any other
					// numeric type throws InvalidCastException.
					Int64 No = ( Int64 )TestNo;
					if ( !_DicNoClass.ContainsKey( No ) )
					{
						_DicNoClass.Add( No, ClassTable );
					}
				}
			}
			/// <summary>
			/// Enléve la clef primaire de la liste de dictionnaire si elle existe.
			/// </summary>
			/// <param name="ClassTable"></param>
			private void _RemoveNo( TClassTable ClassTable )
			{
				object TestNo = ClassTable.GetValue( ClassTable._Comportement._NomNo_Interne );
				if ( TestNo != null )
				{
					Int64 No = ( Int64 )TestNo;
					if ( _DicNoClass.ContainsKey( No ) )
					{
						_DicNoClass.Remove( No );
					}
				}
			}
			protected void Add( TClassTable ClassTable )
			{
				_AddNo( ClassTable );
				// Dictionary.Add throws on a magic number that is already present, so the same
				// record cannot be added twice.
				_DicClass.Add( ClassTable._MagicNumber.Magic, ClassTable );
				_ClassTables.Add( ClassTable );
			}
			protected void AddRange( IEnumerable<TClassTable> ClassTables )
			{
				// The sequence is enumerated twice, here and in AddRange, so it must give the same
				// records both times.
				foreach ( TClassTable TClass in ClassTables )
				{
					_AddNo( TClass );
					_DicClass.Add( TClass._MagicNumber.Magic, TClass );
				}
				_ClassTables.AddRange( ClassTables );
			}

			protected internal override void Clear()
			{
				foreach ( TClassTable iClassTable in _ClassTables )
				{
					iClassTable.Clear();
				}
				base.Clear();
				_DicNoClass.Clear();
				_DicClass.Clear();
			}
			protected void Insert( int Index, TClassTable ClassTable )
			{
				_AddNo( ClassTable );
				_DicClass.Add( ClassTable._MagicNumber.Magic, ClassTable );
				_ClassTables.Insert( Index, ClassTable );
			}
			protected void InsertRange( int Index, IEnumerable<TClassTable> ClassTables )
			{
				foreach ( TClassTable TClass in ClassTables )
				{
					_AddNo( TClass );
					_DicClass.Add( TClass._MagicNumber.Magic, TClass );
				}
				_ClassTables.InsertRange( Index, ClassTables );
			}
			public void Remove( TClassTable ClassTable )
			{
				// The record is cleared first, then its key is read. After the clear, the key may
				// no longer be found, so a stale entry can stay in the key index.
				ClassTable.Clear();
				_RemoveNo( ClassTable );
				_DicClass.Remove( ClassTable._MagicNumber.Magic );
				_ClassTables.Remove( ClassTable );
			}
			public void RemoveAt( int Index )
			{
				// Enlever la référence vers le Table et de tous ceux qui descende.
				_ClassTables[Index].Clear();
				_RemoveNo( _ClassTables[Index] );
				_DicClass.Remove( _ClassTables[Index]._MagicNumber.Magic );
				_ClassTables.RemoveAt( Index );
			}
			public void RemoveRange( int Index, int Count )
			{
				// The records are not removed until the loop ends, so each pass reads its own
				// slot and every record in the range is cleared once.
				for ( int i=Index; i<Index+Count; i++ )
				{
					// Enlever la référence vers le Table et de tous ceux qui descende.
					_ClassTables[i].Clear();
					_RemoveNo( _ClassTables[i] );
					_DicClass.Remove( _ClassTables[i]._MagicNumber.Magic );
				}
				_ClassTables.RemoveRange( Index, Count );
			}
			public void RemoveRange( IEnumerable<TClassTable> List )
			{
				// The input is copied first, because it may be this collection itself, which
				// Remove changes while it runs.
				List<TClassTable> _List = new List<TClassTable>();
				foreach ( TClassTable TClass in List )
					_List.Add( TClass );
				foreach ( TClassTable TClass in _List )
				{
					TClass.Clear();
					Remove( TClass );
				}
			}
			public void RemoveAll( Predicate<TClassTable> PClassTables )
			{
				List<TClassTable> _List = new List<TClassTable>();
				foreach ( TClassTable TClass in _ClassTables )
				{
					if ( PClassTables( TClass ) )
						_List.Add( TClass );
				}
				foreach ( TClassTable TClass in _List )
				{
					TClass.Clear();
					Remove( TClass );
				}
			}
			public void RemoveAll()
			{
				List<TClassTable> _List = new List<TClassTable>();
				foreach ( TClassTable TClass in _ClassTables )
				{
					_List.Add( TClass );
				}
				foreach ( TClassTable TClass in _List )
				{
					TClass.Clear();
					Remove( TClass );
				}
			}
			#endregion


			#region IEnumerator
			/// <summary>
			///  Nombres d'enregistrements.
			/// </summary>
			public override int Count
			{
				get { return _ClassTables.Count; }
			}
			public override IEnumerator<TClassTable> GetEnumerator()
			{
				return _ClassTables.GetEnumerator();

			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return _ClassTables.GetEnumerator();
			}
			#endregion

			#region ISort

			private class _ISort : IComparer<TClassTable>
			{
				private string[] _Champs;
				public _ISort(params string[] Champs)
				{
					_Champs = Champs;
				}
				#region IComparer Membres

				public int Compare(TClassTable x, TClassTable y)
				{
					foreach (string Champ in _Champs)
					{
						// A null value sorts before any other value; a non-comparable value throws.
						// Fields are compared in the given order, and the first one that differs
						// decides the order.
						int Cmp = Comparer.Default.Compare(x[Champ], y[Champ]);
						if (Cmp != 0)
							return Cmp;
					}
					return 0;
				}
				#endregion

			}
			public override void Sort(params string[] Champs)
			{
				// With no fields given, the current order is left as it is.
				if (Champs == null || Champs.Length == 0) return;
				_ISort ISort = new _ISort(Champs);

				// List.Sort is not stable, so records that are equal on every field may change
				// their relative order.
				_ClassTables.Sort(ISort);
			}
			#endregion


			/// <summary>
			/// Ecrit l'enregistrement.
			/// </summary>
			public override BlockInstructions Write(ContexteDeSauvegarde ContexteDeSauvegarde)
			{
				// Null, not an empty block, tells the caller that this collection is not writable.
				if ((TypeRW & TypeRW.RWW) != TypeRW.RWW)
					return null;
				// S'il y a des fils à écrire.
				BlockInstructions BlockInstructions = new BlockInstructions();
				foreach (TClassTable iClass in this)
				{
					// Each record writes into one shared block, and the current return position is
					// computed from the store list at that moment.
					iClass._Write(BlockInstructions, ContexteDeSauvegarde, BlockInstructions.RetourEnCours(ContexteDeSauvegarde._ListMagasin.ToArray()), false);
				}
				// Listeners see the complete block before it is returned, and the instruction list
				// passed to them is null.
				OnEvConstructionInstructions(BlockInstructions, null);
				return BlockInstructions;
			}
		}
}
