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

        /// <summary>
        /// Le membre est la clé de l'objet : PagedQuery trie sur elle faute d'autre tri.
        /// </summary>
        public bool PK { get; set; }

        public AutoSqlAttribute(string Expression, string Description = null)
        {
            this.Expression = Expression;
            this.Description = Description;
        }
    }
}
