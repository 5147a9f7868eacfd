using System.Collections.Generic;

namespace RepMetier
{
    /// <summary>
    /// Enregistrements lus d'un alias qui ont des listes : their numbers (for the IN of the
    /// query of each list) and the records by number.
    /// </summary>
    public class InfoLecture
    {
        public readonly List<long> ListeNo = new List<long>();
        public readonly Dictionary<long, TClassTable> DicClassTable = new Dictionary<long, TClassTable>();
    }
}
