using System.Collections.Generic;
using ralrifen_Referencier.Common;

namespace ralrifen_Referencier.EDI
{
    /// <summary>
    /// Lecture des lignes de fichiers texte échangés
    /// </summary>
    public static class LecteurFile
    {
        /// <summary>
        /// Champs d'une ligne, as they are between the separators: "a;;b" gives "a", "", "b";
        /// an empty line gives one empty field.
        /// </summary>
        public static List<string> AvSplit(string Ligne, TSeparateur Separateur)
        {
            return new List<string>((Ligne ?? "").Split(Caractere(Separateur)));
        }

        private static char Caractere(TSeparateur Separateur)
        {
            switch (Separateur)
            {
                case TSeparateur.TABULATION:
                    return '\t';
                case TSeparateur.POINT_VIRGULE:
                    return ';';
                default:
                    return '.';
            }
        }
    }
}
