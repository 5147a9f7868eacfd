namespace ImpressionDirect.Eltron
{
    /// <summary>
    /// Données d'une étiquette (one article or document line) and the number of copies; etiquette
    /// is the label type, lowercased ("type 6", "octo+ 1"...).
    /// </summary>
    public class InfoEtiquetteEltron
    {
        public string Code_Modele = "";
        public string LibelleModele = "";
        public string LibelleCritere = "";
        public string Niveau2 = "";
        public string Niveau3 = "";
        public string Taille = "";
        public decimal Pv;
        public string Code_Barre = "";
        public string Marque = "";
        public string Couleur = "";
        public string CodeRef = "";
        public string Secteur = "";
        public string TypeSaison = "";
        public string Classification = "";
        public string GTIN = "";
        public long no_dispotaille;
        /// <summary>
        /// Ligne d'information : store code, brand, season, coded purchase price
        /// </summary>
        public string Ligne_Info = "";
        public string etiquette = "";
        public int Qte;
        /// <summary>
        /// EPC de l'étiquette RFID en hexadécimal, given per copy
        /// </summary>
        public string RFID = "";
    }
}
