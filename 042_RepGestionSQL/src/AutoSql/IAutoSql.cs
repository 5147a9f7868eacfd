namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Objet dont les champs et propriétés marqués [AutoSql] se lisent par un AutoSqlQuery.
    /// </summary>
    public interface IAutoSql
    {
    }
}
