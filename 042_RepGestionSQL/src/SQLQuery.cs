namespace RepGestionSQL
{
    /// <summary>
    /// Requête à exécuter par un SQLDirectReader.
    /// </summary>
    public class SQLQuery
    {
        /// <summary>
        /// Older names of the ways to run a query; both run an instruction whose result is not
        /// read.
        /// </summary>
        public enum SQLQueryTypes
        {
            Instruction = TypeQuery.NonQuery,
            ReaderNone = TypeQuery.NonQuery,
        }

        public readonly int Id;
        public readonly TypeQuery Type;
        public readonly string Query;

        public SQLQuery(int Id, TypeQuery Type, string Query)
        {
            this.Id = Id;
            this.Type = Type;
            this.Query = Query;
        }

        public SQLQuery(SQLQueryTypes Type, string Query)
            : this(0, (TypeQuery)Type, Query)
        {
        }

        public override string ToString()
        {
            return Query;
        }
    }
}
