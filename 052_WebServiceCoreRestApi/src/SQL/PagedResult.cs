using System.Collections.Generic;
using System.ComponentModel;

namespace WebServiceCore.SQL
{
    /// <summary>
    /// Une page d'une liste : its rows, where it starts and, when asked, the total count.
    /// </summary>
    [Description("Page de résultats")]
    public class PagedResult<T>
    {
        [Description("Lignes de la page")]
        public List<T> Items = new List<T>();

        [Description("Première ligne de la page")]
        public int Debut;

        [Description("Nombre total de lignes (si demandé)")]
        public long? Total;
    }
}
