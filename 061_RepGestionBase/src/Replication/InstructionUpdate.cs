using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using LoadResources;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour d'une ligne, désignée par son numéro. The number can be a magic number, given
    /// by an earlier instruction of the operation or of the context's transaction; without a
    /// number, the value of the number column among the fields designates the row.
    /// </summary>
    [Serializable]
    public class InstructionUpdate : InstructionIU
    {
        /// <summary>
        /// Numéro de la ligne
        /// </summary>
        [XmlAttribute("n")]
        public string Numero;

        /// <summary>
        /// Numéro magique du numéro de la ligne, tant qu'il n'est pas connu ; 0 for none
        /// </summary>
        [XmlAttribute("nm"), DefaultValue(0L)]
        public long NumeroMagic;

        public InstructionUpdate()
        {
        }

        public InstructionUpdate(string Table, Field Field, object Numero)
            : this(Table, new[] { Field }, Numero)
        {
        }

        public InstructionUpdate(string Table, IEnumerable<Field> Fields, object Numero)
            : base(Table, Fields)
        {
            SetNumero(Numero);
        }

        protected InstructionUpdate(string Table, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
        }

        private void SetNumero(object Numero)
        {
            var magicNumber = Numero as MagicNumber;
            var magicField = Numero as MagicField;
            if (magicNumber != null)
                NumeroMagic = magicNumber.Magic;
            else if (magicField != null && magicField.IsPending)
                NumeroMagic = magicField.MagicID;
            else
                this.Numero = NumeroOf(Numero);
        }

        internal override string RowKey
        {
            get { return string.IsNullOrEmpty(Numero) || Numero == Field.NULL ? null : Numero; }
        }

        /// <summary>
        /// Une mise à jour sans numéro de la table du parent désigne sa ligne.
        /// </summary>
        internal override void FillParentKey(OperationExecution Execution, string Champ, string Key)
        {
            base.FillParentKey(Execution, Champ, Key);
            if (string.IsNullOrEmpty(Numero) && NumeroMagic == 0 && string.Equals(Champ, ChampInterne(), StringComparison.OrdinalIgnoreCase))
            {
                string old = Numero;
                Numero = Key;
                Execution.OnUndo(() => Numero = old);
            }
        }

        /// <summary>
        /// Numéro de la ligne, connu à l'exécution
        /// </summary>
        internal string ResolveNumero(OperationExecution Execution)
        {
            if (NumeroMagic != 0)
            {
                string value = Execution.MagicValue(NumeroMagic, ChampInterne());
                string oldNumero = Numero;
                long oldMagic = NumeroMagic;
                Numero = value;
                NumeroMagic = 0;
                Execution.OnUndo(() => { Numero = oldNumero; NumeroMagic = oldMagic; });
            }
            if (string.IsNullOrEmpty(Numero))
            {
                Field key = Fields.ReturnObject(ChampInterne());
                string value = key == null ? null : Execution.ValueOf(key, false);
                if (string.IsNullOrEmpty(value) || value == Field.NULL)
                    throw new LException("La mise à jour de {0} ne désigne pas de ligne", Table);
                return value;
            }
            return Numero;
        }

        /// <summary>
        /// Liste SET des champs écrits
        /// </summary>
        internal string Sets(OperationExecution Execution, SqlText Sql, string SkipColumn = null)
        {
            var sets = new List<string>();
            foreach (Field field in Fields)
            {
                if (SkipColumn != null && string.Equals(field.Champ, SkipColumn, StringComparison.OrdinalIgnoreCase))
                    continue;
                sets.Add(field.SetExpression(Execution, Sql));
            }
            if (sets.Count == 0)
                throw new LException("La mise à jour de {0} n'a pas de champ", Table);
            return string.Join(", ", sets);
        }

        internal override int Execute(OperationExecution Execution)
        {
            string numero = ResolveNumero(Execution);
            var sql = new SqlText();
            string sets = Sets(Execution, sql, string.IsNullOrEmpty(Numero) ? ChampInterne() : null);
            sql.Append("UPDATE " + SqlText.Identifier(Table) + " SET " + sets + " WHERE " + SqlText.Identifier(ChampInterne()) + " = " + sql.Value(numero));
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "UPDATE " + Table + " " + (NumeroMagic != 0 ? "#" + NumeroMagic : Numero);
        }
    }
}
