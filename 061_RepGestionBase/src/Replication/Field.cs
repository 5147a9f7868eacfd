using System;
using System.Globalization;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ d'une instruction : un nom de colonne et sa valeur, sous la forme texte que la base
    /// lit. "%nil%" is NULL. The value goes to the database as a parameter of unknown type, so
    /// the server reads it as the column's type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(UField)), XmlInclude(typeof(NumField)), XmlInclude(typeof(FieldJSON)), XmlInclude(typeof(MagicField))]
    public class Field
    {
        /// <summary>
        /// Valeur qui s'écrit NULL
        /// </summary>
        public const string NULL = "%nil%";

        /// <summary>
        /// Nom de la colonne
        /// </summary>
        [XmlAttribute("c")]
        public string Champ;

        /// <summary>
        /// Valeur, en texte ; NULL ("%nil%") pour une valeur nulle
        /// </summary>
        [XmlAttribute("v")]
        public string Value;

        public Field()
        {
        }

        public Field(string Champ)
            : this(Champ, (string)null)
        {
        }

        public Field(string Champ, string Value)
        {
            this.Champ = Champ;
            this.Value = Value ?? NULL;
        }

        /// <summary>
        /// Dates as FormatSQLDateTime writes them, numbers in invariant form, booleans as 1 or 0,
        /// enums as their number, null as NULL.
        /// </summary>
        public Field(string Champ, object Value)
            : this(Champ, ToSqlText(Value))
        {
        }

        /// <summary>
        /// Texte SQL d'une valeur, comme Field la range.
        /// </summary>
        public static string ToSqlText(object Value)
        {
            switch (Value)
            {
                case null:
                case DBNull _:
                    return NULL;
                case string s:
                    return s;
                case DateTime d:
                    return StringSQL.FormatSQLDateTime(d);
                case bool b:
                    return b ? "1" : "0";
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case decimal m:
                    return StringSQL.FormatSQLDecimal(m);
                case double f:
                    return StringSQL.FormatSQLDouble(f);
                case float g:
                    return StringSQL.FormatSQLDouble(g);
                default:
                    return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// True when the value is NULL.
        /// </summary>
        [XmlIgnore]
        public bool IsNull
        {
            get { return Value == NULL; }
        }

        /// <summary>
        /// Expression SQL qui affecte la valeur à la colonne, dans un UPDATE ("col = @p").
        /// </summary>
        internal virtual string SetExpression(OperationExecution Execution, SqlText Sql)
        {
            return Champ + " = " + Sql.Value(Execution.ValueOf(this, false));
        }

        /// <summary>
        /// Expression SQL de la valeur, dans la liste VALUES d'un INSERT.
        /// </summary>
        internal virtual string InsertExpression(OperationExecution Execution, SqlText Sql)
        {
            return Sql.Value(Execution.ValueOf(this, true));
        }

        public override string ToString()
        {
            return Champ + "=" + Value;
        }
    }
}
