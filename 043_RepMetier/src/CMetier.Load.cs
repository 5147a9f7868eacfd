using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using logger;
using LoadResources;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepMetier
{
	public abstract partial class CMetier : IMetier
	{
		/// <summary>
		///     indique si l'objet est en cours de lecture et si celui est a jour
		/// </summary>
		[Flags]
		public enum SqlPCState
		{
			/// <summary>
			///     pas lu
			/// </summary>
			NonLue = 0,

			/// <summary>
			///     lecture en cours
			/// </summary>
			Encours = 1,

			/// <summary>
			///     lue et fini
			/// </summary>
			Lue = 2
		}

		/// <summary>
		/// One entry per table of the object; index 0 is the principal table used for the
		/// reference, the number and deletion.
		/// </summary>
		protected internal TClassTable[] ClassTables;

		/// <summary>
		/// Passed into each new ContexteDeSauvegarde created by BeginTransation.
		/// </summary>
		protected bool ErreurStop;
		/// <summary>
		/// Held during loads and Clear, and for the whole of a save from BeginTransation to Commit
		/// or RollBack, so a load cannot run during a save.
		/// </summary>
		protected readonly object MutexRead = new object();
		private SqlPCState _SqlPCState = SqlPCState.NonLue;
        /// <summary>
        ///     Liste les champs where à utiliser à chaque chargement du metier
        /// </summary>
        internal static List<ChampWhere> _GetListe(ChampWhere[] ChampWheres)
        {
            // Always returns a new list, empty for null input, so handlers can add where entries
            // without touching the caller's array.
            var Ret = new List<ChampWhere>();
            if (ChampWheres != null)
            {
                Ret.AddRange(ChampWheres);
            }

            return Ret;
        }

        /// <param name="ContexteMetier"></param>
        /// <param name="ChampWheres"></param>
        public void Load(RepGestionBase.ContexteMetier ContexteMetier, params ChampWhere[] ChampWheres)
        {
            lock (MutexRead)
            {
                try
                {
                    // Returns with no read when the tables are not built; the state stays as it
                    // was.
                    if (ClassTables == null)
                    {
                        return;
                    }

                    // Set under the lock, so ReadStatus reads Encours while the read is running.
                    _SqlPCState = SqlPCState.Encours;
                    var Wheres = _GetListe(ChampWheres);
                    var rd = new ContexteDeLecture();
                    if (EvAvantLoad != null)
                    {
                        EvAvantLoad(this, new ContexteMetierForLoadEventArgs(ContexteMetier, this, Wheres, rd));
                    }

                    foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
                    foreach (var pm in pmA.Values)
                    {
                        pm.OnAvantLoad(ContexteMetier, this, Wheres, rd);
                    }

                    // Tables are read in array order, so each one reads with the same where list,
                    // on the context's connection (the one a step or a transaction works on).
                    foreach (var t in ClassTables)
                    {
                        t.Read(ContexteMetier.ProgressTraitment, ContexteMetier.SqlConnection, rd, Wheres);
                    }

                    // Runs after every table has read, so a where counts as used if any table
                    // consumed it.
                    ControleWhere(Wheres);


                    foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
                    foreach (var pm in pmA.Values)
                    {
                        pm.OnApresLoad(ContexteMetier, this, Wheres, rd);
                    }

                    // Only objects that found a stored row raise the after-load event.
                    if (!IsCreation())
                    {
                        EvApresLoad?.Invoke(this, new ContexteMetierForLoadEventArgs(ContexteMetier, this, Wheres, rd));
                    }

                    _SqlPCState = SqlPCState.Lue;
                }
                catch
                {
                    // On any failure the object is rebuilt empty and marked unread before the
                    // exception goes on, so no half-loaded data stays.
                    NewMetier();
                    _SqlPCState = SqlPCState.NonLue;
                    throw;
                }
            }
        }

        /// <summary>
        /// Throws when a where entry was used by no table, which catches a mistyped alias;
        /// subclasses can turn the check off with IsControleWhere.
        /// </summary>
        private void ControleWhere(List<ChampWhere> ChampWheres)
        {
            if (!IsControleWhere)
            {
                return;
            }

            foreach (var Champ in ChampWheres)
            {
                if (!Champ.USE)
                {
                    throw new UEG_Exception(ErrorCode.Critical,
                        LoadPack.StringFormat("Where d'alias inconnue ou la structure est incorrecte : {0}",
                            Champ.Alias));
                }
            }
        }


        /// <param name="ContexteMetier"></param>
        /// <param name="ClassTable"></param>
        /// <param name="ChampWheres"></param>
        protected void Load(RepGestionBase.ContexteMetier ContexteMetier, TClassTable ClassTable, params ChampWhere[] ChampWheres)
        {
            // Same sequence as the public Load, but reads one given table only.
            lock (MutexRead)
            {
                try
                {
                    _SqlPCState = SqlPCState.Encours;
                    var Wheres = _GetListe(ChampWheres);
                    var rd = new ContexteDeLecture();
                    if (EvAvantLoad != null)
                    {
                        EvAvantLoad(this, new ContexteMetierForLoadEventArgs(ContexteMetier, this, Wheres, rd));
                    }

                    foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
                    foreach (var pm in pmA.Values)
                    {
                        pm.OnAvantLoad(ContexteMetier, this, Wheres, rd);
                    }

                    ClassTable.Read(ContexteMetier.ProgressTraitment, ContexteMetier.Pool, rd, Wheres);
                    ControleWhere(Wheres);

                    foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
                    foreach (var pm in pmA.Values)
                    {
                        pm.OnApresLoad(ContexteMetier, this, Wheres, rd);
                    }

                    if (!IsCreation())
                    {
                        EvApresLoad?.Invoke(this, new ContexteMetierForLoadEventArgs(ContexteMetier, this, Wheres, rd));
                    }

                    _SqlPCState = SqlPCState.Lue;
                }
                catch
                {
                    NewMetier();
                    _SqlPCState = SqlPCState.NonLue;
                    throw;
                }
            }
        }

        /// <summary>
        ///     Chargement partiel a ajouter par les metiers qui le supporte
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="Data"></param>
        /// <param name="ChampWheres"></param>
        protected void LoadPartiel(RepGestionBase.ContexteMetier Contexte, object Data, params ChampWhere[] ChampWheres)
        {
            // Unlike Load, a failure here leaves the data as it is and resets only the read state.
            lock (MutexRead)
            {
                try
                {
                    _SqlPCState = SqlPCState.Encours;
                    _LoadPartiel(Contexte, Data, ChampWheres);
                    ControleWhere(_GetListe(ChampWheres));
                    _SqlPCState = SqlPCState.Lue;
                }
                catch
                {
                    _SqlPCState = SqlPCState.NonLue;
                    throw;
                }
            }
        }

        /// <summary>
        /// Does nothing by default; objects that support a partial load override it.
        /// </summary>
        protected virtual void _LoadPartiel(RepGestionBase.ContexteMetier Contexte, object Data, params ChampWhere[] ChampWheres)
        {
        }

        /// <summary>
        ///     indique si l'objet est en cours de lecture et si celui est a jour
        /// </summary>
        public SqlPCState ReadStatus
        {
            get { return _SqlPCState; }
        }


        protected JobTypes JobTypes
        {
            get { return _JobTypes; }
            set { _JobTypes = value; }
        }

        /// <summary>
        ///     si la segmentation est à true, on envoie dans l'instruction les magasins dont l'utilisateur et également
        ///     connecté au serveur Puis on prend la liste des magasins qui ont reçu l'instruction et on refais le message
        ///     instruction pour tout les magasins qui n'ont pas de réponse
        /// </summary>
        protected bool SegmentationMagasin
        {
            get { return _SegmentationMagasin; }
            set { _SegmentationMagasin = value; }
        }

        protected RepPriorities RepPriorities
        {
            get { return _RepPriorities; }
            set { _RepPriorities = value; }
        }

        public RepPriorities GetRepPriorities()
        {
            return _RepPriorities;
        }

        protected int TailleBlockInstructions
        {
            get { return _TailleBlockInstructions; }
            set { _TailleBlockInstructions = value; }
        }

        protected bool TransactionClient
        {
            get { return _TransactionClient; }
            set { _TransactionClient = value; }
        }
    }
}
