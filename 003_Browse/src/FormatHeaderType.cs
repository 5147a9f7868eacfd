namespace Browse
{
    /// <summary>
    /// Genre de contenu d'une colonne, that AutoFormat.ForceFormat turns into its SQL fields,
    /// format, formatting procedure, title and visibility. The extra names are those other
    /// versions of the callers use, each the same kind as the name it stands for.
    /// </summary>
    public enum FormatHeaderType
    {
        Categorie1,
        Cat1 = Categorie1,
        NOMANUFACTURE = Categorie1,
        Categorie2,
        Cat2 = Categorie2,
        CATEGORIE2 = Categorie2,
        Categorie3,
        Cat3 = Categorie3,
        NOMUNIVERS = Categorie3,
        Categorie4,
        Cat4 = Categorie4,
        NOMTYPECOMMEDITION = Categorie4,
        Code_Ent,
        Taille,
        Code_Ligne,
        Code_CommandeInternet,
        ModeleCritmod,
        CodeFacture,
        /// <summary>
        /// Libellé du critère (c.libelle).
        /// </summary>
        Critere,
        Standard = Critere,
        EtatCdeInternet,
        Famille,
        LibelleReglement,
        LibelleCourtReglement,
        Magasin,
        MAG = Magasin,
        Membre,
        /// <summary>
        /// Libellé du modèle (m.libelle).
        /// </summary>
        Modele,
        StandardU = Modele,
        Grille_tailles,
        GRILLETAILLE = Grille_tailles,
        Code_Rf,
        CodeRef = Code_Rf,
        Code_Modele,
        /// <summary>
        /// Modèle et critères, with the four level columns and the property columns it adds;
        /// six aliases (modèle, niveaux 1 à 4, critère).
        /// </summary>
        ModeleCriteres,
        PtriHfe = ModeleCriteres,
        Criteres,
        SymboleMonnaies,
        MoyPonderee,
        N_Debit,
        Niveau1,
        Niv1 = Niveau1,
        NIVEAU1 = Niveau1,
        Niveau2,
        Niv2 = Niveau2,
        NIVEAU2 = Niveau2,
        Niveau3,
        Niv3 = Niveau3,
        NIVEAU3 = Niveau3,
        Niveau4,
        Niv4 = Niveau4,
        NIVEAU4 = Niveau4,
        UTypeMvt,
        Pays,
        PAYS = Pays,
        Prix,
        Rayon,
        Saison,
        SAISON = Saison,
        Collection,
        COLLECTION = Collection,
        Col = Collection,
        Marque,
        MARQUE = Marque,
        MarqueU = Marque,
        Fournisseur,
        FOURNISSEUR = Fournisseur,
        Sexe,
        Sous_famille,
        Rfs = Sous_famille,
        RFS = Sous_famille,
        Classification,
        TarificationA,
        TarificationB,
        TarificationC,
        TarificationD,
        TarificationE,
        TarificationF,
        Telephone1,
        Telephone2,
        Telephone3,
        Fax,
        Theme,
        TypeCde,
        TypeRecep,
        TypeReglement,
        Vendeur,
        Rev_User,
        AddSymboleMonnaies,
        /// <summary>
        /// Nombre entier lu tel quel (a document number): right-aligned, without grouping.
        /// </summary>
        Entier,
        /// <summary>
        /// Montant décimal lu tel quel, with the profile's number of decimals.
        /// </summary>
        Decimal,
        /// <summary>
        /// Colonne où l'on recherche une valeur par son texte.
        /// </summary>
        Recherche,
    }
}
