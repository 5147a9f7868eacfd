using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using LoadResources;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction d'une opération de réplication : one change to the database, applied in the
    /// operation's transaction, then kept in the operation (with the numbers it was given) so that
    /// the operation replays the same way on another replicator. Child instructions run after
    /// it; their empty fields named as its key receive the number of the row it wrote.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(InstSQL))]
    [XmlInclude(typeof(InstructionInsert)), XmlInclude(typeof(InsInsertMagic)), XmlInclude(typeof(InstInsertLienMagic)), XmlInclude(typeof(InstMappage))]
    [XmlInclude(typeof(InstInsToUpdate)), XmlInclude(typeof(InstInsertToUpdateMagic)), XmlInclude(typeof(InstArticle))]
    [XmlInclude(typeof(InstructionUpdate)), XmlInclude(typeof(InsUpdateMagic)), XmlInclude(typeof(InstructionUpdateWithCondition))]
    [XmlInclude(typeof(InsUpdateConditionMagic)), XmlInclude(typeof(InstructionUpdateMasse))]
    [XmlInclude(typeof(InstructionDelete)), XmlInclude(typeof(InstructionDeleteWithCondition)), XmlInclude(typeof(InstructionDeleteMasse))]
    [XmlInclude(typeof(InstructionQuarantaine)), XmlInclude(typeof(InstQuanrantaineWithCondition))]
    [XmlInclude(typeof(InstBlockLienMagic)), XmlInclude(typeof(InstGeneralResync)), XmlInclude(typeof(InstrCleanRep))]
    [XmlInclude(typeof(InsertPhoto)), XmlInclude(typeof(InstPublishCritmod)), XmlInclude(typeof(InstGencodMagic))]
    [XmlInclude(typeof(InsRevEntite)), XmlInclude(typeof(InsRevUser)), XmlInclude(typeof(InsRevReglement))]
    public abstract class Instruction
    {
        private Instructions _Instructions;

        /// <summary>
        /// Table modifiée
        /// </summary>
        [XmlAttribute("t")]
        public string Table;

        /// <summary>
        /// False: an error of this instruction is logged and only this instruction is undone; the
        /// operation goes on.
        /// </summary>
        [XmlAttribute("e"), DefaultValue(true)]
        public bool Erreur = true;

        /// <summary>
        /// True: the instruction fails when it changes no row.
        /// </summary>
        [XmlAttribute("s"), DefaultValue(false)]
        public bool ErreurStop;

        /// <summary>
        /// Instruction temporaire : an operation whose instructions all have it is applied but
        /// not recorded, so it is neither kept nor sent.
        /// </summary>
        [XmlIgnore]
        public bool DNRAM;

        /// <summary>
        /// Instructions exécutées après celle-ci
        /// </summary>
        [XmlArray("sub")]
        public Instructions Instructions
        {
            get { return _Instructions ?? (_Instructions = new Instructions()); }
            set { _Instructions = value; }
        }

        public bool ShouldSerializeInstructions()
        {
            return _Instructions != null && _Instructions.Count > 0;
        }

        /// <summary>
        /// Colonne du numéro des lignes de la table
        /// </summary>
        public virtual string ChampInterne()
        {
            return "no_" + Table;
        }

        /// <summary>
        /// Numéro de la ligne écrite, once the instruction ran; null when it is not one row.
        /// </summary>
        [XmlIgnore]
        internal virtual string RowKey
        {
            get { return null; }
        }

        /// <summary>
        /// Applique l'instruction puis ses instructions filles.
        /// </summary>
        internal void Apply(OperationExecution Execution)
        {
            if (Erreur)
                Run(Execution);
            else
                Execution.TryInSavepoint(() => Run(Execution));
        }

        private void Run(OperationExecution Execution)
        {
            int rows = Execute(Execution);
            if (ErreurStop && rows == 0)
                throw new LException("L'instruction {0} n'a modifié aucune ligne", this);
            Execution.Returns.NbModifs += rows;
            if (_Instructions == null)
                return;
            string key = RowKey;
            foreach (Instruction child in _Instructions)
            {
                if (key != null)
                    child.FillParentKey(Execution, ChampInterne(), key);
                child.Apply(Execution);
            }
        }

        /// <summary>
        /// Donne aux champs vides nommés comme la clé du parent le numéro de sa ligne.
        /// </summary>
        internal virtual void FillParentKey(OperationExecution Execution, string Champ, string Key)
        {
        }

        /// <summary>
        /// Exécute l'instruction ; returns the number of rows changed.
        /// </summary>
        internal abstract int Execute(OperationExecution Execution);

        /// <summary>
        /// Oublie ce que les instructions ont retenu de la base (the columns of its tables), after
        /// the base was emptied or restored.
        /// </summary>
        public static void ClearBuffer()
        {
            OperationExecution.ClearColumns();
        }

        /// <summary>
        /// Texte d'un numéro de ligne donné en string, en nombre ou en champ.
        /// </summary>
        internal static string NumeroOf(object Numero)
        {
            var field = Numero as Field;
            if (field != null)
                return field.Value;
            return Field.ToSqlText(Numero);
        }

        /// <summary>
        /// Valeurs des champs d'une condition, dans l'ordre de {0}, {1}...
        /// </summary>
        internal static List<object> ValuesOf(OperationExecution Execution, IEnumerable<Field> Fields)
        {
            var values = new List<object>();
            if (Fields != null)
                foreach (Field field in Fields)
                    values.Add(Execution.ValueOf(field, false));
            return values;
        }

        public override string ToString()
        {
            return GetType().Name + " " + Table;
        }
    }
}
