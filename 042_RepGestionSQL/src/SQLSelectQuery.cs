using System.Collections.Generic;

namespace RepGestionSQL
{
    /// <summary>
    /// A SELECT built by parts: its fields in order, its FROM clause, and a number telling the
    /// kind of row it gives (for a searcher that runs several).
    /// </summary>
    public class SQLSelectQuery
    {
        public readonly int Type;

        readonly List<string> _SelectFields = new List<string>();

        /// <summary>
        /// Tables and joins, without the word FROM.
        /// </summary>
        public string FromClause = "";

        public SQLSelectQuery(int Type)
        {
            this.Type = Type;
        }

        public void AddSelectField(string Field)
        {
            _SelectFields.Add(Field);
        }

        public string[] GetSelectFieldsCopy()
        {
            return _SelectFields.ToArray();
        }
    }
}
