using System.Data.Common;

namespace RepGestionSQL
{
    /// <summary>
    /// Lecteur posé sur celui d'une commande exécutée à la main : it reads as SQLDataReader does
    /// (GetString gives the text of a number, null for a NULL).
    /// </summary>
    public class DataVega : SQLDataReader
    {
        public DataVega(DbDataReader Reader)
            : base(Reader)
        {
        }
    }
}
