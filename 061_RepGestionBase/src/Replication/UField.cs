using System;
using System.Xml.Serialization;
using LoadResources;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ d'une mise à jour relative : la colonne reçoit son ancienne valeur combinée à la
    /// valeur par Action ("+" adds, "|" sets bits...). Without an Action it is an ordinary field.
    /// </summary>
    [Serializable]
    public class UField : Field
    {
        /// <summary>
        /// Opérateur SQL qui combine l'ancienne valeur et la nouvelle
        /// </summary>
        [XmlAttribute("a")]
        public string Action;

        /// <summary>
        /// Valeur prise pour l'ancienne quand elle est NULL ; empty keeps NULL
        /// </summary>
        [XmlAttribute("n")]
        public string ValeurSiNull = "";

        public UField()
        {
        }

        public UField(string Champ, object Value, string Action)
            : base(Champ, Value)
        {
            this.Action = Action;
        }

        public UField(string Champ, object Value, string Action, string ValeurSiNull)
            : this(Champ, Value, Action)
        {
            this.ValeurSiNull = ValeurSiNull ?? "";
        }

        internal override string SetExpression(OperationExecution Execution, SqlText Sql)
        {
            if (string.IsNullOrEmpty(Action))
                return base.SetExpression(Execution, Sql);
            if (!IsOperator(Action))
                throw new LException("Opérateur «{0}» non reconnu sur le champ {1}", Action, Champ);
            string old = string.IsNullOrEmpty(ValeurSiNull) ? Champ : "COALESCE(" + Champ + ", " + Sql.Value(ValeurSiNull) + ")";
            return Champ + " = " + old + " " + Action + " " + Sql.Value(Execution.ValueOf(this, false));
        }

        private static bool IsOperator(string action)
        {
            switch (action)
            {
                case "+":
                case "-":
                case "*":
                case "/":
                case "|":
                case "&":
                case "#":
                case "||":
                    return true;
                default:
                    return false;
            }
        }
    }
}
