namespace RepCommon
{
    /// <summary>
    /// Conditions SQL sur les codes barres (table code)
    /// </summary>
    public static class ConditionCode
    {
        /// <summary>
        /// Condition des codes d'articles (code.type: 0 the product's own code, 1 its gencod, 14
        /// and above the other article codes; 2 to 13 are codes of cards, vouchers...), on the code
        /// table of this alias.
        /// </summary>
        public static string RetourWhereArticle(string Alias)
        {
            return string.Format("({0}.type <= 1 OR {0}.type >= 14)", Alias);
        }
    }
}
