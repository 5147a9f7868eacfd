// Stand-in for the import settings of piu_Referencier's import engine (piu_Referencier.Utilitaire
// .OptionImp), whose engine is not part of the shipped source: how a file is read and which table
// its rows go into.
using System.Collections.Generic;
using TemplateObjet;

namespace piu_Referencier.Utilitaire
{
    /// <summary>
    /// Réglages d'importation : a CSV file whose first line names the columns, read into Table.
    /// </summary>
    public class OptionImp : SerializableXml<OptionImp>
    {
        public string Separateur = ";";

        /// <summary>
        /// Guillemet des valeurs ; "" for none
        /// </summary>
        public string Cote = "\"";

        public string Table = "";

        /// <summary>
        /// Colonnes qui désignent une ligne déjà présente, then updated rather than added; empty:
        /// the table's number column
        /// </summary>
        public List<string> Cles = new List<string>();
    }
}
