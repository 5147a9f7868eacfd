/*
 * Represents one record of a table alias as a tree node: field values live in _TableDonnee, and
 * the field layout lives in a Comportement that is shared by every node of the same alias under
 * one root. Single child records sit in _DicTable and record lists in _DicTables, both keyed by
 * alias. Parent and child share ChampDonnee entries for their number fields, so a number set on
 * one side is seen on the other. Reading builds one SELECT with LEFT JOINs over the readable nodes
 * and fills each row through _Implementation. LectureMultiple then loads the list children,
 * filtered by the parent numbers that pass gathered in ContexteDeLecture. Writing walks the tree,
 * turns modified writable fields into Fields and builds insert, update or delete instructions
 * according to TypeInsWrite.
 */
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier.Lecteur;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using TemplateObjet;

namespace RepMetier
{
    /// <summary>
    /// TClassTable est le pilote par default pour les actions du métier
    /// </summary>
    public class TClassTable : IEnumerable<TClassTable>, System.Collections.IEnumerator
    {
        /// <summary>
        /// Error code passed to every UEG_Exception thrown in this class, including the wrapper
        /// around per-field failures in AutoFields.
        /// </summary>
        private const int ErreurMetier = 16777379;

        /// <summary>
        /// Created by the parameterless constructor with this object as its source and exposed
        /// through A_Afficher.
        /// </summary>
        protected EnumerableNonQuarantaine _EnumerableNonQuarantaine;
        /// <summary>
        /// Set only by the main constructor. Supplies the table, alias, TypeRW, TypeInsWrite, the
        /// construction hook and the manual-instruction callback.
        /// </summary>
        protected internal readonly TRefTable _RefTable;
        /// <summary>
        /// Shared by every node of the same alias under one root through _DicComportement. Changing
        /// TypeRW on one node therefore changes it for all of them.
        /// </summary>
        protected internal Comportement _Comportement;
        /// <summary>
        /// Entries of this table can be the very ChampDonnee objects of a parent, child or linked
        /// node. Setting Valeur on an entry reaches every sharer, while assigning a new entry
        /// re-links only this table.
        /// </summary>
        internal TableDonnee _TableDonnee;
        /// <summary>
        /// Identity of this node. The constructor registers it in ContexteCMetier.DicMagic, Clear
        /// unregisters it and CloneNew replaces it.
        /// </summary>
        internal MagicNumber _MagicNumber;
        /// <summary>
        /// May also be set after construction by SetPointeurMemoire (only when still null) and by
        /// SetTableWrite.
        /// </summary>
        protected TClassTable _Parent;

        /// <summary>
        /// Single child nodes by alias. It is created lazily by _AddTable or GetTable(), so it may
        /// be null until then.
        /// </summary>
        internal Dictionary<string, TClassTable> _DicTable;

        protected internal CMetier.ContexteCMetier _ContexteCMetier;
        /// <summary>
        /// List children by alias. Filled by _AddTable when the registered child is a TClassTables,
        /// and created empty by GetTables().
        /// </summary>
        internal Dictionary<string, TClassTables> _DicTables;
        /// <summary>
        /// Null until AddAutoCalcul. Used only when building an insert for a new record or when
        /// cloning.
        /// </summary>
        protected List<AutoCalCul> _AutoCalCuls;

        /// <summary>
        /// The instruction built by the last ConstructionWrite. _Write resets it first, and a
        /// child's _Write looks at its parent's value to place its own insert.
        /// </summary>
        protected Instruction _Instruction;
        /// <summary>
        /// Set by Delete and by a parent's cascading Delete(bool), cleared only by Restore on this
        /// node.
        /// </summary>
        protected internal bool _A_Supprimer;

        /// <summary>
        /// One dictionary per root, passed by reference to every descendant. The first node built
        /// for an alias defines its Comportement for the whole tree.
        /// </summary>
        private Dictionary<string, Comportement> _DicComportement;

        /// <summary>
        /// The code in this class only sorts, repositions, indexes and clears this list.
        /// </summary>
        protected internal List<TClassTable> _ClassTables = new List<TClassTable>();

        #region Construction
        /// <summary>
        /// Only wires the non-deleted enumerable. _RefTable, _Comportement and _TableDonnee stay
        /// unset on a node built through this constructor alone.
        /// </summary>
        internal TClassTable()
        {
            _EnumerableNonQuarantaine = new EnumerableNonQuarantaine(this);
        }

        /// <summary>
        /// The steps run in a fixed order: pick or create the alias Comportement, build the data
        /// table, register with the parent, share primary keys, run the RefTable construction hook,
        /// notify plugins, then register the Comportement and the magic number.
        /// </summary>
        protected internal TClassTable(TClassTables ParentList, TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier) : this()
        {
            _RefTable = RefTable;
            _Parent = Parent;
            _ContexteCMetier = ContexteCMetier;
            _MagicNumber = MagicNumber.CreateMagic();

            // A root starts a new alias dictionary, and a child reuses its parent's, so the whole
            // tree shares one.
            if (Parent == null)
                _DicComportement = new Dictionary<string, Comportement>();
            else
                _DicComportement = Parent._DicComportement;

            // A later node of an already known alias reuses that Comportement as is, and its
            // RefTable.TypeRW is not applied again.
            if (_DicComportement.ContainsKey(RefTable.Alias))
                _Comportement = _DicComportement[RefTable.Alias];
            else
            {
                // A new Comportement takes its TypeRW from the RefTable. It is registered for the
                // alias only at the end of the constructor, after the hook and the plugins have
                // run against it.
                _Comportement = new Comportement(RefTable.Table, RefTable.Alias);
                _Comportement.TypeRW = RefTable.TypeRW;
            }

            _TableDonnee = new TableDonnee(_Comportement);

            // Only nodes built without a ParentList are added to the parent's _DicTable or
            // _DicTables. All three public constructors pass a null ParentList.
            if (Parent != null && ParentList == null)
                _Parent._AddTable(RefTable.Alias, this);

            if (Parent != null)
            {
                // la clé primaire du parent est partagée avec l'enfant
                foreach (TClassChampStruct ChampStruct in Parent._Comportement._ChampsStructure.Values)
                {
                    // Only the parent's first primary-key field is considered, and the loop stops
                    // there even when the child lacks that field.
                    if (ChampStruct.ClePrimaire)
                    {
                        // The child takes the parent's ChampDonnee object itself rather than a
                        // copy. With a parent key no_client, writing no_client on either node
                        // changes both.
                        if (_TableDonnee.ContainsKey(ChampStruct.Champ))
                            _TableDonnee[ChampStruct.Champ] = Parent._TableDonnee[ChampStruct.Champ];
                        break;
                    }
                }
                // la clé primaire de l'enfant est partagée avec le parent
                foreach (TClassChampStruct ChampStruct in _Comportement._ChampsStructure.Values)
                {
                    // The child's first primary key is shared too, but again the child adopts the
                    // parent's entry, so the parent's instance wins whenever both tables hold the
                    // field.
                    if (ChampStruct.ClePrimaire)
                    {
                        if (Parent._TableDonnee.ContainsKey(ChampStruct.Champ))
                            _TableDonnee[ChampStruct.Champ] = Parent._TableDonnee[ChampStruct.Champ];
                        break;
                    }
                }
            }

            // Runs after key sharing, so the hook sees the linked key entries. It also runs before
            // FormatChampsLecture, so fields it adds to the Comportement are part of that
            // formatting.
            RefTable.Construction(this);

            // The Count test first skips the dictionary lookup when no plugin is registered at
            // all.
            if (ContexteCMetier.PluginMetiers.Count > 0 && ContexteCMetier.PluginMetiers.ContainsKey(_Comportement._Alias))
            {
                foreach (PluginMetier PluginMetier in ContexteCMetier.PluginMetiers[_Comportement._Alias].Values)
                {
                    PluginMetier.PluginTable.EvConstruction(this, new TRefTable.EventArgsConstruction(this));
                    // A root node, or a node built without a list, becomes the plugin's parent. A
                    // list element hands the plugin its owning parent instead.
                    if (ParentList == null || Parent == null)
                        PluginMetier._Parent = this;
                    else
                        PluginMetier._Parent = Parent;
                }
            }

            // Only the first node of an alias formats the read fields and registers the
            // Comportement. Later nodes found it at the top and skip this.
            if (!_DicComportement.ContainsKey(RefTable.Alias))
            {
                _Comportement.FormatChampsLecture();
                _DicComportement.Add(RefTable.Alias, _Comportement);
            }

            // A magic number already present in DicMagic leaves the earlier node registered.
            if (!ContexteCMetier.DicMagic.ContainsKey(_MagicNumber.Magic))
                ContexteCMetier.DicMagic.Add(_MagicNumber.Magic, this);
        }

        /// <summary>
        /// Parent must not be null, because its context is read before the main constructor runs.
        /// </summary>
        public TClassTable(TClassTable Parent, TRefTable RefTable) : this(null, Parent, RefTable, Parent._ContexteCMetier)
        {
        }

        /// <summary>
        /// Builds a root node: no parent, a fresh Comportement dictionary and no key sharing.
        /// </summary>
        public TClassTable(TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier) : this(null, null, RefTable, ContexteCMetier)
        {
        }

        /// <summary>
        /// Accepts a null Parent. The parent's context, when there is one, takes precedence over
        /// the ContexteCMetier argument.
        /// </summary>
        public TClassTable(TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier) : this(null, Parent, RefTable, Parent == null ? ContexteCMetier : Parent._ContexteCMetier)
        {
        }
        #endregion

        #region IEnumerable

        /// <summary>
        /// Presents the node as a one-item collection containing itself. The method is virtual so
        /// that other types can enumerate their own items.
        /// </summary>
        public virtual IEnumerator<TClassTable> GetEnumerator() => new List<TClassTable> { this }.GetEnumerator();

        /// <summary>
        /// The non-generic path uses this object as its own enumerator, driven by _IEnumeratorPos
        /// through MoveNext, Current and Reset.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this;

        /// <summary>
        /// -1 means before the first item, 0 means on the only item, and 1 or more means past the
        /// end.
        /// </summary>
        private int _IEnumeratorPos = -1;
        /// <summary>
        /// Retourne le class de l'élement suivant
        /// </summary>
        public object Current
        {
            get
            {
                // Valid only after exactly one MoveNext. Before that, or past the end, Current
                // throws InvalidOperationException.
                if (_IEnumeratorPos == 0)
                    return this;
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Avance le pointeur sur l'élement suivant
        /// </summary>
        public bool MoveNext()
        {
            // The first call moves to 0 and returns true, the second moves to 1 and returns false,
            // and each later call keeps returning false.
            _IEnumeratorPos++;
            return _IEnumeratorPos < 1;
        }

        /// <summary>
        /// Remet à 0 le pointeur de l'élement suivant
        /// </summary>
        public void Reset()
        {
            _IEnumeratorPos = -1;
        }

        /// <summary>
        /// Retourne la taille
        /// </summary>
        public virtual int Count 
        {
            // Matches the single item yielded by GetEnumerator and this[int].
            get { return 1; }
        }

        #endregion

        /// <summary>
        /// Tears down the subtree depth-first: each child clears its own children and removes its
        /// own magic number before the child dictionaries are emptied.
        /// </summary>
        protected internal virtual void Clear()
        {
            if (_DicTable != null)
            {
                foreach (TClassTable classTable in _DicTable.Values)
                    classTable.Clear();
                _DicTable.Clear();
            }

            if (_DicTables != null)
            {
                foreach (var item in _DicTables.Values)
                    item.Clear();
                _DicTables.Clear();
            }

            // Only this node's entry is removed here, because children already removed theirs in
            // the recursion above. A node whose context is null skips this step.
            if (_ContexteCMetier != null)
                if (_ContexteCMetier.DicMagic.ContainsKey(_MagicNumber.Magic))
                    _ContexteCMetier.DicMagic.Remove(_MagicNumber.Magic);
            _ClassTables.Clear();
        }

        #region implement IComparable

        /// <summary>
        /// Empty in this class. Being virtual, it performs no sorting unless another type provides
        /// a body.
        /// </summary>
        public virtual void Sort(params string[] Champs)
        {

        }

        #endregion

        #region Fonctions classique
        /// <summary>
        /// This and the following Sort overloads only reorder _ClassTables and leave the child
        /// dictionaries untouched.
        /// </summary>
        public void Sort(Comparison<TClassTable> Comparison)
        {
            _ClassTables.Sort(Comparison);
        }

        /// <summary>
        /// Tri avec l'objet ICompare
        /// </summary>
        /// <param name="Comparer"></param>
        public void Sort(IComparer<TClassTable> Comparer)
        {
            _ClassTables.Sort(Comparer);
        }

        public void Sort(int Index, int Count, IComparer<TClassTable> Comparer)
        {
            _ClassTables.Sort(Index,Count,Comparer);
        }

        /// <summary>
        /// Tri les objets
        /// </summary>
        public void Sort()
        {
            // Uses the default comparer of TClassTable for the list.
            _ClassTables.Sort();
        }

        /// <summary>
        /// Déplace l'élement
        /// </summary>
        /// <param name="MagicNumber"></param>
        /// <param name="Pos"></param>
        /// <param name="Fixe"></param>
        public void SetTablePosition(MagicNumber MagicNumber, int Pos, bool Fixe)
        {
            // In this class the indexer returns this node only when the magic numbers match, so C
            // is either this node or null.
            TClassTable C = this[MagicNumber];
            int _posbase = _ClassTables.IndexOf(C);
            // When Fixe is false, Pos is an offset from the current index, so -1 from index 3
            // targets index 2.
            if (!Fixe)
                Pos = _posbase + Pos;

            // si l'évaluation est faite dans l'autre sens on peut le faire en une seul passe.
            int maxaffiche = 0;
            // The target is corrected while walking the items so that records marked for deletion
            // do not count as visible positions.
            int correction = Pos;
            foreach (TClassTable Test in this)
            {
                // Example of a move up: items A, B (deleted), C, with C moved by -1 from index 2,
                // so Pos becomes 1. A counts as visible. B is deleted and the visible count 1 is
                // at least 1, so the correction drops to 0 and C is inserted before A, skipping
                // the hidden B.
                if (Test.A_Supprimer)
                {
                    if (Pos < _posbase && maxaffiche >= Pos)
                        correction--;
                }
                else
                    maxaffiche++;
                if (Pos > _posbase && maxaffiche >= _posbase)
                    correction++;
            }
            Pos = correction;

            // Clamps the result to the list bounds.
            if (Pos < 0)
                Pos = 0;
            else if (Pos > _ClassTables.Count - 1)
                Pos = _ClassTables.Count - 1;

            // Remove then Insert at Pos gives the final index Pos, because Insert works on the
            // list after the removal.
            if (Pos != _posbase)
            {
                _ClassTables.Remove(C);
                _ClassTables.Insert(Pos, C);
            }
        }
        #endregion

        #region Travaille avec des TclassTable (en genérale de CScript Read) lecture / Ecriture
        /// <summary>
        /// Lier cette class avec cScript. 
        /// TClassTable cet object le référenant doit être construit par cScript donc le cScript définie les parents
        /// On peut forcer un niveau read à celui du cScript
        /// </summary>
        /// <param name="CMetier"></param>
        /// <param name="Cpt"></param>
        /// <param name="ForceRead"></param>
        public void LienTClassTable(CMetier CMetier, int Cpt = 0, TypeRW ForceRead = default(TypeRW))
        {
            // A non-default ForceRead overwrites the TypeRW of the target's Comportement, which
            // every node of that alias in the CMetier shares.
            if (ForceRead != default(TypeRW))
                CMetier.ClassTables[Cpt].TypeRW = ForceRead;
            // Links this node to the target first, then links each single child that the target
            // also has under the same alias. The link goes only one level deep.
            LienTClassTable(CMetier.ClassTables[Cpt]);
            foreach (var ClassChild in CMetier.ClassTables[Cpt].GetTable())
            {
                // Children of the target that have no counterpart here return null from GetTable
                // and are skipped.
                TClassTable ClassChildRead = GetTable(ClassChild.Comportement.Alias);
                if (ClassChildRead != null)
                    ClassChildRead.LienTClassTable(ClassChild);
            }
        }

        public void LienTClassTable(string Variable, CMetier CMetier, int Cpt = 0)
        {
            // Links one field only: the target's entry becomes this node's ChampDonnee object, so
            // both nodes see the same value.
            CMetier.ClassTables[Cpt]._TableDonnee[Variable] = _TableDonnee[Variable];
        }

        /// <summary>
        /// Lier cette class avec codeJava. 
        /// Les 2 Tclass doivent avoir le même Alias (la même référence)
        /// </summary>
        /// <param name="ClassTableRead"></param>
        public void LienTClassTable(TClassTable ClassTableRead)
        {
            // Both nodes now hold the same dictionary object, so entries replaced below change the
            // target's table too.
            _TableDonnee = ClassTableRead._TableDonnee;
            // Logique read et write Fils le père a son info
            // Le père connait l'info du fils si le fils est en read ou write
            if (_Parent != null)
            {
                // If this table has the parent's number field, it takes the parent's entry. A
                // parent's own number field that the child also uses is then shared with the
                // parent.
                if (_Comportement.IsChampExist(_Parent._Comportement.NomNo_Interne))
                    _TableDonnee[_Parent._Comportement.NomNo_Interne] = _Parent._TableDonnee[_Parent._Comportement.NomNo_Interne];
                if (_Parent._Comportement.IsChampExist(_Comportement.NomNo_Interne))
                    _Parent._TableDonnee[_Comportement.NomNo_Interne] = _TableDonnee[_Comportement.NomNo_Interne];
            }

            // Does the same against the target's parent, so the shared table is also tied to the
            // key entries of the other tree.
            if (ClassTableRead.Parent != null)
            {
                if (_Comportement.IsChampExist(ClassTableRead._Parent._Comportement.NomNo_Interne))
                    _TableDonnee[ClassTableRead._Parent._Comportement.NomNo_Interne] = ClassTableRead._Parent._TableDonnee[ClassTableRead._Parent._Comportement.NomNo_Interne];
                if (ClassTableRead._Parent._Comportement.IsChampExist(ClassTableRead._Comportement.NomNo_Interne))
                    ClassTableRead._Parent._TableDonnee[_Comportement.NomNo_Interne] = ClassTableRead._TableDonnee[_Comportement.NomNo_Interne];
            }
        }

        /// <summary>
        /// Lier les childrens d'une class cela peut servir pour un transfère de CMetier à CMetier (exemple du paramtrage des sites/logins)
        /// </summary>
        /// <param name="ClassTableRead"></param>
        public virtual void LienTClassTableFull(TClassTable ClassTableRead)
        {
            // Same linking as LienTClassTable(ClassTableRead), then repeated down the whole
            // subtree, matching children of both trees by alias.
            _TableDonnee = ClassTableRead._TableDonnee;
            // Logique read et write Fils le père a son info
            // Le père connait l'info du fils si le fils est en read ou write
            if (_Parent != null)
            {
                if (_Comportement.IsChampExist(_Parent._Comportement.NomNo_Interne))
                    _TableDonnee[_Parent._Comportement.NomNo_Interne] = _Parent._TableDonnee[_Parent._Comportement.NomNo_Interne];
                if (_Parent._Comportement.IsChampExist(_Comportement.NomNo_Interne))
                    _Parent._TableDonnee[_Comportement.NomNo_Interne] = _TableDonnee[_Comportement.NomNo_Interne];
            }

            // For list children, GetTables on the source returns an empty TClassTables when the
            // alias is missing, so the call receives an empty list rather than null.
            if (_DicTable != null)
                foreach (TClassTable ClassTable in _DicTable.Values)
                    ClassTable.LienTClassTableFull(ClassTableRead.GetTable(ClassTable._Comportement._Alias));
            if (_DicTables != null)
                foreach (TClassTables ClassTables in _DicTables.Values)
                    ClassTables.LienTClassTableFull(ClassTableRead.GetTables(ClassTables._Comportement._Alias));
        }

        /// <summary>
        /// Transfert les info dans la class
        /// </summary>
        /// <param name="DataReader"></param>
        /// <param name="ContexteDeLecture"></param>
        internal void _Implementation(IDataReader DataReader, ContexteDeLecture ContexteDeLecture)
        {
            // Fills this node and its single children from the current reader row. Tables not read
            // in this pass reuse data already read for the same number.
            if ((TypeRW & TypeRW.RWR) == TypeRW.RWR)
            {
                // Rows are grouped by physical table, not by alias, so two aliases of the same
                // table share the number-to-node map during one read.
                if (!ContexteDeLecture.DicClassTable.ContainsKey(_Comportement.Table))
                    ContexteDeLecture.DicClassTable.Add(_Comportement.Table, new Dictionary<long, TClassTable>());
                Dictionary<long, TClassTable> DicClassTable = ContexteDeLecture.DicClassTable[_Comportement.Table];

                long key = 0;
                // Tables with an internal number are deduplicated by it. Tables without one only
                // look up a routing key for their list children.
                if (_Comportement.IsChampExist(_Comportement.NomNo_Interne))
                {
                    key = DataReader.GetInt64(Comportement.GetOrdinal(DataReader, ContexteDeLecture, _Comportement.ChampNo_Interne));
                    // A number of 0 stops here: neither this node nor its children are filled from
                    // this row, and 0 is never entered into DicClassTable.
                    if (key == 0)
                        return;
                    // The number was already seen in this read. The parent slot for this alias is
                    // pointed at the earlier node's data table, so every parent that refers to the
                    // same record shares one set of values.
                    if (DicClassTable.ContainsKey(key))
                    {
                        if (_Parent != null && _Parent._DicTable != null)
                        {
                            TClassTable TableRead = DicClassTable[key];
                            if (_Comportement.IsChampExist(_Parent._Comportement.NomNo_Interne))
                                _Parent._TableDonnee[_Parent._Comportement.NomNo_Interne] = TableRead._TableDonnee[_Parent._Comportement.NomNo_Interne];
                            else if (_Parent._Comportement.IsChampExist(_Comportement.NomNo_Interne))
                                _Parent._TableDonnee[_Comportement.NomNo_Interne] = TableRead._TableDonnee[_Comportement.NomNo_Interne];
                            _Parent._DicTable[_Comportement.Alias]._TableDonnee = TableRead._TableDonnee;
                        }
                    }
                    else
                    {
                        // The first node to read a given number becomes the reference for later
                        // rows.
                        DicClassTable.Add(key, this);
                    }
                }
                else if (_DicTable != null && _DicTable.Values.Count > 0)
                {
                    foreach (TClassTable item in _DicTable.Values)
                    {
                        if (_Comportement.IsChampExist(item._Comportement._NomNo_Interne))
                        {
                            key = DataReader.GetInt64(Comportement.GetOrdinal(DataReader, ContexteDeLecture, string.Format("{0}_no_{1}", _Comportement._Alias, item._Comportement._Table)));
                            break;
                        }
                    }
                }

                // The Comportement copies the row's columns into this node's data table.
                _Comportement._Implementation(DataReader, ContexteDeLecture, this);

                // After the fill, the parent's key entry is shared again, since filling may have
                // replaced the values this node carries.
                if (_Parent != null)
                {
                    if (_Comportement.IsChampExist(_Parent._Comportement.NomNo_Interne))
                        _TableDonnee[_Parent._Comportement.NomNo_Interne] = _Parent._TableDonnee[_Parent._Comportement.NomNo_Interne];
                    else if (_Parent._Comportement.IsChampExist(_Comportement.NomNo_Interne))
                        _TableDonnee[_Comportement.NomNo_Interne] = _Parent._TableDonnee[_Comportement.NomNo_Interne];
                }

                // Only nodes with list children and a non-zero key are recorded. LectureMultiple
                // then uses ListeNo to build the IN filter and DicClassTable to route each child
                // row back to its owner.
                if (_DicTables != null && _DicTables.Values.Count > 0 && key != 0)
                {
                    if (!ContexteDeLecture.InfoLectures.ContainsKey(_Comportement.Alias))
                        ContexteDeLecture.InfoLectures.Add(_Comportement.Alias, new InfoLecture());
                    InfoLecture InfoLecture = ContexteDeLecture.InfoLectures[_Comportement.Alias];
                    // A number read twice through the joins is recorded once, so the IN list holds
                    // no duplicates.
                    if (!InfoLecture.DicClassTable.ContainsKey(key))
                    {
                        InfoLecture.ListeNo.Add(key);
                        InfoLecture.DicClassTable.Add(key, this);
                    }
                }

                if (EvImplementation != null)
                    EvImplementation(this, new ContexteDeLecture.ContexteDeLectureEventArgs(ContexteDeLecture));

                if (_DicTable != null)
                {
                    // Iterates a snapshot of the aliases, so the loop does not depend on _DicTable
                    // staying unchanged while the children are filled.
                    List<string> ListInt = new List<string>();
                    ListInt.AddRange(_DicTable.Keys);
                    foreach (string Alias in ListInt)
                        _DicTable[Alias]._Implementation(DataReader, ContexteDeLecture);
                }

            }
            else
            {
                // la table n'est pas lue : on récupère les données déjà lues pour la même clé
                if (_Parent != null && _Parent._DicTable != null && ContexteDeLecture.DicClassTable.ContainsKey(_Comportement.Table) && _Parent._Comportement.IsChampExist(_Comportement.NomNo_Interne))
                {
                    // The number comes from the parent's field for this table. A null field
                    // converts to 0, which is never registered, so nothing is linked then.
                    Dictionary<long, TClassTable> DicClassTable = ContexteDeLecture.DicClassTable[_Comportement.Table];
                    long key = Convert.ToInt64(_Parent[_Comportement.NomNo_Interne]);
                    if (DicClassTable.ContainsKey(key))
                    {
                        TClassTable TableRead = DicClassTable[key];
                        _Parent._DicTable[_Comportement.Alias]._TableDonnee = TableRead._TableDonnee;
                    }
                }
            }
        }
        #endregion

       

        #region Sql
        /// <summary>
        /// Builds one SELECT for this node and its readable single children: columns, then FROM
        /// with LEFT JOINs, then WHERE, then ORDER BY. Each clause is produced by a recursive
        /// helper over the same tree.
        /// </summary>
        internal string _CalculSql(List<ChampWhere> ChampWheres, ContexteDeLecture ContexteDeLecture)
        {
            // Groups the conditions by alias, so each node finds its own ON, WHERE and ORDER parts
            // by its alias.
            Dictionary<string, ChampWhere> DicChampWheres = ChampWhere.DicChampWhere(ChampWheres);

            StringBuilder StrBuf = new StringBuilder();
            StrBuf.Append("SELECT ");
            _AddChamp(StrBuf);
            // Drops the last two characters left after the column list, before FROM is appended.
            StrBuf.Remove(StrBuf.Length - 2, 2);
            StrBuf.Append(" ");
            _AddFrom(StrBuf,DicChampWheres);

            StringBuilder StrWhere = new StringBuilder();
            _AddWhere(StrWhere,DicChampWheres);
            if (StrWhere.Length > 0)
            {
                // Every condition is followed by " AND ". Removing the last four characters turns
                // "a AND b AND " into "a AND b " and keeps the space before the next clause.
                StrWhere.Remove(StrWhere.Length - 4, 4);
                StrBuf.Append("WHERE ");
                StrBuf.Append(StrWhere.ToString());

                // When a parent alias already collected numbers in an earlier pass, the rows are
                // limited to those parents: alias.no_{parent table} IN(the list built from
                // ListeNo).
                if(_Parent != null && ContexteDeLecture.InfoLectures.ContainsKey(_Parent._Comportement.Alias) && ContexteDeLecture.InfoLectures[_Parent._Comportement.Alias].ListeNo.Count > 0)
                    StrBuf.AppendFormat(" AND {0}.no_{1} IN({2})", _Comportement.Alias, _Parent._Comportement.Table, RepCommon.StringSQL.GenerationIN(ContexteDeLecture.InfoLectures[_Parent._Comportement.Alias].ListeNo));
            }
            else if(_Parent != null && ContexteDeLecture.InfoLectures.ContainsKey(_Parent._Comportement.Alias) && ContexteDeLecture.InfoLectures[_Parent._Comportement.Alias].ListeNo.Count > 0)
                StrBuf.AppendFormat("WHERE {0}.no_{1} IN({2})", _Comportement.Alias, _Parent._Comportement.Table, RepCommon.StringSQL.GenerationIN(ContexteDeLecture.InfoLectures[_Parent._Comportement.Alias].ListeNo));

            StringBuilder StrWhereGroup = new StringBuilder();
            // The helper's output is written after ORDER BY, with comma-separated parts.
            _AddGroupBy(StrWhereGroup, DicChampWheres);
            if (StrWhereGroup.Length > 0)
            {
                StrBuf.Append(" ORDER BY ");
                StrBuf.Append(StrWhereGroup);
            }

            return StrBuf.ToString();
        }

        /// <summary>
        /// Ajoute les champs sql
        /// </summary>
        /// <param name="Query"></param>
        private void _AddChamp(StringBuilder Query)
        {
            // Tables not flagged for reading add nothing, and neither do their children.
            if ((TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;
            _Comportement._AddChamp(Query);
            if (_DicTable != null)
                foreach (TClassTable ClassTable in _DicTable.Values)
                {
                    if ((ClassTable.TypeRW & TypeRW.RWR) == TypeRW.RWR)
                        ClassTable._AddChamp(Query);
                }
        }

        /// <summary>
        /// Ajoute le from sql
        /// </summary>
        /// <param name="Query"></param>
        private void _AddFrom(StringBuilder Query,Dictionary<string,ChampWhere> DicChampWheres)
        {
            // Only tables flagged for reading produce a FROM. The AS clause appears only when the
            // alias differs from the table name.
            if ((_Comportement.TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;
            Query.Append("FROM ");
            Query.Append(_Comportement.Table);
            if (_Comportement.Table != _Comportement.Alias)
                Query.AppendFormat(" AS {0}", _Comportement.Alias);
            Query.Append(" ");

            if (_DicTable != null)
                foreach (TClassTable ClassTable in _DicTable.Values)
                {
                    // Each readable single child is joined against this table and this alias, and
                    // joins its own children in turn.
                    if ((ClassTable.TypeRW & TypeRW.RWR) == TypeRW.RWR)
                        ClassTable._AddLeft(Query, _Comportement.Table, _Comportement.Alias, DicChampWheres);
                        
                }
        }

        /// <summary>
        /// Ajoute le left join sql
        /// </summary>
        /// <param name="Query"></param>
        /// <param name="table">table de référence</param>
        /// <param name="Alias">alias de référence</param>
        private void _AddLeft(StringBuilder Query, string table, string Alias,Dictionary<string, ChampWhere> DicChampWheres)
        {
            // Appends one LEFT JOIN for this child, then recurses so that grandchildren are joined
            // against this child's table and alias.
            if ((TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;
            Query.Append("LEFT JOIN ");

            Query.Append(_Comportement.Table);
            
            if (_Comportement.Table != _Comportement.Alias)
                Query.AppendFormat(" AS {0}", _Comportement.Alias);
           
            // Chooses the join column. With parent table cmd alias c and child table lig alias l,
            // "ON(l.no_cmd = c.no_cmd" is used when lig has a typed no_cmd field, otherwise
            // "ON(l.no_lig = c.no_lig".
            if (_Comportement._ChampsStructure.ContainsKey(string.Format("no_{0}", table)) && _Comportement._ChampsStructure[string.Format("no_{0}", table)].TypeChamp != default(TypeRW))
                Query.AppendFormat(" ON({0}.no_{1} = {2}.no_{1}", _Comportement.Alias, table, Alias);
            else
                Query.AppendFormat(" ON({0}.no_{1} = {2}.no_{1}", _Comportement.Alias, _Comportement.Table, Alias);
            // An alias-specific ON condition goes inside the join's parentheses. USE marks the
            // condition as consumed.
            if (DicChampWheres.ContainsKey(_Comportement.Alias) && DicChampWheres[_Comportement.Alias].ConditionON != "")
            {
                Query.Append(" AND ");
                Query.Append(DicChampWheres[_Comportement.Alias].ConditionON);
                DicChampWheres[_Comportement.Alias].USE = true;
            }
            Query.Append(") ");
            
            if (_DicTable != null)
                foreach (TClassTable ClassTable in _DicTable.Values)
                    if ((ClassTable.TypeRW & TypeRW.RWR) == TypeRW.RWR)
                        ClassTable._AddLeft(Query, _Comportement.Table, _Comportement.Alias,DicChampWheres);
        }

        /// <summary>
        /// Ajoute les conditions where
        /// </summary>
        /// <param name="Query"></param>
        private void _AddWhere(StringBuilder Query,Dictionary<string,ChampWhere> DicChampWheres)
        {
            // Appends "condition AND " for each readable node that has a WHERE condition.
            // _CalculSql trims the final AND.
            if ((TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;

            if (DicChampWheres.ContainsKey(_Comportement.Alias) && DicChampWheres[_Comportement.Alias].Condition != "")
            {
                Query.Append(DicChampWheres[_Comportement.Alias].Condition);
                Query.Append(" AND ");
                DicChampWheres[_Comportement.Alias].USE = true;
            }
            if (_DicTable != null)
                foreach (TClassTable ClassTable in _DicTable.Values)
                    if ((ClassTable.TypeRW & TypeRW.RWR) == TypeRW.RWR)
                        ClassTable._AddWhere(Query,DicChampWheres);
        }

        /// <summary>
        /// permet de classer par des Group By
        /// </summary>
        /// <param name="Query"></param>
        private void _AddGroupBy(StringBuilder Query,Dictionary<string,ChampWhere> DicChampWheres)
        {
            if ((TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;

            // Comma-separates the order parts of all readable nodes, in tree order starting from
            // this node.
            if (DicChampWheres.ContainsKey(_Comportement.Alias) && DicChampWheres[_Comportement.Alias].Order != "")
            {
                if (Query.Length > 0)
                    Query.Append(", ");
                Query.Append(DicChampWheres[_Comportement.Alias].Order);
                DicChampWheres[_Comportement.Alias].USE = true;
            }
            if (_DicTable != null)
                foreach (TClassTable ClassTable in _DicTable.Values)
                    if ((ClassTable.TypeRW & TypeRW.RWR) == TypeRW.RWR)
                        ClassTable._AddGroupBy(Query, DicChampWheres);
        }
        #endregion

        #region MovorimData / IDataReader
        public void Read(ContexteMetier ContexteMetier, params ChampWhere[] ChampWheres)
        {
            // Converts the parameter array to a list and reads with a new ContexteDeLecture.
            List<ChampWhere> ListChampWheres = CMetier._GetListe(ChampWheres);
            Read(ContexteMetier, ListChampWheres);
        }

        public void Read(ContexteMetier ContexteMetier, List<ChampWhere> ChampWheres)
        {
            ContexteDeLecture ContexteDeLecture = new ContexteDeLecture();
            Read(ContexteMetier.ProgressTraitment, ContexteMetier.Pool, ContexteDeLecture, ChampWheres);
        }

        /// <summary>
        /// The core read: runs the joined SELECT on the given reader's connection and fills nodes
        /// row by row. LectureMultiple then loads list children using the same ContexteDeLecture.
        /// </summary>
        public virtual void Read(SQLDirectReader Reader, ContexteDeLecture ContexteDeLecture, List<ChampWhere> ChampWheres)
        {
            if ((TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;

            // Prepares the shared context before _CalculSql, which consults its InfoLectures for
            // parent filters.
            ContexteDeLecture.InitRead();
            SQLDirectReader SqlReader = new SQLDirectReader(Reader.SQLConnection, _CalculSql(ChampWheres, ContexteDeLecture));
            SqlReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler((SQLDirectReader iReader, SQLReaderResult SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    // Checks for cancellation before each row is turned into nodes.
                    iReader.CancelCheck();
                    _Implementation(SqlDataResult.DataReader, ContexteDeLecture);
                }
            });
            SqlReader.Execute(Reader);

            // Runs after the main query has finished, so every parent number is already recorded
            // in InfoLectures.
            LectureMultiple(Reader, ContexteDeLecture, ChampWheres);
        }


        /// <summary>
        /// Lit les données en plus
        /// </summary>
        /// <param name="Reader"></param>
        /// <param name="ContexteDeLecture"></param>
        /// <param name="ChampWheres"></param>
        internal void LectureMultiple(SQLDirectReader Reader, ContexteDeLecture ContexteDeLecture, List<ChampWhere> ChampWheres)
        {
            // Count is re-read on every pass. Entries added while filling child rows are processed
            // in the same loop, so nested lists load level by level.
            for (int ii = 0; ii < ContexteDeLecture.InfoLectures.Count; ii++)
            {
                InfoLecture InfoLecture = ContexteDeLecture.InfoLectures[ii];
                // Comme la class dictonnaire possède tous les infos à jour on utilise juste une fonction
                TClassTable ClassTable = null ;
                foreach (TClassTable Class in InfoLecture.DicClassTable.Values)
                {
                    // Every node of an alias has the same children, so the first one recorded
                    // serves as the model for the queries.
                    ClassTable = Class;
                    break;
                }
                if (ClassTable != null)
                {
                    foreach (KeyValuePair<string, TClassTables> kv in ClassTable._DicTables)
                    {
                        TClassTables ClassTables = kv.Value;
                        // Only list children flagged for reading are queried.
                        if ((ClassTables.TypeRW & TypeRW.RWR) == TypeRW.RWR)
                        {
                            string Champ_no = ClassTable._Comportement.NomNo_Interne;
                            // on test si il existe la contrainte de lecture
                            if (ClassTables._Comportement.IsChampExist(Champ_no))
                            {
                                // Name of the routing column, "{child alias}_{parent number
                                // field}"; for alias lig and field no_cmd that gives lig_no_cmd.
                                string appel = string.Format("{0}_{1}", ClassTables._Comportement.Alias, Champ_no);
                                // The child's _CalculSql finds this parent alias in InfoLectures
                                // and limits the rows with an IN on the collected numbers.
                                SQLDirectReader SqlReader = new SQLDirectReader(Reader.SQLConnection, ClassTables._CalculSql(ChampWheres, ContexteDeLecture));
                                SqlReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler((SQLDirectReader iReader, SQLReaderResult SqlDataResult) =>
                                {
                                    while (SqlDataResult.DataReader.Read())
                                    {
                                        iReader.CancelCheck();
                                        long key = SqlDataResult.DataReader.GetInt64(Comportement.GetOrdinal(SqlDataResult.DataReader, ContexteDeLecture, appel));
                                        // Rows whose parent number was not recorded are skipped.
                                        // Each other row becomes a new element appended to the
                                        // right parent's list, then filled and registered with
                                        // _AddNo.
                                        if (InfoLecture.DicClassTable.ContainsKey(key))
                                        {
                                            TClassTables childTClassTables = InfoLecture.DicClassTable[key]._DicTables[kv.Key];
                                            TClassTable childClass = childTClassTables.AddNewClassTable();
                                            childClass._Implementation(SqlDataResult.DataReader, ContexteDeLecture);
                                            childTClassTables._AddNo(childClass);
                                        }
                                    }
                                });
                                SqlReader.Execute(Reader);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new ContexteDeLecture and reads through the connection pool.
        /// </summary>
        public void Read(ProgressTraitment Traitement, ISqlConnectionsPool Pool, List<ChampWhere> ChampWheres)
        {
            ContexteDeLecture ContexteDeLecture = new ContexteDeLecture();
            Read(Traitement, Pool, ContexteDeLecture, ChampWheres);
        }

        /// <summary>
        /// Creates a new ContexteDeLecture and reads through the given connection.
        /// </summary>
        public void Read(ProgressTraitment Traitement, System.Data.Common.DbConnection SqlConnection, List<ChampWhere> ChampWheres)
        {
            ContexteDeLecture ContexteDeLecture = new ContexteDeLecture();
            Read(Traitement, SqlConnection, ContexteDeLecture, ChampWheres);
        }

        public void Read(SQLDirectReader Reader, params ChampWhere[] ChampWheres)
        {
            ContexteDeLecture ContexteDeLecture = new ContexteDeLecture();
            // Reads directly on an already open reader with a new context, skipping the progress
            // wrapper.
            Read(Reader, ContexteDeLecture, CMetier._GetListe(ChampWheres));
        }

        public void Read(ContexteMetier ContexteMetier,ContexteDeLecture ContexteDeLecture, params ChampWhere[] ChampWheres)
        {
            List<ChampWhere> ListChampWheres = CMetier._GetListe(ChampWheres);
            Read(ContexteMetier.ProgressTraitment, ContexteMetier.Pool, ContexteDeLecture, ListChampWheres);
        }

        public void Read(ContexteMetier ContexteMetier, ContexteDeLecture ContexteDeLecture, List<ChampWhere> ChampWheres)
        {
            Read(ContexteMetier.ProgressTraitment, ContexteMetier.Pool, ContexteDeLecture, ChampWheres);
        }

        /// <summary>
        /// Opens a pooled SQLDirectReader under the progress handler. Its RawTraitement callback
        /// runs the core read on that reader, so every query of the read uses the same connection.
        /// </summary>
        public void Read(ProgressTraitment Traitement, ISqlConnectionsPool Pool, ContexteDeLecture ContexteDeLecture, List<ChampWhere> ChampWheres)
        {
            if ((TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;
            SQLDirectReader read = new SQLDirectReader(Pool);
            read.RawTraitement += new SQLDirectReader.RawTraitementEventHandler((SQLDirectReader Reader) => { Read(read, ContexteDeLecture, ChampWheres); });
            read.Execute(Traitement);
        }

        /// <summary>
        /// Same as the pooled variant, but with an explicit connection.
        /// </summary>
        public void Read(ProgressTraitment Traitement, System.Data.Common.DbConnection SqlConnection, ContexteDeLecture ContexteDeLecture, List<ChampWhere> ChampWheres)
        {
            if ((TypeRW & TypeRW.RWR) != TypeRW.RWR)
                return;
            SQLDirectReader read = new SQLDirectReader(SqlConnection);
            read.RawTraitement += new SQLDirectReader.RawTraitementEventHandler((SQLDirectReader Reader) => { Read(read, ContexteDeLecture, ChampWheres); });
            read.Execute(Traitement);
        }
        #endregion

        #region Ecriture SQL
        /// <summary>
        /// Builds the Fields to write for this node alone. Writable fields go in when changed (as
        /// judged by IsModification with the new-record flag), and unique or primary keys go in
        /// always.
        /// </summary>
        public Fields AutoFields(ContexteDeSauvegarde ContexteDeSauvegarde,bool ForceAll)
        {
            Fields fields = new Fields();
            bool bnew = false;
            // A null internal number marks a new record. This flag also decides whether
            // auto-computed fields are added at the end.
            if (this[_Comportement.NomNo_Interne] == null)
                bnew = true;

            foreach (TClassChampStruct ChampStruct in _Comportement._ChampsStructure.Values)
            {
                try
                {
                    if (ChampStruct.TypeChamp.HasFlag(TypeRW.RWW))
                    {
                        if (_TableDonnee[ChampStruct.Champ].IsModification(bnew) || ChampStruct.UseCleUnique || ChampStruct.ClePrimaire)
                        {
                            // Clé est initialisé ? on vérifie
                            Field field = null;

                            // A primary key that already holds a MagicField keeps it, and the
                            // context learns which entry that magic ID belongs to.
                            if (ChampStruct.ClePrimaire)
                            {
                                // On gère ici la clé primaire
                                if (_TableDonnee[ChampStruct.Champ]._MagicField != null)
                                {
                                    field = _TableDonnee[ChampStruct.Champ]._MagicField;
                                    ContexteDeSauvegarde.SetIDMagic(_TableDonnee[ChampStruct.Champ]._MagicField.MagicID, _TableDonnee[ChampStruct.Champ]);
                                }
                                else
                                {
                                    // For a new key, a MagicField carrying this node's magic
                                    // number stands for the value. GetMagicField creates the same
                                    // ID for the number field, so inserts and later references
                                    // agree.
                                    if (IsNew(ChampStruct.Champ))
                                    {
                                        if (_TableDonnee[ChampStruct.Champ]._MagicField == null || _TableDonnee[ChampStruct.Champ]._MagicField.MagicID != MagicNumber.Magic)
                                        {
                                            MagicField MagicField = new MagicField(ChampStruct.Champ, _TableDonnee[ChampStruct.Champ].Valeur == null ? "": _TableDonnee[ChampStruct.Champ].Valeur.ToString(), MagicNumber.Magic);
                                            _TableDonnee[ChampStruct.Champ]._MagicField = MagicField;
                                        }
                                        field = _TableDonnee[ChampStruct.Champ]._MagicField;
                                        ContexteDeSauvegarde.SetIDMagic(MagicNumber.Magic, _TableDonnee[ChampStruct.Champ]);
                                    }
                                    else
                                        field = new Field(ChampStruct.Champ, _TableDonnee[ChampStruct.Champ].Valeur.ToString());
                                }
                            }
                            else
                            {
                                // The checks run in order. An existing MagicField comes first,
                                // then null and DBNull, before any type-specific cast, so a null
                                // DateTime never reaches its cast.
                                if (_TableDonnee[ChampStruct.Champ]._MagicField != null)
                                {
                                    field = new MagicField(ChampStruct.Champ, ((Field)_TableDonnee[ChampStruct.Champ]._MagicField).Value, _TableDonnee[ChampStruct.Champ]._MagicField.MagicID);
                                }
                                else if (_TableDonnee[ChampStruct.Champ].Valeur == null || _TableDonnee[ChampStruct.Champ].Valeur == DBNull.Value)
                                {
                                    // "%nil%" is the text carried to mark a null value, here and
                                    // for DateTime.MinValue below.
                                    field = new NumField(ChampStruct.Champ, "%nil%");
                                }
                                else if (ChampStruct.Type == TClassChampStruct.TypeDeChamps.Bool)
                                {
                                    field = new NumField(ChampStruct.Champ, _TableDonnee[ChampStruct.Champ].Valeur.ToString());
                                }

                                else if (ChampStruct.Type == TClassChampStruct.TypeDeChamps.Decimal)
                                {
                                    field = new NumField(ChampStruct.Champ, StringSQL.FormatSQLDecimal((decimal)_TableDonnee[ChampStruct.Champ].Valeur));
                                }

                                else if (ChampStruct.Type == TClassChampStruct.TypeDeChamps.DateTime)
                                {
                                    if ((DateTime)_TableDonnee[ChampStruct.Champ].Valeur == DateTime.MinValue)
                                        field = new NumField(ChampStruct.Champ, "%nil%"); // on met à null 
                                    else
                                        field = new NumField(ChampStruct.Champ, StringSQL.FormatSQLDate((DateTime)_TableDonnee[ChampStruct.Champ].Valeur));
                                }

                                else if (ChampStruct.Type == TClassChampStruct.TypeDeChamps.String)
                                {
                                    string text = _TableDonnee[ChampStruct.Champ].Valeur.ToString();
                                    // For libelle, text longer than Taille is cut to Taille-1
                                    // characters plus an ellipsis: with Taille 10 and 15
                                    // characters, 9 characters plus "…" are kept. Other strings
                                    // are cut to Taille. A Taille of 0 or less means no limit.
                                    if (ChampStruct.Champ == "libelle")
                                    {
                                        int max = 0;
                                        if (ChampStruct.Taille <= 0)
                                        {
                                            max = text.Length;
                                            field = new Field(ChampStruct.Champ, text.Substring(0, Math.Min(text.Length, max)));
                                        }
                                        else
                                        {
                                            max = Convert.ToInt32(ChampStruct.Taille);
                                            if (max < text.Length)
                                            {
                                                text = text.Substring(0, Math.Min(text.Length, max - 1));
                                                text = text + "…";
                                            }
                                            field = new Field(ChampStruct.Champ, text);
                                        }
                                    }
                                    else
                                    {
                                        int max = 0;
                                        if (ChampStruct.Taille <= 0)
                                            max = text.Length;
                                        else
                                            max = Convert.ToInt32(ChampStruct.Taille);
                                        field = new Field(ChampStruct.Champ, text.Substring(0, Math.Min(text.Length, max)));
                                    }
                                }
                                else if (ChampStruct.Type == TClassChampStruct.TypeDeChamps.SmallDateTime)
                                    field = new NumField(ChampStruct.Champ, RepCommon.StringSQL.FormatSQLDateTime((DateTime)_TableDonnee[ChampStruct.Champ].Valeur));
                                else if (_TableDonnee[ChampStruct.Champ].Valeur is Enum)
                                    field = new NumField(ChampStruct.Champ, ((int)_TableDonnee[ChampStruct.Champ].Valeur).ToString());
                                else if (ChampStruct.Type == TClassChampStruct.TypeDeChamps.Double)
                                    field = new NumField(ChampStruct.Champ, RepCommon.StringSQL.FormatSQLDouble((double)_TableDonnee[ChampStruct.Champ].Valeur));
                                else if (ChampStruct.Type == TClassChampStruct.TypeDeChamps.ArrayNumeric)
                                {
                                    field = new NumField(ChampStruct.Champ, RepCommon.StringSQL.FormatSQLNumericArray((Array)_TableDonnee[ChampStruct.Champ].Valeur));
                                }
                                else
                                    field = new Field(ChampStruct.Champ, _TableDonnee[ChampStruct.Champ].Valeur.ToString());
                            }

                            fields.Add(field);
                        }
                    }
                }
                catch (Exception Exception)
                {
                    // Any failure while converting a field is rethrown with the field's name.
                    throw new logger.UEG_Exception(Exception,
                        ErreurMetier,
                        LoadResources.LoadPack.StringFormat("Erreur sur le champ {0}", ChampStruct.Champ));
                }
            }
            // For a new record, each auto-computed field adds a MagicField with its IdAuto,
            // carrying the value already gathered, or "" when that value is absent or "%nil%".
            if (_AutoCalCuls != null && _AutoCalCuls.Count >= 0 && bnew)
            {
                foreach (AutoCalCul AutoCalCul in _AutoCalCuls)
                {
                    Field Field = fields.ReturnObject(AutoCalCul.ChampAutoCalcul);
                    string str = "";
                    if (Field != null)
                    {
                        if (Field.Value != "%nil%" && Field.Value != null)
                            str = Field.Value;
                    }
                    MagicField MagicField = new MagicField(AutoCalCul.ChampAutoCalcul, str, AutoCalCul.IdAuto);
                    // Registers the field's entry under the auto-computed ID, so the context can
                    // tie that ID back to this node's data.
                    ContexteDeSauvegarde.SetIDMagic(MagicField.MagicID,_TableDonnee[AutoCalCul.ChampAutoCalcul]);
                    fields.Add(MagicField);
                }
            }
            return fields;
        }

        private void _WriteFils(BlockInstructions BlockInstructions, ContexteDeSauvegarde ContexteDeSauvegarde, List<Instruction> EnCours, bool Segmentation)
        {
            // The parent number is read once, before any child is written.
            object nointerne = this[_Comportement.NomNo_Interne];
            if (_DicTable != null)
                foreach (TClassTable ClassTable in _DicTable.Values)
                {
                    // A writable single child gets the parent's number copied into its own
                    // same-named field, if it has one, before being written.
                    if ((ClassTable.TypeRW & TypeRW.RWW) == TypeRW.RWW)
                    {
                        if (nointerne != null)
                            ClassTable._SetChamp(_Comportement.NomNo_Interne, nointerne);
                        ClassTable._Write(BlockInstructions, ContexteDeSauvegarde, EnCours, Segmentation);
                    }
                }
            if (_DicTables != null)
                foreach (TClassTables ClassTable in _DicTables.Values)
                {
                    // For list children the whole list must be flagged writable, then each element
                    // receives the parent number and is written.
                    if ((ClassTable.TypeRW & TypeRW.RWW) == TypeRW.RWW)
                        foreach (TClassTable Class in ClassTable)
                        {
                            if (nointerne != null)
                                Class._SetChamp(_Comportement.NomNo_Interne, nointerne);
                            Class._Write(BlockInstructions, ContexteDeSauvegarde, EnCours, Segmentation);
                        }
                }
        }

        /// <summary>
        /// Retourne les fields prisent en compte
        /// </summary>
        /// <returns></returns>
        public virtual BlockInstructions Write(ContexteDeSauvegarde ContexteDeSauvegarde)
        {
            // Returns null for a node not flagged for writing. Otherwise it starts an instruction
            // block whose current list comes from the context's store list.
            if ((TypeRW & TypeRW.RWW) != TypeRW.RWW)
                return null;
            BlockInstructions BlockInstructions = new BlockInstructions();
            _Write(BlockInstructions, ContexteDeSauvegarde, BlockInstructions.RetourEnCours(ContexteDeSauvegarde._ListMagasin.ToArray()), false);
            return BlockInstructions;
        }

        /// <summary>
        /// Retourne les fields prisent en compte
        /// </summary>
        /// <returns></returns>
        protected internal virtual void _Write(BlockInstructions BlockInstructions, ContexteDeSauvegarde ContexteDeSauvegarde, List<Instruction> EnCours, bool Segmentation)
        {
            // A record marked for deletion that was never saved produces nothing, and its children
            // are not written either.
            if (_A_Supprimer && IsCreation)
                return;

            _Instruction = null;

            // The first segmented node in a branch picks the instruction list, by the context's
            // store list or else by its own no_magasin value. Passing Segmentation=true keeps its
            // children in that same list.
            if (!Segmentation && ContexteDeSauvegarde.Segmentation)
            {
                if(ContexteDeSauvegarde._ListMagasin.Count > 0)
                {
                    EnCours = BlockInstructions.RetourEnCours(ContexteDeSauvegarde._ListMagasin.ToArray());
                    Segmentation = true;
                }
                else if(Comportement.IsChampExist("no_magasin"))
                {
                    object MagasinId = this["no_magasin"];
                    if(MagasinId != null)
                    {
                        long LMagasinId = System.Convert.ToInt64(MagasinId);
                        EnCours = BlockInstructions.RetourEnCours(LMagasinId);
                        Segmentation = true;
                    }
                }
            }

            Fields Fields = null;
            // Fields are built only when this node's own fields changed and its data is not
            // flagged _NotWrite, as SetNotCreation does. Children are still visited below.
            if (IsModificationChamp && !_TableDonnee._NotWrite)
                Fields = AutoFields(ContexteDeSauvegarde,false);

            if (Fields != null && Fields.Count != 0)
            {
                bool test = true;
                // A new child whose parent holds the child's number field has its instructions
                // inserted at the parent's position, which places them before the parent's. The
                // parent's insert or update then also carries the child's number field.
                if (_Parent != null && _Parent.Instruction != null && IsCreation)
                {
                    if (_Parent._Comportement.IsChampExist(_Comportement.NomNo_Interne))
                    {
                        int pos = EnCours.IndexOf(_Parent.Instruction);
                        if (pos >= 0)
                        {
                            ConstructionWrite(Fields, EnCours, pos, ContexteDeSauvegarde.ErreurStop);
                            InstructionIU InstructionParent = _Parent.Instruction as InstructionIU;
                            if (InstructionParent != null)
                            {
                                InstructionParent.Fields.Add(Fields.ReturnObject(_Comportement.NomNo_Interne));
                            }
                            test = false;
                        }
                    }
                }
                if (test)
                    ConstructionWrite(Fields, EnCours, -1, ContexteDeSauvegarde.ErreurStop);
            }
            else if (_A_Supprimer && _RefTable.TypeInsWrite == TypeInsWrite.Lien)
                ConstructionWrite(Fields, EnCours, -1, ContexteDeSauvegarde.ErreurStop);

            // on gère les enfants
            _WriteFils(BlockInstructions, ContexteDeSauvegarde, EnCours, Segmentation);

            // Raised after the children, so handlers see the instructions of the whole subtree.
            OnEvConstructionInstructions(BlockInstructions, EnCours);
        }

        protected void OnEvConstructionInstructions(BlockInstructions BlockInstructions, List<Instruction> EnCours)
        {
            if (EvConstructionInstructions != null)
                EvConstructionInstructions(this, new InstructionsEventArgs(BlockInstructions, EnCours));
        }

        protected virtual void ConstructionWrite(Fields Fields, List<Instruction> EnCours, int Pos, bool ErreurStop)
        {
            List<Instruction> Instruction = ConstructionWrite(Fields, ref Pos, ErreurStop);
            // A Pos of -1 appends. Otherwise the instructions are inserted at Pos, which the inner
            // overload may have changed; a link delete forces 0, the front of the list.
            if (Pos == -1)
                EnCours.AddRange(Instruction);
            else
                EnCours.InsertRange(Pos, Instruction);
        }

        ///<summary>
        ///<para>Write or Return InstructionUCD a full instruction list</para>  
        ///</summary>
        /// <remarks>
        /// <para>if for some reason Write Function didn't work with your code. 
        /// use GetNewList.</para> 
        /// </remarks> 
        public virtual List<Instruction> GetNewList(CMetier.ContextTransaction ContextTransaction)
        {
            // Flattens every instruction of the block returned by Write, checking for cancellation
            // between items.
            List<Instruction> ListInstuctions = new List<Instruction>();  
            foreach (var item in Write(ContextTransaction.ContextedeSauvegarde))
            {
                ContextTransaction.ContexteMetier.ProgressTraitment.CancelCheck();
                if (item.Instructions.Count > 0)
                    ListInstuctions.AddRange(item.Instructions);
            }
            return ListInstuctions;
        }

        ///<summary>
        ///<para>Create or Create a Instruction</para>  
        ///</summary>
        /// <remarks>
        /// <para>This function must be call GetNewList</para> 
        /// </remarks> 
        protected virtual List<Instruction> ConstructionWrite(Fields Fields, ref int Pos, bool ErreurStop)
        {
            // Chooses the instruction from TypeInsWrite, IsCreation and, for links, _A_Supprimer.
            // Sets _Instruction and returns a list holding it, or an empty list when no
            // instruction applies.
            List<Instruction> ListInstuction = new List<Instruction>();
            switch (_RefTable.TypeInsWrite)
            {
                case TypeInsWrite.Normal:
                    // For a new record: an insert, which takes the auto-computed fields along when
                    // there are any.
                    if (IsCreation)
                    {
                        if (_AutoCalCuls == null || _AutoCalCuls.Count == 0)
                            _Instruction = new InsInsertMagic(_Comportement.Table, Fields);
                        else
                            _Instruction = new InsInsertMagic(_Comportement.Table, Fields, _AutoCalCuls.ToArray());
                    }
                    else
                    {
                        // With no number yet, the update is addressed by the magic ID of the
                        // number's MagicField, so it refers to the record once its insert has
                        // supplied the number. Otherwise the update uses the number as text.
                        if (this[_Comportement.NomNo_Interne] == null)
                            _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, MagicNumber.CreateMagic(GetMagicField(_Comportement.NomNo_Interne).MagicID));
                        else
                            _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, Convert.ToString(this[_Comportement.NomNo_Interne]));
                        _Instruction.ErreurStop = ErreurStop;
                    }
                    break;

                // Same as Normal, except that a new record uses the insert-to-update instruction.
                case TypeInsWrite.InsertToUpdate:
                    if (IsCreation)
                    {
                        if (_AutoCalCuls == null || _AutoCalCuls.Count == 0)
                            _Instruction = new InstInsertToUpdateMagic(_Comportement.Table, Fields);
                        else
                            _Instruction = new InstInsertToUpdateMagic(_Comportement.Table, Fields, _AutoCalCuls.ToArray());
                    }
                    else
                    {
                        if (this[_Comportement.NomNo_Interne] == null)
                            _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, MagicNumber.CreateMagic(GetMagicField(_Comportement.NomNo_Interne).MagicID));
                        else
                            _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, Convert.ToString(this[_Comportement.NomNo_Interne]));
                    }
                    break;

                case TypeInsWrite.ForceNoInterne:
                    // Inserts as well when the number was set by the caller but never read. _IsNew
                    // also tests the read value for this mode.
                    if (IsCreation || GetOldValue(this.Comportement.NomNo_Interne) == null)
                    {
                        if (_AutoCalCuls == null || _AutoCalCuls.Count == 0)
                            _Instruction = new InsInsertMagic(_Comportement.Table, Fields);
                        else
                            _Instruction = new InsInsertMagic(_Comportement.Table, Fields, _AutoCalCuls.ToArray());
                    }
                    else
                    {
                        if (this[_Comportement.NomNo_Interne] == null)
                            _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, MagicNumber.CreateMagic(GetMagicField(_Comportement.NomNo_Interne).MagicID));
                        else
                            _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, Convert.ToString(this[_Comportement.NomNo_Interne]));
                        _Instruction.ErreurStop = ErreurStop;
                    }
                    
                    break;

                // Records that already exist produce no instruction.
                case TypeInsWrite.InsertOnly:
                    if (IsCreation)
                    {
                        if (_AutoCalCuls == null || _AutoCalCuls.Count == 0)
                            _Instruction = new InsInsertMagic(_Comportement.Table, Fields);
                        else
                            _Instruction = new InsInsertMagic(_Comportement.Table, Fields, _AutoCalCuls.ToArray());
                    }
                    break;

                case TypeInsWrite.Lien:
                    if (IsCreation)
                    {
                        if (_AutoCalCuls == null || _AutoCalCuls.Count == 0)
                        {
                            // A link table without its own number field is inserted as a link.
                            if (_Comportement.IsChampExist(_Comportement.NomNo_Interne))
                                _Instruction = new InsInsertMagic(_Comportement.Table, Fields);
                            else
                                _Instruction = new InstInsertLienMagic(_Comportement.Table, Fields.ToArray(), false);
                        }
                        else
                        {
                            if (_Comportement.IsChampExist(_Comportement.NomNo_Interne))
                                _Instruction = new InsInsertMagic(_Comportement.Table, Fields, _AutoCalCuls.ToArray());
                            else
                                throw new logger.UEG_Exception(ErreurMetier, LoadResources.LoadPack.Translate("AutoCalCuls n'est pas pris en charge par Lien"));
                        }
                    }
                    else if (_A_Supprimer)
                    {
                        // Link deletes go to the front of the current list.
                        Pos = 0;
                        if (_Comportement.IsChampExist(_Comportement.NomNo_Interne))
                            _Instruction = new InstructionDelete(_Comportement.Table, Convert.ToString(this[_Comportement.NomNo_Interne]));
                        else
                        {
                            string strcond = "";
                            List<Field> Champs = new List<Field>();
                            // Without a number field, the delete condition is built from the
                            // parent's number and the first child's previously read number.
                            _CalCulCondition(ref strcond, Champs, false);
                            _Instruction = new InstructionDeleteWithCondition(_Comportement.Table, strcond, Champs.ToArray(), false);
                        }
                    }
                    else
                    {
                        // associé
                        if (_Comportement.IsChampExist(_Comportement.NomNo_Interne))
                        {
                            if (this[_Comportement.NomNo_Interne] == null)
                                _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, MagicNumber.CreateMagic(GetMagicField(_Comportement.NomNo_Interne).MagicID));
                            else
                                _Instruction = new InsUpdateMagic(_Comportement.Table, Fields, Convert.ToString(this[_Comportement.NomNo_Interne]));
                            _Instruction.ErreurStop = ErreurStop;
                        }
                        else
                        {
                            string strcond = "";
                            List<Field> Champs = new List<Field>();
                            // The update condition uses the current value of the child number
                            // instead of the read one.
                            _CalCulCondition(ref strcond, Champs, true);
                            _Instruction = new InsUpdateConditionMagic(_Comportement.Table, Fields.ToArray(), strcond, Champs.ToArray(), false);
                        }
                    }

                    break;

                case TypeInsWrite.Manuel:
                    // The record's RefTable supplies the instruction.
                    _Instruction = _RefTable.OnCreateInstructionForManual(this, _Comportement.Table, Fields);
                    break;

                case TypeInsWrite.NotWrite:
                    break;

                default:
                    throw new logger.UEG_Exception(ErreurMetier,
                        LoadResources.LoadPack.StringFormat("{0} n'est pas pris en charge", _RefTable.TypeInsWrite));
            }

            if (_Instruction != null)
                ListInstuction.Add(_Instruction);
            return ListInstuction;
        }

        #endregion

        #region Access for Write/Read
        /// <summary>
        /// Indique si le champ n'a pas encore de valeur en base
        /// </summary>
        /// <param name="Nom"></param>
        /// <returns></returns>
        protected bool IsNew(string Nom)
        {
            // A record flagged _ExistBase is never new, whatever its number holds.
            if (_TableDonnee._ExistBase)
                return false;
            return _IsNew(Nom);
        }

        protected internal bool IsRefExist(string Nom)
        {
            // Ignores _ExistBase. True as soon as the field holds something other than null, "" or
            // "0".
            return !_IsNew(Nom);
        }

        protected internal bool _IsNew(string Nom)
        {
            object value = null;
            // In ForceNoInterne mode the number is judged by its read value, because the caller
            // may set the current one in advance.
            if(TypeInsWrite == TypeInsWrite.ForceNoInterne)
            {
                value = GetOldValue(Nom);
            }
            else
            {
                value = GetValue(Nom);
            }

            if (value == null)
                return true;
            string str = value.ToString();
            // The value is compared as text: 0L gives "0" and counts as new, while 12 gives "12"
            // and does not.
            if (str == "" || str == "0")
                return true;
            return false;
        }

        /// <summary>
        /// Indique que nous sommes en mode création
        /// </summary>
        public void SetCreation()
        {
            // Clearing _NotWrite and the number makes IsCreation true, and AutoFields treats the
            // record as new on the next write.
            _TableDonnee._ExistBase = false; // on force l'écriture si existbase à true l'instruction des champs est ignoré
            _TableDonnee._NotWrite = false;
            this[_Comportement.NomNo_Interne] = null;
        }

        /// <summary>
        /// Indique que nous ne sommes pas en mode création
        /// </summary>
        public void SetNotCreation(long no)
        {
            // With _NotWrite set, _Write builds no Fields for this node, but its children are
            // still written.
            _TableDonnee._NotWrite = true;
            this[_Comportement.NomNo_Interne] = no;
        }
        #endregion

        #region IDENTIFIANT


        /// <summary>
        /// Indique si l'identifiant de l'objet n'est pas connu
        /// </summary>
        public virtual bool IsCreation
        {
            // Combines the _ExistBase flag with the number test in _IsNew.
            get { return IsNew(_Comportement.NomNo_Interne); }
        }

        /// <summary>
        /// Indique si l'identifiant de l'objet est connu
        /// </summary>
        public virtual bool IsPrimaryKey
        {
            // Unlike IsCreation, ignores _ExistBase.
            get { return IsRefExist(_Comportement.NomNo_Interne); }
        }

        /// <summary>
        /// Indique si le fichier possède une clé primaire
        /// </summary>
        public bool IsFilePrimaryKey
        {
            // Checks the data table's keys, not the Comportement.
            get { return IsChampExist(_Comportement.NomNo_Interne); }
        }

        /// <summary>
        /// Retourne la clé primaire
        /// </summary>
        public virtual long? PrimaryKey
        {
            // Unboxes the stored number, so null gives a null result.
            get { return (long?)this[_Comportement.NomNo_Interne]; }
        }

        public virtual List<long> PrimaryKeys
        {
            get
            {
                List<long> ListPrimaryKeys = new List<long>();
                // The list is empty when the number is missing, otherwise it holds the one number.
                if(IsPrimaryKey)
                {
                    ListPrimaryKeys.Add((long)this[_Comportement.NomNo_Interne]);
                }
                return ListPrimaryKeys;
            }
        }
        #endregion

        /// <summary>
        /// Builds the WHERE text and the parameters for link updates and deletes: "{parent number}
        /// = {0}", then " AND {child number} = {1}" for the first child whose number field exists
        /// here. With no_cmd and no_art this gives "no_cmd = {0} AND no_art = {1}", with Fields in
        /// the same order.
        /// </summary>
        private void _CalCulCondition(ref string Query, List<Field> Fields, bool UpdateOrDelete)
        {
            bool bok = false;
            if (_Parent != null)
            {
                // A parent is required to hold the link, otherwise an exception is thrown.
                if (_Comportement.IsChampExist(_Parent.Comportement._NomNo_Interne))
                {
                    Query = string.Format("{0} = {1}", _Parent.Comportement._NomNo_Interne, "{0}");
                    Fields.Add(new Field(_Parent.Comportement._NomNo_Interne, this[_Parent.Comportement._NomNo_Interne].ToString()));
                }
                else
                    throw new logger.UEG_Exception(ErreurMetier, LoadResources.LoadPack.Translate("Le parent est incorrecte impossible de déterminé les liens de update/delete"));
            }
            foreach (TClassTable Child in GetTable())
            {
                if (_Comportement.IsChampExist(Child.Comportement._NomNo_Interne))
                {
                    // Updates match on the child number's current value, deletes on its previously
                    // read value. A null value adds no clause, but the child still counts as
                    // found.
                    if (UpdateOrDelete)
                    {
                        if (this[Child.Comportement._NomNo_Interne] != null)
                        {
                            Query = Query + string.Format(" AND {0} = {1}", Child.Comportement._NomNo_Interne, "{1}");
                            Fields.Add(new Field(Child.Comportement._NomNo_Interne, this[Child.Comportement._NomNo_Interne].ToString()));
                        }
                    }
                    else
                    {
                        if (GetOldValue(Child.Comportement._NomNo_Interne) != null)
                        {
                            Query = Query + string.Format(" AND {0} = {1}", Child.Comportement._NomNo_Interne, "{1}");
                            Fields.Add(new Field(Child.Comportement._NomNo_Interne, GetOldValue(Child.Comportement._NomNo_Interne).ToString()));
                        }
                    }
                    bok = true;
                    break;
                }
            }
            // Throws when no single child's number field exists in this table.
            if (!bok)
                throw new logger.UEG_Exception(ErreurMetier, LoadResources.LoadPack.Translate("L'enfant est incorrecte impossible de déterminé les liens de update/delete"));
        }

        /// <summary>
        /// Retourne le parent
        /// </summary>
        public TClassTable Parent { get { return _Parent; } }

        /// <summary>
        /// The live list, or null before the first AddAutoCalcul.
        /// </summary>
        public List<AutoCalCul> AutoCalCuls { get { return _AutoCalCuls; } }

        /// <summary>
        /// Retourne la colonne Supprimer
        /// </summary>
        public bool A_Supprimer
        {
            get { return _A_Supprimer; }
        }

        /// <summary>
        /// Read from the RefTable on each access, so it cannot differ from the instruction mode
        /// ConstructionWrite uses.
        /// </summary>
        protected TypeInsWrite TypeInsWrite
        {
           get { return _RefTable.TypeInsWrite; }
        }

        /// <summary>
        /// Raised by _Write after a node and its children are written, with the block and the
        /// current instruction list.
        /// </summary>
        public event EventHandler<InstructionsEventArgs> EvConstructionInstructions;

        #region Event
        /// <summary>
        /// Raised by _Implementation after a row has filled this node and before its children are
        /// filled.
        /// </summary>
        public event EventHandler<ContexteDeLecture.ContexteDeLectureEventArgs> EvImplementation;
        #endregion

        /// <summary>
        /// L'instruction en cours de construction
        /// </summary>
        public Instruction Instruction { get { return _Instruction; } }

        /// <summary>
        /// Reads and writes the shared Comportement, so setting it affects every node of the alias
        /// in the tree.
        /// </summary>
        public TypeRW TypeRW
        {
            get { return _Comportement.TypeRW; }
            set { _Comportement.TypeRW = value; }
        }

        public MagicNumber MagicNumber
        {
            get { return _MagicNumber; }
        }

        /// <summary>
        /// Index 0 is this node and any other index gives null, matching Count.
        /// </summary>
        public virtual TClassTable this[int Index]
        {
            get
            {
                if (Index == 0)
                    return this;
                return null;
            }
        }

        /// <summary>
        /// Matches on the Magic value, so an equal number from another object still finds this
        /// node.
        /// </summary>
        public virtual TClassTable this[MagicNumber MagicNumber]
            {
            get
            {
                if (this.MagicNumber.Magic == MagicNumber.Magic)
                    return this;
                return null;
            }
        }

        /// <summary>
        /// Retourne les éléments non supprimés
        /// </summary>
        public EnumerableNonQuarantaine A_Afficher
        {
            get { return _EnumerableNonQuarantaine; }
        }

        /// <summary>
        /// True when the record is not in the base, is a link marked for deletion, has a changed
        /// writable field, or has a writable child or list that reports a change, checked
        /// recursively.
        /// </summary>
        public virtual bool IsModification
        {
            get
            {
                if (!_TableDonnee._ExistBase)
                    return true;

                if(_A_Supprimer && _RefTable.TypeInsWrite == TypeInsWrite.Lien)
                {
                    return true;
                }

                // on ne nous dis pas que quelque chose a change
                foreach (TClassChampStruct ChampStrutc in _Comportement._ChampsStructure.Values)
                    if (ChampStrutc.TypeChamp.HasFlag(TypeRW.RWW) && _TableDonnee[ChampStrutc.Champ].IsModification())
                        return true;

                if (_DicTable != null)
                    foreach (TClassTable Test in _DicTable.Values)
                    {
                        if (((Test.TypeRW & TypeRW.RWW) == TypeRW.RWW) && (Test.IsModification == true))
                            return true;
                    }
                if (_DicTables != null)
                    foreach (TClassTables ClassTables in _DicTables.Values)
                    {
                        if (((ClassTables.TypeRW & TypeRW.RWW) == TypeRW.RWW) && (ClassTables.IsModification == true))
                            return true;
                    }
                return false;
            }
        }

        /// <summary>
        /// Same walk as IsModification but without the _ExistBase test, so a new record counts only
        /// if something actually changed.
        /// </summary>
        public virtual bool IsModificationChamps
        {
            get
            {
                if (_A_Supprimer && _RefTable.TypeInsWrite == TypeInsWrite.Lien)
                {
                    return true;
                }
                // on ne nous dis pas que quelque chose a change
                foreach (TClassChampStruct ChampStrutc in _Comportement._ChampsStructure.Values)
                    if (ChampStrutc.TypeChamp.HasFlag(TypeRW.RWW) && _TableDonnee[ChampStrutc.Champ].IsModification())
                        return true;

                if (_DicTable != null)
                    foreach (TClassTable Test in _DicTable.Values)
                    {
                        if (((Test.TypeRW & TypeRW.RWW) == TypeRW.RWW) && (Test.IsModificationChamps == true))
                            return true;
                    }
                if (_DicTables != null)
                    foreach (TClassTables ClassTables in _DicTables.Values)
                    {
                        if (((ClassTables.TypeRW & TypeRW.RWW) == TypeRW.RWW) && (ClassTables.IsModificationChamps == true))
                            return true;
                    }
                return false;
            }
        }

        /// <summary>
        /// Looks at this node only. _Write uses it to decide whether Fields are built.
        /// </summary>
        public virtual bool IsModificationChamp
        {
            get
            {
                if (!_TableDonnee._ExistBase)
                    return true;

                foreach (TClassChampStruct ChampStrutc in _Comportement._ChampsStructure.Values)
                    if (ChampStrutc.TypeChamp.HasFlag(TypeRW.RWW) && _TableDonnee[ChampStrutc.Champ].IsModification())
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Returns a mixed set: names of changed writable fields, plus the aliases of writable
        /// children and lists that report changes.
        /// </summary>
        public HashSet<string> GetModifiedFields()
        {
            HashSet<string> Table = new HashSet<string>();

            foreach (TClassChampStruct ChampStrutc in _Comportement._ChampsStructure.Values)
                if (ChampStrutc.TypeChamp.HasFlag(TypeRW.RWW) && _TableDonnee[ChampStrutc.Champ].IsModification())
                    Table.Add(ChampStrutc.Champ);

            if (_DicTable != null)
                foreach (var item in _DicTable)
                {
                    if (((item.Value.TypeRW & TypeRW.RWW) == TypeRW.RWW) && (item.Value.IsModificationChamps == true))
                        Table.Add(item.Key);
                }
            if (_DicTables != null)
                foreach (var item in _DicTables)
                {
                    if (((item.Value.TypeRW & TypeRW.RWW) == TypeRW.RWW) && (item.Value.IsModificationChamps == true))
                        Table.Add(item.Key);
                }
            return Table;
        }

        /// <summary>
        /// A record not in the base reports every field as changed.
        /// </summary>
        public bool IsGetModificationChamp(string Champ)
        {
            if (!_TableDonnee._ExistBase)
                return true;
            if (_TableDonnee[Champ].IsModification())
                return true;

            return false;
        }

        public Comportement Comportement
        {
            get { return _Comportement; }        
        }

        /// <summary>
        /// Looks up a field first, then a single child, then a list. An unknown name gives null.
        /// </summary>
        public object this[string Index]
        {
            get
            {
                if (_TableDonnee.ContainsKey(Index))
                    return _TableDonnee[Index.ToLower()].Valeur;
                if (_DicTable != null && _DicTable.ContainsKey(Index))
                    return _DicTable[Index];
                else if (_DicTables != null && _DicTables.ContainsKey(Index))
                    return _DicTables[Index];
                return null;
            }
            set
            {
                // Setting an existing field changes its entry's Valeur, so every node sharing that
                // entry sees the new value.
                if (_TableDonnee.ContainsKey(Index))
                    _TableDonnee[Index.ToLower()].Valeur = value;
                else
                {
                    // A node value goes to SetTableRead. Any other value creates a new lower-case
                    // field entry that the Comportement does not list.
                    TClassTable TClass = value as TClassTable;
                    if (TClass != null)
                    {
                        SetTableRead(Index, TClass);
                    }
                    else
                    {
                        _TableDonnee.Add(Index.ToLower(), new ChampDonnee());
                        _TableDonnee[Index.ToLower()].Valeur = value;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same lookup order as the indexer: field, then single child, then list.
        /// </summary>
        protected bool ContainsKey(string Index)
        {
            if (_TableDonnee.ContainsKey(Index))
                return true;
            if (_DicTable != null && _DicTable.ContainsKey(Index))
                return true;
            else if (_DicTables != null && _DicTables.ContainsKey(Index))
                return true;
            return false;
        }

        /// <summary>
        /// Force la valeur de lecture de la classTable (non sauvegardé)
        /// </summary>
        /// <param name="Champ">Champ key</param>
        /// <param name="Donnee">valeur retourné lors de lecture sql</param>
        public virtual void SetLecture(string Champ, object Donnee)
        {
            // Only fields known to the Comportement are touched. Clearing the MagicField makes the
            // next write use the plain value.
            if (_Comportement.IsChampExist(Champ))
            {
                _TableDonnee[Champ].Lecture = Donnee;
                _TableDonnee[Champ]._MagicField = null;
            }
        }

        private void _SetChamp(string Champ, object Donnee)
        {
            // Used by _WriteFils to push the parent number. Fields missing from the Comportement
            // are ignored.
            if (_Comportement.IsChampExist(Champ))
            {
                _TableDonnee[Champ].Valeur = Donnee;
            }
        }

        /// <summary>
        /// Force la valeur de lecture de la classTable (non sauvegardé)
        /// </summary>
        /// <param name="Champs">Champs key</param>
        /// <param name="Donnees">valeurs retournées lors de lecture sql</param>
        public virtual void SetLecture(string[] Champs, object[] Donnees)
        {
            // Names and values are matched by position. A name the Comportement lacks still
            // consumes its value.
            int ii = 0;
            foreach (string champ in Champs)
            {
                if (_Comportement.IsChampExist(champ))
                    _TableDonnee[champ].Lecture = Donnees[ii];
                ii++;
            }
        }

        /// <summary>
        /// Lie les champs de la classe cible à la classe
        /// </summary>
        /// <param name="Class"></param>
        /// <param name="Champ"></param>
        public void SetPointeurMemoire(TClassTable Class, string Champ)
        {
            // This node takes the other node's entry for the field, and adopts that node as parent
            // only when it has none.
            _TableDonnee[Champ] = Class._TableDonnee[Champ];
            if (_Parent == null)
                _Parent = Class;
        }

        /// <summary>
        /// Lie les champs de la classe cible à la classe avec changement du champ Pointé
        /// </summary>
        /// <param name="Class"></param>
        /// <param name="Champ"></param>
        /// <param name="ChampClass"></param>
        public void SetPointeurMemoire(TClassTable Class, string Champ, string ChampClass)
        {
            // Same as above, but this node's field points at a differently named field of the
            // other node.
            _TableDonnee[Champ] = Class._TableDonnee[ChampClass];
            if (_Parent == null)
                _Parent = Class;
        }

        /// <summary>
        /// Lie le calcul automatique de la classe cible à la classe
        /// </summary>
        /// <param name="Class"></param>
        /// <param name="Index"></param>
        /// <param name="ForceValeur"></param>
        public void SetPointeurMemoireAutoCalcul(TClassTable Class, int Index, string ForceValeur = "")
        {
            // The other node's auto-computed item gets ForceValeur. This node then shares that
            // same item object and the entry of its field.
            Class._AutoCalCuls[Index].ForceValeur = ForceValeur;
            _AutoCalCuls[Index] = Class._AutoCalCuls[Index];
            SetPointeurMemoire(Class, _AutoCalCuls[Index].ChampAutoCalcul, _AutoCalCuls[Index].ChampAutoCalcul);
        }

        /// <summary>
        /// Remet à jour les anciennes valeurs en lecture
        /// </summary>
        public virtual void SetLectureAll()
        {
            // A record marked for deletion that was never saved is left unchanged. Otherwise every
            // entry is reset and the record is flagged as existing in the base.
            if (!_A_Supprimer || _TableDonnee._ExistBase)
            {
                foreach (ChampDonnee ChampDonnee in _TableDonnee.Values)
                    ChampDonnee.SetLecture();
                _SetExisteBase();
            }
        }

        /// <summary>
        /// Permet de forcé l'ecriture en update même dans le cas de Creation, Tres dangeureux a utilisé.
        /// </summary>
        internal void _SetExisteBase()
        {
            // After this, IsNew is false for every field, so ConstructionWrite builds updates
            // instead of inserts.
            _TableDonnee._ExistBase = true;
        }

        /// <summary>
        /// Remet à jour les anciennes valeurs en lecture en cascade
        /// </summary>
        public virtual void SetLectureAllCascade(HashSet<TClassTable> HClass)
        {
            // The visited set makes shared nodes reset only once. A node already seen also stops
            // the walk into its children.
            if (!HClass.Contains(this))
            {
                SetLectureAll();
                HClass.Add(this);
            }
            else
            { return; }

            if (_DicTable != null)
                foreach (TClassTable Table in _DicTable.Values)
                    Table.SetLectureAllCascade(HClass);
            if (_DicTables != null)
                foreach (TClassTables Tables in _DicTables.Values)
                    Tables.SetLectureAllCascade(HClass);
        }

        public void AddAutoCalcul(AutoCalCul AutoCalCul)
        {
            // The list is created on first use.
            if (_AutoCalCuls == null)
                _AutoCalCuls = new List<AutoCalCul>();
            _AutoCalCuls.Add(AutoCalCul);
        }

        private void _AddTable(string Alias, TClassTable ClassTable)
        {
            // A TClassTables goes into _DicTables and any other node into _DicTable. A second
            // child with the same alias makes Dictionary.Add throw.
            TClassTables TClasses = ClassTable as TClassTables;
            if (TClasses != null)
            {
                if (_DicTables == null)
                    _DicTables = new Dictionary<string, TClassTables>();
                _DicTables.Add(Alias, TClasses);
            }
            else
            {
                if (_DicTable == null)
                    _DicTable = new Dictionary<string, TClassTable>();
                _DicTable.Add(Alias, ClassTable);
            }
        }

        /// <summary>
        /// Retourne la class demandé sous forme d'IChampDonnee 
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public object GetChampDonnee(string Index)
        {
            // Returns the ChampDonnee entry itself, which callers can share with another node
            // through SetChampDonnee.
            if (_TableDonnee.ContainsKey(Index))
                return _TableDonnee[Index.ToLower()];
            return null;
        }

        /// <summary>
        /// Indique si la donnée a été modifiée
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public bool GetIsModifDonnee(string Index)
        {
            // An unknown name counts as not modified.
            if (_TableDonnee.ContainsKey(Index) && _TableDonnee[Index.ToLower()].IsModification())
                return true;
            return false;
        }

        /// <summary>
        /// Indique si une des données a été modifiée
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public bool GetIsModifDonnee(params string[] Index)
        {
            // True as soon as one of the names is modified.
            foreach (string INdex in Index)
                if (GetIsModifDonnee(INdex))
                    return true;

            return false;
        }

        public void SetModifDonnee(string Index)
        {
            // An unknown name is ignored.
            if (_TableDonnee.ContainsKey(Index))
                _TableDonnee[Index.ToLower()].SetModification();
        }

        /// <summary>
        /// Force le changement de ChampDonnee
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="ChampDonnee"></param>
        public void SetChampDonnee(string Index, object ChampDonnee)
        {
            // Replaces the entry only when the field exists. The argument must be a ChampDonnee or
            // the cast throws.
            if (_TableDonnee.ContainsKey(Index))
                _TableDonnee[Index.ToLower()] = (ChampDonnee)ChampDonnee;
        }

        /// <summary>
        /// Current value, as opposed to GetOldValue, which returns the value last read.
        /// </summary>
        public object GetValue(string Index)
        {
            if (_TableDonnee.ContainsKey(Index))
                return _TableDonnee[Index.ToLower()].Valeur;
            return null;
        }

        public object GetOldValue(string Index)
        {
            if (_TableDonnee.ContainsKey(Index))
                return _TableDonnee[Index.ToLower()].Lecture;
            return null;
        }

        /// <summary>
        /// Checks the data table, which can also hold entries added by the indexer setter, unlike
        /// _Comportement.IsChampExist.
        /// </summary>
        public bool IsChampExist(string Index)
        {
            if (_TableDonnee.ContainsKey(Index))
                return true;
            return false;
        }

        /// <summary>
        /// Creates the MagicField on first request and caches it on the entry. The number field
        /// uses this node's magic number, so repeated requests and AutoFields all give the same ID.
        /// </summary>
        public MagicField GetMagicField(string Index)
        {
            if (_TableDonnee.ContainsKey(Index))
            {
                if (_TableDonnee[Index]._MagicField != null)
                    return _TableDonnee[Index]._MagicField;
                if(Index == _Comportement.ChampNo_Interne)
                    _TableDonnee[Index]._MagicField = new MagicField(Index, _TableDonnee[Index].Valeur != null ? _TableDonnee[Index].Valeur.ToString() : "",MagicNumber.Magic);
                else
                    _TableDonnee[Index]._MagicField = new MagicField(Index, _TableDonnee[Index].Valeur != null ? _TableDonnee[Index].Valeur.ToString() : "", MagicNumber.CreateMagic());
                return _TableDonnee[Index]._MagicField;
            }
            return null;
        }

        public bool IsMagicField(string Index)
        {
            if (_TableDonnee.ContainsKey(Index) && _TableDonnee[Index]._MagicField != null)
                return true;
            return false;
        }

        public void SetMagicField(string Index, MagicField MagicField)
        {
            if (_TableDonnee.ContainsKey(Index))
                _TableDonnee[Index]._MagicField = MagicField;
        }

        /// <summary>
        /// Returns null when the alias is not a single child.
        /// </summary>
        public TClassTable GetTable(string Index)
        {
            if (_DicTable != null && _DicTable.ContainsKey(Index))
                return _DicTable[Index];
            return null;
        }

        /// <summary>
        /// Retourne une liste d'information des référence
        /// </summary>
        public IEnumerable<TClassTable> GetTable()
        {
            // Creates an empty dictionary on first call, so callers can loop without a null check.
            if (_DicTable == null)
                _DicTable = new Dictionary<string, TClassTable>();
            return _DicTable.Values;
        }

        public TClassTables GetTables(string Index)
        {
            if (_DicTables != null && _DicTables.ContainsKey(Index))
                return _DicTables[Index];
            // A new empty list on every miss, not stored, so changes to it do not reach this node.
            return new TClassTables(); // Important soit retourner un objet vide.
        }

        /// <summary>
        /// Retourne une liste d'information des référence
        /// </summary>
        public IEnumerable<TClassTables> GetTables()
        {
            // Creates an empty dictionary on first call, so callers can loop without a null check.
            if (_DicTables == null)
                _DicTables = new Dictionary<string, TClassTables>();
            return _DicTables.Values;
        }

        public virtual TClassTable GetNo(long Index)
        {
            // The stored number must be a boxed long, because it is unboxed directly.
            object value = GetValue(_Comportement._NomNo_Interne);
            if (value != null && (long)value == Index)
                return this;
            return null;
        }

        public virtual TClassTable GetNo(string Index)
        {
            // The text is converted before comparing, so non-numeric text throws.
            long test = System.Convert.ToInt64(Index);
            object value = GetValue(_Comportement._NomNo_Interne);
            if (value != null && (long)value == test)
                return this;
            return null;
        }

        public virtual void SetTableRead(string Nom, TClassTable TClass)
        {
            // Applies only to a node flagged exactly RWR, and only for an alias already registered
            // as a single child.
            if (TClass._Comportement.TypeRW == TypeRW.RWR && _DicTable != null && _DicTable.ContainsKey(Nom))
            {
                _DicTable[Nom] = TClass;

                // The child takes this node's entry, and its own number is then written through
                // it. A child holding 42 with this node holding 7 leaves both sharing one entry
                // set to 42.
                if (_Comportement.IsChampExist(TClass._Comportement._NomNo_Interne))
                {
                    long No = (long)TClass._TableDonnee[TClass._Comportement._NomNo_Interne].Valeur;
                    TClass._TableDonnee[TClass._Comportement._NomNo_Interne] = _TableDonnee[TClass._Comportement._NomNo_Interne];
                    this[TClass._Comportement._NomNo_Interne] = No;
                }
            }
        }

        public virtual void SetTableIndependantRead(string Nom, TClassTable TClass)
        {
            if (TClass._Comportement.TypeRW == TypeRW.RWR && _DicTable != null && _DicTable.ContainsKey(Nom))
            {
                _DicTable[Nom] = TClass;

                // This node takes the child's entry, keeping the child's value as is.
                if (_Comportement.IsChampExist(TClass._Comportement._NomNo_Interne))
                {
                    _TableDonnee[TClass._Comportement._NomNo_Interne] = TClass._TableDonnee[TClass._Comportement._NomNo_Interne];
                }
            }
        }

        public virtual void SetTableWrite(string Nom, TClassTable TClass)
        {
            // Any TypeRW is accepted, but the alias must already be registered. The new child gets
            // this node as parent.
            if (_DicTable != null && _DicTable.ContainsKey(Nom))
            {
                _DicTable[Nom] = TClass;

                // laisse pas de choix on doit passer le parent dans l'objet fils idem pour Tables
                TClass._Parent = this;
                if (_Comportement.IsChampExist(TClass._Comportement._NomNo_Interne))
                {
                    // This node takes the child's entry, and that shared entry's read value is set
                    // back to the number this node had read before.
                    object Nointerne = _TableDonnee[TClass._Comportement._NomNo_Interne].Lecture;
                    _TableDonnee[TClass._Comportement._NomNo_Interne] = TClass._TableDonnee[TClass._Comportement._NomNo_Interne];
                    _TableDonnee[TClass._Comportement._NomNo_Interne]._Lecture = Nointerne;
                }
            }
        }

  

        /// <summary>
        /// Makes the child Nom a link to the record its id names: it shares this record's id
        /// field (as SetTableWrite with the child itself), so setting the id on this record
        /// points at that record, and it writes nothing of its own.
        /// </summary>
        public void SetTableWrite(string Nom)
        {
            // Nothing happens when no single child has this alias.
            TClassTable TClass = GetTable(Nom);
            if (TClass == null)
                return;
            SetTableWrite(Nom, TClass);
            TClass._TableDonnee._NotWrite = true;
        }

        public void LectureOFF()
        {
            // The default TypeRW takes the alias out of every read and write check, for all nodes
            // that share its Comportement.
            Comportement.TypeRW = default(TypeRW);
        }

        public void LectureON()
        {
            // Turns on both reading and writing for the alias.
            Comportement.TypeRW = TypeRW.RWR | TypeRW.RWW;
        }

        public void LectureON(TypeRW TypeRW)
        {
            Comportement.TypeRW = TypeRW;
        }

        public delegate void Construction(TClassTable Parent);
        /// <summary>
        /// Lets other types in the library raise EvImplementation for a given node.
        /// </summary>
        internal void OnEvImplementation(TClassTable ClassTable, ContexteDeLecture.ContexteDeLectureEventArgs ContexteDeLectureEventArgs)
        {
            if (EvImplementation != null)
                EvImplementation(ClassTable, ContexteDeLectureEventArgs);
        }

        public virtual void Delete()
        {
            // Delete() always passes true, so deletion cascades to all children.
            bool Inexistant = true;
            // Only the node on which Delete() is called gets quarantaine set to 1. Children
            // deleted by the cascade are only marked.
            if(_TableDonnee.ContainsKey("quarantaine"))
                _TableDonnee["quarantaine"].Valeur = 1;

            _A_Supprimer = true;
            Delete(Inexistant);
        }

        public virtual void Delete(bool Inexistant)
        {
            // Each single child is marked and cascades in turn. Lists receive Delete(bool) for
            // their own handling.
            if (Inexistant)
            {
                foreach (TClassTable ClassTable in GetTable())
                {
                    ClassTable._A_Supprimer = true;
                    ClassTable.Delete(Inexistant);
                }
                foreach (TClassTables ClassTables in GetTables())
                    ClassTables.Delete(Inexistant);
            }
        }

        public virtual void Restore()
        {
            // Restores this node only. Children marked by a cascading delete stay marked.
            if (_TableDonnee.ContainsKey("quarantaine"))
                _TableDonnee["quarantaine"].Valeur = 0;

            _A_Supprimer = false;
        }

        public virtual void Delete(MagicNumber MagicNumber)
        {
            // Deletes only when the magic number is this node's own.
            if (this.MagicNumber.Magic == MagicNumber.Magic)
                Delete();
        }

        public virtual void Restore(MagicNumber MagicNumber)
        {
            // Restores only when the magic number is this node's own.
            if (this.MagicNumber.Magic == MagicNumber.Magic)
                Restore();
        }

        public void Delete(TClassTable ClassTable)
        {
            Delete(ClassTable.MagicNumber);
        }

        public virtual void Restore(TClassTable ClassTable)
        {
            Restore(ClassTable.MagicNumber);
        }

        /// <summary>
        /// Prépare l'objet et ses enfants pour être enregistrés comme nouveaux
        /// </summary>
        public virtual void CloneNew()
        {
            // The record is always flagged as not in the base. Link records and non-writable nodes
            // keep their numbers and children untouched.
            _TableDonnee._ExistBase = false;
            if (_RefTable.TypeInsWrite != TypeInsWrite.Lien)
            {
                if ((TypeRW & TypeRW.RWW) == TypeRW.RWW)
                {
                    // A new identity, new auto-computed IDs and cleared read values for those
                    // fields and the number. The current number value is left as it is.
                    _MagicNumber = MagicNumber.CreateMagic();
                    if (_AutoCalCuls != null)
                    {
                        foreach(AutoCalCul AutoCalCul in _AutoCalCuls)
                        {
                            AutoCalCul.IdAuto = MagicNumber.CreateMagic().Magic;
                            SetLecture(AutoCalCul.ChampAutoCalcul, null);
                        }

                    }
                    SetLecture(_Comportement.NomNo_Interne, null);
                    // The recursion into children happens only inside the writable, non-link
                    // branch.
                    foreach (TClassTable ClassTable in GetTable())
                        ClassTable.CloneNew();
                    foreach (TClassTables ClassTables in GetTables())
                        ClassTables.CloneNew();
                }
            }
        }

        /// <summary>
        /// Like CloneNew, but children are visited whatever this node's mode. Aliases in NotClone
        /// are skipped only at this level, since each child is called with null.
        /// </summary>
        public void CloneTClassTable(HashSet<string> NotClone = null)
        {
            if (NotClone == null)
                NotClone = new HashSet<string>();
            _TableDonnee._ExistBase = false;
            if (_RefTable.TypeInsWrite != TypeInsWrite.Lien)
            {
                if ((TypeRW & TypeRW.RWW) == TypeRW.RWW)
                {
                    _MagicNumber = MagicNumber.CreateMagic();
                    if (_AutoCalCuls != null)
                    {
                        foreach (AutoCalCul AutoCalCul in _AutoCalCuls)
                        {
                            AutoCalCul.IdAuto = MagicNumber.CreateMagic().Magic;
                            SetLecture(AutoCalCul.ChampAutoCalcul, null);
                        }
                    }
                    SetLecture(_Comportement.NomNo_Interne, null);
                }
            }
            foreach (TClassTable ClassTable in GetTable())
            {
                if(!NotClone.Contains(ClassTable._RefTable.Alias))
                    ClassTable.CloneTClassTable(null);
            }
            
            foreach (TClassTables ClassTables in GetTables())
            {
                if(!NotClone.Contains(ClassTables._RefTable.Alias))
                    ClassTables.CloneTClassTable(null);
            }
        }

        public virtual void AnnuleExist()
        {
            // The writable test reads the RefTable's TypeRW, not the shared Comportement's. A
            // record flagged as existing but with a null, empty or 0 number is turned back into a
            // new one.
            if (_TableDonnee._ExistBase && (_RefTable.TypeRW & TypeRW.RWW) == TypeRW.RWW)
            {
                if (_IsNew(_Comportement.NomNo_Interne))
                {
                    _TableDonnee._ExistBase = false;
                }
            }
            // Applied to the whole subtree, whatever happened at this node.
            foreach (TClassTable ClassTable in GetTable())
            {
                ClassTable.AnnuleExist();
            }
            foreach (TClassTables ClassTables in GetTables())
            {
                ClassTables.AnnuleExist();
            }
        }
   
    }
}
