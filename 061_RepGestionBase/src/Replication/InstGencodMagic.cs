using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Code d'un article (table code) lié à un modèle-critère et une taille par critcode. A new
    /// code whose text is already there with the same type takes that row (the code moves); else
    /// the row is inserted. A code with its number is updated, or inserted with it where it is
    /// missing (replayed on another replicator). The code's critcode row then gets this critmod
    /// and size, or is inserted with a number kept in the instruction.
    /// </summary>
    [Serializable]
    public class InstGencodMagic : InstructionInsert
    {
        private string _NoCode;

        /// <summary>
        /// Champs calculés à l'insertion (see AutoCalCul); not kept in the operation, whose
        /// fields have the values given.
        /// </summary>
        [XmlIgnore]
        public readonly List<AutoCalCul> AutoCalCuls = new List<AutoCalCul>();

        /// <summary>
        /// Modèle-critère du code, or its magic number while it is not saved
        /// </summary>
        [XmlElement("cm")]
        public MagicField CritMod;

        [XmlAttribute("lt")]
        public long No_LibTaille;

        /// <summary>
        /// Numéro de la ligne critcode insérée, once given
        /// </summary>
        [XmlAttribute("cc")]
        public string NoCritCode;

        public InstGencodMagic()
        {
        }

        public InstGencodMagic(IEnumerable<Field> Fields, MagicField CritMod, long No_LibTaille)
            : base("code", Fields)
        {
            this.CritMod = CritMod;
            this.No_LibTaille = No_LibTaille;
        }

        internal override string RowKey
        {
            get { return _NoCode; }
        }

        private bool IsKey(Field Field)
        {
            return string.Equals(Field.Champ, ChampInterne(), StringComparison.OrdinalIgnoreCase);
        }

        private Field Champ(string Nom)
        {
            return Fields.FirstOrDefault(f => string.Equals(f.Champ, Nom, StringComparison.OrdinalIgnoreCase));
        }

        internal override int Execute(OperationExecution Execution)
        {
            AutoCalCul.Apply(AutoCalCuls, this, Execution);
            Field key = Fields.FirstOrDefault(IsKey);
            var pending = key as MagicField;
            string noCode = key == null || key.Value == "" ? null : Execution.ValueOf(key, false);
            int rows;
            if (noCode == null)
            {
                Field code = Champ("code"), type = Champ("type");
                if (code != null && type != null && !code.IsNull)
                {
                    var select = new SqlText("SELECT no_code::text FROM code WHERE trim(code) = trim(");
                    select.Append(select.Value(Execution.ValueOf(code, false))).Append(") AND type = ").Append(select.Value(Execution.ValueOf(type, false))).Append(" ORDER BY no_code LIMIT 1");
                    noCode = (string)Execution.Scalar(select);
                }
                if (noCode == null)
                {
                    rows = base.Execute(Execution);
                    noCode = base.RowKey;
                }
                else
                {
                    if (pending != null)
                    {
                        Execution.SetValue(pending, noCode);
                        Execution.SetMagic(pending.MagicID, noCode);
                        Execution.Returns.AddMagic(pending.MagicID, Table, pending.Champ, noCode);
                    }
                    rows = Update(Execution, noCode);
                }
            }
            else
                rows = Update(Execution, noCode);
            _NoCode = noCode;
            Execution.OnUndo(() => _NoCode = null);
            return rows + Lien(Execution, noCode);
        }

        /// <summary>
        /// Écrit les champs dans la ligne du code; inserts it with its number when it is missing.
        /// </summary>
        private int Update(OperationExecution Execution, string NoCode)
        {
            var update = new SqlText();
            var sets = new List<string>();
            foreach (Field field in Fields)
            {
                if (!IsKey(field))
                    sets.Add(field.SetExpression(Execution, update));
            }
            if (sets.Count > 0)
            {
                update.Append("UPDATE code SET " + string.Join(", ", sets) + " WHERE no_code = ").Append(update.Value(NoCode));
                int rows = Execution.Execute(update);
                if (rows > 0)
                    return rows;
            }
            else
            {
                var exists = new SqlText("SELECT 1 FROM code WHERE no_code = ");
                exists.Append(exists.Value(NoCode));
                if (Execution.Scalar(exists) != null)
                    return 0;
            }
            return base.Execute(Execution);
        }

        /// <summary>
        /// Lie le code au modèle-critère et à la taille.
        /// </summary>
        private int Lien(OperationExecution Execution, string NoCode)
        {
            string critmod = Execution.ValueOf(CritMod, false);
            var find = new SqlText("SELECT no_critcode::text FROM critcode WHERE no_code = ");
            find.Append(find.Value(NoCode)).Append(" ORDER BY no_critcode LIMIT 1");
            string found = (string)Execution.Scalar(find);
            var sql = new SqlText();
            if (found != null)
            {
                sql.Append("UPDATE critcode SET no_critmod = ").Append(sql.Value(critmod)).Append(", no_libtaille = ").Append(sql.Typed(No_LibTaille))
                    .Append(" WHERE no_critcode = ").Append(sql.Value(found));
                return Execution.Execute(sql);
            }
            if (string.IsNullOrEmpty(NoCritCode))
            {
                NoCritCode = Execution.NewId("critcode");
                Execution.OnUndo(() => NoCritCode = null);
            }
            sql.Append("INSERT INTO critcode (no_critcode, no_critmod, no_code, no_libtaille) VALUES (").Append(sql.Value(NoCritCode)).Append(", ")
                .Append(sql.Value(critmod)).Append(", ").Append(sql.Value(NoCode)).Append(", ").Append(sql.Typed(No_LibTaille)).Append(")");
            int rows = Execution.Execute(sql);
            Execution.Returns.AddMagic(0, "critcode", "no_critcode", NoCritCode);
            return rows;
        }

        public override string ToString()
        {
            return "GENCOD " + Table;
        }
    }
}
