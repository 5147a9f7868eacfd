/*
 * A control that searches typed words across several queries and shows the matches as an HTML list
 * in an embedded browser. Pressing Enter calls Search, which splits and lowercases the words and
 * takes one pooled connection. It runs each subclass query through Run until the row limit is
 * reached, and always hands the connection back. Run builds one SQL statement per query from its
 * select and search fields, and passes each row to the subclass's FormatAnswer, which may use
 * HighLight and the classes from GetCSS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Text;
using System.Windows.Forms;
using LoadResources;
using MelnoBex;
using RepGestionSQL;
using TemplateObjet;

namespace LienSGBDM.UIs
{
    /// <summary>
    /// Searches words typed by the user in several queries of the client's database and shows the
    /// rows found as HTML: each row must contain every word in one of the query's searched
    /// fields (case ignored). Subclasses give the queries, the searched fields and the HTML of a
    /// row.
    /// </summary>
    public abstract class SqlSearcher : VUserControl
    {
        readonly TextBox _Words = new TextBox { Dock = DockStyle.Top };
        readonly VegaGecko64.WebBrowser _Answers = new VegaGecko64.WebBrowser { Dock = DockStyle.Fill };

        /// <summary>
        /// Most rows shown for one search.
        /// </summary>
        public int NbMaxAnswer { get; set; } = 500;

        /// <summary>
        /// HTML of the last search.
        /// </summary>
        public string Html { get; private set; } = "";

        protected SqlSearcher()
        {
            Controls.Add(_Answers);
            Controls.Add(_Words);
            _Words.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    // Marking the key handled stops it from going on to the box's default
                    // handling.
                    e.Handled = true;
                    Search(_Words.Text);
                }
            };
        }

        protected abstract SQLSelectQuery[] GetSqlQueries();

        protected abstract string[] GetSqlSearchFields(SQLSelectQuery Query);

        protected abstract void FormatAnswer(StringBuilder HTMLOut, Dictionary<string, bool> SearchedWords, IDataReader Result);

        protected virtual void GetCSS(StringBuilder HTMLOut)
        {
            HTMLOut.AppendLine("body { font-family: sans-serif; font-size: 9pt; }");
            HTMLOut.AppendLine(".ipt { background: #dde8ff; font-weight: bold; }");
            // HighLight wraps matches in the hl class, so an override of this method keeps the
            // highlighting only if it defines hl too.
            HTMLOut.AppendLine(".hl { background: #ffff80; }");
        }

        /// <summary>
        /// The text HTML-encoded, the searched words in it highlighted.
        /// </summary>
        protected string HighLight(Dictionary<string, bool> SearchedWords, string Text)
        {
            // A null text gives an empty string.
            Text = Text ?? "";
            var result = new StringBuilder();
            int i = 0;
            while (i < Text.Length)
            {
                string found = null;
                // At each position the longest word that matches there wins, compared ordinally
                // with case ignored. With words {"ab", "abc"}, the text "xABCd" gives x, then an
                // hl span around ABC, then d.
                foreach (string word in SearchedWords.Keys)
                    if (word.Length > 0 && i + word.Length <= Text.Length && string.Compare(Text, i, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                        && (found == null || word.Length > found.Length))
                        found = word;
                if (found == null)
                {
                    // Unmatched text is encoded one character at a time, so it is always escaped
                    // as well.
                    result.Append(WebUtility.HtmlEncode(Text[i].ToString()));
                    i++;
                }
                else
                {
                    result.Append("<span class=\"hl\">").Append(WebUtility.HtmlEncode(Text.Substring(i, found.Length))).Append("</span>");
                    i += found.Length;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Runs the search of the words and shows its rows; returns how many were found.
        /// </summary>
        public int Search(string Words)
        {
            var words = new Dictionary<string, bool>();
            // Words are split on spaces and tabs and lowercased; the dictionary keeps each only
            // once, so "Bois bois" searches a single word.
            foreach (string word in (Words ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                words[word.ToLowerInvariant()] = true;

            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><style>");
            GetCSS(html);
            html.AppendLine("</style></head><body><ul>");
            int found = 0;
            // With no word, no query runs and the page shows the no-answer line.
            if (words.Count > 0)
            {
                var traitment = new ProgressTraitment();
                DbConnection connection = SGBDM.ListeConnexions.GetConnection(traitment);
                try
                {
                    foreach (SQLSelectQuery query in GetSqlQueries())
                    {
                        // Each query gets only the rows still allowed: with 500 allowed and 480
                        // found by the first query, the second runs with LIMIT 20. Once the limit
                        // is reached, later queries are skipped.
                        if (found >= NbMaxAnswer)
                            break;
                        found += Run(connection, query, words, html, NbMaxAnswer - found);
                    }
                }
                finally
                {
                    // The connection is handed back even when a query or FormatAnswer throws.
                    SGBDM.ListeConnexions.Delock(connection);
                }
            }
            if (found == 0)
                html.AppendLine("<li>" + WebUtility.HtmlEncode(LoadPack.Translate("Aucune réponse")) + "</li>");
            html.AppendLine("</ul></body></html>");
            // Html is set before loading, so it always holds the page being shown.
            Html = html.ToString();
            _Answers.LoadHtml(Html);
            return found;
        }

        private int Run(DbConnection Connection, SQLSelectQuery Query, Dictionary<string, bool> Words, StringBuilder Html, int Max)
        {
            using (DbCommand command = Connection.CreateCommand())
            {
                var select = new List<string>();
                foreach (string field in Query.GetSelectFieldsCopy())
                    select.Add("COALESCE(CAST(" + field + " AS text), '')");
                var where = new List<string>();
                int n = 0;
                foreach (string word in Words.Keys)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "w" + n;
                    // Backslash is escaped first, then % and _, so the word matches literally
                    // inside the %…% pattern: the word 10% becomes %10\%%.
                    parameter.Value = "%" + word.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
                    command.Parameters.Add(parameter);
                    var any = new List<string>();
                    foreach (string field in GetSqlSearchFields(Query))
                        any.Add("CAST(" + field + " AS text) ILIKE @w" + n);
                    where.Add("(" + string.Join(" OR ", any) + ")");
                    n++;
                }
                command.CommandText = "SELECT " + string.Join(", ", select) + " FROM " + Query.FromClause
                    + " WHERE " + string.Join(" AND ", where) + " LIMIT " + Max;
                int count = 0;
                using (DbDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        Html.AppendLine("<li>");
                        FormatAnswer(Html, Words, reader);
                        Html.AppendLine("</li>");
                        count++;
                    }
                return count;
            }
        }
    }
}
