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
        /// The default constructor builds the tables at once.
        /// </summary>
        public CMetier() : this(true)
        {
        }

        /// <summary>
        /// Log name; by default it is the runtime class name.
        /// </summary>
        protected virtual string Journal => GetType().Name;

        private bool _IsClone;

        /// <summary>
        ///     Permet de savoir si l'objet métier est un clone
        /// </summary>
        public bool IsClone
        {
            get { return _IsClone; }
        }

        /// <summary>
        ///     Classe qui regroupe les données du contexte d'execution de cette classe metier
        /// </summary>
        protected ContexteCMetier _ContexteCMetier = new ContexteCMetier();

        /// <summary>
        /// When true, Commit moves the progress to the next step if one is left.
        /// </summary>
        public bool ActiveAutoStepIndex = true;

        public readonly logger.ULog Logs;

        protected bool IsControleWhere = true;
        private bool _TransactionClient = true;
        private RepPriorities _RepPriorities = RepPriorities.Technique;
        private JobTypes _JobTypes = JobTypes.Command_Instruction;

        /// <summary>
        /// Zero means every instruction set goes in one send; see SauvegardeParBlock.
        /// </summary>
        private int _TailleBlockInstructions;

        /// <summary>
        ///     si la segmentation est à true, on envoie dans l'instruction les magasins dont l'utilisateur et également
        ///     connecté au serveur Puis on prend la liste des magasins qui ont reçu l'instruction et on refais le message
        ///     instruction pour tout les magasins qui n'ont pas de réponse
        /// </summary>
        private bool _SegmentationMagasin = true;

        public abstract List<int> ListCheckData(RepGestionBase.ContexteMetier ContexteMetier);

        protected abstract TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier);

        /// <param name="Init"></param>
        public CMetier(bool Init)
        {
            Logs = logger.ULog.AppLog.OpenLog(Journal);
            if (Init)
            {
                NewMetier();
            }
        }

        /// <summary>
        ///     Constructeur à un parametre qui permet d'envoyer les sendres à notre metier
        /// </summary>
        /// <param name="PluginMetiers"></param>
        public CMetier(IEnumerable<PluginMetier> PluginMetiers) : this(false)
        {
            if (PluginMetiers != null)
            {
                foreach (var PluginMetier in PluginMetiers)
                {
                    AddPlugin(PluginMetier);
                }
            }

            NewMetier();
        }

        /// <summary>
        ///     Constructeur à deux parametres qui permet d'envoyer les sendres à notre metier
        /// </summary>
        /// <param name="PluginMetiers"></param>
        /// <param name="Init"></param>
        public CMetier(IEnumerable<PluginMetier> PluginMetiers, bool Init) : this(false)
        {
            if (PluginMetiers != null)
            {
                foreach (var PluginMetier in PluginMetiers)
                {
                    AddPlugin(PluginMetier);
                }
            }

            if (Init)
            {
                NewMetier();
            }
        }


        public void NewMetier()
        {
            NewMetier(null);
        }

        /// <summary>
        ///     Réinitialise l'instance de l'objet metier
        /// </summary>
        public virtual void NewMetier(TClassTable Parent)
        {
            if (Parent != null)
            {
                _ContexteCMetier = Parent._ContexteCMetier;
            }

            ClassTables = NewClass(Parent, _ContexteCMetier);
            if (EvInitialisation != null)
            {
                EvInitialisation(this, new MetierEventArgs(this));
            }

            foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
            foreach (var pm in pmA.Values)
            {
                pm.OnInitialisation(this);
            }
        }

        /// <summary>
        ///     Retourne true si il faut sauvegarder
        /// </summary>
        /// <returns></returns>
        public virtual bool IsModification()
        {
            EvMiseAjourVariable?.Invoke(this, new MetierEventArgs(this));
            foreach (var t in ClassTables)
            {
                if (t.IsModification)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Like IsModification but tests changes to field values only.
        /// </summary>
        public virtual bool IsChanged()
        {
            EvMiseAjourVariable?.Invoke(this, new MetierEventArgs(this));
            foreach (var t in ClassTables)
            {
                if (t.IsModificationChamps)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Retourne true si c'est une création
        /// </summary>
        /// <returns></returns>
        public virtual bool IsCreation()
        {
            foreach (var t in ClassTables)
            {
                if (t.IsCreation)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool IsFilePrimaryKey()
        {
            foreach (var t in ClassTables)
            {
                if (t.IsFilePrimaryKey)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Supprime tout les modifications que l'on à fait sur les classtables
        /// </summary>
        protected virtual void Clear(TClassTable ClassTable)
        {
            lock (MutexRead)
            {
                ClassTable.Clear();
            }
        }

        /// <summary>
        ///     Modifie la clé primaire, chaque clase table aura donc sa clé primaire à zero
        /// </summary>
        public virtual void CloneNew()
        {
            _IsClone = true;
            foreach (var t in ClassTables)
            {
                if (t._RefTable.TypeInsWrite != TypeInsWrite.Lien && (t.TypeRW & TypeRW.RWW) == TypeRW.RWW)
                {
                    t.CloneNew();
                }
            }

            foreach (var pmA in _ContexteCMetier.PluginMetiers.Values)
            foreach (var pm in pmA.Values)
            {
                pm.OnClone(this);
            }
        }

        /// <summary>
        /// Null when there are no tables; Load(long) then builds a where from null names.
        /// </summary>
        public string GetPrincipalTable()
        {
            if (ClassTables != null && ClassTables.Length > 0)
            {
                return ClassTables[0]._RefTable.Table;
            }

            return null;
        }

        public string GetPrincipalAlias()
        {
            if (ClassTables != null && ClassTables.Length > 0)
            {
                return ClassTables[0]._RefTable.Alias;
            }

            return null;
        }

        public MagicField GetPrincipalMagicField(string index)
        {
            if (ClassTables != null && ClassTables.Length > 0)
            {
                return ClassTables[0].GetMagicField(index);
            }

            return null;
        }


        /// <summary>
        /// Builds a where such as "a.no_article = 42" for alias "a", table "article" and number 42.
        /// </summary>
        public void Load(RepGestionBase.ContexteMetier ContexteMetier, long numero)
        {
            Load(ContexteMetier, new ChampWhere(GetPrincipalAlias(),
                string.Format("{0}.no_{1} = {2}", GetPrincipalAlias(), GetPrincipalTable(), numero)));
        }

        /// <summary>
        ///     Retourne la chaine ou "" si elle est null
        /// </summary>
        /// <param name="champ"></param>
        /// <returns></returns>
        public string NotNull(string champ)
        {
            if (champ == null)
            {
                return "";
            }

            return champ;
        }
    }
}
