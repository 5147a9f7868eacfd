using System;

namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Expression SQL qui remplit le champ ou la propriété, "{table}" standing for the alias of
    /// that table in the query, for example "{membre}.flag".
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AutoSqlAttribute : Attribute
    {
        public readonly string Expression;
        public readonly string Description;

        public AutoSqlAttribute(string Expression, string Description = null)
        {
            this.Expression = Expression;
            this.Description = Description;
        }
    }
}
