namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Objet lu par un AutoSqlQuery qui complète ses membres une fois ses colonnes remplies
    /// (PostFill est appelé par AutoSqlQuery.Fetch après chaque ligne).
    /// </summary>
    public interface IAutoSqlFillExt : IAutoSql
    {
        void PostFill();
    }
}
