namespace piu_Referencier2020.Utilitaire
{
    /// <summary>
    /// Champ d'un fichier fournisseur: where a value (Nom: "Code", "Libelle", ...) is found on a
    /// line. Colonne is the field's number, from 1 (0: the value is not in the file); Debut and
    /// Fin keep only characters Debut to Fin of that field, from 1 (0: from the start, to the end).
    /// </summary>
    public class InfoChamp
    {
        public string Nom = "";
        public int Colonne;
        public int Debut;
        public int Fin;

        /// <summary>
        /// La valeur du champ dans les colonnes d'une ligne, trimmed; "" when the line is shorter.
        /// </summary>
        public string Extraire(string[] Colonnes)
        {
            if (Colonne <= 0 || Colonne > Colonnes.Length)
                return "";
            string valeur = Colonnes[Colonne - 1];
            int debut = Debut > 0 ? Debut - 1 : 0;
            if (debut >= valeur.Length)
                return "";
            int fin = Fin > 0 && Fin < valeur.Length ? Fin : valeur.Length;
            return fin > debut ? valeur.Substring(debut, fin - debut).Trim() : "";
        }
    }
}
