using System;
using System.Globalization;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ dont la valeur est une expression SQL (jsonb_set(...) and the like), written as a
    /// format text: "{{" and "}}" are braces, and with a magic number "{0}" is the number the
    /// replication gave for it.
    /// </summary>
    [Serializable]
    public class FieldJSON : Field
    {
        /// <summary>
        /// Numéro magique dont la valeur remplace {0} ; 0 for none
        /// </summary>
        [XmlAttribute("m")]
        public long MagicID;

        public FieldJSON()
        {
        }

        public FieldJSON(string Champ, string Expression)
            : base(Champ, Expression)
        {
        }

        public FieldJSON(string Champ, string Expression, long MagicID)
            : base(Champ, Expression)
        {
            this.MagicID = MagicID;
        }

        internal override string SetExpression(OperationExecution Execution, SqlText Sql)
        {
            return Champ + " = " + InsertExpression(Execution, Sql);
        }

        internal override string InsertExpression(OperationExecution Execution, SqlText Sql)
        {
            if (MagicID == 0)
                return Value.Replace("{{", "{").Replace("}}", "}");
            // Once the number is known the expression keeps it, so a replay gives the same result.
            string number = Execution.MagicValue(MagicID, Champ);
            string oldValue = Value;
            long oldMagic = MagicID;
            Value = Value.Replace("{0}", number.Replace("'", "''"));
            MagicID = 0;
            Execution.OnUndo(() => { Value = oldValue; MagicID = oldMagic; });
            return Value.Replace("{{", "{").Replace("}}", "}");
        }
    }
}
