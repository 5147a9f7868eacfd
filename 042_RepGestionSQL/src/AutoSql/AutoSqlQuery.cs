/*
 * Turns the AutoSqlAttribute members of T into a SELECT and rebuilds T objects from the rows it
 * returns. The constructor reads the FROM text once into a table-to-alias map and collects the
 * tagged members. BuildQuery later expands the {table} and @@ references in each expression and in
 * the WHERE through Resolve. Each member becomes a column named after itself, and Fetch reads it
 * back under that name. Macros are only read while BuildQuery runs, so they must be set before it
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// SELECT built from the [AutoSql] fields and properties of T over a FROM text and a WHERE
    /// condition. In the expressions and the condition, "{table}" is the alias that table has in
    /// the FROM text, "@@Name" the expression of T's member Name, "@@macro" a value given by
    /// SetCustomMacro. Other braces ("{0}") are left for the caller's parameters.
    /// </summary>
    public class AutoSqlQuery<T> where T : new()
    {
        private class Column
        {
            public MemberInfo Member;
            public string Expression;
        }

        /// <summary>
        /// Takes the first name, or a name after JOIN or a comma, plus an optional alias with or
        /// without AS. Join keywords are refused as aliases. So "orders o LEFT JOIN lines AS l ON
        /// ..." maps orders to o and lines to l, and "orders LEFT JOIN x" does not take LEFT as an
        /// alias.
        /// </summary>
        private static readonly Regex _FromTables = new Regex(@"(?:^|\bJOIN\s+|,\s*)(?<table>[A-Za-z_][A-Za-z0-9_]*)(?:\s+(?:AS\s+)?(?<alias>(?!(?:LEFT|RIGHT|INNER|OUTER|FULL|CROSS|JOIN|ON|USING|WHERE)\b)[A-Za-z_][A-Za-z0-9_]*))?", RegexOptions.IgnoreCase);

        private readonly List<Column> _Columns = new List<Column>();
        private readonly Dictionary<string, string> _Macros = new Dictionary<string, string>();
        /// <summary>
        /// Lookups ignore case, so "{ORDERS}" finds the alias of "orders".
        /// </summary>
        private readonly Dictionary<string, string> _Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly string From;
        private readonly string Where;

        public AutoSqlQuery(string From, string Where = null)
        {
            this.From = From.Trim();
            this.Where = Where;
            foreach (Match m in _FromTables.Matches(this.From))
            {
                var table = m.Groups["table"].Value;
                // If a table appears twice, the first alias wins.
                if (!_Aliases.ContainsKey(table))
                    _Aliases.Add(table, m.Groups["alias"].Success ? m.Groups["alias"].Value : table);
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            // Fields and writable properties are taken, fields first; read-only properties are
            // left out because Fetch must set every column.
            foreach (MemberInfo member in typeof(T).GetFields(flags).Cast<MemberInfo>().Concat(typeof(T).GetProperties(flags).Where(p => p.CanWrite)))
            {
                var attribute = member.GetCustomAttribute<AutoSqlAttribute>(true);
                if (attribute != null)
                    _Columns.Add(new Column { Member = member, Expression = attribute.Expression });
            }
        }

        /// <summary>
        /// Colonne ajoutée telle quelle à la liste du SELECT (e.g. "d.no_ligvte as idticket").
        /// </summary>
        public string AddColonne { get; set; }

        /// <summary>
        /// Nom du membre marqué PK ; null if none is.
        /// </summary>
        public string GetPK()
        {
            // The attribute is read again, and the first member marked PK in field-then-property
            // order is returned.
            var column = _Columns.FirstOrDefault(c => c.Member.GetCustomAttribute<AutoSqlAttribute>(true).PK);
            return column?.Member.Name;
        }

        public void SetCustomMacro(string Name, string Value)
        {
            _Macros[Name] = Value;
        }

        private string Resolve(string text)
        {
            // An unknown {name} is returned unchanged. "{0}" never matches because a name must
            // start with a letter or underscore.
            text = Regex.Replace(text, @"\{(?<name>[A-Za-z_][A-Za-z0-9_]*)\}", m =>
            {
                string alias;
                return _Aliases.TryGetValue(m.Groups["name"].Value, out alias) ? alias : m.Value;
            });
            // Macros are looked up before members, so a macro hides a member with the same name. A
            // member's expression is expanded on its own and wrapped in brackets. For example, if
            // Total is "{lines}.qty*{lines}.price", then @@Total becomes "(l.qty*l.price)".
            return Regex.Replace(text, @"@@(?<name>[A-Za-z_][A-Za-z0-9_]*)", m =>
            {
                var name = m.Groups["name"].Value;
                string value;
                if (_Macros.TryGetValue(name, out value))
                    return value;
                var column = _Columns.FirstOrDefault(c => c.Member.Name == name);
                return column != null ? "(" + Resolve(column.Expression) + ")" : m.Value;
            });
        }

        private string BuildSelect()
        {
            // The member name is quoted as the column alias, which is the name Fetch looks up;
            // AddColonne follows the generated columns.
            return "SELECT " + string.Join(", ", _Columns.Select(c => Resolve(c.Expression) + " AS \"" + c.Member.Name + "\"")) + (string.IsNullOrEmpty(AddColonne) ? "" : ", " + AddColonne);
        }

        private string BuildWhere()
        {
            // A null or blank condition gives no WHERE clause at all.
            return string.IsNullOrWhiteSpace(Where) ? "" : " WHERE " + Resolve(Where);
        }

        public string BuildQuery()
        {
            // The FROM text goes in trimmed but not expanded.
            return BuildSelect() + " FROM " + From + BuildWhere();
        }

        /// <summary>
        /// T from the current row of a reader over BuildQuery's columns.
        /// </summary>
        public T Fetch(DbDataReader Row)
        {
            var item = new T();
            foreach (var column in _Columns)
            {
                // The reader must have a column for every tagged member, looked up by the member's
                // name.
                var value = Row.GetValue(Row.GetOrdinal(column.Member.Name));
                var field = column.Member as FieldInfo;
                var type = field != null ? field.FieldType : ((PropertyInfo)column.Member).PropertyType;
                var converted = ConvertTo(value, type);
                if (field != null)
                    field.SetValue(item, converted);
                else
                    ((PropertyInfo)column.Member).SetValue(item, converted);
            }
            (item as IAutoSqlFillExt)?.PostFill();
            return item;
        }

        private static object ConvertTo(object value, Type type)
        {
            // A null or DBNull gives the default of a non-nullable value type (0, false) and null
            // otherwise.
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            // Enums go through Int64, so a stored decimal 2 becomes the enum member with value 2.
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            // Any other mismatch goes through Convert.ChangeType with the invariant culture, and
            // it throws if the value cannot be converted.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
