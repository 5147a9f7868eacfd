/*
 * Builds SQL command text together with its numbered parameters, so that values never have to be
 * pasted into the text. Value and Typed each append one value and return the name @pN to write
 * into the text; Value leaves strings untyped, while Typed converts unsigned numbers and enums to
 * signed ones. Format rewrites a caller's template with {n} placeholders through those same two
 * methods. CreateCommand is called once the text is complete and binds every recorded value in
 * order, marking untyped ones as Unknown for Npgsql.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using LoadResources;
using Npgsql;
using NpgsqlTypes;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Texte d'une requête écrite par une instruction, avec ses paramètres. Values of fields are
    /// parameters of unknown type (the server reads them as the type of the column they meet);
    /// the replication's own numbers are typed parameters.
    /// </summary>
    internal class SqlText
    {
        /// <summary>
        /// Accepts one name or a schema-qualified name made of letters, digits and underscores, not
        /// starting with a digit: "public.operations" passes, "no mag" fails.
        /// </summary>
        private static readonly Regex _Identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$", RegexOptions.Compiled);
        /// <summary>
        /// \G anchors the match at the index passed to Match, so only a quoted placeholder starting
        /// exactly at the current character counts.
        /// </summary>
        private static readonly Regex _QuotedPlaceholder = new Regex(@"\G'\{(\d+)\}'", RegexOptions.Compiled);
        /// <summary>
        /// An optional ":..." suffix after the number is matched and then ignored.
        /// </summary>
        private static readonly Regex _Placeholder = new Regex(@"\G\{(\d+)(:[^}]*)?\}", RegexOptions.Compiled);

        private readonly StringBuilder _Text = new StringBuilder();
        /// <summary>
        /// The key is the value and the flag is true for a typed parameter; the list index gives
        /// the parameter's number.
        /// </summary>
        private readonly List<KeyValuePair<object, bool>> _Values = new List<KeyValuePair<object, bool>>();

        public SqlText()
        {
        }

        public SqlText(string Text)
        {
            _Text.Append(Text);
        }

        public SqlText Append(string Text)
        {
            _Text.Append(Text);
            return this;
        }

        /// <summary>
        /// Paramètre d'une valeur de champ ; NULL for Field.NULL.
        /// </summary>
        public string Value(string Value)
        {
            // NULL is written as a literal without adding a parameter, so the numbering of later
            // parameters does not move.
            if (Value == Field.NULL || Value == null)
                return "NULL";
            _Values.Add(new KeyValuePair<object, bool>(Value, false));
            return "@p" + (_Values.Count - 1);
        }

        /// <summary>
        /// Paramètre typé par sa valeur .NET
        /// </summary>
        public string Typed(object Value)
        {
            switch (Value)
            {
                case ulong u:
                    // The bits are kept, so a ulong above long.MaxValue becomes a negative long.
                    Value = unchecked((long)u);
                    break;
                case uint ui:
                    Value = (long)ui;
                    break;
                case ushort us:
                    Value = (int)us;
                    break;
                case Enum e:
                    Value = Convert.ToInt64(e);
                    break;
            }
            // A null value is sent as DBNull.Value.
            _Values.Add(new KeyValuePair<object, bool>(Value ?? DBNull.Value, true));
            return "@p" + (_Values.Count - 1);
        }

        /// <summary>
        /// Nom de table ou de colonne, refusé s'il n'en a pas la forme.
        /// </summary>
        public static string Identifier(string Name)
        {
            // Only names matching the pattern are returned, so they can be placed directly into
            // the text.
            if (Name == null || !_Identifier.IsMatch(Name))
                throw new LException("Nom de table ou de colonne invalide : «{0}»", Name);
            return Name;
        }

        /// <summary>
        /// Texte SQL écrit par l'appelant, dont {0}, {1}... sont les valeurs données : a
        /// placeholder alone or alone in quotes becomes a parameter (a string of unknown type,
        /// another value typed by its .NET type), one inside a longer quoted text is written
        /// there with its quotes doubled. "{{" and "}}" are braces.
        /// </summary>
        public string Format(string Template, IList<object> Values)
        {
            if (string.IsNullOrEmpty(Template))
                return Template;
            var result = new StringBuilder();
            bool inQuote = false;
            int i = 0;
            while (i < Template.Length)
            {
                char c = Template[i];
                // The opening quote of '{n}' is tried first, and the quotes are dropped: "code =
                // '{0}'" with "A" gives "code = @p0".
                if (!inQuote && c == '\'')
                {
                    Match quoted = _QuotedPlaceholder.Match(Template, i);
                    if (quoted.Success)
                    {
                        result.Append(Parameter(ArgumentOf(Values, quoted.Groups[1].Value)));
                        i += quoted.Length;
                        continue;
                    }
                }
                // Any other quote toggles the state; a doubled '' inside a text toggles twice, so
                // it stays inside the quote.
                if (c == '\'')
                {
                    inQuote = !inQuote;
                    result.Append(c);
                    i++;
                    continue;
                }
                if (c == '{' && i + 1 < Template.Length && Template[i + 1] == '{')
                {
                    result.Append('{');
                    i += 2;
                    continue;
                }
                if (c == '}' && i + 1 < Template.Length && Template[i + 1] == '}')
                {
                    result.Append('}');
                    i += 2;
                    continue;
                }
                if (c == '{')
                {
                    Match placeholder = _Placeholder.Match(Template, i);
                    // When the brace does not start a placeholder, it is copied as is.
                    if (placeholder.Success)
                    {
                        object value = ArgumentOf(Values, placeholder.Groups[1].Value);
                        // Inside a longer quoted text, the value becomes literal text: "LIKE
                        // '{0}%'" with "O'B" gives "LIKE 'O''B%'", and Field.NULL gives nothing.
                        if (inQuote)
                        {
                            string text = Field.ToSqlText(value);
                            result.Append(text == Field.NULL ? "" : text.Replace("'", "''"));
                        }
                        else
                            result.Append(Parameter(value));
                        i += placeholder.Length;
                        continue;
                    }
                }
                result.Append(c);
                i++;
            }
            return result.ToString();
        }

        private string Parameter(object Value)
        {
            var text = Value as string;
            // Strings and null go through Value, so null becomes the literal NULL and a string an
            // untyped parameter.
            if (text != null || Value == null)
                return this.Value(text);
            return Typed(Value);
        }

        private static object ArgumentOf(IList<object> Values, string Index)
        {
            int n = int.Parse(Index);
            // A placeholder whose index exceeds the given values is an error rather than being
            // left in the text.
            if (Values == null || n >= Values.Count)
                throw new LException("La condition attend une valeur {{{0}}} qui n'est pas donnée", n);
            return Values[n];
        }

        public DbCommand CreateCommand(DbConnection Connection)
        {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = _Text.ToString();
            // A timeout of 0 lets the command wait without limit.
            command.CommandTimeout = 0;
            for (int i = 0; i < _Values.Count; i++)
            {
                DbParameter parameter = command.CreateParameter();
                // The name has no "@" and matches the "@pN" written by Value and Typed for the
                // same index.
                parameter.ParameterName = "p" + i;
                parameter.Value = _Values[i].Key;
                // An untyped field value is sent as Unknown, so the server reads it as the type of
                // the column it meets.
                if (!_Values[i].Value && parameter is NpgsqlParameter npgsql)
                    npgsql.NpgsqlDbType = NpgsqlDbType.Unknown;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public override string ToString()
        {
            // Returns only the text, without the parameter values; the error messages of Execute
            // and Scalar use it.
            return _Text.ToString();
        }
    }
}
